using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlfaCore;
using Briritor.Extensions.CentraSiteInterface;
using Briritor.Extensions.CentraSiteInterface.Data;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 019: the CentraSite service-registry manager, found as the engine finds the solution manager
    /// of the extension CentraSite, fetches the registry's assets that carry a Briritor GUID, of the
    /// mapped asset types, and marks them with the registry connection they came from.
    /// </summary>
    public class CentraSiteTests
    {
        private const string Assets = "[{\"key\":\"uddi:42\",\"assetType\":\"Service\",\"version\":\"2.0\"}]";

        [Fact]
        public void ServiceUpdateFetchesTheSynchronizedAssetsOfTheConnection()
        {
            using (var service = new LocalHttpService(r => (200, Assets)))
            {
                var host = new ExtensionHost();
                host.DefineExtension(AlfaExtensions.CentraSite, typeof(CentraSiteManager).Assembly);
                var manager = host.Extensions.CreateSolutionManager<CentraSiteManager>(AlfaExtensions.CentraSite, "ServiceRegistryManager");
                // the configuration as the import step hands it over (CentraSiteInvoker), its
                // connection with the repository's connection object it is bound to
                manager._csConfig = new CentraSiteConfig
                {
                    Connections = new List<Connection> { new Connection
                    {
                        Name = "CS1", CentraSiteURL = service.BaseUrl.TrimEnd('/'), CentraSiteUsername = "reader", CentraSitePassword = "pw", Proxy = "None",
                        AssetTypeMappings = new AssetTypeMappings { AssetTypeMapping = new List<AssetTypeMapping> { new AssetTypeMapping { CentraSiteAssetType = "Service", BriritorStereotype = "Web Service" } } },
                        csDBCon = new CentraSiteDBConnection { REFSTR = "5-7", Name = "CentraSite production", Connection = "CS1" }
                    } }
                };

                List<csService> services = manager.SynchronizeAllServices();

                Assert.Equal("uddi:42", services.Single().key);
                Assert.Equal("5-7", services[0].databaseConnection);
                string request = service.RequestUrls.Single();
                Assert.StartsWith("/CentraSite/api/assets?", request);
                Assert.Contains("attributeName=BRIRITOR_GUID", request);
                Assert.Contains("assetType=Service", request);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.Default.GetBytes("reader:pw")), service.Authorizations[0]);
            }
        }
    }
}
