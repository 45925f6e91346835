/*
 * Declares one asynchronous call that yields an AlfaMSAlias.
 */
using System.Threading.Tasks;
using AlfaCore;

namespace PrideRen.Infrastructure
{
    public interface IAlfaMSAliasProvider
    {
        Task<AlfaMSAlias> GetAliasAsync();
    }
}
