/*
 * A double-buffered simple panel for the view designer that paints normally and then draws design
 * borders over its content through the inherited DrawDesignBorders.
 */
using System.Windows.Forms;

using PrideRen;

namespace AlfaDesign
{
    /// <summary>
    /// AlfaDesignPanelControl
    /// </summary>
    internal class AlfaDesignPanelControl : AlfaSimplePanel
    {
        private AlfaViewDesigner viewDesigner;

        internal AlfaDesignPanelControl(AlfaViewDesigner aViewDesigner)
        {
            DoubleBuffered = true;
            viewDesigner = aViewDesigner;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawDesignBorders(e);
        }
    }
}
