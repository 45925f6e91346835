/*
 * Creates the masthead border color attribute, named and captioned from
 * UIStyleType.MastheadBorderColor, with a Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleMastheadBorderColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.MastheadBorderColor.GetEnumName(),
				Caption = UIStyleType.MastheadBorderColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
