using System.Threading.Tasks;
using TorlafenCore;

namespace PrideRen.Infrastructure
{
    public interface ITorlafenMSAliasProvider
    {
        /// <summary>
        /// Gives the model source alias for the current context asynchronously.
        /// </summary>
        Task<TorlafenMSAlias> GetAliasAsync();
    }
}
