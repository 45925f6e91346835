/*
 * Tells whether an object matches workspaces, optionally for a named class.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IWorkSpaceValidatorService
    {
        bool IsMatchWorkspaces(IIxviDexInfo anObj, string aClassName = "");
    }
}
