/*
 * Declares a key-down handler signature that passes only the KeyEventArgs, with no sender.
 */
#region using

using System.ComponentModel;
using System.Drawing.Drawing2D;

using System.Windows.Forms;
using AlfaCore;
using PrideRen;

using QuaneniaSoftware.Text;


#endregion

namespace BellaTra
{
    #region Syntax Editor KeyDown Issue 

    public delegate void ActionKeyDownEventHandler(KeyEventArgs e);
    #endregion
}
