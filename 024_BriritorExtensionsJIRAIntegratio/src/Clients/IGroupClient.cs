/*
 * Declares one call that fetches group members, with a request going in and a typed response
 * coming out.
 */
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    public interface IGroupClient
    {
        GetGroupMembersResponse GetGroupMembers(GetGroupMembersRequest request);
    }
}
