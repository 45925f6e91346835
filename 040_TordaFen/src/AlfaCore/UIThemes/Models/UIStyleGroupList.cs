/*
 * A list of style groups that writes itself as a UIStyleGroups element with each group in list
 * order. On reading, it merges incoming groups into the existing list by name instead of clearing
 * the list first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using Newtonsoft.Json;
using System.Xml;

namespace AlfaCore.UIThemes.Models
{
    [Serializable]
    public class UIStyleGroupList : List<UIStyleGroup>
    {
		public const string XMLTAG = "UIStyleGroups";

		#region Public Methods

		public UIStyleList GetAllStyles(string groupName)
        {
            return this.FirstOrDefault(g => g.Name.Equals(groupName))?.UIStyles;
        }

		public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            this.ForEach(item => item.WriteXml(xmlWriter));
            xmlWriter.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            // MoveToElement returns the reader from an attribute to its element. An empty
            // UIStyleGroups element then adds nothing.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == UIStyleGroup.XMLTAG)
                        {
							var sGrpName = XmlSerializableUtils.GetString(reader, nameof(UIStyleGroup.Name));
                            // Names are matched case-insensitively. An incoming group named
                            // "header" updates an existing "Header" group in place, and that
                            // group's Name then takes the incoming casing.
                            var grp = Find(item => string.Equals(item.Name, sGrpName, StringComparison.OrdinalIgnoreCase));
                            if (grp == null)
                            {
                                grp = new UIStyleGroup();
                                grp.ReadXml(reader);
                                Add(grp);
                            }
                            else
                                grp.ReadXml(reader);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // Reading returns on this list's own end tag, leaving the reader there for
                        // the caller. End tags of nested elements are passed over.
                        if (reader.Name == XMLTAG)
                            return;
                        break;
                }
            }
        }
        #endregion Public Methods
    }
}
