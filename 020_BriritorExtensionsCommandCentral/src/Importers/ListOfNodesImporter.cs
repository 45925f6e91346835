/*
 * Maps one page of CommandCentral node records to Briritor Node models. Import makes a single
 * client call and copies the paging values so the caller can request further pages. It then
 * converts each returned item field by field and adds the configured data connection name to every
 * record.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Importers
{
    public class ListOfNodesImporter : IDataImporter<Node>
    {
        public string DataConnectionName { get; set; }
        public ICommandCentralClient Client { get; set; }

        /// <summary>
        /// Only the client is validated; a null dataConnectionName is stored and copied onto each
        /// node.
        /// </summary>
        public ListOfNodesImporter(ICommandCentralClient client, string dataConnectionName)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            Client = client;
            DataConnectionName = dataConnectionName;
        }

        public IImportResponse<Node> Import()
        {
            ImportResponse<Node> returnResult = new ImportResponse<Node>();
            ICommandCentralResponse commandCentralResponse = Client.Execute();

            returnResult.NextPageAvailable = commandCentralResponse.NextPageAvailable;
            returnResult.NextStartPage = commandCentralResponse.NextStartPage;
            // The mapped nodes are added in the order the response lists them, after the paging
            // values are set.
            returnResult.Data.AddRange(ProcessResponse(commandCentralResponse));

            return returnResult;
        }

        private IList<Node> ProcessResponse(ICommandCentralResponse response)
        {
            List<Node> nodes = new List<Node>();

            foreach (var ccData in response.Data)
            {
                // Each item must be a CommandCentral Node; any other type makes the as cast yield
                // null, and reading its Alias then throws.
                var node = ccData as Data.CommandCentralModels.Node;

                Node newNode = new Node();

                newNode.DataConnectionName = this.DataConnectionName;
                newNode.Alias = node.Alias;
                newNode.Description = node.Description;
                newNode.InstallationType = node.InstallationType;
                newNode.InstallDir = node.InstallDir;
                newNode.LocationId = node.LocationId;
                newNode.Name = node.Name;
                newNode.NodeId = node.NodeId;
                newNode.Status = node.Status;
                newNode.StatusDescription = node.StatusDescription;
                newNode.Url = node.Url;
                newNode.Version = node.Version;

                nodes.Add(newNode);
            }

            return nodes;
        }

    }
}
