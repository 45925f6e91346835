using System;
using System.Xml.Serialization;

namespace BellaTra.SamlConfig.V0 {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerProviderType))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerServiceProviderType))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerIdentityProviderType))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(LocalProviderType))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceProviderType))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(IdentityProviderType))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:componentspace:SAML:2.0:configuration")]
	public abstract partial class ProviderType {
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

		private string nameField;

		private string localCertificateFileField;

		private string localCertificatePasswordField;

		private string localCertificatePasswordKeyField;

		private string localCertificateSerialNumberField;

		private string localCertificateThumbprintField;

		private string localCertificateSubjectField;
	}
}
