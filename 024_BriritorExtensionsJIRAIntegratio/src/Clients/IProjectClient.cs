/*
 * Declares project reads and writes for projects, versions, components and statuses. Each edit
 * call reuses the response type of the matching create or get call. EditProject returns a
 * GetProjectResponse, and the version and component edits return their create responses.
 */
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    public interface IProjectClient
    {
        GetProjectComponentsResponse GetProjectComponents(GetProjectComponentsRequest request);
        /// <summary>
        /// Takes the same GetProjectsRequest as GetProjects, but yields only the names as strings
        /// instead of a full response.
        /// </summary>
        List<string> GetProjectNames(GetProjectsRequest request);
        GetProjectsResponse GetProjects(GetProjectsRequest request);
        GetProjectResponse GetProject(GetProjectRequest request);
        GetProjectResponse EditProject(EditProjectRequest request);
        GetProjectVersionsResponse GetProjectVersions(GetProjectVersionsRequest request);
        GetProjectVersionResponse GetProjectVersion(GetProjectVersionRequest request);
        /// <summary>
        /// GetProjectComponentDetail and GetProjectComponent share both their request type and
        /// their response type.
        /// </summary>
        GetProjectComponentResponse GetProjectComponentDetail(GetProjectComponentRequest request);
        CreateProjectVersionResponse CreateProjectVersion(CreateProjectVersionRequest request);
        CreateProjectVersionResponse EditProjectVersion(EditProjectVersionRequest request);
        GetProjectComponentResponse GetProjectComponent(GetProjectComponentRequest request);
        CreateProjectComponentResponse CreateProjectComponent(CreateProjectComponentRequest request);
        CreateProjectComponentResponse EditProjectComponent(EditProjectComponentRequest request);
        GetProjectStatusesResponse GetProjectStatuses(GetProjectStatusesRequest request);
    }
}
