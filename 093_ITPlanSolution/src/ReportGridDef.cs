/*
 * Holds the definitions behind a grid report: a base item with layout, colour and text settings
 * and a tree of child item definitions, an item that adds a class name, format, picture and
 * queries, and a cell that adds a rectangle, caption, colour and indicator rules and a connections
 * query. Loading always goes through ReadXml, which calls Reset, then passes each attribute
 * through the virtual ReadAttribute chain (base first, then subclass), then reads child elements
 * until the element's end tag. WriteXml mirrors this: start element, the WriteAttributes chain,
 * then children. EnumerateDefs, GetAllItems and the name rescans walk the same item tree
 * depth-first, and the rescans share one hashtable of names across a whole walk.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	//---------------------------
	public class GridReportItemBaseDef : INameable
	{
		/// <summary>
		/// An empty name marks the definition as unnamed, and the name rescans then fill it in from
		/// a prefix.
		/// </summary>
		protected string name = "";
		protected TreeExpandDirection direction;

		protected Color backColor = Color.Empty;
		protected Color foreColor = Color.Empty;
		protected Color borderColor = Color.Empty;
		protected int lineCount = 4;
		protected Size itemSpacing = new Size(2, 2);
		protected Rectangle itemPadding = Rectangle.FromLTRB(2, 2, 2, 2);
		protected ItemLayoutType itemLayoutType = ItemLayoutType.Vertical;
		protected bool bEqualWidth = true;
		protected bool bEqualHeight = true;
		/// <summary>
		/// Starts at -1,-1, which Reset and the ItemSize parse fallback both use too; Width and
		/// Height read and write the two halves of this field.
		/// </summary>
		protected Size itemSize = new Size(-1, -1);

		protected bool bShowClassIcon = true;
		protected bool bShowIndicator = true;
		protected bool bRounded;
		protected HorizontalAlignment horAlign = HorizontalAlignment.Center;
		protected VerticalAlignment verAlign = VerticalAlignment.Center;

		/// <summary>
		/// Child definitions form the item tree; the typed indexer casts every entry to
		/// GridReportItemDef, and each child is written as a nested element.
		/// </summary>
		protected GridReportItemDefArray items = new GridReportItemDefArray();

		/// <summary>
		/// A null value is what IsDefault counts as default and what WriteXml skips, so only
		/// attributes created explicitly are saved.
		/// </summary>
		protected TextAttributes textAttr;	// doesn't use default, because it is inheritable
		/// <summary>
		/// Stays -1 until EnumerateDefs hands out a number.
		/// </summary>
		protected int numId = -1;
		//---------------------------
		private static TextAttributes defTextAttr;
		/// <summary>
		/// Lazily builds one shared instance on first access, and every caller gets that same
		/// object, so changing it changes the baseline for TextAttrDesign, IsDefault and every
		/// TextAttributes element read later.
		/// </summary>
		public static TextAttributes DefTextAttr
		{
			get
			{
				if (defTextAttr == null)
				{
					defTextAttr = new TextAttributes();
					defTextAttr.Name = "Arial";
					defTextAttr.Size = 8;
					defTextAttr.Style = FontStyle.Regular;
					defTextAttr.Color = Color.Empty;	// inherit
					defTextAttr.HorAlign = HorAlignment.Left;
					defTextAttr.VerAlign = VerAlignment.Center;
					defTextAttr.Orientation = TextOrientation.LeftToRight;
					defTextAttr.WordWrap = true;
				}
				return defTextAttr;
			}
		}
		//---------------------------
		public GridReportItemBaseDef()
		{
		}
		//---------------------------
		private bool bShowMultipleIndicators;
		private IndicatorFillPolicy fillPolicy;
		private string shapeTemplate = "";


		public string ShapeTemplate
		{
			get { return shapeTemplate; }
			set { shapeTemplate = value; }
		}


		public IndicatorFillPolicy FillPolicy
		{
			get { return fillPolicy; }
			set { fillPolicy = value; }
		}

		public bool ShowMultipleIndicators
		{
			get { return bShowMultipleIndicators; }
			set { bShowMultipleIndicators = value; }
		}

		//---------------------------
		public string Name { get { return name; } set { name = value; } }
		public HorizontalAlignment HorAlign { get { return horAlign; } set { horAlign = value; } }
		public VerticalAlignment VerAlign { get { return verAlign; } set { verAlign = value; } }
		public int NumId { get { return numId; } set { numId = value; } }
		//---------------------------
		public TextAttributes TextAttr { get { return textAttr; } set { textAttr = value; } }
		/// <summary>
		/// These write into the itemSize field directly; changing the Size returned by ItemSize
		/// would only change a copy, because Size is a struct.
		/// </summary>
		public int Width { get { return itemSize.Width; } set { itemSize.Width = value; } }
		public int Height { get { return itemSize.Height; } set { itemSize.Height = value; } }
		public Color BackColor { get { return backColor; } set { backColor = value; } }
		public Color ForeColor { get { return foreColor; } set { foreColor = value; } }
		public Color BorderColor { get { return borderColor; } set { borderColor = value; } }
		public int LineCount { get { return lineCount; } set { lineCount = value; } }
		public Rectangle ItemPadding { get { return itemPadding; } set { itemPadding = value; } }
		public Size ItemSpacing { get { return itemSpacing; } set { itemSpacing = value; } }
		public bool EqualWidth { get { return bEqualWidth; } set { bEqualWidth = value; } }
		public bool EqualHeight { get { return bEqualHeight; } set { bEqualHeight = value; } }
		public ItemLayoutType ItemLayoutType { get { return itemLayoutType; } set { itemLayoutType = value; } }
		public TreeExpandDirection Direction { get { return direction; } set { direction = value; } }
		public Size ItemSize { get { return itemSize; } set { itemSize = value; } }
		//---------------------------
		public GridReportItemDefArray Items { get { return items; } }
		public bool ShowClassIcon { get { return bShowClassIcon; } set { bShowClassIcon = value; } }
		public bool ShowIndicator { get { return bShowIndicator; } set { bShowIndicator = value; } }
		public bool Rounded { get { return bRounded; } set { bRounded = value; } }
		//---------------------------
		public MarginsDesign ItemPaddingDesign
		{
			// Each access returns a new wrapper built from this object and the property name as a
			// string.
			get { return new MarginsDesign(this, "ItemPadding"); }
		}
		//---------------------------
		public SizeDesign ItemSpacingDesign
		{
			get { return new SizeDesign(this, "ItemSpacing"); }
		}
		//---------------------------
		public SizeDesign ItemSizeDesign
		{
			get { return new SizeDesign(this, "ItemSize"); }
		}
		//---------------------------
		public TextAttributes TextAttrDesign
		{
			get
			{
				// The first access creates a private copy seeded from DefTextAttr, so merely
				// opening it for editing makes textAttr non-null, and WriteXml will then write a
				// TextAttributes element.
				if (textAttr == null)
				{
					textAttr = new TextAttributes();
					textAttr.Set(DefTextAttr);
				}
				return textAttr;
			}
		}
		//---------------------------
		public void EnumerateDefs(ref int anId)
		{
			// Numbers in pre-order: with anId 0, a root whose first child has one child and whose
			// second child has none gets 0, then 1, 2 and 3, and anId is left at 4 for the caller.
			numId = anId++;
			for (int i = 0; i < items.Count; i++)
				items[i].EnumerateDefs(ref anId);
		}

		//---------------------------
		public virtual void Reset()
		{
			// ReadXml calls this before parsing, so a loaded definition starts from these values
			// and not from the field initializers; ItemLayoutType becomes None here instead of
			// Vertical, and Rounded becomes true instead of false.
			name = "";

			items.Clear();

			backColor = Color.Empty;
			foreColor = Color.Empty;
			borderColor = Color.Empty;
			horAlign = HorizontalAlignment.Center;
			verAlign = VerticalAlignment.Center;
			lineCount = 4;
			itemSpacing = new Size(2, 2);
			itemPadding = Rectangle.FromLTRB(2, 2, 2, 2);
			itemLayoutType = ItemLayoutType.None;
			bEqualWidth = true;
			bEqualHeight = true;
			itemSize = new Size(-1, -1);
			direction = TreeExpandDirection.None;
			textAttr = null;
			bShowClassIcon = true;
			bShowIndicator = true;
			bRounded = true;
			bShowMultipleIndicators = false;
			shapeTemplate = "";
		}
		//---------------------------
		protected virtual void ReadAttribute(XmlReader reader)
		{
			// Called once per attribute while the reader sits on that attribute; names it does not
			// know fall through, so subclasses can handle them after calling this base version.
			switch (reader.Name)
			{
				case "Name":
					name = reader.Value;
					break;

				case "BackColor":
					// Any value that fails to parse is swallowed, and the field keeps the value
					// Reset gave it.
					try { backColor = AlfaColorTranslator.FromHtml(reader.Value); }
					catch {}
					break;

				case "ForeColor":
					try { foreColor = AlfaColorTranslator.FromHtml(reader.Value); }
					catch {}
					break;

				case "BorderColor":
					try { borderColor = AlfaColorTranslator.FromHtml(reader.Value); }
					catch {}
					break;

				case "LineCount":
					try { lineCount = XmlConvert.ToInt32(reader.Value); }
					catch {}
					break;

				case "ItemSpacing":
					// ParseSize receives the same 2,2 default that Reset uses.
					itemSpacing = AttributeManager.ParseSize(reader.Value, new Size(2, 2));
					break;

				case "ItemPadding":
					itemPadding = AttributeManager.ParseEdgeRectangle(reader.Value, Rectangle.FromLTRB(2, 2, 2, 2));
					break;

				case "ItemLayoutType":
					// Assigns through the property, which sets the same field as a direct
					// assignment would.
					try { ItemLayoutType = (ItemLayoutType)Enum.Parse(typeof(ItemLayoutType), reader.Value); }
					catch {}
					break;

				case "EqualWidth":
					try { bEqualWidth = XmlConvert.ToBoolean(reader.Value); }
					catch {}
					break;

				case "EqualHeight":
					try { bEqualHeight = XmlConvert.ToBoolean(reader.Value); }
					catch {}
					break;

				case "Width":
					// Width and Height are separate attributes that also set itemSize;
					// WriteAttributes saves only the combined ItemSize form, so these are accepted
					// on read only.
					try { itemSize.Width = XmlConvert.ToInt32(reader.Value); }
					catch {}
					break;

				case "Height":
					try { itemSize.Height = XmlConvert.ToInt32(reader.Value); }
					catch {}
					break;

				case "ItemSize":
					itemSize = AttributeManager.ParseSize(reader.Value, new Size(-1, -1));
					break;

				case "Direction":						
					try { direction = (TreeExpandDirection)Enum.Parse(typeof(TreeExpandDirection), reader.Value); }
					catch {}
					break;

				case "Rounded":
					try { bRounded = XmlConvert.ToBoolean(reader.Value); }
					catch {}
					break;

				case "ShowClassIcon":
					try { bShowClassIcon = XmlConvert.ToBoolean(reader.Value); }
					catch {}
					break;

				case "ShowIndicator":
					try { bShowIndicator = XmlConvert.ToBoolean(reader.Value); }
					catch {}
					break;

				case "HorAlign":
					try { horAlign = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), reader.Value); }
					catch {}
					break;

				case "VerAlign":
					try { verAlign = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), reader.Value); }
					catch {}
					break;

				case "ShowMultipleIndicators":
					try { bShowMultipleIndicators = XmlConvert.ToBoolean(reader.Value); }
					catch {}
					break;
				case "ShapeTemplate":
					shapeTemplate = reader.Value;
					break;
			}
		}

		protected virtual void WriteAttributes(AlfaXmlWriter xmlWriter)
		{
			// Colours are written only when set, and on read a missing colour stays Empty from
			// Reset, so an unset colour survives a save and reload.
			xmlWriter.WriteAttributeString("Name", name);
			if (backColor != Color.Empty)
				xmlWriter.WriteAttributeString("BackColor", AlfaColorTranslator.ToHtml(backColor));
			if (foreColor != Color.Empty)
				xmlWriter.WriteAttributeString("ForeColor", AlfaColorTranslator.ToHtml(foreColor));
			if (borderColor != Color.Empty)
				xmlWriter.WriteAttributeString("BorderColor", AlfaColorTranslator.ToHtml(borderColor));
			xmlWriter.WriteAttributeString("LineCount", XmlConvert.ToString(lineCount));
			// Sizes are written as "width, height", and padding as "left, top, right, bottom", the
			// order of the edge fields.
			xmlWriter.WriteAttributeString("ItemSpacing", XmlConvert.ToString(itemSpacing.Width) + ", " + XmlConvert.ToString(itemSpacing.Height));
			xmlWriter.WriteAttributeString("ItemPadding", XmlConvert.ToString(itemPadding.Left) + ", " + XmlConvert.ToString(itemPadding.Top) + ", " + XmlConvert.ToString(itemPadding.Right) + ", " + XmlConvert.ToString(itemPadding.Bottom));
			xmlWriter.WriteAttributeString("ItemSize", XmlConvert.ToString(itemSize.Width) + ", " + XmlConvert.ToString(itemSize.Height));
			xmlWriter.WriteAttributeString("ItemLayoutType", itemLayoutType.ToString());
			xmlWriter.WriteAttributeString("EqualWidth", XmlConvert.ToString(bEqualWidth));
			xmlWriter.WriteAttributeString("EqualHeight", XmlConvert.ToString(bEqualHeight));
			xmlWriter.WriteAttributeString("Direction", direction.ToString());
			xmlWriter.WriteAttributeString("Rounded", XmlConvert.ToString(bRounded));
			xmlWriter.WriteAttributeString("ShowClassIcon", XmlConvert.ToString(bShowClassIcon));
			xmlWriter.WriteAttributeString("ShowIndicator", XmlConvert.ToString(bShowIndicator));
			xmlWriter.WriteAttributeString("HorAlign", horAlign.ToString());
			xmlWriter.WriteAttributeString("VerAlign", verAlign.ToString());
			// This flag is written only when true, because a missing attribute already reads back
			// as false after Reset.
			if (bShowMultipleIndicators)
				xmlWriter.WriteAttributeString("ShowMultipleIndicators", XmlConvert.ToString(bShowMultipleIndicators));
			if (shapeTemplate != "")
				xmlWriter.WriteAttributeString("ShapeTemplate", shapeTemplate);
		}

		//---------------------------
		public bool IsDefault(TextAttributes aTextAttr)
		{
			// Null counts as default. Otherwise all eight properties must equal those of
			// DefTextAttr; any single difference returns false.
			if (aTextAttr == null) return true;
			TextAttributes defAttr = DefTextAttr;
			if ((aTextAttr.Name == defAttr.Name) &&
				(aTextAttr.Size == defAttr.Size) &&
				(aTextAttr.Style == defAttr.Style) &&
				(aTextAttr.Color == defAttr.Color) &&
				(aTextAttr.HorAlign == defAttr.HorAlign) &&
				(aTextAttr.VerAlign == defAttr.VerAlign) &&
				(aTextAttr.Orientation == defAttr.Orientation) &&
				(aTextAttr.WordWrap == defAttr.WordWrap))
				return true;
			return false;
		}
		//---------------------------
		public void GetAllItems(GridReportItemDefArray anArray)
		{
			// Appends this definition before its descendants, so the array comes out in the same
			// pre-order that EnumerateDefs uses for numbering.
			anArray.Add(this);
			for (int i = 0; i < items.Count; i++)
				items[i].GetAllItems(anArray);
		}
		//---------------------------
		public void RescanLevelNames(Hashtable nameHash)
		{
			// For each child, a set name is recorded in the shared hash, and an empty name is
			// replaced with a unique one built from this definition's name plus a dot. The child
			// is then scanned in turn.
			for (int i = 0; i < items.Count; i++)
			{
				GridReportItemBaseDef itemDef = items[i];
				if (itemDef.Name != "")
				{
					// Both the key and the value are the name; a second child with the same name
					// just overwrites the entry and is not renamed.
					nameHash[itemDef.Name] = itemDef.Name;
				}
				else
				{
					// For a parent named "Item 2.1", the prefix passed is "Item 2.1.", and
					// GetUniqueName builds the new name from that prefix and the hash.
					itemDef.Name = GridReportDef.GetUniqueName(nameHash, name + ".");
				}

				// Recursion comes after naming, so the grandchildren's prefix uses the name this
				// child has just received.
				itemDef.RescanLevelNames(nameHash);
			}
		}

	}

	public class GridReportConnectionsQueryDef : ReportQueryDefBase
	{
		/// <summary>
		/// The cell's ReadXml matches child elements against this tag to build its connections
		/// query.
		/// </summary>
		public const string XMLTAG = "GridReportConnectionsQueryDef";

		public override string XmlElementTag
		{
			get { return XMLTAG; }
		}
	}

	//---------------------------
	public class GridReportItemDef : GridReportItemBaseDef, IAlfaXmlSerializable
	{
		public const string XMLTAG = "GridReportItemDef";

		public string XmlElementTag
		{
			get { return XMLTAG; }
		}

		/// <summary>
		/// DefAttributes has the value 2, and ToString checks it to show the "Unknown class" text
		/// for an unnamed entry.
		/// </summary>
		public enum ItemDesignType
		{
			 Item = 1,
			 DefAttributes
		}

		private string className = "";
		private string format = "";
		private string picture = "";
		/// <summary>
		/// Filled with ReportQueryDef objects by ReadXml, and cast back to that type when written.
		/// </summary>
		private NameableObjectArray queries = new NameableObjectArray();

		private ItemDesignType designType = ItemDesignType.Item;

		//---------------------------
		public GridReportItemDef()
		{
		}
		//---------------------------
		public ItemDesignType DesignType
		{
			get {return designType;}
			set {designType = value;}
		}
		//---------------------------
		public string ClassName { get {return className;} set {className = value;} }
		public string Format { get {return format;} set {format = value;} }
		public string Picture { get {return picture;} set {picture = value;} }
		public NameableObjectArray Queries { get {return queries;} }
		//---------------------------
		public override void Reset()
		{
			base.Reset();
			className = "";
			format = "";
			picture = "";
			queries.Clear();
		}
		//---------------------------
		protected override void ReadAttribute(XmlReader reader)
		{
			// The base switch runs first, so the base attributes are set before this class's own
			// cases.
			base.ReadAttribute
				(reader);
			switch (reader.Name)
			{
				case "ClassName":	className = reader.Value; break;
				case "Format":  format = reader.Value; break;
				case "Picture": picture = reader.Value; break;
			}
		}
		//---------------------------
		public void ReadXml(XmlReader reader)
		{
			// Reset clears the children and queries, so reading into an existing object replaces
			// its contents instead of adding to them.
			Reset();
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				ReadAttribute(reader);
			}
			reader.MoveToElement();
			// A self-closing element has no end tag; reading on would consume nodes that belong to
			// the parent.
			if (reader.IsEmptyElement) return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:	// The node is an element.
						// A nested item reads itself recursively and returns on its own end tag,
						// so this loop goes on with the next sibling.
						if (reader.Name == XMLTAG)
						{
							GridReportItemDef item = new GridReportItemDef();
							item.ReadXml(reader);
							items.Add(item);
						}
						if (reader.Name == "Query")
						{
							ReportQueryDef query = new ReportQueryDef();
							query.ReadXml(reader);
							queries.Add(query);
						}
						if (reader.Name == "TextAttributes")
						{
							// The attributes are seeded from DefTextAttr before reading, so any
							// setting missing from the element keeps its default value.
							textAttr = new TextAttributes();
							textAttr.Set(DefTextAttr);
							textAttr.ReadXml(reader);
						}
						break;

					// The first end tag reached at this level closes this item, and control goes
					// back to the parent's loop.
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		//---------------------------
		protected override void WriteAttributes(AlfaXmlWriter xmlWriter)
		{
			base.WriteAttributes(xmlWriter);
			if (!string.IsNullOrEmpty(className))
				xmlWriter.WriteAttributeString("ClassName", className);
			if (!string.IsNullOrEmpty(format))
				xmlWriter.WriteAttributeString("Format", format);
			if (!string.IsNullOrEmpty(picture))
				xmlWriter.WriteAttributeString("Picture", picture);
		}
		//---------------------------
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// Children are written before queries, and queries before text attributes; ReadXml
			// accepts them in any order.
			xmlWriter.WriteStartElement(XMLTAG);
			WriteAttributes(xmlWriter);
			for (int i = 0; i < items.Count; i++)
				items[i].WriteXml(xmlWriter);
			for (int i = 0; i < queries.Count; i++)
				((ReportQueryDef)queries[i]).WriteXml(xmlWriter);
			if (textAttr != null)
				textAttr.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
		//---------------------------
		public override string ToString()
		{
			// Falls back from name to class name, and then to the translated "Unknown class" for
			// DefAttributes entries or to the type name otherwise.
			string str = name;
			if (str == "")
				str = className;

			if (str == "")
			{
				if (designType == ItemDesignType.DefAttributes)
					return SolTr.Translate("Unknown class");
				else
					str = base.ToString();
			}
			return str;
		}
		//---------------------------
	}

	//---------------------------
	public class GridReportItemDefArray : NameableObjectArray
	{
		//---------------------------
		public GridReportItemDefArray() : base(4)
		{
		}
		//---------------------------
		public GridReportItemDefArray(int aSize) : base(aSize)
		{
		}
		//---------------------------
		public new GridReportItemDef this[int index]
		{
			// Hides the base indexer with a cast, so an entry of any other type throws
			// InvalidCastException when read.
			get { return (GridReportItemDef)base[index]; }
			set { base[index] = value; }
		}
		//---------------------------
		public GridReportItemDef FindByName(string aName)
		{
			// Linear search that returns the first match, or null when none matches.
			for (int i = 0; i < Count; i++)
				if (this[i].Name == aName) return this[i];
			return null;
		}
		//---------------------------
		public GridReportItemDef FindByClassName(string aClassName)
		{
			for (int i = 0; i < Count; i++)
				if (this[i].ClassName == aClassName) return this[i];
			return null;
		}
		//---------------------------
	}
	//---------------------------
	public class GridReportCellDef : GridReportItemBaseDef, IAlfaXmlSerializable
	{
		public const string XMLTAG = "GridReportCellDef";
		public string XmlElementTag
		{
			get { return XMLTAG; }
		}
		/// <summary>
		/// Starts as an empty query definition; ReadXml replaces it when a matching child element
		/// is present, and WriteXml writes it only if it has a query.
		/// </summary>
		public GridReportConnectionsQueryDef CellItemsConnectionsQueryDef { get; set; } = new GridReportConnectionsQueryDef();

		/// <summary>
		/// Static field initializers run before any instance is built, so defRectangle is already
		/// 0,0,1,1 when this instance initializer reads it.
		/// </summary>
		private Rectangle rect = defRectangle;
		private CellLayoutType layoutType = CellLayoutType.None;
		private bool autoFit = true;
		private Color treeColor = Color.Empty;
		private float treeFontHeight = 8;
		private int captionHeight = 10;
		private string caption = "";
		private NameableObjectArray colorRules = new NameableObjectArray();
		private NameableObjectArray indicatorRules = new NameableObjectArray();

		//---------------------------
		public GridReportCellDef()
		{
		}
		//---------------------------
		public Rectangle Rectangle { get {return rect;} set {rect = value;} }
		public CellLayoutType LayoutType { get {return layoutType;} set {layoutType = value;} }
		public bool AutoFit { get {return autoFit;} set {autoFit = value;} }
		public Color TreeColor { get {return treeColor;} set {treeColor = value;} }
		public float TreeFontHeight { get {return treeFontHeight;} set {treeFontHeight = value;} }
		public int CaptionHeight { get {return captionHeight;} set {captionHeight = value;} }
		public string Caption { get {return caption;} set {caption = value;} }
		public NameableObjectArray ColorRules { get {return colorRules;} }
		public NameableObjectArray IndicatorRules { get {return indicatorRules;} }
		//---------------------------
		public RectangleDesign RectangleDesign
		{
			get
			{
				return new RectangleDesign(this, "Rectangle");
			}
		}
		//---------------------------
		public override void Reset()
		{
			base.Reset();
			rect = defRectangle;
			layoutType = CellLayoutType.None;
			autoFit = true;
			treeColor = Color.Empty;
			treeFontHeight = 8;
			captionHeight = 10;
			caption = "";
			colorRules.Clear();
			indicatorRules.Clear();
		}
		//---------------------------
		protected override void ReadAttribute(XmlReader reader)
		{
			// The base handles Width and Height first, so on a cell those attributes set both the
			// item size and the rectangle's width or height.
			base.ReadAttribute(reader);
			switch (reader.Name)
			{
				case "Rectangle":
					// The whole rectangle falls back to defRectangle; X, Y, Width and Height below
					// change single parts of it.
					rect = AttributeManager.ParseRectangle(reader.Value, defRectangle);
					break;

				case "X":
					try { rect.X = XmlConvert.ToInt32(reader.Value); }
					catch {}
					break;

				case "Y":
					try { rect.Y = XmlConvert.ToInt32(reader.Value); }
					catch {}
					break;

				case "Width":
					try { rect.Width = XmlConvert.ToInt32(reader.Value); }
					catch {}
					break;

				case "Height":
					try { rect.Height = XmlConvert.ToInt32(reader.Value); }
					catch {}
					break;

				case "LayoutType":
					try {layoutType = (CellLayoutType)Enum.Parse(typeof(CellLayoutType), reader.Value); }
					catch {}
					break;

				case "AutoFit":
					try { autoFit = XmlConvert.ToBoolean(reader.Value); }
					catch {}
					break;

				case "TreeColor":
					try { treeColor = AlfaColorTranslator.FromHtml(reader.Value); }
					catch {}
					break;

				case "TreeFontHeight":
					try { treeFontHeight = XmlConvert.ToSingle(reader.Value); }
					catch {}
					break;

				case "CaptionHeight":
					try { captionHeight = XmlConvert.ToInt32(reader.Value); }
					catch {}
					break;

				case "Caption":
					caption = reader.Value;
					break;
			}
		}
		//---------------------------
		public void ReadXml(XmlReader reader)
		{
			// Same reading pattern as the item's ReadXml, but the child tags are matched in an
			// else-if chain; colour and indicator rules are added to the lists that Reset emptied.
			Reset();
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				ReadAttribute(reader);
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:	// The node is an element.
						if (reader.Name == GridReportItemDef.XMLTAG)
						{
							GridReportItemDef item = new GridReportItemDef();
							item.ReadXml(reader);
							items.Add(item);
						}
						else if (reader.Name == "ColorRule")
						{
							ReportColorRule rule = new ReportColorRule();
							rule.ReadXml(reader);
							colorRules.Add(rule);
						}
						else if (reader.Name == "IndicatorRule")
						{
							ReportIndicatorRule rule = new ReportIndicatorRule();
							rule.ReadXml(reader);
							indicatorRules.Add(rule);
						}
						else if (reader.Name == GridReportConnectionsQueryDef.XMLTAG)
						{
							GridReportConnectionsQueryDef conQuery = new GridReportConnectionsQueryDef();
							conQuery.ReadXml(reader);
							// A later connections element replaces an earlier one, so only the
							// last one read is kept.
							CellItemsConnectionsQueryDef = conQuery;
						}
						break;

					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		//---------------------------
		protected override void WriteAttributes(AlfaXmlWriter xmlWriter)
		{
			base.WriteAttributes(xmlWriter);
			// The default 0,0,1,1 rectangle is left out, and a reload gets it back from Reset.
			if (rect != defRectangle)
				xmlWriter.WriteAttributeString("Rectangle", XmlConvert.ToString(rect.X) + ", " + XmlConvert.ToString(rect.Y) + ", " + XmlConvert.ToString(rect.Width) + ", " + XmlConvert.ToString(rect.Height));
			xmlWriter.WriteAttributeString("LayoutType", layoutType.ToString());
			xmlWriter.WriteAttributeString("AutoFit", XmlConvert.ToString(autoFit));
			if (treeColor != Color.Empty)
				xmlWriter.WriteAttributeString("TreeColor", AlfaColorTranslator.ToHtml(treeColor));
			xmlWriter.WriteAttributeString("TreeFontHeight", XmlConvert.ToString(treeFontHeight));
			xmlWriter.WriteAttributeString("CaptionHeight", XmlConvert.ToString(captionHeight));
			// Caption is always written, even when empty, unlike the optional colour and rectangle
			// attributes.
			xmlWriter.WriteAttributeString("Caption", caption);
		}
		//---------------------------
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			WriteAttributes(xmlWriter);
			for (int i = 0; i < items.Count; i++)
				items[i].WriteXml(xmlWriter);
			for (int i = 0; i < colorRules.Count; i++)
				((ReportColorRule)colorRules[i]).WriteXml(xmlWriter);
			for (int i = 0; i < indicatorRules.Count; i++)
				((ReportIndicatorRule)indicatorRules[i]).WriteXml(xmlWriter);
			// The connections query is written only when IsEmptyOrNull returns false for its
			// Query.
			if (CellItemsConnectionsQueryDef.Query.IsEmptyOrNull() == false)
				CellItemsConnectionsQueryDef.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}
		//---------------------------
		public void RescanItemNames(Hashtable nameHash, int aCellIndex)
		{
			// Invariant culture keeps the digits stable across locales: cell index 3 gives the
			// prefix "Item 3.", and the children of an item named this way then get prefixes such
			// as "Item 3.1.".
			string defName = "Item " + aCellIndex.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".";
			for (int i = 0; i < items.Count; i++)
			{
				GridReportItemBaseDef itemDef = items[i];
				if (itemDef.Name != "")
				{
					nameHash[itemDef.Name] = itemDef.Name;
				}
				else
				{
					// Only the top-level items get the cell-based prefix; deeper levels take their
					// parent's name through RescanLevelNames.
					itemDef.Name = GridReportDef.GetUniqueName(nameHash, defName);
				}

				itemDef.RescanLevelNames(nameHash);
			}
		}
		//---------------------------
		public override string ToString()
		{
			string str = name;
			if (str == "")
				str = base.ToString();
			return (str);
		}

		//---------------------------
		public bool ContainsObjectBasedRootQuery()
		{
			// First check all fields to ensure, that the cell contains
			// an object based query
			for (int i = 0; i < items.Count; i++)
			{
				// Null entries are skipped so that a gap in the list does not stop the scan.
				if (items[i] == null)
				{
					continue;
				}

				GridReportItemDef itemDef = items[i];
				// Each query is cast to AlfaSearchEntry and its query text is searched for the
				// ":BASE" marker; only the cell's direct items are checked, not nested ones.
				for (int j = 0; j < itemDef.Queries.Count; j++)
				{
					// Contains a "Current object" specific query. No root!
					if (((AlfaSearchEntry)itemDef.Queries[j]).Query.Contains(":BASE"))
					{
						// The first match ends the scan; a cell with no items or no queries
						// returns false.
						return true;
					}
				}
			}

			// Go to the next cell if no object based field query found
			return false;
		}


		//---------------------------
		private static Rectangle defRectangle = new Rectangle(0, 0, 1, 1);
	}
	//---------------------------
	public class GridReportCellDefArray : NameableObjectArray
	{
		//---------------------------
		public GridReportCellDefArray() : base(4)
		{
		}
		//---------------------------
		public GridReportCellDefArray(int aSize) : base(aSize)
		{
		}
		//---------------------------
		public new GridReportCellDef this[int index]
		{
			// Like the item array indexer, this casts on read, so only GridReportCellDef entries
			// can be read back through it.
			get { return (GridReportCellDef)base[index]; }
			set { base[index] = value; }
		}
	}
}
