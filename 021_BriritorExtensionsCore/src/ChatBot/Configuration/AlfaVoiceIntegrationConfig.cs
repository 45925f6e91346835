/*
 * Loads voice integration settings for a model source. The constructor fetches the named XML
 * object from the context, applies server variables to it, and parses the resulting string.
 * Parsing walks from the root down. It takes speech connection values and two flags from the
 * attributes of each Info element, and adds one VoiceUsageConfigInfo for every Usage element found
 * inside it. Reading leaves the reader back on the element it started from, which the depth checks
 * in the loops rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using static AlfaCore.Voice.VoiceSupportManager;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    public class AlfaVoiceIntegrationConfig : IAlfaXmlSerializable
    {
        private const string ALFA_VOICE_INTEGRATION_CONFIG = "AlfaVoiceIntegrationConfig";
        /// <summary>
        /// Kept for the server-variable step, which needs the model source itself as well as its
        /// context.
        /// </summary>
        private AlfaModelSource _ms;
        /// <summary>
        /// Passed to the server-variable step. A new list is made on every call, so it only holds
        /// what that call adds.
        /// </summary>
        private List<string> _invalidServerVars;
        public string AzureSpeechSubscriptionKey { get; set; }
        public string AzureSpeechRegion { get; set; }
        public string AzureSpeechHostName { get; set; }
        /// <summary>
        /// Defaults to true, so an Info element without an IsActive attribute counts as active.
        /// </summary>
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// Also defaults to true when the attribute is absent.
        /// </summary>
        public bool UnInterruptedEndpointDeployment { get; set; } = true;
        public List<VoiceUsageConfigInfo> UsageInfos { get; set; } = new List<VoiceUsageConfigInfo>();
        public string XmlElementTag { get { return null; } }

        public AlfaVoiceIntegrationConfig(AlfaModelSource ms)
        {
            // Must be assigned before GetConfigWithServerVarsApplied runs, because that method
            // reads the model source.
            _ms = ms;
            AlfaXmlObject config = CommonUtils.GetXmlObject(_ms.Context, ALFA_VOICE_INTEGRATION_CONFIG);
            string xmlDef = GetConfigWithServerVarsApplied(config);
            ReadXml(xmlDef);
        }

        private string GetConfigWithServerVarsApplied(AlfaXmlObject xmlObj)
        {
            _invalidServerVars = new List<string>();
            return AlfaUtils.ApplyServerVarsToXmlObject(_ms, xmlObj, _invalidServerVars, false);
        }

        /// <summary>
        /// Wraps the string in a reader positioned before the first node; the reader-based overload
        /// walks forward from there.
        /// </summary>
        private void ReadXml(string xmlDef)
        {
            using (StringReader textReader = new StringReader(xmlDef))
            {
                using (XmlReader reader = XmlReader.Create(textReader))
                {
                    ReadXml(reader);
                }
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // Before the first Read the reader sits on no node at depth 0. So rootDepth is 0, and
            // only the document element's end tag at depth 0 stops the loop.
            int rootDepth = reader.Depth;

            if (reader.IsEmptyElement)
                return;

            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Info elements are matched by name, ignoring case, at any depth below the
                        // root. Each call consumes the element up to its end tag before this loop
                        // reads on.
                        if (string.Equals(reader.Name, "Info", StringComparison.OrdinalIgnoreCase))
                        {
                            ReadVoiceInfo(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == rootDepth)
                            return;
                        break;
                }
            }
            while (reader.Read());
        }

        private void ReadVoiceInfo(XmlReader reader)
        {
            // Attributes are read first so a self-closing Info element still sets them.
            // ReadXmlAttributes moves back to the element, so Depth and IsEmptyElement below refer
            // to Info and not to its last attribute.
            ReadXmlAttributes(reader);

            int depth = reader.Depth;

            if (reader.IsEmptyElement)
                return;

            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "Usage", StringComparison.OrdinalIgnoreCase))
                        {
                            VoiceUsageConfigInfo usageInfo = new VoiceUsageConfigInfo();
                            usageInfo.ReadXml(reader);
                            // Usage entries accumulate across Info elements, while attribute
                            // values from a later Info overwrite those of an earlier one.
                            UsageInfos.Add(usageInfo);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
            while (reader.Read());
        }

        private void ReadXmlAttributes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                // Names are lower-cased so matching ignores case, and unknown attributes are
                // skipped. Values are trimmed. Convert.ToBoolean accepts "true" or "false" in any
                // case and throws FormatException on other text such as "1".
                string attribName = reader.Name.ToLowerInvariant();
                string attribValue = reader.Value.Trim();

                switch (attribName)
                {
                    case "isactive":
                        IsActive = Convert.ToBoolean(attribValue);
                        break;
                    case "subscriptionkey":
                        AzureSpeechSubscriptionKey = attribValue;
                        break;
                    case "region":
                        AzureSpeechRegion = attribValue;
                        break;
                    case "hostname":
                        AzureSpeechHostName = attribValue;
                        break;
                    case "uninterruptedendpointdeployment":
                        UnInterruptedEndpointDeployment = Convert.ToBoolean(attribValue);
                        break;
                }
            }

            // Returns the reader to the element, which callers rely on for Depth, IsEmptyElement
            // and the next Read.
            reader.MoveToElement();
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
        }
    }

    public class VoiceUsageConfigInfo : IAlfaXmlSerializable
    {
        public UsageType Type { get; set; }
        public int Timeout { get; set; }
        public string XmlElementTag { get { return null; } }

        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                string attribName = reader.Name.ToLowerInvariant();
                string attribValue = reader.Value.Trim();

                switch (attribName)
                {
                    case "type":
                        // Enum.Parse here is case-sensitive and throws ArgumentException for a
                        // name that is not a UsageType member.
                        Type = (UsageType)Enum.Parse(typeof(UsageType), attribValue);
                        break;
                    case "timeout":
                        // Timeout stays 0 when the attribute is missing. An empty or non-numeric
                        // value throws FormatException, while "30" becomes 30.
                        Timeout = Convert.ToInt32(attribValue);
                        break;
                }
            }
            reader.MoveToElement();
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
        }
    }
}
