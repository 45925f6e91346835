/*
 * Creates the width style attribute, named and captioned from UIStyleType.Width, with an Int value
 * type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleWidth : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.Width.GetEnumName(),
				Caption = UIStyleType.Width.GetDescription(),
				Type = UIStyleAttributeValueType.Int
			};
		}
	}
}
