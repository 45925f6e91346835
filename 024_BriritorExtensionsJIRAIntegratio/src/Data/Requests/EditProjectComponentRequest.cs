/*
 * Builds a PUT to the URL of the component named by its Id, with a body holding the new name and,
 * when it is not null, the description.
 */
using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Renames a component (and sets its description where one is given).
    /// </summary>
    public class EditProjectComponentRequest : JiraRestRequest
    {
        public ProjectComponent Component { get; private set; }

        public EditProjectComponentRequest(string serverUrl, string username, string password, ProjectComponent component)
            : base(serverUrl, username, password, HttpMethod.Put)
        {
            Component = component;
            // Id must be set, because a null Id makes EscapeDataString throw during construction.
            Uri = string.Format(Constants.RequestUrls.EditComponent, ServerUrl, System.Uri.EscapeDataString(component.Id));
        }

        protected override object GetBody()
        {
            var body = new Dictionary<string, object> { { "name", Component.Name } };
            // A null description is left out, so the body then carries only the name.
            if (Component.Description != null)
                body["description"] = Component.Description;
            return body;
        }
    }
}
