/*
 * Metamodel provider that loads every class by delegating to the model source's DB object.
 */
namespace AlfaCore.ProvidersPOC.MMProvider
{
    public class AlfaMMDatabaseProvider : IMMProvider
    {
        public void ReadAllClasses(AlfaModelSource ms)
        {
            ms.DB.ReadAllClasses();
        }
    }
}
