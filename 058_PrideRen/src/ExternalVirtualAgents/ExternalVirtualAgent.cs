/*
 * Turns the ExternalVirtualAgentConfig XML object from the model source's view manager into agent
 * objects and picks the one to use. GetActiveAgentFromConfig wraps the stored XML text in a reader
 * and passes it to ReadXmlConfig. ReadXmlConfig creates an MS or Google agent for each matching
 * element, and that subclass reads its own attributes through ReadCommonXmlAttributes. The first
 * agent in document order that is active and has a non-empty Url is returned, otherwise null.
 */
using QuanoLix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using AlfaCore;

namespace PrideRen.ExternalVirtualAgents
{
    public abstract class ExternalVirtualAgent
    {
        private const string XMLObjectName = "ExternalVirtualAgentConfig";
        public string Url { get; set; } = string.Empty;
        public abstract string Name { get; }
        /// <summary>
        /// Stays false unless the element's IsActive attribute parses as true, so agents without
        /// that attribute are never selected.
        /// </summary>
        protected bool IsActive { get; set; } = false;

        /// <summary>
        /// Get active agent by external agent config xml
        /// </summary>
        /// <param name="ms"> The TorlafenMode source object </param>
        /// <returns> Instance of the active external agent or null </returns>
        public static ExternalVirtualAgent GetActiveAgentFromConfig(AlfaModelSource ms)
        {
            ExternalVirtualAgent result = null;

            var xmlObjectDef = ms.ViewManager.GetXmlObjectDef(XMLObjectName);
            if (xmlObjectDef != null)
            {
                try
                {
                    using (var sr = new StringReader(xmlObjectDef.XmlDef))
                    using (var reader = XmlReader.Create(sr))
                    {
                        var agentsFromConfig = ReadXmlConfig(reader);
                        // Example: an MSInfo with IsActive="false" followed by a GoogleInfo with
                        // IsActive="true" and a Url yields the Google agent; if none qualifies,
                        // FirstOrDefault gives null.
                        result = agentsFromConfig.Where(l => l.IsActive && !string.IsNullOrEmpty(l.Url)).FirstOrDefault();
                    }
                }
                catch(Exception ex)
                {
                    // Malformed XML or a bad IsActive value ends parsing here; agents already read
                    // are dropped and null is returned.
                    LogHelper.WriteWarning(LogSubjects.Presentation, $"Error parsing external virtual agent configuration {Environment.NewLine}{ex.Message}");
                }
            }
            else
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, $"XML object ExternalVirtualAgentConfig not found.");
            }

            return result;
        }

        /// <summary>
        /// Read external agent configuration from XML
        /// </summary>
        /// <param name="reader"> XML reader </param>
        /// <returns> List of all external agents</returns>
        private static List<ExternalVirtualAgent> ReadXmlConfig(XmlReader reader)
        {
            var agents = new List<ExternalVirtualAgent>();


            while (reader.Read())
            {

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Tag names match case-insensitively; other elements are ignored, but the
                        // loop still walks into their children.
                        if (string.Equals(reader.Name, MSExternalVirtualAgent.TagName, StringComparison.OrdinalIgnoreCase))
                        {
                            var msAgent = new MSExternalVirtualAgent();
                            msAgent.ReadXml(reader);
                            agents.Add(msAgent);
                        }
                        else if (string.Equals(reader.Name, GoogleExternalVirtualAgent.TagName, StringComparison.OrdinalIgnoreCase))
                        {
                            var googleAgent = new GoogleExternalVirtualAgent();
                            googleAgent.ReadXml(reader);
                            agents.Add(googleAgent);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }

            }

            return agents;
        }

        /// <summary>
        /// Read xml attributes 
        /// </summary>
        /// <param name="reader"> XML reader </param>
        protected void ReadCommonXmlAttributes(XmlReader reader, ExternalVirtualAgent agent)
        {
            var isActive = reader.GetAttribute("IsActive");
            // XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws on any other text.
            if(!string.IsNullOrEmpty(isActive))
                IsActive = XmlConvert.ToBoolean(isActive);
            // IsActive is set on this instance and Url on agent; both subclasses pass themselves,
            // so both land on one object. A missing Url gives null, which the selection filter
            // skips.
            agent.Url = reader.GetAttribute("Url");
            
        }

        /// <summary>
        /// Read XML configuration
        /// </summary>
        /// <param name="reader"> XML reader </param>
        protected abstract void ReadXml(XmlReader reader);
    }
}
