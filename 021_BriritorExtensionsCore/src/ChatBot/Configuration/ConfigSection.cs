/*
 * These two classes fill a chat-bot training phrase or response from one XML element that an
 * XmlReader is positioned on. Each reads the element's attributes, moves the reader back to the
 * element, and then takes the text from the element's first child node. Type is never read from
 * XML; it comes only from the constructor. After ReadXml the reader is left on that child node, or
 * on the element itself if it is empty.
 */
using System;
using System.Xml;
namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    public class ConfigTrainingPhrase
    {
        public bool Synchronized { get; set; }
        public string Text { get; set; }
        public string Utterance { get; set; }

        public ChatBotManagerType Type { get; set; }

        public ConfigTrainingPhrase(ChatBotManagerType type)
        {
            Type = type;
        }

        public void ReadXml(XmlReader reader)
        {
            ReadXmlAttributes(reader);
            // Text takes only the first child node's value, so the text must come first inside the
            // element; an empty element gives an empty text.
            if (reader.IsEmptyElement)
            {
                Text = string.Empty;
                return;
            }
            _ = reader.Read();
            Text = reader.Value;
        }

        private void ReadXmlAttributes(XmlReader reader)
        {

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                // Lowercasing makes attribute names case-insensitive, and any attribute not
                // matched below is ignored.
                string name = reader.Name.ToLowerInvariant();
                string value = reader.Value.Trim();

                switch (name)
                {
                    case "synchronized":
                        // Convert.ToBoolean accepts only "true" or "false" in any case and throws
                        // FormatException for other text, such as "1".
                        Synchronized = Convert.ToBoolean(value);
                        break;

                    case "utterance":
                        Utterance = value;
                        break;
                }
            }

            // Without this step the reader would stay on the last attribute, where IsEmptyElement
            // is false, so an empty element would be read as if it had content.
            reader.MoveToElement();
        }
    }

    public class ConfigResponse
    {
        public bool Synchronized { get; set; }
        public string Text { get; set; }

        public ChatBotManagerType Type { get; set; }

        public ConfigResponse(ChatBotManagerType type)
        {
            Type = type;
        }

        public void ReadXml(XmlReader reader)
        {
            // This name match ignores case; if the attribute is missing, Synchronized keeps its
            // current value.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.Name, nameof(Synchronized), StringComparison.OrdinalIgnoreCase))
                {
                    Synchronized = Convert.ToBoolean(reader.Value);
                }
            }
            // This has the same reason as in ConfigTrainingPhrase: IsEmptyElement and Read must
            // act on the element, not on an attribute.
            _ = reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                Text = string.Empty;
                return;
            }
            _ = reader.Read();
            Text = reader.Value;
        }
    }
}
