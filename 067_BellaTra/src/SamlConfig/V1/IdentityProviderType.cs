namespace BellaTra.SamlConfig.V1
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    public class IdentityProviderType : LocalProviderType {
        
        private string singleSignOnServiceUrlField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SingleSignOnServiceUrl {
            get {
                return this.singleSignOnServiceUrlField;
            }
            set {
                this.singleSignOnServiceUrlField = value;
            }
        }

        public IdentityProviderType()
        {
        }
    }
}
