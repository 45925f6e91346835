namespace BellaTra.SamlConfig.V1
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerIdentityProviderType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:componentspace:SAML:2.0:configuration")]
    public abstract class PartnerProviderType : ProviderType {
        
        private string partnerCertificateStringField;
        
        private string partnerCertificateFileField;
        
        private CertificateStoreLocationType partnerCertificateStoreLocationField;
        
        private CertificateStoreNameType partnerCertificateStoreNameField;
        
        private string partnerCertificateSerialNumberField;

        private string partnerCertificateThumbprintField;

        private string partnerCertificateSubjectField;

        private string secondaryPartnerCertificateStringField;

        private string secondaryPartnerCertificateFileField;

        private CertificateStoreLocationType secondaryPartnerCertificateStoreLocationField;

        private CertificateStoreNameType secondaryPartnerCertificateStoreNameField;

        private string secondaryPartnerCertificateSerialNumberField;

        private string secondaryPartnerCertificateThumbprintField;

        private string secondaryPartnerCertificateSubjectField;

        private string tertiaryPartnerCertificateStringField;

        private string tertiaryPartnerCertificateFileField;

        private CertificateStoreLocationType tertiaryPartnerCertificateStoreLocationField;

        private CertificateStoreNameType tertiaryPartnerCertificateStoreNameField;

        private string tertiaryPartnerCertificateSerialNumberField;

        private string tertiaryPartnerCertificateThumbprintField;

        private string tertiaryPartnerCertificateSubjectField;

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
            this.partnerCertificateStoreLocationField = CertificateStoreLocationType.LocalMachine;
            this.partnerCertificateStoreNameField = CertificateStoreNameType.My;
            this.secondaryPartnerCertificateStoreLocationField = CertificateStoreLocationType.LocalMachine;
            this.secondaryPartnerCertificateStoreNameField = CertificateStoreNameType.My;
            this.tertiaryPartnerCertificateStoreLocationField = CertificateStoreLocationType.LocalMachine;
            this.tertiaryPartnerCertificateStoreNameField = CertificateStoreNameType.My;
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateString {
            get {
                return this.partnerCertificateStringField;
            }
            set {
                this.partnerCertificateStringField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateFile {
            get {
                return this.partnerCertificateFileField;
            }
            set {
                this.partnerCertificateFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType PartnerCertificateStoreLocation {
            get {
                return this.partnerCertificateStoreLocationField;
            }
            set {
                this.partnerCertificateStoreLocationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType PartnerCertificateStoreName {
            get {
                return this.partnerCertificateStoreNameField;
            }
            set {
                this.partnerCertificateStoreNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateSerialNumber {
            get {
                return this.partnerCertificateSerialNumberField;
            }
            set {
                this.partnerCertificateSerialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateThumbprint {
            get {
                return this.partnerCertificateThumbprintField;
            }
            set {
                this.partnerCertificateThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateSubject {
            get {
                return this.partnerCertificateSubjectField;
            }
            set {
                this.partnerCertificateSubjectField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateString {
            get {
                return this.secondaryPartnerCertificateStringField;
            }
            set {
                this.secondaryPartnerCertificateStringField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateFile {
            get {
                return this.secondaryPartnerCertificateFileField;
            }
            set {
                this.secondaryPartnerCertificateFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType SecondaryPartnerCertificateStoreLocation {
            get {
                return this.secondaryPartnerCertificateStoreLocationField;
            }
            set {
                this.secondaryPartnerCertificateStoreLocationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType SecondaryPartnerCertificateStoreName {
            get {
                return this.secondaryPartnerCertificateStoreNameField;
            }
            set {
                this.secondaryPartnerCertificateStoreNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateSerialNumber {
            get {
                return this.secondaryPartnerCertificateSerialNumberField;
            }
            set {
                this.secondaryPartnerCertificateSerialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateThumbprint {
            get {
                return this.secondaryPartnerCertificateThumbprintField;
            }
            set {
                this.secondaryPartnerCertificateThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateSubject {
            get {
                return this.secondaryPartnerCertificateSubjectField;
            }
            set {
                this.secondaryPartnerCertificateSubjectField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateString {
            get {
                return this.tertiaryPartnerCertificateStringField;
            }
            set {
                this.tertiaryPartnerCertificateStringField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateFile {
            get {
                return this.tertiaryPartnerCertificateFileField;
            }
            set {
                this.tertiaryPartnerCertificateFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType TertiaryPartnerCertificateStoreLocation {
            get {
                return this.tertiaryPartnerCertificateStoreLocationField;
            }
            set {
                this.tertiaryPartnerCertificateStoreLocationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType TertiaryPartnerCertificateStoreName {
            get {
                return this.tertiaryPartnerCertificateStoreNameField;
            }
            set {
                this.tertiaryPartnerCertificateStoreNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateSerialNumber {
            get {
                return this.tertiaryPartnerCertificateSerialNumberField;
            }
            set {
                this.tertiaryPartnerCertificateSerialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateThumbprint {
            get {
                return this.tertiaryPartnerCertificateThumbprintField;
            }
            set {
                this.tertiaryPartnerCertificateThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateSubject {
            get {
                return this.tertiaryPartnerCertificateSubjectField;
            }
            set {
                this.tertiaryPartnerCertificateSubjectField = value;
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
