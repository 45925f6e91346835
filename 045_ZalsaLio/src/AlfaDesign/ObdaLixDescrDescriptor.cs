/*
 * Drives property-grid editing of a layouter description. The descriptor wraps an
 * ObdaLixDescrDesign, points its base class at ObdaLixDescrTemplate, and shows only the nested
 * group that matches the current layouter type. When the grid changes LayouterType, ChangeMember
 * lets the base apply the value, passes the new type to SetLayouterDef, recomputes visibility,
 * then refreshes and expands the grid. The template classes hold no logic: their attributed fields
 * give each editable member a caption, a property name, a group and, for nested objects, the type
 * name of the template that describes that object.
 */
using PrideRen;
using ObdaLix;
using AlfaCore;
using QuanoLix;

namespace AlfaDesign;

/// <summary>
/// Grid descriptor for ObdaLixDescrDesign. Its constructor calls CheckVisibility once, so the grid
/// opens with only the current layouter's group visible instead of all seven at once.
/// </summary>
public class ObdaLixDescrDescriptor : AlfaObjDescriptor
{

    //---------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------
    public ObdaLixDescrDescriptor(IAlfaPropertyGrid aGrid, ObdaLixDescrDesign anObject)
        : base(aGrid, anObject, "Layouter Description", "AlfaDesign.ObdaLixDescrTemplate,AlfaDesign")
    {
        //***************************************** Additional Initialization ************************************
        CheckVisibility();
    }

    //---------------------------------------------------------------------------------
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
        // The cast relies on baseObject being the ObdaLixDescrDesign handed to the constructor,
        // which derives from ObdaLixDescr.
        ObdaLixDescr d = (ObdaLixDescr)baseObject;
        // The base applies the value first, so when res is true d.LayouterType below already holds
        // the newly chosen type.
        bool res = base.ChangeMember(md, aVal);
        // Only a successful change to LayouterType needs the extra work. Any other member, or a
        // change the base rejects (res false), just returns the base result.
        if (res && md.Name == "LayouterType")
        {
            // The new type is handed to SetLayouterDef before visibility and redraw, so the
            // description's layouter matches the selection by the time the grid shows it.
            CoreLayouterType newType = d.LayouterType;
            d.SetLayouterDef(newType);

            // Visibility is recomputed after the type change; for example, choosing
            // OrthogonalLayouter shows the OrthogonalLayouter group and hides the other six.
            CheckVisibility();

            // Refresh comes after the visibility calls so the redrawn grid reflects the new set of
            // visible groups.
            grid.Refresh();
            // Expanding every item opens the nested template of the newly visible layouter, whose
            // members are described by that member's DesignTemplate.
            grid.ExpandAllGridItems();
        }

        // The base result is returned whether or not the layouter-specific steps ran.
        return res;
    }

    //---------------------------------------------------------------------------------
    private void CheckVisibility()
    {
        // The type is read from the described object itself, so the same method works both from
        // the constructor and after ChangeMember has applied a new value.
        CoreLayouterType ltype = ((ObdaLixDescr)baseObject).LayouterType;
        // These names must match the property names on ObdaLixDescrDesign and the member names
        // in ObdaLixDescrTemplate, or the group is not found.
        SetMemberVisible("CircularLayouter", ltype == CoreLayouterType.CircularLayouter);
        SetMemberVisible("SmartOrganicLayouter", ltype == CoreLayouterType.SmartOrganicLayouter);
        SetMemberVisible("HierarchicLayouter", ltype == CoreLayouterType.HierarchicLayouter);
        SetMemberVisible("OrthogonalLayouter", ltype == CoreLayouterType.OrthogonalLayouter);
        SetMemberVisible("GenericTreeLayouter", ltype == CoreLayouterType.GenericTreeLayouter);
        SetMemberVisible("BalloonLayouter", ltype == CoreLayouterType.BalloonLayouter);
        // Each call compares against a single enum value, so at most one group is visible at a
        // time; a LayouterType outside these seven leaves all of them hidden.
        SetMemberVisible("SingleCycleLayouter", ltype == CoreLayouterType.SingleCycleLayouter);

    }

}//end class


//---------------------------------------------------------------------------------
//---------------------------------------------------------------------------------
//************************************ DESIGN TEMPLATE *************************************
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class CanonicMultiStageLayouterTemplate
{
    /// <summary>
    /// Members shared by every layouter template that derives from this class. The four Enabled
    /// flags sit beside the stage objects they go with, and each stage object's own fields are
    /// described by the template named in its DesignTemplate.
    /// </summary>
    [AlfaDMember("Layout Orientation", "LayoutOrientation", Group = "Common")]
    public int LayoutOrientation;

    [AlfaDMember("Component Layouter Enabled", "ComponentLayouterEnabled", Group = "Common")]
    public int ComponentLayouterEnabled;

    [AlfaDMember("Orientation Layouter Enabled", "OrientationLayouterEnabled", Group = "Common")]
    public int OrientationLayouterEnabled;

    [AlfaDMember("Parallel Edge Layouter Enabled", "ParallelEdgeLayouterEnabled", Group = "Common")]
    public int ParallelEdgeLayouterEnabled;

    [AlfaDMember("Self-Loop Layouter Enabled", "SelfLoopLayouterEnabled", Group = "Common")]
    public int SelfLoopLayouterEnabled;

    /// <summary>
    /// DesignTemplate names a type as "Namespace.Type,Assembly". It is plain text that the compiler
    /// does not check, so renaming a template class means updating every string that names it.
    /// </summary>
    [AlfaDMember("Component Layouter", "ComponentLayouter", Group = "Common", DesignTemplate = "AlfaDesign.ComponentLayouterTemplate,AlfaDesign")]
    public int ComponentLayouter;

    [AlfaDMember("Orientation Layouter", "OrientationLayouter", Group = "Common", DesignTemplate = "AlfaDesign.OrientationLayouterTemplate,AlfaDesign")]
    public int OrientationLayouter;

    [AlfaDMember("Parallel Edge Layouter", "ParallelEdgeLayouter", Group = "Common", DesignTemplate = "AlfaDesign.ParallelEdgeLayouterTemplate,AlfaDesign")]
    public int ParallelEdgeLayouter;

    [AlfaDMember("Self-Loop Layouter", "SelfLoopLayouter", Group = "Common", DesignTemplate = "AlfaDesign.SelfLoopLayouterTemplate,AlfaDesign")]
    public int SelfLoopLayouter;
}//end class


/// <summary>
/// Adds the hierarchic settings to the common members; it is the template for the
/// HierarchicLayouter member of ObdaLixDescrTemplate.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class HierarchicLayouterTemplate : CanonicMultiStageLayouterTemplate
{
    [AlfaDMember("Layering Strategy", "LayeringStrategy", Group = "Common")]
    public int LayeringStrategy;

    [AlfaDMember("Layout Style", "LayoutStyle", Group = "Common")]
    public int LayoutStyle;

    [AlfaDMember("Minimal Edge Distance", "MinimalEdgeDistance", Group = "Common")]
    public double MinimalEdgeDistance;

    [AlfaDMember("Minimal First Segment Length", "MinimalFirstSegmentLength", Group = "Common")]
    public double MinimalFirstSegmentLength;

    [AlfaDMember("Minimal Layer Distance", "MinimalLayerDistance", Group = "Common")]
    public double MinimalLayerDistance;

    [AlfaDMember("Minimal Node Distance", "MinimalNodeDistance", Group = "Common")]
    public double MinimalNodeDistance;

    [AlfaDMember("Optimize Same Layer Edge Routing", "OptimizeSameLayerEdgeRouting", Group = "Common")]
    public bool OptimizeSameLayerEdgeRouting;

    [AlfaDMember("Remove False Crossings", "RemoveFalseCrossings", Group = "Common")]
    public bool RemoveFalseCrossings;

    [AlfaDMember("Routing Style", "RoutingStyle", Group = "Common")]
    public int RoutingStyle;

}//end class

/// <summary>
/// Adds no members, so the generic tree group shows only the common members. Unlike the other
/// templates here, its AlfaClass attribute does not set Translatable = false.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class GenericTreeLayouterTemplate : CanonicMultiStageLayouterTemplate
{

}//end class


/// <summary>
/// Adds the smart organic settings to the common members; it is the template for the
/// SmartOrganicLayouter member of ObdaLixDescrTemplate.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class SmartOrganicLayouterTemplate : CanonicMultiStageLayouterTemplate
{
    [AlfaDMember("Compactness", "Compactness", Group = "Common")]
    public double Compactness;

    [AlfaDMember("Deterministic", "Deterministic", Group = "Common")]
    public bool Deterministic;

    [AlfaDMember("Minimal Node Distance", "MinimalNodeDistance", Group = "Common")]
    public double MinimalNodeDistance;

    [AlfaDMember("Node Edge Overlap Avoided", "NodeEdgeOverlapAvoided", Group = "Common")]
    public bool NodeEdgeOverlapAvoided;

    [AlfaDMember("Node Overlaps Allowed", "NodeOverlapsAllowed", Group = "Common")]
    public bool NodeOverlapsAllowed;

    [AlfaDMember("Node Size Aware", "NodeSizeAware", Group = "Common")]
    public bool NodeSizeAware;

    [AlfaDMember("Preferred Edge Length", "PreferredEdgeLength", Group = "Common")]
    public double PreferredEdgeLength;

    [AlfaDMember("Preferred Minimal Node Distance", "PreferredMinimalNodeDistance", Group = "Common")]
    public double PreferredMinimalNodeDistance;

    [AlfaDMember("Output Restriction", "OutputRestriction", Group = "Common")]
    public double OutputRestriction;

    [AlfaDMember("Organic Edge Router Enabled", "OrganicEdgeRouterEnabled", Group = "Common")]
    public bool OrganicEdgeRouterEnabled;

    /// <summary>
    /// Nested router object described by OrganicEdgeRouterTemplate, placed next to its
    /// OrganicEdgeRouterEnabled flag.
    /// </summary>
    [AlfaDMember("Organic Edge Router", "OrganicEdgeRouter", Group = "Common", DesignTemplate = "AlfaDesign.OrganicEdgeRouterTemplate,AlfaDesign")]
    public int OrganicEdgeRouter;

}//end class



/// <summary>
/// Adds the orthogonal settings to the common members; it is the template for the
/// OrthogonalLayouter member of ObdaLixDescrTemplate.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class OrthogonalLayouterTemplate : CanonicMultiStageLayouterTemplate
{
    [AlfaDMember("Grid", "Grid", Group = "Common")]
    public int Grid;

    [AlfaDMember("Layout Style", "LayoutStyle", Group = "Common")]
    public int LayoutStyle;

    [AlfaDMember("Optimize Perceived Bends", "OptimizePerceivedBends", Group = "Common")]
    public bool OptimizePerceivedBends;

    [AlfaDMember("Use Crossing Post-Processing", "UseCrossingPostprocessing", Group = "Common")]
    public bool UseCrossingPostprocessing;

    [AlfaDMember("Use Face Maximization", "UseFaceMaximization", Group = "Common")]
    public bool UseFaceMaximization;

    [AlfaDMember("Use Length Reduction", "UseLengthReduction", Group = "Common")]
    public bool UseLengthReduction;

    [AlfaDMember("Use Randomization", "UseRandomization", Group = "Common")]
    public bool UseRandomization;

    [AlfaDMember("Use Space Post-Processing", "UseSpacePostprocessing", Group = "Common")]
    public bool UseSpacePostprocessing;

}//end class



/// <summary>
/// Adds the circular settings to the common members, plus two nested stage objects for the balloon
/// and single-cycle parts.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class CircularLayouterTemplate : CanonicMultiStageLayouterTemplate
{
    [AlfaDMember("Layout Style", "LayoutStyle", Group = "Common")]
    public int LayoutStyle;

    [AlfaDMember("Maximal Deviation Angle", "MaximalDeviationAngle", Group = "Common")]
    public double MaximalDeviationAngle;

    [AlfaDMember("Place Children On Common Radius", "PlaceChildrenOnCommonRadius", Group = "Common")]
    public bool PlaceChildrenOnCommonRadius;

    /// <summary>
    /// The nested stages use the AsStage templates. Those do not derive from
    /// CanonicMultiStageLayouterTemplate, so these groups list only their own settings and do not
    /// repeat the common members inside the circular group.
    /// </summary>
    [AlfaDMember("Balloon Layouter", "BalloonLayouter", Group = "Common", DesignTemplate = "AlfaDesign.BalloonLayouterAsStageTemplate,AlfaDesign")]
    public int BalloonLayouter;

    [AlfaDMember("Single Cycle Layouter", "SingleCycleLayouter", Group = "Common", DesignTemplate = "AlfaDesign.SingleCycleLayouterAsStageTemplate,AlfaDesign")]
    public int SingleCycleLayouter;

}//end class



/// <summary>
/// Top-level balloon template: the common members plus the balloon settings, used by the
/// BalloonLayouter member of ObdaLixDescrTemplate.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class BalloonLayouterTemplate : CanonicMultiStageLayouterTemplate
{
    [AlfaDMember("Compactness Factor", "CompactnessFactor", Group = "Common")]
    public double CompactnessFactor;

    [AlfaDMember("From Sketch Mode", "FromSketchMode", Group = "Common")]
    public bool FromSketchMode;

    [AlfaDMember("Minimal Edge Length", "MinimalEdgeLength", Group = "Common")]
    public int MinimalEdgeLength;

    [AlfaDMember("Minimal Node Distance", "MinimalNodeDistance", Group = "Common")]
    public int MinimalNodeDistance;

    [AlfaDMember("Preferred Child Wedge", "PreferredChildWedge", Group = "Common")]
    public int PreferredChildWedge;

    [AlfaDMember("Preferred Root Wedge", "PreferredRootWedge", Group = "Common")]
    public int PreferredRootWedge;


}//end class

/// <summary>
/// Same six fields as BalloonLayouterTemplate but without the common members;
/// CircularLayouterTemplate uses it for its balloon stage. A change to one list of balloon fields
/// has to be repeated in the other.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class BalloonLayouterAsStageTemplate
{
    [AlfaDMember("Compactness Factor", "CompactnessFactor", Group = "Common")]
    public double CompactnessFactor;

    [AlfaDMember("From Sketch Mode", "FromSketchMode", Group = "Common")]
    public bool FromSketchMode;

    [AlfaDMember("Minimal Edge Length", "MinimalEdgeLength", Group = "Common")]
    public int MinimalEdgeLength;

    [AlfaDMember("Minimal Node Distance", "MinimalNodeDistance", Group = "Common")]
    public int MinimalNodeDistance;

    [AlfaDMember("Preferred Child Wedge", "PreferredChildWedge", Group = "Common")]
    public int PreferredChildWedge;

    [AlfaDMember("Preferred Root Wedge", "PreferredRootWedge", Group = "Common")]
    public int PreferredRootWedge;


}//end class



/// <summary>
/// Top-level single-cycle template: the common members plus the radius, angle and distance
/// settings, used by the SingleCycleLayouter member of ObdaLixDescrTemplate.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class SingleCycleLayouterTemplate : CanonicMultiStageLayouterTemplate
{
    [AlfaDMember("Automatic Radius", "AutomaticRadius", Group = "Common")]
    public bool AutomaticRadius;

    [AlfaDMember("Fixed Radius", "FixedRadius", Group = "Common")]
    public double FixedRadius;

    [AlfaDMember("Initial Angle", "InitialAngle", Group = "Common")]
    public double InitialAngle;

    [AlfaDMember("Minimal Node Distance", "MinimalNodeDistance", Group = "Common")]
    public int MinimalNodeDistance;

    [AlfaDMember("Minimal Radius", "MinimalRadius", Group = "Common")]
    public double MinimalRadius;

}//end class

/// <summary>
/// Same five fields as SingleCycleLayouterTemplate but without the common members;
/// CircularLayouterTemplate uses it for its single-cycle stage, so the two field lists have to be
/// kept in step.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class SingleCycleLayouterAsStageTemplate
{
    [AlfaDMember("Automatic Radius", "AutomaticRadius", Group = "Common")]
    public bool AutomaticRadius;

    [AlfaDMember("Fixed Radius", "FixedRadius", Group = "Common")]
    public double FixedRadius;

    [AlfaDMember("Initial Angle", "InitialAngle", Group = "Common")]
    public double InitialAngle;

    [AlfaDMember("Minimal Node Distance", "MinimalNodeDistance", Group = "Common")]
    public int MinimalNodeDistance;

    [AlfaDMember("Minimal Radius", "MinimalRadius", Group = "Common")]
    public double MinimalRadius;

}//end class

/// <summary>
/// Settings of the component stage, shown under the ComponentLayouter member of the common members.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class ComponentLayouterTemplate
{
    [AlfaDMember("Component Arrangement", "ComponentArrangement", Group = "Common")]
    public bool ComponentArrangement;

    [AlfaDMember("Component Spacing", "ComponentSpacing", Group = "Common")]
    public double ComponentSpacing;

    [AlfaDMember("Grid Spacing", "GridSpacing", Group = "Common")]
    public double GridSpacing;

    [AlfaDMember("Style", "Style", Group = "Common")]
    public int Style;
}//end class



/// <summary>
/// Settings of the parallel edge stage, shown under the ParallelEdgeLayouter member of the common
/// members.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class ParallelEdgeLayouterTemplate
{
    [AlfaDMember("Abs Join End Distance", "AbsJoinEndDistance", Group = "Common")]
    public double AbsJoinEndDistance;

    [AlfaDMember("Adaptive Line Distances", "AdaptiveLineDistances", Group = "Common")]
    public bool AdaptiveLineDistances;

    [AlfaDMember("Adjust Leading Edge", "AdjustLeadingEdge", Group = "Common")]
    public bool AdjustLeadingEdge;

    [AlfaDMember("Join Ends", "JoinEnds", Group = "Common")]
    public bool JoinEnds;

    [AlfaDMember("Line Distance", "LineDistance", Group = "Common")]
    public double LineDistance;

    [AlfaDMember("Relative Join End Distance", "RelJoinEndDistance", Group = "Common")]
    public double RelJoinEndDistance;

    [AlfaDMember("Directed Mode", "DirectedMode", Group = "Common")]
    public bool DirectedMode;

}//end class



/// <summary>
/// Settings of the self-loop stage, shown under the SelfLoopLayouter member of the common members.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class SelfLoopLayouterTemplate
{
    [AlfaDMember("Corner Approximation Points Count", "CornerApproximationPointsCount", Group = "Common")]
    public int CornerApproximationPointsCount;

    [AlfaDMember("Layout Style", "LayoutStyle", Group = "Common")]
    public int LayoutStyle;

    [AlfaDMember("Line Distance", "LineDistance", Group = "Common")]
    public double LineDistance;

    [AlfaDMember("Smart Self-Loop Placement", "SmartSelfloopPlacement", Group = "Common")]
    public bool SmartSelfloopPlacement;

}//end class

/// <summary>
/// Settings of the orientation stage, shown under the OrientationLayouter member of the common
/// members.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class OrientationLayouterTemplate
{
    [AlfaDMember("Mirror Mask", "MirrorMask", Group = "Common")]
    public int MirrorMask;

    [AlfaDMember("Orientation", "Orientation", Group = "Common")]
    public int Orientation;
}//end class


/// <summary>
/// Settings of the organic edge router, shown under the OrganicEdgeRouter member of
/// SmartOrganicLayouterTemplate.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class OrganicEdgeRouterTemplate
{
    [AlfaDMember("Edge Node Overlap Allowed", "EdgeNodeOverlapAllowed", Group = "Common")]
    public int EdgeNodeOverlapAllowed;

    [AlfaDMember("Minimal Distance", "MinimalDistance", Group = "Common")]
    public int MinimalDistance;

    [AlfaDMember("Routing All", "RoutingAll", Group = "Common")]
    public double RoutingAll;

    [AlfaDMember("Using Bends", "UsingBends", Group = "Common")]
    public bool UsingBends;

}//end class



/// <summary>
/// Top-level template named in the descriptor's constructor. Name, Caption and LayouterType are not
/// touched by CheckVisibility. The seven layouter members each point to their own template, and
/// their second attribute argument is the name CheckVisibility passes to SetMemberVisible.
/// </summary>
[AlfaClass("AlfaDesignTemplate", Translatable = false)]
public class ObdaLixDescrTemplate
{
    [AlfaDMember("Name", "Name", Group = "Common")]
    public bool Name;

    [AlfaDMember("Caption", "Caption", Group = "Common")]
    public bool Caption;

    /// <summary>
    /// ChangeMember checks for this member's name, "LayouterType", to start the type switch.
    /// </summary>
    [AlfaDMember("Layouter Type", "LayouterType", Group = "Common")]
    public int LayouterType;

    [AlfaDMember("Circular Layouter", "CircularLayouter", Group = "Common", DesignTemplate = "AlfaDesign.CircularLayouterTemplate,AlfaDesign")]
    public int CircularLayouter;

    [AlfaDMember("Smart Organic Layouter", "SmartOrganicLayouter", Group = "Common", DesignTemplate = "AlfaDesign.SmartOrganicLayouterTemplate,AlfaDesign")]
    public int SmartOrganicLayouter;

    [AlfaDMember("Hierarchic Layouter", "HierarchicLayouter", Group = "Common", DesignTemplate = "AlfaDesign.HierarchicLayouterTemplate,AlfaDesign")]
    public int HierarchicLayouter;

    [AlfaDMember("Orthogonal Layouter", "OrthogonalLayouter", Group = "Common", DesignTemplate = "AlfaDesign.OrthogonalLayouterTemplate,AlfaDesign")]
    public int OrthogonalLayouter;

    [AlfaDMember("Generic Tree Layouter", "GenericTreeLayouter", Group = "Common", DesignTemplate = "AlfaDesign.GenericTreeLayouterTemplate,AlfaDesign")]
    public int GenericTreeLayouter;

    [AlfaDMember("Balloon Layouter", "BalloonLayouter", Group = "Common", DesignTemplate = "AlfaDesign.BalloonLayouterTemplate,AlfaDesign")]
    public int BalloonLayouter;

    [AlfaDMember("Single Cycle Layouter", "SingleCycleLayouter", Group = "Common", DesignTemplate = "AlfaDesign.SingleCycleLayouterTemplate,AlfaDesign")]
    public int SingleCycleLayouter;

}//end class
