/*
 * Declares how a grid report cell appears in the property grid, and the descriptor that links a
 * GridReportCellDef to that layout. Each attributed field of GridReportCellTemplate gives a
 * caption, a member name and a group (Common or Layout). GridReportCellDescriptor passes the
 * template's Type,Assembly name to AlfaObjDescriptor, and its overrides return the base result
 * unchanged.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class GridReportCellTemplate
	{
		[AlfaDMember("Name", "Name", Group = "Common")]
		public string Name;
		[AlfaDMember("Layout Type", "LayoutType", Group = "Common")]
		public Int32 LayoutType;
		/// <summary>
		/// Field type and name need not match the entry: rect is an Int32 here, but its entry names
		/// RectangleDesign and points DesignTemplate at another template, given as a Type,Assembly
		/// string.
		/// </summary>
		[AlfaDMember("Rectangle", "RectangleDesign", Group = "Common", DesignTemplate = "ITPlanSolution.RectangleDesignTemplate,ITPlan")]
		public Int32 rect;
		[AlfaDMember("Caption", "Caption", Group = "Common")]
		public string Caption;
		[AlfaDMember("Caption Height", "CaptionHeight", Group = "Common")]
		public Int32 CaptionHeight;
		[AlfaDMember("Background Color", "BackColor", Group = "Common")]
		public Int32 BackColor;
		[AlfaDMember("Foreground Color", "ForeColor", Group = "Common")]
		public Int32 ForeColor;
		[AlfaDMember("Border Color", "BorderColor", Group = "Common")]
		public Int32 BorderColor;
		[AlfaDMember("Tree Color", "TreeColor", Group = "Common")]
		public Int32 TreeColor;
		[AlfaDMember("Tree Font Height", "TreeFontHeight", Group = "Common")]
		public Int32 TreeFontHeight;
		[AlfaDMember("Auto Fit", "AutoFit", Group = "Common")]
		public bool AutoFit;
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
	}

	public class GridReportCellDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// The last argument must keep matching the template's namespace, class and assembly names;
		/// if GridReportCellTemplate is renamed, this string names a type that no longer exists.
		/// </summary>
		public GridReportCellDescriptor(IAlfaPropertyGrid aGrid, GridReportCellDef anObject)
			: base(aGrid, anObject, "Report Cell Description", "ITPlanSolution.GridReportCellTemplate,ITPlan")
		{
		}

		/// <summary>
		/// ChangeMember, HasMemberCollection and IsMemberCollectionExclusive only return the base
		/// result, so the cell has no member with a choice list of its own;
		/// GridReportItemDescriptor shows the pattern for adding one.
		/// </summary>
		public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
		{
			return base.ChangeMember(md, aVal);
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			return base.HasMemberCollection(md);
		}
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			return base.IsMemberCollectionExclusive(md);

		}
	}  // end of class GridReportCellDescriptor

} // End of namespace ITPlanSolution
