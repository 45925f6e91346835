/*
 * Collects the inputs for a federated single sign-on setup and turns them into configuration
 * instructions. The inputs are an uploaded service-provider certificate, its password, and
 * identity-provider metadata given either as a URL or as an uploaded file. Each upload property
 * holds two values: the raw path the caller assigned, and a file name derived from that path. Only
 * the path is used when the configuration is built. CreateConfiguration validates the inputs,
 * passes them to SSOConfigurationManager and stores the result in Instructions. ClearResult and
 * ClearCertificateFile reset state between attempts.
 */
using System;
using System.IO;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using ZalveDor.SAML;

namespace ZendeLin
{
    /// <summary>
    /// Represents everything that is needed in order to create a Federated SSO configuration
    /// </summary>
    public class FederatedSsoConfiguration
    {

        #region --- Public Properties ---


        /// <summary>Stores where the configuration classes are located</summary>
        public string SamlConfigBasePath;

        /// <summary>Stores where the self-signed certificate is located</summary>
        public string SelfSignedCertPath;

        /// <summary>Uploaded Sp Certificate File</summary>
        public string SpCertificateFile
        {
            get { return _spCertificateFile; }
            // The assigned value is kept as the internal upload path, and the getter returns only
            // the name GridUploadFile.GetOriginalFileName derives from it, so reading the property
            // back need not give the value written.
            set
            {
                _spCertificateFilePath = value;
                _spCertificateFile = GridUploadFile.GetOriginalFileName(_spCertificateFilePath);
            }
        }

        /// <summary>Uploaded Idp Config File</summary>
        public string IdpConfigFile
        {
            get { return _idpConfigFile; }
            // Same split as SpCertificateFile: the path feeds the existence check and the metadata
            // import in CreateConfiguration, while the getter returns the derived name.
            set
            {
                _idpConfigFilePath = value;
                _idpConfigFile = GridUploadFile.GetOriginalFileName(_idpConfigFilePath);
            }
        }

        /// <summary>The Certificate Password</summary>
        public string CertificatePassword
        {
            get { return _certificatePassword; }
            set { _certificatePassword = value; }
        }

        /// <summary>Identity Provider URL</summary>
        public string ProviderUrl
        {
            get { return _providerUrl; }
            set { _providerUrl = value; }
        }

        /// <summary>Internal Path of upload</summary>
        public string SpCertificateFilePath
        {
            get { return _spCertificateFilePath; }
        }

        /// <summary> Internal Path of upload</summary>
        public string IdpConfigFilePath
        {
            get { return _idpConfigFilePath; }
        }

        /// <summary> Result Instructions</summary>
        public string Instructions
        {
            get { return _instructions; }
            set { _instructions = value; }
        }

        /// <summary> Eventual Error Message</summary>
        public string Error
        {
            get { return _error; }
            set { _error = value; }
        }

        #endregion


        #region --- Public Methods ---

        /// <summary>
        /// Generates the necessary files and builds the configuration text
        /// </summary>
        public void CreateConfiguration(IAlfaRequestContext aRequestContext)
        {

            // Checks run in a fixed order and the first failure throws with a translated message,
            // so nothing is written to disk until every input passes; for example a missing
            // certificate is reported even when the provider URL is also blank.
            if (String.IsNullOrWhiteSpace(_spCertificateFilePath))
                throw new AlfaSolutionException(Tr.Translate("No certificate file uploaded"));

            if (!File.Exists(_spCertificateFilePath))
                throw new AlfaSolutionException(Tr.Translate("No certificate file found."));

            // Either metadata source is enough; this fails only when both the provider URL and the
            // uploaded file path are blank.
            if (String.IsNullOrWhiteSpace(_providerUrl) && String.IsNullOrWhiteSpace(_idpConfigFilePath))
                throw new AlfaSolutionException(Tr.Translate("Please define either the Identity Provider Configuration URL or upload the configuration."));

            // A file path that is set but points to no file fails here even when a provider URL is
            // also set.
            if (!String.IsNullOrWhiteSpace(_idpConfigFilePath) && !File.Exists(_idpConfigFilePath))
                throw new AlfaSolutionException(Tr.Translate("The configuration of the Identity Provider was not uploaded."));

            if (String.IsNullOrWhiteSpace(_certificatePassword))
                throw new AlfaSolutionException(Tr.Translate("Certificate password not defined."));

            string samlConfigBasePath = SamlConfigBasePath;

            // Creates the base folder on first use so the manager below has a place to write;
            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(samlConfigBasePath))
                Directory.CreateDirectory(samlConfigBasePath);


            SSOConfigurationManager ssoConfiguration = new SSOConfigurationManager
            (
                aRequestContext.Url.GetLeftPart(UriPartial.Path).Replace(aRequestContext.Url.AbsolutePath, aRequestContext.RequestApplicationPath), //Sp URL
                samlConfigBasePath,
                _spCertificateFilePath,
                _certificatePassword,
                SelfSignedCertPath
            );

            // The certificate is saved through the same manager before any metadata is imported
            // into it.
            ssoConfiguration.SaveSpCertificate(_spCertificateFilePath);

            // A provider URL takes priority over an uploaded file when both are set.
            if (!String.IsNullOrWhiteSpace(_providerUrl))
            {
                ssoConfiguration.ImportMetadata(_providerUrl, true);
            }
            else if (!String.IsNullOrWhiteSpace(_idpConfigFilePath))
            {
                ssoConfiguration.ImportMetadataFromFile(_idpConfigFilePath, true);
            }
            else
                throw new AlfaSolutionException(Tr.Translate("The configuration of the Identity Provider could not be imported."));

            // Only the instructions are stored; Error is not set here, so failures reach the
            // caller as exceptions.
            _instructions = ssoConfiguration.GenerateConfigurationInstructionsV2();

        }

        /// <summary>
        /// Clears the Error and Instructions properties
        /// </summary>
        public void ClearResult()
        {
            // Resets to empty strings, matching the field initializers, so both properties stay
            // non-null.
            _error = "";
            _instructions = "";
        }

        /// <summary>
        /// Clears the certificate file path (use in case of an error)
        /// </summary>
        public void ClearCertificateFile()
        {
            // Clears both the name and the path, so the next CreateConfiguration stops at its
            // first check until a new file is assigned.
            _spCertificateFile = "";
            _spCertificateFilePath = "";
        }

        #endregion

        #region --- Private Members ---

        /// <summary>
        /// Backing fields start as empty strings; the two upload paths can only be set through the
        /// SpCertificateFile and IdpConfigFile setters.
        /// </summary>
        private string _spCertificateFile = "";
        private string _spCertificateFilePath = "";
        private string _certificatePassword = "";
        private string _providerUrl = "";
        private string _instructions = "";
        private string _error = "";
        private string _idpConfigFile = "";
        private string _idpConfigFilePath = "";

        #endregion

    }


}
