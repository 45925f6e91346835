/*
 * Declares sync and async retrieval of a SharedModelSource with a default-culture flag, plus async
 * reinitialization.
 */
using System.Threading.Tasks;
using AlfaCore;

namespace PrideRen.Infrastructure
{
    public interface ISharedModelSourceAccessor
    {
        SharedModelSource GetSharedModelSource(bool bSetDefaultCulture);
        Task<SharedModelSource> GetSharedModelSourceAsync(bool bSetDefaultCulture);
        Task ReinitializeModelSource(string actualMMGuid);
    }
}
