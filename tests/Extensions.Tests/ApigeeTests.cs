/*
 * Tests of the Apigee import. They cover Utility mapping proxies into Data rows, the choice of
 * proxy revision that updates a service, ApigeeManager reading companies and developers, JSON and
 * XML reading of apps and proxy endpoints, and the paging of company apps by ManagementAPI. The
 * HTTP tests answer from a LocalHttpService that routes by path or query and records request URLs,
 * so the number of calls can be asserted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AlfaCore;
using Briritor.Extensions.ApigeeInterface;
using Data = Briritor.Extensions.ApigeeInterface.Data;
using Newtonsoft.Json;
using QuanoLix;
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
            // CreatedAt and LastModifiedAt are text holding milliseconds since the Unix epoch.
            // 1700000000000 ms is 1,700,000,000 seconds, and "0" maps to the epoch itself, both
            // written as UTC text as asserted below.
            var proxy = new APIProxy { Name = "orders", Revision = "3", CreatedAt = "1700000000000", LastModifiedAt = "0" };
            var endpoint = new ProxyEndpoint();
            // The condition quotes the path after MatchesPath and the verb after request.verb, and
            // the mapping reads both from it.
            endpoint.Flows.Add(new Flow { Name = "getOrders", Condition = "(proxy.pathsuffix MatchesPath \"/orders\") and (request.verb = \"GET\")" });
            // A flow with no condition gives no operation, so only one operation is expected.
            endpoint.Flows.Add(new Flow { Name = "default" });
            proxy.proxyEndPointDetails.Add(endpoint);
            // CustomApiId is the id given to the next proxy. It is used for this proxy (5) and
            // then incremented, to 6 after one proxy.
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
            // ConsiderRevision is off and the connection deploys to prod.
            var connection = new RepositoryConnection { Name = "gw", IntegrationConnection = new ApigeeDBConnection { ConsiderRevision = false, DeployedEnvironments = new List<string> { "prod" } } };
            var context = new ApigeeContext { config = new APIRepositoryConfig { RepositoryConnections = new RepositoryConnections() } };
            context.config.RepositoryConnections.RepositoryConnection.Add(connection);
            var data = new Data();
            // Five rows for revisions 2 to 6, of which only revisions 4 and 5 are deployed to
            // prod.
            foreach (var revision in new[] { "2", "3", "4", "5", "6" })
                data.APIProxies.Add(new ApigeeAPIProxy { ApiName = "orders", ApiRevision = revision, connectionName = "gw",
                    DeployedEnvironments = revision == "4" || revision == "5" ? new List<string> { "prod" } : new List<string>() });
            // Revision 2 groups sub-revisions 3 and 4, and revision 5 groups sub-revision 6.
            var groups = new List<ServiceRevision>
            {
                new ServiceRevision { ServiceName = "orders", Revision = 2, SubRevisions = new List<int> { 3, 4 }, ExternalId = "orders|2" },
                new ServiceRevision { ServiceName = "orders", Revision = 5, SubRevisions = new List<int> { 6 }, ExternalId = "orders|5" }
            };

            // data.APIProxies[3] is the row for revision 5.
            ApigeeAPIProxy chosen = Utility.GetServiceToUpdate(context, data, groups, data.APIProxies[3]);

            // Revision 4 is also deployed to prod, but it belongs to revision 2's group, so
            // revision 5 must be chosen.
            Assert.Equal("5", chosen.ApiRevision);
        }

        /// <summary>
        /// A data connection that selects only companies imports the organization's companies and
        /// no developers.
        /// </summary>
        [Fact]
        public void CompaniesAreImportedWhenOnlyCompaniesAreSelected()
        {
            var ms = new AlfaModelSource(true);
            // A connection class with an Organization property, whose value, org, sets the request
            // paths below.
            var dbClass = new AlfaClass("ApigeeConnection", 3101);
            dbClass.AddProperty(new AlfaProperty("Organization", AlfaValueType.String, false));
            dbClass.CreateGlobalProperties();
            ms.Classes.Add(dbClass);
            ms.SourceManager.AddClassInHash(dbClass);
            AlfaInstance dbConnection = ms.CreateTmpInstance(dbClass);
            dbConnection.PutValue("Organization", "org");
            // Requests are routed by path, and any other path gets an empty JSON object.
            using (var service = new LocalHttpService(request => request.Url.AbsolutePath == "/v1/organizations/org/companies"
                ? (200, "{\"company\":[{\"name\":\"acme\",\"attributes\":[]}]}")
                : request.Url.AbsolutePath == "/v1/organizations/org/developers"
                ? (200, "{\"developer\":[{\"email\":\"dev@acme.example\"}]}")
                : (200, "{}")))
            {
                var connection = new RepositoryConnection { Name = "gw", ServerUrl = service.BaseUrl, UserName = "u", Password = "p",
                    databaseConnection = dbConnection.Reference.ToString(), databaseConnectionName = "Apigee" };
                var context = new ApigeeContext { config = new APIRepositoryConfig { RepositoryConnections = new RepositoryConnections() }, apigeeDataConnections = new ApigeeDataConnectionWrraper() };
                context.config.RepositoryConnections.RepositoryConnection.Add(connection);
                // Only Company is selected as the import type for the gw connection.
                context.apigeeDataConnections.DataConnections.Add(new ApigeeDataConnection { Connection = "gw", ImportType = new List<string> { ImportTypes.Company } });
                var manager = new ApigeeManager();
                manager.SetContext(ms.Context);

                Assert.Equal("acme", Assert.Single(manager.GetCompany(context).Companies).Name);
                // The developers path would return one developer, so an empty list shows that
                // developers are skipped when they are not selected.
                Assert.Empty(manager.GetDeveloper(context).Developers);
            }
        }

        /// <summary>A credential that expires at a millisecond time is read with its app.</summary>
        [Fact]
        public void AnAppWhoseCredentialExpiresAtAMillisecondTimeIsRead()
        {
            AppWrapper apps = JsonConvert.DeserializeObject<AppWrapper>(
                "{\"app\":[{\"name\":\"orders-app\",\"credentials\":[{\"consumerKey\":\"k1\",\"expiresAt\":1735689600000,\"status\":\"approved\"}]}]}");

            Assert.Equal("orders-app", apps.app[0].name);
            // 1735689600000 is larger than Int32.MaxValue (2,147,483,647), so expiresAt must hold
            // a 64-bit value.
            Assert.Equal(1735689600000L, apps.app[0].credentials[0].expiresAt);
        }

        /// <summary>
        /// A company with 150 apps, at most 100 a page from the start key on: the second page is
        /// asked from the last app of the first, and then the paging stops.
        /// </summary>
        [Fact]
        public void CompanyAppsArePagedFromTheLastAppOfEachPage()
        {
            // Zero-padded names app-000 to app-149.
            var names = Enumerable.Range(0, 150).Select(i => "app-" + i.ToString("000")).ToList();
            int calls = 0;
            using (var service = new LocalHttpService(request =>
            {
                // A fourth request gets a 500 answer, which stops endless paging from going
                // unnoticed.
                if (++calls > 3)
                    return (500, "{}");
                // Without startKey the page starts at 0. Otherwise it starts at the named app,
                // inclusive. The first page is apps 0 to 99. The second asks from app-099 (index
                // 99) and returns 51 apps, 99 to 149, fewer than 100, which ends the paging.
                int from = request.QueryString["startKey"] == null ? 0 : names.IndexOf(request.QueryString["startKey"]);
                return (200, "{\"app\":[" + string.Join(",", names.Skip(from).Take(100).Select(n => "{\"name\":\"" + n + "\"}")) + "]}");
            }))
            {
                var context = new ApigeeContext { organization = "org", apigeeCon = new RepositoryConnection { ServerUrl = service.BaseUrl, UserName = "u", Password = "p" } };

                ManagementAPIsCompanyApp apps = ManagementAPI.GetCompanyAppInfo(context, new List<string> { "acme" });

                // Distinct removes app-099, which appears on both pages, leaving all 150 names in
                // order.
                Assert.Equal(names, apps.App.Select(a => a.Name).Distinct());
                // Exactly two requests.
                Assert.Equal(2, service.RequestUrls.Count);
            }
        }

        /// <summary>A proxy endpoint element of a bundle is read with its flows and connection.</summary>
        [Fact]
        public void AProxyEndpointIsReadFromItsBundleXml()
        {
            const string xml = "<ProxyEndpoint name=\"default\"><Description>Orders</Description><Flows><Flow name=\"getOrders\">"
                + "<Condition>(proxy.pathsuffix MatchesPath \"/orders\") and (request.verb = \"GET\")</Condition></Flow></Flows>"
                + "<HTTPProxyConnection><BasePath>/v1/orders</BasePath><VirtualHost>secure</VirtualHost></HTTPProxyConnection></ProxyEndpoint>";

            // The element is read with XmlSerializer, as a bundle's XML would be.
            var endpoint = (ProxyEndpoint)new XmlSerializer(typeof(ProxyEndpoint)).Deserialize(new StringReader(xml));

            Assert.Equal("default", endpoint.Name);
            Flow flow = Assert.Single(endpoint.Flows);
            Assert.Equal("getOrders", flow.Name);
            Assert.Equal("(proxy.pathsuffix MatchesPath \"/orders\") and (request.verb = \"GET\")", flow.Condition);
            // BasePath is read from the nested HTTPProxyConnection element.
            Assert.Equal("/v1/orders", endpoint.HTTPProxyConnection.BasePath);
        }
    }
}
