/*
 * Exposes one SOAP method that forwards an XML update to the remote application server through an
 * AlfaWSServerBridge and returns the server's XML reply as an XmlDocument.
 */
using System.Xml;
using System.Web;
using System.Web.Services;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using AlfaCore;
using QuanoLix;

namespace LandeVan
{
	[WebService(Namespace="http://briritor.com/webservices/")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
	public class AlfaUpdateDataWebService : System.Web.Services.WebService
	{
		[WebMethod]
		public XmlDocument UpdateData(string aServerName, bool bEnsureSecurity, string aUserName, string aPassword, string aProfileName, string anXml)
		{
			AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
			try
			{
				aBridge.Connect(aServerName, bEnsureSecurity);

				// anXml is passed on as a string without being parsed here; only the reply is
				// parsed, and a malformed reply makes LoadXml throw, after which the finally block
				// still disconnects.
				string aXmlRes = aBridge.Server.XmlUpdateData(aUserName, aPassword, aProfileName, anXml);
				XmlDocument aXmlDoc = new XmlDocument();
				aXmlDoc.LoadXml(aXmlRes);
				return aXmlDoc;
			}
			finally
			{
				aBridge.Disconnect();
			}
		}
	}
}
