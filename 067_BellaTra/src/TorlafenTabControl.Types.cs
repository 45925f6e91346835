/*
 * Declares tab control callback signatures for ear and header clicks, tab actions and a pre-action
 * hook, the appearance choice, and the interface a standard tab page implements for activation,
 * saving, closing and its ear menu.
 */
namespace BellaTra
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public delegate void AlfaEarClickedHandler(int iEar, MouseButtons aButton, Point aPoint);

    public delegate void AlfaTabActionHandler(AlfaTabControl sender, int iTab);

    /// <summary>
    /// bAllow is passed by reference so a handler can change it.
    /// </summary>
    public delegate void AlfaTabBeforeActionHandler(AlfaTabControl sender, int iTab, ref bool bAllow);

    public delegate void AlfaTabHeaderEventHandler();

    public delegate void AlfaTabHeaderMouseEventHandler(int iTab, MouseButtons aButton, Point aPoint);

    public enum AlfaTabAppearanceType
    {
        eDotNet = 0,
        eAdvanced
    }

    public interface AlfaStdTabPageInterface
    {
        EventHandler AttributesChanged { get; set; }
        Image TabImage { get; }
        bool NeedStandartEarMenupart { get; }

        void Activate();
        void Deactivate();
        void Save();
        bool Close();
        void AfterClosed();
        void FillEarMenu(AlfaContextMenu aMenu);
    }
}
