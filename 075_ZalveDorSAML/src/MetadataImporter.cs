using ComponentSpace.Saml2.Configuration;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalveDor.SAML
{
    /// <summary>
    /// Imports SAML partner settings from metadata.
    /// </summary>
    public static class MetadataImporter
    {
        private const string CONFIG_BASE_PATH = "config";
        private const string CONFIG_CERT_FOLDER = "Certificates";
        private const string CONFIG_SP_CERT_FOLDER = "sp";
        private const string CONFIG_idp_CERT_FOLDER = "idp";

        /// <summary>
        /// Get the first endpoint supporting any preferred bindings in order of preference.
        /// </summary>
        /// <param name="endpoints">The endpoints.</param>
        /// <param name="preferredBindings">The preferred bindings in order of preference.</param>
        /// <returns>The preferred endpoint or null if one cannot be found.</returns>
        static private ComponentSpace.Saml2.Metadata.EndpointType GetPreferredEndpoint(IList<ComponentSpace.Saml2.Metadata.EndpointType> endpoints, IList<string> preferredBindings)
        {
            // Preference order wins over metadata order. Every endpoint is tried against the first
            // binding before any endpoint is tried against the second.
            foreach (string binding in preferredBindings)
            {
                ProtocolBindings bindingEnum;
                System.Enum.TryParse(binding, out bindingEnum);

                foreach (ComponentSpace.Saml2.Metadata.EndpointType endpoint in endpoints)
                {
                    // Metadata carries binding URNs while the preferences hold enum names, so the
                    // URN is mapped to the enum for comparison. An unrecognised URN maps to
                    // HTTPPOST and so matches an HTTP-POST preference.
                    ProtocolBindings endpointBindingEnum = ProtocolBindingsTypeUtils.ParseEnum(endpoint.Binding);

                    if (endpoint.Binding == binding || endpointBindingEnum == bindingEnum)
                    {
                        return endpoint;
                    }
                }
            }

            // Null when the list is empty or no endpoint matches. Callers then leave the URL
            // unset.
            return null;
        }

        /// <summary>
        /// Check the validity of a certificate.
        /// </summary>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        /// <returns>Returns a value indicating if the certificate is valid.</returns>
        static private bool IsValidCertificate(X509Certificate2 x509Certificate)
        {
            try
            {
                // Reading Subject can throw on a certificate that did not load. Such a
                // certificate, or one with an empty subject, is skipped rather than aborting the
                // import.
                return !string.IsNullOrEmpty(x509Certificate.Subject);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// To string.
        /// </summary>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        /// <returns>The string.</returns>
        static private string ToString(X509Certificate2 x509Certificate)
        {
            return Convert.ToBase64String(
                x509Certificate.Export(X509ContentType.Cert));
        }

        /// <summary>
        /// Create a file name for the certificate.
        /// </summary>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        /// <returns>The file name.</returns>
        static private string CreateFileName(X509Certificate2 x509Certificate)
        {
            // Example: subject "CN=Idp Signing, O=Org" becomes "Idp Signing, O=Org", then
            // "Idp_Signing_O=Org", then gets the NotBefore day as yyyy-MM-dd and ".cer" appended.
            // Each run of other characters collapses to one underscore.
            string subject = Regex.Replace(x509Certificate.Subject, "CN=", "", RegexOptions.IgnoreCase);
            string name = Regex.Replace(subject, @"[^A-Za-z0-9_=\.]+", "_");
            string notBefore = x509Certificate.NotBefore.ToString("yyyy-MM-dd");

            // Two certificates with the same cleaned subject and the same NotBefore day get the
            // same name, so the later one overwrites the earlier file.
            return $"{name}.{notBefore}.cer";
        }

        /// <summary>
        /// Import the certificates in the role descriptor.
        /// </summary>
        /// <param name="roleDescriptor">The role descriptor.</param>
        /// <param name="certificateFolder">The certificate folder where imported certificates will be saved.</param>
        /// <returns>The certificates.</returns>
        static private IList<Certificate> ImportCertificates(ComponentSpace.Saml2.Metadata.RoleDescriptorType roleDescriptor, string certificateFolder)
        {
            IList<Certificate> certificates = new List<Certificate>();

            // Every certificate in every key descriptor is taken, whatever its declared use.
            foreach (ComponentSpace.Saml2.Metadata.KeyDescriptor key in roleDescriptor.KeyDescriptors)
            {
                KeyInfo keyInfo = new KeyInfo();
                
                // The key info is parsed with the XML signature classes only to enumerate its
                // X509Data children.
                keyInfo.LoadXml(key.KeyInfo);

                var enumerator = keyInfo.GetEnumerator(typeof(KeyInfoX509Data));

                while (enumerator.MoveNext())
                {
                    KeyInfoX509Data certificateInfo = (KeyInfoX509Data)enumerator.Current;

                    if (certificateInfo != null)
                    {
                        foreach (X509Certificate2 x509Certificate in certificateInfo.Certificates)
                        {
                            if (IsValidCertificate(x509Certificate))
                            {
                                Certificate certificate = new Certificate();

                                // With an empty folder the certificate goes to the certificate
                                // store and its thumbprint is recorded. Otherwise it is written as
                                // a PEM file and only a relative path is recorded.
                                if (string.IsNullOrEmpty(certificateFolder))
                                    certificate.Thumbprint = CreateIdpCertificateEntry(certificate, ToString(x509Certificate));
                                else
                                {
                                    // Creates the folder on first use and leaves an existing
                                    // folder as it is.
                                    Directory.CreateDirectory(certificateFolder);

                                    string fileName = Path.Combine(certificateFolder, CreateFileName(x509Certificate));

                                    // The recorded name comes from GetRelativePath. That keeps
                                    // only the file name under the sp or idp certificate folder of
                                    // the role, not the absolute path actually written.
                                    certificate.FileName = GetRelativePath(fileName, roleDescriptor is ComponentSpace.Saml2.Metadata.SpSsoDescriptor);
                                    SaveCertificate(x509Certificate, fileName);
                                }

                                certificates.Add(certificate);
                            }
                        }
                    }
                }
            }

            // Empty when no key descriptor carries a usable certificate.
            return certificates;
        }

        /// <summary>
        /// Import partner identity provider settings.
        /// </summary>
        /// <param name="entityID">The entity ID.</param>
        /// <param name="idpSSODescriptor">The identity provider Single Sign-On descriptor.</param>
        /// <param name="certificateFolder">The certificate folder where imported certificates will be saved.</param>
        /// <returns>The partner identity provider configuration.</returns>
        static private PartnerIdentityProviderConfiguration Import(string entityID, ComponentSpace.Saml2.Metadata.IdpSsoDescriptor idpSSODescriptor, string certificateFolder, out string sloSoap)
        {
            // An absent attribute counts as false.
            bool wantAuthnRequestsSigned = idpSSODescriptor.WantAuthnRequestsSigned.HasValue ? idpSSODescriptor.WantAuthnRequestsSigned.Value : false;

            PartnerIdentityProviderConfiguration partnerIdentityProvider = new PartnerIdentityProviderConfiguration
            {
                Name = entityID,
                Description = entityID,
                SignAuthnRequest = wantAuthnRequestsSigned,           
                SignLogoutResponse = true,
                WantLogoutRequestSigned = true,
                WantLogoutResponseSigned = true,
            };

            // POST is preferred over Redirect for both single sign-on and logout.
            List<string> supportedBindings = new List<string>
            {
                ProtocolBindings.HTTPPOST.ToString(),
                ProtocolBindings.HTTPRedirect.ToString(),
            };

            ComponentSpace.Saml2.Metadata.EndpointType endpoint = GetPreferredEndpoint(idpSSODescriptor.SingleSignOnServices.Cast<ComponentSpace.Saml2.Metadata.EndpointType>().ToList(), supportedBindings);

            if (endpoint != null)
            {
                partnerIdentityProvider.SingleSignOnServiceUrl = endpoint.Location;
            }

            endpoint = GetPreferredEndpoint(idpSSODescriptor.SingleLogoutServices.Cast<ComponentSpace.Saml2.Metadata.EndpointType>().ToList(), supportedBindings);
     
            if (endpoint != null)
            {
                partnerIdentityProvider.SingleLogoutServiceUrl = endpoint.Location;
                partnerIdentityProvider.SingleLogoutServiceResponseUrl = endpoint.ResponseLocation;
            }

            // SLO SOAP
            sloSoap = "";
            // The SOAP logout endpoint is looked up on its own because the partner configuration
            // holds only one logout URL. Its location is handed back through sloSoap, which stays
            // empty when there is none.
            endpoint = GetPreferredEndpoint(idpSSODescriptor.SingleLogoutServices.Cast<ComponentSpace.Saml2.Metadata.EndpointType>().ToList(), new List<string> { ProtocolBindings.SOAP.ToString() });
            if (endpoint != null)
            {
                sloSoap = endpoint.Location;
            }


            partnerIdentityProvider.PartnerCertificates = ImportCertificates(idpSSODescriptor, certificateFolder);
            // Wenn WantAuthnRequestsSigned leer ist, muss hier manuell eingestellt werden, ob signiert werden soll.
            partnerIdentityProvider.SignAuthnRequest = true;
            // Like SignAuthnRequest above, logout request signing is forced on whatever the
            // metadata says.
            partnerIdentityProvider.SignLogoutRequest = true;

            return partnerIdentityProvider;
        }

        /// <summary>
        /// Import partner service provider settings.
        /// </summary>
        /// <param name="entityID">The entity ID.</param>
        /// <param name="spSSODescriptor">The service provider Single Sign-On descriptor.</param>
        /// <param name="certificateFolder">The certificate folder where imported certificates will be saved.</param>
        /// <returns>The partner service provider configuration.</returns>
        static private PartnerServiceProviderConfiguration Import(string entityID, ComponentSpace.Saml2.Metadata.SpSsoDescriptor spSSODescriptor, string certificateFolder)
        {
            // Missing AuthnRequestsSigned or WantAssertionsSigned attributes count as false.
            PartnerServiceProviderConfiguration partnerServiceProvider = new PartnerServiceProviderConfiguration
            {
                Name = entityID,
                WantAuthnRequestSigned = spSSODescriptor.AuthnRequestsSigned.GetValueOrDefault(),
                SignAssertion = spSSODescriptor.WantAssertionsSigned.GetValueOrDefault()
            };

            // Only an HTTP-POST consumer endpoint, or one with an unrecognised binding URN, is
            // taken for assertions.
            List<string> supportedBindings = new List<string>
            {
                ProtocolBindings.HTTPPOST.ToString(),
            };

            ComponentSpace.Saml2.Metadata.EndpointType endpoint = GetPreferredEndpoint(spSSODescriptor.AssertionConsumerServices.Cast<ComponentSpace.Saml2.Metadata.EndpointType>().ToList(), supportedBindings);

            if (endpoint != null)
            {
                partnerServiceProvider.AssertionConsumerServiceUrl = endpoint.Location;
            }

            // For service provider logout, Redirect is preferred over POST, the reverse of the
            // identity provider order.
            supportedBindings = new List<string>
            {
                ProtocolBindings.HTTPRedirect.ToString(),
                ProtocolBindings.HTTPPOST.ToString(),
            };

            endpoint = GetPreferredEndpoint(spSSODescriptor.SingleLogoutServices.Cast<ComponentSpace.Saml2.Metadata.EndpointType>().ToList(), supportedBindings);

            if (endpoint != null)
            {
                partnerServiceProvider.SingleLogoutServiceUrl = endpoint.Location;
                partnerServiceProvider.SingleLogoutServiceResponseUrl = endpoint.ResponseLocation;
            }

            partnerServiceProvider.PartnerCertificates = ImportCertificates(spSSODescriptor, certificateFolder);

            return partnerServiceProvider;
        }

        /// <summary>
        /// Save the certificate to file in PEM format.
        /// </summary>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        /// <param name="fileName">The certificate file name.</param>
        static public void SaveCertificate(X509Certificate2 x509Certificate, string fileName)
        {
            // PEM form: the DER export as base64, broken every 76 characters, between BEGIN and
            // END lines.
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("-----BEGIN CERTIFICATE-----");
            builder.AppendLine(
                Convert.ToBase64String(
                    x509Certificate.Export(X509ContentType.Cert), 
                    Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE-----");

            // An existing file of the same name is overwritten.
            File.WriteAllText(fileName, builder.ToString());
        }

        /// <summary>
        /// Import partner identity providers settings.
        /// </summary>
        /// <param name="entityDescriptor">The entity descriptor.</param>
        /// <param name="certificateFolder">The certificate folder where imported certificates will be saved.</param>
        /// <returns>The partner identity providers configurations.</returns>
        static public IList<PartnerIdentityProviderConfiguration> ImportIdentityProviders(ComponentSpace.Saml2.Metadata.EntityDescriptor entityDescriptor, string certificateFolder, out string sloSoap)
        {
            // The out value must be set even when the entity has no identity provider descriptor.
            // After the loop it holds the SOAP logout URL of the last descriptor only.
            sloSoap = "";
            IList<PartnerIdentityProviderConfiguration> partnerIdentityProviders = new List<PartnerIdentityProviderConfiguration>();

            foreach (ComponentSpace.Saml2.Metadata.IdpSsoDescriptor idpSSODescriptor in entityDescriptor.IdpSsoDescriptors)
            {
                partnerIdentityProviders.Add(Import(entityDescriptor.EntityID.Uri, idpSSODescriptor, certificateFolder, out sloSoap));
            }

            return partnerIdentityProviders;
        }

        /// <summary>
        /// Import partner service providers settings.
        /// </summary>
        /// <param name="entityDescriptor">The entity descriptor.</param>
        /// <param name="certificateFolder">The certificate folder where imported certificates will be saved.</param>
        /// <returns>The partner service providers configurations.</returns>
        static public IList<PartnerServiceProviderConfiguration> ImportServiceProviders(ComponentSpace.Saml2.Metadata.EntityDescriptor entityDescriptor, string certificateFolder)
        {
            IList<PartnerServiceProviderConfiguration> partnerServiceProviders = new List<PartnerServiceProviderConfiguration>();

            foreach (ComponentSpace.Saml2.Metadata.SpSsoDescriptor spSSODescriptor in entityDescriptor.SpSsoDescriptors)
            {
                partnerServiceProviders.Add(Import(entityDescriptor.EntityID.Uri, spSSODescriptor, certificateFolder));
            }

            return partnerServiceProviders;
        }

        /// <summary>
        /// Import partner service providers settings.
        /// </summary>
        /// <param name="entitiesDescriptor">The entities descriptor.</param>
        /// <param name="certificateFolder">The certificate folder where imported certificates will be saved.</param>
        /// <returns>The partner service providers configurations.</returns>
        static public IList<PartnerServiceProviderConfiguration> ImportServiceProviders(ComponentSpace.Saml2.Metadata.EntitiesDescriptor entitiesDescriptor, string certificateFolder)
        {
            // Flattens the service providers of all entities into one list, in entity order.
            List<PartnerServiceProviderConfiguration> partnerIdentityProviders = new List<PartnerServiceProviderConfiguration>();

            foreach (ComponentSpace.Saml2.Metadata.EntityDescriptor entityDescriptor in entitiesDescriptor.EntityDescriptors)
            {
                partnerIdentityProviders.AddRange(ImportServiceProviders(entityDescriptor, certificateFolder));
            }

            return partnerIdentityProviders;
        }

        /// <summary>
        /// Import partner identity provider settings.
        /// </summary>
        /// <param name="entityDescriptor">The entity descriptor.</param>
        /// <param name="samlConfiguration">The SAML configuration.</param>
        static public void ImportIdentityProviders(ComponentSpace.Saml2.Metadata.EntityDescriptor entityDescriptor, SamlConfiguration samlConfiguration, string certificateFolder, out string sloSoap)
        {
            sloSoap = "";
            foreach (PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration in ImportIdentityProviders(entityDescriptor, certificateFolder, out sloSoap))
            {
                // The list is created only once at least one identity provider is imported.
                if (samlConfiguration.PartnerIdentityProviderConfigurations == null)
                {
                    samlConfiguration.PartnerIdentityProviderConfigurations = new List<PartnerIdentityProviderConfiguration>();
                }

                // Partners are matched by name, which is the entity ID, ignoring case. A match is
                // replaced and the new entry goes to the end of the list.
                PartnerIdentityProviderConfiguration existingPartner = samlConfiguration.PartnerIdentityProviderConfigurations.FirstOrDefault(obj => string.Equals(obj.Name, partnerIdentityProviderConfiguration.Name, StringComparison.OrdinalIgnoreCase));

                if (existingPartner != null)
                {
                    samlConfiguration.PartnerIdentityProviderConfigurations.Remove(existingPartner);
                }

                samlConfiguration.PartnerIdentityProviderConfigurations.Add(partnerIdentityProviderConfiguration);
            }
        }

        /// <summary>
        /// Erzeugt einen Certficate entry im Windows Certificat Store.
        /// </summary>
        /// <param name="certificate">Informationen (Store, Windows Store, Location) über das Zertifikat liefern</param>
        /// <param name="sCertificate">base 64 encodierter string des Zertifikats</param>
        /// <returns>Certificate thumbprint</returns>
        static private string CreateIdpCertificateEntry(Certificate certificate, string sCertificate)
        {
            // An empty thumbprint is returned, and nothing is added, when the store name or
            // location does not parse as an enum value (case ignored).
            string retval = String.Empty;

            StoreName storeName;
            if (!Enum.TryParse<StoreName>(certificate.StoreName, true, out storeName))
                return retval;

            StoreLocation storeLocationName;
            if (!Enum.TryParse<StoreLocation>(certificate.StoreLocation, true, out storeLocationName))
                return retval;

            byte[] bArr = System.Text.Encoding.ASCII.GetBytes(sCertificate);

            using (X509Store certificateStore = new X509Store(storeName, storeLocationName))
            {
                // Opening read-write needs write rights to the chosen store and location.
                certificateStore.Open(OpenFlags.ReadWrite);

                X509Certificate2 cert = new X509Certificate2(bArr);

                retval = cert.Thumbprint;

                certificateStore.Add(cert);

                certificateStore.Close();
            }

            return retval;
        }

        /// <summary>
        /// Import partner service provider settings.
        /// </summary>
        /// <param name="entityDescriptor">The entity descriptor.</param>
        /// <param name="samlConfiguration">The SAML configuration.</param>
        static public void ImportServiceProviders(ComponentSpace.Saml2.Metadata.EntityDescriptor entityDescriptor, SamlConfiguration samlConfiguration, string certificateFolder)
        {
            foreach (PartnerServiceProviderConfiguration partnerServiceProvider in ImportServiceProviders(entityDescriptor, certificateFolder))
            {
                if (samlConfiguration.PartnerServiceProviderConfigurations == null)
                {
                    samlConfiguration.PartnerServiceProviderConfigurations = new List<PartnerServiceProviderConfiguration>();
                }

                PartnerServiceProviderConfiguration existingPartner = samlConfiguration.PartnerServiceProviderConfigurations.FirstOrDefault(obj => string.Equals(obj.Name, partnerServiceProvider.Name, StringComparison.OrdinalIgnoreCase));

                if (existingPartner != null)
                {
                    samlConfiguration.PartnerServiceProviderConfigurations.Remove(existingPartner);
                }

                samlConfiguration.PartnerServiceProviderConfigurations.Add(partnerServiceProvider);
            }
        }

        /// <summary>
        /// Import partner service providers settings.
        /// </summary>
        /// <param name="entityDescriptor">The entity descriptor.</param>
        /// <param name="samlConfiguration">The SAML configuration.</param>
        static public void ImportServiceProviders(ComponentSpace.Saml2.Metadata.EntitiesDescriptor entitiesDescriptor, SamlConfiguration samlConfiguration, string certificateFolder)
        {
            foreach (ComponentSpace.Saml2.Metadata.EntityDescriptor entityDescriptor in entitiesDescriptor.EntityDescriptors)
            {
                ImportServiceProviders(entityDescriptor, samlConfiguration, certificateFolder);
            }
        }

      

        /// <summary>
        /// Import partner settings.
        /// </summary>
        /// <param name="entitiesDescriptor">The entities descriptor.</param>
        /// <param name="samlConfiguration">The SAML configuration.</param>
        static public void Import(ComponentSpace.Saml2.Metadata.EntitiesDescriptor entitiesDescriptor, SamlConfiguration samlConfiguration, string certificateFolder, out string sloSoap)
        {
            // Only identity providers are imported here. Each entity resets sloSoap, so it ends
            // with the SOAP logout URL of the last entity's last identity provider, or empty if
            // that one has none.
            sloSoap = "";
            foreach (ComponentSpace.Saml2.Metadata.EntityDescriptor entityDescriptor in entitiesDescriptor.EntityDescriptors)
            {
                ImportIdentityProviders(entityDescriptor, samlConfiguration, certificateFolder, out sloSoap);
            }
        }

        // Ermittelt einen relativen Pfad aus einem absoluten Pfad
        static public string GetRelativePath(string curPath, bool bSPPath)
        {

            // Example on Windows: "C:\data\Idp.cer" with bSPPath false gives
            // "config\Certificates\idp\Idp.cer". The directory of curPath is dropped and
            // separators follow the platform.
            string zRel = Path.Combine(CONFIG_BASE_PATH, CONFIG_CERT_FOLDER);
            

            FileInfo fi = new FileInfo(curPath);

            if (bSPPath)
                zRel = Path.Combine(zRel, CONFIG_SP_CERT_FOLDER, fi.Name);
            else
                zRel = Path.Combine(zRel, CONFIG_idp_CERT_FOLDER, fi.Name);

            return zRel;
        }

    }
}
