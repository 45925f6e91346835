/*
 * Converts one page of CommandCentral product records into Briritor Product models. A single
 * client call supplies the records and paging values. Each item is copied field by field,
 * including its Id and ParentId, and labelled with the configured data connection name.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Importers
{
    public class ListOfProductsImporter : IDataImporter<Product>
    {
        public string DataConnectionName { get; set; }

        public ICommandCentralClient Client { get; set; }

        /// <summary>
        /// Requires a non-null client; the connection name is stored as given, even when null.
        /// </summary>
        public ListOfProductsImporter(ICommandCentralClient client, string dataConnectionName)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            Client = client;
            DataConnectionName = dataConnectionName;
        }

        public IImportResponse<Product> Import()
        {
            ImportResponse<Product> returnResult = new ImportResponse<Product>();
            // Each Import issues exactly one Execute, so the returned NextPageAvailable and
            // NextStartPage tell the caller whether another call is needed.
            ICommandCentralResponse commandCentralResponse = Client.Execute();

            returnResult.NextPageAvailable = commandCentralResponse.NextPageAvailable;
            returnResult.NextStartPage = commandCentralResponse.NextStartPage;
            returnResult.Data.AddRange(ProcessResponse(commandCentralResponse));

            return returnResult;
        }

        private IList<Product> ProcessResponse(ICommandCentralResponse response)
        {
            List<Product> products = new List<Product>();

            foreach (var ccData in response.Data)
            {
                // Each item must be a CommandCentral Product; otherwise the as cast yields null
                // and the property reads that follow throw.
                var ccProduct = ccData as Data.CommandCentralModels.Product;

                Product product = new Product();
                product.DataConnectionName = this.DataConnectionName;
                product.CanonicalId = ccProduct.CanonicalId;
                product.Code = ccProduct.Code;
                product.DisplayName = ccProduct.DisplayName;
                product.EnvironmentAlias = ccProduct.EnvironmentAlias;
                product.Group = ccProduct.Group;
                product.Id = ccProduct.Id;
                product.InstallTime = ccProduct.InstallTime;
                product.NodeAlias = ccProduct.NodeAlias;
                // ParentId is carried over as a plain value, so any link between products is kept
                // by id, not resolved into object references.
                product.ParentId = ccProduct.ParentId;
                product.Version = ccProduct.Version;

                products.Add(product);
            }

            return products;
        }
    }
}
