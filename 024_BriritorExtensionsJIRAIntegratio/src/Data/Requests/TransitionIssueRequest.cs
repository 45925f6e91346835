/*
 * Builds the POST that moves one issue through a transition. The body is made in GetBody, which
 * PrepareRequest calls, so the issue and export manager are read at that point rather than at
 * construction. The transition id is always sent, and a fields object is added only when the
 * export issue has fields.
 */
using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.UIHandlers;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Moves an issue through one transition; fields of the export issue, where it has any, are
    /// set on the transition screen.
    /// </summary>
    public class TransitionIssueRequest : JiraRestRequest
    {
        public string TransitionId { get; private set; }

        public ExportIssue Issue { get; private set; }

        public JIRAExportManager ExportManager { get; private set; }

        public TransitionIssueRequest(string serverUrl, string username, string password, string transitionId, ExportIssue issue, JIRAExportManager jiraExportMgr)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            TransitionId = transitionId;
            Issue = issue;
            ExportManager = jiraExportMgr;
            // Issue must not be null, because its id or key is escaped into the URL here.
            Uri = string.Format(Constants.RequestUrls.TransitionIssue, ServerUrl, System.Uri.EscapeDataString(issue.IssueIdOrKey));
        }

        protected override object GetBody()
        {
            var body = new Dictionary<string, object>
            {
                { "transition", new Dictionary<string, object> { { "id", TransitionId } } }
            };

            // False stops IssueFieldsBody adding a project field. With no fields the body holds
            // the transition alone, e.g. {"transition":{"id":"31"}}.
            if (Issue.Fields.Count > 0)
                body["fields"] = IssueFieldsBody.GetFields(Issue, ExportManager, false);

            return body;
        }
    }
}
