/*
 * Reads a named property of the instance a reference points to, as a reference array, a single
 * reference, or a Boolean.
 */
using System;
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IClassInstanceValuesService
    {
        AlfaRefArray GetRefArrayValue(AlfaReference aRef, string aPropName);
        AlfaReference GetRefValue(AlfaReference aRef, string aPropName);
        Boolean GetBoolValue(AlfaReference aRef, string aPropName);
    }
}
