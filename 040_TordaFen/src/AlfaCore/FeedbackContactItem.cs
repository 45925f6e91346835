using System;
using System.Text;
using QuanoLix;
using System.Xml;
using System.IO;

namespace AlfaCore
{
    /// <summary>
    /// classe que representa no output a resposta do usuario para o formulario de contato
    /// </summary>
    public class FeedbackContactItem : FeedbackItemBase, IAlfaXmlSerializable
    {
        /// <summary>
        /// Creation time. ReadXml overwrites it when the stored value parses.
        /// </summary>
        private DateTime timeStamp = DateTime.UtcNow;

        public const string XmlTagName = "FeedbackContactItem";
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

        public string CommentType { get; set; } = "";

       
        /// <summary>
        /// The enum is stored by name. Because of the explicit values, a stored "2" also parses to
        /// phone.
        /// </summary>
        public enum PreferredContactType { email =1,phone = 2 };
        public PreferredContactType PreferredContact { get; set; } = PreferredContactType.email;

        public AlfaUser User;
        /// <summary>
        /// se o campo email foi preenchido na resposta
        /// </summary>
        public bool AddUserData
        {
            get; set;
        }
        /// <summary>
        /// email respondido, caso o AddUserData seja true
        /// </summary>
        public string Email
        {
            get; set;
        }
        /// <summary>
        /// telefone respondido, caso o AddUserData seja true
        /// </summary>
        public string Phone
        {
            get;set;
        }
        /// <summary>
        /// username do usuario que está usando o sistema
        /// </summary>
        public string UserName
        {
            get;set;
        }
        /// <summary>
        /// userprofile utilizado para conversar com o bot
        /// </summary>
        public string UserProfile
        { 
            get;set;
        }

        public string Comment
        {
            get; set;
        }


        /// <summary>
        /// construtor, seta a data atual do sistema
        /// </summary>
        public FeedbackContactItem()
        {    
        }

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
        /// The reader must be on this item's element; only its attributes are read. Plain string
        /// fields other than CommentType become null when their attribute is absent.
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

            attrib = xmlReader.GetAttribute("AddUserData");
            try
            {
                AddUserData = XmlConvert.ToBoolean(attrib);
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("Email");
            Email = attrib;

            attrib = xmlReader.GetAttribute("Phone");
            Phone = attrib;

            attrib = xmlReader.GetAttribute("UserName");
            UserName = attrib;

            attrib = xmlReader.GetAttribute("UserProfile");
            UserProfile = attrib;

            attrib = xmlReader.GetAttribute("Comment");
            Comment = attrib;

            attrib = xmlReader.GetAttribute("Bookmark");
            Bookmark = attrib;

            attrib = xmlReader.GetAttribute("FunctionName");
            try
            {
                FunctionName = attrib;
            }
            catch
            { }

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

            attrib = xmlReader.GetAttribute("CurrentView");
            CurrentView = attrib;

            attrib = xmlReader.GetAttribute("CurrentViewCaption");
            CurrentViewCaption = attrib;

            attrib = xmlReader.GetAttribute("CommentType");
            try
            {
                CommentType = attrib ?? "";
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("PreferredContact");
            try
            {
                PreferredContactType preferred;
                // A missing or unrecognised value falls back to email rather than keeping the
                // previous choice.
                if (Enum.TryParse<PreferredContactType>(attrib, out preferred))
                {
                    PreferredContact = preferred;
                }
                else
                {
                    PreferredContact = PreferredContactType.email;
                }
            }
            catch
            { }
        }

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

        public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlTagName);

            xmlWriter.WriteAttributeString("TimeStamp", XmlConvert.ToString(timeStamp, XmlDateTimeSerializationMode.Utc));
            // CommentType must not be null, because ToString is called on it. It starts as "", and
            // ReadXml sets it to "" when the attribute is absent.
            xmlWriter.WriteAttributeString("CommentType", CommentType.ToString());
            xmlWriter.WriteAttributeString("PreferredContact", PreferredContact.ToString());
            xmlWriter.WriteAttributeString("Email", Email);
            xmlWriter.WriteAttributeString("Phone", Phone);
            xmlWriter.WriteAttributeString("AddUserData", XmlConvert.ToString(AddUserData));
            xmlWriter.WriteAttributeString("UserName", UserName);
            xmlWriter.WriteAttributeString("UserProfile", UserProfile);
            xmlWriter.WriteAttributeString("Comment", Comment);
            xmlWriter.WriteAttributeString("CurrentView", CurrentView);
            xmlWriter.WriteAttributeString("CurrentViewCaption", CurrentViewCaption);
            xmlWriter.WriteAttributeString("Bookmark", Bookmark);
            // Empty or missing references are not written, and the reader skips empty values in
            // the same way.
            xmlWriter.WriteAttributeString("FunctionName", functionName);

            if (!AlfaReference.IsNullOrEmpty(BaseObjectReference))
            {
                xmlWriter.WriteAttributeString("BaseObjectReference", BaseObjectReference.ToString());
            }
            xmlWriter.WriteEndElement();

        }

    }
}
