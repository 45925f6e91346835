/*
 * Describes a view's settings and reads and writes them as XML through overrides of the base
 * class's attribute and element hooks. Attributes carry the view's name, caption, description,
 * access right and optional class name, while nested elements fill the Controls and POSettings
 * collections according to their tag. Writing emits attributes and then child elements, controls
 * before PO settings. ClassViewSettingsArray reads consecutive ViewSetting elements into itself
 * and writes them back inside a ViewSettingArray element.
 */
using System.Text;
using System.Collections.Generic;
using System.Xml;

namespace QuanoLix
{
    public class ClassViewSettings : AlfaXmlSerializableBase
    {
        #region Consts
        /// <summary>
        /// Hides an inherited constant of the same name; the array class compares element names
        /// against this value.
        /// </summary>
        public new const string XMLTAG_VIEW = "ViewSetting";
        #endregion

        // override
        public override string XmlElementTag
        {
            get { return XMLTAG_VIEW; }
        }

        // overrides
        protected override void ClearXmlElements()
        {
            // Both child collections are emptied here so element reads start from nothing instead
            // of adding to earlier entries.
            Controls.Clear();
            POSettings.Clear();
        }
        protected override void ReadXmlAttrs(XmlReader xmlReader)
        {
            Name = XmlSerializableUtils.GetString(xmlReader, "Name");
            Caption = XmlSerializableUtils.GetString(xmlReader, "Caption");
            Description = XmlSerializableUtils.GetString(xmlReader, "Description");
            AccessRight = XmlSerializableUtils.GetEnum<ViewAccessRight>(xmlReader, "AccessRight", ViewAccessRight.Access);
            // ClassName is set only when the attribute holds non-whitespace text, so a blank or
            // missing attribute keeps the current value, null by default.
            if (!string.IsNullOrWhiteSpace(XmlSerializableUtils.GetString(xmlReader, "ClassName")))
                ClassName = XmlSerializableUtils.GetString(xmlReader, "ClassName");
        }
        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            XmlSerializableUtils.WriteString(xmlWriter, "Name", Name, false);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption, false);
            XmlSerializableUtils.WriteString(xmlWriter, "Description", Description, false);
            XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", AccessRight);
            // Matches the read side: a null or blank ClassName writes no attribute at all.
            if(!string.IsNullOrWhiteSpace(ClassName)) XmlSerializableUtils.WriteString(xmlWriter, "ClassName", ClassName, false);
        }
        protected override void WriteXmlElements(AlfaXmlWriter xmlWriter)
        {
            Controls.ForEach(c => c.WriteXml(xmlWriter));
            POSettings.ForEach(po => po.WriteXml(xmlWriter));
        }
        protected override void ReadXmlElements(XmlReader xmlReader)
        {
            // Child elements with any other tag are ignored.
            if (xmlReader.Name == "ViewControlSetting")
            {
                ClassViewControlSettings viewControlsSettings = new ClassViewControlSettings();
                viewControlsSettings.ReadXml(xmlReader);
                Controls.Add(viewControlsSettings);
            }
            else if (xmlReader.Name == "ClassPOSetting")
            {
                ClassPOSettings po = new ClassPOSettings();
                po.ReadXml(xmlReader);
                POSettings.Add(po);
            }
        }

        // property
        public bool IsEmpty 
        { 
            get 
            {
                // NoAccess alone makes the view non-empty; otherwise it is empty only when every
                // control reports empty, so Access with no controls yields true. POSettings and
                // the text properties play no part.
                if (AccessRight == ViewAccessRight.NoAccess)
                    return false;
                foreach (ClassViewControlSettings control in Controls)
                    if (!control.IsEmpty)
                        return false;
                return true;
            }
        }

        // fields
        public string Name { get; set; } = "";
        public string Caption { get; set; } = "";
        public string Description { get; set; } = "";
        public ViewAccessRight AccessRight { get; set; } = ViewAccessRight.Access;
        public string ClassName { get; set; }
        public List<ClassViewControlSettings> Controls = new List<ClassViewControlSettings>();
        public ClassPOSettingsArray POSettings = new ClassPOSettingsArray();
    }

    public class ClassViewSettingsArray : List<ClassViewSettings>, IAlfaXmlSerializable
    {
        // property
        public string XmlElementTag
        {
            get { return "ViewSettingArray"; }
        }

        // methods
        public void ReadXml(XmlReader xmlReader)
        {
            // Existing entries are dropped before reading, so the list reflects only the XML.
            Clear();
            // A self-closing element leaves the list empty; otherwise the loop returns at the
            // first EndElement node it reaches.
            if (!xmlReader.IsEmptyElement) while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == ClassViewSettings.XMLTAG_VIEW)
                        {
                            ClassViewSettings viewsection = new ClassViewSettings();
                            viewsection.ReadXml(xmlReader);
                            Add(viewsection);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // This literal duplicates XmlElementTag, so both must change together.
            xmlWriter.WriteStartElement("ViewSettingArray");
            ForEach(set => set.WriteXml(xmlWriter));
            xmlWriter.WriteEndElement();
        }
    }
}
