/*
 * Declares an asynchronous factory that builds an AlfaWebModelSource.
 */
using AlfaCore;
using System.Threading.Tasks;

namespace PrideRen.Infrastructure
{

    public interface IUserModelSourceFactory
    {
        Task<AlfaWebModelSource> CreateUserModelSourceAsync();
    }
}
