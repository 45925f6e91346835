/*
 * Lets a property grid edit the query that supplies the diagram's shells. The template extends the
 * common query template with Data-group column names for the shell ID, width, text and text
 * colour, line style, width and colour, background colour, and legend group and caption. The
 * descriptor binds a ShellQueryDef to this template and hides the inherited Name member. A
 * write-only IDVisible property lets callers show or hide the ID column row.
 */
using System.ComponentModel;

using AlfaCore;

using QuanoLix;
using QuanoLix.Cryptography;

using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class TechnologyAdoptionPhaseDiagramReportShellQueryTemplate : ReportQueryBaseTemplate
	{
		[AlfaDMember("ID Column", "IDColName", Group = "Data")]
		public int IDColName;

		/// <summary>
		/// Per its label, this column supplies each shell's width.
		/// </summary>
		[AlfaDMember("Shell Width Column", "ValueColName", Group = "Data")]
		public int ValueColName;

		[AlfaDMember("Text Column", "TextColName", Group = "Data")]
		public int TextColName;

		[AlfaDMember("Text Color Column", "TextColorColName", Group = "Data")]
		public int TextColorColName;

		[AlfaDMember("Line Style Column", "LineStyleColName", Group = "Data")]
		public int LineStyleColName;

		[AlfaDMember("Line Width Column", "LineWidthColName", Group = "Data")]
		public int LineWidthColName;

		[AlfaDMember("Line Color Column", "LineColorColName", Group = "Data")]
		public int LineColorColName;

		[AlfaDMember("Background Color Column", "BackgroundColorColName", Group = "Data")]
		public int BackgroundColorColName;

		[AlfaDMember("Legend Group Column", "LegendGroupColName", Group = "Data")]
		public int LegendGroupColName;

		[AlfaDMember("Legend Caption Column", "LegendCaptionColName", Group = "Data")]
		public int LegendCaptionColName;
	}


	public class TechnologyAdoptionPhaseDiagramReportShellQueryDescriptor : ReportQueryBaseDescriptor
	{
		/// <summary>
		/// Write-only: setting it toggles the IDColName row's visibility in the grid, and there is
		/// no getter to read the current state back.
		/// </summary>
		public bool IDVisible
		{
			set { SetMemberVisible("IDColName",value); }
		} // public bool IDVisible

		public TechnologyAdoptionPhaseDiagramReportShellQueryDescriptor(IAlfaPropertyGrid aGrid, TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef anObject)
			: base(aGrid, anObject, "Shells Query Description",
				    typeof(TechnologyAdoptionPhaseDiagramReportShellQueryTemplate).FullName + "," + typeof(TechnologyAdoptionPhaseDiagramReportShellQueryTemplate).Assembly.GetName().Name)
		{
			// Set after the base constructor, so it overrides whatever Name visibility the base
			// chose.
			NameVisible = false;
		} // public TechnologyAdoptionPhaseDiagramReportShellQueryDescriptor(...)

	} // public class TechnologyAdoptionPhaseDiagramReportShellQueryDescriptor : ReportQueryBaseDescriptor


}
