/*
 * Maps one page of CommandCentral runtime components to Briritor RuntimeComponent models. Import
 * performs a single client call, copies the paging values and converts every returned item.
 * ProductId and RuntimeParentId are kept as plain values, and the configured data connection name
 * is added to each component.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Importers
{
    public class ListOfRuntimeComponentsImporter : IDataImporter<RuntimeComponent>
    {
        public string DataConnectionName { get; set; }
        public ICommandCentralClient Client { get; set; }


        /// <summary>
        /// Only the client is checked for null; dataConnectionName is accepted as is and copied to
        /// every component.
        /// </summary>
        public ListOfRuntimeComponentsImporter(ICommandCentralClient client, string dataConnectionName)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            Client = client;
            DataConnectionName = dataConnectionName;
        }

        public IImportResponse<RuntimeComponent> Import()
        {
            ImportResponse<RuntimeComponent> returnResult = new ImportResponse<RuntimeComponent>();
            // One Execute per Import; the paging values copied below let a caller request further
            // pages.
            ICommandCentralResponse commandCentralResponse = Client.Execute();

            returnResult.NextPageAvailable = commandCentralResponse.NextPageAvailable;
            returnResult.NextStartPage = commandCentralResponse.NextStartPage;
            returnResult.Data.AddRange(ProcessResponse(commandCentralResponse));

            return returnResult;
        }

        private IList<RuntimeComponent> ProcessResponse(ICommandCentralResponse response)
        {
            List<RuntimeComponent> runtimeComponents = new List<RuntimeComponent>();

            foreach (var ccData in response.Data)
            {
                // An item of any type other than the CommandCentral RuntimeComponent gives null
                // from the as cast, and the mapping then throws NullReferenceException.
                var ccRuntimeComponent = ccData as Data.CommandCentralModels.RuntimeComponent;

                RuntimeComponent newRuntimeComponent = new RuntimeComponent();
                newRuntimeComponent.DataConnectionName = this.DataConnectionName;
                newRuntimeComponent.Category = ccRuntimeComponent.Category;
                newRuntimeComponent.DisplayName = ccRuntimeComponent.DisplayName;
                newRuntimeComponent.EnvironmentAlias = ccRuntimeComponent.EnvironmentAlias;
                newRuntimeComponent.Id = ccRuntimeComponent.Id;
                newRuntimeComponent.NodeAlias = ccRuntimeComponent.NodeAlias;
                // ProductId and RuntimeParentId are copied as ids only; nothing here checks that
                // the referenced product or parent exists.
                newRuntimeComponent.ProductId = ccRuntimeComponent.ProductId;
                newRuntimeComponent.RuntimeParentId = ccRuntimeComponent.RuntimeParentId;

                runtimeComponents.Add(newRuntimeComponent);
            }

            return runtimeComponents;
        }
    }
}
