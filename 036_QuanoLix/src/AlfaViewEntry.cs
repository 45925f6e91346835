/*
 * Models one node in a tree of view entries, such as graphic views, workspaces, content-area pages
 * and controls. Each node is identified by its Types value plus its name and carries layout,
 * style, visibility and target settings. ReadXml fills an instance from an AlfaViewEntry element:
 * it takes the attributes first, then recurses into nested entries, buttons, visibility rules and
 * conditions, the profile and tech info. WriteXml emits the same element shape, so the two methods
 * must be changed together. Equality, hashing and both string forms rest on the type-and-name
 * pair, and ScanForQueries gathers query texts from visibility rules and the profile into one
 * QueryInfoObject tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

using Newtonsoft.Json;
using MibeNor;

namespace QuanoLix
{
    /// <summary>
    /// Definition for a single View Entry, which can be part of a hierarchical structure, e.g. a Graphic View, a Workspace, etc.
    /// </summary>
    public partial class AlfaViewEntry : IAlfaXmlSerializable, IAlfaDesignLightInfo, IButtonContainer, IIxviDexInfo
    {

        /// <summary>
        /// Members are stored in XML by name: the Type attribute is written with ToString and read
        /// back with Enum.Parse. Renaming a member therefore makes stored entries unreadable, while
        /// the Description attribute only carries display text. Values are not contiguous; for
        /// example 17, 19 and 21 to 26 are unused. Giving two members the same value would make
        /// ToString return one name for both.
        /// </summary>
        public enum Types
        {
            [Description("Graphic View")] GraphicView = 0,   // a Graphic View
            [Description("Workspace")] Workspace = 1,        // a Workspace
            [Description("Profile")] Profile = 2,         // an Object Profile
            [Description("Report")] Report = 3,          // a Processor Report
            [Description("Control")] Control = 4,         // a control element, e.g. Play Only button
            [Description("Data Workbench")] DataWorkbench = 5,     // a Data Workbench
            [Description("Property Group")] PropertyGroup = 6,
            [Description("Content Area Page")] Page = 7,
            /// <summary>
            /// Entries of this type are dropped both when ReadXml collects sub-entries and when
            /// WriteXml writes them, so they never survive a load or save.
            /// </summary>
            [Description("Page Item Group Separator")] PageItemsGroupsSeparator = 8,
            //Progress
            [Description("Indicator")] Indicator = 9,
            [Description("Content Area")] ObjectView = 10, //Object View (Presentation) & Content Area 
            [Description("Evaluation")] Evaluation = 11, //Indicator Progress
            //Content Area  
            [Description("Cockpit")] Cockpit = 12,
            [Description("Business Function")] BusinessFunction = 13,
            [Description("Categorized Visual Item")] CategorizedVisualItem = 14,
            [Description("My Data Workbench")] My = 15,
            [Description("View")] View = 16,
            [Description("Group")] Group = 18,
            [Description("Builder Page")] BuilderPage = 20,
            [Description("Property")] Property = 27,
            [Description("Grid")] Grid = 28,
            [Description("Show Page View")] ContentAreaShowPageView = 30,
            [Description("Auto Indicator with History")] AutoIndicatorWithHistory = 32,
            [Description("Auto Indicator")] AutoIndicator = 33,
            [Description("Attribute Section")] AttributeSection = 34,
            [Description("Widget")] Widget = 37,
            [Description("Table")] Table = 39,
            [Description("Runtime Page")] RuntimePage = 40,
            [Description("Program")] Program = 41,
            [Description("Object Group")] ObjectGroup = 43,
            [Description("Object")] Object = 44,
            [Description("Extended")] Extended = 46,
            [Description("Dynamic Content")] DynamicContent = 48,
            [Description("Default Page")] DefaultPage = 49,
            [Description("Data Element")] Dataelement = 50,
            [Description("Dashboard")] Dashboard = 51,
            [Description("Custom")] Custom = 52,
            [Description("Child")] Child = 53,
            [Description("Call")] Call = 55,
            [Description("Apps")] Apps = 56,
            // the content-repository and workspace entries that the presentation-model designer
            // lists and edits apart from the others
            [Description("Workspace Tab")] WorkSpaceTab = 58,
            [Description("Script")] BshScript = 59,
            [Description("Composite")] Composite = 60,
            [Description("Object Reference")] ObjectReference = 61,
            [Description("Schedule")] Schedule = 62,
            [Description("Custom View")] CustomView = 63,
            [Description("Operation")] Operation = 64,
            [Description("Panel Group")] PanelGroup = 65,
            [Description("View Container")] ViewContainer = 66,
            // the content-area controls whose settings the view-entry descriptor shows apart
            [Description("Button")] Button = 67,
            [Description("Label")] Label = 68,
            [Description("Memo")] Memo = 69,
            [Description("Image")] Image = 70,
            [Description("Replicator")] Replicator = 71,
            [Description("Image Slider")] ImageSlider = 72,
            [Description("Line")] Line = 73,
            [Description("Code Editor")] CodeMirror = 74,
            [Description("Double List")] JsDoubleList = 75,
            [Description("Script Button")] JsButton = 76,
            [Description("Control Library")] ControlLibrary = 77,
            [Description("Numeric Up-Down")] NumericUpDown = 78,
            [Description("Panel")] Panel = 79,
            [Description("Rich Text Box")] RichTextbox = 80,
            [Description("Slider")] Slider = 81,
            // the entries the presentation-model designer's paste and descriptor tell apart
            [Description("Class")] Class = 82,
            [Description("Selector")] Selector = 83,
        }

        /// <summary>
        /// Written by member name in the ContentAreaItemWebStatus attribute; the values are not
        /// contiguous, with 4 to 7, 9, 11 and 12 unused.
        /// </summary>
        public enum ContentAreaItemWebStatusTypes
        {
            None = 0,
            /// <summary>
            /// Will open or close a content area page
            /// </summary>
            Expand_New = 1,

            /// <summary>
            /// added directly by a user or modified by a user (moved)
            /// </summary>
            User_Added = 2,

            Reordered_Page = 3,
            Removed = 8,
            View = 10,
            ContentArea = 13,
        }

        /// <summary>
        /// Value Utils for Enum Type ContentAreaItemWebStatusTypes
        /// </summary>
        public static class ContentAreaItemWebStatusTypesUtils
        {
            /// <summary>
            /// Enum.TryParse here is case-sensitive and accepts either a member name or a number.
            /// Null, empty or unknown text yields None instead of throwing, so a bad attribute
            /// degrades quietly. A numeric string that names no member, such as "5", still parses
            /// to that undeclared value.
            /// </summary>
            public static ContentAreaItemWebStatusTypes Parse(string aValue)
            {
                if (!Enum.TryParse(aValue, out ContentAreaItemWebStatusTypes value))
                {
                    return ContentAreaItemWebStatusTypes.None;
                }

                return value;
            }
        }




        /// <summary>
        /// Element name used by WriteXml for its start tag; ReadXml also matches it to recognise
        /// nested sub-entries, so both directions depend on it.
        /// </summary>
        public const string XMLTAG = "AlfaViewEntry";
        /// <summary>
        /// Initial Width and Height of a new entry; ReadXml keeps whatever value is current when
        /// the Width or Height attribute is missing.
        /// </summary>
        public const int DefaultItemWidthInContentArea = 4;
        public const int DefaultItemHeightInContentArea = 3;

        /// <summary>
        /// Defaults to GraphicView (0) until set. ReadXml does not reset it, so an instance read
        /// twice keeps its earlier Type when the second element has no Type attribute.
        /// </summary>
        protected Types type;
        protected string name = "";
        /// <summary>
        /// Backs ExpandInProfile and round-trips through the Expand attribute.
        /// </summary>
        protected bool bExpand;
        /// <summary>
        /// Null until assigned or read from an ObjectProfileDef child; WriteXml and ScanForQueries
        /// both skip it while it is null.
        /// </summary>
        protected ObjectProfileDef profile;
        protected AlfaVisibilityRuleArray visibilityRules = new AlfaVisibilityRuleArray();
        protected AlfaAccessibility accessibility;
        protected Visibility visibility;

        [JsonIgnore]
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }


        /// <summary>
        /// Another path onto the name field; setting it renames the entry and therefore changes its
        /// equality and hash.
        /// </summary>
        [JsonIgnore]
        public string PropertyGroup_Design { get { return this.name; } set { this.name = value; } }

        /// <summary>
        /// Not part of the JSON form, and WriteXml does not write it either.
        /// </summary>
        [JsonIgnore]
        public AlfaObjectCockpitDef CockpitDef { get; set; }
        public string Caption { get; set; } = "";
        public string Description { get; set; } = "";

        /// <summary>
        /// Written with ToString and read back with VisibilityUtils.Parse, the same way as
        /// Visibility.
        /// </summary>
        public Visibility DefaultVisibility { get; set; }

        public bool AllowMoveContentPageItems { get; set; } = true;
        public int Width { get; set; } = DefaultItemWidthInContentArea;
        public int Height { get; set; } = DefaultItemHeightInContentArea;
        public string Parameter { get; set; } = "";
        public string ConfigName { get; set; } = "";
        public string PreviewImage { get; set; } = "";
        public string PreviewReport { get; set; } = "";

        /// <summary>
        /// Color.Empty means the color is not set. WriteXml omits an unset color, and ReadXml
        /// leaves the current value when the stored text cannot be parsed.
        /// </summary>
        public Color ForeColor { get; set; } = Color.Empty;
        public Color BackColor { get; set; } = Color.Empty;

        public string StyleGroup { get; set; } = String.Empty;
        public string Style { get; set; } = String.Empty;

        /// <summary>
        /// The setter stamps each assigned item's Type as "VisibilityCondition", which is the same
        /// tag ReadXml requires when it collects ExecutionObjectUse children.
        /// </summary>
        public ExecutionObjectUseArray VisibilityConditions
        {
            get => _visibilityConds;
            set { _visibilityConds = value; _visibilityConds.ForEach(item => item.Type = "VisibilityCondition"); }
        }
        private ExecutionObjectUseArray _visibilityConds = new ExecutionObjectUseArray();

        public AlfaStrArray AddedGrpProperties { get; set; } = new AlfaStrArray();


        public AlfaButtonArray Buttons { get; set; } = new AlfaButtonArray();

        /// <summary>
        /// Child entries that form the hierarchy. ReadXml fills this list recursively from nested
        /// AlfaViewEntry elements and WriteXml writes each one back, both skipping separators.
        /// </summary>
        public AlfaViewEntryArray SubEntries { get; set; } = new AlfaViewEntryArray();

        public string ParentCA { get; set; } = String.Empty;
        public string TargetContentArea { get; set; } = String.Empty;
        public string TargetContentPage { get; set; } = String.Empty;

        /// <summary>
        /// Starts as a fresh IxviDexInfo(true, true); WriteXml writes it only while it is non-null.
        /// </summary>
        public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(true, true);

        /// <summary>
        /// Public field that is excluded from JSON and never written by WriteXml.
        /// </summary>
        [JsonIgnore]
        public AlfaViewDef Filter = new AlfaViewDef();

        public AlfaViewEntry()
        {
        }
        /// <summary>
        /// Only name and type are set here; everything else keeps its initializer, for example
        /// Width 4 and Height 3.
        /// </summary>
        public AlfaViewEntry(string aName, Types aType)
        {
            name = aName;
            type = aType;
        }

        /// <summary>
        /// Fills this new instance from srcEntry through XmlSerializableUtils.Copy, passing this
        /// class's XMLTAG.
        /// </summary>
        public AlfaViewEntry(AlfaViewEntry srcEntry)
        {
            XmlSerializableUtils.Copy(srcEntry, XMLTAG, this);
        }

        public bool IsContentRepositoryItem { get; set; }
        public bool IsSystemRepoItem { get; set; }


        /// <summary>
        /// Always written by member name; on read, unknown text falls back to None through
        /// ContentAreaItemWebStatusTypesUtils.Parse.
        /// </summary>
        public ContentAreaItemWebStatusTypes ContentAreaItemWebStatus { get; set; }



        public Types Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Each of these flags compares type with one Types value and is excluded from JSON, since
        /// it is computed from type.
        /// </summary>
        [JsonIgnore]
        public bool IsGraphicView
        {
            get
            {
                return type == Types.GraphicView;
            }
        }
        [JsonIgnore]
        public bool IsWorkspace
        {
            get
            {
                return type == Types.Workspace;
            }
        }
        [JsonIgnore]
        public bool IsProfile
        {
            get
            {
                return type == Types.Profile;
            }
        }
        [JsonIgnore]
        public bool IsReport
        {
            get
            {
                return type == Types.Report;
            }
        }
        /// <summary>
        /// Despite its name, this flag tests Types.PropertyGroup, not Types.Grid.
        /// </summary>
        [JsonIgnore]
        public bool IsPropertyGrid
        {
            get
            {
                return type == Types.PropertyGroup;
            }
        }
        [JsonIgnore]
        public bool IsPage
        {
            get
            {
                return type == Types.Page;
            }
        }

        public string ClassName
        {
            get;
            set;
        }

        /// <summary>
        /// Puts the type first: a Workspace named "Main" gives "Workspace:Main", while ToString
        /// gives "Main:Workspace".
        /// </summary>
        [JsonIgnore]
        public string QualifiedName
        {
            get
            {
                return type.ToString() + ":" + name;
            }
        }
        /// <summary>
        /// Get-only mirror of Name.
        /// </summary>
        public string NameReadOnlyDescriptor
        {
            get
            {
                return Name;
            }
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public bool ExpandInProfile
        {
            get
            {
                return bExpand;
            }
            set
            {
                bExpand = value;
            }
        }


        public AlfaVisibilityRuleArray VisibilityRules
        {
            get
            {
                return visibilityRules;
            }
            set
            {
                visibilityRules = value;
            }
        }

        public ObjectProfileDef Profile
        {
            get
            {
                return profile;
            }
            set
            {
                profile = value;
            }
        }

        public AlfaAccessibility Accessibility
        {
            get
            {
                return accessibility;
            }
            set
            {
                accessibility = value;
            }
        }

        public Visibility Visibility
        {
            get
            {
                return visibility;
            }
            set
            {
                visibility = value;
            }
        }

        /// <summary>
        /// Two entries are equal when both type and name match, whatever their other settings; for
        /// any argument that is not an AlfaViewEntry, the inherited Equals decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AlfaViewEntry)
            {
                AlfaViewEntry ve = (AlfaViewEntry)obj;
                return ve.type == type && ve.name == name;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Built from the same two fields Equals compares, for example "Main:Workspace", so equal
        /// entries hash alike. Renaming or retyping an entry held in a hashed collection changes
        /// its hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (name + ":" + type.ToString()).GetHashCode();
        }

        public override string ToString()
        {
            return name + ":" + type.ToString();
        }

        public virtual void ReadXml(XmlReader xmlReader)
        {
            string suTxt;
            Color col;

            // Clears name, profile and the four collections so a reused instance does not merge
            // old children with new ones. Most other properties are overwritten only when their
            // attribute is present, so they keep earlier values otherwise.
            name = "";
            profile = null;
            visibilityRules.Clear();
            _visibilityConds = new ExecutionObjectUseArray();
            SubEntries.Clear();
            Buttons.Clear();
            // GetAttribute does not move the reader, so every attribute is read here before the
            // child loop below advances it off the start tag.
            suTxt = xmlReader.GetAttribute("Type");
            if (suTxt != null)
            {
                // Enum.Parse is case-sensitive here and accepts a name or a number. An unknown
                // name throws, which aborts the whole read.
                type = (Types)Enum.Parse(typeof(Types), suTxt);
            }
            suTxt = xmlReader.GetAttribute("Name");
            if (suTxt != null)
            {
                name = suTxt;
            }
            suTxt = xmlReader.GetAttribute("ConfigName");
            if (suTxt != null)
            {
                ConfigName = suTxt;
            }

            suTxt = xmlReader.GetAttribute("IsContentRepositoryItem");
            if (suTxt != null)
            {
                // XmlConvert.ToBoolean accepts "true", "false", "1" or "0" and throws on other
                // text; the same applies to Expand and AllowMoveContentPageItems.
                IsContentRepositoryItem = XmlConvert.ToBoolean(suTxt);
            }

            suTxt = xmlReader.GetAttribute("IsSystemRepoItem");
            if (suTxt != null)
            {
                IsSystemRepoItem = XmlConvert.ToBoolean(suTxt);
            }
            suTxt = xmlReader.GetAttribute("Expand");
            if (suTxt != null)
            {
                bExpand = XmlConvert.ToBoolean(suTxt);
            }

            suTxt = xmlReader.GetAttribute("ContentAreaItemWebStatus");
            if (suTxt != null)
            {
                // Unlike Type, an unrecognised status does not throw, because Parse returns None.
                ContentAreaItemWebStatus = ContentAreaItemWebStatusTypesUtils.Parse(suTxt);
            }


            suTxt = xmlReader.GetAttribute("AllowMoveContentPageItems");
            if (suTxt != null)
            {
                AllowMoveContentPageItems = XmlConvert.ToBoolean(suTxt);
            }

            suTxt = xmlReader.GetAttribute("Width");
            if (suTxt != null)
            {
                // XmlConvert.ToInt32 throws on non-integer text, and unlike the colour parsing
                // below, this exception is not caught.
                Width = XmlConvert.ToInt32(suTxt);
            }

            suTxt = xmlReader.GetAttribute("Height");
            if (suTxt != null)
            {
                Height = XmlConvert.ToInt32(suTxt);
            }

            suTxt = xmlReader.GetAttribute("AddedGrpProperties");
            if (suTxt != null)
            {
                // Rebuilt from the comma-joined text that WriteXml produces with
                // AddedGrpProperties.ToString(","), using the same ',' separator.
                AddedGrpProperties = new AlfaStrArray(suTxt, ',');
            }

            suTxt = xmlReader.GetAttribute("Accessibility");
            if (suTxt != null)
            {
                accessibility = AccessibilityUtils.Parse(suTxt);
            }

            suTxt = xmlReader.GetAttribute("Visibility");
            if (suTxt != null)
            {
                visibility = VisibilityUtils.Parse(suTxt);
            }

            // These three are assigned on every read, whatever GetString returns, unlike the
            // attribute-guarded properties above.
            Caption = XmlSerializableUtils.GetString(xmlReader, "Caption");
            Description = XmlSerializableUtils.GetString(xmlReader, "Description");
            Parameter = XmlSerializableUtils.GetString(xmlReader, "Parameter");


            suTxt = xmlReader.GetAttribute("PreviewImage");
            if (suTxt != null)
            {
                PreviewImage = suTxt;
            }

            suTxt = xmlReader.GetAttribute("ParentCA");
            if (suTxt != null)
            {
                ParentCA = suTxt;
            }

            suTxt = xmlReader.GetAttribute("TargetContentArea");
            if (suTxt != null)
            {
                TargetContentArea = suTxt;
            }

            suTxt = xmlReader.GetAttribute("TargetContentPage");
            if (suTxt != null)
            {
                TargetContentPage = suTxt;
            }

            suTxt = xmlReader.GetAttribute("PreviewReport");
            if (suTxt != null)
            {
                PreviewReport = suTxt;
            }


            suTxt = xmlReader.GetAttribute("ForeColor");
            if (suTxt != null)
            {
                try
                {
                    // ColorTranslator.FromHtml takes forms such as "#FF0000" or a named colour.
                    // Any exception is swallowed, leaving ForeColor unchanged; BackColor below
                    // works the same way.
                    col = ColorTranslator.FromHtml(suTxt);
                    ForeColor = col;
                }
                catch
                {
                }
            }

            suTxt = xmlReader.GetAttribute("BackColor");
            if (suTxt != null)
            {
                try
                {
                    col = ColorTranslator.FromHtml(suTxt);
                    BackColor = col;
                }
                catch
                {
                }
            }

            suTxt = xmlReader.GetAttribute("StyleGroup");
            if (suTxt != null)
            {
                StyleGroup = suTxt;
            }

            suTxt = xmlReader.GetAttribute("Style");
            if (suTxt != null)
            {
                Style = suTxt;
            }

            suTxt = xmlReader.GetAttribute("DefaultVisibility");
            if (suTxt != null)
            {
                DefaultVisibility = VisibilityUtils.Parse(suTxt);
            }

            // ClassName is set only when a non-blank value is found, so a blank or missing one
            // keeps the previous ClassName. WriteXml likewise omits a blank ClassName.
            if (!string.IsNullOrWhiteSpace(XmlSerializableUtils.GetString(xmlReader, "ClassName")))
            {
                ClassName = XmlSerializableUtils.GetString(xmlReader, "ClassName");
            }



            // An empty element has no children and no end tag, so reading further would walk into
            // the parent's content.
            if (!xmlReader.IsEmptyElement)
            {
                // Each branch's ReadXml must consume its element through its end tag, because the
                // first EndElement this loop meets stops it. Text, comments and start tags with
                // other names are passed over.
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "VisibilityRule")
                        {
                            AlfaVisibilityRule visRule = new AlfaVisibilityRule();
                            visRule.ReadXml(xmlReader);
                            // Rules accumulate in document order.
                            visibilityRules.Add(visRule);

                        }

                        else if (xmlReader.Name == "ObjectProfileDef")
                        {
                            profile = new ObjectProfileDef();
                            profile.ReadXml(xmlReader);

                        }

                        else if (xmlReader.Name == "ExecutionObjectUse")
                        {
                            AlfaExecObjectUsage auseDef = new AlfaExecObjectUsage();
                            auseDef.ReadXml(xmlReader);
                            // Only non-empty uses tagged "VisibilityCondition" are kept. Any other
                            // ExecutionObjectUse child is dropped and will not be written back.
                            if (!auseDef.IsEmpty)
                            {
                                if (auseDef.Type == "VisibilityCondition")
                                {
                                    _visibilityConds.Add(auseDef);
                                }
                            }
                        }

                        else if (xmlReader.Name == XMLTAG)
                        {
                            AlfaViewEntry subEntry = new AlfaViewEntry();
                            // The nested entry reads its own subtree and leaves the reader on its
                            // own end tag, so this loop's next Read continues after it.
                            subEntry.ReadXml(xmlReader);
                            //page item group separator should be removed if exists, they are not needed anymore, left in database because it was taken care of before
                            if (subEntry.Type != Types.PageItemsGroupsSeparator)
                            {
                                SubEntries.Add(subEntry);
                            }


                        }
                        else if (xmlReader.Name == "Button")
                        {
                            AlfaButton newButton = new AlfaButton();
                            newButton.ReadXml(xmlReader);
                            // Buttons accumulate in document order.
                            Buttons.Add(newButton);

                        }

                        else if (xmlReader.Name == "IxviDexInfo")
                        {
                            // A new TechInfo replaces the default one, so an entry without an
                            // IxviDexInfo child keeps whatever TechInfo it had before reading.
                            this.TechInfo = new IxviDexInfo(true, true);
                            this.TechInfo.ReadXml(xmlReader);

                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        // Given that every nested reader consumed its own element, this EndElement
                        // is this entry's own closing tag.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Child content is written in a fixed order: tech info, profile, visibility rules,
        /// conditions, sub-entries, then buttons. ReadXml accepts the children in any order.
        /// </summary>
        public virtual void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            // Type and ContentAreaItemWebStatus are written as member names, matching the
            // name-based parsing in ReadXml.
            xmlWriter.WriteAttributeString("Type", type.ToString());
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Expand", XmlConvert.ToString(bExpand));
            xmlWriter.WriteAttributeString("ContentAreaItemWebStatus", ContentAreaItemWebStatus.ToString());

            xmlWriter.WriteAttributeString("IsContentRepositoryItem", XmlConvert.ToString(IsContentRepositoryItem));
            xmlWriter.WriteAttributeString("IsSystemRepoItem", XmlConvert.ToString(IsSystemRepoItem));
            xmlWriter.WriteAttributeString("ConfigName", ConfigName);
            xmlWriter.WriteAttributeString("AllowMoveContentPageItems", XmlConvert.ToString(AllowMoveContentPageItems));
            xmlWriter.WriteAttributeString("Width", XmlConvert.ToString(Width));
            xmlWriter.WriteAttributeString("Height", XmlConvert.ToString(Height));
            // Written with ToString and read back through AccessibilityUtils.Parse and
            // VisibilityUtils.Parse.
            xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
            xmlWriter.WriteAttributeString("AddedGrpProperties", AddedGrpProperties.ToString(","));

            XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption);
            XmlSerializableUtils.WriteString(xmlWriter, "Description", Description);
            XmlSerializableUtils.WriteString(xmlWriter, "Parameter", Parameter);
            // Optional values are skipped when null or empty, and ClassName also when it is only
            // whitespace. ReadXml then keeps whatever the instance already holds.
            if (!string.IsNullOrWhiteSpace(ClassName))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ClassName", ClassName);
            }

            if (!string.IsNullOrEmpty(PreviewImage))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "PreviewImage", PreviewImage);
            }


            if (!string.IsNullOrEmpty(ParentCA))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ParentCA", ParentCA);
            }

            if (!string.IsNullOrEmpty(TargetContentArea))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "TargetContentArea", TargetContentArea);
            }

            if (!string.IsNullOrEmpty(TargetContentPage))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "TargetContentPage", TargetContentPage);
            }


            if (!string.IsNullOrEmpty(PreviewReport))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "PreviewReport", PreviewReport);
            }

            // Only set colours are written, as HTML text from ColorTranslator.ToHtml, which
            // FromHtml in ReadXml turns back into a colour.
            if (ForeColor != Color.Empty)
            {
                string htmlColor = ColorTranslator.ToHtml(ForeColor);
                XmlSerializableUtils.WriteString(xmlWriter, "ForeColor", htmlColor);
            }
            if (BackColor != Color.Empty)
            {
                string htmlColor = ColorTranslator.ToHtml(BackColor);
                XmlSerializableUtils.WriteString(xmlWriter, "BackColor", htmlColor);
            }

            if (!string.IsNullOrEmpty(StyleGroup))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "StyleGroup", StyleGroup);
            }

            if (!string.IsNullOrEmpty(Style))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "Style", Style);
            }

            // Written with WriteAttributeString after the optional string values and before
            // TechInfo, the profile and the other child writes.
            xmlWriter.WriteAttributeString("DefaultVisibility", DefaultVisibility.ToString());

            // A null TechInfo is simply not written.
            if (TechInfo != null)
            {
                TechInfo.WriteXml(xmlWriter);
            }

            if (profile != null)
            {
                profile.WriteXml(xmlWriter);

            }
            for (int i = 0; i < visibilityRules.Count; i++)
            {
                visibilityRules[i].WriteXml(xmlWriter);
            }

            // Each condition is written through its own WriteXml; the Type stamped by the setter
            // lets ReadXml pick these items up again.
            VisibilityConditions.ForEach(item => item.WriteXml(xmlWriter));
            foreach (AlfaViewEntry ve in SubEntries)
            {
                //page item group separator should be removed if exists, they are not needed anymore, left in database because it was taken care of before
                if (ve.Type != Types.PageItemsGroupsSeparator)
                {
                    ve.WriteXml(xmlWriter);
                }

            }
            // Buttons are written after all sub-entries; ReadXml appends them in the order it
            // meets them.
            foreach (AlfaButton ab in Buttons)
            {
                ab.WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Returns a root named after this entry whose Owner is the entry itself. SubEntries and
        /// Buttons are not searched.
        /// </summary>
        public QueryInfoObject ScanForQueries()
        {
            QueryInfoObject qio = new QueryInfoObject();

            qio.Name = this.name;
            qio.Owner = this;

            if (visibilityRules.Count > 0)
            {
                for (int i = 0; i < visibilityRules.Count; i++)
                {
                    AlfaVisibilityRule visRule = visibilityRules[i];
                    // A rule with a non-empty Query becomes a child node. For example, rule "R1"
                    // on entry "Main" gives Caption "R1 (VisibilityRule)" and Path ["Main",
                    // "VisibilityRule"].
                    if (visRule.Query != "")
                    {
                        QueryInfoObject qio2 = new QueryInfoObject();

                        qio2.Owner = visRule;
                        qio2.Name = visRule.Name;
                        qio2.Query = visRule.Query;
                        qio2.Caption = visRule.Name + " (VisibilityRule)";
                        qio2.Path.Add(name);
                        qio2.Path.Add("VisibilityRule");
                        qio.AddChildInfo(qio2);
                    }
                }
            }

            if (profile != null)
            {
                // The profile's results are flattened: its QueryInfos are appended directly to
                // this root's QueryInfos rather than nested as a child, and a null or empty result
                // adds nothing.
                QueryInfoObject qio3 = this.profile.ScanForQueries();
                if (!QueryInfoObject.IsNullOrEmpty(qio3))
                {
                    qio.QueryInfos.AddRange(qio3.QueryInfos);
                }
            }

            return qio;
        }


    }
}
