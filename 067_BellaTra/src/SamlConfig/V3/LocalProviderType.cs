namespace BellaTra.SamlConfig.V3
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Base of the configurations of the local provider (this application's side) of version 3.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceProviderType))]
    public abstract class LocalProviderType : ProviderType {
    }
}
