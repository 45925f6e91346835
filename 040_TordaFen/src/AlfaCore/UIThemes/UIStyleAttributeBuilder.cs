using AlfaCore.UIThemes.Models;

namespace AlfaCore.UIThemes
{
	/// <summary>
	/// Execute style factory methods to create one style by type
	/// </summary>
	public class UIStyleAttributeBuilder
	{
		/// <summary>
		/// The style whose Create builds the attribute.
		/// </summary>
		private IStyle _style;
		/// <summary>
		/// Wraps one style so callers can build its attribute without knowing its concrete type.
		/// </summary>
		public UIStyleAttributeBuilder(IStyle style)
		{
			_style = style;
		}

		public UIStyleAttribute CreateStyleAttribute()
		{
			return _style.Create();
		}
	}
}
