/*
 * Loads the chat bot settings from a stored XML object, substitutes server variables into its
 * text, and fills the public properties by walking that text with an XmlReader, where Proxy,
 * ChatBotInfo and Settings elements each feed their own attribute reader. The constructor also
 * forces offline mode when the global bot state asks for it and writes that back to the stored
 * definition. Validate and ValidateCertFile are separate calls left to the caller. Validate checks
 * the stored XML against the schema and then reports fields whose values contain server variable
 * names that substitution marked invalid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using QuanoLix;
using Briritor.Extensions.Helpers;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using static Briritor.Extensions.Core.ChatBot.Common.Constants;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    public class AlfaChatBotConfig
    {
        /// <summary>
        /// Name under which CommonUtils.GetXmlObject looks up the stored configuration object.
        /// </summary>
        const string ALFACHATBOTCONFIG = "AlfaChatBotConfig";
        AlfaModelSource _ms;
        /// <summary>
        /// ReadXml parses the string returned by server variable substitution, while Validate and
        /// SaveOfflineStatusInXmlObj work on this stored object.
        /// </summary>
        AlfaXmlObject _xmlObj;

        //Server var used in the config but invalid
        List<string> _invalidServerVars;

        public string ProjectId { get; set; }
        public string AccountId { get; set; }
        public string CertFile { get; set; }
        public string CertSecret { get; set; }
        public bool IsActive { get; set; }
        public bool IsOffline { get; set; }
        /// <summary>
        /// These defaults apply whenever the XML omits the attribute, and they are all the
        /// parameterless constructor sets.
        /// </summary>
        public bool IsVoiceEnabled { get; set; } = true;
        public int MaxSelectionOptions { get; set; } = 5;
        public string ReportSearchGroup { get; set; }
        public string AnalyzeIntentReport { get; set; }
        public string AnalyzeIntentUserPermissionReport { get; set; }
        public AnalyzeIntentType AnalyzeIntentType { get; set; }
        public int AnalyzeIntentResultThreshold { get; set; } = 100;
        public NlpProvider Type { get; set; }
        public ProxyInfo ProxyInfo { get; set; } = new ProxyInfo();

        /// <summary>
        /// Substitution must run before ReadXml so the properties receive resolved values. The
        /// offline check must follow ReadXml so that a definition already saying IsOffline true is
        /// left alone. When global offline mode is on and the XML said false or nothing, the
        /// property is set and the stored definition is saved.
        /// </summary>
        public AlfaChatBotConfig(AlfaModelSource ms)
        {
            _ms = ms;
            _xmlObj = CommonUtils.GetXmlObject(_ms.Context, ALFACHATBOTCONFIG);
            var xmlDef = GetConfigWithServerVarsApplied(_xmlObj);
            ReadXml(xmlDef);
            if (!IsOffline && BotGlobalVars.Inst.OfflineMode)
            {
                IsOffline = true;
                SaveOfflineStatusInXmlObj();
            }
        }

        private string GetConfigWithServerVarsApplied(AlfaXmlObject xmlObj)
        {
            // The list is recreated on each substitution so names from an earlier load do not
            // carry over into ValidateServerVars.
            _invalidServerVars = new List<string>();
            return AlfaUtils.ApplyServerVarsToXmlObject(_ms, xmlObj, _invalidServerVars, false);
        }

        /// <summary>
        /// Builds an instance with only the property defaults, without reading or saving any stored
        /// configuration.
        /// </summary>
        public AlfaChatBotConfig()
        {
        }

        private void ReadXml(string xmlDef)
        {
            // Wraps the XML text in readers that are disposed both when parsing ends and when it
            // throws.
            using (StringReader textReader = new StringReader(xmlDef))
            {
                using (XmlReader reader = XmlReader.Create(textReader))
                {
                    ReadXml(reader);
                }
            }
        }

        /// <summary>
        /// Walks forward through the whole document and dispatches on element names, compared
        /// case-insensitively, at any depth. Other elements and nodes are skipped. outerDepth is
        /// taken before the first Read, so on a fresh reader it is 0. The loop then stops at the
        /// end tag back at depth 0, which is the root's end, or at the end of input.
        /// </summary>
        void ReadXml(XmlReader reader)
        {
            var outerDepth = reader.Depth;
            // A reader positioned on a self-closing element has no content to walk.
            if (reader.IsEmptyElement) return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "Proxy", StringComparison.OrdinalIgnoreCase))
                        {
                            AddProxy(reader);
                        }
                        else if (string.Equals(reader.Name, "ChatBotInfo", StringComparison.OrdinalIgnoreCase))
                        {
                            ReadChatBotAttributes(reader);
                        }
                        else if (string.Equals(reader.Name, "Settings", StringComparison.OrdinalIgnoreCase))
                        {
                            ReadSettings(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        {
                            // End tags of nested elements sit deeper than outerDepth and are
                            // passed over.
                            if (reader.Depth == outerDepth)
                            {
                                return;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the recognised attributes, trimmed, into ProxyInfo. Attribute names are matched
        /// case-insensitively and unknown ones are ignored. A later Proxy element overwrites the
        /// fields an earlier one set.
        /// </summary>
        private void AddProxy(XmlReader reader)
        {
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                var name = reader.Name.ToLowerInvariant();
                var val = reader.Value.Trim();

                switch (name)
                {
                    case "url":
                        ProxyInfo.Url = val;
                        break;
                    case "user":
                        ProxyInfo.User = val;
                        break;
                    case "psw":
                        ProxyInfo.Password = val;
                        break;
                    case "domain":
                        ProxyInfo.Domain = val;
                        break;
                    default:
                        continue;
                }
            }
            // Moves the reader from its last attribute back to the element node so the outer Read
            // loop continues from the right place.
            reader.MoveToElement();
        }

        /// <summary>
        /// type must match an NlpProvider member name with exact case, or Enum.Parse throws.
        /// isactive and isoffline accept true or false in any case, and any other text makes
        /// Convert.ToBoolean throw, which aborts the constructor.
        /// </summary>
        private void ReadChatBotAttributes(XmlReader reader)
        {
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                var name = reader.Name.ToLowerInvariant();
                var val = reader.Value.Trim();
                switch (name)
                {
                    case "type":
                        this.Type = (NlpProvider)Enum.Parse(typeof(NlpProvider), val);
                        break;
                    case "isactive":
                        this.IsActive = Convert.ToBoolean(val);
                        break;
                    case "isoffline":
                        this.IsOffline = Convert.ToBoolean(val);
                        break;
                    case "projectid":
                        this.ProjectId = val;
                        break;
                    case "accountid":
                        this.AccountId = val;
                        break;
                    case "certificatefile":
                        this.CertFile = val;
                        break;
                    case "certificatesecret":
                        this.CertSecret = val;
                        break;
                    default:
                        continue;
                }
            }
            reader.MoveToElement();
        }

        /// <summary>
        /// The two numeric attributes throw on non-integer text or on values outside the int range.
        /// analyzeintenttype follows the same exact-name rule as type. An absent attribute keeps
        /// its default: without maxselectionoptions, MaxSelectionOptions stays 5.
        /// </summary>
        private void ReadSettings(XmlReader reader)
        {
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                var name = reader.Name.ToLowerInvariant();
                var val = reader.Value.Trim();

                switch (name)
                {
                    case "maxselectionoptions":
                        this.MaxSelectionOptions = Convert.ToInt32(val);
                        break;
                    case "reportsearchgroup":
                        this.ReportSearchGroup = val;
                        break;
                    case "analyzeintentreport":
                        this.AnalyzeIntentReport = val;
                        break;
                    case "analyzeintentuserpermissionreport":
                        this.AnalyzeIntentUserPermissionReport = val;
                        break;
                    case "analyzeintentresultthreshold":
                        this.AnalyzeIntentResultThreshold = Convert.ToInt32(val);
                        break;
                    case "analyzeintenttype":
                        this.AnalyzeIntentType = (AnalyzeIntentType)Enum.Parse(typeof(AnalyzeIntentType), val);
                        break;
                    default:
                        continue;
                }
            }
            reader.MoveToElement();
        }

        public void Validate()
        {
            // An inactive configuration is not validated at all. For an active one the schema
            // check runs before the server variable check.
            if (!IsActive) return;

            Utilities.ValidateConfigAgainstXsd(_xmlObj);
            ValidateServerVars();
        }

        /// <summary>
        /// File.Exists is false for a null, empty or unreachable path. The error message names the
        /// provider Type.
        /// </summary>
        public void ValidateCertFile()
        {
            if (!File.Exists(CertFile))
                throw new Exception(string.Format(ExtensionsTr.Tr(Messages.Error.CertFileInvalid), Type));
        }

        /// <summary>
        /// For each invalid variable name, only the first of ProjectId, AccountId, CertFile and
        /// CertSecret (checked in that order) that contains it is reported. A field containing
        /// several invalid names is reported once, because the formatted message is looked up
        /// before it is added. All messages are joined with newlines into a single exception.
        /// </summary>
        private void ValidateServerVars()
        {
            var errors = new List<string>();
            foreach (var invalidVar in _invalidServerVars)
            {
                if (ProjectId.Contains(invalidVar))
                {
                    if (!errors.Contains(string.Format(ExtensionsTr.Tr(Messages.Error.InvalidServerVariable), ProjectId, "ProjectId")))
                        errors.Add(string.Format(ExtensionsTr.Tr(Messages.Error.InvalidServerVariable), ProjectId, "ProjectId"));
                }
                else if (AccountId.Contains(invalidVar))
                {
                    if (!errors.Contains(string.Format(ExtensionsTr.Tr(Messages.Error.InvalidServerVariable), AccountId, "AccountId")))
                        errors.Add(string.Format(ExtensionsTr.Tr(Messages.Error.InvalidServerVariable), AccountId, "AccountId"));
                }
                else if (CertFile.Contains(invalidVar))
                {
                    if (!errors.Contains(string.Format(ExtensionsTr.Tr(Messages.Error.InvalidServerVariable), CertFile, "CertFile")))
                        errors.Add(string.Format(ExtensionsTr.Tr(Messages.Error.InvalidServerVariable), CertFile, "CertFile"));
                }
                else if (CertSecret.Contains(invalidVar))
                {
                    if (!errors.Contains(string.Format(ExtensionsTr.Tr(Messages.Error.InvalidServerVariable), CertSecret, "CertSecret")))
                        errors.Add(string.Format(ExtensionsTr.Tr(Messages.Error.InvalidServerVariable), CertSecret, "CertSecret"));
                }
            }
            if (errors.Count > 0)
            {
                throw new Exception(string.Join(Environment.NewLine, errors));
            }
        }

        /// <summary>
        /// Edits the stored XML as plain text, so it only acts on attributes written exactly as
        /// IsOffline="false" or IsActive="true". For example, a definition with IsActive="true" and
        /// no IsOffline gets IsOffline="true" inserted right after that attribute. The object is
        /// then flagged as changed and saved.
        /// </summary>
        void SaveOfflineStatusInXmlObj()
        {
            if (_xmlObj.XmlDef.Contains("IsOffline"))
            {
                _xmlObj.XmlDef = _xmlObj.XmlDef.Replace("IsOffline=\"false\"", "IsOffline=\"true\"");
            }
            else
            {
                _xmlObj.XmlDef = _xmlObj.XmlDef.Replace("IsActive=\"true\"", "IsActive=\"true\" IsOffline=\"true\"");
            }
            _xmlObj.Changed = true;
            CommonUtils.SaveXmlObjectToDB(_ms.Context, _xmlObj, true);
        }
    }
}
