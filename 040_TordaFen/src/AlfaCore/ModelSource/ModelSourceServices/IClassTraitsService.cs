/*
 * Checks whether a class, given by name or through an instance reference, has a property,
 * optionally of a given value type.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IClassTraitsService
    {
        bool HasProperty(string aClassName, string aPropName);
        bool HasProperty(string aClassName, string aPropName, AlfaValueType aPropType);
        bool HasProperty(AlfaReference aRef, string aPropName);
    }
}
