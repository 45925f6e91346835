/*
 * Defines two numbered enums, one choosing a layout algorithm and one choosing the outline shape
 * that an organic layout's output is limited to.
 */
using ObdaLix;
using ObdaLix.LabelLayout;

namespace ObdaLix
{
    /// <summary>
    /// Values run from 1 to 19 without gaps, so no member has the value 0.
    /// </summary>
    public enum CoreLayouterType
    {
        CircularLayouter = 1,
        SmartOrganicLayouter = 2,
        HierarchicLayouter = 3,
        OrthogonalLayouter = 4,
        GenericTreeLayouter = 5,
        BalloonLayouter = 6,
        SingleCycleLayouter = 7,

        CompactSingleCycle = 8,
        CompactCircular = 9,
        CompactRadial = 10,
        Tree = 11,
        StackedTree = 12,
        RadialTree = 13,
        MorphingFDL = 14,
        LayeredUndirected = 15,
        LayeredDirected = 16,
        FDLTunnel = 17,
        FDL = 18,
        ComponentFDL = 19,
    }
    public enum OrganicLayoutOutputRestriction
    {
        /// <summary>
        /// Zero means no shape limit, which is also the default value of this enum.
        /// </summary>
        None = 0,
        Rectangular = 1,
        Elliptical = 2,
        Circular = 3
    }
}
