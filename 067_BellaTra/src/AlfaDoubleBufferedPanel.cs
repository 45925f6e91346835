/*
 * Panel that enables built-in WinForms double buffering when constructed, so repaints are drawn
 * off-screen first.
 */
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace BellaTra
{
	public class AlfaDoubleBufferedPanel : Panel
	{
		protected AlfaModelSource ms;

		public AlfaDoubleBufferedPanel() : base()
		{
			DoubleBuffered = true;
		}
	}
}
