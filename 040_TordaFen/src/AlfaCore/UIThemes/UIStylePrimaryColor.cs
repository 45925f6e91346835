/*
 * Creates the primary color style attribute, named and captioned from UIStyleType.PrimaryColor,
 * with a Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStylePrimaryColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.PrimaryColor.GetEnumName(),
				Caption = UIStyleType.PrimaryColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
