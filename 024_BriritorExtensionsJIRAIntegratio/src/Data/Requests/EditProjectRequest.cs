using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Renames a project (and sets its description where one is given); the answer is the
    /// project as stored.
    /// </summary>
    public class EditProjectRequest : JiraRestRequest
    {
        public Project Project { get; private set; }

        public EditProjectRequest(string serverUrl, string username, string password, Project project)
            : base(serverUrl, username, password, HttpMethod.Put)
        {
            Project = project;
            Uri = string.Format(Constants.RequestUrls.EditProject, ServerUrl, System.Uri.EscapeDataString(project.Id ?? project.Key));
        }

        protected override object GetBody()
        {
            var body = new Dictionary<string, object> { { "name", Project.Name } };
            if (Project.Description != null)
                body["description"] = Project.Description;
            return body;
        }
    }
}
