/*
 * Tests AlfaRestClient against a LocalHttpService, which records the Authorization header and the
 * URL of each request it receives, indexed by call.
 */
using AlfaCore.Net;
using Briritor.Extensions.Helpers;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 023: AlfaRestClient made with a base URI sends the parameters added to it, and a client
    /// used twice sends its query string once.
    /// </summary>
    public class AlfaRestClientTests
    {
        [Fact]
        public void BaseUriClientSendsAddedAuthorizationHeader()
        {
            using (var service = new LocalHttpService(r => (200, "{}")))
            {
                // The base-URI constructor takes the server address, and ResourceUri adds the
                // path.
                var client = new AlfaRestClient(service.BaseUrl) { ResourceUri = "groups" };
                client.AddParameter(AlfaRestClient.GetBasicAuthParam("a", "b"));

                client.GetSync();

                // The header must be Basic followed by the Base64 form of the two credentials that
                // were added.
                Assert.Equal("Basic YTpi", service.Authorizations[0]);
            }
        }

        [Fact]
        public void SecondCallSendsTheQueryStringOnce()
        {
            using (var service = new LocalHttpService(r => (200, "{}")))
            {
                var client = new AlfaRestClient { Url = service.BaseUrl + "groups" };
                client.AddParameter(new RestParameter { Name = "page", Value = "1", Type = RestParameterType.QueryString });

                client.GetSync();
                // The second call reuses the client with its query parameter already added.
                client.GetSync();

                // Index 1 is the second request, and its URL must hold page=1 once.
                Assert.Equal("/groups?page=1", service.RequestUrls[1]);
            }
        }
    }
}
