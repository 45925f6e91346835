/*
 * Design template with two color members, BackColor and ForeColor, both edited with the
 * ColorEditor and converted by System.Drawing.ColorConverter.
 */
using System.Drawing;
using System.Resources;

using PrideRen;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class DatasetHeaderStyleTemplate
	{
		/// <summary>
		/// The field name and the member name differ only in case.
		/// </summary>
		[AlfaDMember("Background Color", "BackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string backColor;

		[AlfaDMember("Foreground Color", "ForeColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string foreColor;
	}
}
