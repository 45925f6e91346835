// Stand-in for DevExpress.XtraCharts.Diagram and XYDiagram (not served by NuGet): the axes and pane
// settings of a chart.
using System.Collections.Generic;

namespace DevExpress.XtraCharts
{
    public abstract class Diagram
    {
    }

    public class XYDiagram : Diagram
    {
        public bool Rotated { get; set; }

        public XYDiagramPane DefaultPane { get; } = new XYDiagramPane();

        public PaneLayout PaneLayout { get; } = new PaneLayout();

        public Axis AxisX { get; } = new Axis();

        public Axis AxisY { get; } = new Axis();
    }

    public class XYDiagramPane
    {
    }

    public enum PaneLayoutDirection
    {
        Vertical,
        Horizontal
    }

    public class PaneLayout
    {
        public PaneLayoutDirection Direction { get; set; }
    }

    public class NumericScaleOptions
    {
        public bool AutoGrid { get; set; } = true;
    }

    public class Axis
    {
        private readonly Dictionary<XYDiagramPane, bool> _visibilityInPanes = new Dictionary<XYDiagramPane, bool>();

        public NumericScaleOptions NumericScaleOptions { get; } = new NumericScaleOptions();

        /// <summary>
        /// The visibility is only recorded; with no chart drawn it hides nothing, unlike
        /// DevExpress, where the axis disappears from that pane.
        /// </summary>
        public void SetVisibilityInPane(bool visible, XYDiagramPane pane)
        {
            _visibilityInPanes[pane] = visible;
        }
    }
}
