namespace BellaTra.SamlConfig.V0
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlRootAttribute("SAMLConfiguration", Namespace="urn:componentspace:SAML:2.0:configuration", IsNullable=false)]
    public class SAMLConfigurationType {
        
        private IdentityProviderType identityProviderField;
        
        private ServiceProviderType serviceProviderField;
        
        private PartnerIdentityProviderType[] partnerIdentityProviderField;
        
        private PartnerServiceProviderType[] partnerServiceProviderField;

        private bool reloadOnConfigurationChangeField;

        private TraceLevelType traceLevelField;

        private bool traceLevelFieldSpecified;

        public SAMLConfigurationType() {
            this.reloadOnConfigurationChangeField = true;
        }
        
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
        
        [System.Xml.Serialization.XmlElementAttribute("PartnerIdentityProvider")]
        public PartnerIdentityProviderType[] PartnerIdentityProvider {
            get {
                return this.partnerIdentityProviderField;
            }
            set {
                this.partnerIdentityProviderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PartnerServiceProvider")]
        public PartnerServiceProviderType[] PartnerServiceProvider {
            get {
                return this.partnerServiceProviderField;
            }
            set {
                this.partnerServiceProviderField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ReloadOnConfigurationChange {
            get {
                return this.reloadOnConfigurationChangeField;
            }
            set {
                this.reloadOnConfigurationChangeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TraceLevelType TraceLevel {
            get {
                return this.traceLevelField;
            }
            set {
                this.traceLevelField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TraceLevelSpecified {
            get {
                return this.traceLevelFieldSpecified;
            }
            set {
                this.traceLevelFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    public class IdentityProviderType : LocalProviderType {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IdentityProviderType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    public abstract class LocalProviderType : ProviderType {
    }
}
