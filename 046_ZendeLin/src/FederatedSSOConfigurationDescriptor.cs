/*
 * Describes federated single sign-on settings for a property grid. The template's attributed
 * fields declare four entries in the Configuration Details group, and two of them are chosen
 * through file dialogs limited to existing .xml and .pfx files. The descriptor links a
 * FederatedSsoConfiguration object to that template by its type-name string.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;


namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class FederatedSSOConfigurationTemplate
    {
        /// <summary>
        /// The metadata URL and the metadata file are separate entries, and nothing here makes one
        /// of them required or excludes the other.
        /// </summary>
        [AlfaDMember("Identity Provider Metadata URL", "ProviderUrl", Group = "Configuration Details")]
        public string providerUrl;

        [AlfaDMember("Identity Provider Metadata File", "IdpConfigFile", Group = "Configuration Details", 
            DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, FileFilter = "Idp Configuration Filee (*.xml)|*.xml", FileMustExist = true)]
        public string idpConfigFile;

        [AlfaDMember("Service Provider Certificate Password", "CertificatePassword", Group = "Configuration Details")]
        public string certificatePassword;

        [AlfaDMember("Service Provider Certificate File", "SpCertificateFile", Group = "Configuration Details", 
            DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog, FileFilter = "Certificate Files (*.pfx)|*.pfx", FileMustExist = true)]
        public string spCertificateFile;
    }

    /// <summary>
    /// This descriptor adds no validation or change logic. Every edit goes through the
    /// TorlafenObjDescriptor defaults.
    /// </summary>
    public class FederatedSSOConfigurationDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The template is named by the string
        /// "ZendeLin.FederatedSSOConfigurationTemplate,ZendeLin", so it has to keep matching the
        /// template's namespace, class and assembly names.
        /// </summary>
        public FederatedSSOConfigurationDescriptor(IAlfaPropertyGrid aGrid, FederatedSsoConfiguration aConfiguration) 
            : base(aGrid, aConfiguration, "Federated SSO Configuration", "ZendeLin.FederatedSSOConfigurationTemplate,ZendeLin")
        {
        }
    }
}
