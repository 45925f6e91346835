/*
 * Holds the style, style-set, startup-link and selector definitions that the program keeps as XML.
 * Each type has a copy constructor where needed, a ReadXml that consumes its own element from an
 * XmlReader, and a WriteXml that emits the same attribute names through AlfaXmlWriter. ReadXml
 * expects the reader to sit on the object's start element. It reads the attributes first, returns
 * to the element, and then walks the child nodes until an end element. AlfaStyleObject owns a list
 * of AlfaStyle entries, and AlfaSelectorDef owns class entries, a technical-info block and an
 * optional lookahead query kept in CDATA. The typed array classes add lookup by name or reference.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Linq;

namespace QuanoLix
{
	// A class for storing style attributes.
	public class AlfaStyle : IComparable, IAlfaXmlSerializable, IAlfaDesignLightInfo
	{
		/// <summary>
		/// These initial values are the defaults for a new style, and they also stay in place after
		/// ReadXml when the XML lacks the matching attribute, because ReadXml only overwrites
		/// fields whose attribute is present.
		/// </summary>
		private string name = "";
		private Color headerColor = Color.White;
		private Color backColor = Color.White;
		private Color gridColor = Color.LightGray;
		private Color itemColor = Color.WhiteSmoke;
		private Color itemAlterColor = Color.WhiteSmoke;
		private Color itemSelColor = Color.Gainsboro;
		private Color helpHighlightColor = Color.Gold;
		private int panelHeight = 28;
		private int textAreaHeight = 25;
		private int maxItemWidth = 160;
		private int minItemWidth = 80;
		private int areaLeftMargin = 0;
		private int areaRightMargin = 0;
		/// <summary>
		/// Each style owns its two TextAttributes objects; the copy constructor builds new
		/// instances from them instead of sharing the source's references.
		/// </summary>
		private TextAttributes textAttr = new TextAttributes("Tahoma", 8.0f);
		private TextAttributes selTextAttr = new TextAttributes("Tahoma", 8.0f, FontStyle.Bold);
		private AlfaAccessibility accessibility;
		private Visibility visibility;

		public string XmlElementTag { get { return "AlfaStyle"; } }

		public AlfaStyle()
		{
		}

		/// <summary>
		/// Copies every field from the source style; colours and integers are value types, so later
		/// edits to either style do not affect the other. ItemSelColor and HelpHighlightColor are
		/// read through their properties, which return the same fields.
		/// </summary>
		public AlfaStyle(AlfaStyle aStyle)
		{
			name = aStyle.name;
			backColor = aStyle.backColor;
			gridColor = aStyle.gridColor;
			headerColor = aStyle.headerColor;

			itemAlterColor = aStyle.itemAlterColor;
			itemColor = aStyle.itemColor;
			itemSelColor = aStyle.ItemSelColor;

			helpHighlightColor = aStyle.HelpHighlightColor;

			panelHeight = aStyle.panelHeight;
			textAreaHeight = aStyle.textAreaHeight;
			maxItemWidth = aStyle.maxItemWidth;
			minItemWidth = aStyle.minItemWidth;
			areaLeftMargin = aStyle.areaLeftMargin;
			areaRightMargin = aStyle.areaRightMargin;

			textAttr = new TextAttributes(aStyle.textAttr);
			selTextAttr = new TextAttributes(aStyle.selTextAttr);

			accessibility = aStyle.accessibility;
			visibility = aStyle.visibility;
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

		public TextAttributes TextAttr
		{
			get
			{
				return textAttr;
			}
			set
			{
				textAttr = value;
			}
		}

		public TextAttributes SelTextAttr
		{
			get
			{
				return selTextAttr;
			}
			set
			{
				selTextAttr = value;
			}
		}

		public Color BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				backColor = value;
			}
		}

		public Color GridColor
		{
			get
			{
				return gridColor;
			}
			set
			{
				gridColor = value;
			}
		}			

		public Color HeaderColor
		{
			get
			{
				return headerColor;
			}
			set
			{
				headerColor = value;
			}
		}			

		public Color ItemColor
		{
			get
			{
				return itemColor;
			}
			set
			{
				itemColor = value;
			}
		}	

		public Color ItemAlterColor
		{
			get
			{
				return itemAlterColor;
			}
			set
			{
				itemAlterColor = value;
			}
		}	

		public Color ItemSelColor
		{
			get
			{
				return itemSelColor;
			}
			set
			{
				itemSelColor = value;
			}
		}	

		public Color HelpHighlightColor
		{
			get
			{
				return helpHighlightColor;
			}
			set
			{
				helpHighlightColor = value;
			}
		}

		
		public int PanelHeight
		{
			get
			{
				return panelHeight;
			}
			set
			{
				panelHeight = value;
			}
		}	

		public int TextAreaHeight
		{
			get
			{
				return textAreaHeight;
			}
			set
			{
				textAreaHeight = value;
			}
		}	

        public int AreaLeftMargin
		{
			get
			{
				return areaLeftMargin;
			}
			set
			{
				areaLeftMargin = value;
			}
		}	

        public int AreaRightMargin
		{
			get
			{
				return areaRightMargin;
			}
			set
			{
				areaRightMargin = value;
			}
		}	

		public int MaxItemWidth
		{
			get
			{
				return maxItemWidth;
			}
			set
			{
				maxItemWidth = value;
			}
		}	

		public int MinItemWidth
		{
			get
			{
				return minItemWidth;
			}
			set
			{
				minItemWidth = value;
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
		/// The three Is… flags are derived from accessibility on each read and have no setters;
		/// change them through Accessibility.
		/// </summary>
		public bool IsPublic
		{
			get
			{
				return accessibility == AlfaAccessibility.Public;
			}
		}

		public bool IsProtected
		{
			get
			{
				return accessibility == AlfaAccessibility.Protected;
			}
		}

		public bool IsPrivate
		{
			get
			{
				return accessibility == AlfaAccessibility.Private;
			}
		}

		
		/// <summary>
		/// Name is the sort key. Any argument that is not a TorlafenStyle throws on the cast, and a
		/// null argument throws when its name is read.
		/// </summary>
		public int CompareTo(Object anObj)
		{
			AlfaStyle style = (AlfaStyle)anObj;
			return name.CompareTo(style.name);
		}

		/// <summary>
		/// The style's name is its display text wherever ToString is used.
		/// </summary>
		public override string ToString()
		{
			return name;
		}

		// reconstitution from XML
		public void ReadXml (XmlReader reader) 
		{
			// Attributes are visited by index, so their order in the XML does not matter, and
			// names not listed in the switch fall to the default case and are ignored.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "BackColor":
						// A colour that ColorTranslator.FromHtml cannot parse is logged at debug
						// level and the field keeps its previous value, so one bad colour does not
						// stop the rest of the element from loading.
						try
						{
							backColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
						}
						break;
					case "GridColor":
						try
						{
							gridColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
						}
						break;
					case "HeaderColor":
						try
						{
							headerColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
						}
						break;
					case "ItemColor":
						try
						{
							itemColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
						}
						break;
					case "ItemAlterColor":
						try
						{
							itemAlterColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
						}
						break;
					case "ItemSelColor":
						try
						{
							itemSelColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
						}
						break;
					case "HelpHighlightColor":
						try
						{
							helpHighlightColor = ColorTranslator.FromHtml(reader.Value);
						}
						catch (Exception e)
						{
							LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
						}
						break;
					case "PanelHeight":
						// The integer attributes have no try block: text that XmlConvert.ToInt32
						// rejects, such as "28px", or a value beyond Int32 range, raises
						// FormatException or OverflowException out of ReadXml.
						panelHeight = XmlConvert.ToInt32(reader.Value);
						break;
					case "TextAreaHeight":
						textAreaHeight = XmlConvert.ToInt32(reader.Value);
						break;
					case "MaxItemWidth":
						maxItemWidth = XmlConvert.ToInt32(reader.Value);
						break;
					case "MinItemWidth":
						minItemWidth = XmlConvert.ToInt32(reader.Value);
						break;
                    case "AreaLeftMargin":
						areaLeftMargin = XmlConvert.ToInt32(reader.Value);
						break;
                    case "AreaRightMargin":
						areaRightMargin = XmlConvert.ToInt32(reader.Value);
						break;
					case "Accessibility":
						accessibility = AccessibilityUtils.Parse(reader.Value);
						break;
					case "Visibility":
						visibility = VisibilityUtils.Parse(reader.Value);
						break;
					default:
						break;
				}
			}
			// The last MoveToAttribute leaves the reader on an attribute node; moving back to the
			// element is needed before IsEmptyElement and Read give results for the element
			// itself.
			reader.MoveToElement();

			// A self-closing element has no children and no end tag, so reading on would consume
			// nodes that belong to the parent.
			if (reader.IsEmptyElement) return;

			// Only TextAttr and SelTextAttr children are loaded; the first EndElement node read
			// ends the loop and is taken as this style's end tag, so other children are expected
			// to be empty.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "TextAttr")
						textAttr.ReadXml(reader);
					if (reader.Name == "SelTextAttr")
						selTextAttr.ReadXml(reader);
					
				}
				else if (reader.NodeType == XmlNodeType.EndElement) {
					break;
				}
			}
			
		}

		// serialization to XML
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{			
			// Attribute names match the cases in ReadXml, so a written style reads back into the
			// same values; integers go through XmlConvert, so 28 is written as "28" whatever the
			// current culture.
			xmlWriter.WriteStartElement("AlfaStyle");
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("BackColor", ColorTranslator.ToHtml(backColor));
			xmlWriter.WriteAttributeString("GridColor", ColorTranslator.ToHtml(gridColor));
			xmlWriter.WriteAttributeString("HeaderColor", ColorTranslator.ToHtml(headerColor));
			xmlWriter.WriteAttributeString("ItemColor", ColorTranslator.ToHtml(itemColor));
			xmlWriter.WriteAttributeString("ItemAlterColor", ColorTranslator.ToHtml(itemAlterColor));
			xmlWriter.WriteAttributeString("ItemSelColor", ColorTranslator.ToHtml(itemSelColor));
			xmlWriter.WriteAttributeString("HelpHighlightColor", ColorTranslator.ToHtml(helpHighlightColor));
			xmlWriter.WriteAttributeString("PanelHeight", XmlConvert.ToString(panelHeight));
			xmlWriter.WriteAttributeString("TextAreaHeight", XmlConvert.ToString(textAreaHeight));
			xmlWriter.WriteAttributeString("MaxItemWidth", XmlConvert.ToString(maxItemWidth));
			xmlWriter.WriteAttributeString("MinItemWidth", XmlConvert.ToString(minItemWidth));
			xmlWriter.WriteAttributeString("AreaLeftMargin", XmlConvert.ToString(areaLeftMargin));
			xmlWriter.WriteAttributeString("AreaRightMargin", XmlConvert.ToString(areaRightMargin));
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
			// The two text attribute elements come after all attributes, since an XML writer
			// accepts no more attributes once a child element starts.
			textAttr.WriteXml(xmlWriter, "TextAttr");
			selTextAttr.WriteXml(xmlWriter, "SelTextAttr");
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Equality is by name only and uses ordinal, case-sensitive comparison; a style named
		/// "Default" equals both another style named "Default" and the plain string "Default", but
		/// not "default".
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is string) {
				return name.Equals(obj);
			}
			else if (obj is AlfaStyle) {
				AlfaStyle aStyle = (AlfaStyle)obj;
				return aStyle.name.Equals(name);
			}
			return false;
		}
		/// <summary>
		/// The hash comes from the name to stay consistent with Equals, so renaming a style changes
		/// its hash and it should not be renamed while it is a key in a hashed collection.
		/// </summary>
		public override int GetHashCode()
		{
			return name.GetHashCode();
		}
	}

	public class AlfaStyleArray : AlfaObjectArray
	{
		public AlfaStyleArray() : base(4) {}

		public AlfaStyleArray(int aSize) : base(aSize) {}

		/// <summary>
		/// The indexer hides the base one and casts on read, so an element of another type stored
		/// through the base class raises InvalidCastException here.
		/// </summary>
		public new AlfaStyle this[int index]
		{
			get
			{
				return (AlfaStyle) base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// Linear search with invariant, case-insensitive matching; the first match wins, so with
		/// duplicates only the earliest is found, and "default" finds a style named "Default".
		/// Returns null when nothing matches.
		/// </summary>
		public AlfaStyle FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaStyle style = (AlfaStyle) this[i];
				if (style.Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
					return style;
			}
			return null;
		}
	}

	// A class for storing all the styling information for a presentation
	public class AlfaStyleObject : AlfaObjectDef, IComparable, IIxviDexInfo
	{
		public const string XMLTAG = "AlfaStyleObject";

		public override string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// The guid starts empty and nothing here generates one. The copy constructor copies only
		/// the name and the styles, so a copy gets an empty guid and a fresh IxviDexInfo.
		/// </summary>
		protected string guid = "";
		protected IxviDexInfo techInfo = new IxviDexInfo(false, true);

		protected AlfaStyleArray styles = new AlfaStyleArray();

		public AlfaStyleObject()
		{
		}

		// Copy Constructor
		public AlfaStyleObject(AlfaStyleObject aStyleObj) : base()
		{
			// clone some fields
			name = aStyleObj.name;

			// Each style goes through the AlfaStyle copy constructor, so the copy owns separate
			// style objects that can be edited without touching the source.
			for (int i = 0; i < aStyleObj.styles.Count; i++) 
			{
				AlfaStyle style = new AlfaStyle(aStyleObj.styles[i]);
				styles.Add(style);
			}
		}

		public string Guid
		{
			get
			{
				return guid;
			}
			set
			{
				guid = value;
			}			
		}

		public AlfaStyleArray Styles
		{
			get
			{
				return styles;
			}
		}

		/// <summary>
		/// Sorts by name with culture-sensitive string comparison; an argument that is not an
		/// AlfaStyleObject raises InvalidCastException on the cast.
		/// </summary>
		public int CompareTo(Object anObj)
		{
			AlfaStyleObject styleObj = (AlfaStyleObject)anObj;
			return name.CompareTo(styleObj.name);
		}

		public override string ToString()
		{
			return name;
		}

		public IxviDexInfo TechInfo
		{
			get
			{
				return techInfo;
			}
			set
			{
				techInfo = value;
			}
		}

		// defines object attributes for technical audit
		public void ChangeTechInfo()
		{
			techInfo.ChangeTechInfo();
		}

		// reconstitution from XML
		public override void ReadXml (XmlReader reader) 
		{
			// Only Name and Guid are read from attributes; any other attribute is ignored.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
					name = reader.Value;
				else if (reader.Name == "Guid") 
					guid = reader.Value;
			}
			reader.MoveToElement();

			if (reader.IsEmptyElement) return;

			// Styles are appended to the existing list, which is not cleared first, so reading
			// into a filled object adds to it. IxviDexInfo and TorlafenStyle children may
			// come in either order.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					// AlfaStyle.ReadXml stops on the style's own end tag, or returns at once for a
					// self-closing tag, so the next Read here resumes after that style.
					if (reader.Name == "AlfaStyle")
					{
						AlfaStyle style = new AlfaStyle();
						style.ReadXml(reader);
						styles.Add(style);
					}
					if (reader.Name == "IxviDexInfo")
						techInfo.ReadXml(reader);
				}
				else if (reader.NodeType == XmlNodeType.EndElement) {
					break;
				}
			}
			
		}

		// serialization to XML
		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{			
			// The guid is written even when empty, and reading it back sets guid to the empty
			// string.
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Guid", guid);
			techInfo.WriteXml(xmlWriter);
			for (int i = 0; i < styles.Count; i++)
				styles[i].WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}


		/// <summary>
		/// Delegates to FindByName, so the lookup is case-insensitive and returns null for an
		/// unknown name.
		/// </summary>
		public AlfaStyle GetStyle(string aName)
		{
			return styles.FindByName(aName);
		}
	}
	

	public class AlfaStyleObjectArray : AlfaObjectArray
	{
		public AlfaStyleObjectArray() : base(4) {}

		public AlfaStyleObjectArray(int aSize) : base(aSize) {}

		public new AlfaStyleObject this[int index]
		{
			get
			{
				return (AlfaStyleObject) base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// Same case-insensitive, first-match linear search as AlfaStyleArray.FindByName, over
		/// style sets.
		/// </summary>
		public AlfaStyleObject FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaStyleObject def = (AlfaStyleObject) this[i];
				if (def.Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
					return def;
			}
			return null;
		}

		/// <summary>
		/// Matches with the Equals of each item's Reference, returning the first match or null.
		/// </summary>
		public AlfaStyleObject FindByReference(AlfaReference aRef)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaStyleObject aStyleObj = (AlfaStyleObject) this[i];
				if (aStyleObj.Reference.Equals(aRef)) 
					return aStyleObj;
			}
			return null;
		}
	}

	// A class holding startup command
	//
	public class AppLink
	{
		/// <summary>
		/// All link fields start as empty strings, so WriteXml always writes all five attributes,
		/// possibly with empty values.
		/// </summary>
		protected string caption = "";
		protected string module = "";
		protected string function = "";
		private string subFunction = "";
		private string explorer = "";

		public AppLink()
		{
		}

		public AppLink(AppLink anObj)
		{
			caption = anObj.caption;
			module = anObj.module;
			function = anObj.function;
			subFunction = anObj.subFunction;
			explorer = anObj.explorer;
		}

		public string Caption
		{
			get 
			{ 
				return caption;
			}
			set
			{
				caption = value;
			}
		}

		public string Module
		{
			get 
			{ 
				return module;
			}
			set
			{
				module = value;
			}
		}

		public string Function
		{
			get 
			{ 
				return function;
			}
			set
			{
				function = value;
			}
		}

		public string SubFunction
		{
			get 
			{ 
				return subFunction;
			}
			set
			{
				subFunction = value;
			}
		}

		public string Explorer
		{
			get 
			{ 
				return explorer;
			}
			set
			{
				explorer = value;
			}
		}

		// reconstitution from XML
		public void ReadXml (XmlReader reader) 
		{
			// Only attributes are read and the reader is left on the element itself, so the
			// caller's next Read moves past it; any child content is not consumed here.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Caption")
					caption = reader.Value;
				else if (reader.Name == "Module") 
					module = reader.Value;
				else if (reader.Name == "Function") 
					function = reader.Value;
				else if (reader.Name == "SubFunction") 
					subFunction = reader.Value;
				else if (reader.Name == "Explorer")
					explorer = reader.Value;
			}
			reader.MoveToElement();
		}

		// serialization to XML
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{			
			xmlWriter.WriteStartElement("AppLink");
			xmlWriter.WriteAttributeString("Caption", caption);
			xmlWriter.WriteAttributeString("Module", module);
			xmlWriter.WriteAttributeString("Function", function);
			xmlWriter.WriteAttributeString("SubFunction", subFunction);
			xmlWriter.WriteAttributeString("Explorer", explorer);
			xmlWriter.WriteEndElement();
		}
	}

	public class AppLinkArray : AlfaObjectArray
	{
		public AppLinkArray() : base(4) {}

		public AppLinkArray(int aSize) : base(aSize) {}

		public new AppLink this[int index]
		{
			get
			{
				return (AppLink) base[index];
			}
			set
			{
				base[index] = value;
			}
		}
	}

	public class AlfaSelectorDef : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaQueryScan
	{
		public const string XMLTAG = "AlfaSelectorDef";
		public const string LOOKAHEAD_XMLTAG = "LookaheadQuery";
		/// <summary>
		/// The view definition is not part of this object's XML; it keeps whatever value was
		/// assigned through ViewDef.
		/// </summary>
		private AlfaViewDef viewDef;
		public override string XmlElementTag { get { return XMLTAG; } }

		private string guid = "";
		private IxviDexInfo techInfo = new IxviDexInfo(true, true);
		private AlfaSelectorClassEntryArray classEntries = new AlfaSelectorClassEntryArray();
		private string caption = "";
		private bool bSortable = true;
		private string externalSource = "";
		private bool bHasClassSelector = true;
		private bool isSelector = true;
		/// <summary>
		/// Stored as a list, but serialised as one comma-separated attribute through ToCommaString
		/// and split back with the ',' constructor in ReadXml.
		/// </summary>
		private AlfaStrArray includedSelectors = new AlfaStrArray();
		private string lookaheadQuery = "";

		// constructor
		public AlfaSelectorDef()
		{
		}

		// Guid property
		public string Guid
		{
			get
			{
				return guid;
			}
			set
			{
				guid = value;
			}
		}

		// class entries
		public AlfaSelectorClassEntryArray ClassEntries
		{
			get
			{
				return classEntries;
			}
		}


		public AlfaStrArray IncludedSelectors
		{
			get
			{
				return includedSelectors;
			}
			set
			{
				includedSelectors = value;
			}
		}

		
		// class names
		public AlfaStrArray ClassNames
		{
			// Computed from the class entries on every read, so it reflects renames and additions
			// at once.
			get
			{
				return classEntries.GetClassNames();
			}
		}

		// view caption
		public string Caption
		{
			get
			{
				return caption;
			}
			set
			{
				caption = value;
			}
		}

		// view definition
		public AlfaViewDef ViewDef
		{
			get
			{
				return viewDef;
			}
			set
			{
				viewDef = value;
			}
		}

		// external source
		public string ExternalSource
		{
			get
			{
				return externalSource;
			}
			set
			{
				externalSource = value;
			}
		}

		public bool Sortable
		{
			get
			{
				return bSortable;
			}
			set
			{
				bSortable = value;
			}
		}

		public bool HasClassSelector
		{
			get
			{
				return bHasClassSelector;
			}
			set
			{
				bHasClassSelector = value;
			}
		}

		public bool IsSelector
		{
			get
			{
				return isSelector;
			}
			set
			{
				isSelector = value;
			}
		}

		public IxviDexInfo TechInfo
		{
			get
			{
				return techInfo;
			}
			set
			{
				techInfo = value;
			}
		}

		public string LookaheadQuery
		{
			get
			{
				return lookaheadQuery;
			}
			set
			{
				lookaheadQuery = value;
			}
		}

		// compares to another object, for sorting purposes
		// name is the sort key
		public int CompareTo(Object anObj)
		{
			// A bare string is compared directly with the name, so CompareTo("B") on a selector
			// named "A" returns a negative value; any other non-selector argument raises
			// InvalidCastException.
			if (anObj is string)
				return name.CompareTo(anObj);
			AlfaSelectorDef def = (AlfaSelectorDef)anObj;
			return name.CompareTo(def.name);
		}
		

		// reconstitution from XML
		public override void ReadXml (XmlReader xmlReader) 
		{

			// clean up class entries in case they are already loaded
			classEntries.Clear();
			
			// read the attributes
			string s;
			// GetAttribute does not move the reader, so no MoveToElement is needed before the
			// element checks below. An absent attribute leaves its field unchanged, except
			// TechComment, which is reset to "".
			s = xmlReader.GetAttribute("Name");
			if (s != null)
				name = s;
			s = xmlReader.GetAttribute("Guid");
			if (s != null)
				guid = s;
			s = xmlReader.GetAttribute("Accessibility");
			if (s != null)
				accessibility = AccessibilityUtils.Parse(s);
			s = xmlReader.GetAttribute("Visibility");
			if (s != null)
				visibility = VisibilityUtils.Parse(s);
			s = xmlReader.GetAttribute("Caption");
			if (s != null)
				caption = s;
			s = xmlReader.GetAttribute("Sortable");
			if (s != null) 
			{
				// XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; other text is logged
				// and Sortable keeps its previous value.
				try
				{
					bSortable = XmlConvert.ToBoolean(s);
				}
				catch (System.Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
				}
			}
			s = xmlReader.GetAttribute("HasClassSelector");
			if (s != null) 
			{
				try
				{
					bHasClassSelector = XmlConvert.ToBoolean(s);
				}
				catch (System.Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
				}			        
			}
			s = xmlReader.GetAttribute("ExternalSource"); 
			if (s != null) 
			{
				externalSource = s;					
			}			
			// the included selectors string
			s = xmlReader.GetAttribute("IncludedSelectors");
			if (s != null)
				includedSelectors = new AlfaStrArray(s,',');

			// read tech comment
			s = xmlReader.GetAttribute("TechComment");
			if (s != null)
				techComment = s;
			else
				techComment = "";

			// Returns before the loop for a self-closing element so that the parent's following
			// nodes are not consumed.
			if (xmlReader.IsEmptyElement) return;

			// read the elements
			while (xmlReader.Read())
			{

				// The loop ends only on an end tag named AlfaSelectorDef, so end tags of nested
				// elements such as LookaheadQuery or IxviDexInfo are passed over.
				if ((xmlReader.NodeType == XmlNodeType.EndElement) && (xmlReader.Name == XMLTAG))
					break;

				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "IxviDexInfo")
						techInfo.ReadXml(xmlReader);
					else if (xmlReader.Name == "AlfaSelectorClassEntry") 
					{
						AlfaSelectorClassEntry entry = new AlfaSelectorClassEntry();
						entry.ReadXml(xmlReader);
						// A view read inside a class entry gets this selector as its OwnerTag,
						// linking it back to the definition that holds it.
						if (entry.ViewDef != null)
						{
							entry.ViewDef.OwnerTag = this;
						}
						classEntries.Add(entry);
					} else if (xmlReader.Name == LOOKAHEAD_XMLTAG) {
						// ReadLookaheadQuery leaves the reader on the CDATA node; the following
						// EndElement of LookaheadQuery is then skipped by the name check above.
						lookaheadQuery = ReadLookaheadQuery(xmlReader);
					}
				}
			}
		}

		// serialization to XML
		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{			
			// The same attribute names are read back by ReadXml. TechComment is omitted when
			// empty, which ReadXml turns back into "".
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", name);
			xmlWriter.WriteAttributeString("Guid", guid);
			xmlWriter.WriteAttributeString("Caption", caption);
			xmlWriter.WriteAttributeString("Sortable", XmlConvert.ToString(bSortable));
			xmlWriter.WriteAttributeString("HasClassSelector", XmlConvert.ToString(bHasClassSelector));
			xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
			xmlWriter.WriteAttributeString("ExternalSource", externalSource);
			xmlWriter.WriteAttributeString("IncludedSelectors", includedSelectors.ToCommaString());
			if (techComment != "")
				xmlWriter.WriteAttributeString("TechComment", techComment);

			// The TechInfo setter accepts any value, including null, so the block is written only
			// when present.
			if (techInfo != null)
				techInfo.WriteXml(xmlWriter);

			for (int i = 0; i < classEntries.Count; i++)
				classEntries[i].WriteXml(xmlWriter); 

			// The lookahead element is written only when non-empty. ReadXml does not reset
			// lookaheadQuery when the element is absent, so reading into an existing object keeps
			// its old query.
			if (!string.IsNullOrEmpty(lookaheadQuery))
				WriteLookaheadQuery(xmlWriter, lookaheadQuery);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Renames every entry whose class name matches exactly (ordinal, case-sensitive) and
		/// returns true if at least one changed.
		/// </summary>
		public bool RenameClass(string anOldName, string aNewName)
		{
			bool found = false;
			for (int i=0;i<classEntries.Count;i++)
			{
				AlfaSelectorClassEntry entry = classEntries[i];
				if (entry.ClassName.Equals(anOldName))
				{
					entry.ClassName = aNewName;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Builds a tree rooted at this selector: an optional lookahead query node first, then each
		/// class entry's scan result that is neither null nor empty.
		/// </summary>
		public QueryInfoObject ScanForQueries()
		{
			var result = new QueryInfoObject();
			result.Name = name;
			result.Owner = this;

			if (lookaheadQuery != "") {
				var lookaheadQueryInfo = new QueryInfo();
				lookaheadQueryInfo.Owner = this;
				lookaheadQueryInfo.Name = result.Name;
				// For a selector named "Orders" the caption becomes "Orders (Lookahead Query)",
				// while Name stays "Orders".
				lookaheadQueryInfo.Caption = result.Name + " (Lookahead Query)";
				lookaheadQueryInfo.Query = lookaheadQuery;
				result.AddChildInfo(lookaheadQueryInfo);
			}

			for (int i = 0; i < ClassEntries.Count; i++) {
				QueryInfoObject scanResult = ClassEntries[i].ScanForQueries();
				if (! QueryInfoObject.IsNullOrEmpty(scanResult))
					result.AddChildInfo(scanResult);
			}

			return result;
		}

		public static AlfaViewDef CreateDefaultSelectorViewDef()
		{
			// The default view is 900 by 700 with one selector presentation control docked to fill
			// it.
			AlfaViewDef viewDef = new AlfaViewDef() { Width = 900, Height=700};
			AlfaControlDef controlDef = new AlfaControlDef();
			controlDef.Name = "Selector";
			controlDef.Type = "Presentation";
			controlDef.SubType = "Selector";
			controlDef.Dock = "Fill";
			viewDef.Controls.Add(controlDef);

			return viewDef;
		}

		/// <summary>
		/// Returns the value of the first CDATA node inside the element; plain text nodes are
		/// skipped, and an end tag before any CDATA, an empty element or the end of input gives "".
		/// </summary>
		public static string ReadLookaheadQuery(XmlReader xmlReader) {
			if (xmlReader.IsEmptyElement) return "";

			while (xmlReader.Read()) {
				switch (xmlReader.NodeType) {
					case XmlNodeType.CDATA:
						return xmlReader.Value;
					case XmlNodeType.EndElement:
						return "";
				}
			}
			return "";
		}

		/// <summary>
		/// The element is always written, and CDATA only for a non-empty query, so an empty query
		/// produces an empty LookaheadQuery element that reads back as "".
		/// </summary>
		public static void WriteLookaheadQuery(AlfaXmlWriter xmlWriter, string aLookaheadQuery) {
			xmlWriter.WriteStartElement(LOOKAHEAD_XMLTAG);
			if (!string.IsNullOrEmpty(aLookaheadQuery))
				xmlWriter.WriteCData(aLookaheadQuery);
			xmlWriter.WriteEndElement();
		}

		public AlfaSelectorClassEntry CreateClassEntry(string aClassName, bool aShowInComboBox)
		{
			// The new entry is appended to ClassEntries and also returned so the caller can set
			// further options on it.
			var newClassEntry = new AlfaSelectorClassEntry(aClassName);
			newClassEntry.ShowInComboBox = aShowInComboBox;
			ClassEntries.Add(newClassEntry);
			return newClassEntry;
		}

		/// <summary>
		/// Sets ShowInComboBox to true only for entries whose class name is in the given set, using
		/// exact case-sensitive matching; with ["A", "B"], an entry for "a" is switched off.
		/// ToHashSet raises ArgumentNullException on a null sequence.
		/// </summary>
		public void UpdateShowInCombo(IEnumerable<string> sClassNames) {
			if (ClassEntries is not null) {
				var allowedClasses = sClassNames.ToHashSet();
				foreach (AlfaSelectorClassEntry entry in ClassEntries) {
					entry.ShowInComboBox = allowedClasses.Contains(entry.ClassName);
				}
			}
		}

		/// <summary>
		/// Gives every class entry's view a new name through the single-entry overload.
		/// </summary>
		public void RenameView()
		{
			for (int i=0;i<ClassEntries.Count;i++)
				RenameView(ClassEntries[i]);
		}

		public void RenameView(AlfaSelectorClassEntry anEntry)
		{
			if ((anEntry.ViewDef != null))
			{
				// The view takes a fresh name from AlfaGuid.New(), ViewName is updated to match,
				// and the first PO control is renamed "PO_" plus that name.
				anEntry.ViewDef.Name = AlfaGuid.New();
				anEntry.ViewName = anEntry.ViewDef.Name;
				// also set the PO name if any
				var poCtrl = anEntry.ViewDef.GetFirstPOControl();
				if (poCtrl != null)
					poCtrl.Name = "PO_"+anEntry.ViewDef.Name;
			}
		}
	}

	/// <summary>
	/// Built on List rather than AlfaObjectArray, so Find is available; its name lookup uses
	/// ordinal, case-sensitive matching, unlike the case-insensitive lookups of the style arrays.
	/// </summary>
	public class AlfaSelectorDefArray : List<AlfaSelectorDef>
	{
		public AlfaSelectorDefArray() : base(4) { }

		public AlfaSelectorDefArray(int aSize) : base(aSize) { }

		public AlfaSelectorDef FindByName(string aName)
		{
			// List.Find returns null when no selector matches, and the first match when several
			// share a name.
			return Find(sel => sel.Name.Equals(aName));
		}

		public AlfaSelectorDef FindByReference(AlfaReference aRef) 
		{
			return Find(sel => sel.Reference.Equals(aRef));
		}

		/// <summary>
		/// Checks by name with the same case-sensitive match; List.Contains for a
		/// TorlafenSelectorDef is still available.
		/// </summary>
		public bool Contains(string aName) 
		{
			// Contains("orders") is false when only "Orders" is stored.
			return FindByName(aName) != null;
		}
	}


}
