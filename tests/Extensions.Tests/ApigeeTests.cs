using System.Collections.Generic;
using Briritor.Extensions.ApigeeInterface;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 009: the Apigee import maps the management API's proxies into its rows: the proxy with its
    /// dates as UTC text, and one operation per conditioned flow with the path and verb quoted in
    /// the condition.
    /// </summary>
    public class ApigeeTests
    {
        [Fact]
        public void ProxyFlowsBecomeOperationsWithPathAndVerb()
        {
            var proxy = new APIProxy { Name = "orders", Revision = "3", CreatedAt = "1700000000000", LastModifiedAt = "0" };
            var endpoint = new ProxyEndpoint();
            endpoint.Flows.Add(new Flow { Name = "getOrders", Condition = "(proxy.pathsuffix MatchesPath \"/orders\") and (request.verb = \"GET\")" });
            endpoint.Flows.Add(new Flow { Name = "default" });
            proxy.proxyEndPointDetails.Add(endpoint);
            var context = new ApigeeContext { CustomApiId = 5 };
            var data = new Data();

            Utility.MapApiProxyInfo(context, new List<APIProxy> { proxy }, data);

            Assert.Equal("5", data.APIProxies[0].ApiId);
            Assert.Equal("2023-11-14 22:13:20 Z", data.APIProxies[0].CreationDate);
            Assert.Equal("1970-01-01 00:00:00 Z", data.APIProxies[0].LastModifiedDate);
            Assert.Single(data.APIProxyOperations);
            Assert.Equal("/orders", data.APIProxyOperations[0].Path);
            Assert.Equal("GET", data.APIProxyOperationMethods[0].MethodType);
            Assert.Equal(6, context.CustomApiId);
        }
    }
}
