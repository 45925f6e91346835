namespace BellaTra.SamlConfig.V2
{

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    public class ServiceProviderType : LocalProviderType {
        
        private string assertionConsumerServiceUrlField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AssertionConsumerServiceUrl {
            get {
                return this.assertionConsumerServiceUrlField;
            }
            set {
                this.assertionConsumerServiceUrlField = value;
            }
        }

        public ServiceProviderType()
        {
        }
    }
}
