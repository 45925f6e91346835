using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlfaCore;
using Briritor.Extensions.AzureIntegration;
using Briritor.Extensions.AzureIntegration.Data.Unmarshallers;
using Briritor.Extensions.Helpers;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 017: the Azure import handler, found as the engine finds the import handler of the
    /// extension Azure, checks its configuration against the configuration's schema before it
    /// signs in anywhere.
    /// </summary>
    public class AzureTests
    {
        private const string Xsd = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">"
            + "<xs:element name=\"AzureConfig\"><xs:complexType><xs:sequence>"
            + "<xs:element name=\"DataConnection\" maxOccurs=\"unbounded\"><xs:complexType>"
            + "<xs:attribute name=\"Name\" type=\"xs:string\" use=\"required\"/></xs:complexType></xs:element>"
            + "</xs:sequence></xs:complexType></xs:element></xs:schema>";

        [Fact]
        public void ImportRefusesAConfigurationThatBreaksItsSchema()
        {
            var host = new ExtensionHost();
            host.DefineExtension(AlfaExtensions.Azure, typeof(ADIFImportHandler).Assembly);
            host.AddXmlObject("AzureConfig", "<AzureConfig>\n<DataConnection TenantId=\"t\"/>\n</AzureConfig>", Xsd);

            AlfaExecutable handler = host.Extensions.CreateCodeHandler<AlfaExecutable>(AlfaExtensions.Azure, "ADIF_ImportHandler", "");
            var scheme = new ADIF_ImportScheme { Name = "Azure import" };
            var importSet = new ADIF_XmlImportSet(scheme) { ExecutionInstructions = "Prod", ImportFile = "azure.xml" };

            var ex = Assert.Throws<AlfaDataGetterException>(() =>
                ExtensionHost.CallJob(handler, "ADIF_ImportHandler", "OnGetImportData", new ADIF_Import(), importSet, "."));

            Assert.Contains("Name", ex.Message);
            Assert.Contains("Line: 2", ex.Message);
        }

        /// <summary>
        /// The import reads the configuration as the import handler hands it over: a connection
        /// written self-closing, or one after a self-closing AdditionalProxies, is found by name.
        /// </summary>
        [Theory]
        [InlineData("<AzureConfig><DataConnections><DataConnection Name=\"Prod\" TenantId=\"t\" SubscriptionId=\"s\" ClientId=\"c\" ClientSecret=\"x\"/></DataConnections></AzureConfig>")]
        [InlineData("<AzureConfig><Proxy><AdditionalProxies/></Proxy><DataConnections><DataConnection Name=\"Prod\" TenantId=\"t\" SubscriptionId=\"s\" ClientId=\"c\" ClientSecret=\"x\"></DataConnection></DataConnections></AzureConfig>")]
        public void ImportConfigFindsTheSelectedConnection(string aConfig)
        {
            var config = new ImportConfig(aConfig, new List<string> { "Prod" }, new List<string>(), ".", "azure.xml");
            config.Validate();

            Assert.Equal("s", config.GetSelectedDataConnections().Single().SubscriptionId);
        }

        /// <summary>
        /// A virtual network keeps its own name and resource group when its properties hold a
        /// peering with a name and id of its own.
        /// </summary>
        [Fact]
        public void VirtualNetworkKeepsItsNameBesideAPeering()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "{\"value\":[{\"name\":\"vnet1\",\"id\":\"/subscriptions/s/resourceGroups/rg1/providers/Microsoft.Network/virtualNetworks/vnet1\","
                + "\"etag\":\"e1\",\"properties\":{\"provisioningState\":\"Succeeded\",\"virtualNetworkPeerings\":[{\"name\":\"peer1\","
                + "\"id\":\"/subscriptions/s/resourceGroups/rg2/providers/Microsoft.Network/virtualNetworks/vnet2/virtualNetworkPeerings/peer1\","
                + "\"etag\":\"e2\",\"properties\":{\"provisioningState\":\"Updating\"}}]}}]}");
            try
            {
                var network = ListOfVirtualNetworksJsonUnmarshaller.Instance.Unmarshall(file).VirtualNetworks.Single();

                Assert.Equal("vnet1", network.Name);
                Assert.Equal("rg1", network.ResourceGroup);
                Assert.Equal("Succeeded", network.ProvisioningState);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
