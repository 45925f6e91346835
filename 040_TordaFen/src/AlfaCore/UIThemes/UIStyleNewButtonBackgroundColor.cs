/*
 * Creates the new button background color attribute, named and captioned from
 * UIStyleType.NewButtonBackgroundColor, with a Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleNewButtonBackgroundColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.NewButtonBackgroundColor.GetEnumName(),
				Caption = UIStyleType.NewButtonBackgroundColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
