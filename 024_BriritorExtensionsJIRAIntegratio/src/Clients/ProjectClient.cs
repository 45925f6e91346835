/*
 * Maps project, component, version and status calls onto JiraClient.ExecuteRequest, with each
 * method creating a new unmarshaller and returning whatever it yields for the given request. Edit
 * operations reuse the unmarshallers of their matching get or create operations, so they return
 * the same response types. No state is kept between calls. Only GetProjectNames reshapes the
 * result, taking one list out of the unmarshalled object instead of returning the whole response.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Data.Unmarshallers;
using Briritor.Extensions.JIRAIntegration.Interfaces;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    public class ProjectClient : JiraClient, IProjectClient
    {
        /// <summary>
        /// The helper and temp directory are passed to JiraClient, which uses them for every
        /// request and disposes the helper along with this client.
        /// </summary>
        public ProjectClient(IHttpHelper httpHelper, string tempDir) : base(httpHelper, tempDir) { }

        public GetProjectsResponse GetProjects(GetProjectsRequest request)
        {
            var unmarshaller = new GetProjectsUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        /// <summary>
        /// Runs the same GetProjectsRequest as GetProjects but parses it with
        /// ProjectNamesUnmarshaller and returns only its ProjectNames list, not the wrapper object.
        /// </summary>
        public List<string> GetProjectNames(GetProjectsRequest request)
        {
            var result = ExecuteRequest(request, new ProjectNamesUnmarshaller());
            return result.ProjectNames;
        }

        public GetProjectResponse GetProject(GetProjectRequest request)
        {
            var unmarshaller = new GetProjectUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        /// <summary>
        /// The edit reply is read by GetProjectUnmarshaller, so an edited project comes back in the
        /// same GetProjectResponse shape as a fetched one.
        /// </summary>
        public GetProjectResponse EditProject(EditProjectRequest request)
        {
            var unmarshaller = new GetProjectUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        public GetProjectComponentsResponse GetProjectComponents(GetProjectComponentsRequest request)
        {
            var unmarshaller = new GetProjectComponentsUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }

        public GetProjectVersionsResponse GetProjectVersions(GetProjectVersionsRequest request)
        {
            var unmarshaller = new GetProjectVersionsUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }

        public GetProjectVersionResponse GetProjectVersion(GetProjectVersionRequest request)
        {
            var unmarshaller = new GetProjectVersionUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }

        public CreateProjectVersionResponse CreateProjectVersion(CreateProjectVersionRequest request)
        {
            var unmarshaller = new CreateProjectVersionUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }

        /// <summary>
        /// Editing a version reuses CreateProjectVersionUnmarshaller, giving the same
        /// CreateProjectVersionResponse that creation returns.
        /// </summary>
        public CreateProjectVersionResponse EditProjectVersion(EditProjectVersionRequest request)
        {
            var unmarshaller = new CreateProjectVersionUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }

        public GetProjectComponentResponse GetProjectComponent(GetProjectComponentRequest request)
        {
            var unmarshaller = new GetProjectComponentUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }

        /// <summary>
        /// Takes the same request and returns the same response type as GetProjectComponent; only
        /// the unmarshaller differs, so the two can fill that response differently from the same
        /// reply.
        /// </summary>
        public GetProjectComponentResponse GetProjectComponentDetail(GetProjectComponentRequest request)
        {
            var unmarshaller = new GetProjectComponentDetailUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }

        public CreateProjectComponentResponse CreateProjectComponent(CreateProjectComponentRequest request)
        {
            var unmarshaller = new CreateProjectComponentUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }

        /// <summary>
        /// Editing a component reuses CreateProjectComponentUnmarshaller, so callers handle create
        /// and edit results alike.
        /// </summary>
        public CreateProjectComponentResponse EditProjectComponent(EditProjectComponentRequest request)
        {
            var unmarshaller = new CreateProjectComponentUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }

        /// <summary>
        /// Status lookup follows the same pattern: a fresh GetProjectStatusesUnmarshaller parses
        /// the reply and its result is returned unchanged.
        /// </summary>
        public GetProjectStatusesResponse GetProjectStatuses(GetProjectStatusesRequest request)
        {
            var unmarshaller = new GetProjectStatusesUnmarshaller();
            var response = ExecuteRequest(request, unmarshaller);
            return response;
        }
    }
}
