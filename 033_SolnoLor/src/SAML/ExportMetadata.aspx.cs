/*
 * Serves this application's SAML service-provider metadata as XML. The base URL given to
 * SSOConfigurationManager is rebuilt from the current request. The configuration folder is the
 * configured SAML path, created if missing, or else the web root. Any exception is logged and
 * answered with an HTML notice instead of XML.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using AlfaCore;
using QuanoLix;
using ZalveDor.SAML;

namespace SolnoLor.SAML
{
    public partial class ExportMetadata : System.Web.UI.Page
    {
        private string FullApplicationPath
        {
            get
            {
                var sb = new StringBuilder();
                sb.AppendFormat("{0}://{1}", Request.Url.Scheme, Request.Url.Host);

                if (!Request.Url.IsDefaultPort)
                    sb.AppendFormat(":{0}", Request.Url.Port);

                if (!"/".Equals(Request.ApplicationPath))
                    sb.Append(Request.ApplicationPath);

                return sb.ToString();
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string sConfigBasePath = AlfaWebApplication.SAMLConfigBasePath;
            if (!string.IsNullOrWhiteSpace(sConfigBasePath))
            {
                try
                {
                    // The configured folder is created before it is handed to the configuration
                    // manager.
                    if (!Directory.Exists(sConfigBasePath))
                    {
                        Directory.CreateDirectory(sConfigBasePath);
                    }
                    var webSSXDescriptor = new SSOConfigurationManager(FullApplicationPath, sConfigBasePath);
                    // ClearContent drops any markup already buffered, so the body holds only the
                    // metadata document.
                    Response.ClearContent();
                    Response.ContentType = "text/xml";
                    Response.Write(webSSXDescriptor.ExportMetadata());
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.SSO, "Configuration error " + ex.Message);
                    Response.ClearContent();
                    Response.ContentType = "text/html";
                    Response.Write(Tr.Translate("Please configure the Federated SSO on the server"));
                }
            }
            else
            {
                // Without a configured path, the physical path of the application root is used;
                // this folder is not created here.
                string sCfgBasePath = HttpContext.Current.Server.MapPath("~");
                try
                {
                    SSOConfigurationManager webSSXDescriptor = new SSOConfigurationManager(FullApplicationPath, sCfgBasePath);
                    Response.ClearContent();
                    Response.ContentType = "text/xml";
                    Response.Write(webSSXDescriptor.ExportMetadata());
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.SSO, "Configuration error " + ex.Message);
                    Response.ClearContent();
                    Response.ContentType = "text/html";
                    Response.Write(Tr.Translate("Please configure the Federated SSO on the server"));
                }
            }
        }
    }
}
