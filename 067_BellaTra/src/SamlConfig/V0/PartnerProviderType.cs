using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BellaTra.SamlConfig.V0 {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerServiceProviderType))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerIdentityProviderType))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:componentspace:SAML:2.0:configuration")]
	public abstract partial class PartnerProviderType : ProviderType {
		public PartnerProviderType() {
			this.singleLogoutServiceBindingField = SAMLBindingType.urnoasisnamestcSAML20bindingsHTTPRedirect;
			this.logoutRequestLifeTimeField = "00:03:00";
			this.disableInboundLogoutField = false;
			this.disableOutboundLogoutField = false;
			this.disableInResponseToCheckField = false;
			this.disablePendingLogoutCheckField = false;
			this.signLogoutRequestField = false;
			this.signLogoutResponseField = false;
			this.wantLogoutRequestSignedField = false;
			this.wantLogoutResponseSignedField = false;
			this.useEmbeddedCertificateField = false;
			this.nameIDFormatField = NameIDFormatType.urnoasisnamestcSAML11nameidformatunspecified;
			this.digestMethodField = DigestMethodType.httpwwww3org200009xmldsigsha1;
			this.signatureMethodField = SignatureMethodType.httpwwww3org200009xmldsigrsasha1;
			this.keyEncryptionMethodField = KeyEncryptionMethodType.httpwwww3org200104xmlencrsa1_5;
			this.dataEncryptionMethodField = DataEncryptionMethodType.httpwwww3org200104xmlencaes128cbc;
			this.clockSkewField = "00:03:00";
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
		public NameIDFormatType IssuerFormat {
			get {
				return this.issuerFormatField;
			}
			set {
				this.issuerFormatField = value;
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool IssuerFormatSpecified {
			get {
				return this.issuerFormatFieldSpecified;
			}
			set {
				this.issuerFormatFieldSpecified = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(NameIDFormatType.urnoasisnamestcSAML11nameidformatunspecified)]
		public NameIDFormatType NameIDFormat {
			get {
				return this.nameIDFormatField;
			}
			set {
				this.nameIDFormatField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(DigestMethodType.httpwwww3org200009xmldsigsha1)]
		public DigestMethodType DigestMethod {
			get {
				return this.digestMethodField;
			}
			set {
				this.digestMethodField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(SignatureMethodType.httpwwww3org200009xmldsigrsasha1)]
		public SignatureMethodType SignatureMethod {
			get {
				return this.signatureMethodField;
			}
			set {
				this.signatureMethodField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(KeyEncryptionMethodType.httpwwww3org200104xmlencrsa1_5)]
		public KeyEncryptionMethodType KeyEncryptionMethod {
			get {
				return this.keyEncryptionMethodField;
			}
			set {
				this.keyEncryptionMethodField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(DataEncryptionMethodType.httpwwww3org200104xmlencaes128cbc)]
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

		private string partnerCertificateFileField;

		private string partnerCertificateSerialNumberField;

		private string partnerCertificateThumbprintField;

		private string partnerCertificateSubjectField;

		private string singleLogoutServiceUrlField;

		private string singleLogoutServiceResponseUrlField;

		private SAMLBindingType singleLogoutServiceBindingField;

		private string logoutRequestLifeTimeField;

		private bool disableInboundLogoutField;

		private bool disableOutboundLogoutField;

		private bool disableInResponseToCheckField;

		private bool disablePendingLogoutCheckField;

		private bool signLogoutRequestField;

		private bool signLogoutResponseField;

		private bool wantLogoutRequestSignedField;

		private bool wantLogoutResponseSignedField;

		private bool useEmbeddedCertificateField;

		private NameIDFormatType issuerFormatField;

		private bool issuerFormatFieldSpecified;

		private NameIDFormatType nameIDFormatField;

		private DigestMethodType digestMethodField;

		private SignatureMethodType signatureMethodField;

		private KeyEncryptionMethodType keyEncryptionMethodField;

		private DataEncryptionMethodType dataEncryptionMethodField;

		private string clockSkewField;
	}
}
