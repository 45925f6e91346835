/*
 * Defines how the connection settings of a grid report and its connections query appear in the
 * property grid. GridReportConnectionsTemplate lists twenty-one Int32 entries, all in the
 * Connections Data group. GridReportConnectionsDescriptor links a GridReportConnectorFieldsDef to
 * that template and, unlike the cell and item descriptors, hands a parent descriptor to its base.
 * GridReportConnectionsQueryDescriptor reuses ReportQueryBaseDescriptor under the Connections
 * Query title and hides the name entry.
 */
using System;
using System.Xml.Serialization;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class GridReportConnectionsTemplate
	{
		/// <summary>
		/// The field name and the second argument differ here (ConnStartRefColumn and
		/// StartRefColumn), as with rect in the cell template, so code that matches entries by
		/// member name cannot assume the two are equal.
		/// </summary>
		[AlfaDMember("Start Reference Column", "StartRefColumn",Group="Connections Data")]
		public Int32 ConnStartRefColumn;
		[AlfaDMember("End Reference Column", "EndRefColumn",Group="Connections Data")]
		public Int32 EndRefColumn;
		[AlfaDMember("Line Style Column", "LineStyleColumn",Group="Connections Data")]
		public Int32 LineStyleColumn;
		[AlfaDMember("Weight Column", "WeightColumn",Group="Connections Data")]
		public Int32 WeightColumn;
		[AlfaDMember("Line Color Column", "LineColorColumn",Group="Connections Data")]
		public Int32 LineColorColumn;
		[AlfaDMember("Start Arrow Style Column", "StartArrowStyleColumn",Group="Connections Data")]
		public Int32 StartArrowStyleColumn;
		[AlfaDMember("End Arrow Style Column", "EndArrowStyleColumn",Group="Connections Data")]
		public Int32 EndArrowStyleColumn;
		[AlfaDMember("Tooltip Column", "TooltipColumn",Group="Connections Data")]
		public Int32 TooltipColumn;
		[AlfaDMember("Link Reference Column", "LinkRefColumn",Group="Connections Data")]
		public Int32 LinkRefColumn;
		[AlfaDMember("View Column", "ViewColumn",Group="Connections Data")]
		public Int32 ViewColumn;
		[AlfaDMember("Legend Group Column", "LegendGroupColumn",Group="Connections Data")]
		public Int32 LegendGroupColumn;
		[AlfaDMember("Legend Text Column", "LegendTextColumn",Group="Connections Data")]
		public Int32 LegendTextColumn;
		[AlfaDMember("Start Cell Column", "StartCellNameColumn",Group="Connections Data")]
		public Int32 StartCellNameColumn;
		[AlfaDMember("End Cell Name Column", "EndCellNameColumn",Group="Connections Data")]
		public Int32 EndCellNameColumn;
		[AlfaDMember("Text Column", "TextColumn",Group="Connections Data")]
		public Int32 TextColumn;
		[AlfaDMember("Text Color Column", "TextColorColumn",Group="Connections Data")]
		public Int32 TextColorColumn;
		[AlfaDMember("Text Background Color Column", "TextBackColorColumn",Group="Connections Data")]
		public Int32 TextBackColorColumn;
		[AlfaDMember("Text Border Color Column", "TextBorderColorColumn",Group="Connections Data")]
		public Int32 TextBorderColorColumn;
		[AlfaDMember("Legend Text Color Column", "LegendTextColorColumn",Group="Connections Data")]
		public Int32 LegendTextColorColumn;
		[AlfaDMember("Legend Background Color Column", "LegendBackColorColumn",Group="Connections Data")]
		public Int32 LegendBackColorColumn;
		[AlfaDMember("Legend Border Color Column", "LegendBorderColorColumn",Group="Connections Data")]
		public Int32 LegendBorderColorColumn;
	}

	public class GridReportConnectionsDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// aParent goes to the base constructor together with the template name, so this descriptor
		/// is created as a child of another descriptor, not as a standalone one.
		/// </summary>
		public GridReportConnectionsDescriptor(IAlfaPropertyGrid aGrid, GridReportConnectorFieldsDef anObject, AlfaObjDescriptor aParent)
			: base(aGrid, anObject, "Report Connections Description", "ITPlanSolution.GridReportConnectionsTemplate,ITPlan", aParent)
		{
		}
	}

	public class GridReportConnectionsQueryDescriptor : ReportQueryBaseDescriptor
	{
		public GridReportConnectionsQueryDescriptor(IAlfaPropertyGrid aGrid, IReportQuery anObject)
			: base(aGrid, anObject, "Connections Query")
		{
			// This runs after the base constructor has finished, so it overrides whatever
			// NameVisible value ReportQueryBaseDescriptor set; the connections query is shown
			// without its name entry.
			this.NameVisible = false;
		}
	}

}
