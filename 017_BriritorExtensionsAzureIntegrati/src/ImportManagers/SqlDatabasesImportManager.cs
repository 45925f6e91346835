/*
 * Imports SQL servers and then their databases for the context's subscription. ImportListOfServers
 * saves the servers, tagged with the data connection name, as one XML file and returns them; the
 * caller hands that list to ImportListOfDatabases, which saves each server's databases as a
 * separate indexed file. Servers and databases share this instance's file counter, so on a fresh
 * instance with two servers that both have databases the files get indexes 0, 1 and 2 in save
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.AzureIntegration.Clients;
using Briritor.Extensions.AzureIntegration.Data;
using Briritor.Extensions.AzureIntegration.Data.Requests;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.AzureIntegration.Exceptions;

namespace Briritor.Extensions.AzureIntegration.ImportManagers
{
    public class SqlDatabasesImportManager: ImportManager
    {
        private SqlDatabasesClient _client;
        
        public SqlDatabasesImportManager(ImportContext context): base(context)
        {
            _client = new SqlDatabasesClient(context.TempDir);
        }
        
        public List<Server> ImportListOfServers()
        {
            try
            {
                string accessToken = GeAccessToken();
                var request = new ListOfServersRestRequest(Context.SubscriptionId, accessToken);
                var response = _client.ListOfServers(request);
                
                Context?.LogWriter?.WriteInfo(string.Format(Constants.Messages.Info.SqlServersImportSuccess, response.Servers.Count));

                var sqlDatabasesData = new SqlDatabasesData();
                // An empty server list is returned without saving a file, so the database step
                // then has nothing to loop over.
                if (response.Servers.Count == 0)
                    return sqlDatabasesData.Servers;
                foreach(var server in response.Servers)
                {
                    server.DataConnectionName = Context.DataConnectionName;
                    sqlDatabasesData.Servers.Add(server);
                }
                SaveData(sqlDatabasesData, Context.TempDir, Context.ImportFile);
                return sqlDatabasesData.Servers;
            }
            catch (ImportException ex)
            {
                // Logs with the SQL server error message. It returns an empty list, so no
                // database import follows.
                Context?.LogWriter?.WriteError(String.Format(Constants.Messages.Error.SqlServersImportError, ex.Message));
                return new List<Server>();
            }
        }

        /// <summary>
        /// Servers are handled one at a time, and an ImportException for one server is logged
        /// inside the private overload, so the loop goes on with the rest.
        /// </summary>
        public void ImportListOfDatabases(List<Server> servers)
        {
            foreach (var server in servers)
            {
                ImportListOfDatabases(server);
            }
        }

        private void ImportListOfDatabases(Server server)
        {
            try
            {
                // Each server asks for a new access token rather than reusing one.
                string accessToken = GeAccessToken();
                // The request is addressed by the server's Name and ResourceGroup as they came
                // back from the server listing.
                var request = new ListOfDatabasesRestRequest(server.Name, server.ResourceGroup, Context.SubscriptionId, accessToken);
                var response = _client.ListOfDatabases(request);
                
                Context?.LogWriter?.WriteInfo(string.Format(Constants.Messages.Info.SqlDatabasesImportSuccess, response.Databases.Count));

                // A server with no databases writes no file and does not advance the file index.
                if (response.Databases.Count == 0)
                    return;
                var sqlDatabasesData = new SqlDatabasesData();
                sqlDatabasesData.Databases = response.Databases;
                SaveData(sqlDatabasesData, Context.TempDir, Context.ImportFile);
            }
            catch (ImportException ex)
            {
                Context?.LogWriter?.WriteError(String.Format(Constants.Messages.Error.SqlDatabasesImportError, ex.Message));
            }
        }
    }
}
