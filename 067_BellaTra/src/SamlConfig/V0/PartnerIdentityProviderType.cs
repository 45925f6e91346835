using System.ComponentModel;
using System.Xml.Serialization;

namespace BellaTra.SamlConfig.V0 {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:componentspace:SAML:2.0:configuration")]
	public partial class PartnerIdentityProviderType : PartnerProviderType {
		public PartnerIdentityProviderType() {
			this.singleSignOnServiceBindingField = SAMLBindingType.urnoasisnamestcSAML20bindingsHTTPRedirect;
			this.signAuthnRequestField = false;
			this.forceAuthnField = false;
			this.wantSAMLResponseSignedField = false;
			this.wantAssertionSignedField = false;
			this.wantAssertionEncryptedField = false;
			this.disableAssertionReplayCheckField = false;
			this.disableTimePeriodCheckField = false;
			this.disableAudienceRestrictionCheckField = false;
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
		public bool OverridePendingAuthnRequest {
			get {
				return this.overridePendingAuthnRequestField;
			}
			set {
				this.overridePendingAuthnRequestField = value;
			}
		}

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public AuthnContextType RequestedAuthnContext {
			get {
				return this.requestedAuthnContextField;
			}
			set {
				this.requestedAuthnContextField = value;
			}
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool RequestedAuthnContextSpecified {
			get {
				return this.requestedAuthnContextFieldSpecified;
			}
			set {
				this.requestedAuthnContextFieldSpecified = value;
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

		private string singleSignOnServiceUrlField;

		private SAMLBindingType singleSignOnServiceBindingField;

		private bool signAuthnRequestField;

		private bool forceAuthnField;

		private bool wantSAMLResponseSignedField;

		private bool wantAssertionSignedField;

		private bool wantAssertionEncryptedField;

		private bool disableAssertionReplayCheckField;

		private bool disableTimePeriodCheckField;

		private bool disableAudienceRestrictionCheckField;

		private bool overridePendingAuthnRequestField;

		private AuthnContextType requestedAuthnContextField;

		private bool requestedAuthnContextFieldSpecified;

		private string providerNameField;
	}
}
