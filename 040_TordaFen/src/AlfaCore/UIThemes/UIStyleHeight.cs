/*
 * Creates the height style attribute, named and captioned from UIStyleType.Height, with an Int
 * value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleHeight : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.Height.GetEnumName(),
				Caption = UIStyleType.Height.GetDescription(),
				Type = UIStyleAttributeValueType.Int
			};
		}
	}
}
