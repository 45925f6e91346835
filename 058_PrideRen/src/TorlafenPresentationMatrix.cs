/*
 * Models a grid of cells whose items span row and column ranges and carry pixel rectangles,
 * colors, text items, indicators and parent/child links. Cells stack their items by level and hand
 * out up to eight lanes. Items and cells read and write themselves as XML attributes, and items
 * also read nested TextItem elements. SetItemsID on each cell passes one running counter by
 * reference into each item's SetID, which fills a shared dictionary of id to object. The typed
 * arrays wrap AlfaObjectArray with casting indexers, and a drag entry pairs a matrix with the
 * object being dragged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using System.Xml;

namespace PrideRen
{
	public class AlfaMatrixItem
	{
		private int id;
		private bool bDrag;
		private string image;
		private bool bCellSize;
		private int index;
		private int level;
		private object tag;
		private object tag1;
		private object tag2;
		private object userData;
		private int startRow;
		private int endRow;
		private int startCol;
		private int endCol;
		private float dOffset;
		private float dWidth;
		private float gaugeValue;
		private AlfaMatrixItem parent;
		private AlfaMatrixItemArray children;
		private MatrixAttributeArray attributes;
		private int marker;
		private AlfaGuiScheme guiScheme;
		private Rectangle itemRect;
		private bool bHasBorder=true;
		private AlfaReference reference = AlfaReference.Empty;
		private AlfaReference reference1 = AlfaReference.Empty;
		private AlfaReference reference2 = AlfaReference.Empty;
		private AlfaReference reference3 = AlfaReference.Empty;
		private int stereotype = -1;
		private string hint = "";
		private MatrixItemShape shape=MatrixItemShape.Default;
		private string picture="";
		private AlfaStrArray pictures = new AlfaStrArray();
		private Color bColor = Color.Transparent;
		private Color fColor = Color.Empty;
		private Color attrColor = Color.Empty;
		private Color borderColor = Color.Transparent;
        /// <summary>
        /// Offset moves these rectangles along with the item, and SetID numbers the Area of each
        /// indicator that has one.
        /// </summary>
        public readonly List<IndicatorInfo> Indicators = new List<IndicatorInfo>();
		private Color gaugeColor=Color.Navy;
		private StringAlignment captionAlignment = StringAlignment.Center;
		private ArrayList textItems = new ArrayList(5);
		private string category = "";
		private AlfaStrArray categories = new AlfaStrArray();
		private int headerWidth = 36;
		private int sortValue;
        public string NavigatorView { get; set; } = "";
        public bool ConcatenateHint { get; set; } = true;
        private POOrientation orientation = POOrientation.Horizonatl;
		public double HeightMultiplier { get; set; } = 1.0;
        public bool ExecuteEnableAction { get; set; }

        public bool PicturesRenderPriority { get; set; }
        /// <summary>
        /// Font and attribute colors start from the scheme's AppFontColor, so aGuiScheme must not
        /// be null. With a cell, all four span bounds collapse onto that single cell; with null
        /// they stay 0.
        /// </summary>
        public AlfaMatrixItem(AlfaGuiScheme aGuiScheme, AlfaMatrixCell aCell=null)
		{
			guiScheme=aGuiScheme;
			fColor = guiScheme.AppFontColor;
			attrColor = guiScheme.AppFontColor;
			if(aCell!=null)
			{
				startCol = aCell.Column;
				endCol = aCell.Column;
				startRow = aCell.Row;
				endRow = aCell.Row;
			}
		}

		/// <summary>
		/// The chained constructor runs first, so the span and scheme colors are set before the
		/// image and reference are taken from aRefImage.
		/// </summary>
		public AlfaMatrixItem(AlfaGuiScheme aGuiScheme, AlfaMatrixCell aCell, AlfaRefImage aRefImage) 
			: this(aGuiScheme, aCell)
		{
			this.image=aRefImage.Image;
			this.reference=aRefImage.Reference;
		}

		public AlfaMatrixItem(AlfaGuiScheme aGuiScheme, AlfaMatrixCell aCell, string aName) : this(aGuiScheme, aCell)
		{
			image = aName;
		}

		public int HeaderWidth
		{
			get {return headerWidth;}
			set{headerWidth = value;}
		}

		public bool HasAttributes
		{
			get
			{
				if(attributes != null && attributes.Count>0)
					return true;
				return false;
			}
		}

		public int Stereotype
		{
			get { return stereotype; }
			set { stereotype = value; }
		}

		public string Category
		{
			get { return category;}
			set
			{
				category = value;
				// Only this setter rebuilds Categories, splitting the string with ',' as the
				// separator.
				categories = new AlfaStrArray(category, ',');
			}
		}

		public AlfaStrArray Categories
		{
			get
			{				
				return categories;
			}
		}

		public StringAlignment CaptionAlignment
		{
			get { return captionAlignment; }
			set { captionAlignment = value; }
		}

		/// <summary>
		/// The list is created on first use, and duplicates are not checked.
		/// </summary>
		public void AddAttribute(MatrixAttribute anAttr)
		{
			if(attributes == null)
				attributes = new MatrixAttributeArray();

			attributes.Add(anAttr);
		}

		/// <summary>
		/// Matches on each attribute's own Index, not on its position in the list, and returns the
		/// first match. It returns null when there is no match or no attribute was ever added.
		/// </summary>
		public MatrixAttribute GetAttribute(int anIndex)
		{
			if(attributes == null)
				return null;

			for(int a=0; a<attributes.Count; a++)
			{
				if(attributes[a].Index == anIndex)
					return attributes[a];
			}
			return null;
		}

		public bool HasChildren
		{
			get
			{
				if(children != null && children.Count>0)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Stays null until the first AddChild, so check HasChildren before iterating.
		/// </summary>
		public AlfaMatrixItemArray Children
		{
			get { return children; }
		}

		public AlfaMatrixItem Parent
		{
			get { return parent; }
		}
		/// <summary>
		/// Delegates to the parent so that both links are set in one place.
		/// </summary>
		public void AddParent(AlfaMatrixItem aParent)
		{
			aParent.AddChild(this);
		}

		/// <summary>
		/// The parent link is set before the duplicate check, so re-adding a child only refreshes
		/// it. A child that sits under another parent stays in that parent's list; call
		/// RemoveParent first to move it. Adding also overwrites the child's Index with its
		/// position in this list.
		/// </summary>
		public void AddChild(AlfaMatrixItem aChild)
		{
			aChild.parent = this;
			if(children == null)
				children = new AlfaMatrixItemArray();

			if(children.IndexOfObject(aChild) == -1)
				children.Add(aChild);
		}

		public void RemoveParent()
		{
			if(parent != null)
				parent.RemoveChild(this);
		}

		/// <summary>
		/// The child's parent link is cleared even when the child is not in this list.
		/// </summary>
		public void RemoveChild(AlfaMatrixItem aChild)
		{
			aChild.parent = null;
			if(children!=null)
				children.RemoveObject(aChild);
		}

		/// <summary>
		/// WriteXml writes this value as the "Text" attribute, and ReadXml reads it back from
		/// there.
		/// </summary>
		public string Image
		{
			get { return image; }
			set { image = value; }
		}

		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		public AlfaReference Reference1
		{
			get { return reference1; }
			set { reference1 = value; }
		}

		public AlfaReference Reference2
		{
			get { return reference2; }
			set { reference2 = value; }
		}

		public AlfaReference Reference3
		{
			get { return reference3; }
			set { reference3 = value; }
		}

		public MatrixItemShape Shape
		{
			get { return shape; }
			set { shape = value; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public object Tag1
		{
			get { return tag1; }
			set { tag1 = value; }
		}

		public object Tag2
		{
			get { return tag2; }
			set { tag2 = value; }
		}

		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		public string Hint
		{
			get { return hint; }
			set{hint=value;}
		}

		public int ID
		{
			get { return id; }
			set { id = value; }
		}

		public int Index
		{
			get { return index; }
			set { index = value; }
		}

		public POOrientation Orientation
		{
			get { return orientation; }
		}

		internal void SetOrientation(POOrientation anOrientation)
		{
			orientation = anOrientation;
		}

		/// <summary>
		/// Row and Column report only the start of the span.
		/// </summary>
		public int Row
		{
			get { return startRow; }
		}

		public int Column
		{
			get { return startCol; }
		}

		public int StartCol
		{
			get { return startCol; }
			set { startCol = value; }
		}

		public int EndCol
		{
			get { return endCol; }
			set { endCol = value; }
		}

		public int StartRow
		{
			get { return startRow; }
			set { startRow = value; }
		}

		public int EndRow
		{
			get { return endRow; }
			set { endRow = value; }
		}

		public Rectangle ItemRect
		{
			get { return itemRect; }
			set { itemRect = new Rectangle(value.X, value.Y, value.Width, value.Height); }
		}

		public int X
		{
			get { return itemRect.X; }
			// Assigning through itemRect.X works because itemRect is a field; doing the same
			// through the ItemRect property would change a copy of the struct.
			set { itemRect.X = value; }
		}

		public int Y
		{
			get { return itemRect.Y; }
			set { itemRect.Y = value; }
		}

		public int Height
		{
			get { return itemRect.Height; }
			set { itemRect.Height = value; }
		}

		public int Width
		{
			get { return itemRect.Width; }
			set { itemRect.Width = value; }
		}

		/// <summary>
		/// Grows each side, so Inflate(2,3) turns (10,10,20,20) into (8,7,24,26). Indicators are
		/// not moved or resized.
		/// </summary>
		public void Inflate(int x, int y)
		{
			itemRect.Inflate(x, y);
		}

		/// <summary>
		/// Rectangle is a struct, so each indicator rectangle is read into a local, offset, and
		/// written back. Offset(5,-2) moves an item at (10,10) to (15,8), and its indicators move
		/// by the same amount.
		/// </summary>
		public void Offset(int x, int y)
		{
			itemRect.Offset(x, y);
            foreach (var indicator in Indicators)
            {
                var indicatorRect = indicator.Rectangle;
                indicatorRect.Offset(x, y);
                indicator.Rectangle = indicatorRect;
            }
        }

		public float DetailsOffset
		{
			get { return dOffset; }
			set { dOffset = value; }
		}

		public float DetailsWidth
		{
			get { return dWidth; }
			set { dWidth = value; }
		}

		public int Level
		{
			get { return level; }
			set { level = value; }
		}

		public int Marker
		{
			get { return marker; }
			set { marker = value; }
		}

		public bool HasBorder
		{
			get { return bHasBorder; }
			set { bHasBorder = value; }
		}

		public string Picture
		{
			get { return picture; }
			set { picture = value; }
		}

        public AlfaImage PictureImage { get; set; }
		public AlfaStrArray Pictures
		{
			get { return pictures; }
			set { pictures = value; }
		}

		public Color BColor
		{
			get { return bColor; }
			set { bColor = value; }
		}

		public Color FColor
		{
			get { return fColor; }
			set { fColor = value; }
		}

		public Color AttrColor
		{
			get { return attrColor; }
			set { attrColor = value; }
		}

		public Color BorderColor
		{
			get { return borderColor; }
			set { borderColor = value; }
		}

		public bool CanDrag
		{
			get { return bDrag; }
			set { bDrag = value; }
		}

		public bool CellSize
		{
			get { return bCellSize; }
			set { bCellSize = value; }
		}

		public Color GaugeColor
		{
			get { return gaugeColor; }
			set { gaugeColor=value; }
		}

		public float GaugeValue
		{
			get { return gaugeValue; }
			set { gaugeValue = value; }
		}

		public ArrayList TextItems
		{
			get { return textItems; }
		}

		public int SortValue
		{
			get { return sortValue; }
			set { sortValue = value; }
		}

		/// <summary>
		/// Builds a new list on each call, keeping TopLeft and TopRight items in stored order.
		/// TextItems is a public ArrayList, so any entry that is not a MatrixTextItem makes the
		/// cast throw InvalidCastException.
		/// </summary>
		public ArrayList GetTopTextItems()
		{
			ArrayList items = new ArrayList();
			for(int a=0; a<textItems.Count; a++)
			{
				MatrixTextItem textItem = (MatrixTextItem)textItems[a];
				if(textItem.Type == MatrixTextItemType.TopLeft ||
					textItem.Type == MatrixTextItemType.TopRight)
					items.Add(textItem);
			}
			return items;
		}

		public ArrayList GetBottomTextItems()
		{
			ArrayList items = new ArrayList();
			for(int a=0; a<textItems.Count; a++)
			{
				MatrixTextItem textItem = (MatrixTextItem)textItems[a];
				if(textItem.Type == MatrixTextItemType.BottomLeft ||
					textItem.Type == MatrixTextItemType.BottomRight)
					items.Add(textItem);
			}
			return items;
		}

		/// <summary>
		/// Returns the first Caption item; any later Caption items are ignored.
		/// </summary>
		public MatrixTextItem GetCaptionTextItem()
		{
			for(int a=0; a<textItems.Count; a++)
			{
				MatrixTextItem textItem = (MatrixTextItem)textItems[a];
				if(textItem.Type == MatrixTextItemType.Caption)
					return textItem;
			}
			return null;
		}

		public MatrixTextItem GetDetailsTextItem()
		{
			for(int a=0; a<textItems.Count; a++)
			{
				MatrixTextItem textItem = (MatrixTextItem)textItems[a];
				if(textItem.Type == MatrixTextItemType.Details)
					return textItem;
			}
			return null;
		}

		/// <summary>
		/// Border, back color, border flag and picture are copied as given. The text color is
		/// applied only when it is neither Color.Black nor Color.Transparent; otherwise the scheme
		/// font color stays. Color equality also compares the named state, so a black built from
		/// ARGB counts as different from Color.Black and is applied.
		/// </summary>
		public void SetDefaultValues(AlfaPresentationItemDef anItemDef)
		{
			borderColor = anItemDef.BorderColor;
			Color elemColor = anItemDef.TextColor;
			if(elemColor!=Color.Black && elemColor!=Color.Transparent)
			{
				fColor = elemColor;
				attrColor = elemColor;
			}
			bColor = anItemDef.BColor;
			bHasBorder=anItemDef.HasBorder;
			picture = anItemDef.Picture;
		}

		/// <summary>
		/// Orders by SortValue only. anObj must be a TorlafenMatrixItem, or the cast throws.
		/// </summary>
		public int CompareTo(object anObj)
		{
			AlfaMatrixItem aitem = (AlfaMatrixItem)anObj;
			return sortValue.CompareTo(aitem.sortValue);
		}

		/// <summary>
		/// Expects the reader on the Item element. Unknown attributes are ignored. Ints and bools
		/// throw FormatException on bad text, colors are logged on failure and keep their previous
		/// value, and decimals that fail TryParse are left unchanged.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for(int a=0; a<reader.AttributeCount; a++)
			{
				reader.MoveToAttribute(a);
				if(reader.Name=="ID")
				{
					id = Int32.Parse(reader.Value);
				}
				else if(reader.Name=="StartCol")
				{
					startCol = Int32.Parse(reader.Value);
				}
				else if(reader.Name=="StartRow")
				{
					startRow = Int32.Parse(reader.Value);
				}
				else if(reader.Name=="EndCol")
				{
					endCol = Int32.Parse(reader.Value);
				}
				else if(reader.Name=="EndRow")
				{
					endRow = Int32.Parse(reader.Value);
				}
				else if(reader.Name=="Text")
				{
					image = reader.Value;
				}
				else if(reader.Name=="Hint")
				{
					hint = reader.Value;
				}
				else if(reader.Name=="Picture")
				{
					picture = reader.Value;
				}
				else if(reader.Name=="CanDrag")
				{
					bDrag = Boolean.Parse(reader.Value);
				}
				else if(reader.Name=="HasBorder")
				{
					bHasBorder = Boolean.Parse(reader.Value);
				}
				else if(reader.Name=="Marker")
				{
					marker = XmlConvert.ToInt32(reader.Value);
				}
				else if(reader.Name=="BColor")				
				{
					try
					{
						bColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, (Exception)ex);
					}
				}
				else if(reader.Name=="FColor")				
				{
					try
					{
						fColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, (Exception)ex);
					}
				}
				else if(reader.Name=="AttrColor")				
				{
					try
					{
						attrColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, (Exception)ex);
					}
				}
				else if(reader.Name=="BorderColor")				
				{
					try
					{
						borderColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, (Exception)ex);
					}
				}
				else if(reader.Name == "DetailsOffset")
				{
                    // Invariant culture allows only a sign and a decimal point, so "-1.5" parses,
                    // while "1,5" or "1e3" is rejected and the current value is kept.
                    if (Double.TryParse(reader.Value, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var dValue))
						dOffset = (float)dValue;
				}
				else if(reader.Name == "DetailsWidth")
				{
                    if (Double.TryParse(reader.Value, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var dValue))
						dWidth = (float)dValue;
				}
				else if(reader.Name == "GaugeValue")
				{
                    if (Double.TryParse(reader.Value, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var dValue))
						gaugeValue = (float)dValue;
				}
				else if(reader.Name=="GaugeColor")				
				{
					try
					{
						gaugeColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, (Exception)ex);
					}
				}
			}

			// Moves back from the last attribute so that IsEmptyElement refers to the element; a
			// self-closing Item ends here.
			reader.MoveToElement();
			if(reader.IsEmptyElement)
				return;

			// Stops at the first EndElement it meets, so it relies on MatrixTextItem.ReadXml
			// consuming the TextItem's own content. New text items are appended to any that are
			// already held.
			while(reader.Read())
			{
				if(reader.NodeType == XmlNodeType.Element)
				{
					if(reader.Name == "TextItem")
					{
						MatrixTextItem textItem = new MatrixTextItem(guiScheme);
						textItem.ReadXml(reader);
						textItems.Add(textItem);
					}
				}
				else if(reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		public void WriteXml(XmlWriter wr)
		{
			// ID, span, Text, Hint and Picture are always written; the other attributes appear
			// only when they differ from the defaults. Reading back leaves the constructor values
			// for anything absent. For example, an fColor of Transparent is not written and
			// returns as the scheme's AppFontColor.
			wr.WriteStartElement("Item");
			wr.WriteAttributeString("ID", XmlConvert.ToString(id));
			wr.WriteAttributeString("StartCol", XmlConvert.ToString(startCol));
			wr.WriteAttributeString("StartRow", XmlConvert.ToString(startRow));
			wr.WriteAttributeString("EndCol", XmlConvert.ToString(endCol));
			wr.WriteAttributeString("EndRow", XmlConvert.ToString(endRow));
			wr.WriteAttributeString("Text", image);
			wr.WriteAttributeString("Hint", hint);
			wr.WriteAttributeString("Picture", picture);
			if(bDrag)
				wr.WriteAttributeString("CanDrag", XmlConvert.ToString(bDrag));
			if(!bHasBorder)
				wr.WriteAttributeString("HasBorder", XmlConvert.ToString(bHasBorder));
			if(marker!=0)
				wr.WriteAttributeString("Marker", XmlConvert.ToString(marker));
			if(bColor!=Color.Transparent)
				wr.WriteAttributeString("BColor", ColorTranslator.ToHtml(bColor));
			if(fColor!=Color.Transparent)
				wr.WriteAttributeString("FColor", ColorTranslator.ToHtml(fColor));
			if(attrColor!=Color.Transparent)
				wr.WriteAttributeString("AttrColor", ColorTranslator.ToHtml(attrColor));
			if(borderColor!=Color.Transparent)
				wr.WriteAttributeString("BorderColor", ColorTranslator.ToHtml(borderColor));
			// DetailsOffset is written only together with a nonzero width, and GaugeColor only
			// with a nonzero gauge value.
			if(dWidth!=0)
			{
				wr.WriteAttributeString("DetailsOffset", XmlConvert.ToString(dOffset));
				wr.WriteAttributeString("DetailsWidth", XmlConvert.ToString(dWidth));
			}
			if(gaugeValue!=0)
			{
				wr.WriteAttributeString("GaugeValue", XmlConvert.ToString(gaugeValue));
				wr.WriteAttributeString("GaugeColor", ColorTranslator.ToHtml(gaugeColor));
			}

			// XmlWriter requires attributes before child content, so text items are written only
			// after every attribute.
			if(textItems.Count!=0)
			{
				for(int a=0; a<textItems.Count; a++)
				{
					((MatrixTextItem)textItems[a]).WriteXml(wr);
				}
			}

			wr.WriteEndElement();
		}

		/// <summary>
		/// Takes the next number from the shared counter, then gives each indicator Area the
		/// following numbers and points it back to the item. Starting at 10 with two areas gives
		/// the item 10 and the areas 11 and 12, and leaves the counter at 13. Existing dictionary
		/// keys are overwritten.
		/// </summary>
		public void SetID(ref int anId, Dictionary<int, object> objDict)
		{
			id = anId++;
            objDict[id] = this;
            foreach (var indicator in Indicators)
            {
                if (indicator.Area != null)
                {
                    indicator.Area.Id = anId++;
                    indicator.Area.ObjectId = id;
                    objDict[indicator.Area.Id] = indicator.Area;
                }
            }
		}
	}

	public class AlfaMatrixItemArray : AlfaObjectArray
	{
		/// <summary>
		/// The default capacity is 4.
		/// </summary>
		public AlfaMatrixItemArray() : base(4)
		{		
		}

		public AlfaMatrixItemArray(int aSize) : base(aSize)
		{		
		}

		
		public AlfaMatrixItem this[int index]
		{
			get{return (AlfaMatrixItem)base[index];}
			set{base[index]=(AlfaMatrixItem)value;}
		}

		/// <summary>
		/// Writes the position into the item's Index. An item held in two arrays keeps the index
		/// from the array it was added to last.
		/// </summary>
		public int Add(AlfaMatrixItem anItem)
		{
			int index=base.Add(anItem);
			anItem.Index = index;
			return index;
		}

		/// <summary>
		/// Returns 0 for an empty array, and also when every level is negative.
		/// </summary>
		public int GetMaxLevel()
		{
			int maxLevel = 0;
			for(int a=0; a<Count; a++)
			{
				maxLevel = Math.Max(maxLevel, this[a].Level);
			}
			return maxLevel;
		}

		/// <summary>
		/// ItemsHaveBorder, ItemsBColor, ItemsPicture and ItemsCanBeDragged apply one value to
		/// every item held.
		/// </summary>
		public void ItemsHaveBorder(bool bFlag)
		{
			for(int a=0; a<Count; a++)
				this[a].HasBorder=bFlag;
		}

		public void ItemsBColor(Color aColor)
		{
			for(int a=0; a<Count; a++)
				this[a].BColor=aColor;
		}

		public void ItemsPicture(string aPicName)
		{
			for(int a=0; a<Count; a++)
				this[a].Picture=aPicName;			
		}

		public void ItemsCanBeDragged(bool bFlag)
		{
			for(int a=0; a<Count; a++)
				this[a].CanDrag = bFlag;			
		}

		/// <summary>
		/// Each item also moves its indicators.
		/// </summary>
		public void Offset(int x, int y)
		{
			for(int a=0; a<Count; a++)
				this[a].Offset(x,y);
		}

		/// <summary>
		/// Goes through the typed Add, so each item's Index is rewritten to its new position, and
		/// duplicates are kept. Adjoin skips items already found by IndexOfObject.
		/// </summary>
		public void Add(AlfaMatrixItemArray anArray)
		{
			for(int a=0; a<anArray.Count; a++)
				Add(anArray[a]);
		}

		public void Adjoin(AlfaMatrixItemArray anArray)
		{
			for(int a=0; a<anArray.Count; a++)
				if(base.IndexOfObject(anArray[a])==-1)
					Add(anArray[a]);
		}
	}

	/// <summary>
	/// A grid cell with a row and column, a pixel rectangle, a background, items stacked by level,
	/// and a fixed set of lanes.
	/// </summary>
	public class AlfaMatrixCell
	{
		private int id;
		public const int LaneCount = 8;
		private int row;
		private int col;
		private bool bShowDetails;
		private Rectangle cellRect;
		private Color bColor = Color.Transparent;
		private AlfaMatrixItemArray items = new AlfaMatrixItemArray();
		private AlfaButtonArray menu;
		private string hint = "";
		/// <summary>
		/// Each slot holds -1 while free; GetFreeLane stores the slot's own index to mark it taken.
		/// </summary>
		private int[] lanes;
		private string allowedCategory = "";
		private AlfaStrArray categories = new AlfaStrArray();
		private string picture = "";
		private MatrixCellImageType imageType = MatrixCellImageType.Foreground;

		/// <summary>
		/// Both constructors mark every lane free; this one leaves the row and column at 0.
		/// </summary>
		public AlfaMatrixCell()
		{
			lanes = new int[LaneCount];
			for(int a=0; a<LaneCount; a++)
				lanes[a] = -1;
		}

		public AlfaMatrixCell(int aRow, int aCol)
		{
			row = aRow;
			col = aCol;
			lanes = new int[LaneCount];
			for(int a=0; a<LaneCount; a++)
				lanes[a] = -1;
		}
		
		public int ID
		{
			get { return id; }
			set { id = value; }
		}

		public int Row
		{
			get { return row; }
		}

		public int Column
		{
			get { return col; }
		}

		public Color BColor
		{
			get { return bColor; }
			set { bColor = value; }
		}

		public string Hint
		{
			get { return hint; }
			set{hint=value;}
		}

		public int[] Lanes
		{
			get { return lanes; }
		}

		public Rectangle CellRect
		{
			get { return cellRect; }
			set { cellRect = new Rectangle(value.X, value.Y, value.Width, value.Height); }
		}

		public int X
		{
			get { return cellRect.X; }
			set { cellRect.X = value; }
		}

		public int Y
		{
			get { return cellRect.Y; }
			set { cellRect.Y = value; }
		}

		public int Height
		{
			get { return cellRect.Height; }
			set { cellRect.Height = value; }
		}

		public int Width
		{
			get { return cellRect.Width; }
			set { cellRect.Width = value; }
		}

		public AlfaButtonArray Menu
		{
			get { return menu; }
			set { menu = value; }
		}

		public void Inflate(int x, int y)
		{
			cellRect.Inflate(x, y);
		}

		public void Offset(int x, int y)
		{
			cellRect.Offset(x, y);
		}

		public AlfaMatrixItemArray Items
		{
			get { return items; }
		}

		public bool ShowDetails
		{
			get { return bShowDetails; }
			set { bShowDetails = value; }
		}

		public string Picture
		{
			get { return picture; }
			set { picture = value; }
		}

		public MatrixCellImageType ImageType
		{
			get { return imageType; }
			set { imageType = value; }
		}

		public string AllowedCategory
		{
			get { return allowedCategory;}
			set
			{
				allowedCategory = value;
				categories = new AlfaStrArray(allowedCategory, ',');
			}
		}

		public AlfaStrArray Categories
		{
			get
			{				
				return categories;
			}
		}

		/// <summary>
		/// Claims the first free slot. With slots 0 and 1 taken it returns 2, and when all eight
		/// are taken it returns -1. No method here frees a slot; resetting an entry of Lanes to -1
		/// does.
		/// </summary>
		public int GetFreeLane()
		{
			for(int a=0; a<LaneCount; a++)
			{
				if(lanes[a]==-1)
				{
					lanes[a]=a;
					return a;
				}
			}
			return -1;
		}

		/// <summary>
		/// A new item gets the last item's level plus one; for example, after levels 0 and 1 it
		/// gets 2. The first item keeps whatever level it already had, and the step follows the
		/// last item, not the highest level.
		/// </summary>
		public void AddItem(AlfaMatrixItem anItem)
		{
			if(items.Count!=0)
			{
				int prItemLevel = items[items.Count-1].Level;
				anItem.Level = prItemLevel+1;
			}
			items.Add(anItem);
		}

		/// <summary>
		/// Passing the counter by reference keeps numbers unique across cells processed in
		/// sequence. In Standard view mode this also turns off dragging on each item.
		/// </summary>
		public void SetItemsID(ref int anId, AppViewMode aViewMode, Dictionary<int, object> objDict)
		{
			for(int a=0; a<items.Count; a++)		
			{
				items[a].SetID(ref anId, objDict);
				if(aViewMode==AppViewMode.Standard)
					items[a].CanDrag=false;
			}
		}

		public AlfaMatrixItem FindItemByID(int anId)
		{
			for(int a=0; a<items.Count; a++)
			{
				if(items[a].ID == anId)
					return items[a];
			}
			return null;
		}

		public int GetMaxItemLevel()
		{
			int maxLevel = 0;
			for(int a=0; a<items.Count; a++)
			{
				maxLevel = Math.Max(maxLevel, items[a].Level);
			}
			return maxLevel;
		}

		/// <summary>
		/// Returns null only when index is at or past Count.
		/// </summary>
		public AlfaMatrixItem GetItemByIndex(int index)
		{
			if(index>=items.Count)
				return null;
			return items[index];
		}

		/// <summary>
		/// Returns the first item found at that level.
		/// </summary>
		public AlfaMatrixItem GetItemByLevel(int iLevel)
		{
			for(int a=0; a<items.Count; a++)
			{
				if(items[a].Level== iLevel)
				{
					return items[a];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Only Row, Col, BColor and ShowDetails are read. Any child content is skipped up to the
		/// first end tag, and items are not loaded here.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for(int a=0; a<reader.AttributeCount; a++)
			{
				reader.MoveToAttribute(a);
				if(reader.Name=="Row")
				{
					row = Int32.Parse(reader.Value);
				}
				else if(reader.Name=="Col")
				{
					col = Int32.Parse(reader.Value);
				}
				else if(reader.Name=="BColor")
				{
					try
					{
						bColor = ColorTranslator.FromHtml(reader.Value);
					}
					catch(Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, (Exception)ex);
					}
				}
				else if(reader.Name=="ShowDetails")
				{
					bShowDetails = Boolean.Parse(reader.Value);
				}
			}

			reader.MoveToElement();
			if(reader.IsEmptyElement)
				return;

			while(reader.Read())
			{
				if(reader.NodeType == XmlNodeType.EndElement)
					break;
			}
		}

		/// <summary>
		/// Always writes an empty Cell element; items, hint, picture, menu and categories are not
		/// written.
		/// </summary>
		public void WriteXml(XmlWriter wr)
		{
			wr.WriteStartElement("Cell");
			wr.WriteAttributeString("Row", XmlConvert.ToString(row));
			wr.WriteAttributeString("Col", XmlConvert.ToString(col));
			if(bColor != Color.Transparent)
				wr.WriteAttributeString("BColor", ColorTranslator.ToHtml(bColor));
			if(bShowDetails)
				wr.WriteAttributeString("ShowDetails", XmlConvert.ToString(bShowDetails));
			wr.WriteEndElement();
		}
	}

	public class AlfaMatrixCellArray : AlfaObjectArray
	{
		public AlfaMatrixCellArray() : base(4)
		{		
		}

		public AlfaMatrixCellArray(int aSize) : base(aSize)
		{		
		}

		
		public AlfaMatrixCell this[int index]
		{
			get{return (AlfaMatrixCell)base[index];}
			set{base[index]=(AlfaMatrixCell)value;}
		}

		public void Offset(int x, int y)
		{
			for(int a=0; a<Count; a++)
				this[a].Offset(x,y);
		}

		/// <summary>
		/// Cells have no Index to update, so they go straight to base.Add; Adjoin skips cells
		/// already present.
		/// </summary>
		public void Add(AlfaMatrixCellArray anArray)
		{
			for(int a=0; a<anArray.Count; a++)
				base.Add(anArray[a]);
		}

		public void Adjoin(AlfaMatrixCellArray anArray)
		{
			for(int a=0; a<anArray.Count; a++)
				if(base.IndexOfObject(anArray[a])==-1)
					base.Add(anArray[a]);
		}
	}

	
	/// <summary>
	/// Summary description for MatrixDragEntry defines a object that is 
	/// dragged from one Matrix to another.
	/// </summary>
	public class AlfaMatrixDragEntry
	{
		private AlfaMatrix matrix;
		private object dragObject;		
	
		/// <summary>
		/// Both values are stored as given, and both stay settable afterwards.
		/// </summary>
		public AlfaMatrixDragEntry(AlfaMatrix aMatrix, object aDragObject)
		{
			matrix = aMatrix;
			dragObject = aDragObject;
		}

		public AlfaMatrix Matrix
		{
			get { return matrix; }
			set { matrix = value; }
		}

		public object DragObject
		{
			get { return dragObject; }
			set { dragObject = value; }
		}
	}
}
