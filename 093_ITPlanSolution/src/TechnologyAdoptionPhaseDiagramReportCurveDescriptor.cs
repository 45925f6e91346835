/*
 * Lets a property grid edit one curve definition of the diagram report. The template lists the
 * five curve members, all in the Common group, and the descriptor binds a CurveDef to it with no
 * parent and no overrides. Display, conversion and value lists for every member therefore come
 * from the base descriptor.
 */
using System.ComponentModel;

using AlfaCore;

using QuanoLix;
using QuanoLix.Cryptography;

using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class TechnologyAdoptionPhaseDiagramReportCurveTemplate
	{
		[AlfaDMember("ID", "CurveID", Group =  "Common")]
		public int CurveID;

		[AlfaDMember("Line Color", "LineColor", Group = "Common")]
		public int LineColor;

		[AlfaDMember("Line Width", "LineWidth", Group = "Common")]
		public int LineWidth;

		[AlfaDMember("Legend Group", "LegendGroup", Group = "Common")]
		public int LegendGroup;

		[AlfaDMember("Legend Text", "LegendText", Group = "Common")]
		public int LegendText;
	}


	public class TechnologyAdoptionPhaseDiagramReportCurveDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// The template is found by its full type name plus assembly name, so renaming or moving
		/// the template class changes this string.
		/// </summary>
		public TechnologyAdoptionPhaseDiagramReportCurveDescriptor(IAlfaPropertyGrid aGrid, TechnologyAdoptionPhaseDiagramReportDef.CurveDef anObject)
			: base(aGrid, anObject, "Curve Description",
			 		 typeof(TechnologyAdoptionPhaseDiagramReportCurveTemplate).FullName + "," + typeof(TechnologyAdoptionPhaseDiagramReportCurveTemplate).Assembly.GetName().Name)
		{
		} // public TechnologyAdoptionPhaseDiagramReportCurveDescriptor(...)

	} // public class TechnologyAdoptionPhaseDiagramReportCurveDescriptor : AlfaObjDescriptor


}
