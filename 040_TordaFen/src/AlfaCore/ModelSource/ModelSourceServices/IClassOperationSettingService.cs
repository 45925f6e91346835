/*
 * Looks up the settings of an operation by class and operation name, or checks whether they exist.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IClassOperationSettingService
    {
        ClassOperSettings GetClassOperationSettings(string aClassName, string anOperName);
        bool IsClassOperationSettingExist(string aClassName, string anOperName);
    }
}
