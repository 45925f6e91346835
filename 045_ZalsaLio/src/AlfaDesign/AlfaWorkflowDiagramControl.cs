/*
 * Workflow diagram control that adds nothing of its own and passes both constructor arguments
 * unchanged to AlfaDiagramControl.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using QuanoLix;

using PrideRen;
using PrideRen.UIThemes;

namespace AlfaDesign
{
    public class AlfaWorkflowDiagramControl : AlfaDiagramControl
    {
        public AlfaWorkflowDiagramControl(AlfaDiagram aDiagram, AlfaDiagramRTE aDiagramRTE) :
            base(aDiagram, aDiagramRTE)
        {
        }
    }
}
