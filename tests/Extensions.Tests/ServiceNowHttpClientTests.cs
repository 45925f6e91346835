using System;
using System.Text;
using Briritor.Extensions.ServiceNowDataGetter;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 026: the Basic authorization ServiceNowHttpClient sends keeps a user name or password with
    /// non-ASCII characters (UTF-8), instead of turning them into question marks.
    /// </summary>
    public class ServiceNowHttpClientTests
    {
        [Fact]
        public void BasicAuthorizationKeepsNonAsciiCredentials()
        {
            using (var service = new LocalHttpService(r => (200, "{}")))
            {
                var access = new ServiceAccessInfo { service = service.BaseUrl, apipath = "api/now", username = "jürgen", password = "päss", AutomaticSwitchToBasic = true };
                var client = new ServiceNowHttpClient(access);
                client.CreateHttpClient(null);

                client.GetHttpResponse("api/now/table/x");

                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("jürgen:päss")), Assert.Single(service.Authorizations));
            }
        }
    }
}
