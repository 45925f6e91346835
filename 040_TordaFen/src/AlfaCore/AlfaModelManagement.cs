/*
 * Declares the kinds of model-management change events, along with the error type, message
 * severity and category that describe a model error.
 */
namespace AlfaCore
{
    using System.Diagnostics.CodeAnalysis;

    using AlfaCore.ModelSource.ModelSourceServices;

    using QuanoLix;

    public enum AlfaMMChangesEventTypes
    {
        UNDEFINED,
        MM_CHANGED,
        DB_CONN_CLOSED,
    }

    public enum AlfaMMErrorType
    {
        /// <summary>
        /// Each kind counts up from None 0 in the listed order, so BackRefPropNotFound is 9.
        /// </summary>
        None,
        AssemblyNotFound,
        AsmClassNotFound,
        AsmMethodNotFound,
        ClassNotFound,
        PropertyNotFound,
        ClassTableNotFound,
        RightsTableNotFound,
        ClassKeyNotFound,
        BackRefPropNotFound
    }
    
    public enum AlfaMMErrorMsgType
    {
        None,
        Error,
        Warning,
    }

    public enum AlfaMMErrorCategory
    {
        None,
        ClassCaption,
        GroupCaption,
        Class,
        ClassProperty,
        Explorer,
        Digram,
        UserItem,
        Generator,
        View,
        ViewControl,
    }


}
