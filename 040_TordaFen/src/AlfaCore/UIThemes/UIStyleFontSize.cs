/*
 * Creates the font size attribute, named and captioned from UIStyleType.FontSize, with an Int
 * value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleFontSize : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.FontSize.GetEnumName(),
				Caption = UIStyleType.FontSize.GetDescription(),
				Type = UIStyleAttributeValueType.Int
			};
		}
	}
}
