namespace BellaTra.SamlConfig.V1
{

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlRootAttribute("SAMLConfigurations", Namespace="urn:componentspace:SAML:2.0:configuration", IsNullable=false)]
    public class SAMLConfigurationsType {
        
        private SAMLConfigurationType[] sAMLConfigurationField;
        
        private bool reloadOnConfigurationChangeField;
        
        private TraceLevelType traceLevelField;
        
        private bool traceLevelFieldSpecified;
        
        private bool validateMessagesAgainstSchemaField;

        public SAMLConfigurationsType() {
            this.reloadOnConfigurationChangeField = true;
            this.validateMessagesAgainstSchemaField = false;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SAMLConfiguration")]
        public SAMLConfigurationType[] SAMLConfiguration {
            get {
                return this.sAMLConfigurationField;
            }
            set {
                this.sAMLConfigurationField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ValidateMessagesAgainstSchema {
            get {
                return this.validateMessagesAgainstSchemaField;
            }
            set {
                this.validateMessagesAgainstSchemaField = value;
            }
        }
    }
}
