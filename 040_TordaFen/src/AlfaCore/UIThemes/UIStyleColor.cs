/*
 * Builds the base colour style attribute, named and captioned from UIStyleType.Color and typed as
 * Color.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;
using System;

namespace AlfaCore.UIThemes
{
	/// <summary>
	/// Base color
	/// </summary>
	public class UIStyleColor : IStyle
	{

		public UIStyleAttribute Create()
		{
			// Each call returns a new attribute instance.
			return new UIStyleAttribute()
			{
				Name = UIStyleType.Color.GetEnumName(),
				Caption = UIStyleType.Color.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
