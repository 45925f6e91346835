/*
 * Gets the shared model source, either directly or as a task, and asks for it to be reinitialized
 * for a meta-model id or for one object view definition.
 */
using System.Threading.Tasks;
using QuanoLix;

namespace AlfaCore.Infrastructure
{
    public interface ISharedModelSourceAccessor
    {
        SharedModelSource GetSharedModelSource(bool bSetDefaultCulture);

        Task<SharedModelSource> GetSharedModelSourceAsync(bool bSetDefaultCulture);
        #region V98859
        Task ReinitializeModelSource(string actualMMGuid);
        #endregion
        #region V100409
        Task ReinitializeModelSourceObjectDefinition(AlfaObjectViewDef aDef);
        #endregion
    }
}
