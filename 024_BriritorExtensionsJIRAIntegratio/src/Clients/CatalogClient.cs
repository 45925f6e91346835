/*
 * Each call pairs its request with a new unmarshaller of the matching kind, built without
 * arguments, and hands both to the inherited ExecuteRequest. The result is either returned whole
 * or narrowed to one list. The constructor passes the HTTP helper and temp directory unchanged to
 * the JiraClient base.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    /// <summary>
    /// Catalog operations: issue types, issue statuses, project and status categories. The type
    /// and status calls hand back the lists alone.
    /// </summary>
    public class CatalogClient : JiraClient, ICatalogClient
    {
        public CatalogClient(IHttpHelper httpHelper, string tempDir) : base(httpHelper, tempDir) { }

        public List<IssueType> GetIssueTypes(GetIssueTypesRequest request)
        {
            var unmarshaller = new GetIssueTypesUnmarshaller();
            // Only the IssueTypes member of the parsed response reaches the caller, and a null
            // response would throw NullReferenceException here.
            return ExecuteRequest(request, unmarshaller).IssueTypes;
        }

        public List<IssueStatus> GetIssueStatuses(GetIssueStatusesRequest request)
        {
            var unmarshaller = new GetIssueStatusesUnmarshaller();
            return ExecuteRequest(request, unmarshaller).IssueStatuses;
        }

        public GetProjectCategoriesResponse GetProjectCategories(GetProjectCategoriesRequest request)
        {
            var unmarshaller = new GetProjectCategoriesUnmarshaller();
            // The full response goes back, so the caller reads the category data from it directly.
            return ExecuteRequest(request, unmarshaller);
        }

        public GetStatusCategoriesResponse GetStatusCategories(GetStatusCategoriesRequest request)
        {
            var unmarshaller = new GetStatusCategoriesUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
