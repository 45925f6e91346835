/*
 * A group box for the view designer that, after its normal paint, converts its client rectangle to
 * screen coordinates, then to DesignPanel coordinates, and invalidates that area of the designer's
 * DesignPanel.
 */
using System.Windows.Forms;
using System.Drawing;

using BellaTra;
using QuanoLix;
using PrideRen;

namespace AlfaDesign
{
    /// <summary>
    /// AlfaDesignGroupBox
    /// </summary>
    internal class AlfaDesignGroupBox : GroupBox
    {
        private AlfaViewDesigner viewDesigner;

        internal AlfaDesignGroupBox(AlfaViewDesigner aViewDesigner)
        {
            viewDesigner = aViewDesigner;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle rect = RectangleToScreen(this.ClientRectangle);
            rect = viewDesigner.DesignPanel.RectangleToClient(rect);
            viewDesigner.DesignPanel.Invalidate(rect);

        }
    }


}
