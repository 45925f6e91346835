using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.UIHandlers;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Creates one issue in the issue's project with its fields written through the export
    /// templates of their data types.
    /// </summary>
    public class CreateIssueRequest : JiraRestRequest
    {
        public ExportIssue Issue { get; private set; }

        public JIRAExportManager ExportManager { get; private set; }

        public CreateIssueRequest(string serverUrl, string username, string password, ExportIssue issue, JIRAExportManager jiraExportMgr)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            Issue = issue;
            ExportManager = jiraExportMgr;
            Uri = string.Format(Constants.RequestUrls.CreateIssue, ServerUrl);
        }

        protected override object GetBody()
        {
            return new Dictionary<string, object> { { "fields", IssueFieldsBody.GetFields(Issue, ExportManager, true) } };
        }
    }
}
