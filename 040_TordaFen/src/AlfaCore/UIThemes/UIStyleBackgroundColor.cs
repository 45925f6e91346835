/*
 * Creates the background color style attribute, taking its name and caption from
 * UIStyleType.BackgroundColor and typing its value as Color.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class UIStyleBackgroundColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.BackgroundColor.GetEnumName(),
				Caption = UIStyleType.BackgroundColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
