/*
 * Holds a class's operation settings as a list and moves it to and from XML: ReadXml builds one
 * ClassOperSettings per ClassOperSetting child element, WriteXml wraps each item's own element in
 * an AlfaClassOperSettingsArray element, and HasOperation and GetOperation search by operation
 * name.
 */
using System.Collections.Generic;
using System.Xml;


namespace QuanoLix
{
    /// <summary>
    /// Настройки для операций КЛАССА
    /// </summary>
    public class ClassOperSettingsArray : List<ClassOperSettings>, IAlfaXmlSerializable
    {
        public string XmlElementTag
        {
            get { return "AlfaClassOperSettingsArray"; }
        }

        public bool HasOperation(string aOperName)
        {
            return Find(s => s.OperName == aOperName) != null;
        }

        /// <summary>
        /// Exact, case-sensitive match on OperName; returns the first match or null, so with
        /// duplicate names later items are never returned.
        /// </summary>
        public ClassOperSettings GetOperation(string aOperName)
        {
            return Find(s => s.OperName == aOperName);
        }

        public void ReadXml(XmlReader xmlReader)
        {
            Clear();
            if (xmlReader.IsEmptyElement) return;
            while(xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == ClassOperSettings.XMLTAG)
                        {
                            var set = new ClassOperSettings();
                            set.ReadXml(xmlReader);
                            Add(set);
                        }
                        else if (!xmlReader.IsEmptyElement)
                        {
                            // Unknown non-empty elements are read through to their end tag at the
                            // same depth, so that tag is not mistaken for the array's own end
                            // below.
                            int depth = xmlReader.Depth;
                            while (xmlReader.Read() &&
                                   !(xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Depth == depth))
                            {
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("AlfaClassOperSettingsArray");
            ForEach(set => set.WriteXml(xmlWriter));
            xmlWriter.WriteEndElement();
        }
    }
}
