/*
 * Contract for fetching an AlfaMSAlias asynchronously.
 */
using System.Threading.Tasks;

namespace AlfaCore.Infrastructure;
public interface IAlfaMSAliasProvider
{
    Task<AlfaMSAlias> GetAliasAsync();
}
