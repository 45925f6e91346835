/*
 * Builds the paged GET call for a group's members. The group name travels as a query parameter,
 * not in the path, next to a flag that asks for inactive users too.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.JIRAIntegration.Data.Requests
{
    /// <summary>
    /// Lists a page of the members of a group, the inactive ones too.
    /// </summary>
    public class GetGroupMembersRequest : PagedJiraRestRequest
    {
        public string GroupName { get; private set; }

        public GetGroupMembersRequest(string serverUrl, string username, string password, string groupName, int startAt, int maxResults)
            : base(serverUrl, username, password, startAt, maxResults)
        {
            GroupName = groupName;
            Uri = string.Format(Constants.RequestUrls.GetGroupMembers, ServerUrl);
        }

        protected override void AddParameters(IDictionary<string, string> parameters)
        {
            parameters["groupname"] = GroupName;
            parameters["includeInactiveUsers"] = "true";
            // Calling the base adds startAt and maxResults to these two; without it the paging
            // parameters would not be sent.
            base.AddParameters(parameters);
        }
    }
}
