/*
 * Creates the primary selected text color attribute, named and captioned from
 * UIStyleType.PrimarySelectedTextColor, with a Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStylePrimarySelectedTextColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.PrimarySelectedTextColor.GetEnumName(),
				Caption = UIStyleType.PrimarySelectedTextColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
