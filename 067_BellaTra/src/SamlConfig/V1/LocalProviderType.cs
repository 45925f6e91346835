namespace BellaTra.SamlConfig.V1
{

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IdentityProviderType))]
    public abstract class LocalProviderType : ProviderType {
        
    }
}
