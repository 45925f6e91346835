using System;
using System.Xml.Serialization;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Design template for the connection settings; each field is an integer index of the data
	/// column that supplies one property of a connection line.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class GridReportConnectionsTemplate
	{
		/// <summary>
		/// Alias is the member name used to read and write the setting, so it must stay in step
		/// with the object's member, here "StartRefColumn" rather than the field name.
		/// </summary>
		[AlfaDMember(Name="Start Reference Column",Alias="StartRefColumn",Group="Connections Data")]
		public Int32 ConnStartRefColumn;
		[AlfaDMember(Name="End Reference Column",Alias="EndRefColumn",Group="Connections Data")]
		public Int32 EndRefColumn;
		[AlfaDMember(Name="Line Style Column",Alias="LineStyleColumn",Group="Connections Data")]
		public Int32 LineStyleColumn;
		[AlfaDMember(Name="Weight Column",Alias="WeightColumn",Group="Connections Data")]
		public Int32 WeightColumn;
		[AlfaDMember(Name="Line Color Column",Alias="LineColorColumn",Group="Connections Data")]
		public Int32 LineColorColumn;
		[AlfaDMember(Name="Start Arrow Style Column",Alias="StartArrowStyleColumn",Group="Connections Data")]
		public Int32 StartArrowStyleColumn;
		[AlfaDMember(Name="End Arrow Style Column",Alias="EndArrowStyleColumn",Group="Connections Data")]
		public Int32 EndArrowStyleColumn;
		[AlfaDMember(Name="Tooltip Column",Alias="TooltipColumn",Group="Connections Data")]
		public Int32 TooltipColumn;
		[AlfaDMember(Name="Link Reference Column",Alias="LinkRefColumn",Group="Connections Data")]
		public Int32 LinkRefColumn;
		[AlfaDMember(Name="View Column",Alias="ViewColumn",Group="Connections Data")]
		public Int32 ViewColumn;
		[AlfaDMember(Name="Legend Group Column",Alias="LegendGroupColumn",Group="Connections Data")]
		public Int32 LegendGroupColumn;
		[AlfaDMember(Name="Legend Text Column",Alias="LegendTextColumn",Group="Connections Data")]
		public Int32 LegendTextColumn;
		/// <summary>
		/// The display name reads "Start Cell Column" while the alias is "StartCellNameColumn"; the
		/// alias is what binds, so change it only together with the bound member.
		/// </summary>
		[AlfaDMember(Name="Start Cell Column",Alias="StartCellNameColumn",Group="Connections Data")]
		public Int32 StartCellNameColumn;
		[AlfaDMember(Name="End Cell Name Column",Alias="EndCellNameColumn",Group="Connections Data")]
		public Int32 EndCellNameColumn;
		[AlfaDMember(Name="Text Column",Alias="TextColumn",Group="Connections Data")]
		public Int32 TextColumn;
		[AlfaDMember(Name="Text Color Column",Alias="TextColorColumn",Group="Connections Data")]
		public Int32 TextColorColumn;
		[AlfaDMember(Name="Text Background Color Column",Alias="TextBackColorColumn",Group="Connections Data")]
		public Int32 TextBackColorColumn;
		[AlfaDMember(Name="Text Border Color Column",Alias="TextBorderColorColumn",Group="Connections Data")]
		public Int32 TextBorderColorColumn;
		[AlfaDMember(Name="Legend Text Color Column",Alias="LegendTextColorColumn",Group="Connections Data")]
		public Int32 LegendTextColorColumn;
		[AlfaDMember(Name="Legend Background Color Column",Alias="LegendBackColorColumn",Group="Connections Data")]
		public Int32 LegendBackColorColumn;
		[AlfaDMember(Name="Legend Border Color Column",Alias="LegendBorderColorColumn",Group="Connections Data")]
		public Int32 LegendBorderColorColumn;
	}

	/// <summary>
	/// Property-grid descriptor that shows a connector field definition through
	/// GridReportConnectionsTemplate, named by its "type,assembly" string, under the given parent
	/// descriptor.
	/// </summary>
	public class GridReportConnectionsDescriptor : AlfaObjDescriptor
	{
		public GridReportConnectionsDescriptor(IAlfaPropertyGrid aGrid, GridReportConnectorFieldsDef anObject, AlfaObjDescriptor aParent)
			: base(aGrid, anObject, "Report Connections Description", "ITPlanSolution.GridReportConnectionsTemplate,ITPlan", aParent)
		{
		}
	}

	/// <summary>
	/// Descriptor for the query that supplies connection rows, built on the shared report query
	/// descriptor.
	/// </summary>
	public class GridReportConnectionsQueryDescriptor : ReportQueryBaseDescriptor
	{
		public GridReportConnectionsQueryDescriptor(IAlfaPropertyGrid aGrid, IReportQuery anObject)
			: base(aGrid, anObject, "Connections Query")
		{
			// The name row is hidden, so this query cannot be renamed from the grid.
			this.NameVisible = false;
		}
	}

}
