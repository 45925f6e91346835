/*
 * Lists the kinds of button control, from a plain button to find actions, and a handler signature
 * that carries a drop-down index.
 */
namespace BellaTra
{
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    using QuanoLix;
    using AlfaCore;
    using PrideRen;
    using MibeNor;

    public enum AlfaButtonControlType
    {
        Simple = 0,
        DrowDown,
        Expand,
        Collapse,
        Refresh,
        Close,
        Find,
        FindNext
    };

    public delegate void AlfaButtonEventHandler(object sender, int aDropDownIndex);
}
