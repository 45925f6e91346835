/*
 * Tells whether the referenced object may be edited.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IRightsValidatorService
    {
        bool HasEditRights(AlfaReference aRef);
    }
}
