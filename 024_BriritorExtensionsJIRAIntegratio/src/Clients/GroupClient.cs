using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Data.Unmarshallers;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    /// <summary>
    /// Reads a page of the members of a group; each member is marked with the request's group
    /// name, which the answer does not repeat.
    /// </summary>
    public class GroupClient : JiraClient, IGroupClient
    {
        public GroupClient(IHttpHelper httpHelper, string tempDir) : base(httpHelper, tempDir) { }

        public GetGroupMembersResponse GetGroupMembers(GetGroupMembersRequest request)
        {
            var unmarshaller = new GetGroupMembersUnmarshaller(request.GroupName);
            return ExecuteRequest(request, unmarshaller);
        }
    }
}
