/*
 * Loads the settings of a Teams integration from XML and exposes them, mostly read-only. ReadXml
 * first reads attributes on the current element into the scalar fields, then walks the child
 * elements. From those it builds the nested group, calendar and channel settings and appends
 * endpoint and team entries. Outside the three-argument constructor, ReadXml is the only way most
 * values change; Name, IsActive, OutgoingWebhookEnabled and UploadToSharePoint also have setters.
 * The Timeout and PresenceRefreshSeconds getters clamp the stored values instead of reporting them
 * raw.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore
{
    public class TeamsIntegrationInfo
    {
        /// <summary>
        /// These string fields start empty and are filled by ReadXml through out parameters; name,
        /// isactive and isMultitenant are also the only identity flags, with isMultitenant having
        /// no setter.
        /// </summary>
        private string name = "";
        private bool isactive = false;
        private bool isMultitenant = false;

        private string adminUserId = "";
        private string tenantID = "";
        private string clientID = "";
        private string clientSecret = "";

        /// <summary>
        /// Starts as an empty list and is filled by ReadXml from SelectableTeam child elements;
        /// being public, it can be replaced or nulled from outside.
        /// </summary>
        public List<SelectableTeam> availableTeams = new List<SelectableTeam>();
        /// <summary>
        /// Each nested settings object starts as a fresh instance, so callers get a non-null object
        /// even when ReadXml meets no matching child element.
        /// </summary>
        public TeamsCalendarSettings TeamsCalendarSettingsConfig = new TeamsCalendarSettings();
        public TeamsGroupSettings TeamsGroupSettingsConfig = new TeamsGroupSettings();
        public TeamsChannelSettings TeamsChannelSettingsConfig = new TeamsChannelSettings();
        public List<TeamsEndpointSettings> TeamsEndpointSettingsConfig = new List<TeamsEndpointSettings>();

        /// <summary>
        /// The stored defaults match the getter floors: 30 is also the Timeout minimum and 60 is
        /// the PresenceRefreshSeconds fallback.
        /// </summary>
        private int timeout = 30;
        private int presenceRefreshSeconds = 60;

        /// <summary>
        /// Initial switches: presence and collaboration off; user-read-all, SharePoint upload and
        /// outgoing webhook on. A ReadXml call whose attributes omit a switch keeps these values.
        /// </summary>
        private bool bTeamsPresenceEnabled = false;
        private bool bUserReadAllEnabled = true;
        private bool bUploadToSharePoint = true;
        private bool bOutgoingWebhookEnabled = true;
        private bool bTeamsCollaborationEnabled = false;

        /// <summary>
        /// ReadXml stops at an end tag with exactly this name; that comparison uses == and so is
        /// case-sensitive, unlike the child element names.
        /// </summary>
        public const string XMLTAG = "MicrosoftTeamsIntegrationInfo";

        /// <summary>
        /// Leaves every field at its initializer value.
        /// </summary>
        public TeamsIntegrationInfo()
        {
        }

        /// <summary>
        /// Sets only the three credential fields; AdminUserId and IsMultitenant stay empty and
        /// false here because neither has a setter.
        /// </summary>
        public TeamsIntegrationInfo(string tenant, string client, string secret)
        {
            tenantID = tenant;
            clientID = client;
            clientSecret = secret;
        }


        public bool OutgoingWebhookEnabled
        {
            get
            {
                return bOutgoingWebhookEnabled;
            }
            set
            {
                bOutgoingWebhookEnabled = value;
            }
        }

        public bool UploadToSharePoint
        {
            get
            {
                return bUploadToSharePoint;
            }
            set
            {
                bUploadToSharePoint = value;
            }
        }

        /// <summary>
        /// Negative values fall back to 60 seconds; zero is passed through unchanged.
        /// </summary>
        public int PresenceRefreshSeconds
        {
            get
            {
                if (presenceRefreshSeconds < 0)
                {
                    return 60;
                }
                return presenceRefreshSeconds;
            }
        }

        public bool TeamsPresenceEnabled
        {
            get
            {
                return bTeamsPresenceEnabled;
            }
        }

        public bool UserReadAllEnabled
        {
            get
            {
                return bUserReadAllEnabled;
            }
        }
        public bool TeamsCollaborationEnabled
        {
            get
            {
                return bTeamsCollaborationEnabled;
            }
        }



        /// <summary>
        /// The credential getters return whatever the constructor or the last ReadXml call stored,
        /// with no trimming or checks.
        /// </summary>
        public string TenantID
        {
            get
            {
                return tenantID;
            }
        }

        public string ClientID
        {
            get
            {
                return clientID;
            }
        }

        public string ClientSecret
        {
            get
            {
                return clientSecret;
            }
        }

        /// <summary>
        /// Values below 30 are raised to 30, so a configured 10 yields 30 and 45 yields 45.
        /// </summary>
        public int Timeout
        {
            get
            {
                if (timeout < 30)
                {
                    return 30;
                }
                return timeout;
            }
        }

        public string AdminUserId
        {
            get
            {
                return adminUserId;
            }
        }
        
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public bool IsActive
        {
            get
            {
                return isactive;
            }
            set
            {
                isactive = value;
            }
        }

        public bool IsMultitenant
        {
            get
            {
                return isMultitenant;
            }
        }


        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            
        }

        /// <summary>
        /// Expects the reader on the MicrosoftTeamsIntegrationInfo element; attributes are read
        /// first, then child elements up to the matching end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Unlike the numeric and boolean attributes below, these four are read unconditionally
            // and outside any try block.
            XmlSerializableUtils.GetStringValue(reader, "Name", out name);
            XmlSerializableUtils.GetStringValue(reader, "ClientID", out clientID);
            XmlSerializableUtils.GetStringValue(reader, "ClientSecret", out clientSecret);
            XmlSerializableUtils.GetStringValue(reader, "TenantID", out tenantID);

            // Each optional attribute is read only when present and non-empty, so a missing
            // attribute keeps the field's initial value; any parse failure is swallowed and the
            // initial value also stays.
            try
            {
                // Example: Timeout="10" stores 10 in the field, yet the Timeout property still
                // reports 30; Timeout="45" reports 45.
                if (!string.IsNullOrEmpty(reader.GetAttribute("Timeout")))
                {
                    XmlSerializableUtils.GetIntValue(reader, "Timeout", out timeout);
                }
            }
            catch (Exception) { }
            
            try
            {
                if (!string.IsNullOrEmpty(reader.GetAttribute("PresenceRefreshSeconds")))
                {
                    // Example: "-1" is stored and the property returns 60, while "0" is stored and
                    // returned as 0.
                    XmlSerializableUtils.GetIntValue(reader, "PresenceRefreshSeconds", out presenceRefreshSeconds);
                }
            }
            catch (Exception) { }

            try
            {
                if (!string.IsNullOrEmpty(reader.GetAttribute("TeamsPresenceEnabled")))
                {
                    XmlSerializableUtils.GetBoolValue(reader, "TeamsPresenceEnabled", out bTeamsPresenceEnabled);
                }
            }
            catch (Exception) { }
            
            try
            {
                if (!string.IsNullOrEmpty(reader.GetAttribute("UploadToSharePoint")))
                {
                    XmlSerializableUtils.GetBoolValue(reader, "UploadToSharePoint", out bUploadToSharePoint);
                }
            }
            catch (Exception) { }
            
            try
            {
                if (!string.IsNullOrEmpty(reader.GetAttribute("OutgoingWebhookEnabled")))
                {
                    XmlSerializableUtils.GetBoolValue(reader, "OutgoingWebhookEnabled", out bOutgoingWebhookEnabled);
                }
            }
            catch (Exception) { }
            
            try
            {
                if (!string.IsNullOrEmpty(reader.GetAttribute("UserReadAllEnabled")))
                {
                    XmlSerializableUtils.GetBoolValue(reader, "UserReadAllEnabled", out bUserReadAllEnabled);
                }
            }
            catch (Exception) { }

            try
            {
                if (!string.IsNullOrEmpty(reader.GetAttribute("TeamsCollaborationEnabled")))
                {
                    XmlSerializableUtils.GetBoolValue(reader, "TeamsCollaborationEnabled", out bTeamsCollaborationEnabled);
                }
            }
            catch (Exception) { }

            
            try
            {
                if (!string.IsNullOrEmpty(reader.GetAttribute("IsActive")))
                {
                    // When the attribute is present, the value read here overwrites anything
                    // assigned earlier through the IsActive setter.
                    XmlSerializableUtils.GetBoolValue(reader, "IsActive", out isactive);
                }
            }
            catch (Exception) { }

            try
            {
                if (!string.IsNullOrEmpty(reader.GetAttribute("IsMultitenant")))
                {
                    XmlSerializableUtils.GetBoolValue(reader, "IsMultitenant", out isMultitenant);
                }
            }
            catch (Exception) { }

            // Read after the guarded attributes; like the other string values it is read without
            // an emptiness check.
            XmlSerializableUtils.GetStringValue(reader, "AdminUserId", out adminUserId);
            

            // Stops at the end tag named by XMLTAG; element names below are matched ignoring case.
            while (reader.Read())
            {
                // A self-closing element has no EndElement node, so in that case the loop
                // continues through the following nodes until it finds a matching end tag or the
                // end of input.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == TeamsIntegrationInfo.XMLTAG)
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    if (string.Compare(reader.Name, "GroupSettings", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // A repeated GroupSettings, CalendarSettings or ChannelSettings element
                        // replaces the earlier one, so the last occurrence wins.
                        TeamsGroupSettingsConfig = new TeamsGroupSettings();
                        TeamsGroupSettingsConfig.ReadXml(reader);
                    }
                    else if (string.Compare(reader.Name, "CalendarSettings", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        TeamsCalendarSettingsConfig = new TeamsCalendarSettings();
                        TeamsCalendarSettingsConfig.ReadXml(reader);
                    }
                    else if (string.Compare(reader.Name, "ChannelSettings", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        TeamsChannelSettingsConfig = new TeamsChannelSettings();
                        TeamsChannelSettingsConfig.ReadXml(reader);
                    }
                    else if (string.Compare(reader.Name, "EndpointSettings", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // The list is public and may have been set to null from outside, so it is
                        // recreated before adding.
                        if (TeamsEndpointSettingsConfig == null)
                        {
                            TeamsEndpointSettingsConfig = new List<TeamsEndpointSettings>(); 
                        }
                        // The entry is added only after its ReadXml returns, so an exception
                        // thrown while reading it leaves the list without a partial entry.
                        TeamsEndpointSettings es = new TeamsEndpointSettings();
                        es.ReadXml(reader);
                        // EndpointSettings and SelectableTeam accumulate: every occurrence is
                        // appended, duplicates included, and calling ReadXml twice on one instance
                        // appends to the existing lists.
                        TeamsEndpointSettingsConfig.Add(es);
                    }
                    else if (string.Compare(reader.Name, "SelectableTeam", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        if (availableTeams == null)
                        {
                            availableTeams = new List<SelectableTeam>();
                        }
                        // The same order applies here: the team is read fully before it is added
                        // to availableTeams.
                        SelectableTeam st = new SelectableTeam();
                        st.ReadXml(reader);
                        availableTeams.Add(st);
                    }
                }
            }
        }
    }
}
