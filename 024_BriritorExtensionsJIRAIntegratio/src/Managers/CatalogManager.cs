/*
 * Fetches JIRA catalog lists through ICatalogClient, using the context's server URL and
 * credentials. Project and status categories are each read with one request, stamped with the data
 * connection name and saved to the import file in one SaveData call. Issue types and issue
 * statuses are returned to the caller and are not saved here.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Clients;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    public class CatalogManager : IntegrationManager, ICatalogManager {
        public ICatalogClient Client { get; set; }

        public CatalogManager(IntegrationContext context) : base(context) {
            Client = new CatalogClient(
                context.HttpHelper,
                Context.TempDir);
        }

        public void GetProjectCategoriesData() {
            var getProjectCategoriesRequest = new GetProjectCategoriesRequest(
                Context.ServerUrl,
                Context.Username,
                Context.Password);

            // A single request with no StartAt or page size, so whatever the server returns in one
            // response is all that gets saved.
            GetProjectCategoriesResponse getProjectCategoriesResponse = Client
                .GetProjectCategories(getProjectCategoriesRequest);

            var data = new JIRASoftwareData();

            foreach (var projectCategory in getProjectCategoriesResponse.ProjectCategories) {
                projectCategory.DataConnectionName = Context.DataConnectionName;
                data.ProjectCategories.Add(projectCategory);
            }

            // Runs even when no categories came back, passing an empty JIRASoftwareData to
            // SaveData.
            SaveData(
                data,
                Context.TempDir,
                Context.ImportFile);
        }

        public void GetStatusCategoriesData() {
            var getStatusCategoriesRequest = new GetStatusCategoriesRequest(
                Context.ServerUrl,
                Context.Username,
                Context.Password);

            GetStatusCategoriesResponse getStatusCategoriesResponse = Client
                .GetStatusCategories(getStatusCategoriesRequest);

            var data = new JIRASoftwareData();

            foreach (var statusCategory in getStatusCategoriesResponse.StatusCategories) {
                statusCategory.DataConnectionName = Context.DataConnectionName;
                data.StatusCategories.Add(statusCategory);
            }

            SaveData(
                data,
                Context.TempDir,
                Context.ImportFile);
        }

        /// <summary>
        /// Returns the client's list as is, with nothing stamped or saved, so a caller that needs
        /// the data stored must store it itself.
        /// </summary>
        public List<IssueType> GetIssueTypes() {
            var request = new GetIssueTypesRequest(
                Context.ServerUrl,
                Context.Username,
                Context.Password);

            return Client.GetIssueTypes(request);
        }

        public List<IssueStatus> GetIssueStatuses() {
            var request = new GetIssueStatusesRequest(
                Context.ServerUrl,
                Context.Username,
                Context.Password);

            return Client.GetIssueStatuses(request);
        }
    }
}
