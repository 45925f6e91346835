/*
 * Design template with five color members: one border color and four font colors, for the caption,
 * two text lines and links. All five use System.Drawing.ColorConverter with the ColorEditor.
 */
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class ThirdPartyServiceDataSecurityInfoStyleTemplate
	{
		[AlfaDMember("Border Color", "BorderColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string borderColor;

		[AlfaDMember("Caption Font Color", "CaptionFontColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string captionFontColor;

		/// <summary>
		/// Text1FontColor and Text2FontColor are separate members, so the two text lines can take
		/// different colors.
		/// </summary>
		[AlfaDMember("Text 1 Font Color", "Text1FontColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string text1FontColor;

		[AlfaDMember("Text 2 Font Color", "Text2FontColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string text2FontColor;

		[AlfaDMember("Link Font Color", "LinkFontColor", ConverterType = typeof(ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string linkFontColor;

	}
}
