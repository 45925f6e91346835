using System.Net.Http;
using System.Text;
using System.Xml;
using AlfaCore;
using ComponentSpace.Saml2.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuanoLix;

namespace ZalveDor.SAML
{
    /// <summary>
    /// Reads and writes the Federated SSO (SAML 2.0) configuration of a web application under its
    /// configuration base path: config/saml.json (the "SAML" section with one configuration, the
    /// local service provider and the partner identity providers, and the "PartnerName" the web
    /// client's SAML middleware signs in with, as 034 reads it), the service provider's
    /// certificate under config/Certificates/sp and the identity providers' under
    /// config/Certificates/idp (paths kept relative to the base path).
    /// </summary>
    public class SSOConfigurationManager
    {
        private const string CONFIG_FOLDER = "config";
        private const string CONFIG_FILE = "saml.json";
        private const string SP_CERT_FOLDER = "Certificates/sp";
        private const string IDP_CERT_FOLDER = "Certificates/idp";

        private readonly string spUrl;
        private readonly string configBasePath;
        private readonly string spCertificatePath = "";
        private readonly string spCertificatePassword = "";
        private readonly string certificateInfo = "";
        private readonly SamlConfiguration configuration;
        private string partnerName = "";

        /// <summary>
        /// aSpUrl is the web application's URL (the service provider's entity ID), aConfigBasePath
        /// the folder the configuration is kept in; an existing configuration there is read.
        /// </summary>
        public SSOConfigurationManager(string aSpUrl, string aConfigBasePath)
        {
            spUrl = aSpUrl.EndsWith("/") ? aSpUrl : aSpUrl + "/";
            configBasePath = aConfigBasePath;
            configuration = ReadConfiguration(out partnerName);
        }

        /// <summary>
        /// As above, with the service provider's certificate file (.pfx) and its password; the last
        /// value is kept with the configuration instructions (the self-signed certificate folder or
        /// the certificates the solution allows).
        /// </summary>
        public SSOConfigurationManager(string aSpUrl, string aConfigBasePath, string aSpCertificatePath, string aSpCertificatePassword, string aCertificateInfo)
            : this(aSpUrl, aConfigBasePath)
        {
            spCertificatePath = aSpCertificatePath ?? "";
            spCertificatePassword = aSpCertificatePassword ?? "";
            certificateInfo = aCertificateInfo ?? "";
        }

        public string ConfigurationFile
        {
            get { return Path.Combine(configBasePath, CONFIG_FOLDER, CONFIG_FILE); }
        }

        /// <summary>
        /// Copies the service provider's certificate into the configuration and makes it the local
        /// service provider's certificate (with the password given to the constructor).
        /// </summary>
        public void SaveSpCertificate(string aCertificateFile)
        {
            string folder = Path.Combine(configBasePath, CONFIG_FOLDER, SP_CERT_FOLDER);
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, Path.GetFileName(aCertificateFile));
            if (!string.Equals(Path.GetFullPath(aCertificateFile), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                File.Copy(aCertificateFile, target, true);

            LocalServiceProviderConfiguration local = GetLocalServiceProvider();
            local.LocalCertificates.Clear();
            local.LocalCertificates.Add(new Certificate { FileName = Path.Combine(CONFIG_FOLDER, SP_CERT_FOLDER, Path.GetFileName(aCertificateFile)), Password = spCertificatePassword });
            WriteConfiguration();
        }

        /// <summary>
        /// Sets the local service provider with its certificate: a file (copied as SaveSpCertificate
        /// does) or the machine's personal store, found by the serial number, thumbprint or subject
        /// name aStoreValue.
        /// </summary>
        public void AddLocalProviders(CertificateStoreType aStoreType, string aStoreValue, string aCertificatePath, string aCertificatePassword)
        {
            LocalServiceProviderConfiguration local = GetLocalServiceProvider();
            local.LocalCertificates.Clear();
            Certificate certificate;
            switch (aStoreType)
            {
                case CertificateStoreType.File:
                    certificate = new Certificate { FileName = Path.Combine(CONFIG_FOLDER, SP_CERT_FOLDER, Path.GetFileName(aCertificatePath)), Password = aCertificatePassword };
                    break;
                case CertificateStoreType.SerialNumber:
                    certificate = new Certificate { StoreName = "My", StoreLocation = "LocalMachine", SerialNumber = aStoreValue };
                    break;
                case CertificateStoreType.Thumbprint:
                    certificate = new Certificate { StoreName = "My", StoreLocation = "LocalMachine", Thumbprint = aStoreValue };
                    break;
                case CertificateStoreType.SubjectName:
                    certificate = new Certificate { StoreName = "My", StoreLocation = "LocalMachine", SubjectName = aStoreValue };
                    break;
                default:
                    throw new SsoConfigurationException(Tr.Translate("No certificate of the service provider is defined."));
            }
            local.LocalCertificates.Add(certificate);
            WriteConfiguration();
        }

        /// <summary>
        /// Imports the identity provider(s) of the metadata at the URL; their certificates are kept
        /// as files under the configuration (bStoreIdpCertificateAsFile) or put into the
        /// certificate store.
        /// </summary>
        public void ImportMetadata(string aMetadataUrl, bool bStoreIdpCertificateAsFile)
        {
            string xml;
            using (HttpClient client = new HttpClient())
            {
                xml = client.GetStringAsync(aMetadataUrl).GetAwaiter().GetResult();
            }
            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml);
            ImportMetadata(document.DocumentElement, bStoreIdpCertificateAsFile);
        }

        /// <summary>As ImportMetadata, from a metadata file.</summary>
        public void ImportMetadataFromFile(string aMetadataFile, bool bStoreIdpCertificateAsFile)
        {
            XmlDocument document = new XmlDocument { XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(aMetadataFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                document.Load(reader);
            }
            ImportMetadata(document.DocumentElement, bStoreIdpCertificateAsFile);
        }

        private void ImportMetadata(XmlElement aMetadata, bool bStoreIdpCertificateAsFile)
        {
            string certificateFolder = bStoreIdpCertificateAsFile ? Path.Combine(configBasePath, CONFIG_FOLDER, IDP_CERT_FOLDER) : "";
            string sloSoap;
            if (ComponentSpace.Saml2.Metadata.EntitiesDescriptor.IsValid(aMetadata))
                MetadataImporter.Import(new ComponentSpace.Saml2.Metadata.EntitiesDescriptor(aMetadata), configuration, certificateFolder, out sloSoap);
            else if (ComponentSpace.Saml2.Metadata.EntityDescriptor.IsValid(aMetadata))
                MetadataImporter.ImportIdentityProviders(new ComponentSpace.Saml2.Metadata.EntityDescriptor(aMetadata), configuration, certificateFolder, out sloSoap);
            else
                throw new SsoConfigurationException(Tr.Translate("The metadata of the Identity Provider is not valid."));

            if (configuration.PartnerIdentityProviderConfigurations.Count == 0)
                throw new SsoConfigurationException(Tr.Translate("The metadata does not describe an Identity Provider."));
            // The web client signs in with the identity provider imported last.
            partnerName = configuration.PartnerIdentityProviderConfigurations[configuration.PartnerIdentityProviderConfigurations.Count - 1].Name;
            GetLocalServiceProvider();
            WriteConfiguration();
        }

        /// <summary>The service provider's SAML metadata (XML), from the configuration written before.</summary>
        public string ExportMetadata()
        {
            if (configuration.LocalServiceProviderConfiguration == null || configuration.LocalServiceProviderConfiguration.LocalCertificates.Count == 0)
                throw new SsoConfigurationException(Tr.Translate("Federated SSO Configuration is not complete"));
            // The certificate paths are relative to the configuration base path.
            LocalServiceProviderConfiguration local = configuration.LocalServiceProviderConfiguration;
            Certificate certificate = local.LocalCertificates[0];
            SamlConfiguration exported = new SamlConfiguration
            {
                LocalServiceProviderConfiguration = new LocalServiceProviderConfiguration
                {
                    Name = local.Name,
                    AssertionConsumerServiceUrl = local.AssertionConsumerServiceUrl,
                    LocalCertificates = { new Certificate { FileName = Path.Combine(configBasePath, certificate.FileName ?? ""), Password = certificate.Password } }
                }
            };
            return MetadataExporter.Export(exported).ToXml().OuterXml;
        }

        /// <summary>
        /// What remains to be done by hand once the configuration is written: the values to register
        /// at the identity provider and the settings the web application reads.
        /// </summary>
        public string GenerateConfigurationInstructionsV2()
        {
            LocalServiceProviderConfiguration local = GetLocalServiceProvider();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Tr.Translate("The SAML 2.0 configuration has been written to") + " " + ConfigurationFile + ".");
            sb.AppendLine();
            sb.AppendLine(Tr.Translate("Register the service provider at the Identity Provider:"));
            sb.AppendLine("  " + Tr.Translate("Entity ID") + ": " + local.Name);
            sb.AppendLine("  " + Tr.Translate("Assertion Consumer Service URL") + ": " + local.AssertionConsumerServiceUrl);
            sb.AppendLine("  " + Tr.Translate("Service provider metadata") + ": " + spUrl + "SAML/ExportMetadata.aspx");
            sb.AppendLine();
            sb.AppendLine(Tr.Translate("Identity Provider the application signs in with (PartnerName)") + ": " + partnerName);
            if (!string.IsNullOrEmpty(certificateInfo))
                sb.AppendLine(Tr.Translate("Certificates") + ": " + certificateInfo);
            sb.AppendLine(Tr.Translate("Restart the web application so that it reads the new configuration."));
            return sb.ToString();
        }

        private LocalServiceProviderConfiguration GetLocalServiceProvider()
        {
            if (configuration.LocalServiceProviderConfiguration == null)
                configuration.LocalServiceProviderConfiguration = new LocalServiceProviderConfiguration();
            LocalServiceProviderConfiguration local = configuration.LocalServiceProviderConfiguration;
            local.Name = spUrl;
            local.AssertionConsumerServiceUrl = spUrl + "SAML/AssertionConsumerService.aspx";
            return local;
        }

        private SamlConfiguration ReadConfiguration(out string aPartnerName)
        {
            aPartnerName = "";
            if (!File.Exists(ConfigurationFile))
                return new SamlConfiguration();
            JObject root = JObject.Parse(File.ReadAllText(ConfigurationFile));
            aPartnerName = (string)root["PartnerName"] ?? "";
            JToken first = root["SAML"]?["Configurations"]?.First;
            SamlConfiguration read = first != null ? first.ToObject<SamlConfiguration>() : null;
            return read ?? new SamlConfiguration();
        }

        private void WriteConfiguration()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationFile));
            JObject root = new JObject
            {
                ["SAML"] = new JObject { ["Configurations"] = new JArray(JObject.FromObject(configuration)) },
                ["PartnerName"] = partnerName
            };
            File.WriteAllText(ConfigurationFile, root.ToString(Newtonsoft.Json.Formatting.Indented));
        }
    }
}
