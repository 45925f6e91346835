/*
 * Lets a property grid edit the diagram report as a whole and opens nested editors for its two
 * axes. The template's HAxeDef and VAxeDef members name the axis template as their design
 * template. GetNextDescriptor answers for them with an axis descriptor that wraps the matching
 * AxeDef and has this descriptor as its parent. Whether the vertical label alignment is shown
 * depends on the current label placement. That visibility is computed once at construction and
 * again after each successful change of the placement, followed by a grid refresh.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using AlfaCore;

using QuanoLix;
using QuanoLix.Cryptography;

using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class TechnologyAdoptionPhaseDiagramReportTemplate
	{
		/// <summary>
		/// Holds the same assembly-qualified template name that the two axis members spell out
		/// inline in their attributes.
		/// </summary>
		private const string AxeTemplateDef = "ITPlanSolution.TechnologyAdoptionPhaseDiagramReportAxeTemplate,ITPlan";

		[AlfaDMember("Width", "Width", Group = "Common")]
		public int Width;

		[AlfaDMember("Height", "Height", Group = "Common")]
		public int Height;

		[AlfaDMember("Horizontal Shells Labels Alignment", "HorizontalShellsLabelsAlignment", Group = "Common")]
		public int HorizontalShellsLabelsAlignment;

		[AlfaDMember("Position of Vertical Shell Labels", "VerticalShellsLabelsPlacement", Group = "Common")]
		public int HorizontalShellsLabelsPlacement;

		[AlfaDMember("Vertical Shells Labels Alignment", "VerticalShellsLabelsAlignment", Group = "Common")]
		public int VerticalShellsLabelsAlignment;

		[AlfaDMember("Horizontal Axis", "HAxeDef", DesignTemplate = "ITPlanSolution.TechnologyAdoptionPhaseDiagramReportAxeTemplate,ITPlan", Group = "Common")]
		public int HAxeDef;

		[AlfaDMember("Vertical Axis", "VAxeDef", DesignTemplate = "ITPlanSolution.TechnologyAdoptionPhaseDiagramReportAxeTemplate,ITPlan", Group = "Common")]
		public int VAxeDef;


		[AlfaDMember("Foreground Color", "ForegroundColor", Group = "Common")]
		public int ForegroundColor;

		[AlfaDMember("Background Color", "BackgroundColor", Group = "Common")]
		public int BackgroundColor;

		[AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
		public int ShowLegend;
	}


	public class TechnologyAdoptionPhaseDiagramReportDescriptor : AlfaObjDescriptor
	{
		public TechnologyAdoptionPhaseDiagramReportDescriptor(IAlfaPropertyGrid aGrid, TechnologyAdoptionPhaseDiagramReportDef anObject)
			: base(aGrid, anObject, "Report Description",
			 		 typeof(TechnologyAdoptionPhaseDiagramReportTemplate).FullName + "," + typeof(TechnologyAdoptionPhaseDiagramReportTemplate).Assembly.GetName().Name)
		{
			// Visibility has to match the report's stored placement before the grid first shows
			// the members.
			SetFieldsVisibility();

		} // public TechnologyAdoptionPhaseDiagramReportDescriptor(...)

		public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
		{
			switch (attr.Getter)
			{
				// The axis descriptor edits the AxeDef object held by the report, so axis edits
				// apply to the report itself.
				case "HAxeDef":
					return new TechnologyAdoptionPhaseDiagramReportAxeDescriptor(Grid, 
								 ((TechnologyAdoptionPhaseDiagramReportDef)baseObject).HAxeDef, this);

				case "VAxeDef":
					return new TechnologyAdoptionPhaseDiagramReportAxeDescriptor(Grid, 
								 ((TechnologyAdoptionPhaseDiagramReportDef)baseObject).VAxeDef, this);
			}

			// Members other than the two axes fall through to the base descriptor.
			return base.GetNextDescriptor(attr);

		} // public override AlfaObjDescriptor GetNextDescriptor(...)

		public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal) 
		{
			// The base change runs first; visibility is only recomputed when it reports success,
			// so a rejected value leaves the grid unchanged.
			bool retVal = base.ChangeMember(md,aVal);

			if (retVal && md.Name == "VerticalShellsLabelsPlacement")
			{
				SetFieldsVisibility();
				// The refresh makes the grid add or drop the alignment row right after the
				// placement changes.
				grid.Refresh();
			}
			
			return retVal;

		} // public override bool ChangeMember(...)


		private void SetFieldsVisibility()
		{
			TechnologyAdoptionPhaseDiagramReportDef artReport = (TechnologyAdoptionPhaseDiagramReportDef)baseObject;

			// The alignment row is shown only for InsideShell and OutsidePlotArea placements; any
			// other placement hides it.
			bool Value = artReport.VerticalShellsLabelsPlacement == TechnologyAdoptionPhaseDiagramGraphics.LabelsPlacement.InsideShell ||
							 artReport.VerticalShellsLabelsPlacement == TechnologyAdoptionPhaseDiagramGraphics.LabelsPlacement.OutsidePlotArea;

			SetMemberVisible("VerticalShellsLabelsAlignment", Value);

		} // private void SetFieldsVisibility()

	} // public class TechnologyAdoptionPhaseDiagramReportDescriptor : AlfaObjDescriptor


}
