/*
 * Exposes SOAP methods for a handshake and for XML import and export through the remote
 * application server. The handshake takes its connection details as parameters; the four
 * import/export methods instead take one XML string, parse it into an AlfaServerImpExpRequest, and
 * read the server address, security flag and password from it. In each method the password is
 * encrypted with AlfaSymmetricCryptographyManager before being forwarded, the server returns its
 * result, and the bridge is disconnected in a finally block.
 */
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;

namespace LandeVan
{
    [WebService(Namespace = "http://briritor.com/webservices/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class XmlImportExport : WebService
    {
        [WebMethod]
        public string XmlHandShake(string aServerName, bool bEnsureSecurity, string aUserName, string aPassword)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                aBridge.Connect(aServerName, bEnsureSecurity);
                // The encrypted form, not the value the caller passed, is what XmlHandShake
                // receives; its string reply is returned unchanged.
                aPassword = AlfaSymmetricCryptographyManager.EncryptDataToString(aPassword, "", false);

                string anOutput = aBridge.Server.XmlHandShake(aUserName, aPassword);
                return anOutput;
            }
            finally
            {
                aBridge.Disconnect();
            }
        }

        [WebMethod]
        public string XmlExportADIF(string anXmlStr)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                AlfaServerImpExpRequest aRequest = new AlfaServerImpExpRequest();
                // Parsing comes before Connect because the server address and security flag live
                // inside the request; if parsing throws, the Disconnect in the finally block finds
                // no channel and does nothing.
                aRequest.CreateFromString(anXmlStr);
                // Overwrites the request's password with its encrypted form, so the server
                // receives only that.
                aRequest.Password = AlfaSymmetricCryptographyManager.EncryptDataToString(aRequest.Password, "", false);
                aBridge.Connect(aRequest.ApplicationServerName, aRequest.EnsureSecurity);
                // The server returns a request object, which replaces the local one and is
                // serialized back to XML for the caller.
                aRequest = aBridge.Server.XmlExportADIF(aRequest);

                string aXmlStr = aRequest.GetXmlString();
                return aXmlStr;
            }
            finally
            {
                aBridge.Disconnect();
            }
        }

        [WebMethod]
        public string XmlExportCode(string anXmlStr)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                AlfaServerImpExpRequest aRequest = new AlfaServerImpExpRequest();
                // Same sequence as XmlExportADIF: parse, encrypt the password, connect with the
                // request's own server settings, then call the code export.
                aRequest.CreateFromString(anXmlStr);
                aRequest.Password = AlfaSymmetricCryptographyManager.EncryptDataToString(aRequest.Password, "", false);
                aBridge.Connect(aRequest.ApplicationServerName, aRequest.EnsureSecurity);
                aRequest = aBridge.Server.XmlExportCode(aRequest);

                string aXmlStr = aRequest.GetXmlString();
                return aXmlStr;
            }
            finally
            {
                aBridge.Disconnect();
            }

        }

        [WebMethod]
        public string XmlImportADIF(string anXmlStr)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                AlfaServerImpExpRequest aRequest = new AlfaServerImpExpRequest();
                // Same sequence again for ADIF import; the returned request carries the server's
                // result back.
                aRequest.CreateFromString(anXmlStr);
                aRequest.Password = AlfaSymmetricCryptographyManager.EncryptDataToString(aRequest.Password, "", false);
                aBridge.Connect(aRequest.ApplicationServerName, aRequest.EnsureSecurity);
                aRequest = aBridge.Server.XmlImportADIF(aRequest);

                string aXmlStr = aRequest.GetXmlString();
                return aXmlStr;
            }
            finally
            {
                aBridge.Disconnect();
            }
        }

        [WebMethod]
        public string XmlImportCode(string anXmlStr)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                AlfaServerImpExpRequest aRequest = new AlfaServerImpExpRequest();
                // Same sequence for code import.
                aRequest.CreateFromString(anXmlStr);
                aRequest.Password = AlfaSymmetricCryptographyManager.EncryptDataToString(aRequest.Password, "", false);
                aBridge.Connect(aRequest.ApplicationServerName, aRequest.EnsureSecurity);
                aRequest = aBridge.Server.XmlImportCode(aRequest);

                string aXmlStr = aRequest.GetXmlString();
                return aXmlStr;
            }
            finally
            {
                aBridge.Disconnect();
            }
        }
    }
}
