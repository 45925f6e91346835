/*
 * Holds plain settings for one line drawn between two referenced places: Y, X and item references
 * for each end, plus width, color, dash, caps, caption and legend text, with no behavior of its
 * own.
 */
using System;
using QuanoLix;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ITPlanSolution
{
	public class ReportConnectionRuleInfo : INameable
	{
		/// <summary>
		/// Only Name is set here, so other strings stay null, LineWidth zero and BackColor empty
		/// until assigned.
		/// </summary>
		public ReportConnectionRuleInfo(String name)
		{
			Name = name;
		}

		public String Name { get; set; }

		/// <summary>
		/// The To properties mirror the From properties below.
		/// </summary>
		public String YRefTo { get; set; }
		public String XRefTo { get; set; }
		public String ItemRefTo { get; set; }
		public String YRefFrom { get; set; }
		public String XRefFrom { get; set; }
		public String ItemRefFrom { get; set; }
		public Int32 LineWidth { get; set; }
		public Color BackColor { get; set; }
		public DashStyle DashStyle { get; set; }
		public string ItemCaption { get; set; }		
		public ReportLineCap EndCapStyle { get; set; }
		public ReportLineCap StartCapStyle { get; set; }
		public CaptionAlignment CaptionAlignment { get; set; }
		public string LegendText { get; set; }
		public string Reference { get; set; }
		public string LegendGroup { get; set; }
		public VerticalPosition VerticalPositionFrom { get; set; }
		public HorizontalPosition HorizontalPositionFrom { get; set; }
		public VerticalPosition VerticalPositionTo { get; set; }
		public HorizontalPosition HorizontalPositionTo { get; set; }
	}
}
