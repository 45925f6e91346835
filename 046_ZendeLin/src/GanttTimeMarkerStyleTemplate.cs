/*
 * Design template with three members: LineColor, LineStyle and LineWidth.
 */
using System.Drawing;
using System.Resources;

using PrideRen;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class GanttTimeMarkerStyleTemplate
	{
		[AlfaDMember("Line Color", "LineColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string lineColor;

		/// <summary>
		/// LineStyle and LineWidth have no converter or editor type, unlike LineColor.
		/// </summary>
		[AlfaDMember("Line Style", "LineStyle", EditInExpand = ExpandEditModes.ReadOnly)]
		public string lineStyle;

		[AlfaDMember("Line Width", "LineWidth", EditInExpand = ExpandEditModes.ReadOnly)]
		public string lineWidth;
	}
}
