/*
 * Loads object-association settings from named XML definitions held by the model's view manager
 * and turns them into objects. ReadObjectAssociationInfo reads the system definition first and
 * then the user definition. Every ObjectAssociationGroup element found in either is appended to
 * one list, so system groups always come before user groups. Each group then reads its own
 * ObjectAssociation child elements into ObjectAssociationItem objects.
 * ReadObjectAssociationInternalConfig reads a separate definition listing the allowed classes and
 * makes sure "Artifact" is among them. Groups, items and the internal config each write themselves
 * back with the same tag and attribute names they read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Менеджер объектных ассоциаций
    /// </summary>
    public class ObjectAssociationsManager
    {
        /// <summary>
        /// Взаимодействия с объектом
        /// </summary>
        public enum ObjectAssociationTypes
        {
            /// <summary>
            /// Эксперт - личное назначение
            /// </summary>
            Expert,
            /// <summary>
            /// Голосование - коммент
            /// </summary>
            Vote,
            /// <summary>
            /// Наблюдение - избранное
            /// </summary>
            Watcher,
            /// <summary>
            /// Значение не задано
            /// </summary>
            Unspecified,
            /// <summary>
            /// Оценка
            /// </summary>
            Like,
            /// <summary>
            /// Оценка
            /// </summary>
            Dislike,
            /// <summary>
            /// Избранное
            /// </summary>
            Favorite,
        }

        /// <summary>
        /// Чтение информации о взаимодействиях (объектных ассоциациях)
        /// Сначала читается список групп объектных ассоциациций SystemObjectAssociationsConfig,
        /// затем пользовательский список из ObjectAssociationsConfig
        /// </summary>
        /// <param name="ms">Модель данных</param>
        public static List<ObjectAssociationGroup> ReadObjectAssociationInfo(AlfaModelSource ms)
        {
            // Both readers append to this one list, so the order of the two calls below sets the
            // order of the groups.
            List<ObjectAssociationGroup> infos = new List<ObjectAssociationGroup>();

            // System groups are read first. If the system definition is absent or blank, the list
            // starts with the user groups.
            ReadObjectAssociationGroupConfig(ms, ObjectAssociationGroup.SYSTEM_XMLOBJECT, ref infos);
            ReadObjectAssociationGroupConfig(ms, ObjectAssociationGroup.XMLOBJECT, ref infos);

            return infos;
        }

        /// <summary>
        /// Adds nothing when the definition is missing or holds only whitespace, so a caller may
        /// pass either definition name without checking it first.
        /// </summary>
        private static void ReadObjectAssociationGroupConfig(AlfaModelSource ms, string xmlObjectName, ref List<ObjectAssociationGroup> infos)
        {
            AlfaXmlObject xmlObject = ms.ViewManager.GetXmlObjectDef(xmlObjectName);
            if (xmlObject != null && !string.IsNullOrWhiteSpace(xmlObject.XmlDef))
            {
                // The definition is stored as a string, so it is wrapped in a UTF-8 byte stream
                // for XmlTextReader.
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlObject.XmlDef)))
                {
                    using (XmlTextReader reader = new XmlTextReader(stream))
                    {
                        // Scans the whole document rather than only the root. A matching element
                        // at any depth becomes a group, and the tag name is compared without
                        // regard to case.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element &&
                                string.Compare(reader.Name, ObjectAssociationGroup.XMLTAG, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                ObjectAssociationGroup info = new ObjectAssociationGroup();
                                // The group's ReadXml is handed the shared reader. Any elements it
                                // consumes are skipped by this outer loop, which resumes after
                                // them.
                                info.ReadXml(reader);
                                infos.Add(info);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always returns a config, even when the stored definition is absent or empty. Its
        /// AllowedClasses list always contains "Artifact".
        /// </summary>
        public static ObjectAssociationInternalConfig ReadObjectAssociationInternalConfig(AlfaModelSource ms)
        {
            ObjectAssociationInternalConfig config = null;
            AlfaXmlObject xmlObject = ms.ViewManager.GetXmlObjectDef(ObjectAssociationInternalConfig.XMLOBJECT);
            if (xmlObject != null && !string.IsNullOrWhiteSpace(xmlObject.XmlDef))
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlObject.XmlDef)))
                {
                    using (XmlTextReader reader = new XmlTextReader(stream))
                    {
                        // The loop keeps scanning after a match, so if several matching elements
                        // exist, the last one read replaces the earlier ones.
                        while(reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element &&
                                string.Compare(reader.Name, ObjectAssociationInternalConfig.XMLTAG, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                config = new ObjectAssociationInternalConfig();
                                config.ReadXml(reader);
                            }
                        }
                    }
                }
            }

            // A missing definition, a blank one, or one without the expected element all end here,
            // with a default config that has an empty class list.
            if (config == null)
            {
                config = new ObjectAssociationInternalConfig();
            }

            // "Artifact" is added whatever the stored list says. For example, a stored "Task,Doc"
            // yields Task, Doc, Artifact.
            if (!config.AllowedClasses.Contains("Artifact"))
            {
                config.AllowedClasses.Add("Artifact");
            }

            // Cleanup runs after the forced add, so empty names from stray commas (such as "A,,B")
            // and repeated names are dropped from the final list.
            config.AllowedClasses.RemoveAllEmptyLines();
            config.AllowedClasses.RemoveDuplications();

            return config;
        }
    }

    /// <summary>
    /// Информация о группе объектных ассоциаций - для отображения на карточке объекта
    /// </summary>
    public class ObjectAssociationGroupInfo 
    {
        /// <summary>
        /// The backing fields can be set only through the five-argument constructor. The
        /// parameterless constructor leaves the defaults: empty strings, false, and emptyParent
        /// true.
        /// </summary>
        private bool enableForReadOnly = false;
        private string caption = "";
        private string name = "";
        private string icon = "";
        private string tooltip = "";
        /// <summary>
        /// Stays true only when caption, name and icon are all null or empty. Tooltip and the
        /// enable flag do not affect it.
        /// </summary>
        private bool emptyParent = true;

        // Поля
        public bool EnableForReadOnly { get { return enableForReadOnly; } }
        public string Caption { get { return caption; } }
        public string Name { get { return name; } }
        public string Icon { get { return icon; } }
        public string Tooltip { get { return tooltip; } }
        public bool EmptyParent { get { return emptyParent; } }

        public List<ObjectAssociationItem> Items = new List<ObjectAssociationItem>();
        public List<ObjectAssociationItem> ViewItems = new List<ObjectAssociationItem>();

        public ObjectAssociationGroupInfo()
        { }
        
        public ObjectAssociationGroupInfo(string caption, string name, string icon, string tooltip, bool enable)
        {
            this.caption = caption;
            this.name = name;
            this.icon = icon;
            this.tooltip = tooltip;
            this.enableForReadOnly = enable;
            // Example: with caption "", name "", icon "" and tooltip "x", emptyParent stays true.
            // With a non-empty icon alone, it becomes false.
            if (!string.IsNullOrEmpty(caption) || !string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(icon))
                emptyParent = false;
        }
    }


 
    public class ObjectAssociationInternalConfig : IAlfaXmlSerializable
    {
        /// <summary>
        /// The same string names both the stored definition and its root element, so the manager
        /// searches the definition for an element named like the definition itself.
        /// </summary>
        public const string XMLOBJECT = "ObjectAssociationInternalConfig";
        public const string XMLTAG = XMLOBJECT;

        public string XmlElementTag { get { return XMLTAG; } }

        private AlfaStrArray allowedClasses = new AlfaStrArray();
        public AlfaStrArray AllowedClasses { get { return allowedClasses; } }

        public ObjectAssociationInternalConfig()
        { }

        #region IAlfaXmlSerializable Members

        /// <summary>
        /// Expects the reader to be positioned on the config's own start element. Stops at the
        /// first end tag it meets, and on a self-closing element it reads nothing.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (!reader.IsEmptyElement)
            {
                bool read = reader.Read();
                while (read)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "AllowedClasses")
                    {
                        string allowedClasses;
                        // The Names attribute is a comma-separated list, and WriteXml joins the
                        // list back with the same separator.
                        reader.GetStringValue("Names", out allowedClasses);
                        // Replaces the whole list rather than merging, so if several
                        // AllowedClasses elements appear before the loop stops, only the last one
                        // counts.
                        this.allowedClasses = new AlfaStrArray(allowedClasses, ",");
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                    read = reader.Read();
                }
            }
        }

        /// <summary>
        /// Writes the root element itself with XMLTAG. ReadXml in turn expects its caller to have
        /// found that element.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            
            xmlWriter.WriteStartElement("AllowedClasses");
            xmlWriter.WriteAttributeString("Names", allowedClasses.ToString(","));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        #endregion
    }

    /// <summary>
    /// Описывает объектную ассоциацию. Соответствует одному разделу в группе объектных ассоциаций.
    /// </summary>
    public class ObjectAssociationItem : IAlfaXmlSerializable
    {
        /// <summary>
        /// Names the user definition of association groups. ObjectAssociationGroup.XMLOBJECT reuses
        /// this value.
        /// </summary>
        public const string XMLOBJECT = "ObjectAssociationsConfig";
        public const string XMLTAG = "ObjectAssociation";

        public string XmlElementTag { get { return XMLTAG; } }

        public string Caption = "";

        /// <summary>
        /// Holds Unspecified after ReadXml when the Name attribute cannot be read as one of the
        /// enum values.
        /// </summary>
        public ObjectAssociationsManager.ObjectAssociationTypes Name;

        public string ApplicableClasses = "";

        public bool Delete = false;

        public bool EditAfterCreate = false;

        public bool ApplyToSubclasses = false;

        public bool EnableForReadOnly;

        public string ConfirmMessageDelete = "";

        public string IconGallery = "";

        public string VoteElements = "";

        public string InteractionAddCaption = "";

        public string InteractionDeleteCaption = "";

        public string InteractionAddTooltip = "";

        public string InteractionDeleteTooltip = "";

        public string InteractionAddIcon = "";

        public string InteractionDeleteIcon = "";

        public string ReferencesDelete = "";

        public string VotePicture = "";

        public bool IsDeleteItem;

        public ObjectAssociationItem()
        { }

        /// <summary>
        /// Copies every field of the source one by one, so a field added to this class must also be
        /// added here or copies will lose it.
        /// </summary>
        public ObjectAssociationItem(ObjectAssociationItem item)
        {
            this.Name = item.Name;
            this.Caption = item.Caption;
            this.ApplicableClasses = item.ApplicableClasses;
            this.Delete = item.Delete;
            this.EditAfterCreate = item.EditAfterCreate;
            this.ConfirmMessageDelete = item.ConfirmMessageDelete;
            this.IconGallery = item.IconGallery;
            this.VoteElements = item.VoteElements;
            this.ApplyToSubclasses = item.ApplyToSubclasses;
            this.InteractionAddCaption = item.InteractionAddCaption;
            this.InteractionDeleteCaption = item.InteractionDeleteCaption;
            this.InteractionAddTooltip = item.InteractionAddTooltip;
            this.InteractionDeleteTooltip = item.InteractionDeleteTooltip;
            this.InteractionAddIcon = item.InteractionAddIcon;
            this.InteractionDeleteIcon = item.InteractionDeleteIcon;
            this.ReferencesDelete = item.ReferencesDelete;
            this.VotePicture = item.VotePicture;
            this.IsDeleteItem = item.IsDeleteItem;
            this.EnableForReadOnly = item.EnableForReadOnly;
        }

        /// <summary>
        /// Reads only attributes of the current element and does not advance the reader, so the
        /// group's loop keeps control of the reader's position.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // An unreadable or missing Name falls back to Unspecified rather than keeping whatever
            // value the field held.
            bool result = XmlSerializableUtils.GetEnumValue(reader, "Name", out this.Name);
            if (!result)
                this.Name = ObjectAssociationsManager.ObjectAssociationTypes.Unspecified;
            
            reader.GetStringValue("Caption", out this.Caption);
            reader.GetStringValue("VoteElements", out this.VoteElements);
            reader.GetStringValue("IconGallery", out this.IconGallery);
            reader.GetStringValue("ApplicableClasses", out this.ApplicableClasses);
            reader.GetBoolValue("ApplyToSubclasses", out this.ApplyToSubclasses);
            reader.GetBoolValue("Delete", out this.Delete);
            reader.GetBoolValue("EnableForReadOnly", out this.EnableForReadOnly);
            reader.GetBoolValue("EditAfterCreate", out this.EditAfterCreate);
            reader.GetStringValue("ConfirmMessageDelete", out this.ConfirmMessageDelete);
            reader.GetStringValue("InteractionAddCaption", out this.InteractionAddCaption);
            reader.GetStringValue("InteractionDeleteCaption", out this.InteractionDeleteCaption);
            reader.GetStringValue("InteractionAddTooltip", out this.InteractionAddTooltip);
            reader.GetStringValue("InteractionDeleteTooltip", out this.InteractionDeleteTooltip);
            reader.GetStringValue("InteractionAddIcon", out this.InteractionAddIcon);
            reader.GetStringValue("InteractionDeleteIcon", out this.InteractionDeleteIcon);
        }

        /// <summary>
        /// Writes Name as the enum member's text, matching what GetEnumValue reads back, and writes
        /// booleans through XmlConvert as "true" or "false".
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            writer.WriteAttributeString("Name", this.Name.ToString());
            writer.WriteAttributeString("Caption", this.Caption);
            writer.WriteAttributeString("VoteElements", this.VoteElements);
            writer.WriteAttributeString("IconGallery", this.IconGallery);
            writer.WriteAttributeString("ApplicableClasses", this.ApplicableClasses);
            writer.WriteAttributeString("Delete", System.Xml.XmlConvert.ToString(this.Delete));
            writer.WriteAttributeString("EnableForReadOnly", System.Xml.XmlConvert.ToString(this.EnableForReadOnly));
            writer.WriteAttributeString("ApplyToSubclasses", System.Xml.XmlConvert.ToString(this.ApplyToSubclasses));
            writer.WriteAttributeString("EditAfterCreate", System.Xml.XmlConvert.ToString(this.EditAfterCreate));
            writer.WriteAttributeString("ConfirmMessageDelete", this.ConfirmMessageDelete);
            writer.WriteAttributeString("InteractionAddCaption", this.InteractionAddCaption);
            writer.WriteAttributeString("InteractionDeleteCaption", this.InteractionDeleteCaption);
            writer.WriteAttributeString("InteractionAddTooltip", this.InteractionAddTooltip);
            writer.WriteAttributeString("InteractionDeleteTooltip", this.InteractionDeleteTooltip);
            writer.WriteAttributeString("InteractionAddIcon", this.InteractionAddIcon);
            writer.WriteAttributeString("InteractionDeleteIcon", this.InteractionDeleteIcon);

            writer.WriteEndElement();
        }
    }


    /// <summary>
    /// Описывает группу объектных ассоциаций. Соответствует одной вкладке карточки объекта.
    /// </summary>
    public class ObjectAssociationGroup : IAlfaXmlSerializable
    {
        /// <summary>
        /// User groups are stored under the same definition name as the items, while
        /// SYSTEM_XMLOBJECT names the definition that the manager reads first.
        /// </summary>
        public const string XMLOBJECT = ObjectAssociationItem.XMLOBJECT;
        public const string SYSTEM_XMLOBJECT = "SystemObjectAssociationsConfig";

        public const string XMLTAG = "ObjectAssociationGroup";

        public string XmlElementTag { get { return XMLTAG; } }

        public List<ObjectAssociationItem> Items = new List<ObjectAssociationItem>();

        public string Icon = "";
        public string Name = "";
        public string Caption = "";
        public string Tooltip = "";
        public bool EnableForReadOnly;

        #region IAlfaXmlSerializable Members

        /// <summary>
        /// Group attributes are read while the reader still sits on the group's start element,
        /// before any child is read.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.GetStringValue("Icon", out this.Icon);
            reader.GetStringValue("Name", out this.Name);
            reader.GetStringValue("Caption", out this.Caption);
            reader.GetStringValue("Tooltip", out this.Tooltip);
            reader.GetBoolValue("EnableForReadOnly", out this.EnableForReadOnly);
            // A self-closing group element has no children and no end tag, so the method returns
            // here without moving the reader.
            if (reader.IsEmptyElement)
                return;
            bool read = reader.Read();
            // Each ObjectAssociation child becomes an item in document order. The loop stops at
            // the first end tag it meets, which for self-closing items is the group's own closing
            // tag.
            while (read)
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == ObjectAssociationItem.XMLTAG)
                {
                    ObjectAssociationItem item = new ObjectAssociationItem();
                    item.ReadXml(reader);
                    this.Items.Add(item);
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
                read = reader.Read();
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            writer.WriteAttributeString("Icon", this.Icon);
            writer.WriteAttributeString("Caption", this.Caption);
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("Tooltip", this.Tooltip);
            writer.WriteAttributeString("EnableForReadOnly", System.Xml.XmlConvert.ToString(this.EnableForReadOnly));

            // Items are written inside the group element in list order, which keeps them in the
            // same order when read back.
            this.Items.ForEach(s => s.WriteXml(writer));

            writer.WriteEndElement();
        }

        #endregion
    }
}
