/*
 * Exposes SOAP web methods that each forward one read request to a remote application server and
 * hand its XML answer back as an XmlDocument. Every method follows the same path: create an
 * AlfaWSServerBridge, connect it to the server address given by the caller, call one Xml* method
 * on the bridge's Server proxy with the caller's user name, password and profile, parse the
 * returned string, and unregister the channel in a finally block. No state is kept between calls,
 * so each request registers and unregisters its own remoting channel.
 */
using System;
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
    [WebService(Namespace = "http://briritor.com/webservices/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class AlfaQueryWebService : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the instances of aClassName; a reply string that is not well-formed XML makes
        /// LoadXml throw, and the finally block still disconnects.
        /// </summary>
        [WebMethod]
        public XmlDocument GetClassInstances(string aServerName, bool bEnsureSecurity, string aUserName, string aPassword, string aProfileName, string aClassName)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                aBridge.Connect(aServerName, bEnsureSecurity);

                string aXmlRes = aBridge.Server.XmlGetClassInstances(aUserName, aPassword, aProfileName, aClassName);
                XmlDocument aXmlDoc = new XmlDocument();
                aXmlDoc.LoadXml(aXmlRes);
                return aXmlDoc;
            }
            finally
            {
                // Runs on success and on any exception, including a failed Connect, which has
                // already disconnected itself; the second Disconnect then finds both channels null
                // and does nothing.
                aBridge.Disconnect();
            }
        }

        [WebMethod]
        public XmlDocument GetDataSetByQuery(string aServerName, bool bEnsureSecurity, string aUserName, string aPassword, string aProfileName, string aQuery)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                aBridge.Connect(aServerName, bEnsureSecurity);
                // Contains is ordinal and case-sensitive, so a query holding the marker anywhere
                // is sent as given, while "SELECT X" becomes "BRIRITOR_QUERY_400 SELECT X"; a null
                // aQuery throws here, after Connect, and the finally block still unregisters the
                // channel.
                if (!aQuery.Contains("BRIRITOR_QUERY"))
                    aQuery = "BRIRITOR_QUERY_400 " + aQuery;

                string aXmlRes = aBridge.Server.XmlGetDataSet(aUserName, aPassword, aProfileName, aQuery);

                XmlDocument aXmlDoc = new XmlDocument();
                aXmlDoc.LoadXml(aXmlRes);
                return aXmlDoc;
            }
            finally
            {
                aBridge.Disconnect();
            }
        }

        /// <summary>
        /// Passes aQuery unchanged to the native SQL call; unlike the two query methods, no marker
        /// prefix is added.
        /// </summary>
        [WebMethod]
        public XmlDocument GetDataSetByNativeQuery(string aServerName, bool bEnsureSecurity, string aUserName, string aPassword, string aProfileName, string aQuery)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                aBridge.Connect(aServerName, bEnsureSecurity);

                string aXmlRes = aBridge.Server.XmlGetDataSetNativeSql(aUserName, aPassword, aProfileName, aQuery);

                XmlDocument aXmlDoc = new XmlDocument();
                aXmlDoc.LoadXml(aXmlRes);
                return aXmlDoc;
            }
            finally
            {
                aBridge.Disconnect();
            }
        }

        [WebMethod]
        public XmlDocument GetInstancesByQuery(string aServerName, bool bEnsureSecurity, string aUserName, string aPassword, string aProfileName, string aQuery)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                aBridge.Connect(aServerName, bEnsureSecurity);
                // Same prefixing rule as GetDataSetByQuery, applied before asking for instances
                // rather than a data set.
                if (!aQuery.Contains("BRIRITOR_QUERY"))
                    aQuery = "BRIRITOR_QUERY_400 " + aQuery;

                string aXmlRes = aBridge.Server.XmlGetInstancesByQuery(aUserName, aPassword, aProfileName, aQuery);
                XmlDocument aXmlDoc = new XmlDocument();
                aXmlDoc.LoadXml(aXmlRes);
                return aXmlDoc;
            }
            finally
            {
                aBridge.Disconnect();
            }
        }

        [WebMethod]
        public XmlDocument GetInstancesByGuid(string aServerName, bool bEnsureSecurity, string aUserName, string aPassword, string aProfileName, string aClassName, string guids)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                aBridge.Connect(aServerName, bEnsureSecurity);

                // guids is passed on as a single string, with no splitting or checking done here.
                string aXmlRes = aBridge.Server.XmlGetInstancesByGuid(aUserName, aPassword, aProfileName, aClassName, guids);
                XmlDocument aXmlDoc = new XmlDocument();
                aXmlDoc.LoadXml(aXmlRes);
                return aXmlDoc;
            }
            finally
            {
                aBridge.Disconnect();
            }
        }

        [WebMethod]
        public XmlDocument GetInstancesByReference(string aServerName, bool bEnsureSecurity, string aUserName, string aPassword, string aProfileName, string aClassName, string refs)
        {
            AlfaWSServerBridge aBridge = new AlfaWSServerBridge();
            try
            {
                aBridge.Connect(aServerName, bEnsureSecurity);

                string aXmlRes = aBridge.Server.XmlGetInstancesByReference(aUserName, aPassword, aProfileName, refs);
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
