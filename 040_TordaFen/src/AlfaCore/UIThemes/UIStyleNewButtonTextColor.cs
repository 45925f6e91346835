/*
 * Creates the new button text color attribute, named and captioned from
 * UIStyleType.NewButtonTextColor, with a Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleNewButtonTextColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.NewButtonTextColor.GetEnumName(),
				Caption = UIStyleType.NewButtonTextColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
