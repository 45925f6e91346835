/*
 * Picks an importer from the generic type argument T and builds it from the client and the data
 * connection name. T is compared by exact type identity, so a subclass of one of the listed models
 * matches nothing and the method returns null.
 */
using System;
using Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels;
using Briritor.Extensions.CommandCentralDataImport.Importers;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Factories
{
    public class DataImporterFactory : IDataImporterFactory
    {
        public IDataImporter<T> Create<T>(ICommandCentralClient client, string dataConnectionName) where T : IBriritorData
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (string.IsNullOrEmpty(dataConnectionName))
            {
                throw new ArgumentNullException(nameof(dataConnectionName));
            }

            // The model types checked here come from the BriritorModels namespace, not the
            // CommandCentralModels types that the unmarshallers fill.
            if (typeof(CCEnvironment) == typeof(T))
            {
                // The explicit cast is checked at run time and throws InvalidCastException if the
                // importer does not implement IDataImporter<T>.
                return (IDataImporter<T>) (new ListOfEnvironmentsImporter(client, dataConnectionName));
            }

            if (typeof(Node) == typeof(T))
            {
                return (IDataImporter<T>) (new ListOfNodesImporter(client, dataConnectionName));
            }

            if (typeof(Product) == typeof(T))
            {
                return (IDataImporter<T>) (new ListOfProductsImporter(client, dataConnectionName));
            }

            if (typeof(RuntimeComponent) == typeof(T))
            {
                return (IDataImporter<T>) (new ListOfRuntimeComponentsImporter(client, dataConnectionName));
            }

            if (typeof(License) == typeof(T))
            {
                return (IDataImporter<T>) (new ListOfLicensesImporter(client, dataConnectionName));
            }

            if (typeof(CCPlatform) == typeof(T))
            {
                return (IDataImporter<T>) (new ListOfPlatformsImporter(client, dataConnectionName));
            }

            // No listed type matched, and callers must handle the null result.
            return null;
        }
    }
}
