/*
 * Creates the big logo style attribute, named and captioned from UIStyleType.BigLogo, with its
 * value typed as an Image.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleBigLogo : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.BigLogo.GetEnumName(),
				Caption = UIStyleType.BigLogo.GetDescription(),
				Type = UIStyleAttributeValueType.Image
			};
		}
	}
}
