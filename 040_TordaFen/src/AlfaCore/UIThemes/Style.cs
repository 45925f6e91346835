/*
 * Returns a new UIStyleAttribute without setting any of its properties.
 */
using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	public class Style : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute();
		}
	}
}
