/*
 * Creates the masthead text color attribute, named and captioned from
 * UIStyleType.MastheadTextColor, with a Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleMastheadTextColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.MastheadTextColor.GetEnumName(),
				Caption = UIStyleType.MastheadTextColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
