// Stand-in for ComponentSpace.Saml2.Metadata.IdpSsoDescriptor (not served by NuGet): reads and writes
// md:IDPSSODescriptor.
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata
{
    public class IdpSsoDescriptor : SsoDescriptorType
    {
        internal const string ElementName = "IDPSSODescriptor";

        public bool? WantAuthnRequestsSigned { get; set; }

        public IList<SingleSignOnService> SingleSignOnServices { get; set; } = new List<SingleSignOnService>();

        internal override XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = CreateRoleElement(document, ElementName);
            MetadataXml.SetOptional(element, "WantAuthnRequestsSigned", WantAuthnRequestsSigned);
            // Schema order: KeyDescriptor, SingleLogoutService, SingleSignOnService.
            AddEndpoints(document, element, SingleLogoutServices, "SingleLogoutService");
            AddEndpoints(document, element, SingleSignOnServices, "SingleSignOnService");
            return element;
        }

        internal static IdpSsoDescriptor Load(XmlElement element)
        {
            var descriptor = new IdpSsoDescriptor();
            descriptor.LoadRole(element);
            descriptor.WantAuthnRequestsSigned = MetadataXml.GetOptionalBoolean(element, "WantAuthnRequestsSigned");
            LoadEndpoints(element, descriptor.SingleLogoutServices, "SingleLogoutService");
            LoadEndpoints(element, descriptor.SingleSignOnServices, "SingleSignOnService");
            return descriptor;
        }
    }
}
