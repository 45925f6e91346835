/*
 * Holds the definition of one business function and moves it to and from XML. ReadXml fills the
 * fields from the element's attributes, then from a nested tech-info element. WriteXml emits the
 * same attributes, leaving out most empty strings, and follows them with the tech info. A field
 * whose attribute is absent keeps its initial value, which is why optional attributes can be
 * dropped on write. AlfaBFunctionArray keeps these definitions in a list and finds one by name,
 * ignoring case, or by reference.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuanoLix
{
    /// <summary>
    /// Provides storage to the business function definitions associated with
    /// this repository. Also, provides the class and method names required to
    /// instantiate associated objects. 
    ///
    ///	<para>Functions provide the ability to:
    ///   <ul>
    //      <li>Enable and control FunctionNames (associated with Menu items).
    ///     <li>Provide Xml definitions that are used to build and associate a menu.
    //	  </ul>
    //	</para>
    /// Each function specifies the business classname and business category. All
    /// BusinessClasses are associated with a business category.
    /// </summary>
    [Serializable]
    public class AlfaBFunction : AlfaObjectDef, System.IComparable, IIxviDexInfo, IAlfaDesignLightInfo
    {

        /// <summary>
        /// Element name that WriteXml opens and the copy constructor passes to
        /// XmlSerializableUtils.Copy; XmlElementTag also returns it, so renaming it changes the
        /// element name of every written function.
        /// </summary>
        public const string XMLTAG = "AlfaBFunction";

        /// <summary>
        /// JsonIgnore keeps this computed tag out of Newtonsoft JSON output; it is a constant and
        /// needs no round trip.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        /// <summary>
        /// Starts as empty strings because WriteXml skips group and comment when they equal "", and
        /// ReadXml leaves a field untouched when its attribute is missing, so an omitted attribute
        /// reads back as the same empty value.
        /// </summary>
        protected string caption = "";
        protected string group = "";
        protected string comment = "";

        private string helpFile = "";
        private string helpIndex = "";
        private string customHelpIndex = "";
        private string automatedHelpIndex = "";
        /// <summary>
        /// Defaults to true; ReadXml restores true when the attribute is present but not a valid
        /// boolean, and WriteXml always writes it.
        /// </summary>
        private bool standardHelpVisible = true;

        /// <summary>
        /// Read from and written to one comma-separated Items attribute, which is written only when
        /// the list has entries.
        /// </summary>
        protected AlfaStrArray items = new AlfaStrArray();

        // Tech info
        private IxviDexInfo techInfo = new IxviDexInfo(true, true);

        /// <summary>
        /// identifies how the application is to be used,
        ///	i.e:
        ///		designer
        ///		full
        ///		viewer
        ///		user
        /// </summary>
        private FunctionUsageType usageType = FunctionUsageType.All;

        private string icon = "";

        /// <summary>
        /// Both flags are written with XmlConvert, which gives lowercase "true" or "false", and are
        /// read back through XmlSerializableUtils.GetBoolValue.
        /// </summary>
        public bool ValidateAccess { get; set; }
        public bool RestrictToAdminProfiles { get; set; }

        private BusinessFunctionType funType;

        public AlfaBFunction()
            : base()
        {
        }
        //----------------------------------------------------------
        public AlfaBFunction(AlfaBFunction anObj)
            : base()
        {
            // Hands the whole copy to XmlSerializableUtils.Copy with XMLTAG as the element name;
            // no field is assigned here directly.
            XmlSerializableUtils.Copy(anObj, XMLTAG, this);
        }
        //----------------------------------------------------------
        public int CompareTo(object anObj)
        {
            // Orders functions by name with string.CompareTo, which is culture-sensitive; an
            // argument that is not an AlfaBFunction makes the cast throw InvalidCastException, and
            // a null argument fails when its name is read.
            AlfaBFunction anotherObj = (AlfaBFunction)anObj;
            return name.CompareTo(anotherObj.name);
        }
        //----------------------------------------------------------
        public override string ToString()
        {
            return name;
        }
        //----------------------------------------------------------
        public string Icon
        {
            get { return icon; }
            set { icon = value; }
        }
        //----------------------------------------------------------
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        //----------------------------------------------------------
        public FunctionUsageType UsageType
        {
            get { return usageType; }
            set { usageType = value; }
        }
        //----------------------------------------------------------
        public string Group
        {
            get
            { return group; }
            set { group = value; }
        }
        
        public string HelpFile
        {
            get { return helpFile; }
            set { helpFile = value; }
        }
        //----------------------------------------------------------
        public string HelpIndex
        {
            get { return helpIndex; }
            set { helpIndex = value; }
        }

        public string CustomHelpIndex
        {
            get { return customHelpIndex; }
            set { customHelpIndex = value; }
        }

        public string AutomatedHelpIndex
        {
            get { return automatedHelpIndex; }
            set { automatedHelpIndex = value; }
        }

        public bool StandardHelpVisible
        {
            get { return standardHelpVisible; }
            set { standardHelpVisible = value; }
        }

        //----------------------------------------------------------
        public IxviDexInfo TechInfo
        {
            get { return techInfo; }
            set { techInfo = value; }
        }
        //----------------------------------------------------------
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        //----------------------------------------------------------
        public AlfaStrArray Items
        {
            get { return items; }
            set { items = value; }
        }
        //----------------------------------------------------------
        public void ChangeTechInfo()
        {
            techInfo.ChangeTechInfo();
        }
        //----------------------------------------------------------
        public BusinessFunctionType FunctionType
        {
            get { return funType; }
            set { funType = value; }
        }
        //----------------------------------------------------------
        public bool HasAccessFor(FunctionUsageType anUsageType)
        {
            // Treats usage types as bit flags: the result is true when the function's usage and
            // the requested usage share at least one set bit, and an argument of zero always gives
            // false.
            return (usageType & anUsageType) != 0;
        }
        //----------------------------------------------------------
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Read attributes
            for (int idx = 0; idx < reader.AttributeCount; idx++)
            {
                // Each attribute passes through both if-chains below; an attribute whose name
                // matches neither chain is ignored.
                reader.MoveToAttribute(idx);
                if (reader.Name == XmlConstants.Name)
                    name = reader.Value;
                else if (reader.Name == "Caption")
                    caption = reader.Value;
                else if (reader.Name == "XmlDef")
                    xmlDef = reader.Value;
                else if (reader.Name == "Items")
                    items.Set(reader.Value, ',');
                else if (reader.Name == "Group")
                    group = reader.Value;
                else if (reader.Name == "Comment")
                    comment = reader.Value;
                else if (reader.Name == "HelpFile")
                    helpFile = reader.Value;
                else if (reader.Name == "HelpIndex")
                    helpIndex = reader.Value;
                else if (reader.Name == "CustomHelpIndex")
                    customHelpIndex = reader.Value;
                else if (reader.Name == "AutomatedHelpIndex")
                    automatedHelpIndex = reader.Value;
                else if (reader.Name == "StandardHelpVisible")
                {
                    // bool.TryParse sets the out field to false when it fails, so this reset is
                    // what keeps a value such as "yes" from turning standard help off.
                    if (!bool.TryParse(reader.Value, out standardHelpVisible))
                    {
                        standardHelpVisible = true;
                    }
                }
                else if (reader.Name == "Type" || reader.Name == "UsageType")
                {
                    try
                    {
                        // Enum.Parse accepts a member name, comma-separated names or a numeric
                        // string, matched case-sensitively; the attribute may be named Type or
                        // UsageType, and if both appear the one read later wins.
                        usageType = (FunctionUsageType)Enum.Parse(typeof(FunctionUsageType), reader.Value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                        // A failed parse is logged at debug level and the usage falls back to
                        // Viewer, not to the field's initial All.
                        usageType = FunctionUsageType.Viewer;
                    }
                }

                // This second chain runs after the first; "UsageType" is read only by the first,
                // which falls back to Viewer on a bad value.
                if (reader.Name == XmlConstants.Icon)
                    icon = reader.Value;
                else if (reader.Name == "FunctionType")
                    funType = (BusinessFunctionType)Enum.Parse(typeof(BusinessFunctionType), reader.Value);
                else if (reader.Name == "ValidateAccess")
                    ValidateAccess = XmlSerializableUtils.GetBoolValue(reader, "ValidateAccess");
                else if (reader.Name == "RestrictToAdminProfiles")
                    RestrictToAdminProfiles = XmlSerializableUtils.GetBoolValue(reader, "RestrictToAdminProfiles");
                else if (reader.Name == "XmlDef")
                    xmlDef = reader.Value;
                else if (reader.Name == XmlConstants.Accessibility)
                    accessibility = AccessibilityUtils.Parse(reader.Value);
                else if (reader.Name == XmlConstants.Visibility)
                    visibility = VisibilityUtils.Parse(reader.Value);
            }

            // Read tech info
            reader.MoveToElement();
            // MoveToElement takes the reader from the last attribute back to the element, which
            // IsEmptyElement needs; a self-closing element has no children and no end tag, so
            // reading on would walk into the next sibling.
            if (reader.IsEmptyElement)
                return;
            // Scans the children: only an element named XmlConstants.TechInfo ("IxviDexInfo") is
            // handed to techInfo.ReadXml, and other elements are passed over.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (reader.Name == XmlConstants.TechInfo)
                            techInfo.ReadXml(reader);
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        // Returns at the first end tag this loop meets, leaving the reader on it.
                        return;
                }
            }
        }
        /// <summary>
        /// Writes every value as an attribute before techInfo.WriteXml adds a child element, since
        /// an XML writer accepts attributes only before an element's content starts.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            // Name and Caption are always written, even when empty; the literal "Name" equals
            // XmlConstants.Name, which ReadXml uses to find it.
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Caption", caption);
            if (group != "")
                xmlWriter.WriteAttributeString("Group", group);
            if (helpFile != "")
                xmlWriter.WriteAttributeString("HelpFile", helpFile);
            if (helpIndex != "")
                xmlWriter.WriteAttributeString("HelpIndex", helpIndex);
            if (customHelpIndex != "")
                xmlWriter.WriteAttributeString("CustomHelpIndex", customHelpIndex);
            if (automatedHelpIndex != "")
                xmlWriter.WriteAttributeString("AutomatedHelpIndex", automatedHelpIndex);
            // Written every time through bool.ToString as "True" or "False", both of which
            // bool.TryParse accepts on read.
            xmlWriter.WriteAttributeString("StandardHelpVisible", standardHelpVisible.ToString());
            if (xmlDef != "")
                xmlWriter.WriteAttributeString("XmlDef", xmlDef);
            // The comma-joined form written here is what items.Set splits on ',' when ReadXml
            // meets the Items attribute.
            if (items.Count != 0)
                xmlWriter.WriteAttributeString("Items", items.ToCommaString());
            if (comment != "")
                xmlWriter.WriteAttributeString("Comment", comment);
            // Always written under the name UsageType, so a definition read from a Type attribute
            // is saved back under UsageType.
            xmlWriter.WriteAttributeString ("UsageType", usageType.ToString());
            if (icon != "")
                xmlWriter.WriteAttributeString ("Icon", icon);
            xmlWriter.WriteAttributeString("ValidateAccess", System.Xml.XmlConvert.ToString(ValidateAccess));
            xmlWriter.WriteAttributeString("RestrictToAdminProfiles", System.Xml.XmlConvert.ToString(RestrictToAdminProfiles));
            // Written as the enum name; ReadXml parses it with Enum.Parse and no catch, so a
            // stored value that is neither a member name nor a number makes ReadXml throw.
            xmlWriter.WriteAttributeString("FunctionType", funType.ToString());
            xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
            techInfo.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        public override void SetTag()
        {
            // Stores name and group joined with no separator, e.g. name "Orders" with group
            // "Sales" gives "OrdersSales".
            tag = name + group;
        }

        public override bool CompareTag()
        {
            // True while name plus group still equals the stored tag; with no separator, "Order"
            // plus "sSales" also gives "OrdersSales" and compares equal.
            return tag == name + group;
        }

        /// <summary>
        /// These overrides all return true with no condition, so name, accessibility, visibility
        /// and XmlDef are always marked for serialization and deserialization, whatever the base
        /// class would decide.
        /// </summary>
        public override bool ShouldSerializeName()
        {
            return true;
        }

        public override bool ShouldSerializeAccessibility()
        {
            return true;
        }

        public override bool ShouldSerializeVisibility()
        {
            return true;
        }

        public override bool ShouldSerializeXmlDef()
        {
            return true;
        }

        public override bool ShouldDeserializeName()
        {
            return true;
        }

        public override bool ShouldDeserializeAccessibility()
        {
            return true;
        }

        public override bool ShouldDeserializeVisibility()
        {
            return true;
        }

        public override bool ShouldDeserializeXmlDef()
        {
            return true;
        }
    }
    //##########################################################################
    public class AlfaBFunctionArray : List<AlfaBFunction>
    {
        /// <summary>
        /// Starts with room for 4 entries; the list grows past that as entries are added.
        /// </summary>
        public AlfaBFunctionArray()
            : base(4)
        {
        }
        //----------------------------------------------------------
        public AlfaBFunctionArray(int aSize)
            : base(aSize)
        {
        }
        //----------------------------------------------------------
        public AlfaBFunction FindByName(string aName)
        {
            // "ICTO:Applications" is mapped to "ICTO_Applications" before searching, so either
            // spelling finds an entry stored with the underscore.
            if (aName == "ICTO:Applications")
                aName = "ICTO_Applications";

            // Compares using the current culture, ignoring case, and returns the first match in
            // list order, or null when nothing matches.
            return Find(bFunc => bFunc.Name.Equals(aName, StringComparison.CurrentCultureIgnoreCase));
        }
        //--------------------------------------------------
        public AlfaBFunction FindByReference(AlfaReference aRef)
        {
            // Matches through AlfaReference's own Equals and returns the first match, or null.
            return Find(bFunc => bFunc.Reference.Equals(aRef));
        }
    }
}
