/*
 * List of style attributes that writes itself as a UIStyleAttributes element and reads by merging.
 * Each UIStyleAttribute child is matched to an existing item by Name, ignoring case, and updated
 * in place; when there is no match, it is read into a new item that is appended.
 */
using QuanoLix;
using System.Collections.Generic;
using System.Xml;

namespace AlfaCore.UIThemes.Models
{
    public class UIStyleAttributeList : List<UIStyleAttribute>
    {
        #region CONSTANTS

        public const string XMLTAG = "UIStyleAttributes";

        #endregion 

        #region CONSTRUCTORS

        public UIStyleAttributeList()
        {
        }

        #endregion CONSTRUCTORS

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            ForEach(item =>
            {
                item.WriteXml(xmlWriter);
            });
            xmlWriter.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == UIStyleAttribute.XMLTAG)
                        {
                            string sGrpName = XmlSerializableUtils.GetString(reader, "Name");
                            // Example: with an item named "Color" already present, a child named
                            // "color" is read into that item instead of adding a second one. Items
                            // absent from the XML are left unchanged.
                            UIStyleAttribute uIStyle = Find(item => string.Equals(item.Name, sGrpName, System.StringComparison.OrdinalIgnoreCase));
                            if (uIStyle == null)
                            {
                                uIStyle = new UIStyleAttribute();
                                uIStyle.ReadXml(reader);
                                Add(uIStyle);
                            }
                            else
                                uIStyle.ReadXml(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Each child's ReadXml stops at its own UIStyleAttribute end tag, so this
                        // loop resumes after it and ends only at the list's end tag.
                        if (reader.Name == XMLTAG) return;
                        break;
                }
            }
        }
    }
}
