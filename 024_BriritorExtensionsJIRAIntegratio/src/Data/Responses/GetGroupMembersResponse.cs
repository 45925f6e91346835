using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Responses
{
    /// <summary>
    /// A page of the members of a group.
    /// </summary>
    public class GetGroupMembersResponse
    {
        public int? MaxResults { get; set; }

        public int? StartAt { get; set; }

        public int? Total { get; set; }

        public bool? IsLast { get; set; }

        public List<GroupMember> GroupMembers { get; set; } = new List<GroupMember>();
    }
}
