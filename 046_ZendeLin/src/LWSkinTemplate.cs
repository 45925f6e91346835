/*
 * Design template with three color members: BorderColor, BackColor and FontColor. Each one pairs
 * System.Drawing.ColorConverter with the ColorEditor.
 */
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class LWSkinTemplate
	{
		[AlfaDMember("Window Border Color", "BorderColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string borderColor;

		[AlfaDMember("Background Color", "BackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string backColor;

		/// <summary>
		/// FontColor is the only member here whose name and caption differ in wording.
		/// </summary>
		[AlfaDMember("Font Color", "FontColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string fontColor;
	}
}
