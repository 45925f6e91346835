using System;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Form that tells the controls laid out by size (grids and panels that subscribe to
    /// ResizeRequired) when it has been resized, so they can lay themselves out again.
    /// </summary>
    public class AlfaResizeableForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Raised whenever a resizeable form has been resized or a caller asks for a new layout.
        /// Static: subscribers must unsubscribe when they are disposed.
        /// </summary>
        public static event EventHandler ResizeRequired;

        /// <summary>Window state seen at the last size change, to notice maximize and restore.</summary>
        private FormWindowState lastWindowState;

        public AlfaResizeableForm()
        {
            lastWindowState = WindowState;
        }

        /// <summary>
        /// Asks every subscriber to lay itself out again; sender is the control whose content
        /// changed, or null.
        /// </summary>
        public static void ForceResize(object sender)
        {
            EventHandler handler = ResizeRequired;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        /// <summary>The user has finished dragging the border: the layout follows once.</summary>
        protected override void OnResizeEnd(EventArgs e)
        {
            base.OnResizeEnd(e);
            ForceResize(this);
        }

        /// <summary>Maximizing and restoring do not end in OnResizeEnd, so they are caught here.</summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (WindowState != lastWindowState)
            {
                lastWindowState = WindowState;
                ForceResize(this);
            }
        }
    }
}
