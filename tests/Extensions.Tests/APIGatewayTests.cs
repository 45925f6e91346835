using System.Linq;
using AlfaCore;
using Briritor.Extensions.APIGatewayInterface;
using Briritor.Extensions.APIGatewayInterface.Config.Models;
using Data = Briritor.Extensions.APIGatewayInterface.API.Models.Data;
using Briritor.Extensions.Helpers;
using QuanoLix;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 008: the API Gateway import handler, found as the engine finds the import handler of the
    /// extension APIG, takes the execution instructions of the scheme's own assistant set and
    /// stops with the name of the configuration it lacks before it signs in anywhere; a page of
    /// the gateway's policy search lists every policy, named or not.
    /// </summary>
    public class APIGatewayTests
    {
        [Fact]
        public void ImportStopsNamingTheMissingGatewayConfiguration()
        {
            var host = new ExtensionHost();
            host.DefineExtension(AlfaExtensions.APIG, typeof(APIGatewayManager).Assembly);
            AlfaExecutable handler = host.Extensions.CreateCodeHandler<AlfaExecutable>(AlfaExtensions.APIG, "ADIF_ImportHandler", "");

            var scheme = new ADIF_ImportScheme { Name = "API Gateway import", Assistant = "APIGateway" };
            var other = new ADIF_XmlImportSet(scheme) { Assistant = "Other" };
            var gateway = new ADIF_XmlImportSet(scheme) { Assistant = "APIGateway", ExecutionInstructions = "Gateway1", ImportFile = "apig.json" };
            scheme.Items.Add(other);
            scheme.Items.Add(gateway);

            // the instructions are the assistant set's, whichever set of the scheme runs
            var refused = Assert.Throws<AlfaDataGetterException>(() =>
                ExtensionHost.CallJob(handler, "ADIF_ImportHandler", "OnGetImportData", new LoggedImport(host.MS), other, "."));
            Assert.DoesNotContain("execution instructions", refused.Message, System.StringComparison.OrdinalIgnoreCase);
            Assert.Contains("APIGatewayConfig", refused.Message);
        }

        [Fact]
        public void APolicyWithEmptyNamesIsListedAndTheNextKeepsItsName()
        {
            // a page of the gateway's policy search, as GetPolicies reads it
            Data data = JsonUtils.DeserializeObject<Data>(
                "{\"policy\":[{\"id\":\"p1\",\"names\":[],\"descriptions\":[]},{\"id\":\"p2\",\"names\":[{\"value\":\"Logging\"}]}]}");

            Assert.Equal(new[] { "p1", "p2" }, data.PolicyTT.Select(p => p.id));
            Assert.Null(data.PolicyTT[0].name);
            Assert.Equal("Logging", data.PolicyTT[1].name);
        }

        /// <summary>The global policies that the gateway's policy search finds are returned.</summary>
        [Fact]
        public void GlobalPoliciesFoundBySearchAreReturned()
        {
            using (var service = new LocalHttpService(request => (200, "{\"policy\":[{\"id\":\"g1\"},{\"id\":\"g2\"}]}")))
            {
                var connection = new APIGatewayConnection { ServerUrl = service.BaseUrl, BasePath = "rest/apigateway/", Attributes = new ConnectionAttributes(10, 0) };
                var config = new APIGatewayConfig { CurrentDataConnection = connection };

                var policies = new APIGatewayManager().GetGlobalPolicies(config);

                Assert.Equal(new[] { "g1", "g2" }, policies.Select(p => p.id).OrderBy(id => id));
                Assert.Equal("/rest/apigateway/search", Assert.Single(service.RequestUrls));
            }
        }
    }

    /// <summary>An import whose session log the handler writes to, as the ADIF run gives it.</summary>
    internal class LoggedImport : ADIF_Import
    {
        public LoggedImport(AlfaModelSource aMS)
        {
            logWriter = new ADIF_LogWriter(aMS, null, Arguments);
        }
    }
}
