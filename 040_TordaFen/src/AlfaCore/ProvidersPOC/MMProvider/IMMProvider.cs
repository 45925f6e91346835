/*
 * Reads all classes into the given model source.
 */
using QuanoLix;

namespace AlfaCore.ProvidersPOC.MMProvider
{
    public interface IMMProvider
    {
        void ReadAllClasses(AlfaModelSource ms);
    }
}
