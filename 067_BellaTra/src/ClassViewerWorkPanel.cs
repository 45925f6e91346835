/*
 * A white Panel that does all of its own painting, opaque and double buffered, so the framework
 * does not erase its background first and redraws flicker less.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra	
{
    public class ClassViewerWorkPanel : Panel
    {
		public ClassViewerWorkPanel()
		{
			this.BackColor = Color.White;
			SetStyle(ControlStyles.UserPaint,true);
			SetStyle(ControlStyles.Opaque,true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer,true);
			SetStyle(ControlStyles.AllPaintingInWmPaint,true);
			SetStyle(ControlStyles.ContainerControl,true);
		}
    }
}
