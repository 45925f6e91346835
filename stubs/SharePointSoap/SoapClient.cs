// Stand-in for the base of the generated SharePoint web-service clients (SoapHttpClientProtocol):
// posts a SOAP 1.1 request to Url with the caller's credentials and hands back the response element.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace SharePointSoap
{
    /// <summary>
    /// Sends one SOAP 1.1 call of the SharePoint web services (namespace
    /// http://schemas.microsoft.com/sharepoint/soap/) and returns the &lt;MethodResponse&gt; element.
    /// </summary>
    public abstract class SoapClient : IDisposable
    {
        public const string SharePointNamespace = "http://schemas.microsoft.com/sharepoint/soap/";
        private const string EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>Address of the .asmx service.</summary>
        public string Url { get; set; }

        public ICredentials Credentials { get; set; }

        /// <summary>When set, the process's default credentials are sent instead of Credentials.</summary>
        public bool UseDefaultCredentials { get; set; }

        /// <summary>
        /// Calls <paramref name="method"/> with the given parameter elements (already serialized,
        /// in the order of the service's schema) and returns its response element.
        /// A SOAP fault is raised as an InvalidOperationException carrying the server's message.
        /// </summary>
        protected XmlElement Invoke(string method, string parametersXml)
        {
            if (string.IsNullOrEmpty(Url))
                throw new InvalidOperationException("The web service Url is not set.");

            string envelope =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"" + EnvelopeNamespace + "\">" +
                "<soap:Body><" + method + " xmlns=\"" + SharePointNamespace + "\">" + parametersXml +
                "</" + method + "></soap:Body></soap:Envelope>";
            byte[] body = Encoding.UTF8.GetBytes(envelope);

#pragma warning disable SYSLIB0014 // WebRequest is the API both target frameworks share.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
#pragma warning restore SYSLIB0014
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = "\"" + SharePointNamespace + method + "\"";
            request.Credentials = UseDefaultCredentials ? CredentialCache.DefaultCredentials : Credentials;
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);

            XmlDocument response = new XmlDocument();
            try
            {
                using (WebResponse webResponse = request.GetResponse())
                using (Stream stream = webResponse.GetResponseStream())
                    response.Load(stream);
            }
            catch (WebException e) when (e.Response != null)
            {
                // A SOAP fault comes back with HTTP 500 and the fault in the body.
                string message = e.Message;
                try
                {
                    using (Stream stream = e.Response.GetResponseStream())
                        response.Load(stream);
                    message = FaultMessage(response) ?? message;
                }
                catch (XmlException)
                {
                }
                throw new InvalidOperationException(message, e);
            }

            XmlNamespaceManager ns = new XmlNamespaceManager(response.NameTable);
            ns.AddNamespace("soap", EnvelopeNamespace);
            ns.AddNamespace("sp", SharePointNamespace);
            XmlElement result = response.SelectSingleNode("/soap:Envelope/soap:Body/sp:" + method + "Response", ns) as XmlElement;
            if (result == null)
                throw new InvalidOperationException(FaultMessage(response) ?? "Unexpected response from " + Url);
            return result;
        }

        private static string FaultMessage(XmlDocument response)
        {
            XmlNode errorString = response.GetElementsByTagName("errorstring", SharePointNamespace).Item(0);
            if (errorString != null)
                return errorString.InnerText;
            XmlNode faultString = response.GetElementsByTagName("faultstring").Item(0);
            return faultString?.InnerText;
        }

        /// <summary>A string parameter element; null is left out, as the generated clients do.</summary>
        protected static string Param(string name, string value)
        {
            if (value == null)
                return "";
            return "<" + name + ">" + EscapeText(value) + "</" + name + ">";
        }

        /// <summary>An XML parameter element wrapping the node (its OuterXml); null is left out.</summary>
        protected static string Param(string name, XmlNode value)
        {
            if (value == null)
                return "";
            string content = value is XmlDocument doc ? (doc.DocumentElement?.OuterXml ?? "") : value.OuterXml;
            return "<" + name + ">" + content + "</" + name + ">";
        }

        protected static string EscapeText(string value)
        {
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>The named child element of a response element, or null.</summary>
        protected static XmlElement Child(XmlElement parent, string name)
        {
            foreach (XmlNode node in parent.ChildNodes)
                if (node is XmlElement e && e.LocalName == name)
                    return e;
            return null;
        }

        /// <summary>The text of the named child element, or null when it is absent.</summary>
        protected static string ChildText(XmlElement parent, string name)
        {
            return Child(parent, name)?.InnerText;
        }

        /// <summary>
        /// The XML result of a method (&lt;MethodResult&gt;): its first element, as the generated
        /// clients return it, or the result element itself when it holds only text.
        /// </summary>
        protected static XmlNode XmlResult(XmlElement response, string method)
        {
            XmlElement result = Child(response, method + "Result");
            if (result == null)
                return null;
            foreach (XmlNode node in result.ChildNodes)
                if (node is XmlElement)
                    return node;
            return result;
        }

        /// <summary>The numeric result of a method; 0 when the server sends none.</summary>
        protected static uint UIntResult(XmlElement response, string method)
        {
            string text = ChildText(response, method + "Result");
            return string.IsNullOrEmpty(text) ? 0u : uint.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Each call opens and closes its own connection, so nothing is held between calls.</summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
