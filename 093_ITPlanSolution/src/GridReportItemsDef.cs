/*
 * Describes the default item of a grid report as a smaller form of the item layout.
 * GridReportDefaultItemTemplate keeps seven Common entries from GridReportItemTemplate and drops
 * the name, flags, format, layout and shape template entries. GridReportDefaultItemDescriptor
 * links the same GridReportItemDef type to this smaller template, and ClassName is the only member
 * that gets a choice list.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class GridReportDefaultItemTemplate
	{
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
		[AlfaDMember("Item Size", "ItemSizeDesign", Group = "Common", DesignTemplate = "ITPlanSolution.SizeDesignTemplate,ITPlan")]
		public string ItemSize;
		[AlfaDMember("Text Attributes", "TextAttrDesign", Group = "Common", DesignTemplate = "ITPlanSolution.DiagramItemTextAttributesTemplate,ITPlan")]
		public string textAttr;
	}

	public class GridReportDefaultItemDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// Like GridReportItemDescriptor, this takes a GridReportItemDef; the template name passed
		/// here is what makes the reduced layout appear instead of the full one.
		/// </summary>
		public GridReportDefaultItemDescriptor(IAlfaPropertyGrid aGrid, GridReportItemDef anObject)
			: base(aGrid, anObject, "Default Report Item Description", "ITPlanSolution.GridReportDefaultItemTemplate,ITPlan")
		{
		}
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			return base.ChangeMember(md, aVal);
		}

		/// <summary>
		/// ClassName is the only name handled here, because this template has no ShapeTemplate
		/// entry.
		/// </summary>
		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassName")
				return true;
			return base.HasMemberCollection(md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "ClassName")
				return true;
			return base.IsMemberCollectionExclusive(md);
		}
		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{

			AlfaModelSource anMs = AlfaRunTimeEnv.ModelSource;

			if (md.Name == "ClassName")
			{
				// If there are no descriptor classes, the base collection is returned instead of
				// an empty list, the same fallback as in GridReportItemDescriptor.
				AlfaStrArray names = GridReport.GetDescriptorClasses(anMs);
				if (names.Count > 0)
					return new TypeConverter.StandardValuesCollection(names);

			}

			return base.GetMemberCollection(md);

		}
	}  // end of class GridReportDefaultItemDescriptor

} // End of namespace ITPlanSolution
