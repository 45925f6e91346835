/*
 * Parses chat bot intent definitions and two related items from XML. ConfigIntent reads its own
 * attributes, then walks its children to collect guideline texts, training phrases with their
 * validation rules, and responses. It passes its manager type on to each phrase and response it
 * creates. ConfigEntityType and ValidationRule read attributes only and do not read child nodes.
 * Each reader here lower-cases attribute names before matching and trims the values.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    public class ConfigIntent
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public bool HasTrainingPhrases { get; set; }
        public bool HasResponses { get; set; }
        public bool IsFallback { get; set; }
        /// <summary>
        /// Defaults to true, so an intent whose XML omits IsActive is treated as active.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public bool SupportsDeactivation { get; set; }
        public List<string> Guidelines { get; set; } = new List<string>();
        public List<ConfigTrainingPhrase> TrainingPhrases { get; set; } = new List<ConfigTrainingPhrase>();
        public List<ConfigResponse> Responses { get; set; } = new List<ConfigResponse>();
        public List<ValidationRule> PhraseValidationRules { get; set; } = new List<ValidationRule>();
        public ChatBotManagerType Type { get; set; }
        /// <summary>
        /// Type is handed to every ConfigResponse and ConfigTrainingPhrase built while reading, so
        /// it is set here, before ReadXml can run.
        /// </summary>
        public ConfigIntent(ChatBotManagerType type)
        {
            Type = type;
        }
        public void ReadXml(XmlReader reader)
        {
            // Attributes come first so a self-closing intent element still gets them. The reader
            // is back on the element when Depth is read.
            ReadXmlAttributes(reader);

            int depth = reader.Depth;

            if (reader.IsEmptyElement)
                return;

            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Guideline, TrainingPhrases and Response are matched by name at any depth
                        // below the intent, ignoring case; other elements are passed over. The
                        // loop ends at the end tag whose depth equals the intent's.
                        if (string.Equals(reader.Name, "Guideline", StringComparison.OrdinalIgnoreCase))
                        {
                            AddGuideline(reader);
                        }
                        else if (string.Equals(reader.Name, "TrainingPhrases", StringComparison.OrdinalIgnoreCase))
                        {
                            AddTrainingPhrases(reader);
                        }
                        else if (string.Equals(reader.Name, "Response", StringComparison.OrdinalIgnoreCase))
                        {
                            ConfigResponse resp = new ConfigResponse(Type);
                            resp.ReadXml(reader);
                            Responses.Add(resp);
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

                string attribName = reader.Name.ToLowerInvariant();
                string attribValue = reader.Value.Trim();

                switch (attribName)
                {
                    case "id":
                        Id = attribValue;
                        break;
                    case "isfallback":
                        // Convert.ToBoolean accepts "true" or "false" in any case and throws
                        // FormatException for other text, including an empty value.
                        IsFallback = Convert.ToBoolean(attribValue);
                        break;
                    case "name":
                        Name = attribValue;
                        break;
                    case "caption":
                        // An empty caption is skipped, so Caption keeps its prior value (null on a
                        // new object) instead of becoming an empty string.
                        if (string.IsNullOrEmpty(attribValue))
                            break;
                        Caption = attribValue;
                        break;
                    case "description":
                        Description = attribValue;
                        break;
                    case "hastrainingphrases":
                        HasTrainingPhrases = Convert.ToBoolean(attribValue);
                        break;
                    case "hasresponses":
                        HasResponses = Convert.ToBoolean(attribValue);
                        break;
                    case "isactive":
                        IsActive = Convert.ToBoolean(attribValue);
                        break;
                    case "supportsdeactivation":
                        SupportsDeactivation = Convert.ToBoolean(attribValue);
                        break;
                }
            }
            reader.MoveToElement();
        }

        /// <summary>
        /// Moves onto the first child node and takes its value. For an empty Guideline element this
        /// is an empty string.
        /// </summary>
        private void AddGuideline(XmlReader reader)
        {
            // Handled apart because a self-closing element has no child node, so Read would land
            // on whatever follows the element.
            if (reader.IsEmptyElement)
            {
                Guidelines.Add(string.Empty);
                return;
            }
            reader.Read();
            Guidelines.Add(reader.Value);
        }

        private void AddTrainingPhrases(XmlReader reader)
        {
            // depth is that of the TrainingPhrases element, so the loop returns at its end tag and
            // the intent's loop resumes from there.
            int depth = reader.Depth;

            if (reader.IsEmptyElement)
                return;

            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "Phrase", StringComparison.OrdinalIgnoreCase))
                        {
                            // Phrase and Rule elements may be interleaved. Each kind is appended
                            // in document order to its own list.
                            ConfigTrainingPhrase phrase = new ConfigTrainingPhrase(Type);
                            phrase.ReadXml(reader);
                            TrainingPhrases.Add(phrase);
                        }
                        else if (string.Equals(reader.Name, "Rule", StringComparison.OrdinalIgnoreCase))
                        {
                            ValidationRule rule = new ValidationRule();
                            rule.ReadXml(reader);
                            PhraseValidationRules.Add(rule);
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
    }

    public class ConfigEntityType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public void ReadXml(XmlReader reader)
        {
            // Only the Id and Name attributes are read; child nodes are left for the caller's
            // loop.
            ReadXmlAttributes(reader);
        }

        private void ReadXmlAttributes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                string attribName = reader.Name.ToLowerInvariant();
                string attribValue = reader.Value.Trim();

                switch (attribName)
                {
                    case "id":
                        Id = attribValue;
                        break;
                    case "name":
                        Name = attribValue;
                        break;
                }
            }
            reader.MoveToElement();
        }
    }

    public class ValidationRule
    {
        public string Pattern { get; set; }
        public int MinCount { get; set; }
        public int MaxCount { get; set; }
        public string Message { get; set; }

        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                string attribName = reader.Name.ToLowerInvariant();
                string attribValue = reader.Value.Trim();

                switch (attribName)
                {
                    case "regexpattern":
                        // The XML attribute is named RegexPattern, while the property is Pattern.
                        Pattern = attribValue;
                        break;
                    case "mincount":
                        // MinCount and MaxCount stay 0 when absent. An empty or non-numeric value
                        // throws FormatException.
                        MinCount = Convert.ToInt32(attribValue);
                        break;
                    case "maxcount":
                        MaxCount = Convert.ToInt32(attribValue);
                        break;
                    case "message":
                        Message = attribValue;
                        break;
                }
            }
        }
    }
}
