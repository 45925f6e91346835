/*
 * Holds the settings of one workspace (name, caption, access right and a list of item settings)
 * and reads or writes them as a WorkspaceSetting element. Content area settings create one of
 * these for each WorkspaceSetting child. Its ReadXml in turn builds item settings for each
 * ContentItemSetting child, and WriteXml mirrors that layout.
 */
using System.Collections.Generic;
using System.Xml;
using QuanoLix.Utilities;

namespace QuanoLix
{
    public class ClassObjectViewWorkspaceSettings : IAlfaXmlSerializable
    {
        public string Name { get; set; } = "";
        public string Caption { get; set; } = "";

        public ViewAccessRight AccessRight { get; set; } = ViewAccessRight.Access;

        public List<ClassContentItemSettings> Items { get; set; } = new List<ClassContentItemSettings>();

        public const string XMLTAG = "WorkspaceSetting";
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        public bool IsEmpty
        {
            get
            {
                if (this.AccessRight == default(ViewAccessRight)) return false;
                if (!this.Caption.IsEmptyOrNull()) return false;

                // One non-empty item makes the workspace non-empty; an empty Items list passes
                // this loop.
                foreach (var item in Items)
                {
                    if (!item.IsEmpty)
                        return false;
                }

                return true;
            }
        }


        public void ReadXml(XmlReader xmlReader)
        {
            Name = XmlSerializableUtils.GetString(xmlReader, "Name");
            Caption = XmlSerializableUtils.GetString(xmlReader, "Caption");
            // Access is given as the fallback, matching the initial value of AccessRight.
            AccessRight = XmlSerializableUtils.GetEnum<ViewAccessRight>(xmlReader, "AccessRight", ViewAccessRight.Access);


            // The reader moves back to the element node before IsEmptyElement is checked. A
            // self-closing workspace has no end tag, so returning here keeps the loop from reading
            // past it.
            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement) return; // No children
            // The loop returns on this element's own end tag and skips child names other than
            // ContentItemSetting.
            while (xmlReader.Read())
            {
                // End of element
                if (xmlReader.NodeType == System.Xml.XmlNodeType.EndElement &&
                   xmlReader.Name == XMLTAG)
                    return;
                // Child elements
                else if (xmlReader.Name == "ContentItemSetting")
                {
                    ClassContentItemSettings anObj = new ClassContentItemSettings();
                    anObj.ReadXml(xmlReader);
                    Items.Add(anObj);
                }
            }
        }

        /// <summary>
        /// Writes Name, Caption and AccessRight, then each item. Unlike a page, a workspace carries
        /// no ClassName.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, "Name", this.Name);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", this.Caption);
            XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", this.AccessRight);

            this.Items.ForEach(item =>
            {
                item.WriteXml(xmlWriter);
            });

            xmlWriter.WriteEndElement();
        }

    }
}
