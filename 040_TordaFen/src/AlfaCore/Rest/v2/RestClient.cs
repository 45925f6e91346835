using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json.Linq;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Base of the REST clients. A client keeps its configured connections, which it reads from
    /// the XML object named XmlObject of the model source; a connection is found by its name or
    /// by the reference of the connection object (of the client's connection class) whose NAME
    /// it carries. GetToken signs in, MakeRequest and MakeRequestForData send a call described by
    /// a RestClientMethodInfo.
    /// </summary>
    public abstract partial class RestClient : IAlfaXmlSerializable
    {
        protected RestClient()
        {
        }

        protected RestClient(AlfaModelSource ms)
        {
            MS = ms;
        }

        /// <summary>
        /// Reads the connections from the model source's XML object named XmlObject; without
        /// such an object the client has no connections.
        /// </summary>
        public void Init()
        {
            Connections.Clear();
            if (MS != null && MS.ViewManager != null)
            {
                AlfaXmlObject xmlObj = MS.ViewManager.XmlObjects.FindByName(XmlObject);
                if (xmlObj != null)
                    XmlSerializableUtils.ReadXml(this, XmlElementTag, xmlObj.XmlDefText);
            }
        }

        public AlfaModelSource MS { get; }

        /// <summary>Name of the XML object that holds the client's configuration.</summary>
        public abstract string XmlObject { get; }

        public abstract string XmlElementTag { get; }

        public List<RestConnectionInfo> Connections { get; } = new List<RestConnectionInfo>();

        public abstract void ReadXml(XmlReader reader);

        public abstract void WriteXml(AlfaXmlWriter xmlWriter);

        /// <summary>
        /// Throws when the connection cannot be found or used.
        /// </summary>
        public abstract void TestConnection(AlfaReference aConnRef);

        /// <summary>
        /// The connection with this name (case ignored), or null.
        /// </summary>
        public RestConnectionInfo FindConnectionByName(string aConnName)
        {
            if (string.IsNullOrEmpty(aConnName))
                return null;
            foreach (RestConnectionInfo conn in Connections)
            {
                if (string.Equals(conn.Name, aConnName, StringComparison.OrdinalIgnoreCase))
                    return conn;
            }
            return null;
        }

        /// <summary>
        /// The connection named by the NAME of the connection object aRef, or null when there is
        /// no model source, no such object or no connection of that name.
        /// </summary>
        public RestConnectionInfo FindConnectionByReference(AlfaReference aRef)
        {
            if (MS == null || AlfaReference.IsNullOrEmpty(aRef))
                return null;
            AlfaInstance inst = MS.GetInstance(aRef);
            if (inst == null)
                return null;
            AlfaStrValue nameVal = inst.GetStrValue("NAME");
            if (nameVal == null || !nameVal.Defined())
                return null;
            return FindConnectionByName(nameVal.Datum);
        }

        /// <summary>
        /// Signs in with aMethod: its Authorization text, followed by anAccessType (a
        /// "&amp;name=value" suffix), is sent as form-encoded body. The answer's "access_token" and
        /// "token_type" make the token; an answer without a token gives null.
        /// </summary>
        public RestClientToken GetToken(RestClientMethodInfo_GetToken aMethod, string anAccessType, AlfaHttpProxy aProxy = null, bool bSetReferer = false)
        {
            AlfaHttpClient client = new AlfaHttpClient(aProxy, "");
            if (bSetReferer && !string.IsNullOrEmpty(aMethod.Service))
                client.AddHeader("Referer", aMethod.Service);
            string body = (aMethod.Authorization ?? "") + (anAccessType ?? "");
            RestClientMethodInfo signIn = new RestClientMethodInfo
            {
                Service = aMethod.Service,
                Url = aMethod.Url,
                MethodType = aMethod.MethodType,
                ContentType = aMethod.ContentType,
                Accept = aMethod.Accept,
                AcceptEncoding = aMethod.AcceptEncoding,
                UserAgent = aMethod.UserAgent
            };
            string answer = client.MakeRequest(aMethod.Url, signIn, body, true, "", AlfaHttpClient.DEFAULT_USERAGENT, true);
            if (string.IsNullOrWhiteSpace(answer))
                return null;
            JObject json = JObject.Parse(answer);
            string key = (string)json["access_token"];
            if (string.IsNullOrEmpty(key))
                return null;
            return new RestClientToken(aMethod.Service, (string)json["token_type"], key);
        }

        /// <summary>
        /// Sends aMethod with aPostData as body; someParams (a query text, a leading '&amp;' is
        /// dropped) is added to the address. Gives the answer's text and throws on an error status.
        /// </summary>
        public string MakeRequest(RestClientMethodInfo aMethod, string aPostData, string someParams, AlfaHttpProxy aProxy = null, bool bSetReferer = false)
        {
            AlfaHttpClient client = new AlfaHttpClient(aProxy, "");
            if (bSetReferer && !string.IsNullOrEmpty(aMethod.Service))
                client.AddHeader("Referer", aMethod.Service);
            return client.MakeRequest(AddParams(aMethod.Url, someParams), aMethod, aPostData, true, "", AlfaHttpClient.DEFAULT_USERAGENT, true);
        }

        /// <summary>
        /// Like MakeRequest, but a file answer comes back as byte[]; a text answer is a string.
        /// </summary>
        public object MakeRequestForData(RestClientMethodInfo aMethod, string aPostData, string someParams)
        {
            AlfaHttpClient client = new AlfaHttpClient();
            return client.MakeRequestForData(AddParams(aMethod.Url, someParams), aMethod.MethodType.ToString(), "", aPostData,
                aMethod.ContentType, aMethod.Authorization, aMethod.AcceptEncoding, aMethod.UploadFiles, aMethod.UserAgent);
        }

        private static string AddParams(string anUrl, string someParams)
        {
            if (string.IsNullOrEmpty(someParams))
                return anUrl;
            string query = someParams.TrimStart('&', '?');
            if (query.Length == 0)
                return anUrl;
            return anUrl + (anUrl.Contains("?") ? "&" : "?") + query;
        }
    }
}
