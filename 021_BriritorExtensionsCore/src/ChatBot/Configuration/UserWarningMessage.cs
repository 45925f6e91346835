/*
 * Holds the text, link and display flags of a warning shown to users. These are read from and
 * written to the attributes of a single UserWarningMessage element.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    public class UserWarningMessage
    {
        public string HeaderText { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string LinkText { get; set; }
        public string LinkUrl { get; set; }
        public bool ShowWarning { get; set; }
        public bool ShowAcceptButton { get; set; }

        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                // Attribute names are not lower-cased, unlike the other configuration readers, so
                // they must match exactly. For example, "headertext" is ignored and leaves
                // HeaderText null.
                string attribName = reader.Name;
                string attribValue = reader.Value.Trim();

                switch (attribName)
                {
                    case "HeaderText":
                        HeaderText = attribValue;
                        break;
                    case "Text1":
                        Text1 = attribValue;
                        break;
                    case "Text2":
                        Text2 = attribValue;
                        break;
                    case "LinkText":
                        LinkText = attribValue;
                        break;
                    case "LinkUrl":
                        LinkUrl = attribValue;
                        break;
                    case "ShowWarning":
                        // Convert.ToBoolean accepts any casing of "true" or "false", so the
                        // lower-case values WriteXml writes read back. Other text throws
                        // FormatException.
                        ShowWarning = Convert.ToBoolean(attribValue);
                        break;
                    case "ShowAcceptButton":
                        ShowAcceptButton = Convert.ToBoolean(attribValue);
                        break;
                }
            }
        }

        public void WriteXml(XmlTextWriter writer)
        {
            // Attribute names here equal the ones ReadXml matches, so a written message reads back
            // with the same values. The order in which the two flags are written does not matter
            // to the reader.
            writer.WriteStartElement("UserWarningMessage");
            writer.WriteAttributeString("HeaderText", HeaderText);
            writer.WriteAttributeString("Text1", Text1);
            writer.WriteAttributeString("Text2", Text2);
            writer.WriteAttributeString("LinkText", LinkText);
            writer.WriteAttributeString("LinkUrl", LinkUrl);
            writer.WriteAttributeString("ShowAcceptButton", ShowAcceptButton.ToString().ToLower());
            writer.WriteAttributeString("ShowWarning", ShowWarning.ToString().ToLower());
            writer.WriteEndElement();
        }
    }
}
