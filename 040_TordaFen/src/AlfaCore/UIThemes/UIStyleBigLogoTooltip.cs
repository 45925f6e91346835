/*
 * Creates the big logo tooltip attribute, named and captioned from UIStyleType.BigLogoTooltip,
 * with its value held as a String.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleBigLogoTooltip : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.BigLogoTooltip.GetEnumName(),
				Caption = UIStyleType.BigLogoTooltip.GetDescription(),
				Type = UIStyleAttributeValueType.String
			};
		}
	}
}
