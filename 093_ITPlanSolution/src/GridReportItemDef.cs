/*
 * Describes a grid report item for the property grid and supplies the drop-down lists that two of
 * its entries need. GridReportItemTemplate lays out Common entries and Layout entries, and the
 * Layout entries match those of the cell template. ClassName and ShapeTemplate carry HasConverter,
 * and GridReportItemDescriptor handles exactly those two member names: it reports a collection for
 * them, marks it exclusive and builds the values from the current AlfaRunTimeEnv.ModelSource.
 * Every other member is left to AlfaObjDescriptor.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing;
using AlfaCore;
using PrideRen;

using QuanoLix;



using QuanoLix.Cryptography;
using System.ComponentModel.Design;
using System.Drawing.Drawing2D;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class GridReportItemTemplate
	{
		[AlfaDMember("Name", "Name", Group = "Common")]
		public string Name;
		[AlfaDMember("Class Name", "ClassName", Group = "Common", HasConverter = true)]
		public string ClassName;
		[AlfaDMember("Background Color", "BackColor", Group = "Common")]
		public Int32 BackColor;
		[AlfaDMember("Foreground Color", "ForeColor", Group = "Common")]
		public Int32 ForeColor;
		[AlfaDMember("Border Color", "BorderColor", Group = "Common")]
		public Int32 BorderColor;
		[AlfaDMember("Icon", "Picture", Group = "Common", IsEditable = true, HasPicture = true, EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.etDropDownList, Description = "Defines the name of the icon (22x22).")]
		public string Picture;
		[AlfaDMember("Rounded", "Rounded", Group = "Common")]
		public bool Rounded;
		[AlfaDMember("Show Class Icon", "ShowClassIcon", Group = "Common")]
		public bool ShowClassIcon;
		[AlfaDMember("Show Indicator", "ShowIndicator", Group = "Common")]
		public bool ShowIndicatorIcon;
		[AlfaDMember("Show Multiple Indicators", "ShowMultipleIndicators", Group = "Common")]
		public bool ShowMultipleIndicators;
		[AlfaDMember("Indicator Fill Policy", "FillPolicy", Group = "Common")]
		public IndicatorFillPolicy FillPolicy;
		[AlfaDMember("Item Size", "ItemSizeDesign", Group = "Common", DesignTemplate = "ITPlanSolution.SizeDesignTemplate,ITPlan")]
		public string ItemSize;
		[AlfaDMember("Text Attributes", "TextAttrDesign", Group = "Common", DesignTemplate = "ITPlanSolution.DiagramItemTextAttributesTemplate,ITPlan")]
		public string textAttr;
		[AlfaDMember("Format", "Format", Group = "Common")]
		public string Format;
		[AlfaDMember("Line Count", "LineCount", Group = "Layout")]
		public Int32 LineCount;
		[AlfaDMember("Item Spacing", "ItemSpacingDesign", Group = "Layout", DesignTemplate = "ITPlanSolution.Distance2DDesignTemplate,ITPlan")]
		public string ItemSpacing;
		[AlfaDMember("Item Padding", "ItemPaddingDesign", Group = "Layout", DesignTemplate = "ZendeLin.MarginsDesignTemplate,ZendeLin")]
		public string ItemPadding;
		[AlfaDMember("Item Layout Type", "ItemLayoutType", Group = "Layout")]
		public string ItemLayoutType;
		[AlfaDMember("Equal Width", "EqualWidth", Group = "Layout")]
		public bool EqualWidth;
		[AlfaDMember("Equal Height", "EqualHeight", Group = "Layout")]
		public bool EqualHeight;
		[AlfaDMember("Direction", "Direction", Group = "Layout")]
		public Int32 Direction;
		[AlfaDMember("Horizontal Alignment", "HorAlign", Group = "Layout")]
		public Int32 HorAlign;
		[AlfaDMember("Vertical Alignment", "VerAlign", Group = "Layout")]
		public Int32 VerAlign;
		/// <summary>
		/// This entry gives no Group, unlike every other entry in this template.
		/// </summary>
		[AlfaDMember("Diagram Item Template", "ShapeTemplate", HasConverter = true)]
		public string ShapeTemplate;
	}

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

		/// <summary>
		/// The same two strings are tested in HasMemberCollection, IsMemberCollectionExclusive and
		/// GetMemberCollection; keep all three in step, or a member could report a list that
		/// GetMemberCollection never builds.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassName")
				return true;
			if (md.Name == "ShapeTemplate")
				return true;
			return base.HasMemberCollection(md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassName")
				return true;
			if (md.Name == "ShapeTemplate")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}
		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{

			// The model source is read once before either branch, so it is fetched even for
			// members that the base class handles.
			AlfaModelSource anMs = AlfaRunTimeEnv.ModelSource;

			if (md.Name == "ClassName")
			{
				// When the model source yields no descriptor classes, no empty list is returned;
				// control passes the ShapeTemplate test, which fails for this name, and the base
				// collection is used.
				AlfaStrArray names = GridReport.GetDescriptorClasses(anMs);
				if (names.Count > 0)
					return new TypeConverter.StandardValuesCollection(names);

			}
			if (md.Name == "ShapeTemplate")
			{
				// Unlike the ClassName branch, this one returns the list even when
				// GetAvailableShapeTemplates finds no templates, so ShapeTemplate then offers an
				// empty list instead of the base collection.
				AlfaStrArray templates = new AlfaStrArray();
				templates.Set(AlfaDMDesigner.GetAvailableShapeTemplates(anMs.Context, false, false, true));
				return new TypeConverter.StandardValuesCollection(templates);
			}

			return base.GetMemberCollection(md);

		}
	}  // end of class GridReportItemDescriptor

} // End of namespace ITPlanSolution
