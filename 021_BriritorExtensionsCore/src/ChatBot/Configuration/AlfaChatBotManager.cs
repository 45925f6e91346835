/*
 * Loads and saves a chatbot configuration (settings, intents with their phrases and responses, and
 * entity types) as XML. The constructor fetches a stored XML object by the name held in
 * CHATBOT_MANAGER and, if one exists, streams its definition through ReadXml. ReadXml hands each
 * Settings, Intent and EntityType element to a reader that fills the public lists. ToXml rebuilds
 * the document from those lists, and UpdateAllSyncFlags marks content as synchronized before
 * calling Save.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using AlfaCore;
using System.Linq;
using QuanoLix;
using ITPlan;
using Briritor.Extensions.Helpers;
using System.Globalization;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    public class AlfaChatBotManager : ChatBotManager
    {
        /// <summary>
        /// Used both to look up the stored object and as the root element name written by WriteXml,
        /// so the saved document and the lookup key stay in step.
        /// </summary>
        private const string CHATBOT_MANAGER = "AlfaChatBotManager";
        public List<string> ExcludedDiagramClasses { get; set; } = new List<string>();
        public List<ConfigIntent> Intents { get; set; } = new List<ConfigIntent>();
        public List<ConfigEntityType> EntityTypes { get; set; } = new List<ConfigEntityType>();
        public float FuzzinessThreshold;

        public AlfaChatBotManager(IAlfaContext cntx) : base(cntx)
        {
            // When no stored object is found the lists stay empty and FuzzinessThreshold keeps its
            // default of 0.
            _xmlObject = CommonUtils.GetXmlObject(_cntx, CHATBOT_MANAGER);
            if (_xmlObject != null)
            {
                // The cast throws InvalidCastException if the stored object is not an
                // AlfaObjectDef.
                ReadXml(((AlfaObjectDef)_xmlObject).XmlDef);
            }
        }

        #region XML Readers
        /// <summary>
        /// Dispatch is by element name alone, at any depth, so the Intents and EntityTypes wrapper
        /// elements that WriteXml emits are skipped and their children are still found. Results are
        /// appended to the existing lists, so reading twice adds a second copy of every intent and
        /// entity type.
        /// </summary>
        protected override void ReadXml(XmlReader reader)
        {
            //Get the depth on the current node
            int startingDepth = reader.Depth;

            //if current node is an empty element, just return
            if (reader.IsEmptyElement)
            {
                // An empty element has no matching end element, so the loop below would never see
                // its own end and would read past it.
                return;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (string.Equals(reader.Name, "Settings", StringComparison.OrdinalIgnoreCase))
                    {
                        ReadSettings(reader);
                    }
                    else if (string.Equals(reader.Name, "Intent", StringComparison.OrdinalIgnoreCase))
                    {                        
                        ReadIntent(reader);
                    }
                    else if (string.Equals(reader.Name, "EntityType", StringComparison.OrdinalIgnoreCase))
                    {
                        ReadEntityType(reader);
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    // Only the end tag at the starting depth stops the loop. Nested end tags, such
                    // as those of Intents or Settings children, are passed over.
                    if (reader.Depth == startingDepth)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reads both attributes and then puts the reader back on the Settings element, so ReadXml
        /// keeps reading from where the element began.
        /// </summary>
        private void ReadSettings(XmlReader reader)
        {
            reader.MoveToAttribute("ExcludeDiagramClasses");
            string excludedDiagramClasses = reader.Value.Trim();
            // Items are not trimmed, so "A, B" yields "A" and " B". WriteXml joins with "," and no
            // spaces, so a list read back keeps its form.
            ExcludedDiagramClasses = excludedDiagramClasses.Split(',').ToList();
            reader.MoveToAttribute("FuzzinessThreshold");
            // Invariant culture makes "0.75" parse as 0.75 under any locale. This matches how
            // WriteXml formats the value.
            FuzzinessThreshold = float.Parse(reader.Value.Trim(), CultureInfo.InvariantCulture);
            // Leaves the attribute the reader was on and returns it to the Settings element.
            reader.MoveToElement();
        }

        private void ReadIntent(XmlReader reader)
        {
            // Intents read from the stored XML are created with the Private type.
            ConfigIntent intent = new ConfigIntent(ChatBotManagerType.Private);
            intent.ReadXml(reader);
            Intents.Add(intent);
        }

        private void ReadEntityType(XmlReader reader)
        {
            ConfigEntityType entityType = new ConfigEntityType();
            entityType.ReadXml(reader);
            EntityTypes.Add(entityType);
        }
        #endregion XML Readers

        #region Setters
        /// <summary>
        /// Marks every training phrase and response as synchronized, whatever its type, then
        /// persists through the base class Save.
        /// </summary>
        public void UpdateAllSyncFlags()
        {
            foreach (ConfigIntent intent in Intents)
            {
                foreach (ConfigTrainingPhrase trainingPhrase in intent.TrainingPhrases)
                {
                    trainingPhrase.Synchronized = true;
                }
                foreach (ConfigResponse response in intent.Responses)
                {
                    response.Synchronized = true;
                }
            }

            Save();
        }
        #endregion Setters

        #region XML WRITERS
        public override string ToXml()
        {
            using (StringWriter sw = new StringWriter())
            {
                // The writer is disposed before sw.ToString() is read, which flushes its buffered
                // output into the StringWriter.
                using (XmlTextWriter xw = new XmlTextWriter(sw))
                {
                    xw.Formatting = Formatting.Indented;
                    WriteXml(xw);
                }

                return sw.ToString();
            }
        }

        private void WriteXml(XmlTextWriter writer)
        {
            //root element
            writer.WriteStartElement(CHATBOT_MANAGER);

            writer.WriteStartElement("Settings");
            // Written without spaces so ReadSettings splits it back into the same items.
            writer.WriteAttributeString("ExcludeDiagramClasses", string.Join(",", ExcludedDiagramClasses));
            writer.WriteAttributeString("FuzzinessThreshold", FuzzinessThreshold.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            WriteIntents(writer);

            WriteEntityTypes(writer);
        }

        private void WriteIntents(XmlTextWriter writer)
        {
            writer.WriteStartElement("Intents");
            foreach (ConfigIntent intent in Intents)
            {
                writer.WriteStartElement("Intent");
                writer.WriteAttributeString("Name", intent.Name);
                // Bool.ToString gives "True" or "False". Lowering it gives the "true" or "false"
                // form used throughout the document.
                writer.WriteAttributeString("SupportsDeactivation", intent.SupportsDeactivation.ToString().ToLower());
                writer.WriteAttributeString("Caption", intent.Caption);
                writer.WriteAttributeString("HasTrainingPhrases", intent.HasTrainingPhrases.ToString().ToLower());
                writer.WriteAttributeString("HasResponses", intent.HasResponses.ToString().ToLower());
                writer.WriteAttributeString("IsFallback", intent.IsFallback.ToString().ToLower());
                writer.WriteAttributeString("Description", intent.Description);

                // Child order is Guidelines, then TrainingPhrases, then Responses.
                WriteGuidelines(writer, intent.Guidelines);

                WriteTrainingPhrases(writer, intent.TrainingPhrases, intent.PhraseValidationRules);

                WriteResponses(writer, intent.Responses);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void WriteGuidelines(XmlTextWriter writer, List<string> guidelines)
        {
            writer.WriteStartElement("Guidelines");
            foreach (string guideline in guidelines)
            {
                writer.WriteStartElement("Guideline");
                // CDATA keeps markup characters in guideline text unescaped. The writer throws
                // ArgumentException if the text contains "]]>".
                writer.WriteCData(guideline);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void WriteTrainingPhrases(XmlTextWriter writer, List<ConfigTrainingPhrase> trainingPhrases, List<ValidationRule> validationRules)
        {
            writer.WriteStartElement("TrainingPhrases");

            // The ValidationRules element appears only when at least one rule exists, and it comes
            // before the phrases.
            if (validationRules.Count > 0)
            {
                WriteValidationRules(writer, validationRules);
            }

            foreach (ConfigTrainingPhrase phrase in trainingPhrases)
            {
                // Phrases of Custom type are never written, so they are lost on save and reload.
                // Only the remaining types persist.
                if (phrase.Type == ChatBotManagerType.Custom)
                {
                    continue;
                }
                writer.WriteStartElement("Phrase");
                writer.WriteAttributeString("Synchronized", phrase.Synchronized.ToString().ToLower());
                writer.WriteAttributeString("Utterance", phrase.Utterance);
                // Phrase text is written as escaped element content, while Utterance goes in an
                // attribute.
                writer.WriteString(phrase.Text);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void WriteValidationRules(XmlTextWriter writer, List<ValidationRule> validationRules)
        {
            writer.WriteStartElement("ValidationRules");

            foreach (ValidationRule rule in validationRules)
            {
                writer.WriteStartElement("Rule");
                writer.WriteAttributeString("RegexPattern", rule.Pattern);
                writer.WriteAttributeString("MinCount", rule.MinCount.ToString());
                writer.WriteAttributeString("MaxCount", rule.MaxCount.ToString());
                writer.WriteAttributeString("Message", rule.Message);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void WriteResponses(XmlTextWriter writer, List<ConfigResponse> responses)
        {
            writer.WriteStartElement("Responses");
            foreach (ConfigResponse response in responses)
            {
                // Custom responses are skipped for the same reason as Custom training phrases.
                if (response.Type == ChatBotManagerType.Custom)
                {
                    continue;
                }
                writer.WriteStartElement("Response");
                writer.WriteAttributeString("Synchronized", response.Synchronized.ToString().ToLower());
                writer.WriteString(response.Text);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void WriteEntityTypes(XmlTextWriter writer)
        {
            writer.WriteStartElement("EntityTypes");
            foreach (ConfigEntityType entityType in EntityTypes)
            {
                writer.WriteStartElement("EntityType");
                // Only Name is saved for each entity type. Any other state a ConfigEntityType
                // holds is not written back.
                writer.WriteAttributeString("Name", entityType.Name);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion XML WRITERS
    }
}
