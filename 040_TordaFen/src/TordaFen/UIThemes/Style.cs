using TordaFen.UIThemes.Models;

namespace TordaFen.UIThemes
{
	/// <summary>
	/// Fallback style whose attribute has no name, caption or type set.
	/// </summary>
	public class Style : IStyle
	{
		public UIStyleAttribute Create()
		{
			return new UIStyleAttribute();
		}
	}
}
