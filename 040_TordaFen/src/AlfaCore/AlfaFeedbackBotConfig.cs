/*
 * Loads feedback bot service definitions and an optional shared HTTP proxy from a stored XML
 * object. Init checks that the XML parses, substitutes server variables, logs unresolved ones as a
 * warning, and then deserializes through ReadXml. Afterwards every service is given the proxy. The
 * constructor that takes a model source must be used before Init, because the parameterless one
 * leaves MS null.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AlfaCore;

namespace AlfaCore
{
    public class AlfaFeedbackBotConfig : IAlfaXmlSerializable
    {
        public const string XML_OBJECT = "AlfaFeedbackBotConfig";
        public const string XMLTAG = XML_OBJECT;
        public string XmlElementTag{get{return XMLTAG;}}

        private AlfaModelSource MS;

        public AlfaFeedbackBotConfig() { }

        public AlfaFeedbackBotConfig(AlfaModelSource ms) { MS = ms; }

        public List<AlfaFeedbackBotIntegrationInfo> Services = new List<AlfaFeedbackBotIntegrationInfo>();
        public AlfaHttpProxy proxy;

        private Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public void Init()
        {
            AlfaXmlObject aXmlObject = MS.ViewManager.GetXmlObjectDef(XML_OBJECT);
            if (aXmlObject != null && !String.IsNullOrWhiteSpace(aXmlObject.XmlDef))
            {
                XmlDocument xDoc = new XmlDocument();
                string xDef = aXmlObject.XmlDef;
                try
                {
                    // The document is parsed only to check its syntax. A parse failure is logged
                    // and rethrown as AlfaSolutionException.
                    xDoc.LoadXml(xDef);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
                    throw new AlfaSolutionException(Tr.Translate("XML object '") + XML_OBJECT + Tr.Translate("' does not have a correct syntax."));
                }
                
                xDef = aXmlObject.XmlDef;
                List<string> aLogsContexts = new List<string>();
                List<string> aLogs = new List<string>();
                List<string> aUnresolvedVars = new List<string>();
                // Substitution works on the raw text. Unresolved names are collected rather than
                // failing; for unresolved A and B the warning lists "A, B" and loading continues.
                xDef = MS.ApplyServerVarsToXml(xDef, aLogsContexts, aLogs, aUnresolvedVars, false);
                if (aUnresolvedVars.Count > 0)
                {
                    string sUV = "";
                    for (int i = 0; i < aUnresolvedVars.Count; i++)
                    {
                        if (i > 0)
                            sUV += ", ";
                        sUV += aUnresolvedVars[i];
                    }
                    sUV = string.Format(Tr.Translate("There are unresolved server variables ({0}) in the XML object {1}. Please inform your solution designer."), sUV, XML_OBJECT);
                    LogHelper.WriteWarning(LogSubjects.Error, sUV);
                }
                // Parsed services are appended to Services, so calling Init twice on the same
                // object repeats each entry.
                XmlSerializableUtils.ReadXml(this, XML_OBJECT, xDef);
                if (Services != null)
                {
                    for (int i = 0; i < Services.Count; ++i)
                    {
                        // The proxy is assigned only after all elements are read, so the Proxy
                        // element may come before or after the FeedbackBotInfo elements. Without a
                        // Proxy element, every service gets null.
                        Services[i].Proxy = proxy;
                    }
                }
            }
        }

        /// <summary>
        /// Each break exits the switch, not the loop, so reading continues to the end of the input
        /// rather than stopping at an end element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Proxy")
                        {
                            AlfaHttpProxy aProxy = new AlfaHttpProxy();
                            aProxy.ReadXml(reader);
                            proxy = aProxy;
                        }
                        else if (reader.Name == "FeedbackBotInfo")
                        {
                            AlfaFeedbackBotIntegrationInfo aInfo = new AlfaFeedbackBotIntegrationInfo();
                            aInfo.ReadXml(reader);
                            Services.Add(aInfo);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes nothing.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// True when at least one service is active; false for an empty list.
        /// </summary>
        public bool IsActive
        {
            get
            {
                bool isActive = false;
                for (int i = 0; i < Services.Count; i++)
                {
                    if (Services[i].IsActive)
                    {
                        isActive = true;
                        break;
                    }
                }
                return isActive;
            }
        }
    }
}
