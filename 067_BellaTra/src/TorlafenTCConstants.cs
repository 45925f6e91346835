/*
 * Pixel sizes and colours read as static fields by the tab header panel and its buttons; the ear
 * padding values and OutlineColor decide the spacing and outline of every drawn ear.
 */
using System.Windows.Forms;
using System.Drawing;

namespace BellaTra
{
	public class AlfaTCConstants
	{
	    public static readonly int TCHeaderDotNetContentHeight = 24;
	    public static readonly int TCHeaderAdvContentHeight = 34;
	    public static readonly int TCHeaderButtSize = 16;
	    public static readonly int TCHeaderScrollStep = 5;
		public static readonly int TCBeforeEarContent = 4;
		public static readonly int TCAfterEarImage = 3;
		public static readonly int TCAfterEarContent = 2;
		public static readonly Color OutlineColor = SystemColors.ControlDark;
		public static readonly Color HeaderBackgroundColor = Color.OldLace;
	}
}//namespace
