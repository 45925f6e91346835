/*
 * Declares issue operations in two groups. The reads cover search, sprint rank, create, edit and
 * transition metadata, and field ids. The writes cover create, edit, transition, delete, link,
 * attachment and comment. Five of the write calls return void.
 */
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    public interface IIssueClient
    {
        /// <summary>
        /// Besides the request, search needs the custom field definitions, passed as a string-keyed
        /// dictionary of JiraIssueField.
        /// </summary>
        SearchIssuesResponse SearchIssues(SearchIssueRequest request, Dictionary<string, JiraIssueField> customFields);
        /// <summary>
        /// Uses the same SearchIssueRequest as SearchIssues, but takes one field id string in place
        /// of the field dictionary.
        /// </summary>
        BulkCreateSearchIssueResponse BulkCreateSearchIssues(SearchIssueRequest request, string jiraFieldId);
        GetSprintIssuesRankResponse GetSprintIssuesRank(GetSprintIssueRankRequest request);
        GetIssueCreateMetaResponse GetIssueCreateMeta(GetIssueCreateMetaRequest request);
        GetIssueEditMetaResponse GetIssueEditMeta(GetIssueEditMetaRequest request);
        GetIssueTransitionMetaResponse GetIssueTransitionMeta(GetIssueTransitionMetaRequest request);
        GetIssueFieldsResponse GetIssueFieldsIds(GetIssueRequest request);

        CreateIssuesBulkResponse CreateIssuesBulk(CreateIssuesBulkRequest request);
        CreateIssueResponse CreateIssue(CreateIssueRequest request);
        /// <summary>
        /// Edit returns CreateIssueResponse, the same result type as CreateIssue.
        /// </summary>
        CreateIssueResponse EditIssue(EditIssueRequest request);
        void TransitionIssue(TransitionIssueRequest request);
        void DeleteIssue(DeleteIssueRequest request);
        void CreateIssueLink(CreateIssueLinkRequest request);
        void CreateIssueAttachment(CreateIssueAttachmentRequest request);
        void CreateIssueComment(CreateIssueCommentRequest request);

    }
}
