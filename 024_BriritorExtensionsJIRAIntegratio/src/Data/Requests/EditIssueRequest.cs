/*
 * Builds a PUT to the URL of an existing issue whose body is the "fields" object built by
 * IssueFieldsBody.GetFields.
 */
using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.UIHandlers;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Sets the fields of an existing issue (IssueIdOrKey of the export issue).
    /// </summary>
    public class EditIssueRequest : JiraRestRequest
    {
        public ExportIssue Issue { get; private set; }

        public JIRAExportManager ExportManager { get; private set; }

        public EditIssueRequest(string serverUrl, string username, string password, ExportIssue issue, JIRAExportManager jiraExportMgr)
            : base(serverUrl, username, password, HttpMethod.Put)
        {
            Issue = issue;
            ExportManager = jiraExportMgr;
            // The URL comes from issue.IssueIdOrKey, so that value must be set before
            // construction; a null value makes EscapeDataString throw.
            Uri = string.Format(Constants.RequestUrls.EditIssue, ServerUrl, System.Uri.EscapeDataString(issue.IssueIdOrKey));
        }

        protected override object GetBody()
        {
            // Passes false as the last GetFields argument, where the create requests pass true.
            return new Dictionary<string, object> { { "fields", IssueFieldsBody.GetFields(Issue, ExportManager, false) } };
        }
    }
}
