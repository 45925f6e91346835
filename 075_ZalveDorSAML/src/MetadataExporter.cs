using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

using System.Collections;
using System.Collections.Generic;

using ComponentSpace.Saml2;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Metadata;

using System.Linq;
using System.Security.Cryptography;

using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;

namespace ZalveDor.SAML
{
    public static class MetadataExporter
    {
        /// <summary>
        /// The KeyInfo carries the certificate itself in an X509Data clause, so partners get the
        /// full certificate rather than a reference to it.
        /// </summary>
        private static KeyInfo CreateKeyInfo(X509Certificate2 x509Certificate)
        {
            KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data();
            keyInfoX509Data.AddCertificate(x509Certificate);

            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(keyInfoX509Data);

            return keyInfo;
        }

        /// <summary>
        /// The use value is written as given. The callers pass "signing" or "encryption".
        /// </summary>
        private static KeyDescriptor CreateKeyDescriptor(X509Certificate2 x509Certificate, string use)
        {
            KeyDescriptor keyDescriptor = new KeyDescriptor();

            KeyInfo keyInfo = CreateKeyInfo(x509Certificate);
            keyDescriptor.KeyInfo = keyInfo.GetXml(); // Returns an XmlElement.
            keyDescriptor.Use = use;

            return keyDescriptor;
        }
        #region SAML 2 Export

        /// <summary>
        /// This turns a single optional certificate into a list. A null certificate gives an empty
        /// list, not a list holding null, so the loops downstream never see a null entry.
        /// </summary>
        private static IList<X509Certificate2> CreateCertificateList(X509Certificate2 x509Certificate)
        {
            if (x509Certificate == null)
            {
                // If no certificate is specified, then no signing or encryption will be performed.
                return new List<X509Certificate2>();
            }

            return new List<X509Certificate2>() { x509Certificate };
        }

        /// <summary>
        /// Exports the local SAML 2.0 IDP configuration.
        /// </summary>
        /// <param name="localIdentityProviderConfiguration">The local IDP configuration.</param>
        /// <param name="x509Certificate">The signing certificate.</param>
        /// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
        /// <param name="singleLogoutServiceURL">The single logout service URL.</param>
        /// <param name="partnerServiceProviderConfiguration">The SP configuration to be used to populate the metadata.</param>
        /// <returns>The entity descriptor.</returns>
        public static EntityDescriptor Export(LocalIdentityProviderConfiguration localIdentityProviderConfiguration, X509Certificate2 x509Certificate, string singleSignOnServiceURL, string singleLogoutServiceURL, PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
        {
            return Export(localIdentityProviderConfiguration, CreateCertificateList(x509Certificate), singleSignOnServiceURL, singleLogoutServiceURL, partnerServiceProviderConfiguration);
        }

        /// <summary>
        /// Exports the local SAML 2.0 IDP configuration.
        /// </summary>
        /// <param name="localIdentityProviderConfiguration">The local IDP configuration.</param>
        /// <param name="x509Certificates">The signing certificates.</param>
        /// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
        /// <param name="singleLogoutServiceURL">The single logout service URL.</param>
        /// <param name="partnerServiceProviderConfiguration">The SP configuration to be used to populate the metadata.</param>
        /// <returns>The entity descriptor.</returns>
        public static EntityDescriptor Export(LocalIdentityProviderConfiguration localIdentityProviderConfiguration, IList<X509Certificate2> x509Certificates, string singleSignOnServiceURL, string singleLogoutServiceURL, PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
        {
            if (localIdentityProviderConfiguration == null)
            {
                throw new SamlConfigurationException("There is no local identity provider configuration to export.");
            }

            var entityDescriptor = new EntityDescriptor();
            entityDescriptor.EntityID = new EntityIDType { Uri = localIdentityProviderConfiguration.Name };

            var idpSsoDescriptor = new IdpSsoDescriptor { ProtocolSupportEnumeration = "urn:oasis:names:tc:SAML:2.0:protocol" };

            if (partnerServiceProviderConfiguration != null)
            {
                // This value is copied only when a partner is given. Without one, the descriptor
                // keeps its default.
                idpSsoDescriptor.WantAuthnRequestsSigned = partnerServiceProviderConfiguration.WantAuthnRequestSigned;
            }

            // Each certificate becomes its own signing key descriptor, so partners can accept more
            // than one key, for example during a rollover. A null or empty list publishes no keys.
            if (x509Certificates != null)
            {
                foreach (X509Certificate2 x509Certificate in x509Certificates)
                {
                    idpSsoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(x509Certificate, "signing"));
                }
            }

            // Both Redirect and POST bindings share one URL. An empty URL omits the endpoint
            // entirely rather than publishing a blank location.
            if (!string.IsNullOrEmpty(singleSignOnServiceURL))
            {
                idpSsoDescriptor.SingleSignOnServices.Add(new SingleSignOnService { Binding = ProtocolBindings.HTTPRedirect.ToString(), Location = singleSignOnServiceURL, ResponseLocation = null });
                idpSsoDescriptor.SingleSignOnServices.Add(new SingleSignOnService { Binding = ProtocolBindings.HTTPPOST.ToString(), Location = singleSignOnServiceURL, ResponseLocation = null });
            }

            if (!string.IsNullOrEmpty(singleLogoutServiceURL))
            {
                idpSsoDescriptor.SingleLogoutServices.Add(new SingleLogoutService { Binding = ProtocolBindings.HTTPRedirect.ToString(), Location = singleLogoutServiceURL, ResponseLocation = null });
                idpSsoDescriptor.SingleLogoutServices.Add(new SingleLogoutService { Binding = ProtocolBindings.HTTPPOST.ToString(), Location = singleLogoutServiceURL, ResponseLocation = null });
            }

            entityDescriptor.IdpSsoDescriptors.Add(idpSsoDescriptor);

            return entityDescriptor;
        }

        /// <summary>
        /// Exports the local SAML 2.0 IDP configuration.
        /// </summary>
        /// <param name="samlConfiguration">The SAML configuration.</param>
        /// <param name="x509Certificate">The signing certificate.</param>
        /// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
        /// <param name="singleLogoutServiceURL">The single logout service URL.</param>
        /// <param name="partnerName">The name of the SP partner to be used to populate the metadata.</param>
        /// <returns>The entity descriptor.</returns>
        public static EntityDescriptor Export(SamlConfiguration samlConfiguration, X509Certificate2 x509Certificate, string singleSignOnServiceURL, string singleLogoutServiceURL, string partnerName)
        {
            return Export(samlConfiguration, CreateCertificateList(x509Certificate), singleSignOnServiceURL, singleLogoutServiceURL, partnerName);
        }

        /// <summary>
        /// Exports the local SAML 2.0 IDP configuration.
        /// </summary>
        /// <param name="samlConfiguration">The SAML configuration.</param>
        /// <param name="x509Certificates">The signing certificates.</param>
        /// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
        /// <param name="singleLogoutServiceURL">The single logout service URL.</param>
        /// <param name="partnerName">The name of the SP partner to be used to populate the metadata.</param>
        /// <returns>The entity descriptor.</returns>
        public static EntityDescriptor Export(SamlConfiguration samlConfiguration, IList<X509Certificate2> x509Certificates, string singleSignOnServiceURL, string singleLogoutServiceURL, string partnerName)
        {
            PartnerServiceProviderConfiguration partnerServiceProviderConfiguration = null;

            if (!string.IsNullOrEmpty(partnerName))
            {
                // Partner names are matched case-insensitively, and only the first match is used.
                // If no partner matches, the result is null, and the signing preference is left
                // unset in the metadata.
                partnerServiceProviderConfiguration = samlConfiguration.PartnerServiceProviderConfigurations.FirstOrDefault(item => string.Equals(item.Name, partnerName, StringComparison.OrdinalIgnoreCase));
            }

            // samlConfiguration must not be null here. A null LocalIdentityProviderConfiguration
            // is reported by the overload this call reaches.
            return Export(samlConfiguration.LocalIdentityProviderConfiguration, x509Certificates, singleSignOnServiceURL, singleLogoutServiceURL, partnerServiceProviderConfiguration);
        }

        /// <summary>
        /// Exports the local SAML 2.0 SP configuration.
        /// </summary>
        /// <param name="localServiceProviderConfiguration">The local SP configuration.</param>
        /// <param name="signatureCertificate">The signature certificate.</param>
        /// <param name="encryptionCertificate">The encryption certificate.</param>
        /// <param name="assertionConsumerServiceURL">The assertion consumer service URL.</param>
        /// <param name="singleLogoutServiceURL">The single logout service URL.</param>
        /// <param name="partnerIdentityProviderConfiguration">The IDP configuration to be used to populate the metadata.</param>
        /// <returns>The entity descriptor.</returns>
        public static EntityDescriptor Export(LocalServiceProviderConfiguration localServiceProviderConfiguration, X509Certificate2 signatureCertificate, X509Certificate2 encryptionCertificate, string assertionConsumerServiceURL, string singleLogoutServiceURL, PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
        {
            return Export(localServiceProviderConfiguration, CreateCertificateList(signatureCertificate), CreateCertificateList(encryptionCertificate), assertionConsumerServiceURL, singleLogoutServiceURL, partnerIdentityProviderConfiguration);
        }

        /// <summary>
        /// Exports the local SAML 2.0 SP configuration.
        /// </summary>
        /// <param name="localServiceProviderConfiguration">The local SP configuration.</param>
        /// <param name="signatureCertificates">The signature certificates.</param>
        /// <param name="encryptionCertificates">The encryption certificates.</param>
        /// <param name="assertionConsumerServiceURL">The assertion consumer service URL.</param>
        /// <param name="singleLogoutServiceURL">The single logout service URL.</param>
        /// <param name="partnerIdentityProviderConfiguration">The IDP configuration to be used to populate the metadata.</param>
        /// <returns>The entity descriptor.</returns>
        public static EntityDescriptor Export(LocalServiceProviderConfiguration localServiceProviderConfiguration, IList<X509Certificate2> signatureCertificates, IList<X509Certificate2> encryptionCertificates, string assertionConsumerServiceURL, string singleLogoutServiceURL, PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
        {
            if (localServiceProviderConfiguration == null)
            {
                throw new SamlConfigurationException("There is no local service provider configuration to export.");
            }

            var entityDescriptor = new EntityDescriptor();
            entityDescriptor.EntityID = new EntityIDType { Uri = localServiceProviderConfiguration.Name };

            var spSsoDescriptor = new SpSsoDescriptor { ProtocolSupportEnumeration = "urn:oasis:names:tc:SAML:2.0:protocol" };

            // Both signing flags come from the partner IDP's settings. Without a partner, both
            // keep their defaults.
            if (partnerIdentityProviderConfiguration != null)
            {
                spSsoDescriptor.AuthnRequestsSigned = partnerIdentityProviderConfiguration.SignAuthnRequest;
                spSsoDescriptor.WantAssertionsSigned = partnerIdentityProviderConfiguration.WantAssertionSigned;
            }

            if (signatureCertificates != null)
            {
                foreach (X509Certificate2 x509Certificate in signatureCertificates)
                {
                    spSsoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(x509Certificate, "signing"));
                }
            }

            // Encryption keys are added after the signing keys, so the descriptors appear signing
            // first.
            if (encryptionCertificates != null)
            {
                foreach (X509Certificate2 x509Certificate in encryptionCertificates)
                {
                    spSsoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(x509Certificate, "encryption"));
                }
            }

            // The assertion consumer endpoint is always added, even when the URL is null or empty,
            // and it is marked as the default at index 0.
            spSsoDescriptor.AssertionConsumerServices.Add(new AssertionConsumerService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", Location = assertionConsumerServiceURL, ResponseLocation = null, Index = 0, IsDefault = true });

            if (!string.IsNullOrEmpty(singleLogoutServiceURL))
            {
                spSsoDescriptor.SingleLogoutServices.Add(new SingleLogoutService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", Location = singleLogoutServiceURL, ResponseLocation = null });
                spSsoDescriptor.SingleLogoutServices.Add(new SingleLogoutService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", Location = singleLogoutServiceURL, ResponseLocation = null });
            }

            entityDescriptor.SpSsoDescriptors.Add(spSsoDescriptor);

            return entityDescriptor;
        }

        /// <summary>
        /// Exports the local SAML 2.0 SP configuration.
        /// </summary>
        /// <param name="samlConfiguration">The SAML configuration.</param>
        /// <returns>The entity descriptor.</returns>
        public static EntityDescriptor Export(SamlConfiguration samlConfiguration)
        {
            // This overload requires an SP configuration and throws ArgumentException with a
            // translated message. The other overloads throw SamlConfigurationException instead.
            if (samlConfiguration.LocalServiceProviderConfiguration == null)
                throw new ArgumentException(Tr.Translate("Federated SSO Configuration is not complete"));

            var entityDescriptor = new EntityDescriptor();

            // Only the first entry of LocalCertificates is used, so the list must hold at least
            // one entry or indexing throws. LoadCertificate throws instead of returning null when
            // the file is missing. The certificate is disposed when this block ends, after its
            // public data has already been copied into the KeyInfo XML.
            using (X509Certificate2 x509Certificate = LoadCertificate(samlConfiguration.LocalServiceProviderConfiguration.LocalCertificates[0].FileName, samlConfiguration.LocalServiceProviderConfiguration.LocalCertificates[0].Password))
            {
                entityDescriptor.EntityID = new EntityIDType { Uri = samlConfiguration.LocalServiceProviderConfiguration.Name };

                var spSsoDescriptor = new SpSsoDescriptor { ProtocolSupportEnumeration = "urn:oasis:names:tc:SAML:2.0:protocol", WantAssertionsSigned = false };

                if (x509Certificate != null)
                {
                    // This overload sets no Use, so the one key is published for both signing and
                    // encryption.
                    spSsoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(x509Certificate));
                }

                spSsoDescriptor.AssertionConsumerServices.Add(new AssertionConsumerService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", Location = samlConfiguration.LocalServiceProviderConfiguration.AssertionConsumerServiceUrl, ResponseLocation = null, Index = 0, IsDefault = true });
                // The artifact endpoint shares the POST location and takes index 1, so the POST
                // endpoint at index 0 stays the default.
                spSsoDescriptor.AssertionConsumerServices.Add(new AssertionConsumerService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact", Location = samlConfiguration.LocalServiceProviderConfiguration.AssertionConsumerServiceUrl, ResponseLocation = null, Index = 1, IsDefault = false });

                string sloServiceURL = (samlConfiguration.LocalServiceProviderConfiguration.Name + "/SAML/SLOService.aspx").Replace("//SAML/", "/SAML/");
                spSsoDescriptor.SingleLogoutServices.Add(new SingleLogoutService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", Location = sloServiceURL, ResponseLocation = sloServiceURL });
                spSsoDescriptor.SingleLogoutServices.Add(new SingleLogoutService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", Location = sloServiceURL, ResponseLocation = sloServiceURL });

                // The SOAP logout endpoint is built the same way as the front-channel one, so the
                // same slash collapse applies.
                string sloSoapServiceURL = (samlConfiguration.LocalServiceProviderConfiguration.Name + "/SAML/SloSoapService.aspx").Replace("//SAML/", "/SAML/");
                spSsoDescriptor.SingleLogoutServices.Add(new SingleLogoutService { Binding = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP", Location = sloSoapServiceURL, ResponseLocation = sloSoapServiceURL });

                entityDescriptor.SpSsoDescriptors.Add(spSsoDescriptor);

                return entityDescriptor;
            }
        }
        #endregion

        private static KeyDescriptor CreateKeyDescriptor(X509Certificate2 x509Certificate)
        {
            var KeyDescriptor = new KeyDescriptor();

            KeyInfo keyInfo = CreateKeyInfo(x509Certificate);
            KeyDescriptor.KeyInfo = keyInfo.GetXml(); // Returns an XmlElement.

            return KeyDescriptor;
        }

        private static X509Certificate2 LoadCertificate(string certificatePath, string password)
        {
            // The path is logged before the existence check, so a failed load can still be traced
            // to the file it tried.
            LogHelper.WriteInfo(LogSubjects.SSO, "Loading X.509 certificate file " + certificatePath + ".");

            // A missing file becomes an ArgumentException that names the path, so the cause is
            // clear rather than left to a cryptographic error.
            if (!File.Exists(certificatePath))
            {
                throw new ArgumentException("The X.509 certificate file " + certificatePath + " doesn't exist.");
            }

            // MachineKeySet stores the private key in the machine key store rather than the user
            // profile. Loading can throw if the password is wrong or the file is not a valid
            // certificate.
            return new X509Certificate2(certificatePath, password, X509KeyStorageFlags.MachineKeySet);
        }
    }
}
