using System.Collections.Generic;
using Xunit;
using ZendeLin.MMRepository;

namespace WebClient.Tests
{
    /// <summary>
    /// 046's repository object info (RepositoryObjectInfo): an info found in a list by object
    /// equality can be removed from it, and an info for the same object type and name matches.
    /// </summary>
    public class RepositoryObjectInfoTests
    {
        [Fact]
        public void An_info_for_the_same_object_is_found_and_removed_from_a_list()
        {
            RepositoryObjectInfo info = new RepositoryObjectInfo("View_Orders", "Orders", "View", "Views");
            List<RepositoryObjectInfo> items = new List<RepositoryObjectInfo> { info };

            Assert.Contains(new RepositoryObjectInfo("View_Orders", "Orders", "View", "Views"), items);
            Assert.True(items.Remove(info));
            Assert.Empty(items);
        }
    }
}
