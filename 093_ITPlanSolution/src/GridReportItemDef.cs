using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing;
using AlfaCore;
using PrideRen;

using QuanoLix;

using CyriZa;

using ITPlanData;

using QuanoLix.Cryptography;
using System.ComponentModel.Design;
using System.Drawing.Drawing2D;
using ZendeLin;

namespace ITPlanSolution
{
	/// <summary>
	/// Design template for a single report item; it adds name, indicator, format, layout and shape
	/// template settings to the default item fields.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class GridReportItemTemplate
	{
		[AlfaDMember(Name = "Name", Alias = "Name", Group = "Common")]
		public string Name;
		/// <summary>
		/// HasConverter lets the grid fill this field from the class list that the descriptor
		/// returns.
		/// </summary>
		[AlfaDMember(Name = "Class Name", Alias = "ClassName", Group = "Common", HasConverter = true)]
		public string ClassName;
		[AlfaDMember(Name = "Background Color", Alias = "BackColor", Group = "Common")]
		public Int32 BackColor;
		[AlfaDMember(Name = "Foreground Color", Alias = "ForeColor", Group = "Common")]
		public Int32 ForeColor;
		[AlfaDMember(Name = "Border Color", Alias = "BorderColor", Group = "Common")]
		public Int32 BorderColor;
		[AlfaDMember(Name = "Icon", Alias = "Picture", Group = "Common", IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.DropDownList, Description = "Defines the name of the icon (22x22).")]
		public string Picture;
		[AlfaDMember(Name = "Rounded", Alias = "Rounded", Group = "Common")]
		public bool Rounded;
		[AlfaDMember(Name = "Show Class Icon", Alias = "ShowClassIcon", Group = "Common")]
		public bool ShowClassIcon;
		[AlfaDMember(Name = "Show Indicator", Alias = "ShowIndicator", Group = "Common")]
		public bool ShowIndicatorIcon;
		[AlfaDMember(Name = "Show Multiple Indicators", Alias = "ShowMultipleIndicators", Group = "Common")]
		public bool ShowMultipleIndicators;
		[AlfaDMember(Name = "Indicator Fill Policy", Alias = "FillPolicy", Group = "Common")]
		public IndicatorFillPolicy FillPolicy;
		[AlfaDMember(Name = "Item Size", Alias = "ItemSizeDesign", Group = "Common", DesignTemplate = "ITPlanSolution.SizeDesignTemplate,ITPlan")]
		public string ItemSize;
		[AlfaDMember(Name = "Text Attributes", Alias = "TextAttrDesign", Group = "Common", DesignTemplate = "ITPlanSolution.DiagramItemTextAttributesTemplate,ITPlan")]
		public string textAttr;
		[AlfaDMember(Name = "Format", Alias = "Format", Group = "Common")]
		public string Format;
		[AlfaDMember(Name = "Line Count", Alias = "LineCount", Group = "Layout")]
		public Int32 LineCount;
		[AlfaDMember(Name = "Item Spacing", Alias = "ItemSpacingDesign", Group = "Layout", DesignTemplate = "ITPlanSolution.Distance2DDesignTemplate,ITPlan")]
		public string ItemSpacing;
		[AlfaDMember(Name = "Item Padding", Alias = "ItemPaddingDesign", Group = "Layout", DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin")]
		public string ItemPadding;
		[AlfaDMember(Name = "Item Layout Type", Alias = "ItemLayoutType", Group = "Layout")]
		public string ItemLayoutType;
		[AlfaDMember(Name = "Equal Width", Alias = "EqualWidth", Group = "Layout")]
		public bool EqualWidth;
		[AlfaDMember(Name = "Equal Height", Alias = "EqualHeight", Group = "Layout")]
		public bool EqualHeight;
		[AlfaDMember(Name = "Direction", Alias = "Direction", Group = "Layout")]
		public Int32 Direction;
		[AlfaDMember(Name = "Horizontal Alignment", Alias = "HorAlign", Group = "Layout")]
		public Int32 HorAlign;
		[AlfaDMember(Name = "Vertical Alignment", Alias = "VerAlign", Group = "Layout")]
		public Int32 VerAlign;
		/// <summary>
		/// This member has no Group, so it appears outside Common and Layout; the descriptor
		/// supplies its drop-down list of shape templates.
		/// </summary>
		[AlfaDMember(Name = "Diagram Item Template", Alias = "ShapeTemplate", HasConverter = true)]
		public string ShapeTemplate;
	}

	/// <summary>
	/// Property-grid descriptor for a GridReportItemDef that supplies drop-down lists for ClassName
	/// and ShapeTemplate.
	/// </summary>
	public class GridReportItemDescriptor : AlfaObjDescriptor
	{
		public GridReportItemDescriptor(IAlfaPropertyGrid aGrid, GridReportItemDef anObject)
			: base(aGrid, anObject, "Report Item Description", "ITPlanSolution.GridReportItemTemplate,ITPlan")
		{
		}
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			return base.ChangeMember(md, aVal);
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			// Member names are compared with the exact strings, so renaming a template field needs
			// the same change in these three methods.
			if (md.Name == "ClassName")
				return true;
			if (md.Name == "ShapeTemplate")
				return true;
			return base.HasMemberCollection(md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			// Exclusive lists restrict the values to the offered entries and do not accept free
			// text.
			if (md.Name == "ClassName")
				return true;
			if (md.Name == "ShapeTemplate")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}
		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{

			// The model source is read once from the runtime environment and used for the class
			// lookup.
			AlfaModelSource anMs = AlfaRunTimeEnv.ModelSource;

			if (md.Name == "ClassName")
			{
				AlfaStrArray names = GridReport.GetDescriptorClasses(anMs);
				// With no descriptor classes found, the lookup falls through to the base
				// collection instead of returning an empty list.
				if (names.Count > 0)
					return new TypeConverter.StandardValuesCollection(names);

			}
			if (md.Name == "ShapeTemplate")
			{
				AlfaStrArray templates = new AlfaStrArray();
				// Unlike ClassName, the template list is always returned, even when it is empty.
				templates.Set(AlfaDMDesigner.GetAvailableShapeTemplates(ms.Context, false, false, true));
				return new TypeConverter.StandardValuesCollection(templates);
			}

			return base.GetMemberCollection(md);

		}
	}  // end of class GridReportItemDescriptor

} // End of namespace ITPlanSolution
