/*
 * Creates the masthead background color attribute, named and captioned from
 * UIStyleType.MastheadBackgroundColor, with a Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleMastheadBackgroundColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.MastheadBackgroundColor.GetEnumName(),
				Caption = UIStyleType.MastheadBackgroundColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
