/*
 * Creates the chart color attribute, named and captioned from UIStyleType.ChartColor, with its
 * value typed as a Color.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;
using System;

namespace AlfaCore.UIThemes
{
	public class UIStyleChartColor : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute()
			{
				Name = UIStyleType.ChartColor.GetEnumName(),
				Caption = UIStyleType.ChartColor.GetDescription(),
				Type = UIStyleAttributeValueType.Color
			};
		}
	}
}
