/*
 * Declares the two event handler signatures of the design view: both take a sender, one with
 * AlfaDesignViewEventArgs and one with AlfaAnalyzerEventArgs.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Drawing.Printing;
using System.Data.Common;
using QuanoLix;
using BellaTra;
using AlfaCore;
using AlfaWin;
using PrideRen;
using PrideRen.UIThemes;

namespace AlfaDesign
{
	#region Delegates

	//event handlers for handling design view events
	public delegate void AlfaDesignViewHandler(object sender, AlfaDesignViewEventArgs e);
	public delegate void AlfaAnalyzerHandler(object sender, AlfaAnalyzerEventArgs e);

	#endregion
}
