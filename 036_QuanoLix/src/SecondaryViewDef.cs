namespace QuanoLix
{
    //*********************************************************************************
    /// <summary> Definition of a secondary view </summary>

    public class SecondaryViewDef : IDefAttributes, IAlfaXmlSerializable
    {
        /// <remarks> till 2011-03-16 </remarks>
        public const string XmlTag = "SecondaryViewDef";

        //Attribute variables
        private string name = "";

        private string caption = "";

        private ViewRole role;

        private string viewName = "";

        private AlfaViewType viewType;

        /// <summary>
        /// Defaults are 400 by 300; ReadXml keeps them unless a non-empty Width or Height attribute
        /// is present.
        /// </summary>
        private int width = 400;
        private int height = 300;

        /// <summary> Position of the Auto Help Window </summary>
        private AlfaGuiScheme.AutomatedHelpWindowPos.Position pos = AlfaGuiScheme.AutomatedHelpWindowPos.Position.UpperRight;

        /// <summary>
        /// bAutoShow: if the help window should come up, when the out of the box view is opened
        /// </summary>
        private bool bAutoShow;

        [Newtonsoft.Json.JsonIgnore]
        public string XmlElementTag => XmlTag;

        /// <summary>
        /// primaryDef is assigned only here; Set does not copy it, so a copy keeps the primary def
        /// passed to its own constructor.
        /// </summary>
        public SecondaryViewDef(object aPrimaryDef)
        {
            primaryDef = aPrimaryDef;
        }

        public SecondaryViewDef(object aPrimaryDef, SecondaryViewDef aDef) : this(aPrimaryDef)
        {
            // Copies every attribute except primaryDef, which the constructor has already set.
            Set(aDef);
        }

        // properties

        /// <summary> Name of this </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary> Caption </summary>
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        /// <summary> Role of the this </summary>
        public ViewRole Role { get => role; set => role = value; }

        /// <summary> Name of the referenced view </summary>
        public string ViewName
        {
            get { return viewName; }
            set { viewName = value; }
        }

        /// <summary> View type of the referenced view </summary>
        public AlfaViewType ViewType { get => viewType; set => viewType = value; }

        /// <summary> reference to the primary def </summary>
        private object primaryDef;

        /// <summary> reference to the primary def </summary>
        [Newtonsoft.Json.JsonIgnore]
        public object PrimaryDef => primaryDef;

        /// <summary> only for master secondary views:
        /// Width in pixels - 0 means default
        /// </summary>
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary> Height in lines  - 0 means default </summary>
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary> Position of the Auto Help Window </summary>
        public AlfaGuiScheme.AutomatedHelpWindowPos.Position Position { get => pos; set => pos = value; }

        /// <summary>
        /// true: if the help window should come up, when the out of the box view is opened
        /// </summary>
        public bool AutoShow { get => bAutoShow; set => bAutoShow = value; }

        /// <summary>
        /// Members are written to XML by name and parsed back by name, so renaming one makes saved
        /// definitions with the old name fail to load.
        /// </summary>
        public enum ViewRole
        {
            QualityWidget,
            Recommendation,
            CommunityFeedback
        }

        /// <summary> Changed flag - not used </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Changed
        {
            // Always reports false and ignores writes, so change tracking never sees this def as
            // modified.
            get
            {
                return false;
            }
            set
            {
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public AlfaReference Reference
        {
            // Always Empty and ignores writes, so reference lookups never match this def by
            // reference.
            get { return AlfaReference.Empty; }
            set { }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool CachedDef
        {
            // Always true and ignores writes.
            get { return true; }
            set { }
        }

        // methods
        /// <summary>Sets all properties to the properties of the given object.
        /// IMPORTANT: Use of this function to copy a def is preferred over the automatically created deep copy constructor.
        /// </summary>
        public void Set(SecondaryViewDef aDef)
        {
            // Every attribute written by WriteXml must also be copied here, or copies made through
            // Set lose it.
            name = aDef.name;
            caption = aDef.caption;
            role = aDef.role;
            viewType = aDef.viewType;
            viewName = aDef.viewName;

            width = aDef.width;
            height = aDef.height;
            pos = aDef.pos;
            bAutoShow = aDef.bAutoShow;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            string str;

            str = reader.GetAttribute("Name");
            if (!string.IsNullOrEmpty(str)) name = str;

            str = reader.GetAttribute("Caption");
            if (!string.IsNullOrEmpty(str)) caption = str;

            str = reader.GetAttribute("Role");
            // Enum.Parse ignores case here; an unknown name throws ArgumentException, while a
            // numeric string is accepted even if it matches no member.
            if (!string.IsNullOrEmpty(str)) role = (ViewRole)System.Enum.Parse(typeof(ViewRole), str, true);

            str = reader.GetAttribute("ViewType");
            if (!string.IsNullOrEmpty(str)) viewType = (AlfaViewType)System.Enum.Parse(typeof(AlfaViewType), str, true);

            str = reader.GetAttribute("ViewName");
            if (!string.IsNullOrEmpty(str)) viewName = str;

            str = reader.GetAttribute("Width");
            // XmlConvert.ToInt32 throws FormatException for non-integer text and OverflowException
            // outside the Int32 range.
            if (!string.IsNullOrEmpty(str)) width = System.Xml.XmlConvert.ToInt32(str);

            str = reader.GetAttribute("Height");
            if (!string.IsNullOrEmpty(str)) height = System.Xml.XmlConvert.ToInt32(str);

            str = reader.GetAttribute("Position");
            if (!string.IsNullOrEmpty(str)) pos = (AlfaGuiScheme.AutomatedHelpWindowPos.Position)System.Enum.Parse(typeof(AlfaGuiScheme.AutomatedHelpWindowPos.Position), str, true);

            str = reader.GetAttribute("AutoShow");
            if (!string.IsNullOrEmpty(str)) bAutoShow = System.Xml.XmlConvert.ToBoolean(str);

            // For an empty element nothing more is read and the reader stays on the start tag;
            // otherwise reading stops at the first EndElement reached.
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Text:
                            //Here we have Text - the value of the element
                            break;

                        case System.Xml.XmlNodeType.EndElement:
                            //after reading the content within the element
                            //the reader.Read() in while loop just moves to the
                            //EndElement

                            //we use this case to exit from this While loop 
                            //and go back to the calling method      
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// All attributes are always written, empty strings included; an empty Name or Caption
        /// reads back as the field's current value because ReadXml skips empty attributes.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XmlTag);
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Caption", caption);
            xmlWriter.WriteAttributeString("Role", role.ToString());
            xmlWriter.WriteAttributeString("ViewType", viewType.ToString());
            xmlWriter.WriteAttributeString("ViewName", viewName);
            xmlWriter.WriteAttributeString("Width", System.Xml.XmlConvert.ToString(width));
            xmlWriter.WriteAttributeString("Height", System.Xml.XmlConvert.ToString(height));
            xmlWriter.WriteAttributeString("Position", pos.ToString());
            xmlWriter.WriteAttributeString("AutoShow", System.Xml.XmlConvert.ToString(bAutoShow));
            xmlWriter.WriteEndElement();
        }
    }
}
