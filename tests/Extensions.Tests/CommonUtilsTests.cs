/*
 * Sends two GET contents at once through a single AlfaRestClient to a local HTTP service, and
 * checks that each recorded URL has only its own query parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlfaCore.Net;
using Briritor.Extensions.Helpers;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 023: the parallel GET of several contents through one shared AlfaRestClient sends each
    /// content with its own parameters only.
    /// </summary>
    public class CommonUtilsTests
    {
        [Fact]
        public async Task ParallelRequestSendsEachContentWithItsOwnParameters()
        {
            using (var service = new LocalHttpService(r => (200, "{}")))
            {
                var first = new PostContent { url = service.BaseUrl + "groups" };
                first.Parameters.Add(new RestParameter { Name = "page", Value = "1", Type = RestParameterType.QueryString });
                var second = new PostContent { url = service.BaseUrl + "users" };
                second.Parameters.Add(new RestParameter { Name = "team", Value = "a", Type = RestParameterType.QueryString });

                // Both contents share one client, so a parameter carried over from one to the
                // other would appear as an extra query item.
                await CommonUtils.ParallelRequest(new AlfaRestClient(), new List<PostContent> { first, second });

                // The URLs are sorted before the comparison because the parallel requests can
                // arrive in either order.
                Assert.Equal(new[] { "/groups?page=1", "/users?team=a" }, service.RequestUrls.OrderBy(u => u));
            }
        }
    }
}
