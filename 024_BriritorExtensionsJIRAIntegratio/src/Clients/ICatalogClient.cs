/*
 * Declares catalog reads. Issue types and issue statuses come back as plain model lists. Project
 * categories and status categories come back wrapped in response objects.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    public interface ICatalogClient
    {
        List<IssueType> GetIssueTypes(GetIssueTypesRequest request);
        List<IssueStatus> GetIssueStatuses(GetIssueStatusesRequest request);
        GetProjectCategoriesResponse GetProjectCategories(GetProjectCategoriesRequest request);
        GetStatusCategoriesResponse GetStatusCategories(GetStatusCategoriesRequest request);
    }
}
