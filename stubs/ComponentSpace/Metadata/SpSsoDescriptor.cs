// Stand-in for ComponentSpace.Saml2.Metadata.SpSsoDescriptor (not served by NuGet): reads and writes
// md:SPSSODescriptor.
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
    public class SpSsoDescriptor : SsoDescriptorType
    {
        internal const string ElementName = "SPSSODescriptor";

        public bool? AuthnRequestsSigned { get; set; }

        public bool? WantAssertionsSigned { get; set; }

        public IList<AssertionConsumerService> AssertionConsumerServices { get; set; } = new List<AssertionConsumerService>();

        internal override XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = CreateRoleElement(document, ElementName);
            MetadataXml.SetOptional(element, "AuthnRequestsSigned", AuthnRequestsSigned);
            MetadataXml.SetOptional(element, "WantAssertionsSigned", WantAssertionsSigned);
            // Schema order: KeyDescriptor, SingleLogoutService, AssertionConsumerService.
            AddEndpoints(document, element, SingleLogoutServices, "SingleLogoutService");
            AddEndpoints(document, element, AssertionConsumerServices, "AssertionConsumerService");
            return element;
        }

        internal static SpSsoDescriptor Load(XmlElement element)
        {
            var descriptor = new SpSsoDescriptor();
            descriptor.LoadRole(element);
            descriptor.AuthnRequestsSigned = MetadataXml.GetOptionalBoolean(element, "AuthnRequestsSigned");
            descriptor.WantAssertionsSigned = MetadataXml.GetOptionalBoolean(element, "WantAssertionsSigned");
            LoadEndpoints(element, descriptor.SingleLogoutServices, "SingleLogoutService");
            LoadEndpoints(element, descriptor.AssertionConsumerServices, "AssertionConsumerService");
            return descriptor;
        }
    }
}
