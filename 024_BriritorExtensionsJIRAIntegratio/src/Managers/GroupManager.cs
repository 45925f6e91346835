/*
 * Fetches the members of the named JIRA groups and saves them for import, page by page. The public
 * method runs one paged request per group in parallel, limited by the context's thread count. The
 * private overload tags each member with the data connection name, saves that page, and calls
 * itself with the next start offset until a page comes back empty or short.
 */
using Briritor.Extensions.JIRAIntegration.Clients;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    public class GroupManager : IntegrationManager
    {
        public IGroupClient Client { get; set; }

        private List<int> _projectIds = new List<int>();

        public GroupManager(IntegrationContext context) : base(context)
        {
            Client = new GroupClient(context.HttpHelper, Context.TempDir);
        }

        public void GetGroupMembers(IEnumerable<string> groupNames)
        {
            Parallel.ForEach(groupNames, new ParallelOptions { MaxDegreeOfParallelism = Context.MaxThreadCount }, groupName =>
            {
                GetGroupMembersRequest request = new GetGroupMembersRequest(Context.ServerUrl, Context.Username, Context.Password, groupName, 0, Context.PageSize);
                GetGroupMembers(request);
            });
        }

        private void GetGroupMembers(GetGroupMembersRequest request)
        {
            // A new container for each page, so each SaveData call writes only this page's
            // members.
            JIRASoftwareData jiraData = new JIRASoftwareData();
            GetGroupMembersResponse getGroupMembersResponse = Client.GetGroupMembers(request);
            if (getGroupMembersResponse.GroupMembers.Count == 0)
            {
                return;
            }
            foreach (GroupMember groupMember in getGroupMembersResponse.GroupMembers)
            {
                groupMember.DataConnectionName = Context.DataConnectionName;
                jiraData.GroupMembers.Add(groupMember);
            }
            SaveData(jiraData, Context.TempDir, Context.ImportFile);
            if (getGroupMembersResponse.GroupMembers.Count < getGroupMembersResponse.MaxResults)
            {
                return; //If there are less items than the page size I reach the end and there is no requirement to recall the url service.
            }
            // For example, with MaxResults 50, a full page of 50 moves StartAt from 0 to 50 and
            // fetches again, while a page of 20 stops at the check above.
            request.StartAt += (int)getGroupMembersResponse.MaxResults;
            GetGroupMembers(request);
        }
    }
}
