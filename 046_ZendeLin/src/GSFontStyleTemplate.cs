/*
 * Design template with a font style member and a font color member.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.ComponentModel.Design;

namespace ZendeLin
{
	[AlfaCore.AlfaClass("AlfaDesignTemplate")]
	public class GSFontStyleTemplate
	{
		/// <summary>
		/// Unlike the string fields elsewhere, this one is typed as the CharStyle enum and is
		/// edited in an EnumEdit drop-down.
		/// </summary>
		[AlfaDMember("Font Style", "Style", EditStyle = "DropDown", DesignEditorType = AlfaPropGridEditorTypes.EnumEdit, EditInExpand = ExpandEditModes.ReadOnly)]
		public AlfaGuiScheme.GSFontStyle.CharStyle fontStyle;

		[AlfaDMember("Font Color", "Color", ConverterType = typeof(System.Drawing.ColorConverter), DesignEditorType = AlfaPropGridEditorTypes.ColorEditor, EditInExpand = ExpandEditModes.ReadOnly)]
		public string color;

	}
}
