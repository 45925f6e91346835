/*
 * Placeholder controls for a view designer, most of them bordered panels that draw a centered
 * title over a background image fetched from the shared AlfaViewDesigner by a
 * DesignControlBackImage key. The titled base constructor hooks PaintEvent, which draws the title
 * and then marks the matching area of the designer's DesignPanel for repaint. Each subclass
 * differs only in the title it passes and the image key it asks for. TransparentPanel stands
 * apart: it skips background painting and requests the Win32 transparent extended style. The
 * slider and value controls derive from other bases; the slider only keeps the designer, and the
 * value panel removes its border.
 */
using System.Windows.Forms;
using System.Drawing;

using BellaTra;
using QuanoLix;
using PrideRen;

namespace AlfaDesign
{
    internal class TransparentPanel : System.Windows.Forms.Panel
    {
        /// <summary>
        /// The Win32 WS_EX_TRANSPARENT extended style: sibling windows beneath are painted first,
        /// so they show through this one.
        /// </summary>
        int WS_EX_TRANSPARENT = 0x20;

        public TransparentPanel()
        {
            // Opaque stops the control from painting its own background, so nothing covers what
            // lies beneath it.
            SetStyle(ControlStyles.Opaque, true);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // OR adds the transparent flag while keeping any extended styles the base already
                // set.
                cp.ExStyle |= (int)WS_EX_TRANSPARENT;
                return cp;
            }
        }
    }

    internal class AlfaDesignCustomControlBase : System.Windows.Forms.Panel
    {
        protected AlfaViewDesigner viewDesigner;
        /// <summary>
        /// Starts empty; the one-argument constructor leaves it that way.
        /// </summary>
        protected string title = "";
        /// <summary>
        /// Unlike the titled constructor, this one sets no white background and hooks no Paint
        /// handler, so such a panel draws no title.
        /// </summary>
        internal AlfaDesignCustomControlBase(AlfaViewDesigner aViewDesigner)
        {
            viewDesigner = aViewDesigner;
            BorderStyle = BorderStyle.FixedSingle;
        }
	
        internal AlfaDesignCustomControlBase(AlfaViewDesigner aViewDesigner, string aTitle)
        {
            viewDesigner = aViewDesigner;
            title = aTitle;
            this.BackColor = Color.White;
            BorderStyle = BorderStyle.FixedSingle;
            // Without this subscription the title is never drawn and the DesignPanel area is never
            // invalidated.
            Paint += new PaintEventHandler(PaintEvent);

        }

        /// <summary>
        /// Setting the title does not invalidate, so a new value appears only on the next paint.
        /// </summary>
        internal string Title
        {
            get { return title; }
            set { title = value; }
        }

        protected void PaintEvent(object sender, PaintEventArgs e)
        {
            SolidBrush solidBrush = new SolidBrush(Color.Black);
            // Center the title horizontally and vertically in the client area.
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            e.Graphics.DrawString(title, this.Font, solidBrush, new RectangleF(ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width, ClientRectangle.Height), stringFormat);

            // Brush and format are GDI resources created on every paint, so both are released
            // before leaving.
            solidBrush.Dispose();
            stringFormat.Dispose();

            // The client rectangle goes to screen coordinates and then into DesignPanel
            // coordinates; for example, a control whose client area starts at screen (300,200)
            // over a DesignPanel whose client origin is at screen (100,50) gives a rectangle
            // starting at (200,150). DesignPanel must be non-null.
            Rectangle rect = RectangleToScreen(this.ClientRectangle);
            rect = viewDesigner.DesignPanel.RectangleToClient(rect);
            // Marks the same area of the designer's DesignPanel for repaint each time this control
            // paints.
            viewDesigner.DesignPanel.Invalidate(rect);
        }
    }

    /// <summary>
    /// AlfaDesignBrowserControl
    /// </summary>
    internal class AlfaDesignBrowserControl : AlfaDesignCustomControlBase
    {
        internal AlfaDesignBrowserControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "Browser")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.Browser);

        }
    }

    /// <summary>
    /// AlfaDesignTreeControl
    /// </summary>
    internal class AlfaDesignTreeControl : AlfaDesignCustomControlBase
    {
        internal AlfaDesignTreeControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "Tree")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.Tree);
        }
    }

    /// <summary>
    /// AlfaDesignAffinityMatrixControl
    /// </summary>
    internal class AlfaDesignAffinityMatrixControl : AlfaDesignCustomControlBase
    {
        internal AlfaDesignAffinityMatrixControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "Affinity Matrix")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.AffinityMatrix);
        }
        
    }

    internal class AlfaDesignPresentationControl : AlfaDesignCustomControlBase
    {
        /// <summary>
        /// The title is joined with no separator, so aTitle "X" gives "PresentationX".
        /// </summary>
        internal AlfaDesignPresentationControl(AlfaViewDesigner aViewDesigner, string aTitle)
            : base(aViewDesigner, "Presentation" + aTitle)
        {
            // Reuses the AffinityMatrix background image.
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.AffinityMatrix);
        }

    }

    internal class AlfaDesignDataTableControl : AlfaDesignCustomControlBase
    {
        internal AlfaDesignDataTableControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "Data Table")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.DataTable);
        }

    }

    internal class AlfaDesignDataSetControl : AlfaDesignCustomControlBase
    {
        internal AlfaDesignDataSetControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "Data Set")
        {
            // Reuses the DataTable background image.
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.DataTable);
        }

    }

    internal class AlfaDesignGanttDiagramControl : AlfaDesignCustomControlBase
    {
        internal AlfaDesignGanttDiagramControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "Gantt Diagram")
        {
            // Reuses the DataTable background image.
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.DataTable);
        }

    }

    internal class AlfaDesignSliderControl : AlfaSliderControl
    {
        private AlfaViewDesigner viewDesigner;

        /// <summary>
        /// Only stores the designer; the slider's look comes from AlfaSliderControl.
        /// </summary>
        internal AlfaDesignSliderControl(AlfaViewDesigner aViewDesigner)
        {
            viewDesigner = aViewDesigner;
        }
    }

    internal class AlfaDesignLifecycleControl : AlfaDesignCustomControlBase
    {
        internal AlfaDesignLifecycleControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "LifecycleEditor")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.LifecycleEditor);
        }
    }

    internal class AlfaDesignSimpleTab : AlfaDesignCustomControlBase
    {
        internal AlfaDesignSimpleTab(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "SimpleTab")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.SimpleTab);
        }
    }

    internal class AlfaDesignTimePicker : AlfaDesignCustomControlBase
    {
        internal AlfaDesignTimePicker(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "TimePicker")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.TimePicker);
        }
    }

    internal class AlfaDesignValueControl : AlfaValueControlPanel
    {
        /// <summary>
        /// Built from a control definition rather than from the designer.
        /// </summary>
        internal AlfaDesignValueControl(AlfaControlDef aCtrlDef) : base(aCtrlDef)
        {
            BorderStyle = System.Windows.Forms.BorderStyle.None;
        }

    }
    
    internal class AlfaDesignUserItemControl : AlfaDesignCustomControlBase
    {
        internal AlfaDesignUserItemControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "User Item")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.UserItem);
        }

    }

    internal class AlfaDesignHtmlControl : AlfaDesignCustomControlBase
    {
        internal AlfaDesignHtmlControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "Html")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.Html);
        }

    }

    internal class AlfaViewDesignDiagramControl : AlfaDesignCustomControlBase
    {
        internal AlfaViewDesignDiagramControl(AlfaViewDesigner aViewDesigner) : base(aViewDesigner, "Diagram")
        {
            BackgroundImage = viewDesigner.GetBackgroundImage(DesignControlBackImage.Diagram);
        }

    }
}
