/*
 * Holds one vote entry: the votes, the question references they apply to, a skip flag and the
 * user's view and bookmark context, serialized as a single XML element. WriteXml produces that
 * element inside a conversation and ReadXml rebuilds the fields from the same element's
 * attributes; GetXml and ReadXml(string) do the same for a standalone string. The User has no
 * attribute and is kept only in memory.
 */
using System;
using System.Text;
using QuanoLix;
using Cursively;
using System.IO;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// classe de resposta aos bot buttons, que expressa que o guri optou por votar na resposta
    /// </summary>
    public class FeedbackVoteFAQItem : FeedbackItemBase, IAlfaXmlSerializable
    {
        private DateTime timeStamp = DateTime.UtcNow;

        public const string XmlTagName = "FeedbackVoteFAQItem";
        public string XmlElementTag
        {
            get
            {
                return XmlTagName;
            }
        }
       
        /// <summary>
        /// o usuario que votou no objeto
        /// </summary>
        private AlfaUser aUser = null;

        /// <summary>
        /// indica se data da pessoa foi guardada na respoosta
        /// </summary>
        private bool bAddUserData = false;

        /// <summary>
        /// Backed by aUser and not written to XML, so it is still null after ReadXml on a new item.
        /// </summary>
        public AlfaUser User
        {
            get { return aUser; }
            set { aUser = value; }
        }

        /// <summary>
        /// Backed by bAddUserData; written and read as an XML boolean.
        /// </summary>
        public bool AddUserData
        {
            get { return bAddUserData; }
            set { bAddUserData = value; }
        }

        /// <summary>
        /// faq id sendo votado
        /// </summary>
        /// <returns></returns>
        public QuanoLix.AlfaStrArray AlfaQuestionId(AlfaModelSource ms, QuanoLix.AlfaReference aRef)
        {
            QuanoLix.AlfaStrArray res = new QuanoLix.AlfaStrArray();

            return res;
        }

        /// <summary>
        /// a versão construida do FAQ
        /// </summary>
        /// <param name="aRef"></param>
        /// <returns></returns>
        public QuanoLix.AlfaStrArray QuestionVersion(AlfaModelSource ms, QuanoLix.AlfaReference aRef)
        {
            QuanoLix.AlfaStrArray _res = new QuanoLix.AlfaStrArray();

            return _res;
        }

        /// <summary>
        /// as referencias de FAQ que o username votou durante a conversação
        /// </summary>
        public AlfaRefArray QuestionRefs { get; set; } = null;

        /// <summary>
        /// Written and read as an XML boolean; stays false when the attribute is missing or not a
        /// valid boolean.
        /// </summary>
        public bool Skip { get; set; } = false;


        /// <summary>
        /// indica se na questão de voto, votou na questão escolhida de acordo com a ordem que foi mostrada
        /// </summary>
        public QuanoLix.AlfaStrArray Votes { get; set; } = null;

        /// <summary>
        /// dt de criação do item de voto
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return timeStamp;
            }
        }

        /// <summary>
        /// construtor
        /// </summary>
        public FeedbackVoteFAQItem()
        {
        }

        /// <summary>
        /// MoveToContent stops on the root element so the other overload reads that element's
        /// attributes.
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
        /// TimeStamp keeps the construction time when its attribute is absent or malformed.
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

            // Votes is rebuilt from the attribute split on spaces outside any try, so an error
            // from that construction reaches the caller, unlike the other fields.
            attrib = xmlReader.GetAttribute("Votes");
            Votes = new AlfaStrArray(attrib, ' ');

            // QuestionRefs is split on spaces as well, but keeps its previous value, null on a new
            // item, if construction fails.
            attrib = xmlReader.GetAttribute("QuestionRefs");
            try
            {
                QuestionRefs = new AlfaRefArray( attrib, ' ');
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("Skip");
            try
            {
                Skip = XmlConvert.ToBoolean(attrib);
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("Bookmark");
            try
            {
                Bookmark = attrib;
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("FunctionName");
            try
            {
                FunctionName = attrib;
            }
            catch
            { }

            // Only a non-empty attribute replaces BaseObjectReference, matching WriteXml, which
            // writes it only when it is set.
            attrib = xmlReader.GetAttribute("BaseObjectReference");
            try
            {
                if(!string.IsNullOrEmpty(attrib))
                {
                    BaseObjectReference = new AlfaReference(attrib);
                }
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("CurrentView");
            try
            {
                CurrentView = attrib;
            }
            catch
            { }

            attrib = xmlReader.GetAttribute("CurrentViewCaption");
            try
            {
                CurrentViewCaption = attrib;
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
        /// Votes and QuestionRefs must be set before writing, since ToString is called on both.
        /// Votes is joined with a space, the separator ReadXml splits on; QuestionRefs is written
        /// with its default ToString and read back by splitting on a space.
        /// </summary>
        public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlTagName);

            xmlWriter.WriteAttributeString("TimeStamp", XmlConvert.ToString(timeStamp, XmlDateTimeSerializationMode.Utc));
            xmlWriter.WriteAttributeString("Votes", Votes .ToString( " "));
            xmlWriter.WriteAttributeString("QuestionRefs", QuestionRefs.ToString());
            xmlWriter.WriteAttributeString("Skip", XmlConvert.ToString(Skip));
            xmlWriter.WriteAttributeString("Bookmark", Bookmark);
            xmlWriter.WriteAttributeString("FunctionName", functionName);

            if(!AlfaReference.IsNullOrEmpty(BaseObjectReference))
            {
                xmlWriter.WriteAttributeString("BaseObjectReference", BaseObjectReference.ToString());
            }
            xmlWriter.WriteAttributeString("CurrentView", CurrentView);
            xmlWriter.WriteAttributeString("CurrentViewCaption", CurrentViewCaption);
            xmlWriter.WriteAttributeString("AddUserData", XmlConvert.ToString(AddUserData));

            xmlWriter.WriteEndElement();

        }
    }
}
