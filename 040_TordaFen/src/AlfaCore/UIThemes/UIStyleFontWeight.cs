/*
 * Creates the font weight attribute, named and captioned from UIStyleType.FontWeight, with an Int
 * value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleFontWeight : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.FontWeight.GetEnumName(),
				Caption = UIStyleType.FontWeight.GetDescription(),
				Type = UIStyleAttributeValueType.Int
			};
		}
	}
}
