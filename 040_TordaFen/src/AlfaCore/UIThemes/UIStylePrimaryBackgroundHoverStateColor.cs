/*
 * Creates the primary background hover state color attribute, named and captioned from
 * UIStyleType.PrimaryBackgroundHoverStateColor, with a Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStylePrimaryBackgroundHoverStateColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.PrimaryBackgroundHoverStateColor.GetEnumName(),
				Caption = UIStyleType.PrimaryBackgroundHoverStateColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
