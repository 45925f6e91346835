/*
 * Exposes the report definition to a property grid. The template lists one attribute-tagged field
 * per option, and each field's second attribute argument matches an AspectIndicatorsReportDef
 * property name. The descriptor passes the grid and the definition to AlfaObjDescriptor, along
 * with a title and the template's type name.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
 
namespace ITPlanSolution {

	[AlfaClass("AlfaDesignTemplate")]
	public class AspectIndicatorsReportTemplate {

		[AlfaDMemberAttribute("Report Layout", "ReportLayout", Group="Common")]
		public int ReportLayout;

		[AlfaDMemberAttribute("Indicator Grouping", "IndicatorGrouping", Group="Common")]
		public int IndicatorGrouping;

		[AlfaDMemberAttribute("Single Object", "SingleObject", Group="Common")]
		public int SingleObject;

		[AlfaDMemberAttribute("Comment Visible", "CommentVisible", Group="Common")]
		public int CommentVisible;

		[AlfaDMemberAttribute("Last Update Visible", "LastUpdateVisible", Group="Common")]
		public int LastUpdateVisible;

		[AlfaDMemberAttribute("Object Leading", "ObjectLeading", Group="Common")]
		public int ObjectLeading;

		[AlfaDMemberAttribute("Image Column", "ImageColumn", Group="Data")]
		public int ImageColumn;

		[AlfaDMemberAttribute("Show As Icon", "ShowAsIcon", Group="Common")]
		public int ShowAsIcon;

	}

	public class AspectIndicatorsReportDescriptor:AlfaObjDescriptor {

		/// <summary>
		/// The type string has the form "type, assembly": here the template class in an assembly
		/// named ITPlan.
		/// </summary>
		public AspectIndicatorsReportDescriptor(IAlfaPropertyGrid aGrid, AspectIndicatorsReportDef anObject)
		: base(aGrid, anObject, "Report Description", "ITPlanSolution.AspectIndicatorsReportTemplate,ITPlan") {
		}
 
	}

}
