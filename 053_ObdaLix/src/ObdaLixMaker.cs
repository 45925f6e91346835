/*
 * Runs a graph layout with the yWorks layout library for a described layout type, then fits the
 * result into a target rectangle. The public MakeLayout builds a layout graph from an object array
 * and writes the result back to it. The internal overload takes a ready graph and a wrapper
 * function. Both first call Init, which stores the descriptor and bounds in fields that every
 * later step reads. Then ConfigureAndApplyLayout (or the lane-report path) builds and runs the
 * core algorithm, and MapGraphToBounds scales and moves the result. When scaling displaces table
 * rows, ReapplyEdgeRouting reroutes the edges, and every run goes through RunLayoutCalculation,
 * which applies the optional time limit set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using yWorks.Algorithms;
using yWorks.Algorithms.Geometry;
using yWorks.Layout;
using yWorks.Layout.Circular;
using yWorks.Layout.Grouping;
using yWorks.Layout.Hierarchic;
using yWorks.Layout.Organic;
using yWorks.Layout.Orthogonal;
using yWorks.Layout.Radial;
using yWorks.Layout.Router;
using yWorks.Layout.Transformer;
using yWorks.Layout.Tree;
using PolylineEdgeRoutingStyle = yWorks.Layout.Router.Polyline.EdgeRoutingStyle;

namespace ObdaLix
{
    /// <summary>
    /// Holds per-call state in fields, so each MakeLayout call on an instance overwrites the
    /// descriptor and bounds of the previous one; calls on one instance therefore have to run one
    /// after another.
    /// </summary>
    public class ObdaLixMaker
    {
        /// <summary>
        /// Descriptor of the current call, replaced by Init on every MakeLayout; its LayouterType
        /// selects the algorithm both for the first run and for rerouting after bounds adjustment.
        /// It may be null after Init, which sends ConfigureAndApplyLayout down its wrapper-only
        /// path.
        /// </summary>
        private ObdaLixDescr layoutDescr;

        /// <summary>
        /// Time limit for a single layout run; null means RunLayoutCalculation applies the
        /// algorithm directly with no limit.
        /// </summary>
        private TimeSpan? maxDuration;

        /// <summary>
        /// Target rectangle of the current call; a zero width or height disables scaling, the
        /// organic cage and the component preferred size, leaving only the shift of the upper left
        /// corner.
        /// </summary>
        private RectangleD bounds = new RectangleD();

        /// <summary>
        /// Translates the hierarchic edge routing style into the polyline router's style when edges
        /// are rerouted after scaling. The indexer in ReapplyEdgeRouting throws
        /// KeyNotFoundException for a style not among these four keys.
        /// </summary>
        private static readonly Dictionary<EdgeRoutingStyle, PolylineEdgeRoutingStyle> _hRoutingToPolyRootingMap =
            new Dictionary<EdgeRoutingStyle, PolylineEdgeRoutingStyle>()
            {
                {EdgeRoutingStyle.Curved, PolylineEdgeRoutingStyle.Polyline},
                {EdgeRoutingStyle.Polyline, PolylineEdgeRoutingStyle.Octilinear},
                {EdgeRoutingStyle.Octilinear, PolylineEdgeRoutingStyle.Octilinear},
                {EdgeRoutingStyle.Orthogonal, PolylineEdgeRoutingStyle.Orthogonal}
            };

        /// <summary>
        /// Takes the limit in whole seconds; for example 30 becomes a TimeSpan of 30 seconds, and
        /// null keeps maxDuration null so no limit applies.
        /// </summary>
        public ObdaLixMaker(int? maxDuration)
        {
            // Gives the field a default descriptor; Init replaces it before it is read.
            layoutDescr = new ObdaLixDescr();
            if (maxDuration != null)
            {
                this.maxDuration = TimeSpan.FromSeconds(((int)maxDuration));
            }
        }

        /// <param name="bOnlyShrinkIfOutOfBounds">*this* is ```True``` if the layout shouldn't use the entire space provided, but instead native size, if that's smaller.
        /// <returns> ```True``` if the operation has been performed successfully </returns>
        public bool MakeLayout(ObdaLixObjectArray lObjects, ObdaLixDescr aDescr, RectangleD aBounds,
            bool bOnlyShrinkIfOutOfBounds = false)
        {
            // Declared outside the try so it is in scope for both layout branches and the bounds
            // mapping that follows.
            yWorks.Layout.DefaultLayoutGraph connectedGraph = null;
            // Starts as true, so a layout that is skipped, or an exception thrown before any
            // calculation, still yields true.
            bool calculationSucceeded = true;
            try
            {
                // Must run first, because the layout and bounds steps below read the descriptor
                // and bounds fields it sets.
                Init(aDescr, aBounds);

                // The lane-report type is selected by SpecialType and bypasses the LayouterType
                // switch entirely.
                if ("LaneReport".Equals(layoutDescr.SpecialType))
                {
                    // get the layout ioGraph
                    connectedGraph = lObjects.CreateGraphEx(true);
                    // Sequence constraints from lObjects fix the order of the lanes in this path.
                    calculationSucceeded = ApplyLaneReportLayout(lObjects, connectedGraph);
                }
                else
                {
                    // get the layout ioGraph
                    connectedGraph = lObjects.CreateGraphEx();
                    // The identity wrapper runs the configured core layout as is, with no extra
                    // stages around it.
                    calculationSucceeded = ConfigureAndApplyLayout(connectedGraph, delegate(ILayoutAlgorithm layout)
                    {
                        return layout;
                    });
                }

                // adjust the graph bounds
                MapGraphToBounds(connectedGraph, bOnlyShrinkIfOutOfBounds);

                // write back the layout results
                lObjects.UpdateGraphEx();
                // Runs after UpdateGraphEx has read the results; the order matters for write-back.
                lObjects.RemoveDataProvider();
            }
            catch (Exception ex)
            {
                // The exception is logged at debug level and not rethrown, so the method returns
                // whatever calculationSucceeded held at the moment of the throw.
                LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex);
            }

            // False only when a time-limited run did not succeed; a run without a limit always
            // reports true.
            return calculationSucceeded;
        }

        /// <param name="aBounds">the bounds the graph should be positioned in</param>
        /// <param name="bOnlyShrinkIfOutOfBounds">*this* is ```True``` if the layout shouldn't use the entire space provided, but instead native size, if that's smaller.</param>
        internal bool MakeLayout(LayoutGraph aGraph, ObdaLixDescr aDescr, RectangleD aBounds,
            Func<ILayoutAlgorithm, ILayoutAlgorithm> aGetWrapperLayout, bool bOnlyShrinkIfOutOfBounds = false)
        {
            // Unlike the public overload there is no try/catch here, so exceptions from layout or
            // bounds mapping reach the caller, and no results are written back; the caller owns
            // aGraph.
            Init(aDescr, aBounds);

            // aGetWrapperLayout receives the configured core layout, or null when the descriptor
            // is null, and its return value is what actually runs.
            var calculationSucceeded = ConfigureAndApplyLayout(aGraph, aGetWrapperLayout);

            // Scales and positions the graph even when the timed calculation reported failure.
            MapGraphToBounds(aGraph, bOnlyShrinkIfOutOfBounds);

            return calculationSucceeded;
        }

        /// <param name="aBounds">the bounds the graph should be positioned in</param>
        private void Init(ObdaLixDescr aDescr, RectangleD aBounds)
        {
            // May store null; ConfigureAndApplyLayout handles that case, while the lane-report
            // path and ReapplyEdgeRouting dereference it.
            layoutDescr = aDescr;
            // A null rectangle becomes an empty one, which every bounds check below treats as "no
            // target area".
            bounds = aBounds ?? new RectangleD();
        }

        /// <summary>
        /// Builds a hierarchic layout whose layers are taken as given rather than computed, orders
        /// lanes through sequence constraints from the object array, and runs it on the supplied
        /// graph. The descriptor's Layouter must be a HierarchicLayouterDef, or the cast throws.
        /// </summary>
        private bool ApplyLaneReportLayout(ObdaLixObjectArray lObjects, DefaultLayoutGraph connectedGraph)
        {
            DefaultLayoutGraph layoutGraph = connectedGraph;
            var hierarchicLayout = new HierarchicLayout();
            ILayoutAlgorithm layout = hierarchicLayout;
            // The cast is the precondition for this path; a lane-report descriptor with another
            // layouter type fails here.
            var lDef = (HierarchicLayouterDef)layoutDescr.Layouter;
            // This strategy is set from the descriptor, although GivenLayersLayerer set below
            // replaces the from-scratch layerer that would use it.
            hierarchicLayout.FromScratchLayeringStrategy = lDef.LayeringStrategy;
            ((MultiStageLayout)hierarchicLayout).LayoutOrientation = lDef.LayoutOrientation;
            hierarchicLayout.EdgeToEdgeDistance = lDef.MinimalEdgeDistance;
            hierarchicLayout.MinimumLayerDistance = lDef.MinimalLayerDistance;
            hierarchicLayout.NodeToNodeDistance = lDef.MinimalNodeDistance;
            // From-scratch mode is required for the FromScratchLayerer and sequence constraints
            // below to take effect.
            hierarchicLayout.LayoutMode = LayoutMode.FromScratch;
            // Keeps the layer assignment that already exists on the graph instead of computing
            // one.
            hierarchicLayout.FromScratchLayerer = new GivenLayersLayerer();

            // Specify order of lanes using constraints.
            ISequenceConstraintFactory scf = hierarchicLayout.CreateSequenceConstraintFactory(layoutGraph );

            // The constraint factory is bound to this graph, so constraints must be created on the
            // same graph that RunLayoutCalculation receives.
            lObjects.CreateSequenceConstraints(scf);

            ((MultiStageLayout)hierarchicLayout).OrientationLayoutEnabled = true;
            ((OrientationLayout)((MultiStageLayout)hierarchicLayout).OrientationLayout).Orientation = lDef.OrientationLayouter.Orientation;

            // The hierarchic layout runs unwrapped here; no parallel-edge or self-loop wrapper is
            // added.
            return RunLayoutCalculation(layout, layoutGraph);
        }

        /// <summary>
        /// Creates the core algorithm named by layoutDescr.LayouterType, copies its settings from
        /// the matching descriptor type, passes it through aGetWrapperLayout and runs it. A
        /// LayouterType not handled by the switch leaves the graph unchanged and reports true.
        /// </summary>
        private bool ConfigureAndApplyLayout(LayoutGraph connectedGraph,
            Func<ILayoutAlgorithm, ILayoutAlgorithm> aGetWrapperLayout)
        {
            LayoutGraph layoutGraph = null;
            // No graph means nothing to lay out, which counts as success.
            if (connectedGraph == null)
            {
                return true;
            }

            ILayoutAlgorithm layout = null;
            // Without a descriptor only the wrapper can supply an algorithm; a wrapper returning
            // null means no layout is run at all.
            if (layoutDescr == null)
            {
                layout = aGetWrapperLayout(null);
                if (layout == null)
                {
                    return true;
                }

                return RunLayoutCalculation(layout, connectedGraph);
            }

            layoutGraph = connectedGraph;
            var calculationSucceeded = true;
            // Each case casts this to its own descriptor type, so a Layouter object that does not
            // match LayouterType throws InvalidCastException.
            var lDef = layoutDescr.Layouter;
            switch (layoutDescr.LayouterType)
            {
                case CoreLayouterType.BalloonLayouter:
                    var balloonLayout = new BalloonLayout();
                    layout = balloonLayout;
                    var balloonLayoutDef = (BalloonLayouterDef)lDef;
                    balloonLayout.CompactnessFactor = balloonLayoutDef.CompactnessFactor;
                    balloonLayout.FromSketchMode = balloonLayoutDef.FromSketchMode;
                    balloonLayout.MinimumEdgeLength = balloonLayoutDef.MinimalEdgeLength;
                    balloonLayout.MinimumNodeDistance = balloonLayoutDef.MinimalNodeDistance;
                    balloonLayout.PreferredChildWedge = balloonLayoutDef.PreferredChildWedge;
                    balloonLayout.PreferredRootWedge = balloonLayoutDef.PreferredRootWedge;
                    balloonLayout.AllowOverlaps = balloonLayoutDef.AllowOverlaps;
                    // Applied after the balloon-specific settings; it sets the stages shared by
                    // all multi-stage layouts, including orientation and component arrangement.
                    SetCanonicalLayouterProperties(balloonLayout, balloonLayoutDef);
                    layout = aGetWrapperLayout(balloonLayout);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    break;
                case CoreLayouterType.SingleCycleLayouter:
                    var singleCycleLayout = new SingleCycleLayout();
                    layout = singleCycleLayout;
                    var singleCycleLayouterDef = (SingleCycleLayouterDef)lDef;
                    singleCycleLayout.AutomaticRadius = singleCycleLayouterDef.AutomaticRadius;
                    singleCycleLayout.FixedRadius = singleCycleLayouterDef.FixedRadius;
                    singleCycleLayout.InitialAngle = singleCycleLayouterDef.InitialAngle;
                    singleCycleLayout.MinimumNodeDistance = singleCycleLayouterDef.MinimalNodeDistance;
                    singleCycleLayout.MinimumRadius = singleCycleLayouterDef.MinimalRadius;
                    SetCanonicalLayouterProperties(singleCycleLayout, singleCycleLayouterDef);
                    layout = aGetWrapperLayout(singleCycleLayout);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    break;
                // Configures both sub-layouts a circular layout uses, the balloon layout for
                // tree-like parts and the single-cycle layout for cycles, from the nested
                // descriptors.
                case CoreLayouterType.CircularLayouter:
                    var circularLayout = new CircularLayout();
                    layout = circularLayout;
                    var circularLayouterDef = (CircularLayouterDef)lDef;
                    circularLayout.LayoutStyle = circularLayouterDef.LayoutStyle;
                    circularLayout.MaximumDeviationAngle = circularLayouterDef.MaximalDeviationAngle;
                    circularLayout.PlaceChildrenOnCommonRadius = circularLayouterDef.PlaceChildrenOnCommonRadius;

                    var balloonLayouter = circularLayout.BalloonLayout;
                    var balloonLayouterDef = circularLayouterDef.BalloonLayouter;
                    // A compactness factor of zero or below is not copied, so the library default
                    // is kept; for example 0.0 leaves the default and 0.4 replaces it.
                    if (balloonLayouterDef.CompactnessFactor > 0)
                    {
                        balloonLayouter.CompactnessFactor = balloonLayouterDef.CompactnessFactor;
                    }

                    balloonLayouter.FromSketchMode = balloonLayouterDef.FromSketchMode;
                    balloonLayouter.MinimumEdgeLength = balloonLayouterDef.MinimalEdgeLength;
                    balloonLayouter.MinimumNodeDistance = balloonLayouterDef.MinimalNodeDistance;
                    balloonLayouter.PreferredChildWedge = balloonLayouterDef.PreferredChildWedge;
                    balloonLayouter.PreferredRootWedge = balloonLayouterDef.PreferredRootWedge;
                    balloonLayouter.AllowOverlaps = balloonLayouterDef.AllowOverlaps;

                    var scLayouter = circularLayout.SingleCycleLayout;
                    scLayouter.AutomaticRadius = circularLayouterDef.SingleCycleLayouter.AutomaticRadius;
                    scLayouter.FixedRadius = circularLayouterDef.SingleCycleLayouter.FixedRadius;
                    scLayouter.InitialAngle = circularLayouterDef.SingleCycleLayouter.InitialAngle;
                    scLayouter.MinimumNodeDistance = circularLayouterDef.SingleCycleLayouter.MinimalNodeDistance;
                    scLayouter.MinimumRadius = circularLayouterDef.SingleCycleLayouter.MinimalRadius;
                    SetCanonicalLayouterProperties(circularLayout, circularLayouterDef);
                    // Bundling is tied to the cycle partition style here, so enabling it also
                    // changes how the graph is partitioned.
                    if (circularLayouterDef.EdgeBundling)
                    {
                        circularLayout.PartitionStyle = PartitionStyle.Cycle;
                        var eb = circularLayout.EdgeBundling;
                        eb.DefaultBundleDescriptor.Bundled = true;
                        // Clamps to the range 0 to 1; for example 1.4 becomes 1.0 and -0.2 becomes
                        // 0.0.
                        var strength = Math.Min(Math.Max(circularLayouterDef.EdgeBundlingStrength, 0.0), 1.0);
                        eb.BundlingStrength = strength;
                        var quality = Math.Min(Math.Max(circularLayouterDef.EdgeBundlingQuality, 0.0), 1.0);
                        eb.BundlingQuality = quality;
                    }

                    layout = aGetWrapperLayout(circularLayout);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    break;
                case CoreLayouterType.GenericTreeLayouter:
                    var treeLayout = new TreeLayout();
                    layout = treeLayout;
                    var genericTreeLayouterDef = (GenericTreeLayouterDef)lDef;
                    // The generic tree layout takes only the shared multi-stage settings; no
                    // tree-specific values are copied.
                    SetCanonicalLayouterProperties(treeLayout, genericTreeLayouterDef);
                    layout = aGetWrapperLayout(treeLayout);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    break;
                case CoreLayouterType.HierarchicLayouter:
                    var hierarchicLayout = new HierarchicLayout();
                    layout = hierarchicLayout;
                    var hierarchicLayouterDef = (HierarchicLayouterDef)lDef;
                    hierarchicLayout.FromScratchLayeringStrategy = hierarchicLayouterDef.LayeringStrategy;
                    ((MultiStageLayout)hierarchicLayout).LayoutOrientation = hierarchicLayouterDef.LayoutOrientation;
                    hierarchicLayout.EdgeToEdgeDistance = hierarchicLayouterDef.MinimalEdgeDistance;
                    // The first and last segment lengths and the routing style go to the edge
                    // layout descriptor, which applies them to all edges.
                    var eld = hierarchicLayout.EdgeLayoutDescriptor;
                    eld.MinimumFirstSegmentLength = hierarchicLayouterDef.MinimalFirstSegmentLength;
                    eld.MinimumLastSegmentLength = hierarchicLayouterDef.MinimalLastSegmentLength;
                    eld.RoutingStyle.DefaultEdgeRoutingStyle = hierarchicLayouterDef.RoutingStyle;
                    ((DefaultLayerSequencer)hierarchicLayout.FromScratchSequencer).Transposition =
                        hierarchicLayouterDef.OptimizeSameLayerEdgeRouting;
                    hierarchicLayout.MinimumLayerDistance = hierarchicLayouterDef.MinimalLayerDistance;
                    hierarchicLayout.NodeToNodeDistance = hierarchicLayouterDef.MinimalNodeDistance;
                    // Orthogonal routing is switched on only for the Orthogonal style and
                    // explicitly off for every other style, so it always matches the descriptor.
                    if (hierarchicLayouterDef.RoutingStyle == EdgeRoutingStyle.Orthogonal)
                    {
                        hierarchicLayout.OrthogonalRouting = true;
                    }
                    else
                    {
                        hierarchicLayout.OrthogonalRouting = false;
                    }

                    SetCanonicalLayouterProperties(hierarchicLayout, hierarchicLayouterDef);
                    layout = aGetWrapperLayout(hierarchicLayout);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    break;
                case CoreLayouterType.OrthogonalLayouter:
                    var orthogonalLayouterDef = (OrthogonalLayouterDef)lDef;
                    var orthogonalLayout = new OrthogonalLayout();
                    layout = orthogonalLayout;
                    orthogonalLayout.LayoutStyle = orthogonalLayouterDef.LayoutStyle;
                    orthogonalLayout.TreeStyle = orthogonalLayouterDef.TreeLayoutStyle;
                    orthogonalLayout.OptimizePerceivedBends = orthogonalLayouterDef.OptimizePerceivedBends;
                    orthogonalLayout.CrossingReduction = orthogonalLayouterDef.UseCrossingPostprocessing;
                    orthogonalLayout.FaceMaximization = orthogonalLayouterDef.UseFaceMaximization;
                    orthogonalLayout.EdgeLengthReduction = orthogonalLayouterDef.UseLengthReduction;
                    orthogonalLayout.Randomization = orthogonalLayouterDef.UseRandomization;
                    SetCanonicalLayouterProperties(orthogonalLayout, orthogonalLayouterDef);
                    layout = aGetWrapperLayout(orthogonalLayout);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    break;
                case CoreLayouterType.SmartOrganicLayouter:
                    // Copies the organic settings, optionally cages the output in the target
                    // rectangle, and can follow the layout with a separate organic edge router
                    // pass.
                    var organicLayout = new OrganicLayout();
                    layout = organicLayout;
                    var smartOrganicLayouterDef = (SmartOrganicLayouterDef)lDef;
                    organicLayout.CompactnessFactor = smartOrganicLayouterDef.Compactness;
                    organicLayout.Deterministic = smartOrganicLayouterDef.Deterministic;
                    organicLayout.MinimumNodeDistance = smartOrganicLayouterDef.MinimalNodeDistance;
                    organicLayout.NodeEdgeOverlapAvoided = smartOrganicLayouterDef.NodeEdgeOverlapAvoided;
                    organicLayout.NodeOverlapsAllowed = smartOrganicLayouterDef.NodeOverlapsAllowed;
                    organicLayout.ConsiderNodeSizes = smartOrganicLayouterDef.NodeSizeAware;
                    organicLayout.PreferredEdgeLength = smartOrganicLayouterDef.PreferredEdgeLength;
                    organicLayout.PreferredMinimumNodeToEdgeDistance = smartOrganicLayouterDef.PreferredMinimalNodeDistance;
                    // An empty rectangle (0 x 0) means no target area, so the organic layout is
                    // not caged.
                    if (bounds.Width > 0 && bounds.Height > 0)
                    {
                        // The cage starts at the rectangle's own X and Y, so nodes are kept inside
                        // the target area and not only within its size.
                        organicLayout.OutputRestriction = OutputRestriction.CreateRectangularCageRestriction(
                            bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    }

                    SetCanonicalLayouterProperties(organicLayout, smartOrganicLayouterDef);
                    layout = aGetWrapperLayout(organicLayout);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    // The router runs only after a successful layout, and its own result then
                    // replaces calculationSucceeded.
                    if (calculationSucceeded && smartOrganicLayouterDef.OrganicEdgeRouterEnabled)
                    {
                        // The edge router runs on the graph directly, without aGetWrapperLayout.
                        var oer = new OrganicEdgeRouter();
                        oer.EdgeNodeOverlapAllowed = smartOrganicLayouterDef.OrganicEdgeRouter.EdgeNodeOverlapAllowed;
                        oer.RouteAllEdges = smartOrganicLayouterDef.OrganicEdgeRouter.RoutingAll;
                        oer.MinimumDistance = smartOrganicLayouterDef.OrganicEdgeRouter.MinimalDistance;
                        oer.KeepExistingBends = smartOrganicLayouterDef.OrganicEdgeRouter.UsingBends;
                        calculationSucceeded = RunLayoutCalculation(oer, layoutGraph);
                    }

                    break;
                // Builds a single-cycle circular layout whose component handling comes from the
                // descriptor; unlike CircularLayouter it does not call
                // SetCanonicalLayouterProperties.
                case CoreLayouterType.CompactSingleCycle:
                    var circularLayouterDefCC = (CircularLayouterDef)lDef;
                    var circularLayoutCC = new CircularLayout
                    {
                        LayoutStyle = yWorks.Layout.Circular.LayoutStyle.SingleCycle,
                        ComponentLayoutEnabled = circularLayouterDefCC.ComponentLayouterEnabled
                    };
                    layout = circularLayoutCC;
                    var scLayouterCC = circularLayoutCC.SingleCycleLayout;
                    var singleCycleLayouterDefCC = circularLayouterDefCC.SingleCycleLayouter;
                    scLayouterCC.MinimumNodeDistance = singleCycleLayouterDefCC.MinimalNodeDistance;
                    scLayouterCC.AutomaticRadius = singleCycleLayouterDefCC.AutomaticRadius;
                    // The fixed radius is copied only when the automatic radius is off, so with
                    // AutomaticRadius true the library's radius stays untouched.
                    if (!singleCycleLayouterDefCC.AutomaticRadius)
                    {
                        scLayouterCC.FixedRadius = singleCycleLayouterDefCC.FixedRadius;
                    }

                    var balloonLayouterCC = circularLayoutCC.BalloonLayout;
                    var balloonLayouterDefCC = circularLayouterDefCC.BalloonLayouter;
                    balloonLayouterCC.MinimumEdgeLength = balloonLayouterDefCC.MinimalEdgeLength;
                    balloonLayouterCC.MinimumNodeDistance = balloonLayouterDefCC.MinimalNodeDistance;
                    balloonLayouterCC.CompactnessFactor = balloonLayouterDefCC.CompactnessFactor;
                    balloonLayouterCC.AllowOverlaps = balloonLayouterDefCC.AllowOverlaps;
                    
                    // Bundling is always enabled for this type, with strength and quality taken as
                    // given.
                    ConfigureEdgeBundling(circularLayoutCC.EdgeBundling, circularLayouterDefCC);

                    layout = aGetWrapperLayout(circularLayoutCC);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    break;
                // Uses the biconnected-component compact style and copies only the node distance,
                // edge length and overlap settings; the shared multi-stage settings are not
                // applied.
                case CoreLayouterType.CompactCircular:
                    var circularLayoutC = new CircularLayout
                    {
                        LayoutStyle = yWorks.Layout.Circular.LayoutStyle.BccCompact
                    };
                    layout = circularLayoutC;
                    var circularLayouterDefC = (CircularLayouterDef)lDef;
                    circularLayoutC.SingleCycleLayout.MinimumNodeDistance =
                        circularLayouterDefC.SingleCycleLayouter.MinimalNodeDistance;
                    circularLayoutC.BalloonLayout.MinimumEdgeLength = circularLayouterDefC.BalloonLayouter.MinimalEdgeLength;
                    circularLayoutC.BalloonLayout.AllowOverlaps = circularLayouterDefC.BalloonLayouter.AllowOverlaps;
                    ConfigureEdgeBundling(circularLayoutC.EdgeBundling, circularLayouterDefC);

                    layout = aGetWrapperLayout(circularLayoutC);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    break;
                case CoreLayouterType.CompactRadial:
                    // The radial layout reads its bundling values from the descriptor, which must
                    // be a CircularLayouterDef, or the cast throws.
                    var radialLayout = new RadialLayout();
                    layout = radialLayout;
                    // The node distance is fixed at 1.0 here and not taken from the descriptor.
                    radialLayout.MinimumNodeToNodeDistance = 1.0;

                    ConfigureEdgeBundling(radialLayout.EdgeBundling, (CircularLayouterDef)layoutDescr.Layouter);

                    layout = aGetWrapperLayout(radialLayout);
                    calculationSucceeded = RunLayoutCalculation(layout, layoutGraph);
                    break;
            }

            return calculationSucceeded;
        }

        /// <summary>
        /// Enables bundling for all edges by default and assigns the descriptor's quality and
        /// strength as given, with no clamping to a range; CompactSingleCycle, CompactCircular,
        /// CompactRadial and their rerouting share it.
        /// </summary>
        private static void ConfigureEdgeBundling(EdgeBundling anEdgeBundling, CircularLayouterDef aDef)
        {
            anEdgeBundling.DefaultBundleDescriptor.Bundled = true;
            anEdgeBundling.BundlingQuality = aDef.EdgeBundlingQuality;
            anEdgeBundling.BundlingStrength = aDef.EdgeBundlingStrength;
        }

        /// <summary>
        /// Scales the laid-out graph into the width and height at x and y and returns the bounding
        /// box afterwards; when no scaling is needed it returns the original box unchanged. When
        /// the graph carries node id, parent id and group maps, table rows keep their original
        /// offsets inside their tables after scaling, and edges are rerouted if any row moved.
        /// </summary>
        private Rectangle2D AdjustGraphBounds(LayoutGraph aGraph, double x, double y, double width, double height,
            bool bShrinkOnly)
        {
            // the given x-y pair always locates the layout the upper left corner
            var graphBox = aGraph.GetBoundingBox(aGraph.GetNodeCursor(), aGraph.GetEdgeCursor());
            // In shrink-only mode scaling happens only when the graph exceeds the target in some
            // dimension; otherwise it happens whenever either size differs by more than 1e-5. For
            // example, a 300x100 graph in a 400x200 target is left alone in shrink-only mode, but
            // stretched to 400x200 otherwise.
            if (bShrinkOnly ? graphBox.Width > width || graphBox.Height > height :
                Math.Abs(graphBox.Width - width) > 1e-5 || Math.Abs(graphBox.Height - height) > 1e-5)
            {
                double destWidth, destHeight;
                if (bShrinkOnly)
                {
                    // calculate factors to preserve ratio
                    var uniformFactor = Math.Min(width / graphBox.Width, height / graphBox.Height);
                    destWidth = graphBox.Width * uniformFactor;
                    destHeight = graphBox.Height * uniformFactor;
                }
                else
                {
                    // Outside shrink-only mode the target size is used exactly, so the aspect
                    // ratio may change.
                    destHeight = height;
                    destWidth = width;
                }

                // Node locations from before scaling, used to restore each row's offset within its
                // table.
                var positions = new Dictionary<Node, YPoint>();
                // Group nodes keyed by their node id; Add throws if two groups share an id.
                var rows = new Dictionary<object, Node>();
                // Non-group nodes that have a parent id, i.e. rows that belong to a table.
                var ownedRows = new List<Node>();
                var nodeIdMap = aGraph.GetDataProvider(GroupingKeys.NodeIdDpKey) as INodeMap;
                var parentNodeMap = aGraph.GetDataProvider(GroupingKeys.ParentNodeIdDpKey) as INodeMap;
                var groupMap = aGraph.GetDataProvider(GroupingKeys.GroupDpKey) as INodeMap;
                // The row-preserving path needs all three maps; if any one is missing the graph is
                // just scaled.
                if (nodeIdMap != null && parentNodeMap != null && groupMap != null)
                {
                    // for tables, try to preserve the row order
                    foreach (var node in aGraph.Nodes)
                    {
                        var location = aGraph.GetLocation(node);
                        positions.Add(node, location);

                        var nodeId = nodeIdMap.Get(node);
                        if (nodeId != null)
                        {
                            var isGroup = groupMap.Get(node);
                            // Only a boxed true marks a group; a null entry or false falls through
                            // to the parent-id check.
                            if (isGroup != null && (bool)isGroup)
                            {
                                rows.Add(nodeId, node);
                            }
                            else if (parentNodeMap.Get(node) != null)
                            {
                                ownedRows.Add(node);
                            }
                        }
                    }

                    // Scaling happens after the old positions are recorded, so the loop below can
                    // compare before and after.
                    GraphTransformer.SetMaximalBounds(aGraph, x, y, destWidth, destHeight);

                    var edgeReroutingNecessary = false;
                    foreach (Node element in ownedRows)
                    {
                        var groupId = parentNodeMap.Get(element);
                        // Rows whose parent id matches no recorded group are left where scaling
                        // put them.
                        if (rows.TryGetValue(groupId, out Node table))
                        {
                            var tablePos = positions[table];
                            var tableLoc = aGraph.GetLocation(table);
                            var nodePos = positions[element];
                            var nodeLoc = aGraph.GetLocation(element);
                            // Moves the row so its offset from the table equals the offset before
                            // scaling: dx = (nodePos - tablePos) - (nodeLoc - tableLoc). For
                            // example, a table staying at (0,0) and a row moved from (0,30) to
                            // (0,15) gives dy = 30 - 15 = 15, putting the row back at (0,30).
                            var dx = nodePos.X - nodeLoc.X + tableLoc.X - tablePos.X;
                            var dy = nodePos.Y - nodeLoc.Y + tableLoc.Y - tablePos.Y;
                            aGraph.MoveNode(element, dx, dy);

                            // Once one row has moved the flag stays true; later rows do not reset
                            // it.
                            if (!edgeReroutingNecessary)
                            {
                                // The tolerance 1e-5 ignores floating-point noise so rerouting is
                                // triggered only by a real move.
                                edgeReroutingNecessary = Math.Abs(dx) > 1e-5 || Math.Abs(dy) > 1e-5;
                            }
                        }
                    }

                    if (edgeReroutingNecessary)
                    {
                        // Edges attached to moved rows no longer fit their nodes, so they are
                        // routed again.
                        ReapplyEdgeRouting(aGraph);
                    }
                }
                else
                {
                    // otherwise adjust graph bounds using the fitting-rect approach
                    GraphTransformer.SetMaximalBounds(aGraph, x, y, destWidth, destHeight);
                }

                // Measured again because scaling and row moves changed the extent.
                graphBox = aGraph.GetBoundingBox(aGraph.GetNodeCursor(), aGraph.GetEdgeCursor());
            }

            return graphBox;
        }

        /// <summary>
        /// Builds an edge-only algorithm matching layoutDescr.LayouterType and applies it without a
        /// time limit, so node positions stay and only edges change. Types whose case leaves the
        /// algorithm null, such as circular without bundling or organic without its edge router,
        /// leave the edges as they are.
        /// </summary>
        private void ReapplyEdgeRouting(LayoutGraph aGraph)
        {
            ILayoutAlgorithm layout = null;
            var lDef = layoutDescr.Layouter;

            switch (layoutDescr.LayouterType)
            {
                case CoreLayouterType.BalloonLayouter:
                    // With a null core the wrappers below route only parallel edges and
                    // self-loops.
                    layout = WrapWithEdgeRouters(null);
                    break;
                case CoreLayouterType.SingleCycleLayouter:
                    layout = WrapWithEdgeRouters(null);
                    break;
                case CoreLayouterType.CircularLayouter:
                    var clDef = (CircularLayouterDef)lDef;
                    // Circular layouts are rerouted only by bundling; without bundling no
                    // algorithm is built.
                    if (clDef.EdgeBundling)
                    {
                        var ebs = new EdgeBundlingStage();
                        var eb = ebs.EdgeBundling;
                        eb.DefaultBundleDescriptor.Bundled = true;
                        // Clamped the same way as in ConfigureAndApplyLayout so rerouting uses the
                        // same strength and quality.
                        var strength = Math.Min(Math.Max(clDef.EdgeBundlingStrength, 0.0), 1.0);
                        eb.BundlingStrength = strength;
                        var quality = Math.Min(Math.Max(clDef.EdgeBundlingQuality, 0.0), 1.0);
                        eb.BundlingQuality = quality;
                        layout = ebs;
                    }

                    break;
                case CoreLayouterType.GenericTreeLayouter:
                    layout = WrapWithEdgeRouters(null);
                    break;
                case CoreLayouterType.HierarchicLayouter:
                    var hlDef = (HierarchicLayouterDef)lDef;
                    var pl = new yWorks.Layout.Router.Polyline.EdgeRouter();
                    var rpl = pl.DefaultEdgeLayoutDescriptor;
                    // Restricts paths to go monotonically in the layout's flow direction: vertical
                    // for top-to-bottom and bottom-to-top, horizontal for the other orientations.
                    // The orientation comes from the shared Layouter base property.
                    rpl.MonotonicPathRestriction =
                        lDef.LayoutOrientation == LayoutOrientation.TopToBottom ||
                        lDef.LayoutOrientation == LayoutOrientation.BottomToTop
                            ? MonotonicPathRestriction.Vertical
                            : MonotonicPathRestriction.Horizontal;
                    // The map lookup converts the hierarchic style into the polyline router's
                    // style.
                    rpl.RoutingStyle = _hRoutingToPolyRootingMap[hlDef.RoutingStyle];
                    if (hlDef.RoutingStyle == EdgeRoutingStyle.Octilinear)
                    {
                        // Applied only when the style is Octilinear.
                        rpl.MaximumOctilinearSegmentRatio = 0.5;
                    }

                    rpl.MinimumLastSegmentLength = hlDef.MinimalLastSegmentLength;
                    rpl.MinimumFirstSegmentLength = hlDef.MinimalFirstSegmentLength;
                    rpl.MinimumEdgeToEdgeDistance = hlDef.MinimalEdgeDistance;
                    layout = WrapWithEdgeRouters(pl);
                    break;
                case CoreLayouterType.OrthogonalLayouter:
                    var epl = new yWorks.Layout.Router.Polyline.EdgeRouter();
                    var repl = epl.DefaultEdgeLayoutDescriptor;
                    // The orthogonal layout's edges are always rerouted orthogonally, whatever the
                    // descriptor says.
                    repl.RoutingStyle = PolylineEdgeRoutingStyle.Orthogonal;
                    layout = WrapWithEdgeRouters(epl);
                    break;
                case CoreLayouterType.SmartOrganicLayouter:
                    var sorgLDef = (SmartOrganicLayouterDef)lDef;
                    if (sorgLDef.OrganicEdgeRouterEnabled)
                    {
                        var oerDef = sorgLDef.OrganicEdgeRouter;
                        var oer = new OrganicEdgeRouter();
                        oer.EdgeNodeOverlapAllowed = oerDef.EdgeNodeOverlapAllowed;
                        oer.RouteAllEdges = oerDef.RoutingAll;
                        oer.MinimumDistance = oerDef.MinimalDistance;
                        oer.KeepExistingBends = oerDef.UsingBends;
                        layout = WrapWithEdgeRouters(oer);
                    }

                    break;
                case CoreLayouterType.CompactSingleCycle:
                case CoreLayouterType.CompactCircular:
                case CoreLayouterType.CompactRadial:
                    var crlCDef = (CircularLayouterDef)lDef;
                    var ebsc = new EdgeBundlingStage();
                    ConfigureEdgeBundling(ebsc.EdgeBundling, crlCDef);
                    layout = ebsc;
                    break;
            }

            // Runs directly and not through RunLayoutCalculation, so maxDuration does not apply to
            // rerouting.
            layout?.ApplyLayout(aGraph);

            // Captures lDef from the enclosing method for the router settings.
            ILayoutAlgorithm WrapWithEdgeRouters(ILayoutAlgorithm aCoreLayout = null)
            {
                // Nests the stages so that the self-loop router is outermost, around the
                // parallel-edge router, around the core router (if any).
                var parallelEdgeRouter = new ParallelEdgeRouter(aCoreLayout);
                SetParallelEdgeRouterParams(parallelEdgeRouter, lDef.ParallelEdgeLayouter);

                var selfLoopRouter = new SelfLoopRouter(parallelEdgeRouter);
                SetSelfLoopRouterParams(selfLoopRouter, lDef.SelfLoopLayouter);
                return selfLoopRouter;
            }
        }

        /// <summary>
        /// Take a layouted graph and adjust its bounds.
        /// </summary>
        /// <param name="aGraph">The graph to adjust</param>
        /// <param name="bShrinkOnly">*this* is ```True``` if the layout shouldn't use the entire space provided, but instead native size, if that's smaller.</param>
        internal void MapGraphToBounds(LayoutGraph aGraph, bool bShrinkOnly = false)
        {
            Rectangle2D newBounds;
            // Scaling needs a non-zero target size in both dimensions; otherwise only the shift to
            // the bounds corner below happens.
            if (bounds.Width != 0 && bounds.Height != 0)
            {
                newBounds = AdjustGraphBounds(aGraph, bounds.X, bounds.Y, bounds.Width, bounds.Height, bShrinkOnly);
            }
            else
            {
                newBounds = aGraph.GetBoundingBox(aGraph.GetNodeCursor(), aGraph.GetEdgeCursor());
            }

            // Compares the resulting corner with the requested one and shifts the graph by the
            // difference. For example, with bounds at (10,20) and the graph's box at (3,4), all
            // nodes move by (7,16).
            if (newBounds.X != bounds.X || newBounds.Y != bounds.Y)
            {
                // shift all nodes so the upper left corner reflects the position handed in to this method
                aGraph.MoveSubgraph(aGraph.GetNodeCursor(), bounds.X - newBounds.X, bounds.Y - newBounds.Y);
            }
        }

        /// <summary>
        /// Copies the settings shared by all multi-stage layouts, turning the component,
        /// orientation, parallel-edge and self-loop stages on or off and configuring each. The
        /// stage casts assume the layout still uses its default stage objects.
        /// </summary>
        private void SetCanonicalLayouterProperties(MultiStageLayout aLayouter, CanonicMultiStageLayouterDef aDef)
        {
            aLayouter.ComponentLayoutEnabled = aDef.ComponentLayouterEnabled;
            aLayouter.OrientationLayoutEnabled = aDef.OrientationLayouterEnabled;
            aLayouter.ParallelEdgeRouterEnabled = aDef.ParallelEdgeLayouterEnabled;
            aLayouter.SelfLoopRouterEnabled = aDef.SelfLoopLayouterEnabled;
            // Always enabled, regardless of the descriptor.
            aLayouter.SubgraphLayoutEnabled = true;

            aLayouter.LayoutOrientation = aDef.LayoutOrientation;
            var componentLayout = (ComponentLayout)aLayouter.ComponentLayout;
            componentLayout.ComponentArrangement = aDef.ComponentLayouter.ComponentArrangement;
            componentLayout.ComponentSpacing = aDef.ComponentLayouter.ComponentSpacing;
            componentLayout.GridSpacing = aDef.ComponentLayouter.GridSpacing;
            // The Mask value is skipped, so the component layout keeps its current style.
            if (aDef.ComponentLayouter.Style != ComponentArrangementStyles.Mask)
            {
                componentLayout.Style = aDef.ComponentLayouter.Style;
            }

            // Sets the preferred size only for a positive target, so the component arrangement
            // aims for the target rectangle only when one was given.
            if (bounds.Width >= double.Epsilon && bounds.Height >= double.Epsilon)
            {
                componentLayout.PreferredSize = new YDimension(bounds.Width, bounds.Height);
            }

            var orientationLayout = (OrientationLayout)aLayouter.OrientationLayout;
            orientationLayout.MirrorMode = aDef.OrientationLayouter.MirrorMask;
            orientationLayout.Orientation = aDef.OrientationLayouter.Orientation;

            SetParallelEdgeRouterParams((ParallelEdgeRouter)aLayouter.ParallelEdgeRouter, aDef.ParallelEdgeLayouter);

            SetSelfLoopRouterParams((SelfLoopRouter)aLayouter.SelfLoopRouter, aDef.SelfLoopLayouter);
        }

        private static void SetSelfLoopRouterParams(SelfLoopRouter aSelfLoopRouter, SelfLoopLayouterDef aDef)
        {
            aSelfLoopRouter.LayoutStyle = aDef.LayoutStyle;
            aSelfLoopRouter.LineDistance = aDef.LineDistance;
            aSelfLoopRouter.SmartSelfLoopPlacement = aDef.SmartSelfloopPlacement;
        }

        private static void SetParallelEdgeRouterParams(ParallelEdgeRouter aParallelEdgeRouter,
            ParallelEdgeLayouterDef aDef)
        {
            aParallelEdgeRouter.AbsJoinEndDistance = aDef.AbsJoinEndDistance;
            aParallelEdgeRouter.AdaptiveLineDistances = aDef.AdaptiveLineDistances;
            aParallelEdgeRouter.AdjustLeadingEdge = aDef.AdjustLeadingEdge;
            aParallelEdgeRouter.DirectedMode = aDef.DirectedMode;
            aParallelEdgeRouter.JoinEnds = aDef.JoinEnds;
            aParallelEdgeRouter.LineDistance = aDef.LineDistance;
            aParallelEdgeRouter.RelJoinEndDistance = aDef.RelJoinEndDistance;
        }

        /// <summary>
        /// Applies alg to graph, with or without a time limit. Without a limit the call is direct
        /// and always returns true, so exceptions propagate to the caller. With a limit the result
        /// comes from LayoutCalculationRunner, which receives the action, the time span and an
        /// abort handler created for this graph.
        /// </summary>
        private bool RunLayoutCalculation(ILayoutAlgorithm alg, LayoutGraph graph)
        {
            if (maxDuration == null)
            {
                alg.ApplyLayout(graph);
                return true;
            }

            var runner = new LayoutCalculationRunner();
            // The abort handler is attached to the same graph the algorithm runs on.
            var abortHandler = AbortHandler.CreateForGraph(graph);
            var calculationSucceeded =
                runner.RunLayoutCalculation(() => alg.ApplyLayout(graph), (TimeSpan)maxDuration, abortHandler);

            return calculationSucceeded;
        }
    }
}
