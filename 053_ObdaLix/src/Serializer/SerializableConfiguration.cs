/*
 * Captures the settings of a yFiles layout algorithm as a class name plus a string-keyed property
 * dictionary, which Serialize writes out as indented JSON through Json.NET. One factory exists for
 * each of four layout types. Each factory records that layout's own settings and nests sub-layout
 * settings as inner dictionaries. Each then calls SetCommonProperties to add the stage settings
 * that every MultiStageLayout shares. LayoutProperties is a public field, so Json.NET writes it
 * together with LayoutName.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using yWorks.Layout;
using yWorks.Layout.Hierarchic;
using yWorks.Layout.Orthogonal;
using yWorks.Layout.Organic;
using yWorks.Layout.Circular;
using yWorks.Layout.Tree;

namespace ObdaLix.Serializer;

public class SerializableConfiguration{

  /// <summary>
  /// Set from typeof(...).Name, so this holds the bare class name, such as "CircularLayout",
  /// without its namespace.
  /// </summary>
  public string LayoutName{ get; set; }

  /// <summary>
  /// Values are mixed: some enums are stored as ToString() names, others as raw enum values, and
  /// nested groups are themselves Dictionary&lt;string, object&gt;. Under Json.NET's default
  /// settings, raw enums are written as numbers and the strings as names.
  /// </summary>
  public Dictionary<string, object> LayoutProperties = new Dictionary<string, object>();

  /// <summary>
  /// Creates a <see cref="SerializableConfiguration"/> from the named properties of the specified <see cref="CircularLayout"/> instance.
  /// </summary>
  /// <param name="layouter">The layouter to extract the named properties from.</param>
  /// <returns>A serializable configuration instance.</returns>
  public static SerializableConfiguration FromCircularLayout(CircularLayout layouter){
    var sc = new SerializableConfiguration{ LayoutName = typeof (CircularLayout).Name };
    var props = sc.LayoutProperties;
    // The style is stored as its name string, not as the enum value.
    props["LayoutStyle"] = layouter.LayoutStyle.ToString();
    props["MaximumDeviationAngle"] = layouter.MaximumDeviationAngle;
    props["PlaceChildrenOnCommonRadius"] = layouter.PlaceChildrenOnCommonRadius;

    {
      BalloonLayout l = layouter.BalloonLayout;
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["CompactnessFactor"] = l.CompactnessFactor;
      d["FromSketchMode"] = l.FromSketchMode;
      d["MinimumEdgeLength"] = l.MinimumEdgeLength;
      d["MinimumNodeDistance"] = l.MinimumNodeDistance;
      d["PreferredChildWedge"] = l.PreferredChildWedge;
      d["PreferredRootWedge"] = l.PreferredRootWedge;
      props["BalloonLayout"] = d;
    }

    {
      SingleCycleLayout l = layouter.SingleCycleLayout;
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["AutomaticRadius"] = l.AutomaticRadius;
      d["FixedRadius"] = l.FixedRadius;
      d["InitialAngle"] = l.InitialAngle;
      d["MinimumNodeDistance"] = l.MinimumNodeDistance;
      d["MinimumRadius"] = l.MinimumRadius;
      props["SingleCycleLayout"] = d;
    }
    // This runs after the layout-specific keys are written, so any key it shares with them
    // replaces the earlier value.
    sc.SetCommonProperties(layouter);
    return sc;
  }

  /// <summary>
  /// Creates a <see cref="SerializableConfiguration"/> from the named properties of the specified <see cref="OrganicLayout"/> instance.
  /// </summary>
  /// <param name="layouter">The layouter to extract the named properties from.</param>
  /// <returns>A serializable configuration instance.</returns>
  public static SerializableConfiguration FromSmartOrganicLayouter(OrganicLayout layouter){
    // Unlike the circular factory, this one nests nothing; all organic settings become top-level
    // keys.
    var sc = new SerializableConfiguration{ LayoutName = typeof (OrganicLayout).Name };
    var props = sc.LayoutProperties;
    props["CompactnessFactor"] = layouter.CompactnessFactor;
    props["Deterministic"] = layouter.Deterministic;
    props["MinimumNodeDistance"] = layouter.MinimumNodeDistance;
    props["NodeEdgeOverlapAvoided"] = layouter.NodeEdgeOverlapAvoided;
    props["NodeOverlapsAllowed"] = layouter.NodeOverlapsAllowed;
    props["ConsiderNodeSizes"] = layouter.ConsiderNodeSizes;
    props["PreferredEdgeLength"] = layouter.PreferredEdgeLength;
    props["PreferredMinimumNodeToEdgeDistance"] = layouter.PreferredMinimumNodeToEdgeDistance;
    props["MaximumDuration"] = layouter.MaximumDuration;
    sc.SetCommonProperties(layouter);
    return sc;
  }

  /// <summary>
  /// Creates a <see cref="SerializableConfiguration"/> from the named properties of the specified <see cref="OrthogonalLayout"/> instance.
  /// </summary>
  /// <param name="layouter">The layouter to extract the named properties from.</param>
  /// <returns>A serializable configuration instance.</returns>
  public static SerializableConfiguration FromOrthogonalLayouter(OrthogonalLayout layouter){
    var sc = new SerializableConfiguration{ LayoutName = typeof(OrthogonalLayout).Name };
    var props = sc.LayoutProperties;
    // Unlike the circular and hierarchic factories, this stores LayoutStyle as the raw enum value
    // rather than its name, so its JSON form differs.
    props["LayoutStyle"] = layouter.LayoutStyle;
    props["OptimizePerceivedBends"] = layouter.OptimizePerceivedBends;
    props["CrossingReduction"] = layouter.CrossingReduction;
    props["FaceMaximization"] = layouter.FaceMaximization;
    props["EdgeLengthReduction"] = layouter.EdgeLengthReduction;
    props["Randomization"] = layouter.Randomization;
    sc.SetCommonProperties(layouter);
    return sc;
  }

  /// <summary>
  /// Creates a <see cref="SerializableConfiguration"/> from the named properties of the specified <see cref="HierarchicLayout"/> instance.
  /// </summary>
  /// <param name="layouter">The layouter to extract the named properties from.</param>
  /// <returns>A serializable configuration instance.</returns>
  public static SerializableConfiguration FromHierarchicLayouter(HierarchicLayout layouter){
    var sc = new SerializableConfiguration{ LayoutName = typeof(HierarchicLayout).Name };
    var props = sc.LayoutProperties;
    // The value comes from FromScratchLayeringStrategy, but it is stored under the shorter key
    // "LayeringStrategy".
    props["LayeringStrategy"] = layouter.FromScratchLayeringStrategy.ToString();      
    props["LayoutOrientation"] = layouter.LayoutOrientation.ToString();
    props["EdgeToEdgeDistance"] = layouter.EdgeToEdgeDistance;
    props["MinimumLayerDistance"] = layouter.MinimumLayerDistance;
    props["MaximumDuration"] = layouter.MaximumDuration;
    props["NodeToNodeDistance"] = layouter.NodeToNodeDistance;

    {
      EdgeLayoutDescriptor d = layouter.EdgeLayoutDescriptor;
      Dictionary<string, object> v = new Dictionary<string, object>();
      // The key "MinimalFirstSegmentLength" differs from the source property
      // MinimumFirstSegmentLength; the JSON uses the key written here.
      v["MinimalFirstSegmentLength"] = d.MinimumFirstSegmentLength;      
      v["RoutingStyle"] = d.RoutingStyle;
      props["EdgeLayoutDescriptor"] = v;
    }

    {        
      Dictionary<string, object> v = new Dictionary<string, object>();
      // The explicit cast throws InvalidCastException when the sequencer is of another type, so
      // this factory needs a DefaultLayerSequencer.
      var seq = (DefaultLayerSequencer) layouter.FromScratchSequencer;
      // The sequencer's Transposition flag is recorded under the key
      // "OptimizeSameLayerEdgeRouting".
      v["OptimizeSameLayerEdgeRouting"] = seq.Transposition;
      props["FromScratchSequencer"] = v;
    }

    // SetCommonProperties also writes "LayoutOrientation" from the same
    // layouter.LayoutOrientation, replacing the value above with the same string.
    sc.SetCommonProperties(layouter);
    return sc;
  }

  /// <summary>
  /// Serializes this configuration to indented JSON.
  /// </summary>
  /// <returns>The serialized configuration.</returns>
  public string Serialize() => JsonConvert.SerializeObject(this, Formatting.Indented);

  /// <summary>
  /// Records the enabled flags of five stages and the orientation, then the settings of four stage
  /// objects as nested dictionaries. SubgraphLayoutEnabled is recorded only as a flag. It writes
  /// into this instance's LayoutProperties, so it runs on the configuration a factory has just
  /// built.
  /// </summary>
  private void SetCommonProperties(MultiStageLayout aLayouter){
    LayoutProperties["ComponentLayoutEnabled"] = aLayouter.ComponentLayoutEnabled;
    LayoutProperties["OrientationLayoutEnabled"] = aLayouter.OrientationLayoutEnabled;
    LayoutProperties["ParallelEdgeRouterEnabled"] = aLayouter.ParallelEdgeRouterEnabled;
    LayoutProperties["SelfLoopRouterEnabled"] = aLayouter.SelfLoopRouterEnabled;
    LayoutProperties["SubgraphLayoutEnabled"] = aLayouter.SubgraphLayoutEnabled;

    LayoutProperties["LayoutOrientation"] = aLayouter.LayoutOrientation.ToString();

    {
      // Each stage is cast to its concrete class. A stage of another type throws
      // InvalidCastException, and a null stage passes the cast but fails on the first property
      // read, so no configuration is returned in either case.
      ComponentLayout l = (ComponentLayout) aLayouter.ComponentLayout;
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["ComponentArrangement"] = l.ComponentArrangement;
      d["ComponentSpacing"] = l.ComponentSpacing;
      d["GridSpacing"] = l.GridSpacing;
      d["Style"] = l.Style;
      // The preferred size is flattened into its own Height/Width dictionary rather than being
      // stored as the size object.
      var p = l.PreferredSize;
      d["PreferredSize"] = new Dictionary<string, object>() { {"Height" , p.Height}, {"Width", p.Width}};
      LayoutProperties["ComponentLayout"] = d;
    }

    {
      OrientationLayout l = (OrientationLayout) aLayouter.OrientationLayout;
      Dictionary<string, object> d = new Dictionary<string, object>();
      // The value of MirrorMode is stored under the key "MirrorMask".
      d["MirrorMask"] = l.MirrorMode;
      d["Orientation"] = l.Orientation;
      LayoutProperties["OrientationLayout"] = d;
    }

    {
      ParallelEdgeRouter l = (ParallelEdgeRouter) aLayouter.ParallelEdgeRouter;
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["AbsJoinEndDistance"] = l.AbsJoinEndDistance;
      d["AdaptiveLineDistances"] = l.AdaptiveLineDistances;
      d["AdjustLeadingEdge"] = l.AdjustLeadingEdge;
      d["DirectedMode"] = l.DirectedMode;
      d["JoinEnds"] = l.JoinEnds;
      d["LineDistance"] = l.LineDistance;
      d["RelJoinEndDistance"] = l.RelJoinEndDistance;
      LayoutProperties["ParallelEdgeRouter"] = d;
    }

    {
      SelfLoopRouter l = (SelfLoopRouter) aLayouter.SelfLoopRouter;
      Dictionary<string, object> d = new Dictionary<string, object>();
      d["CornerApproximationPointsCount"] = l.CornerApproximationPointsCount;
      // Here LayoutStyle is stored as a string, while Style in the component block above is stored
      // as the raw value.
      d["LayoutStyle"] = l.LayoutStyle.ToString();
      d["LineDistance"] = l.LineDistance;
      d["SmartSelfLoopPlacement"] = l.SmartSelfLoopPlacement;
      LayoutProperties["SelfLoopRouter"] = d;
    }
  }
}
