/*
 * List of styles that writes itself as a UIStyles element and reads by merging. Each UIStyle child
 * is matched to an existing style by Name, ignoring case, and re-read in place; otherwise it is
 * read into a new style that is appended.
 */
using QuanoLix;
using System.Collections.Generic;
using System.Xml;

namespace AlfaCore.UIThemes.Models
{
    public class UIStyleList : List<UIStyle>
    {
        #region CONSTANTS

        public const string XMLTAG = "UIStyles";

        #endregion 

        #region CONSTRUCTORS

        public UIStyleList()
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
                        if (reader.Name == UIStyle.XMLTAG)
                        {
                            string sGrpName = XmlSerializableUtils.GetString(reader, "Name");
                            UIStyle uIStyle = Find(item => string.Equals(item.Name, sGrpName, System.StringComparison.OrdinalIgnoreCase));
                            if (uIStyle == null)
                            {
                                uIStyle = new UIStyle();
                                // UIStyle.ReadXml hands off to its attribute list, which returns
                                // at the UIStyleAttributes end tag. That leaves the UIStyle end
                                // tag for this loop, which skips it.
                                uIStyle.ReadXml(reader);
                                Add(uIStyle);
                            }
                            else
                                uIStyle.ReadXml(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the UIStyles end tag ends the read. An empty UIStyles element
                        // returns earlier without touching the list.
                        if (reader.Name == XMLTAG) return;
                        break;
                }
            }
        }
    }
}
