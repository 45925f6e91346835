/*
 * Lets a property grid edit the query that supplies the diagram's points. The template extends the
 * common query template with Data-group members that each name a result column. These cover which
 * curve and vertical shell a point belongs to, its offset within the shell, its text and tooltip,
 * and its colours. They also cover its shape, icon and maximum shape size, its legend group and
 * caption, and reference and view columns. The descriptor binds a PointsQueryDef to this template
 * and hides the Name member inherited from the base query descriptor.
 */
using System.ComponentModel;

using AlfaCore;

using QuanoLix;
using QuanoLix.Cryptography;

using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class TechnologyAdoptionPhaseDiagramReportPointsQueryTemplate : ReportQueryBaseTemplate
	{
		[AlfaDMember("Curve ID Column", "CurveIDColName", Group = "Data")]
		public int CurveIDColName;

		/// <summary>
		/// Per its label, this column gives the ID of the vertical shell each point is placed in.
		/// </summary>
		[AlfaDMember("Vertical Shell ID Column", "ShellIDColName", Group = "Data")]
		public int ShellIDColName;

		/// <summary>
		/// Per its label, the column's value is an offset expressed as a percentage of the shell's
		/// width, not an absolute position.
		/// </summary>
		[AlfaDMember("Offset in % of Shell Width Column", "ValueColName", Group = "Data")]
		public int ValueColName;

		[AlfaDMember("Text Column", "TextColName", Group = "Data")]
		public int TextColName;

		[AlfaDMember("Tooltip Column Name", "TooltipColName", Group = "Data")]
		public int TooltipColName;

		[AlfaDMember("Background Color Column",  "BackgroundColorColName", Group = "Data")]
		public int BackgroundColorColName;

		[AlfaDMember("Border Color Column", "BorderColorColName", Group = "Data")]
		public int BorderColorColName;

		[AlfaDMember("Text Color Column", "TextColorColName", Group = "Data")]
		public int TextColorColName;

		[AlfaDMember("Text Border Color Column", "TextBorderColorColName", Group = "Data")]
		public int TextBorderColorColName;

		[AlfaDMember("Shape Column", "ShapeColName", Group = "Data")]
		public int ShapeColName;

		[AlfaDMember("Icon Name Column", "IconNameColName", Group = "Data")]
		public int IconNameColName;

		/// <summary>
		/// Per its label, this column caps a shape's largest dimension in pixels.
		/// </summary>
		[AlfaDMember("Maximum Dimension of Shape Column","ShapeMaxDimensionPixelsColName", Group = "Data")]
		public int ShapeMaxDimensionPixelsColName;

		[AlfaDMember("Legend Group Column Name", "LegendGroupColName", Group = "Data")]
		public int LegendGroupColName;

		[AlfaDMember("Legend Caption Column", "LegendCaptionColName", Group = "Data")]
		public int LegendCaptionColName;

		[AlfaDMember("Reference Column", "ReferenceColName", Group = "Data")]
		public int ReferenceColName;

		[AlfaDMember("View Column", "ViewColName", Group = "Data")]
		public int ViewColName;
	}


	public class TechnologyAdoptionPhaseDiagramReportPointsQueryDescriptor : ReportQueryBaseDescriptor
	{
		public TechnologyAdoptionPhaseDiagramReportPointsQueryDescriptor(IAlfaPropertyGrid aGrid, TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef anObject)
			: base(aGrid, anObject, "Points Query Description",
				    typeof(TechnologyAdoptionPhaseDiagramReportPointsQueryTemplate).FullName + "," + typeof(TechnologyAdoptionPhaseDiagramReportPointsQueryTemplate).Assembly.GetName().Name)
		{
			// Set after the base constructor, so it overrides whatever Name visibility the base
			// chose.
			NameVisible = false;
		} // public TechnologyAdoptionPhaseDiagramReportPointsQueryDescriptor(...)

	} // public class TechnologyAdoptionPhaseDiagramReportPointsQueryDescriptor : ReportQueryBaseDescriptor


}
