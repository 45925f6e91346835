namespace BellaTra.SamlConfig.V3
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Base of the local and partner provider configurations of version 3; it names the derived
    /// types so that the serializer reads and writes them.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerIdentityProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LocalProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceProviderType))]
    public abstract class ProviderType {
    }
}
