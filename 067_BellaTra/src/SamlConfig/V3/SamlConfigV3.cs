namespace BellaTra.SamlConfig.V3 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    public class CertificateType {
        
        private string useField;
        
        private string fileNameField;
        
        private string passwordField;
        
        private string stringField;
        
        private string keyField;
        
        private CertificateStoreLocationType storeLocationField;
        
        private CertificateStoreNameType storeNameField;
        
        private string serialNumberField;
        
        private string thumbprintField;
        
        private string subjectNameField;
        
        public CertificateType() {
            this.storeLocationField = CertificateStoreLocationType.LocalMachine;
            this.storeNameField = CertificateStoreNameType.My;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Use {
            get {
                return this.useField;
            }
            set {
                this.useField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string String {
            get {
                return this.stringField;
            }
            set {
                this.stringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType StoreLocation {
            get {
                return this.storeLocationField;
            }
            set {
                this.storeLocationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType StoreName {
            get {
                return this.storeNameField;
            }
            set {
                this.storeNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SerialNumber {
            get {
                return this.serialNumberField;
            }
            set {
                this.serialNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Thumbprint {
            get {
                return this.thumbprintField;
            }
            set {
                this.thumbprintField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SubjectName {
            get {
                return this.subjectNameField;
            }
            set {
                this.subjectNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerIdentityProviderType))]
    public abstract class PartnerProviderType : ProviderType {
        
        private CertificateType[] partnerCertificatesField;
        
        private string singleLogoutServiceUrlField;
        
        private string singleLogoutServiceResponseUrlField;
        
        private SAMLBindingType singleLogoutServiceBindingField;
        
        private string logoutRequestLifeTimeField;
        
        private bool disableDestinationCheckField;
        
        private bool disableInboundLogoutField;
        
        private bool disableOutboundLogoutField;
        
        private bool disableInResponseToCheckField;
        
        private bool disablePendingLogoutCheckField;
        
        private bool signLogoutRequestField;
        
        private bool signLogoutResponseField;
        
        private bool wantLogoutRequestSignedField;
        
        private bool wantLogoutResponseSignedField;
        
        private bool useEmbeddedCertificateField;
        
        private string issuerFormatField;
        
        private string nameIDFormatField;
        
        private DigestMethodType digestMethodField;
        
        private bool digestMethodFieldSpecified;
        
        private SignatureMethodType signatureMethodField;
        
        private DigestMethodType wantDigestMethodField;
        
        private bool wantDigestMethodFieldSpecified;
        
        private SignatureMethodType wantSignatureMethodField;
        
        private bool wantSignatureMethodFieldSpecified;
        
        private KeyEncryptionMethodType keyEncryptionMethodField;
        
        private DataEncryptionMethodType dataEncryptionMethodField;
        
        private string clockSkewField;
        
        private string authnContextField;
        
        public PartnerProviderType() {
            this.singleLogoutServiceBindingField = SAMLBindingType.urnoasisnamestcSAML20bindingsHTTPRedirect;
            this.logoutRequestLifeTimeField = "00:03:00";
            this.disableDestinationCheckField = false;
            this.disableInboundLogoutField = false;
            this.disableOutboundLogoutField = false;
            this.disableInResponseToCheckField = false;
            this.disablePendingLogoutCheckField = false;
            this.signLogoutRequestField = false;
            this.signLogoutResponseField = false;
            this.wantLogoutRequestSignedField = false;
            this.wantLogoutResponseSignedField = false;
            this.useEmbeddedCertificateField = false;
            this.nameIDFormatField = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified";
            this.signatureMethodField = SignatureMethodType.httpwwww3org200104xmldsigmorersasha256;
            this.keyEncryptionMethodField = KeyEncryptionMethodType.httpwwww3org200104xmlencrsaoaepmgf1p;
            this.dataEncryptionMethodField = DataEncryptionMethodType.httpwwww3org200104xmlencaes256cbc;
            this.clockSkewField = "00:03:00";
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Certificate", IsNullable=false)]
        public CertificateType[] PartnerCertificates {
            get {
                return this.partnerCertificatesField;
            }
            set {
                this.partnerCertificatesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SingleLogoutServiceUrl {
            get {
                return this.singleLogoutServiceUrlField;
            }
            set {
                this.singleLogoutServiceUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SingleLogoutServiceResponseUrl {
            get {
                return this.singleLogoutServiceResponseUrlField;
            }
            set {
                this.singleLogoutServiceResponseUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(SAMLBindingType.urnoasisnamestcSAML20bindingsHTTPRedirect)]
        public SAMLBindingType SingleLogoutServiceBinding {
            get {
                return this.singleLogoutServiceBindingField;
            }
            set {
                this.singleLogoutServiceBindingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("00:03:00")]
        public string LogoutRequestLifeTime {
            get {
                return this.logoutRequestLifeTimeField;
            }
            set {
                this.logoutRequestLifeTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableDestinationCheck {
            get {
                return this.disableDestinationCheckField;
            }
            set {
                this.disableDestinationCheckField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableInboundLogout {
            get {
                return this.disableInboundLogoutField;
            }
            set {
                this.disableInboundLogoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableOutboundLogout {
            get {
                return this.disableOutboundLogoutField;
            }
            set {
                this.disableOutboundLogoutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableInResponseToCheck {
            get {
                return this.disableInResponseToCheckField;
            }
            set {
                this.disableInResponseToCheckField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisablePendingLogoutCheck {
            get {
                return this.disablePendingLogoutCheckField;
            }
            set {
                this.disablePendingLogoutCheckField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SignLogoutRequest {
            get {
                return this.signLogoutRequestField;
            }
            set {
                this.signLogoutRequestField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SignLogoutResponse {
            get {
                return this.signLogoutResponseField;
            }
            set {
                this.signLogoutResponseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool WantLogoutRequestSigned {
            get {
                return this.wantLogoutRequestSignedField;
            }
            set {
                this.wantLogoutRequestSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool WantLogoutResponseSigned {
            get {
                return this.wantLogoutResponseSignedField;
            }
            set {
                this.wantLogoutResponseSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UseEmbeddedCertificate {
            get {
                return this.useEmbeddedCertificateField;
            }
            set {
                this.useEmbeddedCertificateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IssuerFormat {
            get {
                return this.issuerFormatField;
            }
            set {
                this.issuerFormatField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified")]
        public string NameIDFormat {
            get {
                return this.nameIDFormatField;
            }
            set {
                this.nameIDFormatField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DigestMethodType DigestMethod {
            get {
                return this.digestMethodField;
            }
            set {
                this.digestMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DigestMethodSpecified {
            get {
                return this.digestMethodFieldSpecified;
            }
            set {
                this.digestMethodFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(SignatureMethodType.httpwwww3org200104xmldsigmorersasha256)]
        public SignatureMethodType SignatureMethod {
            get {
                return this.signatureMethodField;
            }
            set {
                this.signatureMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DigestMethodType WantDigestMethod {
            get {
                return this.wantDigestMethodField;
            }
            set {
                this.wantDigestMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WantDigestMethodSpecified {
            get {
                return this.wantDigestMethodFieldSpecified;
            }
            set {
                this.wantDigestMethodFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SignatureMethodType WantSignatureMethod {
            get {
                return this.wantSignatureMethodField;
            }
            set {
                this.wantSignatureMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WantSignatureMethodSpecified {
            get {
                return this.wantSignatureMethodFieldSpecified;
            }
            set {
                this.wantSignatureMethodFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(KeyEncryptionMethodType.httpwwww3org200104xmlencrsaoaepmgf1p)]
        public KeyEncryptionMethodType KeyEncryptionMethod {
            get {
                return this.keyEncryptionMethodField;
            }
            set {
                this.keyEncryptionMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(DataEncryptionMethodType.httpwwww3org200104xmlencaes256cbc)]
        public DataEncryptionMethodType DataEncryptionMethod {
            get {
                return this.dataEncryptionMethodField;
            }
            set {
                this.dataEncryptionMethodField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("00:03:00")]
        public string ClockSkew {
            get {
                return this.clockSkewField;
            }
            set {
                this.clockSkewField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AuthnContext {
            get {
                return this.authnContextField;
            }
            set {
                this.authnContextField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    public class PartnerServiceProviderType : PartnerProviderType {
        
        private string assertionConsumerServiceUrlField;
        
        private bool wantAuthnRequestSignedField;
        
        private bool signSAMLResponseField;
        
        private bool signAssertionField;
        
        private bool encryptAssertionField;
        
        private string assertionLifeTimeField;
        
        public PartnerServiceProviderType() {
            this.wantAuthnRequestSignedField = false;
            this.signSAMLResponseField = false;
            this.signAssertionField = false;
            this.encryptAssertionField = false;
            this.assertionLifeTimeField = "00:03:00";
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AssertionConsumerServiceUrl {
            get {
                return this.assertionConsumerServiceUrlField;
            }
            set {
                this.assertionConsumerServiceUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool WantAuthnRequestSigned {
            get {
                return this.wantAuthnRequestSignedField;
            }
            set {
                this.wantAuthnRequestSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SignSAMLResponse {
            get {
                return this.signSAMLResponseField;
            }
            set {
                this.signSAMLResponseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SignAssertion {
            get {
                return this.signAssertionField;
            }
            set {
                this.signAssertionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool EncryptAssertion {
            get {
                return this.encryptAssertionField;
            }
            set {
                this.encryptAssertionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("00:03:00")]
        public string AssertionLifeTime {
            get {
                return this.assertionLifeTimeField;
            }
            set {
                this.assertionLifeTimeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    public class PartnerIdentityProviderType : PartnerProviderType {
        
        private string singleSignOnServiceUrlField;
        
        private SAMLBindingType singleSignOnServiceBindingField;
        
        private bool signAuthnRequestField;
        
        private bool forceAuthnField;
        
        private bool wantAssertionOrResponseSignedField;
        
        private bool wantSAMLResponseSignedField;
        
        private bool wantAssertionSignedField;
        
        private bool wantAssertionEncryptedField;
        
        private bool disableAssertionReplayCheckField;
        
        private bool disableRecipientCheckField;
        
        private bool disableTimePeriodCheckField;
        
        private bool disableAudienceRestrictionCheckField;
        
        private bool disableAuthnContextCheckField;
        
        private bool overridePendingAuthnRequestField;
        
        private string providerNameField;
        
        private ComparisonType authnContextComparisonField;
        
        private bool authnContextComparisonFieldSpecified;
        
        public PartnerIdentityProviderType() {
            this.singleSignOnServiceBindingField = SAMLBindingType.urnoasisnamestcSAML20bindingsHTTPRedirect;
            this.signAuthnRequestField = false;
            this.forceAuthnField = false;
            this.wantAssertionOrResponseSignedField = true;
            this.wantSAMLResponseSignedField = false;
            this.wantAssertionSignedField = false;
            this.wantAssertionEncryptedField = false;
            this.disableAssertionReplayCheckField = false;
            this.disableRecipientCheckField = false;
            this.disableTimePeriodCheckField = false;
            this.disableAudienceRestrictionCheckField = false;
            this.disableAuthnContextCheckField = false;
            this.overridePendingAuthnRequestField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SingleSignOnServiceUrl {
            get {
                return this.singleSignOnServiceUrlField;
            }
            set {
                this.singleSignOnServiceUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(SAMLBindingType.urnoasisnamestcSAML20bindingsHTTPRedirect)]
        public SAMLBindingType SingleSignOnServiceBinding {
            get {
                return this.singleSignOnServiceBindingField;
            }
            set {
                this.singleSignOnServiceBindingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SignAuthnRequest {
            get {
                return this.signAuthnRequestField;
            }
            set {
                this.signAuthnRequestField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ForceAuthn {
            get {
                return this.forceAuthnField;
            }
            set {
                this.forceAuthnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool WantAssertionOrResponseSigned {
            get {
                return this.wantAssertionOrResponseSignedField;
            }
            set {
                this.wantAssertionOrResponseSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool WantSAMLResponseSigned {
            get {
                return this.wantSAMLResponseSignedField;
            }
            set {
                this.wantSAMLResponseSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool WantAssertionSigned {
            get {
                return this.wantAssertionSignedField;
            }
            set {
                this.wantAssertionSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool WantAssertionEncrypted {
            get {
                return this.wantAssertionEncryptedField;
            }
            set {
                this.wantAssertionEncryptedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableAssertionReplayCheck {
            get {
                return this.disableAssertionReplayCheckField;
            }
            set {
                this.disableAssertionReplayCheckField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableRecipientCheck {
            get {
                return this.disableRecipientCheckField;
            }
            set {
                this.disableRecipientCheckField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableTimePeriodCheck {
            get {
                return this.disableTimePeriodCheckField;
            }
            set {
                this.disableTimePeriodCheckField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableAudienceRestrictionCheck {
            get {
                return this.disableAudienceRestrictionCheckField;
            }
            set {
                this.disableAudienceRestrictionCheckField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableAuthnContextCheck {
            get {
                return this.disableAuthnContextCheckField;
            }
            set {
                this.disableAuthnContextCheckField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool OverridePendingAuthnRequest {
            get {
                return this.overridePendingAuthnRequestField;
            }
            set {
                this.overridePendingAuthnRequestField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProviderName {
            get {
                return this.providerNameField;
            }
            set {
                this.providerNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ComparisonType AuthnContextComparison {
            get {
                return this.authnContextComparisonField;
            }
            set {
                this.authnContextComparisonField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AuthnContextComparisonSpecified {
            get {
                return this.authnContextComparisonFieldSpecified;
            }
            set {
                this.authnContextComparisonFieldSpecified = value;
            }
        }
    }
    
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
    }
}
