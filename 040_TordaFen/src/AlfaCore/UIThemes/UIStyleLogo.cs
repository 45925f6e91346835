/*
 * Creates the logo style attribute, named and captioned from UIStyleType.Logo, with its value
 * typed as an Image.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleLogo : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.Logo.GetEnumName(),
				Caption = UIStyleType.Logo.GetDescription(),
				Type = UIStyleAttributeValueType.Image
			};
		}
	}
}
