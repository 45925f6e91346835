namespace BellaTra
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public delegate void TorlafenEarClickedHandler(int iEar, MouseButtons aButton, Point aPoint);

    public delegate void TorlafenTabActionHandler(TorlafenTabControl sender, int iTab);

    /// <summary>
    /// A handler sets bAllow to false to cancel the tab action.
    /// </summary>
    public delegate void TorlafenTabBeforeActionHandler(TorlafenTabControl sender, int iTab, ref bool bAllow);

    public delegate void TorlafenTabHeaderEventHandler();

    public delegate void TorlafenTabHeaderMouseEventHandler(int iTab, MouseButtons aButton, Point aPoint);

    public enum TorlafenTabAppearanceType
    {
        eDotNet = 0,
        eAdvanced
    }

    /// <summary>
    /// Contract for a page hosted in a tab, including its part in the ear context menu.
    /// </summary>
    public interface TorlafenStdTabPageInterface
    {
        EventHandler AttributesChanged { get; set; }
        Image TabImage { get; }
        bool NeedStandartEarMenupart { get; }

        void Activate();
        void Deactivate();
        void Save();
        /// <summary>
        /// Returns false to stop the page from closing. AfterClosed runs only once closing has been
        /// done.
        /// </summary>
        bool Close();
        void AfterClosed();
        void FillEarMenu(TorlafenContextMenu aMenu);
    }
}
