using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalveDor.SAML;

namespace DesktopParts.Tests
{
    /// <summary>
    /// The SAML configuration dialog (067) and the system administrator's Federated SSO page (046)
    /// import an identity provider's metadata through SSOConfigurationManager; the web client (034)
    /// reads the result from config/saml.json under its folder (the SAML section and PartnerName).
    /// </summary>
    public class SsoConfigurationTests
    {
        private const string IdpMetadata =
            "<md:EntityDescriptor xmlns:md=\"urn:oasis:names:tc:SAML:2.0:metadata\" entityID=\"https://idp.example/saml\">" +
            "<md:IDPSSODescriptor protocolSupportEnumeration=\"urn:oasis:names:tc:SAML:2.0:protocol\">" +
            "<md:SingleSignOnService Binding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect\" Location=\"https://idp.example/sso\"/>" +
            "</md:IDPSSODescriptor></md:EntityDescriptor>";

        [Fact]
        public void Imported_identity_provider_is_written_where_the_web_client_reads_it()
        {
            string basePath = Path.Combine(Path.GetTempPath(), "sso-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(basePath);
            try
            {
                string metadataFile = Path.Combine(basePath, "idp.xml");
                File.WriteAllText(metadataFile, IdpMetadata);

                var manager = new SSOConfigurationManager("https://app.example/briritor", basePath);
                manager.ImportMetadataFromFile(metadataFile, true);

                JObject saml = JObject.Parse(File.ReadAllText(Path.Combine(basePath, "config", "saml.json")));
                Assert.Equal("https://idp.example/saml", (string)saml["PartnerName"]);
                JToken configuration = saml["SAML"]["Configurations"][0];
                Assert.Equal("https://app.example/briritor/", (string)configuration["LocalServiceProviderConfiguration"]["Name"]);
                JToken idp = configuration["PartnerIdentityProviderConfigurations"][0];
                Assert.Equal("https://idp.example/saml", (string)idp["Name"]);
                Assert.Equal("https://idp.example/sso", (string)idp["SingleSignOnServiceUrl"]);

                // A second manager on the folder reads the configuration back; without a service
                // provider certificate its metadata cannot be exported yet.
                var reread = new SSOConfigurationManager("https://app.example/briritor", basePath);
                Assert.Throws<SsoConfigurationException>(() => reread.ExportMetadata());
            }
            finally
            {
                Directory.Delete(basePath, true);
            }
        }
    }
}
