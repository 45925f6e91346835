namespace BellaTra.SamlConfig.V2
{
    using System;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerIdentityProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LocalProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IdentityProviderType))]
    public abstract class ProviderType
    {
        private string nameField;

        private string descriptionField;

        private string localCertificateStringField;

        private string localCertificateKeyField;

        private string localCertificateFileField;

        private string localCertificatePasswordField;

        private string localCertificatePasswordKeyField;

        private CertificateStoreLocationType localCertificateStoreLocationField;

        private CertificateStoreNameType localCertificateStoreNameField;

        private string localCertificateSerialNumberField;

        private string localCertificateThumbprintField;

        private string localCertificateSubjectField;

        private string secondaryLocalCertificateStringField;

        private string secondaryLocalCertificateKeyField;

        private string secondaryLocalCertificateFileField;

        private string secondaryLocalCertificatePasswordField;

        private string secondaryLocalCertificatePasswordKeyField;

        private CertificateStoreLocationType secondaryLocalCertificateStoreLocationField;

        private CertificateStoreNameType secondaryLocalCertificateStoreNameField;

        private string secondaryLocalCertificateSerialNumberField;

        private string secondaryLocalCertificateThumbprintField;

        private string secondaryLocalCertificateSubjectField;

        private string tertiaryLocalCertificateStringField;

        private string tertiaryLocalCertificateKeyField;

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
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateString
        {
            get
            {
                return this.localCertificateStringField;
            }
            set
            {
                this.localCertificateStringField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateKey
        {
            get
            {
                return this.localCertificateKeyField;
            }
            set
            {
                this.localCertificateKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateFile
        {
            get
            {
                return this.localCertificateFileField;
            }
            set
            {
                this.localCertificateFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificatePassword
        {
            get
            {
                return this.localCertificatePasswordField;
            }
            set
            {
                this.localCertificatePasswordField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificatePasswordKey
        {
            get
            {
                return this.localCertificatePasswordKeyField;
            }
            set
            {
                this.localCertificatePasswordKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType LocalCertificateStoreLocation
        {
            get
            {
                return this.localCertificateStoreLocationField;
            }
            set
            {
                this.localCertificateStoreLocationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType LocalCertificateStoreName
        {
            get
            {
                return this.localCertificateStoreNameField;
            }
            set
            {
                this.localCertificateStoreNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateSerialNumber
        {
            get
            {
                return this.localCertificateSerialNumberField;
            }
            set
            {
                this.localCertificateSerialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateThumbprint
        {
            get
            {
                return this.localCertificateThumbprintField;
            }
            set
            {
                this.localCertificateThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocalCertificateSubject
        {
            get
            {
                return this.localCertificateSubjectField;
            }
            set
            {
                this.localCertificateSubjectField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateString
        {
            get
            {
                return this.secondaryLocalCertificateStringField;
            }
            set
            {
                this.secondaryLocalCertificateStringField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateKey
        {
            get
            {
                return this.secondaryLocalCertificateKeyField;
            }
            set
            {
                this.secondaryLocalCertificateKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateFile
        {
            get
            {
                return this.secondaryLocalCertificateFileField;
            }
            set
            {
                this.secondaryLocalCertificateFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificatePassword
        {
            get
            {
                return this.secondaryLocalCertificatePasswordField;
            }
            set
            {
                this.secondaryLocalCertificatePasswordField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificatePasswordKey
        {
            get
            {
                return this.secondaryLocalCertificatePasswordKeyField;
            }
            set
            {
                this.secondaryLocalCertificatePasswordKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType SecondaryLocalCertificateStoreLocation
        {
            get
            {
                return this.secondaryLocalCertificateStoreLocationField;
            }
            set
            {
                this.secondaryLocalCertificateStoreLocationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType SecondaryLocalCertificateStoreName
        {
            get
            {
                return this.secondaryLocalCertificateStoreNameField;
            }
            set
            {
                this.secondaryLocalCertificateStoreNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateSerialNumber
        {
            get
            {
                return this.secondaryLocalCertificateSerialNumberField;
            }
            set
            {
                this.secondaryLocalCertificateSerialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateThumbprint
        {
            get
            {
                return this.secondaryLocalCertificateThumbprintField;
            }
            set
            {
                this.secondaryLocalCertificateThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryLocalCertificateSubject
        {
            get
            {
                return this.secondaryLocalCertificateSubjectField;
            }
            set
            {
                this.secondaryLocalCertificateSubjectField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateString
        {
            get
            {
                return this.tertiaryLocalCertificateStringField;
            }
            set
            {
                this.tertiaryLocalCertificateStringField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateKey
        {
            get
            {
                return this.tertiaryLocalCertificateKeyField;
            }
            set
            {
                this.tertiaryLocalCertificateKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateFile
        {
            get
            {
                return this.tertiaryLocalCertificateFileField;
            }
            set
            {
                this.tertiaryLocalCertificateFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificatePassword
        {
            get
            {
                return this.tertiaryLocalCertificatePasswordField;
            }
            set
            {
                this.tertiaryLocalCertificatePasswordField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificatePasswordKey
        {
            get
            {
                return this.tertiaryLocalCertificatePasswordKeyField;
            }
            set
            {
                this.tertiaryLocalCertificatePasswordKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType TertiaryLocalCertificateStoreLocation
        {
            get
            {
                return this.tertiaryLocalCertificateStoreLocationField;
            }
            set
            {
                this.tertiaryLocalCertificateStoreLocationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType TertiaryLocalCertificateStoreName
        {
            get
            {
                return this.tertiaryLocalCertificateStoreNameField;
            }
            set
            {
                this.tertiaryLocalCertificateStoreNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateSerialNumber
        {
            get
            {
                return this.tertiaryLocalCertificateSerialNumberField;
            }
            set
            {
                this.tertiaryLocalCertificateSerialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateThumbprint
        {
            get
            {
                return this.tertiaryLocalCertificateThumbprintField;
            }
            set
            {
                this.tertiaryLocalCertificateThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryLocalCertificateSubject
        {
            get
            {
                return this.tertiaryLocalCertificateSubjectField;
            }
            set
            {
                this.tertiaryLocalCertificateSubjectField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IdentityProviderType))]
    public abstract class LocalProviderType : ProviderType
    {
        private string singleLogoutServiceUrlField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SingleLogoutServiceUrl
        {
            get
            {
                return this.singleLogoutServiceUrlField;
            }
            set
            {
                this.singleLogoutServiceUrlField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:componentspace:SAML:2.0:configuration")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerServiceProviderType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PartnerIdentityProviderType))]
    public abstract class PartnerProviderType : ProviderType
    {
        private string partnerCertificateStringField;
        private string partnerCertificateKeyField;
        private string partnerCertificateFileField;
        private CertificateStoreLocationType partnerCertificateStoreLocationField;
        private CertificateStoreNameType partnerCertificateStoreNameField;
        private string partnerCertificateSerialNumberField;
        private string partnerCertificateThumbprintField;
        private string partnerCertificateSubjectField;
        private string secondaryPartnerCertificateStringField;
        private string secondaryPartnerCertificateKeyField;
        private string secondaryPartnerCertificateFileField;
        private CertificateStoreLocationType secondaryPartnerCertificateStoreLocationField;
        private CertificateStoreNameType secondaryPartnerCertificateStoreNameField;
        private string secondaryPartnerCertificateSerialNumberField;
        private string secondaryPartnerCertificateThumbprintField;
        private string secondaryPartnerCertificateSubjectField;
        private string tertiaryPartnerCertificateStringField;
        private string tertiaryPartnerCertificateKeyField;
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

        public PartnerProviderType()
        {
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
        public string PartnerCertificateString
        {
            get
            {
                return this.partnerCertificateStringField;
            }
            set
            {
                this.partnerCertificateStringField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateKey
        {
            get
            {
                return this.partnerCertificateKeyField;
            }
            set
            {
                this.partnerCertificateKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateFile
        {
            get
            {
                return this.partnerCertificateFileField;
            }
            set
            {
                this.partnerCertificateFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType PartnerCertificateStoreLocation
        {
            get
            {
                return this.partnerCertificateStoreLocationField;
            }
            set
            {
                this.partnerCertificateStoreLocationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType PartnerCertificateStoreName
        {
            get
            {
                return this.partnerCertificateStoreNameField;
            }
            set
            {
                this.partnerCertificateStoreNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateSerialNumber
        {
            get
            {
                return this.partnerCertificateSerialNumberField;
            }
            set
            {
                this.partnerCertificateSerialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateThumbprint
        {
            get
            {
                return this.partnerCertificateThumbprintField;
            }
            set
            {
                this.partnerCertificateThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PartnerCertificateSubject
        {
            get
            {
                return this.partnerCertificateSubjectField;
            }
            set
            {
                this.partnerCertificateSubjectField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateString
        {
            get
            {
                return this.secondaryPartnerCertificateStringField;
            }
            set
            {
                this.secondaryPartnerCertificateStringField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateKey
        {
            get
            {
                return this.secondaryPartnerCertificateKeyField;
            }
            set
            {
                this.secondaryPartnerCertificateKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateFile
        {
            get
            {
                return this.secondaryPartnerCertificateFileField;
            }
            set
            {
                this.secondaryPartnerCertificateFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType SecondaryPartnerCertificateStoreLocation
        {
            get
            {
                return this.secondaryPartnerCertificateStoreLocationField;
            }
            set
            {
                this.secondaryPartnerCertificateStoreLocationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType SecondaryPartnerCertificateStoreName
        {
            get
            {
                return this.secondaryPartnerCertificateStoreNameField;
            }
            set
            {
                this.secondaryPartnerCertificateStoreNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateSerialNumber
        {
            get
            {
                return this.secondaryPartnerCertificateSerialNumberField;
            }
            set
            {
                this.secondaryPartnerCertificateSerialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateThumbprint
        {
            get
            {
                return this.secondaryPartnerCertificateThumbprintField;
            }
            set
            {
                this.secondaryPartnerCertificateThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecondaryPartnerCertificateSubject
        {
            get
            {
                return this.secondaryPartnerCertificateSubjectField;
            }
            set
            {
                this.secondaryPartnerCertificateSubjectField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateString
        {
            get
            {
                return this.tertiaryPartnerCertificateStringField;
            }
            set
            {
                this.tertiaryPartnerCertificateStringField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateKey
        {
            get
            {
                return this.tertiaryPartnerCertificateKeyField;
            }
            set
            {
                this.tertiaryPartnerCertificateKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateFile
        {
            get
            {
                return this.tertiaryPartnerCertificateFileField;
            }
            set
            {
                this.tertiaryPartnerCertificateFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreLocationType.LocalMachine)]
        public CertificateStoreLocationType TertiaryPartnerCertificateStoreLocation
        {
            get
            {
                return this.tertiaryPartnerCertificateStoreLocationField;
            }
            set
            {
                this.tertiaryPartnerCertificateStoreLocationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateStoreNameType.My)]
        public CertificateStoreNameType TertiaryPartnerCertificateStoreName
        {
            get
            {
                return this.tertiaryPartnerCertificateStoreNameField;
            }
            set
            {
                this.tertiaryPartnerCertificateStoreNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateSerialNumber
        {
            get
            {
                return this.tertiaryPartnerCertificateSerialNumberField;
            }
            set
            {
                this.tertiaryPartnerCertificateSerialNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateThumbprint
        {
            get
            {
                return this.tertiaryPartnerCertificateThumbprintField;
            }
            set
            {
                this.tertiaryPartnerCertificateThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TertiaryPartnerCertificateSubject
        {
            get
            {
                return this.tertiaryPartnerCertificateSubjectField;
            }
            set
            {
                this.tertiaryPartnerCertificateSubjectField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SingleLogoutServiceUrl
        {
            get
            {
                return this.singleLogoutServiceUrlField;
            }
            set
            {
                this.singleLogoutServiceUrlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SingleLogoutServiceResponseUrl
        {
            get
            {
                return this.singleLogoutServiceResponseUrlField;
            }
            set
            {
                this.singleLogoutServiceResponseUrlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(SAMLBindingType.urnoasisnamestcSAML20bindingsHTTPRedirect)]
        public SAMLBindingType SingleLogoutServiceBinding
        {
            get
            {
                return this.singleLogoutServiceBindingField;
            }
            set
            {
                this.singleLogoutServiceBindingField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("00:03:00")]
        public string LogoutRequestLifeTime
        {
            get
            {
                return this.logoutRequestLifeTimeField;
            }
            set
            {
                this.logoutRequestLifeTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableDestinationCheck
        {
            get
            {
                return this.disableDestinationCheckField;
            }
            set
            {
                this.disableDestinationCheckField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableInboundLogout
        {
            get
            {
                return this.disableInboundLogoutField;
            }
            set
            {
                this.disableInboundLogoutField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableOutboundLogout
        {
            get
            {
                return this.disableOutboundLogoutField;
            }
            set
            {
                this.disableOutboundLogoutField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisableInResponseToCheck
        {
            get
            {
                return this.disableInResponseToCheckField;
            }
            set
            {
                this.disableInResponseToCheckField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool DisablePendingLogoutCheck
        {
            get
            {
                return this.disablePendingLogoutCheckField;
            }
            set
            {
                this.disablePendingLogoutCheckField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SignLogoutRequest
        {
            get
            {
                return this.signLogoutRequestField;
            }
            set
            {
                this.signLogoutRequestField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SignLogoutResponse
        {
            get
            {
                return this.signLogoutResponseField;
            }
            set
            {
                this.signLogoutResponseField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool WantLogoutRequestSigned
        {
            get
            {
                return this.wantLogoutRequestSignedField;
            }
            set
            {
                this.wantLogoutRequestSignedField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool WantLogoutResponseSigned
        {
            get
            {
                return this.wantLogoutResponseSignedField;
            }
            set
            {
                this.wantLogoutResponseSignedField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UseEmbeddedCertificate
        {
            get
            {
                return this.useEmbeddedCertificateField;
            }
            set
            {
                this.useEmbeddedCertificateField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IssuerFormat
        {
            get
            {
                return this.issuerFormatField;
            }
            set
            {
                this.issuerFormatField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified")]
        public string NameIDFormat
        {
            get
            {
                return this.nameIDFormatField;
            }
            set
            {
                this.nameIDFormatField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DigestMethodType DigestMethod
        {
            get
            {
                return this.digestMethodField;
            }
            set
            {
                this.digestMethodField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DigestMethodSpecified
        {
            get
            {
                return this.digestMethodFieldSpecified;
            }
            set
            {
                this.digestMethodFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(SignatureMethodType.httpwwww3org200104xmldsigmorersasha256)]
        public SignatureMethodType SignatureMethod
        {
            get
            {
                return this.signatureMethodField;
            }
            set
            {
                this.signatureMethodField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DigestMethodType WantDigestMethod
        {
            get
            {
                return this.wantDigestMethodField;
            }
            set
            {
                this.wantDigestMethodField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WantDigestMethodSpecified
        {
            get
            {
                return this.wantDigestMethodFieldSpecified;
            }
            set
            {
                this.wantDigestMethodFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SignatureMethodType WantSignatureMethod
        {
            get
            {
                return this.wantSignatureMethodField;
            }
            set
            {
                this.wantSignatureMethodField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WantSignatureMethodSpecified
        {
            get
            {
                return this.wantSignatureMethodFieldSpecified;
            }
            set
            {
                this.wantSignatureMethodFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(KeyEncryptionMethodType.httpwwww3org200104xmlencrsaoaepmgf1p)]
        public KeyEncryptionMethodType KeyEncryptionMethod
        {
            get
            {
                return this.keyEncryptionMethodField;
            }
            set
            {
                this.keyEncryptionMethodField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(DataEncryptionMethodType.httpwwww3org200104xmlencaes256cbc)]
        public DataEncryptionMethodType DataEncryptionMethod
        {
            get
            {
                return this.dataEncryptionMethodField;
            }
            set
            {
                this.dataEncryptionMethodField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("00:03:00")]
        public string ClockSkew
        {
            get
            {
                return this.clockSkewField;
            }
            set
            {
                this.clockSkewField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AuthnContext
        {
            get
            {
                return this.authnContextField;
            }
            set
            {
                this.authnContextField = value;
            }
        }
    }
}
