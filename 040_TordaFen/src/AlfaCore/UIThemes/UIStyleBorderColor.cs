/*
 * Creates the border color attribute, named and captioned from UIStyleType.BorderColor, with a
 * Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleBorderColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.BorderColor.GetEnumName(),
				Caption = UIStyleType.BorderColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
