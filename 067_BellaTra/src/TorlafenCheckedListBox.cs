/*
 * Flips an item's check state on a single click, not only on a second click. Left mouse-down sets
 * a flag when the recorded selection is -1 or differs from the current one. The next click toggles
 * the selected item's check and clears the flag.
 */
using System.Windows.Forms;

namespace BellaTra
{
	public class AlfaCheckedListBox : CheckedListBox
	{
		private bool bSelectedOnClick;
		private int lastSelectedIndex = -1;

		public AlfaCheckedListBox()
		{
		}

		protected override void OnSelectedIndexChanged(System.EventArgs e)
		{
			// Updated on every selection change, so mouse-down compares against the latest
			// selection.
			lastSelectedIndex = SelectedIndex;
			base.OnSelectedIndexChanged(e);
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				int i = SelectedIndex;

				if (lastSelectedIndex == -1 || lastSelectedIndex != i)
				{
					bSelectedOnClick = true;
				}
			}

			base.OnMouseDown(e);
		}

		protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseClick (e);

			if (SelectedIndex != -1 && bSelectedOnClick)
			{
				bool bChecked = GetItemChecked(SelectedIndex);
				SetItemChecked(SelectedIndex, !bChecked);

				bSelectedOnClick = false;
			}
		}
	}
}
