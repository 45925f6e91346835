/*
 * Design template with two color members, BackColor and ForeColor. Each one pairs
 * System.Drawing.ColorConverter with the ColorEditor.
 */
using System.Drawing;
using System.Resources;

using PrideRen;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class VoiceRecorderFeedbackBarTemplate
	{
		[AlfaDMember("Background Color", "BackColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string backColor;

		/// <summary>
		/// This has the same member layout as DatasetHeaderStyleTemplate.
		/// </summary>
		[AlfaDMember("Foreground Color", "ForeColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string foreColor;
	}
}
