/*
 * Holds one feedback entry with a star count and comments, together with the user, view and
 * bookmark context of the moment, serialized as a single XML element. WriteXml produces that
 * element inside a conversation and ReadXml restores the fields from the same element's
 * attributes; GetXml and ReadXml(string) wrap that pair for a standalone string. User, Closing and
 * UserObject have no attribute, so they are kept only in memory.
 */
using System;
using System.Text;
using QuanoLix;
using System.IO;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// classe que representa a questão específica sobre a resposta do bot
    /// </summary>
    public class FeedbackSpecificItem : FeedbackItemBase, IAlfaXmlSerializable
    {
        private DateTime timeStamp = DateTime.UtcNow;

        public const string XmlTagName = "FeedbackSpecificItem";
        public string XmlElementTag
        {
            get
            {
                return XmlTagName;
            }
        }
        /// <summary>
        /// dt de criação do item da conversa
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return timeStamp;
            }
        }

        /// <summary>
        /// Stays 0 after ReadXml when the Stars attribute is missing or is not a valid integer.
        /// </summary>
        public int Stars { get; set; } = 0;
        public string Comments { get; set; }

        public AlfaUser User;

        /// <summary>
        /// username do usuario que está usando o sistema
        /// </summary>
        public string UserName
        {
            get; set;
        } = null;

        /// <summary>
        /// userprofile utilizado para conversar com o bot
        /// </summary>
        public string UserProfile
        {
            get; set;
        } = null;

        /// <summary>
        /// se o campo email foi preenchido na resposta
        /// </summary>
        public bool AddUserData { get; set; } = false;

        public bool Closing { get; set; } = false;

        public string ChatContext { get; set; } = null;

        public object UserObject { get; set; } = null;

        public FeedbackSpecificItem()
        {
        }

        /// <summary>
        /// MoveToContent skips any declaration and whitespace and stops on the root element, whose
        /// attributes the other overload then reads.
        /// </summary>
        public void ReadXml(string xml)
        {
            using (TextReader textReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(textReader))
                {
                    xmlReader.MoveToContent();
                    ReadXml(xmlReader);
                    return;
                }
            }
        }

        /// <summary>
        /// The reader must be on this item's element and stays there; only attributes are read.
        /// TimeStamp, AddUserData and Stars keep their current values when the attribute is absent
        /// or malformed, because each parse failure is swallowed, while the string fields assigned
        /// directly receive null.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            string attrib = xmlReader.GetAttribute("TimeStamp");
            try
            {
                timeStamp = XmlConvert.ToDateTime(attrib, XmlDateTimeSerializationMode.Utc);
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("CurrentView");
            CurrentView = attrib;

            attrib = xmlReader.GetAttribute("CurrentViewCaption");
            CurrentViewCaption = attrib;

            attrib = xmlReader.GetAttribute("AddUserData");
            try
            {
                AddUserData = XmlConvert.ToBoolean(attrib);
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("UserName");
            UserName = attrib;

            attrib = xmlReader.GetAttribute("UserProfile");
            UserProfile = attrib;

            attrib = xmlReader.GetAttribute("Bookmark");
            Bookmark = attrib;

            attrib = xmlReader.GetAttribute("FunctionName");
            try
            {
                FunctionName = attrib;
            }
            catch
            { }

            // BaseObjectReference is only replaced when the attribute has text, which matches
            // WriteXml writing it only when it is set.
            attrib = xmlReader.GetAttribute("BaseObjectReference");
            try
            {
                if (!string.IsNullOrEmpty(attrib))
                {
                    BaseObjectReference = new AlfaReference(attrib);
                }
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("Comments");
            Comments = attrib;

            attrib = xmlReader.GetAttribute("Stars");
            try
            {
                Stars = XmlConvert.ToInt32(attrib);
            }
            catch
            { }
            // ChatContext is only replaced by a non-empty value, so an empty or missing attribute
            // keeps what was already set.
            attrib = xmlReader.GetAttribute("ChatContext");
            if (!string.IsNullOrEmpty(attrib))
            {
                ChatContext = attrib;
            }
        }

        /// <summary>
        /// Flush must precede the seek so the buffered output is in the stream before it is read
        /// back from the start.
        /// </summary>
        public string GetXml()
        {
            string retstr = "";
            using (MemoryStream stream = new MemoryStream(1024))
            {
                using (QuanoLix.AlfaXmlWriter mWriter = new QuanoLix.AlfaXmlWriter(stream, System.Text.Encoding.UTF8))
                {
                    WriteXml(mWriter);
                    mWriter.Flush();
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    retstr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd();
                    return retstr;
                }
            }
        }

        /// <summary>
        /// Attribute names here must match those read in ReadXml. Stars is written as an integer
        /// string, which ReadXml parses with XmlConvert.ToInt32; BaseObjectReference is written
        /// only when it is set.
        /// </summary>
        public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlTagName);

            xmlWriter.WriteAttributeString("TimeStamp", XmlConvert.ToString(timeStamp, XmlDateTimeSerializationMode.Utc));
            xmlWriter.WriteAttributeString("ChatContext", ChatContext);
            xmlWriter.WriteAttributeString("AddUserData", XmlConvert.ToString(AddUserData));
            xmlWriter.WriteAttributeString("UserName", UserName);
            xmlWriter.WriteAttributeString("UserProfile", UserProfile);
            xmlWriter.WriteAttributeString("CurrentView", CurrentView);
            xmlWriter.WriteAttributeString("CurrentViewCaption", CurrentViewCaption);
            xmlWriter.WriteAttributeString("Bookmark", Bookmark);
            xmlWriter.WriteAttributeString("Stars", Stars.ToString());
            xmlWriter.WriteAttributeString("Comments", Comments);
            xmlWriter.WriteAttributeString("FunctionName", functionName);

            if (!AlfaReference.IsNullOrEmpty(BaseObjectReference))
            {
                xmlWriter.WriteAttributeString("BaseObjectReference", BaseObjectReference.ToString());
            }
            xmlWriter.WriteEndElement();

        }
    }
}
