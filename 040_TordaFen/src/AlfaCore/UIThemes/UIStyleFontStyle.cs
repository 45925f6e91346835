/*
 * Creates the font style attribute, named and captioned from UIStyleType.FontStyle, with a String
 * value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleFontStyle : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.FontStyle.GetEnumName(),
				Caption = UIStyleType.FontStyle.GetDescription(),
				Type = UIStyleAttributeValueType.String
			};
		}
	}
}
