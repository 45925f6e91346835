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

        /// <summary>
        /// A proxy linked to two services at revisions 2 and 5 (sub-revisions 3, 4 and 6): the
        /// service linked at revision 5 takes revision 5, not revision 4 of the other service.
        /// </summary>
        [Fact]
        public void ServiceUpdateTakesTheRevisionOfItsOwnGroup()
        {
            var connection = new RepositoryConnection { Name = "gw", IntegrationConnection = new ApigeeDBConnection { ConsiderRevision = false, DeployedEnvironments = new List<string> { "prod" } } };
            var context = new ApigeeContext { config = new APIRepositoryConfig { RepositoryConnections = new RepositoryConnections() } };
            context.config.RepositoryConnections.RepositoryConnection.Add(connection);
            var data = new Data();
            foreach (var revision in new[] { "2", "3", "4", "5", "6" })
                data.APIProxies.Add(new ApigeeAPIProxy { ApiName = "orders", ApiRevision = revision, connectionName = "gw",
                    DeployedEnvironments = revision == "4" || revision == "5" ? new List<string> { "prod" } : new List<string>() });
            var groups = new List<ServiceRevision>
            {
                new ServiceRevision { ServiceName = "orders", Revision = 2, SubRevisions = new List<int> { 3, 4 }, ExternalId = "orders|2" },
                new ServiceRevision { ServiceName = "orders", Revision = 5, SubRevisions = new List<int> { 6 }, ExternalId = "orders|5" }
            };

            ApigeeAPIProxy chosen = Utility.GetServiceToUpdate(context, data, groups, data.APIProxies[3]);

            Assert.Equal("5", chosen.ApiRevision);
        }
    }
}
