/*
 * Grid-enabled search button that sets the SearchButtonActivating flag whenever a left mouse press
 * reaches its window, then lets normal button handling run.
 */
using System.Windows.Forms;
using PrideRen;
using PrideRen.AutoSuggestLists;

namespace BellaTra
{
	public class AutoSuggestBurttonSearch : GridEnabledButton
	{
		private const int WM_LBUTTONDOWN = 0x0201;

		private bool bSearchButtonActivating = false;

		public AutoSuggestBurttonSearch()
		{
		}

		public bool SearchButtonActivating
		{
			get {return bSearchButtonActivating;}
			set {bSearchButtonActivating = value;}
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_LBUTTONDOWN)
				bSearchButtonActivating = true;
			
			base.WndProc(ref m);
		}
	}
}
