namespace BellaTra.SamlConfig.V1
{

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlRootAttribute("SAMLConfiguration", Namespace="urn:componentspace:SAML:2.0:configuration", IsNullable=false)]
    public class SAMLConfigurationType {
        
        private IdentityProviderType identityProviderField;
        
        private ServiceProviderType serviceProviderField;
        
        private PartnerIdentityProviderType[] partnerIdentityProvidersField;
        
        private PartnerServiceProviderType[] partnerServiceProvidersField;
        
        private string idField;

        public IdentityProviderType IdentityProvider {
            get {
                return this.identityProviderField;
            }
            set {
                this.identityProviderField = value;
            }
        }
        
        public ServiceProviderType ServiceProvider {
            get {
                return this.serviceProviderField;
            }
            set {
                this.serviceProviderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("PartnerIdentityProvider", IsNullable=false)]
        public PartnerIdentityProviderType[] PartnerIdentityProviders {
            get {
                return this.partnerIdentityProvidersField;
            }
            set {
                this.partnerIdentityProvidersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("PartnerServiceProvider", IsNullable=false)]
        public PartnerServiceProviderType[] PartnerServiceProviders {
            get {
                return this.partnerServiceProvidersField;
            }
            set {
                this.partnerServiceProvidersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
