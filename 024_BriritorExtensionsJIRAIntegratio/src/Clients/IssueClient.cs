/*
 * Maps each issue-related call onto one round trip through JiraClient.ExecuteRequest, so every
 * method here builds a fresh unmarshaller, passes it together with the request, and returns or
 * discards what that unmarshaller produces. Request preparation, sending, error wrapping and
 * temp-file handling all happen in the base class, and nothing is stored between calls. The only
 * per-call inputs besides the request are the custom-field map for searches and the field id for
 * bulk-create searches.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Data.Unmarshallers;
using Briritor.Extensions.JIRAIntegration.Interfaces;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    public class IssueClient : JiraClient, IIssueClient
    {
        /// <summary>
        /// The helper and temp directory go straight to JiraClient, which keeps them for every
        /// later call and disposes the helper when this client is disposed.
        /// </summary>
        public IssueClient(IHttpHelper httpHelper, string tempDir) : base(httpHelper, tempDir) { }

        /// <summary>
        /// The customFields map goes into a new SearchIssuesUnmarshaller on each call, so each
        /// search is parsed with the map supplied for that call rather than any state kept on the
        /// client.
        /// </summary>
        public SearchIssuesResponse SearchIssues(SearchIssueRequest request, Dictionary<string, JiraIssueField> customFields)
        {
            var unmarshaller = new SearchIssuesUnmarshaller(customFields);
            return ExecuteRequest(request, unmarshaller);
        }

        /// <summary>
        /// Same search request type as SearchIssues, but the reply is read by
        /// BulkCreateSearchIssuesUnmarshaller, which receives only the single jiraFieldId.
        /// </summary>
        public BulkCreateSearchIssueResponse BulkCreateSearchIssues(SearchIssueRequest request, string jiraFieldId)
        {
            var unmarshaller = new BulkCreateSearchIssuesUnmarshaller(jiraFieldId);
            return ExecuteRequest(request, unmarshaller);
        }

        public GetSprintIssuesRankResponse GetSprintIssuesRank(GetSprintIssueRankRequest request)
        {
            var unmarshaller = new GetSprintIssuesRankUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        public GetIssueCreateMetaResponse GetIssueCreateMeta(GetIssueCreateMetaRequest request)
        {
            var unmarshaller = new GetIssueCreateMetaUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        public GetIssueEditMetaResponse GetIssueEditMeta(GetIssueEditMetaRequest request)
        {
            var unmarshaller = new GetIssueEditMetaUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        public GetIssueTransitionMetaResponse GetIssueTransitionMeta(GetIssueTransitionMetaRequest request)
        {
            var unmarshaller = new GetIssueTransitionMetaUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        public GetIssueFieldsResponse GetIssueFieldsIds(GetIssueRequest request)
        {
            var unmarshaller = new GetIssueFieldsUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        public CreateIssuesBulkResponse CreateIssuesBulk(CreateIssuesBulkRequest request)
        {
            var unmarshaller = new CreateIssuesBulkUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        public CreateIssueResponse CreateIssue(CreateIssueRequest request)
        {
            var unmarshaller = new CreateIssueUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        /// <summary>
        /// An edit's reply is parsed by the same CreateIssueUnmarshaller used for creation, so both
        /// operations return a CreateIssueResponse.
        /// </summary>
        public CreateIssueResponse EditIssue(EditIssueRequest request)
        {
            var unmarshaller = new CreateIssueUnmarshaller();
            return ExecuteRequest(request, unmarshaller);
        }

        /// <summary>
        /// The reply is still parsed by TransitionIssueUnmarshaller, but its result is dropped, so
        /// a caller learns of failure only through an exception from ExecuteRequest or the
        /// unmarshaller.
        /// </summary>
        public void TransitionIssue(TransitionIssueRequest request)
        {
            var unmarshaller = new TransitionIssueUnmarshaller();
            ExecuteRequest(request, unmarshaller);
        }

        /// <summary>
        /// Delete, link, attachment and comment calls all use EmptyResponseUnmarshaller and return
        /// nothing, so the absence of an exception is the only sign of success.
        /// </summary>
        public void DeleteIssue(DeleteIssueRequest request)
        {
            var unmarshaller = new EmptyResponseUnmarshaller();
            ExecuteRequest(request, unmarshaller);
        }
        public void CreateIssueLink(CreateIssueLinkRequest request)
        {
            var unmarshaller = new EmptyResponseUnmarshaller();
            ExecuteRequest(request, unmarshaller);
        }

        public void CreateIssueAttachment(CreateIssueAttachmentRequest request)
        {
            var unmarshaller = new EmptyResponseUnmarshaller();
            ExecuteRequest(request, unmarshaller);
        }

        public void CreateIssueComment(CreateIssueCommentRequest request)
        {
            var unmarshaller = new EmptyResponseUnmarshaller();
            ExecuteRequest(request, unmarshaller);
        }
    }
}
