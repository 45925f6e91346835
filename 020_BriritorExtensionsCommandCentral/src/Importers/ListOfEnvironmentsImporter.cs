using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.CommandCentralDataImport.Importers
{
    /// <summary>
    /// Class for importing environment data from commandcentral.
    /// </summary>
    public class ListOfEnvironmentsImporter : Interfaces.IDataImporter<Data.BriritorModels.CCEnvironment>
    {
        /// <summary>
        /// The data connection name.
        /// </summary>
        public string DataConnectionName { get; set; }

        /// <summary>
        /// The commandcentral client.
        /// </summary>
        public Interfaces.ICommandCentralClient Client { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="client">CommandCentral client instance to be used for data import .</param>
        /// <param name="dataConnectionName">The data connection name to use.</param>
        public ListOfEnvironmentsImporter(Interfaces.ICommandCentralClient client, string dataConnectionName)
        {

            // Import calls Client without a null check, so a missing client is rejected here. The
            // connection name, by contrast, is not checked.
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            Client = client;
            DataConnectionName = dataConnectionName;
        }

        /// <summary>
        /// Function to import environments data from commandcentral.
        /// </summary>
        public Interfaces.IImportResponse<Data.BriritorModels.CCEnvironment> Import()
        {
            var response = new Data.Responses.ImportResponse<Data.BriritorModels.CCEnvironment>();
            var data = Client.Execute();
            // The paging fields are passed through unchanged, so the caller decides whether to
            // fetch the next page using the context's StartPage.
            response.NextPageAvailable = data.NextPageAvailable;
            response.NextStartPage = data.NextStartPage;
            response.Data.AddRange(ProcessResponse(data));            
            return response;
        }

        private IList<Data.BriritorModels.CCEnvironment> ProcessResponse(Interfaces.ICommandCentralResponse response)
        {
            List<Data.BriritorModels.CCEnvironment> environments = new List<Data.BriritorModels.CCEnvironment>();
            foreach (var env in response.Data)
            {
                // With "as", an item that is not a CommandCentral environment becomes null, and
                // the next line then throws NullReferenceException rather than skipping the item.
                var ccEnv = env as Data.CommandCentralModels.CCEnvironment;
                var export = new Data.BriritorModels.CCEnvironment();
                // Every record is tagged with the connection name it was imported under, which may
                // be null, because the constructor accepts any value.
                export.DataConnectionName = DataConnectionName;
                export.Alias = ccEnv.Alias;
                export.Description = ccEnv.Description;
                export.Name = ccEnv.Name;
                // The alias list is shared with the CommandCentral model rather than copied.
                export.NodeAliases = ccEnv.NodeAliases;
                environments.Add(export);
            }
            return environments;
        }
    }
}
