using System;
using System.IO;
using System.Xml;
using AlfaCore;
using AlfaCore.Authentication;
using MibeNor.Model.Configuration;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 005's alias dialog stores its authentication tab in the alias's AuthConfiguration (the mode
    /// chosen from AuthModesExt's items, unboxed as an AuthenticationModes value), and the alias
    /// list panel writes the aliases to the alias file (the dialog itself needs a display, which
    /// the tests do not have).
    /// </summary>
    public class AdministratorTests
    {
        [Fact]
        public void TheAliasDialogsAuthenticationSettingsAreWrittenToTheAliasFileAndReadBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "aliases-" + Guid.NewGuid().ToString("N") + ".xml");
            AlfaMSAliasManager manager = new AlfaMSAliasManager();
            AlfaMSAlias alias = new AlfaMSAlias { Name = "Admin" };
            AuthConfiguration auth = alias.AuthConfiguration;
            object comboItem = AuthModesExt.Cert;
            auth.AuthenticationMode = (AuthenticationModes)comboItem;
            auth.CertificateFormat = AuthConfiguration.CertFormat.IssuerSerial;
            auth.CertificateAttribute = "CN";
            auth.AuthenticationSite = ExecutionSites.Server;
            auth.ActualizationExternalSource = "LDAP";
            manager.Aliases.Add(alias);
            try
            {
                manager.WriteXml(file);
                AlfaMSAliasManager read = new AlfaMSAliasManager();
                using (XmlReader reader = XmlReader.Create(file))
                {
                    read.ReadXml(reader);
                }

                AuthConfiguration back = read.Aliases.FindByName("Admin").AuthConfiguration;
                Assert.Equal(AuthenticationModes.SSO_Certificates, back.AuthenticationMode);
                Assert.Equal(AuthConfiguration.CertFormat.IssuerSerial, back.CertificateFormat);
                Assert.Equal("CN", back.CertificateAttribute);
                Assert.Equal(ExecutionSites.Server, back.AuthenticationSite);
                Assert.Equal("LDAP", back.ActualizationExternalSource);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
