/*
 * Builds the label and shape settings of portfolio report items, stores them as XML attributes and
 * lets users edit them in a property grid. PortfolioReportLabelDef holds the column names for
 * label text and colors, plus a label height. PortfolioReportItemLabelingHelper turns those names
 * into column indexes once per data set in Init, then copies each row's values onto an item in
 * Fill, so Init must run first. PortfolioShapeSourceDef picks how an item's shape is found: a
 * fixed shape, a geometric shape from the definition or a query column, or an icon. The two
 * descriptors limit the grid's choices and, for shapes, show or hide fields as the selectors
 * change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Keeps one index per label column and uses -1 to mean not mapped. Init only overwrites an
	/// index when its name is set, so a reused instance keeps an index from an earlier Init for any
	/// name that is later left empty.
	/// </summary>
	internal class PortfolioReportItemLabelingHelper
	{
		/// <summary>
		/// Looks up each configured column name in the data set's column list and stores its
		/// position, so Fill can read rows by index instead of by name. Example: with
		/// LabelTextColumn "Owner" and columns [Id, Owner], ItemLabelTextColumnIndex becomes 1.
		/// </summary>
		internal void Init(AlfaDataSet aDs, PortfolioReportLabelDef labelDef)
		{
			AlfaStrArray columns = aDs.Columns;
			if (labelDef.LabelTextColumn.HasContent())
				ItemLabelTextColumnIndex = columns.IndexOf(labelDef.LabelTextColumn);
			if (labelDef.LabelForeColorColumn.HasContent())
				ItemLabelForeColorColumnIndex = columns.IndexOf(labelDef.LabelForeColorColumn);
			if (labelDef.LabelBackgroundColorColumn.HasContent())
				ItemLabelBackgroundColorColumIndex = columns.IndexOf(labelDef.LabelBackgroundColorColumn);
			if (labelDef.LabelBorderColorColumn.HasContent())
				ItemLabelBorderColorColumnIndex = columns.IndexOf(labelDef.LabelBorderColorColumn);
			if (labelDef.LabelConnectionColorColumn.HasContent())
				ItemLabelConnectionColorColumnIndex = columns.IndexOf(labelDef.LabelConnectionColorColumn);
			// The height is copied as text and is not looked up as a column. When it is empty the
			// field stays null, and every item later receives null.
			if (labelDef.LabelHeight.HasContent()) tempLabelHeight = labelDef.LabelHeight;
		}
		/// <summary>
		/// Sets every label property on the item for one row. An unmapped text column gives an
		/// empty string, and each unmapped color gives null rather than a default color. If Init
		/// was never called, all indexes are still -1, so the item gets empty text and no colors.
		/// The height is the same for every row.
		/// </summary>
		internal void Fill(AlfaDataSetRow aRow, AlfaPortfolioItem item)
		{
			item.LabelText = ItemLabelTextColumnIndex >= 0 ? aRow.GetString(ItemLabelTextColumnIndex, true) : String.Empty;
			item.LabelForeColor = ItemLabelForeColorColumnIndex < 0 ? (Color?) null : aRow.GetColorNullable(ItemLabelForeColorColumnIndex);
			item.LabelBackgroundColor = ItemLabelBackgroundColorColumIndex < 0 ? (Color?) null : aRow.GetColorNullable(ItemLabelBackgroundColorColumIndex);
			item.LabelBorderColor = ItemLabelBorderColorColumnIndex < 0 ? (Color?) null : aRow.GetColorNullable(ItemLabelBorderColorColumnIndex);
			item.LabelConnectionColor = ItemLabelConnectionColorColumnIndex < 0 ? (Color?) null : aRow.GetColorNullable(ItemLabelConnectionColorColumnIndex);
			item.LabelHeight = tempLabelHeight;
		}

		#region Local variables
		/// <summary>
		/// -1 is the "no column" marker that Fill tests with &gt;= 0 or &lt; 0.
		/// </summary>
		private int ItemLabelTextColumnIndex = -1;
		private int ItemLabelForeColorColumnIndex = -1;
		private int ItemLabelBackgroundColorColumIndex = -1;
		private int ItemLabelBorderColorColumnIndex = -1;
		private int ItemLabelConnectionColorColumnIndex = -1;
		private string tempLabelHeight;
		#endregion
	}
	public class PortfolioReportLabelDef
	{
		#region Constants

		public const string XMLTAG = "PortfolioReportLabelDef";

		#endregion

		#region ISerializable Members

		/// <summary>
		/// Reads the attributes of the element the reader is on, by index. Unknown attribute names
		/// are ignored, and any property whose attribute is absent keeps its current value, which
		/// is empty by default. Values are taken as raw text without checking that the columns
		/// exist.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "LabelTextColumn":
						LabelTextColumn = reader.Value;
						break;
					case "LabelForeColorColumn":
						LabelForeColorColumn = reader.Value;
						break;
					case "LabelBackgroundColorColumn":
						LabelBackgroundColorColumn = reader.Value;
						break;
					case "LabelBorderColorColumn":
						LabelBorderColorColumn = reader.Value;
						break;
					case "LabelConnectionColorColumn":
						LabelConnectionColorColumn = reader.Value;
						break;
					case "LabelHeight":
						LabelHeight = reader.Value;
						break;
				}
			}
		}
		/// <summary>
		/// Skips empty values, so an empty property round-trips as an absent attribute, and ReadXml
		/// then leaves it at its empty default.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			if (!LabelTextColumn.IsEmptyOrNull())
				xmlWriter.WriteAttributeString("LabelTextColumn", LabelTextColumn);
			if (!LabelForeColorColumn.IsEmptyOrNull())
				xmlWriter.WriteAttributeString("LabelForeColorColumn", LabelForeColorColumn);
			if (!LabelBackgroundColorColumn.IsEmptyOrNull())
				xmlWriter.WriteAttributeString("LabelBackgroundColorColumn", LabelBackgroundColorColumn);
			if (!LabelBorderColorColumn.IsEmptyOrNull())
				xmlWriter.WriteAttributeString("LabelBorderColorColumn", LabelBorderColorColumn);
			if (!LabelConnectionColorColumn.IsEmptyOrNull())
				xmlWriter.WriteAttributeString("LabelConnectionColorColumn", LabelConnectionColorColumn);
			if (!LabelHeight.IsEmptyOrNull())
				xmlWriter.WriteAttributeString("LabelHeight", LabelHeight);

			xmlWriter.WriteEndElement();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Empty strings, not null, are the defaults, so HasContent and IsEmptyOrNull checks work
		/// on a freshly built object.
		/// </summary>
		public string LabelTextColumn { get; set; } = string.Empty;
		public string LabelForeColorColumn { get; set; } = string.Empty;
		public string LabelBackgroundColorColumn { get; set; } = string.Empty;
		public string LabelBorderColorColumn { get; set; } = string.Empty;
		public string LabelConnectionColorColumn { get; set; } = string.Empty;
		public string LabelHeight { get; set; } = string.Empty;
		#endregion
	}

	/// <summary>
	/// Its fields only describe grid rows. Each nameof argument points at the
	/// PortfolioReportLabelDef property that the row stands for.
	/// </summary>
	[AlfaClass(AlfaClassAttribute.DesignTemplate)]
	public class PortfolioLabelTemplate
	{
		#region Constants

		private const string LabelGroupName = "Label";

		#endregion

		#region Public properties

		[AlfaDMember("Label Text Column", nameof(PortfolioReportLabelDef.LabelTextColumn), Group = LabelGroupName, IsEditable = true)]
		public string labelTextColumn;

		[AlfaDMember("Label Forecolor Column", nameof(PortfolioReportLabelDef.LabelForeColorColumn), Group = LabelGroupName, IsEditable = true)]
		public string labelForeColorColumn;

		[AlfaDMember("Label Background Column", nameof(PortfolioReportLabelDef.LabelBackgroundColorColumn), Group = LabelGroupName, IsEditable = true)]
		public string labelBackgroundColorColumn;

		[AlfaDMember("Label Border Color Column", nameof(PortfolioReportLabelDef.LabelBorderColorColumn), Group = LabelGroupName, IsEditable = true)]
		public string labelBorderColorColumn;

		[AlfaDMember("Label Connection Color Column", nameof(PortfolioReportLabelDef.LabelConnectionColorColumn), Group = LabelGroupName, IsEditable = true)]
		public string labelConnectionColorColumn;

		/// <summary>
		/// This is the row whose choices PortfolioReportLabelDescriptor limits to its fixed list of
		/// heights.
		/// </summary>
		[AlfaDMember("Label Height", nameof(PortfolioReportLabelDef.LabelHeight), Group = LabelGroupName, IsEditable = true, HasConverter = true)]
		public string labelHeight;

		#endregion
	}
	public class PortfolioReportLabelDescriptor : AlfaObjDescriptor
	{
		#region Construction

		/// <summary>
		/// The template is named by an assembly-qualified string, so the compiler does not check
		/// it; renaming PortfolioLabelTemplate or its assembly means updating this text by hand.
		/// </summary>
		public PortfolioReportLabelDescriptor(IAlfaPropertyGrid aGrid, PortfolioReportLabelDef anObject, AlfaObjDescriptor aParent)
			: base(aGrid, anObject, "Portfolio Label", "ITPlanSolution.PortfolioLabelTemplate,ITPlan", aParent)
		{
		}

		#endregion
		#region Public overrides

		/// <summary>
		/// Reports a value list only for LabelHeight; every other member falls through to the base
		/// behavior.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "LabelHeight") return true;
			return base.HasMemberCollection(md);
		}
		/// <summary>
		/// Marking the list exclusive for LabelHeight restricts the grid to the listed values, not
		/// free text.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "LabelHeight") return true;
			return base.IsMemberCollectionExclusive(md);
		}
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			// Example: the LabelHeight drop-down offers S, M and L in that order.
			if (md.Name == "LabelHeight") return new System.ComponentModel.TypeConverter.StandardValuesCollection(AllowedLabelHeights);
			return base.GetMemberCollection(md);
		}

		#endregion
		#region Local variables
		private readonly string[] AllowedLabelHeights = { "S", "M", "L" };
		#endregion
	}

	public class PortfolioShapeSourceDef
	{
		#region Constants

		public const string XMLTAG = "PortfolioShapeSourceDef";

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets <see cref="PortfolioItemShapeType"/>.
		/// </summary>
		public PortfolioItemShapeType ItemShapeType { get; set; }
		/// <summary>
		/// Gets or sets shape if <see cref="ItemShapeType"/> equals to <see cref="PortfolioItemShapeType.FixedShape"/>.
		/// </summary>
		public AlfaMilestoneShape FixedItemShape { get; set; } = AlfaMilestoneShape.Circle;
		/// <summary>
		/// Gets or sets shape name column if <see cref="ItemShapeType"/> equals to <see cref="PortfolioItemShapeType.GeometricShape"/>.
		/// </summary>
		public string ItemShapeNameColumn { get; set; } = string.Empty;
		/// <summary>
		/// Gets or sets icon name column if <see cref="ItemShapeType"/> equals to <see cref="PortfolioItemShapeType.Icon"/>.
		/// </summary>
		public string ItemIconNameColumn { get; set; } = string.Empty;
		/// <summary>
		/// Gets or sets shape source for the item <see cref="ItemShapeType"/> equals to <see cref="PortfolioItemShapeType.GeometricShape"/>.
		/// </summary>
		public PortfolioItemShapeSource ItemShapeSource { get; set; } = PortfolioItemShapeSource.ReportDefinition;
		/// <summary>
		/// Gets or sets icon source if <see cref="ItemShapeType"/> equals to <see cref="PortfolioItemShapeType.Icon"/>.
		/// </summary>
		public PortfolioItemIconSource ItemIconSource { get; set; } = PortfolioItemIconSource.Object;
		#endregion
		#region Public overrides

		/// <summary>
		/// Builds a short summary of the current choice. Example: GeometricShape from Query with
		/// column "Shape" gives the translated "Shape from Query" followed by ": Shape". Icon from
		/// Object gives the literal "Object Icon", and FixedShape with the default gives "Circle".
		/// Unknown shape types fall back to the type name.
		/// </summary>
		public override string ToString()
		{
			switch (ItemShapeType)
			{
				case PortfolioItemShapeType.FixedShape:
					return FixedItemShape.ToString();
				case PortfolioItemShapeType.GeometricShape:
					return ItemShapeSource == PortfolioItemShapeSource.ReportDefinition ? FixedItemShape.ToString() : SolTr.Translate("Shape from Query") + ": " + ItemShapeNameColumn;
				case PortfolioItemShapeType.Icon:
					return ItemIconSource == PortfolioItemIconSource.Object ? "Object Icon" : SolTr.Translate("Icon Name from Query") + ": " + ItemIconNameColumn;
				default:
					return base.ToString();
			}
		}

		#endregion
		#region Public methods

		/// <summary>
		/// Throws only when a shape or icon is taken from a query but no column name is set.
		/// FixedShape, and the ReportDefinition or Object sources, always pass.
		/// </summary>
		public void Validate()
		{
			switch (ItemShapeType)
			{
				case PortfolioItemShapeType.GeometricShape when ItemShapeSource == PortfolioItemShapeSource.Query && ItemShapeNameColumn.IsEmptyOrNull():
					throw new AlfaSolutionException(SolTr.Translate("Shape Name Column must be defined."));
				case PortfolioItemShapeType.Icon when ItemIconSource == PortfolioItemIconSource.Query && ItemIconNameColumn.IsEmptyOrNull():
					throw new AlfaSolutionException(SolTr.Translate("The Icon Name Column attribute must be defined."));
			}
		}
		#endregion

		/// <summary>
		/// Enum attributes go through Enum.TryParse, so a value that fails to parse is skipped and
		/// the property keeps its current value. Column names are taken as raw text.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "ItemShapeType":
						if (Enum.TryParse(reader.Value, out PortfolioItemShapeType itemShapeType))
							ItemShapeType = itemShapeType;
						break;
					case "FixedItemShape":
						if (Enum.TryParse(reader.Value, out AlfaMilestoneShape fixedItemShape))
							FixedItemShape = fixedItemShape;
						break;
					case "ItemShapeSource":
						if (Enum.TryParse(reader.Value, out PortfolioItemShapeSource itemShapeSource))
							ItemShapeSource = itemShapeSource;
						break;
					case "ItemShapeNameColumn":
						ItemShapeNameColumn = reader.Value;
						break;
					case "ItemIconSource":
						if (Enum.TryParse(reader.Value, out PortfolioItemIconSource itemIconSource))
							ItemIconSource = itemIconSource;
						break;
					case "ItemIconNameColumn":
						ItemIconNameColumn = reader.Value;
						break;
				}
			}
		}

		/// <summary>
		/// All four enum selectors are always written by name, which ReadXml parses back. The two
		/// column names appear only when they are set.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("ItemShapeType", ItemShapeType.ToString());
			xmlWriter.WriteAttributeString("FixedItemShape", FixedItemShape.ToString());
			xmlWriter.WriteAttributeString("ItemShapeSource", ItemShapeSource.ToString());
			xmlWriter.WriteAttributeString("ItemIconSource", ItemIconSource.ToString());
			if (!ItemShapeNameColumn.IsEmptyOrNull())
				xmlWriter.WriteAttributeString("ItemShapeNameColumn", ItemShapeNameColumn);
			if (!ItemIconNameColumn.IsEmptyOrNull())
				xmlWriter.WriteAttributeString("ItemIconNameColumn", ItemIconNameColumn);
			xmlWriter.WriteEndElement();
		}
	}

	/// <summary>
	/// Its field names match the PortfolioShapeSourceDef property names, which the descriptor
	/// compares with md.Name, so a rename must be made in both places.
	/// </summary>
	[AlfaClass(AlfaClassAttribute.DesignTemplate)]
	public class PortfolioShapeSourceDesignTemplate
	{
		#region Constants

		private const string ShapeGroupName = "Shape Definition";

		#endregion

		#region Public properties

		[AlfaDMember("Shape Type", nameof(ItemShapeType), Group = ShapeGroupName, IsEditable = true)]
		public int ItemShapeType;

		[AlfaDMember("Shape Source", nameof(ItemShapeSource), Group = ShapeGroupName, IsEditable = true)]
		public int ItemShapeSource;

		/// <summary>
		/// The grid gets this row's values and their conversion from
		/// PortfolioShapeSourceDescriptor, through AllowedFixedShapes, ConvertMemberFrom and
		/// ConvertMemberTo.
		/// </summary>
		[AlfaDMember("Fixed Shape", nameof(FixedItemShape), Group = ShapeGroupName, IsEditable = false, HasConverter = true)]
		public int FixedItemShape;

		[AlfaDMember("Shape Name Column", nameof(ItemShapeNameColumn), Group = ShapeGroupName)]
		public int ItemShapeNameColumn;

		[AlfaDMember("Icon Source", nameof(ItemIconSource), Group = ShapeGroupName, IsEditable = true)]
		public int ItemIconSource;

		[AlfaDMember("Icon Name Column", nameof(ItemIconNameColumn), Group = ShapeGroupName)]
		public int ItemIconNameColumn;

		#endregion
	}

	public class PortfolioShapeSourceDescriptor : AlfaObjDescriptor
	{
		#region enums

		/// <summary>
		/// Lists every AlfaMilestoneShape name except Diamond, ordered by underlying value, as the
		/// choices for the fixed shape.
		/// </summary>
		private readonly string[] AllowedFixedShapes = Enum.GetNames(typeof(AlfaMilestoneShape)).Where(n => n != Enum.GetName(typeof(AlfaMilestoneShape), AlfaMilestoneShape.Diamond)).ToArray();
		#endregion
		#region Construction

		/// <summary>
		/// Runs CheckVisibility at once so the grid opens with fields matching the object's stored
		/// selections.
		/// </summary>
		public PortfolioShapeSourceDescriptor(IAlfaPropertyGrid aGrid, PortfolioShapeSourceDef anObject, AlfaObjDescriptor aParent)
			: base(aGrid, anObject, "Portfolio Shape Source", "ITPlanSolution.PortfolioShapeSourceDesignTemplate,ITPlan", aParent)
		{
			CheckVisibility();
		}

		#endregion
		#region Public overrides

		/// <summary>
		/// The base change is applied first, so CheckVisibility reads the new value. Visibility is
		/// recomputed only when one of the three selectors changed; other edits leave it as it is.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			var result = base.ChangeMember(md, aVal);
			if (visibilityAffectingElements.Contains(md.Name))
			{
				CheckVisibility();
			}
			return result;
		}
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "FixedItemShape") return true;
			return base.HasMemberCollection(md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "FixedItemShape") return true;
			return base.IsMemberCollectionExclusive(md);
		}
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "FixedItemShape") return new System.ComponentModel.TypeConverter.StandardValuesCollection(AllowedFixedShapes);
			return base.GetMemberCollection(md);
		}
		public override object ConvertMemberFrom(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val)
		{
			// Turns the selected name back into the enum value. Enum.Parse throws if the string is
			// not a defined name.
			if (md.Name == "FixedItemShape") return Enum.Parse(typeof(AlfaMilestoneShape), (string) val);
			return base.ConvertMemberFrom(md, ci, val);
		}
		public override object ConvertMemberTo(AlfaMemberDescriptor md, System.Globalization.CultureInfo ci, object val, Type aType)
		{
			// Shows the stored enum as its name (Circle becomes "Circle"). Values that are already
			// strings go to the base converter.
			if (md.Name == "FixedItemShape" && !(val is string)) return Enum.GetName(typeof(AlfaMilestoneShape), val);
			return base.ConvertMemberTo(md, ci, val, aType);
		}

		#endregion
		#region Private methods

		/// <summary>
		/// Each known shape type sets the visibility of all five dependent fields, so no earlier
		/// state carries over. A shape type not handled here changes nothing. Example:
		/// GeometricShape with Query shows Shape Source and Shape Name Column and hides the other
		/// three.
		/// </summary>
		private void CheckVisibility()
		{
			var baseObject = (PortfolioShapeSourceDef)this.baseObject;
			switch (baseObject.ItemShapeType)
			{
				case PortfolioItemShapeType.FixedShape:
					// For a fixed shape, every dependent field is hidden, including the
					// fixed-shape picker itself.
					SetMemberVisible(new[] { nameof(PortfolioShapeSourceDef.ItemShapeNameColumn), nameof(PortfolioShapeSourceDef.ItemIconNameColumn), nameof(PortfolioShapeSourceDef.ItemIconSource), nameof(PortfolioShapeSourceDef.ItemShapeSource), nameof(PortfolioShapeSourceDef.FixedItemShape) }, false);
					break;
				case PortfolioItemShapeType.GeometricShape:
					SetMemberVisible(nameof(PortfolioShapeSourceDef.ItemShapeSource), true);
					switch (baseObject.ItemShapeSource)
					{
						case PortfolioItemShapeSource.ReportDefinition:
							SetMemberVisible(new[] { nameof(PortfolioShapeSourceDef.ItemShapeNameColumn), nameof(PortfolioShapeSourceDef.ItemIconNameColumn), nameof(PortfolioShapeSourceDef.ItemIconSource) }, false);
							SetMemberVisible(nameof(PortfolioShapeSourceDef.FixedItemShape), true);
							break;
						case PortfolioItemShapeSource.Query:
							SetMemberVisible(new[] { nameof(PortfolioShapeSourceDef.FixedItemShape), nameof(PortfolioShapeSourceDef.ItemIconNameColumn), nameof(PortfolioShapeSourceDef.ItemIconSource) }, false);
							SetMemberVisible(nameof(PortfolioShapeSourceDef.ItemShapeNameColumn), true);
							break;
					}
					break;
				case PortfolioItemShapeType.Icon:
					SetMemberVisible(new[] { nameof(PortfolioShapeSourceDef.ItemShapeNameColumn), nameof(PortfolioShapeSourceDef.ItemShapeSource), nameof(PortfolioShapeSourceDef.FixedItemShape) }, false);
					SetMemberVisible(nameof(PortfolioShapeSourceDef.ItemIconSource), true);
					// The icon name column is shown only for the Query icon source. The Object
					// source hides it.
					SetMemberVisible(nameof(PortfolioShapeSourceDef.ItemIconNameColumn), baseObject.ItemIconSource == PortfolioItemIconSource.Query);
					break;

			}
		}
		#endregion
		#region Local variables
		/// <summary>
		/// Only edits to these members change which fields apply, so ChangeMember checks this list
		/// before redrawing visibility.
		/// </summary>
		private static readonly string[] visibilityAffectingElements = { nameof(PortfolioShapeSourceDef.ItemShapeType), nameof(PortfolioShapeSourceDef.ItemIconSource), nameof(PortfolioShapeSourceDef.ItemShapeSource) };
		#endregion
	}
}
