/*
 * Answers questions about an operation of an owning class: the view and view type it opens, its
 * default stereotype, and whether it is enabled.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IClassOperationService
    {
        (AlfaViewType OperationType, string OperationView) GetClassOperationView(ClassOperation oper, AlfaClass operOwner);
        
        string GetDefaultStereotypeIfAny(ClassOperation oper, AlfaClass operOwner, string aClassName);
        
        bool IsClassOperationEnabled(ClassOperation oper, AlfaClass operOwner);
    }
}
