using System;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Reads the Microsoft Teams integration settings from the XML objects of a model source: the
    /// customer settings (MicrosoftTeamsIntegrationConfig) and the product settings of the Graph
    /// endpoints (MicrosoftTeamsIntegrationInternalConfig).
    /// </summary>
    public static class TeamsIntegrationConfigManager
    {
        public const string ConfigXmlObject = "MicrosoftTeamsIntegrationConfig";
        public const string InternalConfigXmlObject = "MicrosoftTeamsIntegrationInternalConfig";

        /// <summary>
        /// The customer settings, or null when the model source has no such XML object. The root
        /// element carries IsActive, MaxMessagesReadInRequest, MaxRepliesReadInRequest,
        /// ReactionsConfigured, RefreshIconName and ReplyIconName; its children are the Proxy
        /// (password encrypted) and the MicrosoftTeamsIntegrationInfo app registrations.
        /// </summary>
        public static TeamsIntegrationConfig ReadTeamsIntegrationConfig(AlfaModelSource ms)
        {
            string xml = GetXmlDef(ms, ConfigXmlObject);
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            TeamsIntegrationConfig config = new TeamsIntegrationConfig();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                string value = reader.GetAttribute("IsActive");
                if (!string.IsNullOrEmpty(value))
                {
                    config.IsActive = XmlConvert.ToBoolean(value.Trim().ToLowerInvariant());
                }
                value = reader.GetAttribute("MaxMessagesReadInRequest");
                if (!string.IsNullOrEmpty(value))
                {
                    config.MaxMessagesReadInRequest = XmlConvert.ToInt32(value.Trim());
                }
                value = reader.GetAttribute("MaxRepliesReadInRequest");
                if (!string.IsNullOrEmpty(value))
                {
                    config.MaxRepliesReadInRequest = XmlConvert.ToInt32(value.Trim());
                }
                config.ReactionsConfigured = reader.GetAttribute("ReactionsConfigured") ?? config.ReactionsConfigured;
                config.RefreshIconName = reader.GetAttribute("RefreshIconName") ?? config.RefreshIconName;
                config.ReplyIconName = reader.GetAttribute("ReplyIconName") ?? config.ReplyIconName;
                config.AllowedClasses = reader.GetAttribute("AllowedClasses") ?? config.AllowedClasses;

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (string.Compare(reader.Name, AlfaHttpProxy.Tag, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        config.Proxy = AlfaMSGraphHttpProxy.ReadXml(reader, true);
                    }
                    else if (reader.Name == TeamsIntegrationInfo.XMLTAG)
                    {
                        TeamsIntegrationInfo info = new TeamsIntegrationInfo();
                        bool isEmpty = reader.IsEmptyElement;
                        info.ReadXml(reader);
                        config.info.Add(info);
                        if (isEmpty)
                        {
                            // ReadXml reads on to the end tag; an empty element has none, so the
                            // rest of the document has been consumed.
                            break;
                        }
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// The product settings, or null when the model source has no such XML object. The root
        /// element carries TokenUrl and MenuAuthCodePicture; each Endpoint child carries Name (a
        /// TeamsIntegrationEndpointNames value), Url, Scope and Delegated.
        /// </summary>
        public static TeamsIntegrationInternalConfig ReadTeamsIntegrationInternalConfig(AlfaModelSource ms)
        {
            string xml = GetXmlDef(ms, InternalConfigXmlObject);
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }

            TeamsIntegrationInternalConfig config = new TeamsIntegrationInternalConfig();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                string value = reader.GetAttribute("TokenUrl");
                if (!string.IsNullOrEmpty(value))
                {
                    config.TokenUrl = value;
                }
                config.MenuAuthCodePicture = reader.GetAttribute("MenuAuthCodePicture") ?? config.MenuAuthCodePicture;

                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element
                        || string.Compare(reader.Name, "Endpoint", StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        continue;
                    }
                    TeamsIntegrationEndpointNames name;
                    if (!Enum.TryParse(reader.GetAttribute("Name") ?? "", true, out name) || name == TeamsIntegrationEndpointNames.None)
                    {
                        continue;
                    }
                    TeamsIntegrationEndpoint endpoint = new TeamsIntegrationEndpoint();
                    endpoint.Name = name;
                    endpoint.Url = reader.GetAttribute("Url") ?? "";
                    endpoint.Scope.Name = reader.GetAttribute("Scope") ?? "";
                    string delegated = reader.GetAttribute("Delegated");
                    endpoint.Scope.IsDelegated = !string.IsNullOrEmpty(delegated) && XmlConvert.ToBoolean(delegated.Trim().ToLowerInvariant());
                    config.Endpoints.Add(endpoint);
                }
            }
            return config;
        }

        private static string GetXmlDef(AlfaModelSource ms, string xmlObjectName)
        {
            if (ms == null || ms.ViewManager == null)
            {
                return null;
            }
            AlfaXmlObject xmlObj = ms.ViewManager.XmlObjects.FindByName(xmlObjectName);
            return xmlObj != null ? xmlObj.XmlDefText : null;
        }
    }
}
