/*
 * Creates the small logo style attribute, named and captioned from UIStyleType.SmallLogo, with its
 * value typed as an Image.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleSmallLogo : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.SmallLogo.GetEnumName(),
				Caption = UIStyleType.SmallLogo.GetDescription(),
				Type = UIStyleAttributeValueType.Image
			};
		}
	}
}
