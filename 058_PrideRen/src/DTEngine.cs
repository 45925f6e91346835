/*
 * Holds three building blocks for data table views. DTPage is a visible window of rows and
 * columns. DTFilterItem is one filter condition together with the colours, icon and legend used to
 * style matching cells. DTContentFilter is an operation applied to a list of strings. Both filter
 * types round-trip through XML: WriteXml emits one element with attributes and ReadXml reads them
 * back from a reader positioned on that element. Enum attributes are written by name and read
 * case-insensitively, and a value that cannot be parsed leaves the field unchanged.
 */
using System;

using AlfaCore;
using QuanoLix;
using MibeNor;

namespace PrideRen
{
	/// <summary>
	/// Ends are exclusive, so a page with StartRow 0 and EndRow 100 covers rows 0 to 99. The
	/// constructor does not check that an end lies after its start.
	/// </summary>
	public class DTPage
	{
		private int startRow;
		private int endRow; // bevat de eerste niet-zichtbare row, dus er geldt: endRow > startRow
		private int startCol;
		private int endCol; // bevat de eerste niet-zichtbare column, dus er geldt: endCol > startCol
		private float offset;

		public DTPage(int aStartRow, int aStartCol, int anEndRow, int anEndCol)
		{
			startRow = aStartRow;
			StartCol = aStartCol;
			endRow = anEndRow;
			EndCol = anEndCol;
		}

		public int StartRow
		{
			get 
			{
				return startRow;
			}
			set
			{
				startRow = value;
			}
		}

		public int EndRow
		{
			get 
			{
				return endRow;
			}
			set
			{
				endRow = value;
			}
		}

		public int StartCol
		{
			get 
			{
				return startCol;
			}
			set
			{
				startCol = value;
			}
		}

		public int EndCol
		{
			get 
			{
				return endCol;
			}
			set
			{
				endCol = value;
			}
		}

		public float Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}
	}

	/// <summary>
	/// A filter condition built from an operation, one or two string arguments and an item type,
	/// plus the BgColor, FgColor, Icon, RenderStyle and Legend settings.
	/// </summary>
	public class DTFilterItem
	{
		public const string XMLTAG = "FilterItem";

		private string guid = "";
		private DTFilterItemType itemType;
		private AlfaDsFilterOperation operation;
		private string arg1 = "";
		private string arg2 = "";

		private string bgColor = "";
		private string fgColor = "";
		private string icon = "";

		private AlfaDataSetColSubType renderStyle = AlfaDataSetColSubType.None;

		private string legend = "";

		/// <summary>
		/// The typed arguments start at their type's MinValue, and the XML methods neither write
		/// nor read them.
		/// </summary>
		private DateTime dateArg1 = DateTime.MinValue;
		private DateTime dateArg2 = DateTime.MinValue;
		private int intArg1 = int.MinValue;
		private int intArg2 = int.MinValue;
		private double realArg1 = double.MinValue;
		private double realArg2 = double.MinValue;

		private string caption = "";

		/// <summary>
		/// Every item gets a new guid from AlfaGuid.New. The guid is not part of the XML, so an
		/// item filled by ReadXml keeps the guid it was constructed with.
		/// </summary>
		public DTFilterItem()
		{
			guid = AlfaGuid.New();
		}

		public DTFilterItem(DTFilterItemType anItemType, AlfaDsFilterOperation anOper, string anArg1, string anArg2)
		{
			guid = AlfaGuid.New();

			ItemType = anItemType;
			Operation = anOper;
			Arg1 = anArg1;
			Arg2 = anArg2;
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

		public DTFilterItemType ItemType
		{
			get 
			{
				return itemType;
			}
			set
			{
				itemType = value;
			}
		}

		public AlfaDsFilterOperation Operation
		{
			get 
			{
				return operation;
			}
			set
			{
				operation = value;
			}
		}

		public string Arg1
		{
			get
			{
				return arg1;
			}
			set
			{
				arg1 = value;
			}
		}

		public string Arg2
		{
			get
			{
				return arg2;
			}
			set
			{
				arg2 = value;
			}
		}

		public string BgColor
		{
			get
			{
				return bgColor;
			}
			set
			{
				bgColor = value;
			}
		}

		public string FgColor
		{
			get
			{
				return fgColor;
			}
			set
			{
				fgColor = value;
			}
		}

		public string Icon
		{
			get
			{
				return icon;
			}
			set
			{
				icon = value;
			}
		}

		public DateTime DateArg1
		{
			get
			{
				return dateArg1;
			}
			set
			{
				dateArg1 = value;
			}
		}

		public DateTime DateArg2
		{
			get
			{
				return dateArg2;
			}
			set
			{
				dateArg2 = value;
			}
		}

		public int IntArg1
		{
			get
			{
				return intArg1;
			}
			set
			{
				intArg1 = value;
			}
		}

		public int IntArg2
		{
			get
			{
				return intArg2;
			}
			set
			{
				intArg2 = value;
			}
		}

		public double RealArg1
		{
			get
			{
				return realArg1;
			}
			set
			{
				realArg1 = value;
			}
		}

		public double RealArg2
		{
			get
			{
				return realArg2;
			}
			set
			{
				realArg2 = value;
			}
		}

		public AlfaDataSetColSubType RenderStyle
		{
			get
			{
				return renderStyle;
			}
			set
			{
				renderStyle = value;
			}
		}

		public string Legend
		{
			get
			{
				return legend;
			}
			set
			{
				legend = value;
			}
		}

		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		/// <summary>
		/// Writes a single FilterItem element with every setting as an attribute, writing enums by
		/// name and trimming both arguments. Guid, Caption and the typed arguments are left out.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("item-type", itemType.ToString());
			xmlWriter.WriteAttributeString("operation", operation.ToString());
			xmlWriter.WriteAttributeString("arg1", arg1.Trim());
			xmlWriter.WriteAttributeString("arg2", arg2.Trim());
			xmlWriter.WriteAttributeString("bg-color", bgColor);
			xmlWriter.WriteAttributeString("fg-color", fgColor);
			xmlWriter.WriteAttributeString("icon", icon);
			xmlWriter.WriteAttributeString("render-style", renderStyle.ToString());
			xmlWriter.WriteAttributeString("legend", legend);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Reads the attributes that WriteXml produces, trimming the arguments again. The reader
		/// ends back on the element itself and is not advanced past it, so the caller must move on
		/// to the next node.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "item-type":
						try
						{
							this.itemType = (DTFilterItemType)System.Enum.Parse(typeof(DTFilterItemType), reader.Value, true);
						}
						catch
						{
						}
						break;
					case "operation":
						try
						{
							this.operation = (AlfaDsFilterOperation)System.Enum.Parse(typeof(AlfaDsFilterOperation), reader.Value, true);
						}
						catch
						{
						}
						break;
					case "arg1":
						this.arg1 = reader.Value.Trim();
						break;
					case "arg2":
						this.arg2 = reader.Value.Trim();
						break;
					case "bg-color":
						this.bgColor = reader.Value;
						break;
					case "fg-color":
						this.fgColor = reader.Value;
						break;
					case "icon":
						this.icon = reader.Value;
						break;
					case "render-style":
						try
						{
							this.renderStyle = (AlfaDataSetColSubType)System.Enum.Parse(typeof(AlfaDataSetColSubType), reader.Value, true);
						}
						catch
						{
						}
						break;
					case "legend":
						this.legend = reader.Value;
						break;
				}
			}

			reader.MoveToElement();
		}

		/// <summary>
		/// Returns false only for IsNull and IsNotNull, which test for emptiness and take no value.
		/// Every other operation, None included, returns true.
		/// </summary>
		public bool MustHaveArgument
		{
			get
			{
				if ((operation == AlfaDsFilterOperation.IsNull) ||
					(operation == AlfaDsFilterOperation.IsNotNull))
					return false;
				return true;
			}
		}

		/// <summary>
		/// Gives the translated label for an operation. An operation not listed here, such as None,
		/// falls back to its enum name without translation.
		/// </summary>
		public static string OperationPrintName(AlfaDsFilterOperation anOp)
		{
			switch (anOp)
			{
				case AlfaDsFilterOperation.EqualTo:
					return Tr.Translate("equals");
				case AlfaDsFilterOperation.NotEqualTo:
					return Tr.Translate("does not equal");
				case AlfaDsFilterOperation.GreaterThan:
					return Tr.Translate("is greater than");
				case AlfaDsFilterOperation.GreaterThanOrEqualTo:
					return Tr.Translate("is greater than or equal to");
				case AlfaDsFilterOperation.LessThan:
					return Tr.Translate("is less than");
				case AlfaDsFilterOperation.LessThanOrEqualTo:
					return Tr.Translate("is less than or equal to");
				case AlfaDsFilterOperation.Between:
					return Tr.Translate("is between");
				case AlfaDsFilterOperation.IsNull:
					return Tr.Translate("is empty");
				case AlfaDsFilterOperation.IsNotNull:
					return Tr.Translate("is not empty");
				case AlfaDsFilterOperation.StartsWith:
					return Tr.Translate("begins with");
				case AlfaDsFilterOperation.EndsWith:
					return Tr.Translate("ends with");
				case AlfaDsFilterOperation.Contains:
					return Tr.Translate("contains");
				case AlfaDsFilterOperation.DoesNotContain:
					return Tr.Translate("does not contain");
				default:
					return anOp.ToString();
			}
		}
	}

	/// <summary>
	/// Pairs an operation with a list of string items. Clear resets the operation to None and
	/// empties the list.
	/// </summary>
	public class DTContentFilter
	{
		public const string XMLTAG = "DTContentFilter";

		private AlfaDsFilterOperation operation = AlfaDsFilterOperation.None;
		private AlfaStrArray items = new AlfaStrArray();

		public DTContentFilter()
		{
		}

		public AlfaDsFilterOperation Operation
		{
			get { return operation; }
			set { operation = value; }
		}

		public void Clear()
		{
			operation = AlfaDsFilterOperation.None;
			items.Clear();
		}

		/// <summary>
		/// There is no setter, so callers change the list in place.
		/// </summary>
		public AlfaStrArray Items
		{
			get { return items; }
		}

		/// <summary>
		/// Writes the operation as an attribute, then one Item child element per string in list
		/// order.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("operation", operation.ToString());
			for (int i = 0; i < items.Count; i++)
			{
				xmlWriter.WriteElementString("Item", items[i]);
			}
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Items read from XML are appended to whatever the list already holds. An empty element
		/// returns right after the attribute, because it has no children and no end tag.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "operation":
						try
						{
							operation = (AlfaDsFilterOperation)System.Enum.Parse(typeof(AlfaDsFilterOperation), reader.Value, true);
						}
						catch
						{
						}
						break;
				}
			}

			// We moeten nu naar het element node omdat de pointer nu op een attribute node staat.
			reader.MoveToElement();

			if (reader.IsEmptyElement)
				return;

			// ReadElementContentAsString already leaves the reader on the node after the Item end
			// tag. The next pass therefore skips Read, or that node would be lost; with two
			// adjacent Items, the second would otherwise be missed.
			bool advance = true;
			while (!advance || reader.Read())
			{
				advance = true;
				switch (reader.NodeType)
				{
					case System.Xml.XmlNodeType.Element:
						switch (reader.Name)
						{
							case "Item":
								string s = reader.ReadElementContentAsString();
								items.Add(s);
								advance = false;
								break;
						}
						break;
					// This ends reading at the first end tag the loop sees, normally the closing
					// DTContentFilter tag.
					case System.Xml.XmlNodeType.EndElement:
						return;
				}
			}
		}
	}
}
