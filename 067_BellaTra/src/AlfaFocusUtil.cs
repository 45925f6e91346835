using System;
using System.Windows.Forms;

namespace BellaTra
{
	/// <summary>
	/// Helpers for moving focus away from controls that are about to be removed.
	/// </summary>
	public class AlfaFocusUtil
	{
		/// <summary>
		/// True when the focused control is one of the children (at any depth) of the given
		/// control; false when the control itself or a control outside it has the focus.
		/// </summary>
		public static bool FocusInSubcontrols(Control control)
		{
			if (control == null)
			{
				return false;
			}
			return control.ContainsFocus && !control.Focused;
		}
	}
}
