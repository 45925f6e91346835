/*
 * Holds a list of custom editor settings and serializes it under a CustomEditorSettingArray
 * element. ReadXml clears the list, then builds one ClassCustomEditorSettings from each
 * CustomEditorSetting child through the inherited ReadXml. WriteXml writes each entry inside the
 * wrapper.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace QuanoLix
{
    public class ClassCustomEditorSettingsArray : List<ClassCustomEditorSettings>, IAlfaXmlSerializable
    {
        public string XmlElementTag { get { throw new NotImplementedException(); } }


        public void ReadXml(XmlReader xmlReader)
        {
            // Clearing first makes a read replace the list; a self-closing wrapper then leaves it
            // empty.
            this.Clear();
            if (xmlReader.IsEmptyElement) return; // No children

            // Element names other than CustomEditorSetting are skipped, and the loop returns at
            // the first EndElement it reaches.
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "CustomEditorSetting")
                        {
                            var Item = new ClassCustomEditorSettings();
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
            xmlWriter.WriteStartElement("CustomEditorSettingArray");

            this.ForEach(set =>
            {
                set.WriteXml(xmlWriter);
            });

            xmlWriter.WriteEndElement();
        }

    }
}
