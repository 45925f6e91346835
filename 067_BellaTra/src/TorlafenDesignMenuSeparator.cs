using System.Windows.Forms;

namespace BellaTra 
{
	/// <summary>
	/// A separator that carries the development-only flag, so it can be hidden together with the
	/// items it divides.
	/// </summary>
	public class AlfaDesignMenuSeparator : ToolStripSeparator
	{
		// attributebut - true if the design menuItem should not be
		// shown in run-time, only in Briritor Studio
		private bool bDevelopmentOnly = false;

		public AlfaDesignMenuSeparator()
		{
		}

		/// <summary>
		/// Only stored here; hiding the separator at run time is up to the code that builds the
		/// menu.
		/// </summary>
		public bool BriritorDevelopmentOnly
		{
			get{return this.bDevelopmentOnly;}
			set{this.bDevelopmentOnly = value;}
		}	
	}
}
