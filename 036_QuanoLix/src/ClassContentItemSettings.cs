/*
 * Stores the per-item settings of content (name, caption, access right, a list of property
 * settings and an optional grouping view entry) and converts them to and from a ContentItemSetting
 * XML element. Page and workspace settings read and write lists of these items. They also rely on
 * this type's IsEmpty when deciding whether they are empty themselves.
 */
using System.Collections.Generic;
using System.Xml;
using QuanoLix.Utilities;

namespace QuanoLix
{
    public class ClassContentItemSettings: IAlfaXmlSerializable
    {
        public string Name { get; set; } = "";
        public string Caption { get; set; } = "";

        public ViewAccessRight AccessRight { get; set; } = ViewAccessRight.Access;


        //Properties for the item
        public List<ClassContentItemPropertySettings> Properties { get; set; } = new List<ClassContentItemPropertySettings>();

        /// <summary>
        /// DesignTimeData is neither read nor written by ReadXml or WriteXml, so it is lost in a
        /// round trip.
        /// </summary>
        public object DesignTimeData { get; set; }  
        public AlfaViewEntry GroupViewEntry { get; set;}


        public const string XMLTAG = "ContentItemSetting";
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        /// <summary>
        /// An item counts as empty only when AccessRight is Access and Caption is empty; Properties
        /// and GroupViewEntry do not affect the result.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (this.AccessRight != ViewAccessRight.Access) return false;
                if (!this.Caption.IsEmptyOrNull()) return false;

                return true;
            }
        }

        public ClassContentItemSettings()
        {
        }

        public void ReadXml(XmlReader xmlReader)
        {
            Name = XmlSerializableUtils.GetString(xmlReader, "Name");
            Caption = XmlSerializableUtils.GetString(xmlReader, "Caption");
            // Access is passed as the fallback, matching the property's initial value.
            AccessRight = XmlSerializableUtils.GetEnum<ViewAccessRight>(xmlReader, "AccessRight", ViewAccessRight.Access);


            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement) return; // No children
            while (xmlReader.Read())
            {
                // End of element
                if (xmlReader.NodeType == System.Xml.XmlNodeType.EndElement &&
                   xmlReader.Name == XMLTAG)
                    return;
                // Child elements
                else if (xmlReader.Name == "CCIPS")
                {
                    ClassContentItemPropertySettings anObj = new ClassContentItemPropertySettings();
                    anObj.ReadXml(xmlReader);
                    Properties.Add(anObj);
                }
                else if (xmlReader.Name == "AlfaViewEntry")
                {
                    AlfaViewEntry anObj = new AlfaViewEntry();
                    anObj.ReadXml(xmlReader);
                    this.GroupViewEntry = anObj;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);

            XmlSerializableUtils.WriteString(xmlWriter, "Name", this.Name);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", this.Caption);
            XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", this.AccessRight);


            this.Properties.ForEach(p => p.WriteXml(xmlWriter));  //WriteProperties
         
            // GroupViewEntry is written only when it is set, so an item without one reads back
            // with it null.
            if (this.GroupViewEntry != null)
                this.GroupViewEntry.WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
        }




    }
}
