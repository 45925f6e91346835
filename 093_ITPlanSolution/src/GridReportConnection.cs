using System.Drawing;
using QuanoLix;
using PrideRen;
using System.Drawing.Drawing2D;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Provides information about a report pen.
	/// </summary>
	public class ReportPenInfo
	{
		/// <summary>
		/// Gets the width of the pen.
		/// </summary>
		public int Width { get; set; } = -1;
		/// <summary>
		/// Gets the dash style of the pen.
		/// </summary>
		public DashStyle Style { get; set; }
		/// <summary>
		/// Gets the start cap of the pen.
		/// </summary>
		public ReportLineCap StartCap { get; set; }
		/// <summary>
		/// Gets the end cap of the pen.
		/// </summary>
		public ReportLineCap EndCap { get; set; }
		/// <summary>
		/// Gets the color of the pen.
		/// </summary>
		public Color Color { get; set; } = Color.Empty;

	}
	/// <summary>
	/// Encapsulates the information about a line.
	/// </summary>
	public class ReportLineInfo : ReportPenInfo
	{
		/// <summary>
		/// Gets the text of the line.
		/// </summary>
		public string Text { get; set; } = "";
		/// <summary>
		/// Gets the text color of the line.
		/// </summary>
		public Color TextColor { get; set; } = Color.Empty;
		/// <summary>
		/// Gets the text back color of the line.
		/// </summary>
		public Color TextBackColor { get; set; } = Color.Empty;
	}

	

	/// <summary>
	/// Encapsulates connector properties that determine how a generic
	/// report item must be shown to the user.
	/// </summary>
	public class GridReportItemsConnector
	{
		/// <summary>
		/// Gets the legend group in which the line connector must be drawn.
		/// </summary>
		public string LegendGroup { get; set; } = string.Empty;
		/// <summary>
		/// Gets the legend text to be displayed in the legend plot.
		/// </summary>
		public string LegendText { get; set; } = string.Empty;
		/// <summary>
		/// Gets the reference associated with the connector.
		/// </summary>
		public AlfaReference Reference { get; set; } = AlfaReference.Empty;
		/// <summary>
		/// Gets the legend text color.
		/// </summary>
		public Color LegendTextColor { get; set; } = Color.Empty;
		/// <summary>
		/// Gets the legend text background color.
		/// </summary>
		public Color LegendBackColor { get; set; } = Color.Empty;
		/// <summary>
		/// Gets the legend text border color.
		/// </summary>
		public Color LegendBorderColor { get; set; } = Color.Empty;
		/// <summary>
		/// Gets the text of the line.
		/// </summary>
		public string Text { get; set; } = "";
		/// <summary>
		/// Gets the text color of the line.
		/// </summary>
		public Color TextColor { get; set; } = Color.Empty;
		/// <summary>
		/// Gets the text back color of the line.
		/// </summary>
		public Color TextBackColor { get; set; } = Color.Empty;
		/// <summary>
		/// Gets the text border color of the line.
		/// </summary>
		public Color TextBorderColor { get; set; } = Color.Empty;
		/// <summary>
		/// Gets the start item.
		/// </summary>
		public GridReportItem From { get; set; }
		/// <summary>
		/// Gets the end item.
		/// </summary>
		public GridReportItem To { get; set; }
		/// <summary>
		/// Gets the width.
		/// </summary>
		public int Width { get; set; } = -1;
		/// <summary>
		/// Gets the color.
		/// </summary>
		public Color Color { get; set; } = Color.Empty;
		/// <summary>
		/// Gets the dash style.
		/// </summary>
		public DashStyle Style { get; set; }
		/// <summary>
		/// Gets the first cap.
		/// </summary>
		public AlfaLinkArrowStyle StartArrowStyle { get; set; }
		/// <summary>
		/// Gets the last cap.
		/// </summary>
		public AlfaLinkArrowStyle EndArrowStyle { get; set; }
		/// <summary>
        /// Gets the navigation URL.
        /// </summary>
        public string NavigationUrl { get; set; } = string.Empty;
        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public string ToolTip { get; set; } = string.Empty;

	}
	/// <summary>
	/// Stores the column index of the optional columns within a grid report table.
	/// </summary>
	public class GridReportColumnInfo
	{
		/// <summary>
		/// The index of the optional picture column.
		/// </summary>
		public int ImageColumn = -1;
		/// <summary>
		/// The index of the optional requested view column.
		/// </summary>
		public int ViewColumn = -1;
		/// <summary>
		/// The index of the optional tooltip column.
		/// </summary>
		public int TooltipColumn = -1;
		/// <summary>
		/// The index of the optional color column.
		/// </summary>
		public int ColorColumn = -1;
		/// <summary>
		/// The index of the optional border width column.
		/// </summary>
		public int BorderWidthColumn = -1;
		/// <summary>
		/// The index of the optional border color column.
		/// </summary>
		public int BorderColorColumn = -1;
		/// <summary>
		/// The index of the optional border style column.
		/// </summary>
		public int BorderStyleColumn = -1;
		/// <summary>
		/// The index of the optional border round column.
		/// </summary>
		public int BorderRoundColumn = -1;
		/// <summary>
		/// The index of the optional line width column.
		/// </summary>
		public int LineWidthColumn = -1;
		/// <summary>
		/// The index of the optional line color column.
		/// </summary>
		public int LineColorColumn = -1;
		/// <summary>
		/// The index of the optional line style column.
		/// </summary>
		public int LineStyleColumn = -1;
		/// <summary>
		/// The index of the optional line start cap column.
		/// </summary>
		public int LineStartCapColumn = -1;
		/// <summary>
		/// The index of the optional line end cap column.
		/// </summary>
		public int LineEndCapColumn = -1;
		/// <summary>
		/// The index of the optional line text column.
		/// </summary>
		public int LineTextColumn = -1;
		/// <summary>
		/// The index of the optional legend entry column.
		/// </summary>
		public int LegendEntryColumn = -1;
		/// <summary>
		/// The index of the optional legend group column.
		/// </summary>
		public int LegendGroupColumn = -1;
		/// <summary>
		/// The index of the optional picture column.
		/// </summary>
		public int PictureColumn = -1;
	}

}
