/*
 * Creates the left navigation hover text color attribute, named and captioned from
 * UIStyleType.LeftNavHoverTextColor, with a Color value type.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleLeftNavHoverTextColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.LeftNavHoverTextColor.GetEnumName(),
				Caption = UIStyleType.LeftNavHoverTextColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
