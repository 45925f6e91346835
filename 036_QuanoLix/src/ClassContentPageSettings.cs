/*
 * Holds the settings of one content page (name, caption, access right, optional class name and a
 * list of item settings) and reads or writes them as a ContentPageSetting element. ReadXml pulls
 * the named values, then hands each ContentItemSetting child to the item type's ReadXml and
 * collects the results in Items. WriteXml emits the same values followed by each item. Content
 * area settings hold these pages and look them up by Name.
 */
using System.Collections.Generic;
using System.Xml;
using QuanoLix.Utilities;

namespace QuanoLix
{
    public class ClassContentPageSettings: IAlfaXmlSerializable
    {
        public string Name { get; set; } = "";
        public string Caption { get; set; } = "";

        public ViewAccessRight AccessRight { get; set; }  = ViewAccessRight.Access;

        public string ClassName {set; get;}

        public List<ClassContentItemSettings> Items { get; set; } = new List<ClassContentItemSettings>();

        public const string XMLTAG = "ContentPageSetting";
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
 
                // A single non-empty item makes the page non-empty. A page with no items passes
                // this loop, so the result then depends on the checks above.
                foreach(var item in Items)
                {
                    if (!item.IsEmpty)
                        return false;
                }

                return true;
            }
        }

        public ClassContentPageSettings()
        {
        }


        public void ReadXml(XmlReader xmlReader)
        {
            Name = XmlSerializableUtils.GetString(xmlReader, "Name");
            Caption = XmlSerializableUtils.GetString(xmlReader, "Caption");
            AccessRight = XmlSerializableUtils.GetEnum<ViewAccessRight>(xmlReader, "AccessRight", ViewAccessRight.Access);


            // ClassName is set only for a non-whitespace value, so a blank one leaves it null on a
            // new page; WriteXml in turn omits a blank ClassName.
            if (!string.IsNullOrWhiteSpace(XmlSerializableUtils.GetString(xmlReader, "ClassName")))
            {
                ClassName = XmlSerializableUtils.GetString(xmlReader, "ClassName");
            }

            // Returning to the element node makes IsEmptyElement describe this element. A
            // self-closing page has no children and no end tag to wait for.
            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement) return; // No children
            // The loop returns on this page's own end tag; element names other than
            // ContentItemSetting are passed over.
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

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);

            XmlSerializableUtils.WriteString(xmlWriter, "Name", this.Name);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", this.Caption);
            XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", this.AccessRight);

            if (!string.IsNullOrWhiteSpace(ClassName))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ClassName", ClassName);
            }

            this.Items.ForEach(item =>
            {
                item.WriteXml(xmlWriter);
            });

            xmlWriter.WriteEndElement();
        }
 
    }
}
