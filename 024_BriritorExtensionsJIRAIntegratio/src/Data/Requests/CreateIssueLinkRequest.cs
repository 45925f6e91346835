using System.Collections.Generic;
using System.Net.Http;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.UIHandlers;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Links an issue (inward) to another issue (outward) by the relation name. The issues are
    /// named by id or by key, as the identifier type of the issue data type says.
    /// </summary>
    public class CreateIssueLinkRequest : JiraRestRequest
    {
        public string IssueIdOrKey { get; private set; }

        public ExportIssueLink IssueLink { get; private set; }

        public DataTypeIdentifierType IdentifierType { get; private set; }

        public CreateIssueLinkRequest(string serverUrl, string username, string password, string issueIdOrKey, ExportIssueLink issueLink, DataTypeIdentifierType issueDataTypeIdentifierType)
            : base(serverUrl, username, password, HttpMethod.Post)
        {
            IssueIdOrKey = issueIdOrKey;
            IssueLink = issueLink;
            IdentifierType = issueDataTypeIdentifierType;
            Uri = string.Format(Constants.RequestUrls.CreateIssueLink, ServerUrl);
        }

        protected override object GetBody()
        {
            string identifier = IdentifierType == DataTypeIdentifierType.ID ? "id" : "key";

            return new Dictionary<string, object>
            {
                { "type", new Dictionary<string, object> { { "name", IssueLink.RelationName } } },
                { "inwardIssue", new Dictionary<string, object> { { identifier, IssueIdOrKey } } },
                { "outwardIssue", new Dictionary<string, object> { { identifier, IssueLink.OutwardIssueIdOrKey } } }
            };
        }
    }
}
