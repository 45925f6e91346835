/*
 * Builds a POST to the version URL whose body carries the name, an optional description and the
 * owning project.
 */
using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Creates a version in the project given by the version's ProjectId (a numeric id, or else a
    /// project key).
    /// </summary>
    public class CreateProjectVersionRequest : JiraRestRequest
    {
        public ProjectVersion Version { get; private set; }

        public CreateProjectVersionRequest(string serverUrl, string username, string password, ProjectVersion version)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            Version = version;
            Uri = string.Format(Constants.RequestUrls.CreateVersion, ServerUrl);
        }

        protected override object GetBody()
        {
            var body = new Dictionary<string, object> { { "name", Version.Name } };
            if (Version.Description != null)
                body["description"] = Version.Description;

            long projectId;
            // A ProjectId such as "10000" parses and is sent as the number projectId 10000. One
            // such as "PRJ" fails to parse and is sent as the string field project. A null
            // ProjectId also fails to parse and is sent as project with a null value.
            if (long.TryParse(Version.ProjectId, out projectId))
                body["projectId"] = projectId;
            else
                body["project"] = Version.ProjectId;
            return body;
        }
    }
}
