/*
 * Builds a PUT to the URL of the version named by its Id, with a body holding the new name and an
 * optional description; ProjectId and the release flags are not sent.
 */
using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Renames a version (and sets its description where one is given).
    /// </summary>
    public class EditProjectVersionRequest : JiraRestRequest
    {
        public ProjectVersion Version { get; private set; }

        public EditProjectVersionRequest(string serverUrl, string username, string password, ProjectVersion version)
            : base(serverUrl, username, password, HttpMethod.Put)
        {
            Version = version;
            // A null Id makes EscapeDataString throw while the request is being constructed.
            Uri = string.Format(Constants.RequestUrls.EditVersion, ServerUrl, System.Uri.EscapeDataString(version.Id));
        }

        protected override object GetBody()
        {
            var body = new Dictionary<string, object> { { "name", Version.Name } };
            if (Version.Description != null)
                body["description"] = Version.Description;
            return body;
        }
    }
}
