using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// A configurable REST connection of class GenericREST_DBConnection: the method it calls
    /// (path under Service, verb, content type), how it signs in (Basic with user name and
    /// password, or a token fetched from AuthPath and released at AuthReleasePath) and the
    /// headers it sends. MethodPath and AuthReleasePath may hold "${name}" variables that the
    /// client fills in per call.
    /// </summary>
    public class GenericRestConnectionInfo : RestConnectionInfo
    {
        public RestAuthTypes AuthType = RestAuthTypes.Unspecified;

        public string UserName = "";
        public string UserPassword = "";

        /// <summary>
        /// Basic: the scheme word put before the encoded credentials ("Basic"). Token: the
        /// sign-in text the token call sends.
        /// </summary>
        public string Authorization = "";

        public string MethodPath = "";
        public RestMethodTypes MethodType = RestMethodTypes.GET;
        public string ContentType = "application/json";

        /// <summary>Empty sends the client's default user agent.</summary>
        public string UserAgent = "";

        /// <summary>When true the calls send the server address as Referer header.</summary>
        public bool SetReferer;

        public string AuthPath = "";
        public RestMethodTypes AuthMethodType = RestMethodTypes.POST;

        public string AuthReleasePath = "";
        public RestMethodTypes AuthReleaseType = RestMethodTypes.DELETE;

        protected override void ReadXmlAttrs(XmlReader xmlReader)
        {
            base.ReadXmlAttrs(xmlReader);
            this.AuthType = ReadEnum(xmlReader, "authType", RestAuthTypes.Unspecified);
            this.UserName = XmlSerializableUtils.GetStringValue(xmlReader, "user");
            this.UserPassword = XmlSerializableUtils.GetStringValue(xmlReader, "psw");
            this.Authorization = XmlSerializableUtils.GetStringValue(xmlReader, "authorization");
            this.MethodPath = XmlSerializableUtils.GetStringValue(xmlReader, "methodPath");
            this.MethodType = ReadEnum(xmlReader, "methodType", RestMethodTypes.GET);
            string contentType;
            if (XmlSerializableUtils.GetStringValue(xmlReader, "contentType", out contentType))
                this.ContentType = contentType;
            this.UserAgent = XmlSerializableUtils.GetStringValue(xmlReader, "userAgent");
            bool bSetReferer;
            this.SetReferer = XmlSerializableUtils.GetBoolValue(xmlReader, "setReferer", out bSetReferer) && bSetReferer;
            this.AuthPath = XmlSerializableUtils.GetStringValue(xmlReader, "authPath");
            this.AuthMethodType = ReadEnum(xmlReader, "authMethodType", RestMethodTypes.POST);
            this.AuthReleasePath = XmlSerializableUtils.GetStringValue(xmlReader, "authReleasePath");
            this.AuthReleaseType = ReadEnum(xmlReader, "authReleaseType", RestMethodTypes.DELETE);
        }

        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);
            xmlWriter.WriteAttributeString("authType", this.AuthType.ToString());
            xmlWriter.WriteAttributeString("user", this.UserName);
            xmlWriter.WriteAttributeString("psw", this.UserPassword);
            xmlWriter.WriteAttributeString("authorization", this.Authorization);
            xmlWriter.WriteAttributeString("methodPath", this.MethodPath);
            xmlWriter.WriteAttributeString("methodType", this.MethodType.ToString());
            xmlWriter.WriteAttributeString("contentType", this.ContentType);
            xmlWriter.WriteAttributeString("userAgent", this.UserAgent);
            xmlWriter.WriteAttributeString("setReferer", XmlConvert.ToString(this.SetReferer));
            xmlWriter.WriteAttributeString("authPath", this.AuthPath);
            xmlWriter.WriteAttributeString("authMethodType", this.AuthMethodType.ToString());
            xmlWriter.WriteAttributeString("authReleasePath", this.AuthReleasePath);
            xmlWriter.WriteAttributeString("authReleaseType", this.AuthReleaseType.ToString());
        }

        /// <summary>
        /// The enum value by name, case ignored; a missing or unknown name gives aDefault.
        /// </summary>
        private static T ReadEnum<T>(XmlReader xmlReader, string anAttr, T aDefault) where T : struct
        {
            T val;
            string s = XmlSerializableUtils.GetStringValue(xmlReader, anAttr);
            return Enum.TryParse(s, true, out val) && Enum.IsDefined(typeof(T), val) ? val : aDefault;
        }
    }
}
