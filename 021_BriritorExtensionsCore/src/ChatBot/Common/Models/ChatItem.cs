/*
 * Serializes one chat item to and from XML. WriteXml emits a ChatItem element whose attributes
 * carry the id, owner, UTC timestamp and preprocessed flag, plus the command, selected index and
 * tag when they differ from their defaults. An optional Message element and an optional OptionsSet
 * of Option captions follow the attributes. ReadXml(string) places an XmlReader on the root
 * element and passes it to ReadXml(XmlReader), which reads the attributes and then the child
 * elements, with ReadOptions handling OptionsSet, until the closing ChatItem tag. GetXml runs
 * WriteXml into an in-memory UTF-8 buffer and returns the text.
 */
using QuanoLix;
using PrideRen.ChatBot;
using System;
using System.IO;
using System.Text;
using System.Xml;
namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class ChatItem
        : ChatItemBase, IAlfaXmlSerializable
    {
        /// <summary>
        /// XML element tag for Message
        /// </summary>
        const string MessageXmlTag = "Message";
        /// <summary>
        /// XML element tag for OptionsSet
        /// </summary>
        const string OptionsSetXmlTag = "OptionsSet";
        /// <summary>
        /// XML element tag for Option
        /// </summary>
        const string OptionXmlTag = "Option";

        /// <summary>
        /// XML element tag
        /// </summary>
        public const string XmlTagName = "ChatItem";

        public FlowContext FlowContext { get; set; }
        public string XmlElementTag
        {
            get
            {
                return XmlTagName;
            }
        }
        /// <summary>
        /// Defaults to the UTC time of construction; ReadXml replaces it when a TimeStamp attribute
        /// is present, and Conversation.Close copies the last item's value.
        /// </summary>
        public DateTime TimeStamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Chat item constructor
        /// </summary>
        /// <param name="anOwner">Chat item owner</param>
        public ChatItem(Owner anOwner)
            : base(anOwner)
        {
        }


        #region Serialization

        /// <summary>
        /// Reads chat item information from xml string
        /// </summary>
        /// <param name="xml">Chat item xml</param>
        public void ReadXml(string xml)
        {
            using (var sr = new StringReader(xml))
            {
                using (var xmlReader = XmlReader.Create(sr))
                {
                    // MoveToContent skips the XML declaration, comments and whitespace, so the
                    // reader sits on the root element whose attributes ReadXml(XmlReader) expects
                    // to read.
                    xmlReader.MoveToContent();
                    ReadXml(xmlReader);
                }
            }
        }
        /// <summary>
        /// Reads chat item information from an XmlReader
        /// </summary>
        /// <param name="reader">XmlReader</param>
        public void ReadXml(XmlReader reader)
        {
            // Expects the reader on the ChatItem start element; attributes not named below are
            // ignored, and an absent attribute leaves its field as it was.
            for (int k = 0; k < reader.AttributeCount; k++)
            {
                reader.MoveToAttribute(k);
                string attrName = reader.Name;
                string attrValue = reader.Value.Trim();
                switch (attrName)
                {
                    case "Id":
                        Id = attrValue;
                        break;
                    case "ItemOwner":
                        // Enum.Parse throws ArgumentException for a value that is neither an Owner
                        // name nor a number, which aborts the whole read.
                        itemOwner = (Owner)Enum.Parse(typeof(Owner), attrValue);
                        break;
                    case "TimeStamp":
                        // Converted to UTC, the same mode WriteXml uses, so a written timestamp
                        // reads back as the same instant.
                        TimeStamp = XmlConvert.ToDateTime(attrValue, XmlDateTimeSerializationMode.Utc);
                        break;
                    case "Command":
                        command = (Commands)Enum.Parse(typeof(Commands), attrValue);
                        break;
                    case "SelectedIndex":
                        // While the reader is positioned on the attribute, ReadContentAsInt parses
                        // that attribute's value; SelectedIndex="2" gives 2.
                        selectedIndex = reader.ReadContentAsInt();
                        break;
                    case "PreprocessedIntent":
                        bPreprocessedIntent = reader.ReadContentAsBoolean();
                        break;
                }
            }
            // Moves back from the last attribute to the element so IsEmptyElement reports on
            // ChatItem itself; for a self-closing ChatItem there are no children to read.
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case MessageXmlTag:
                                // ReadElementContentAsString consumes through the closing Message
                                // tag and leaves the reader on the next node, so a directly
                                // following OptionsSet start tag is already current; the loop's
                                // next Read() would step past it, hence the check below.
                                messageText = reader.ReadElementContentAsString();
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == OptionsSetXmlTag)
                                    ReadOptions(reader);
                                break;
                            case OptionsSetXmlTag:
                                ReadOptions(reader);
                                break;
                        }
                    }
                    // Stops on this item's own closing tag, so a caller such as
                    // Conversation.ReadXml continues from there with the next sibling.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XmlTagName) break;
                }
            }
        }
        /// <summary>
        /// Reads options information from an XML reader
        /// </summary>
        /// <param name="xmlReader">XmlReader</param>
        void ReadOptions(XmlReader xmlReader)
        {
            // Expects the reader on the OptionsSet start element; a self-closing OptionsSet adds
            // nothing.
            if (!xmlReader.IsEmptyElement)
            {
                while (xmlReader.Read())
                {
                    // ReadElementContentAsString moves past each closing Option tag, so adjacent
                    // Option elements are consumed here without another Read(); whitespace between
                    // them drops back to the outer loop.
                    while (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == OptionXmlTag)
                    {
                        string aCaption = xmlReader.ReadElementContentAsString();
                        // WriteXml stores only captions, so each option read back gets
                        // default(OptionType); options are appended after any already in the list.
                        this.options.Add(new Option(aCaption, default(OptionType)));
                    }
                    // The first end tag reached after the options is the closing OptionsSet tag,
                    // which ends the reading.
                    if (xmlReader.NodeType == XmlNodeType.EndElement)
                        break;
                }
            }
        }
        /// <summary>
        /// Gets request xml
        /// </summary>
        /// <returns>Request xml</returns>
        public string GetXml()
        {
            string aResult = "";
            using (MemoryStream ms = new MemoryStream(1024))
            {
                using (AlfaXmlWriter xmlWriter = new AlfaXmlWriter(ms, Encoding.UTF8))
                {
                    WriteXml(xmlWriter);
                    xmlWriter.Flush();
                    // Rewinds after Flush so the StreamReader starts at the first written byte
                    // instead of the end of the stream.
                    ms.Seek(0, SeekOrigin.Begin);
                    aResult = new StreamReader(ms, System.Text.Encoding.UTF8).ReadToEnd();
                }
            }
            return aResult;
        }
        /// <summary>
        /// Wriets items information into the XMLWriter passed as argument
        /// </summary>
        /// <param name="xmlWriter "></param>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Writes one complete ChatItem element, so a caller can nest it inside an enclosing
            // element, as Conversation.WriteXml does.
            xmlWriter.WriteStartElement(XmlTagName);
            xmlWriter.WriteAttributeString("Id", Id);
            xmlWriter.WriteAttributeString("ItemOwner", Enum.GetName(typeof(Owner), itemOwner));
            xmlWriter.WriteAttributeString("TimeStamp", XmlConvert.ToString(TimeStamp, XmlDateTimeSerializationMode.Utc));

            // Default values (Commands.Void, index -1, empty tag or message, no options) are left
            // out to keep the XML small; the reader leaves the matching fields untouched.
            if (command != Commands.Void)
                xmlWriter.WriteAttributeString("Command", Enum.GetName(typeof(Commands), command));
            if (selectedIndex != -1)
                xmlWriter.WriteAttributeString("SelectedIndex", XmlConvert.ToString(selectedIndex));
            if (!String.IsNullOrEmpty(tag))
            {
                xmlWriter.WriteAttributeString("Tag", tag);
            }
            // Unlike the conditional attributes above, the flag is written for every item, true or
            // false.
            xmlWriter.WriteAttributeString("PreprocessedIntent", XmlConvert.ToString(bPreprocessedIntent));
            if (!String.IsNullOrEmpty(messageText))
            {
                xmlWriter.WriteStartElement(MessageXmlTag);
                xmlWriter.WriteString(messageText);
                xmlWriter.WriteEndElement();
            }
            // Each option is written by its Caption alone; its type is not part of the XML.
            if (options.Count > 0)
            {
                xmlWriter.WriteStartElement(OptionsSetXmlTag);
                for (int i = 0; i < options.Count; i++)
                {
                    var option = options[i];
                    xmlWriter.WriteStartElement(OptionXmlTag);
                    xmlWriter.WriteString(option.Caption);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }
        #endregion
    }
}
