/*
 * Wraps an IProjectClient so callers can read and change projects, versions, components and
 * statuses on the configured server. Each public method builds a request from the context's server
 * URL and credentials plus its argument, calls the client, and returns one part of the response.
 * GetProjectsDataForImport is the import path: it saves the project list, stores the ids in
 * _projectIds, and then fetches and saves components and versions per project in parallel. The
 * GetAll methods instead fill lists on the Project objects passed in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briritor.Extensions.JIRAIntegration.Clients;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    public class JiraProjectManager : IntegrationManager, IProjectManager
    {
        /// <summary>
        /// Settable, so a different IProjectClient can replace the one the constructor creates.
        /// </summary>
        public IProjectClient Client { get; set; }
        /// <summary>
        /// Cleared at the start of each call to GetProjectsDataForImport, then filled with the ids
        /// of that call's projects.
        /// </summary>
        private List<string> _projectIds = new List<string>();

        public JiraProjectManager(IntegrationContext context) : base(context)
        {
            Client = new ProjectClient(context.HttpHelper, Context.TempDir);
        }

        /// <summary>
        /// Saves projects first, then components, then versions, each through SaveData into the
        /// same temp directory and import file.
        /// </summary>
        public void GetProjectsDataForImport()
        {
            var projects = GetProjectsData();
            var data = new JIRASoftwareData();
            // Cleared only after GetProjectsData returns, so if that call throws, the ids from the
            // previous call remain.
            _projectIds.Clear();

            foreach (var project in projects)
            {
                project.DataConnectionName = Context.DataConnectionName;
                data.Projects.Add(project);
                // GetProjectComponentsAndVersions reads these ids, so it must run after this loop.
                _projectIds.Add(project.Id);
            }

            SaveData(data, Context.TempDir, Context.ImportFile);
            GetProjectComponentsAndVersions();
        }

        /// <summary>
        /// Only reads _projectIds; when it is empty, both loops do nothing and no extra data is
        /// saved.
        /// </summary>
        private void GetProjectComponentsAndVersions()
        {
            // MaxThreadCount must be -1 (no limit) or positive; ParallelOptions rejects 0 with
            // ArgumentOutOfRangeException. Each iteration builds its own JIRASoftwareData, so
            // SaveData runs once per project, possibly on several threads at once.
            Parallel.ForEach(_projectIds, new ParallelOptions { MaxDegreeOfParallelism = Context.MaxThreadCount }, projectId =>
             {
                 JIRASoftwareData data = new JIRASoftwareData();
                 var request = new GetProjectComponentsRequest(Context.ServerUrl, Context.Username, Context.Password, projectId);
                 var components = Client.GetProjectComponents(request);
                 data.ProjectComponents = components.ProjectComponents;
                 SaveData(data, Context.TempDir, Context.ImportFile);
             });

            // Starts only after every component request has finished; a failure in the first loop
            // surfaces as an AggregateException, and no versions are fetched then.
            Parallel.ForEach(_projectIds, new ParallelOptions { MaxDegreeOfParallelism = Context.MaxThreadCount }, projectId =>
            {
                JIRASoftwareData data = new JIRASoftwareData();
                var projectVersionsRequest = new GetProjectVersionsRequest(Context.ServerUrl, Context.Username, Context.Password, projectId);
                var versions = Client.GetProjectVersions(projectVersionsRequest);
                data.ProjectVersions = versions.ProjectVersions;
                SaveData(data, Context.TempDir, Context.ImportFile);
            });
        }

        public List<string> GetProjectNames()
        {
            var request = new GetProjectsRequest(Context.ServerUrl, Context.Username, Context.Password);
            return Client.GetProjectNames(request);
        }

        public List<Project> GetProjectsData()
        {
            var request = new GetProjectsRequest(Context.ServerUrl, Context.Username, Context.Password);
            var response = Client.GetProjects(request);
            return response.Projects;
        }

        /// <summary>
        /// Fetches the whole project and returns only its issue types.
        /// </summary>
        public List<IssueType> GetProjectIssueTypes(string projectKey)
        {
            var request = new GetProjectRequest(Context.ServerUrl, Context.Username, Context.Password, projectKey);
            var response = Client.GetProject(request);
            return response.Project.IssueTypes;
        }

        public Project GetProjectData(string projectIdOrKey)
        {
            var request = new GetProjectRequest(Context.ServerUrl, Context.Username, Context.Password, projectIdOrKey);
            var response = Client.GetProject(request);
            return response.Project;
        }

        public Project EditProjectData(Project project)
        {
            var request = new EditProjectRequest(Context.ServerUrl, Context.Username, Context.Password, project);
            var response = Client.EditProject(request);
            return response.Project;
        }

        public List<ProjectVersion> GetProjectVersions(string projectIdOrKey)
        {
            var request = new GetProjectVersionsRequest(Context.ServerUrl, Context.Username, Context.Password, projectIdOrKey);
            var response = Client.GetProjectVersions(request);
            return response.ProjectVersions;
        }

        /// <summary>
        /// Appends each project's versions to its Versions list, concurrently up to the processor
        /// count; existing entries are kept, so calling this twice duplicates them.
        /// </summary>
        public void GetAllProjectVersions(List<Project> projects)
        {
            Parallel.ForEach(projects, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, project =>
                 {
                     var request = new GetProjectVersionsRequest(Context.ServerUrl, Context.Username, Context.Password, project.Id);
                     var response = Client.GetProjectVersions(request);
                     // One lock on the list serializes every AddRange, which also covers the same
                     // Project object appearing twice in the list.
                     lock (projects)
                     {
                         project.Versions.AddRange(response.ProjectVersions);
                     }
                 });
        }

        /// <summary>
        /// Same pattern as GetAllProjectVersions, filling each project's Components list.
        /// </summary>
        public void GetAllProjectComponents(List<Project> projects)
        {
            Parallel.ForEach(projects, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, project =>
            {
                var request = new GetProjectComponentsRequest(Context.ServerUrl, Context.Username, Context.Password, project.Id);
                var response = Client.GetProjectComponents(request);
                lock (projects)
                {
                    project.Components.AddRange(response.ProjectComponents);
                }
            });
        }

        public List<ProjectComponent> GetProjectComponents(string projectIdOrKey)
        {
            var request = new GetProjectComponentsRequest(Context.ServerUrl, Context.Username, Context.Password, projectIdOrKey);
            var response = Client.GetProjectComponents(request);
            return response.ProjectComponents;
        }

        /// <summary>
        /// Uses the same request type as GetProjectComponent but a different client method.
        /// </summary>
        public ProjectComponent GetProjectComponentDetail(string projectComponentId)
        {
            var request = new GetProjectComponentRequest(Context.ServerUrl, Context.Username, Context.Password, projectComponentId);
            var response = Client.GetProjectComponentDetail(request);
            return response.ProjectComponent;
        }

        public ProjectVersion GetProjectVersion(string versionId)
        {
            var request = new GetProjectVersionRequest(Context.ServerUrl, Context.Username, Context.Password, versionId);
            var response = Client.GetProjectVersion(request);
            return response.ProjectVersion;
        }

        /// <summary>
        /// Returns only the new version's id, not the created version.
        /// </summary>
        public string CreateProjectVersion(ProjectVersion version)
        {
            var request = new CreateProjectVersionRequest(Context.ServerUrl, Context.Username, Context.Password, version);
            var response = Client.CreateProjectVersion(request);
            return response.VersionId;
        }

        public string EditProjectVersion(ProjectVersion version)
        {
            var request = new EditProjectVersionRequest(Context.ServerUrl, Context.Username, Context.Password, version);
            var response = Client.EditProjectVersion(request);
            return response.VersionId;
        }

        public ProjectComponent GetProjectComponent(string componentId)
        {
            var request = new GetProjectComponentRequest(Context.ServerUrl, Context.Username, Context.Password, componentId);
            var response = Client.GetProjectComponent(request);
            return response.ProjectComponent;
        }

        public string CreateProjectComponent(ProjectComponent component)
        {
            var request = new CreateProjectComponentRequest(Context.ServerUrl, Context.Username, Context.Password, component);
            var response = Client.CreateProjectComponent(request);
            return response.ComponentId;
        }

        public string EditProjectComponent(ProjectComponent component)
        {
            var request = new EditProjectComponentRequest(Context.ServerUrl, Context.Username, Context.Password, component);
            var response = Client.EditProjectComponent(request);
            return response.ComponentId;
        }

        /// <summary>
        /// Returns statuses grouped by issue type, as the client delivers them.
        /// </summary>
        public List<IssueTypeStatuses> GetProjectStatuses(string projectIdOrKey)
        {
            var request = new GetProjectStatusesRequest(Context.ServerUrl, Context.Username, Context.Password, projectIdOrKey);
            var response = Client.GetProjectStatuses(request);
            return response.ProjectStatuses;
        }
    }
}
