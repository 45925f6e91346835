using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BellaTra.SamlConfig.V0 {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:componentspace:SAML:2.0:configuration")]
	public partial class PartnerServiceProviderType : PartnerProviderType {
		public PartnerServiceProviderType() {
			this.wantAuthnRequestSignedField = false;
			this.signSAMLResponseField = false;
			this.signAssertionField = false;
			this.encryptAssertionField = false;
			this.assertionLifeTimeField = "00:03:00";
			this.authnContextField = AuthnContextType.urnoasisnamestcSAML20acclassesunspecified;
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

		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(AuthnContextType.urnoasisnamestcSAML20acclassesunspecified)]
		public AuthnContextType AuthnContext {
			get {
				return this.authnContextField;
			}
			set {
				this.authnContextField = value;
			}
		}

		private string assertionConsumerServiceUrlField;

		private bool wantAuthnRequestSignedField;

		private bool signSAMLResponseField;

		private bool signAssertionField;

		private bool encryptAssertionField;

		private string assertionLifeTimeField;

		private AuthnContextType authnContextField;
	}
}
