// Stand-in for ComponentSpace.Saml2.Metadata.Export (not served by NuGet): writes the SAML metadata of
// the local service provider from the "SAML" configuration section
// (Configurations:0:LocalServiceProviderConfiguration: Name, AssertionConsumerServiceUrl, SingleLogoutServiceUrl).
using System.Threading.Tasks;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using Microsoft.Extensions.Configuration;

namespace ComponentSpace.Saml2.Metadata.Export
{
    public interface IConfigurationToMetadata
    {
        Task<EntityDescriptor> ExportAsync();
    }

    public class ConfigurationToMetadata : IConfigurationToMetadata
    {
        private readonly IConfigurationSection _samlSection;

        public ConfigurationToMetadata(IConfigurationSection samlSection)
        {
            _samlSection = samlSection;
        }

        public Task<EntityDescriptor> ExportAsync()
        {
            IConfigurationSection local = _samlSection?.GetSection("Configurations:0:LocalServiceProviderConfiguration");
            string name = local?["Name"];
            if (string.IsNullOrEmpty(name))
            {
                throw new SamlException("There is no local service provider configuration to export.");
            }
            return Task.FromResult(new EntityDescriptor
            {
                EntityID = name,
                AssertionConsumerServiceUrl = local["AssertionConsumerServiceUrl"],
                SingleLogoutServiceUrl = local["SingleLogoutServiceUrl"]
            });
        }
    }

    public class EntityDescriptor
    {
        private const string MetadataNamespace = "urn:oasis:names:tc:SAML:2.0:metadata";

        public string EntityID { get; set; }

        public string AssertionConsumerServiceUrl { get; set; }

        public string SingleLogoutServiceUrl { get; set; }

        public XmlElement ToXml()
        {
            var document = new XmlDocument();
            XmlElement entity = document.CreateElement("md", "EntityDescriptor", MetadataNamespace);
            entity.SetAttribute("entityID", EntityID);
            document.AppendChild(entity);

            XmlElement sp = document.CreateElement("md", "SPSSODescriptor", MetadataNamespace);
            sp.SetAttribute("protocolSupportEnumeration", "urn:oasis:names:tc:SAML:2.0:protocol");
            entity.AppendChild(sp);

            if (!string.IsNullOrEmpty(SingleLogoutServiceUrl))
            {
                XmlElement slo = document.CreateElement("md", "SingleLogoutService", MetadataNamespace);
                slo.SetAttribute("Binding", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect");
                slo.SetAttribute("Location", SingleLogoutServiceUrl);
                sp.AppendChild(slo);
            }
            if (!string.IsNullOrEmpty(AssertionConsumerServiceUrl))
            {
                XmlElement acs = document.CreateElement("md", "AssertionConsumerService", MetadataNamespace);
                acs.SetAttribute("Binding", "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST");
                acs.SetAttribute("Location", AssertionConsumerServiceUrl);
                acs.SetAttribute("index", "0");
                sp.AppendChild(acs);
            }
            return entity;
        }
    }
}
