/*
 * Diagram panel with a sunken 3D border whose diagram control is an AlfaWorkflowDiagramControl
 * sharing this panel's diagramRTE and set to the TrackWidth zoom state.
 */
using System.Windows.Forms;

using QuanoLix;

using PrideRen;

using BellaTra;

namespace AlfaDesign
{
    public class AlfaWorkflowEditor : AlfaDiagramControlPanel
    {
        public AlfaWorkflowEditor(AlfaDiagram aDiagram, AlfaDiagramRTE aDiagramRTE)
            : base(aDiagram, aDiagramRTE)
        {
            this.BorderStyle = BorderStyle.Fixed3D;
        }

        protected override AlfaDiagramControl CreateDiagramControl(AlfaDiagram aDiagram)
        {
            return new AlfaWorkflowDiagramControl(aDiagram, this.diagramRTE)
            {
                ForceFitIndex = AlfaDiagramZoomState.TrackWidth
            };
        }
    }
}
