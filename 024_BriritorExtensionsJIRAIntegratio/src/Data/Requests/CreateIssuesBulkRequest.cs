using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.UIHandlers;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Creates the issues of a bulk in one call; the tracker reports errors by the position of the
    /// issue in the bulk (the order of ExportIssues).
    /// </summary>
    public class CreateIssuesBulkRequest : JiraRestRequest
    {
        public BulkExportIssue BulkIssue { get; private set; }

        public JIRAExportManager ExportManager { get; private set; }

        public CreateIssuesBulkRequest(string serverUrl, string username, string password, BulkExportIssue bulkExportIssue, JIRAExportManager jiraExportMgr)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            BulkIssue = bulkExportIssue;
            ExportManager = jiraExportMgr;
            Uri = string.Format(Constants.RequestUrls.CreateIssuesBulk, ServerUrl);
        }

        protected override object GetBody()
        {
            var issueUpdates = new List<object>();
            foreach (ExportIssue issue in BulkIssue.ExportIssues.Values)
            {
                issueUpdates.Add(new Dictionary<string, object> { { "fields", IssueFieldsBody.GetFields(issue, ExportManager, true) } });
            }

            return new Dictionary<string, object> { { "issueUpdates", issueUpdates } };
        }
    }
}
