/*
 * Creates the big logo URL attribute, named and captioned from UIStyleType.BigLogoUrl, with a
 * String value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleBigLogoUrl : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.BigLogoUrl.GetEnumName(),
				Caption = UIStyleType.BigLogoUrl.GetDescription(),
				Type = UIStyleAttributeValueType.String
			};
		}
	}
}
