/*
 * Holds a list of editor settings and serializes it under an EditorSettingArray element. ReadXml
 * clears the list, and for each matching child element it creates a ClassEditorSettings and lets
 * it read itself. WriteXml writes every entry inside the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace QuanoLix
{
    public class ClassEditorSettingsArray : List<ClassEditorSettings>, IAlfaXmlSerializable
    {
        public string XmlElementTag { get { throw new NotImplementedException(); } }


        public void ReadXml(XmlReader xmlReader)
        {
            // Clearing first means a second read replaces the list rather than appending to it; a
            // self-closing wrapper leaves the list empty.
            this.Clear();
            if (xmlReader.IsEmptyElement) return; // No children

            // Non-matching elements are skipped, and the loop stops at the first EndElement it
            // meets.
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "ViewSetting")
                        {
                            var Item = new ClassEditorSettings();
                            Item.ReadXml(xmlReader);
                            this.Add(Item);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
        }


        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("EditorSettingArray");

            this.ForEach(set =>
            {
                set.WriteXml(xmlWriter);
            });

            xmlWriter.WriteEndElement();
        }

    }
}
