namespace BellaTra.SamlConfig.V1
{

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerIdentityProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LocalProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IdentityProviderType))]
    public abstract class ProviderType {
        
        private string nameField;
        
        private string descriptionField;
        
        private string localCertificateStringField;
        
        private string localCertificateFileField;
        
        private string localCertificatePasswordField;
        
        private string localCertificatePasswordKeyField;
        
        private CertificateStoreLocationType localCertificateStoreLocationField;
        
        private CertificateStoreNameType localCertificateStoreNameField;
        
        private string localCertificateSerialNumberField;
        
        private string localCertificateThumbprintField;
        
        private string localCertificateSubjectField;
        
        private string secondaryLocalCertificateStringField;
        
        private string secondaryLocalCertificateFileField;
        
        private string secondaryLocalCertificatePasswordField;
        
        private string secondaryLocalCertificatePasswordKeyField;
        
        private CertificateStoreLocationType secondaryLocalCertificateStoreLocationField;
        
        private CertificateStoreNameType secondaryLocalCertificateStoreNameField;
        
        private string secondaryLocalCertificateSerialNumberField;
        
        private string secondaryLocalCertificateThumbprintField;
        
        private string secondaryLocalCertificateSubjectField;
        
        private string tertiaryLocalCertificateStringField;
        
        private string tertiaryLocalCertificateFileField;
        
        private string tertiaryLocalCertificatePasswordField;
        
        private string tertiaryLocalCertificatePasswordKeyField;
        
        private CertificateStoreLocationType tertiaryLocalCertificateStoreLocationField;
        
        private CertificateStoreNameType tertiaryLocalCertificateStoreNameField;
        
        private string tertiaryLocalCertificateSerialNumberField;
        
        private string tertiaryLocalCertificateThumbprintField;
        
        private string tertiaryLocalCertificateSubjectField;

        public ProviderType()
        {
            this.localCertificateStoreLocationField = CertificateStoreLocationType.LocalMachine;
            this.localCertificateStoreNameField = CertificateStoreNameType.My;
            this.secondaryLocalCertificateStoreLocationField = CertificateStoreLocationType.LocalMachine;
            this.secondaryLocalCertificateStoreNameField = CertificateStoreNameType.My;
            this.tertiaryLocalCertificateStoreLocationField = CertificateStoreLocationType.LocalMachine;
            this.tertiaryLocalCertificateStoreNameField = CertificateStoreNameType.My;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateString {
            get {
                return this.localCertificateStringField;
            }
            set {
                this.localCertificateStringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateFile {
            get {
                return this.localCertificateFileField;
            }
            set {
                this.localCertificateFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificatePassword {
            get {
                return this.localCertificatePasswordField;
            }
            set {
                this.localCertificatePasswordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificatePasswordKey {
            get {
                return this.localCertificatePasswordKeyField;
            }
            set {
                this.localCertificatePasswordKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType LocalCertificateStoreLocation {
            get {
                return this.localCertificateStoreLocationField;
            }
            set {
                this.localCertificateStoreLocationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType LocalCertificateStoreName {
            get {
                return this.localCertificateStoreNameField;
            }
            set {
                this.localCertificateStoreNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateSerialNumber {
            get {
                return this.localCertificateSerialNumberField;
            }
            set {
                this.localCertificateSerialNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateThumbprint {
            get {
                return this.localCertificateThumbprintField;
            }
            set {
                this.localCertificateThumbprintField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateSubject {
            get {
                return this.localCertificateSubjectField;
            }
            set {
                this.localCertificateSubjectField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateString {
            get {
                return this.secondaryLocalCertificateStringField;
            }
            set {
                this.secondaryLocalCertificateStringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateFile {
            get {
                return this.secondaryLocalCertificateFileField;
            }
            set {
                this.secondaryLocalCertificateFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificatePassword {
            get {
                return this.secondaryLocalCertificatePasswordField;
            }
            set {
                this.secondaryLocalCertificatePasswordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificatePasswordKey {
            get {
                return this.secondaryLocalCertificatePasswordKeyField;
            }
            set {
                this.secondaryLocalCertificatePasswordKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType SecondaryLocalCertificateStoreLocation {
            get {
                return this.secondaryLocalCertificateStoreLocationField;
            }
            set {
                this.secondaryLocalCertificateStoreLocationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType SecondaryLocalCertificateStoreName {
            get {
                return this.secondaryLocalCertificateStoreNameField;
            }
            set {
                this.secondaryLocalCertificateStoreNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateSerialNumber {
            get {
                return this.secondaryLocalCertificateSerialNumberField;
            }
            set {
                this.secondaryLocalCertificateSerialNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateThumbprint {
            get {
                return this.secondaryLocalCertificateThumbprintField;
            }
            set {
                this.secondaryLocalCertificateThumbprintField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateSubject {
            get {
                return this.secondaryLocalCertificateSubjectField;
            }
            set {
                this.secondaryLocalCertificateSubjectField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateString {
            get {
                return this.tertiaryLocalCertificateStringField;
            }
            set {
                this.tertiaryLocalCertificateStringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateFile {
            get {
                return this.tertiaryLocalCertificateFileField;
            }
            set {
                this.tertiaryLocalCertificateFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificatePassword {
            get {
                return this.tertiaryLocalCertificatePasswordField;
            }
            set {
                this.tertiaryLocalCertificatePasswordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificatePasswordKey {
            get {
                return this.tertiaryLocalCertificatePasswordKeyField;
            }
            set {
                this.tertiaryLocalCertificatePasswordKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType TertiaryLocalCertificateStoreLocation {
            get {
                return this.tertiaryLocalCertificateStoreLocationField;
            }
            set {
                this.tertiaryLocalCertificateStoreLocationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType TertiaryLocalCertificateStoreName {
            get {
                return this.tertiaryLocalCertificateStoreNameField;
            }
            set {
                this.tertiaryLocalCertificateStoreNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateSerialNumber {
            get {
                return this.tertiaryLocalCertificateSerialNumberField;
            }
            set {
                this.tertiaryLocalCertificateSerialNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateThumbprint {
            get {
                return this.tertiaryLocalCertificateThumbprintField;
            }
            set {
                this.tertiaryLocalCertificateThumbprintField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateSubject {
            get {
                return this.tertiaryLocalCertificateSubjectField;
            }
            set {
                this.tertiaryLocalCertificateSubjectField = value;
            }
        }
    }
}
