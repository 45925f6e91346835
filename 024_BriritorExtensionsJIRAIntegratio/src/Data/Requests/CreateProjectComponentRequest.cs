/*
 * Builds a POST to the component URL whose body gives the new component's name and its owning
 * project.
 */
using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Creates a component in the project given by the component's ProjectKey.
    /// </summary>
    public class CreateProjectComponentRequest : JiraRestRequest
    {
        public ProjectComponent Component { get; private set; }

        public CreateProjectComponentRequest(string serverUrl, string username, string password, ProjectComponent component)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            Component = component;
            Uri = string.Format(Constants.RequestUrls.CreateComponent, ServerUrl);
        }

        protected override object GetBody()
        {
            // The project is named only by key; ProjectId is not read.
            var body = new Dictionary<string, object>
            {
                { "name", Component.Name },
                { "project", Component.ProjectKey }
            };
            // A null description is left out of the body, but an empty string is still sent as an
            // empty description.
            if (Component.Description != null)
                body["description"] = Component.Description;
            return body;
        }
    }
}
