using QuanoLix;
using TordaFen.UIThemes.Models;
using System;

namespace TordaFen.UIThemes
{
	/// <summary>
	/// Base color
	/// </summary>
	public class UIStyleColor : IStyle
	{

		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.Color.GetEnumName(),
				Caption = UIStyleType.Color.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
