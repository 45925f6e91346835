/*
 * Declares the design-time members of a connection rule in two groups. "Dataset Columns" holds
 * names of query result columns: start and end X, Y and item references, caption, color, width,
 * dash and cap styles, legend group and text, caption placement, start and end positions, and a
 * clickable item reference. "Defaults" holds fixed values for many of the same settings. The three
 * members marked HasConverter are the ones whose names ReportConnectionRuleDescriptor matches to
 * supply drop-down lists and enum conversion.
 */
using System.Drawing.Drawing2D;

using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class ReportConnectionRuleTemplate : ReportQueryBaseTemplate
	{
		/// <summary>
		/// The start-side X, Y and item reference columns pair with the end-side columns declared
		/// after them.
		/// </summary>
		[AlfaDMember("Start X-Ref Column","XRefFromColumn", Group="Dataset Columns")]
		public string XRefFromColumn;

		[AlfaDMember("Start Y-Ref Column","YRefFromColumn", Group="Dataset Columns")]
		public string YRefFromColumn;

		[AlfaDMember("Start Item Ref Column","ItemRefFromColumn", Group="Dataset Columns")]
		public string ItemRefFromColumn;

		[AlfaDMember("End X-Ref Column","XRefToColumn", Group="Dataset Columns")]
		public string XRefToColumn;

		[AlfaDMember("End Y-Ref Column","YRefToColumn", Group="Dataset Columns")]
		public string YRefToColumn;

		[AlfaDMember("End Item Reference Column","ItemRefToColumn", Group="Dataset Columns")]
		public string ItemRefToColumn;

		[AlfaDMember("Item Caption Column","ItemCaptionColumn", Group="Dataset Columns")]
		public string ItemCaptionColumn;
		
		/// <summary>
		/// Each column member below holds a column name as a string, while the member of the same
		/// setting in the Defaults group holds a typed value.
		/// </summary>
		[AlfaDMember("Background Color Column","BackColorColumn", Group="Dataset Columns")]
		public string BackColorColumn;

		[AlfaDMember("Line Width Column","LineWidthColumn", Group="Dataset Columns")]
		public string LineWidthColumn;

		[AlfaDMember("Line Style Column","DashStyleColumn", Group="Dataset Columns")]
		public string DashStyleColumn;
		
		[AlfaDMember("Start Cap Style Column","StartCapStyleColumn", Group="Dataset Columns")]
		public string StartCapStyleColumn;

		[AlfaDMember("End Cap Style Column","EndCapStyleColumn", Group="Dataset Columns")]
		public string EndCapStyleColumn;

		[AlfaDMember("Legend Group Column","LegendGroupColumn", Group="Dataset Columns")]
		public string LegendGroupColumn;

		[AlfaDMember("Legend Text Column","LegendTextColumn", Group="Dataset Columns")]
		public string LegendTextColumn;

		[AlfaDMember("Line Caption Placement Column","CaptionAlignmentColumn", Group="Dataset Columns")]
		public string CaptionAlignmentColumn;

		[AlfaDMember("Vertical End Position Column","VerticalPositionToColumn", Group="Dataset Columns")]
		public string VerticalPositionToColumn;
		
		[AlfaDMember("Horizontal End Position Column","HorizontalPositionToColumn", Group="Dataset Columns")]
		public string HorizontalPositionToColumn;
		
		[AlfaDMember("Vertical Start Position Column","VerticalPositionFromColumn", Group="Dataset Columns")]
		public string VerticalPositionFromColumn;

		[AlfaDMember("Horizontal Start Position Column","HorizontalPositionFromColumn", Group="Dataset Columns")]
		public string HorizontalPositionFromColumn;

		[AlfaDMember("Clickable Item Reference Column","ClickableItemRefColumn", Group="Dataset Columns")]
		public string ClickableItemRefColumn;

		/// <summary>
		/// Stored as an integer, like the colors of the color rule template.
		/// </summary>
		[AlfaDMember("Background Color","BackColor", Group="Defaults")]
		public int BackColor;

		[AlfaDMember("Line Width","LineWidth", Group="Defaults")]
		public int LineWidth;

		/// <summary>
		/// HasConverter routes this member through the descriptor's conversion, which lists every
		/// DashStyle name except Custom.
		/// </summary>
		[AlfaDMember("Line Style","DashStyle", Group="Defaults", HasConverter=true)]
		public DashStyle DashStyle;
		
		/// <summary>
		/// For both cap members the descriptor offers only four cap names and parses the chosen
		/// name as ReportLineCap.
		/// </summary>
		[AlfaDMember("Start Cap Style","StartCapStyle", Group="Defaults", HasConverter=true)]
		public LineCap StartCapStyle;

		[AlfaDMember("End Cap Style","EndCapStyle", Group="Defaults", HasConverter=true)]
		public LineCap EndCapStyle;

		[AlfaDMember("Line Caption Placement","CaptionAlignment", Group="Defaults")]
		public CaptionAlignment CaptionAlignment;

		/// <summary>
		/// The position defaults use the VerticalPosition and HorizontalPosition types, while the
		/// matching column members hold only column names.
		/// </summary>
		[AlfaDMember("Vertical Position Column","VerticalPositionTo", Group="Defaults")]
		public VerticalPosition VerticalPositionTo;
		
		[AlfaDMember("Horizontal End Position Column","HorizontalPositionTo", Group="Defaults")]
		public HorizontalPosition HorizontalPositionTo;
		
		[AlfaDMember("Vertical Start Position Column","VerticalPositionFrom", Group="Defaults")]
		public VerticalPosition VerticalPositionFrom;

		[AlfaDMember("Horizontal Start Position Column","HorizontalPositionFrom", Group="Defaults")]
		public HorizontalPosition HorizontalPositionFrom;
	}
}
