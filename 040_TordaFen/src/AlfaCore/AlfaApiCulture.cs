using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// A named culture template of the API (how dates, times and numbers are given to API
    /// callers). Stored as an "AlfaApiCulture" element inside the multi-culture settings. The
    /// format settings are kept as the element's attributes, so reading and writing loses
    /// nothing.
    /// </summary>
    public class AlfaApiCulture : IIxviDexInfo
    {
        public const string XML_ELEMENT = "AlfaApiCulture";

        private string name = "";
        private IxviDexInfo techInfo = new IxviDexInfo(false, true);

        /// <summary>
        /// Attributes of the stored element other than the name, in their order.
        /// </summary>
        private readonly Dictionary<string, string> otherAttributes = new Dictionary<string, string>();

        public AlfaApiCulture()
        {
        }

        /// <summary>
        /// Copy of another API culture, with its settings and tech info.
        /// </summary>
        public AlfaApiCulture(AlfaApiCulture aSource)
        {
            name = aSource.name;
            techInfo = new IxviDexInfo(aSource.techInfo);
            foreach (KeyValuePair<string, string> pair in aSource.otherAttributes)
            {
                otherAttributes[pair.Key] = pair.Value;
            }
            Changed = aSource.Changed;
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public IxviDexInfo TechInfo
        {
            get { return techInfo; }
            set { techInfo = value; }
        }

        /// <summary>
        /// True when the culture was changed and has to be saved.
        /// </summary>
        public bool Changed { get; set; }

        #region Xml

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XML_ELEMENT);
            writer.WriteAttributeString("Name", name);
            foreach (KeyValuePair<string, string> pair in otherAttributes)
            {
                writer.WriteAttributeString(pair.Key, pair.Value);
            }
            techInfo.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the culture element and leaves it on the element's end (or on the
        /// element itself when it is empty).
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            otherAttributes.Clear();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                    name = reader.Value;
                else
                    otherAttributes[reader.Name] = reader.Value;
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == techInfo.XmlElementTag)
                    techInfo.ReadXml(reader);
            }
        }

        #endregion

        public override string ToString()
        {
            return name;
        }
    }
}
