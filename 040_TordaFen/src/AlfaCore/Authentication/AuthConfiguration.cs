using System;
using System.IO;
using System.Net;
using System.Xml;
using QuanoLix;
using MibeNor.Model.Configuration;

namespace AlfaCore.Authentication
{
    /// <summary>
    /// How the users of an alias log in: the authentication mode, whether user data is
    /// actualized from an external source, and the authorization method. Stored in the alias
    /// definition as the element "AuthConfiguration" (see AlfaMSAlias).
    /// </summary>
    public class AuthConfiguration : IAlfaXmlSerializable
    {
        public const string XMLTAG = "AuthConfiguration";

        /// <summary>
        /// How the certificate of a certificate login names the user: by its serial number, by
        /// its issuer and serial number, or by its subject's common name.
        /// </summary>
        public enum CertFormat
        {
            Serial,
            IssuerSerial,
            CommonName,
        }

        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// The file the authentication steps log to; empty when they are not logged.
        /// </summary>
        public string LogFileName { get; set; } = "";

        /// <summary>
        /// The external source the users authenticate against (mode ExternalSource).
        /// </summary>
        public string AuthenticationExternalSource { get; set; } = "";

        /// <summary>
        /// Where the authentication against the external source runs.
        /// </summary>
        public ExecutionSites AuthenticationSite { get; set; } = ExecutionSites.Client;

        /// <summary>
        /// The HTTP variable that carries the user name of a portal login (mode SSO_Portal).
        /// </summary>
        public string HttpVariable { get; set; } = "";

        /// <summary>
        /// The certificate attribute that names the user (mode SSO_Certificates), with the format,
        /// prefix and suffix of its value.
        /// </summary>
        public string CertificateAttribute { get; set; } = "";

        public CertFormat CertificateFormat { get; set; } = CertFormat.Serial;

        public string CertificatePrefix { get; set; } = "";

        public string CertificateSuffix { get; set; } = "";

        /// <summary>
        /// Name of the method that authenticates a user; empty when none is used.
        /// </summary>
        public string AuthenticationMethod { get; set; } = "";

        /// <summary>
        /// The external source the user data is actualized from (ActualizationMode ExternalSource).
        /// </summary>
        public string ActualizationExternalSource { get; set; } = "";

        /// <summary>
        /// Where the actualization from the external source runs.
        /// </summary>
        public ExecutionSites ActualizationSite { get; set; } = ExecutionSites.Client;

        /// <summary>
        /// Name of the method that actualizes a user; empty when none is used.
        /// </summary>
        public string ActualizationMethod { get; set; } = "";

        public AuthenticationModes AuthenticationMode { get; set; } = AuthenticationModes.Standard;

        public ActualizationModes ActualizationMode { get; set; } = ActualizationModes.None;

        /// <summary>
        /// Name of the method that authorizes a user after login; empty when none is used.
        /// </summary>
        public string AuthorizationMethod { get; set; } = "";

        /// <summary>
        /// Name of the XML object that configures the authorization; empty when none is used.
        /// </summary>
        public string AuthorizationXmlObject { get; set; } = "";

        /// <summary>
        /// The property by which a user found in an external source is matched to an existing
        /// user; empty when the user name alone is used.
        /// </summary>
        public string CompoundIDProperty { get; set; } = "";

        /// <summary>
        /// True for the modes where the user is identified by an outside party (Windows, a
        /// portal, a certificate, an identity provider) and gives no password to this
        /// application.
        /// </summary>
        public bool IsSingleSignOn
        {
            get
            {
                switch (AuthenticationMode)
                {
                    case AuthenticationModes.SSO_FederatedAuthentication:
                    case AuthenticationModes.SSO_Certificates:
                    case AuthenticationModes.SSO_Portal:
                    case AuthenticationModes.SSO_WinUser:
                    case AuthenticationModes.SSO_CustomMethod:
                    case AuthenticationModes.SSO_AAD:
                    case AuthenticationModes.SSO_OAuth:
                    case AuthenticationModes.SamlSSO:
                    case AuthenticationModes.WinFormsSSO:
                    case AuthenticationModes.OAuthSSO:
                    case AuthenticationModes.Windows:
                    case AuthenticationModes.SingleSignon:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Reads the attributes of the AuthConfiguration element the reader stands on. A missing
        /// or unknown attribute value leaves the property unchanged.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            if (xmlReader == null)
                return;

            string s = xmlReader.GetAttribute("AuthenticationMode");
            if (!string.IsNullOrWhiteSpace(s) && Enum.TryParse(s, out AuthenticationModes authMode))
                AuthenticationMode = authMode;

            s = xmlReader.GetAttribute("ActualizationMode");
            if (!string.IsNullOrWhiteSpace(s) && Enum.TryParse(s, out ActualizationModes actMode))
                ActualizationMode = actMode;

            s = xmlReader.GetAttribute("AuthorizationMethod");
            if (s != null)
                AuthorizationMethod = s;

            s = xmlReader.GetAttribute("AuthorizationXmlObject");
            if (s != null)
                AuthorizationXmlObject = s;

            s = xmlReader.GetAttribute("CompoundIDProperty");
            if (s != null)
                CompoundIDProperty = s;

            LogFileName = xmlReader.GetAttribute("LogFileName") ?? LogFileName;
            AuthenticationExternalSource = xmlReader.GetAttribute("AuthenticationExternalSource") ?? AuthenticationExternalSource;
            s = xmlReader.GetAttribute("AuthenticationSite");
            if (!string.IsNullOrWhiteSpace(s) && Enum.TryParse(s, out ExecutionSites site))
                AuthenticationSite = site;
            HttpVariable = xmlReader.GetAttribute("HttpVariable") ?? HttpVariable;
            CertificateAttribute = xmlReader.GetAttribute("CertificateAttribute") ?? CertificateAttribute;
            s = xmlReader.GetAttribute("CertificateFormat");
            if (!string.IsNullOrWhiteSpace(s) && Enum.TryParse(s, out CertFormat certFormat))
                CertificateFormat = certFormat;
            CertificatePrefix = xmlReader.GetAttribute("CertificatePrefix") ?? CertificatePrefix;
            CertificateSuffix = xmlReader.GetAttribute("CertificateSuffix") ?? CertificateSuffix;
            AuthenticationMethod = xmlReader.GetAttribute("AuthenticationMethod") ?? AuthenticationMethod;
            ActualizationExternalSource = xmlReader.GetAttribute("ActualizationExternalSource") ?? ActualizationExternalSource;
            s = xmlReader.GetAttribute("ActualizationSite");
            if (!string.IsNullOrWhiteSpace(s) && Enum.TryParse(s, out site))
                ActualizationSite = site;
            ActualizationMethod = xmlReader.GetAttribute("ActualizationMethod") ?? ActualizationMethod;
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("AuthenticationMode", AuthenticationMode.ToString());
            xmlWriter.WriteAttributeString("ActualizationMode", ActualizationMode.ToString());
            xmlWriter.WriteAttributeString("AuthorizationMethod", AuthorizationMethod ?? "");
            xmlWriter.WriteAttributeString("AuthorizationXmlObject", AuthorizationXmlObject ?? "");
            xmlWriter.WriteAttributeString("CompoundIDProperty", CompoundIDProperty ?? "");
            xmlWriter.WriteAttributeString("LogFileName", LogFileName ?? "");
            xmlWriter.WriteAttributeString("AuthenticationExternalSource", AuthenticationExternalSource ?? "");
            xmlWriter.WriteAttributeString("AuthenticationSite", AuthenticationSite.ToString());
            xmlWriter.WriteAttributeString("HttpVariable", HttpVariable ?? "");
            xmlWriter.WriteAttributeString("CertificateAttribute", CertificateAttribute ?? "");
            xmlWriter.WriteAttributeString("CertificateFormat", CertificateFormat.ToString());
            xmlWriter.WriteAttributeString("CertificatePrefix", CertificatePrefix ?? "");
            xmlWriter.WriteAttributeString("CertificateSuffix", CertificateSuffix ?? "");
            xmlWriter.WriteAttributeString("AuthenticationMethod", AuthenticationMethod ?? "");
            xmlWriter.WriteAttributeString("ActualizationExternalSource", ActualizationExternalSource ?? "");
            xmlWriter.WriteAttributeString("ActualizationSite", ActualizationSite.ToString());
            xmlWriter.WriteAttributeString("ActualizationMethod", ActualizationMethod ?? "");
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the settings as rows of the HTML table the alias report is writing.
        /// </summary>
        public void WriteHtml(StreamWriter htmlWriter)
        {
            WriteHtmlRow(htmlWriter, Tr.Translate("Authentication Mode"), AuthenticationMode.ToString());
            WriteHtmlRow(htmlWriter, Tr.Translate("Actualization Mode"), ActualizationMode.ToString());
            WriteHtmlRow(htmlWriter, Tr.Translate("Authorization Method"), AuthorizationMethod);
            WriteHtmlRow(htmlWriter, Tr.Translate("Authorization Xml Object"), AuthorizationXmlObject);
            WriteHtmlRow(htmlWriter, Tr.Translate("Compound ID Property"), CompoundIDProperty);
        }

        private static void WriteHtmlRow(StreamWriter htmlWriter, string aCaption, string aValue)
        {
            htmlWriter.WriteLine("<tr><td>" + WebUtility.HtmlEncode(aCaption) + "</td><td>" + WebUtility.HtmlEncode(aValue ?? "") + "</td></tr>");
        }
    }
}
