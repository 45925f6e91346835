using System;

using QuanoLix;

using yWorks.Algorithms;
using yWorks.Graph;
using yWorks.Layout;
using yWorks.Layout.Circular;
using yWorks.Layout.Grouping;
using yWorks.Layout.Hierarchic;
using yWorks.Layout.Organic;
using yWorks.Layout.Orthogonal;
using yWorks.Layout.Tree;

namespace ObdaLix
{
    /// <summary>
    /// <b>Stage 1: </b><br></br>
    /// Description of YWorks smart organic layouter.<p></p>
    /// </summary>
    public class SmartOrganicLayouterDef : CanonicMultiStageLayouterDef
    {
        #region Implementation
        public const string XMLTAG = "SmartOrganicLayouterDef";
        /// <summary>
        /// The field initializers here are the defaults. Reset assigns the same literals again, so
        /// a default changed in one place must also be changed in the other, or new and reset
        /// objects will differ.
        /// </summary>
        protected double compactness = 0.5;
        protected bool deterministic = true;
        protected double minimalNodeDistance = 10.0d;
        protected bool nodeEdgeOverlapAvoided = false;
        protected bool nodeOverlapsAllowed = false;
        protected bool nodeSizeAware = true;
        protected double preferredEdgeLength = 10.0d;
        protected double preferredMinimalNodeDistance = 10.0d;
        protected bool organicEdgeRouterEnabled = false;
        /// <summary>
        /// Set, Reset, the buffer methods and the XML methods all call into this instance without a
        /// null check. It must never be null, including when it is replaced through the
        /// OrganicEdgeRouter setter.
        /// </summary>
        protected OrganicEdgeRouterDef organicEdgeRouter = new OrganicEdgeRouterDef();
        /// <summary>
        /// This field has no initializer, so a new object holds the enum's default value. Only
        /// Reset assigns OrganicLayoutOutputRestriction.None explicitly.
        /// </summary>
        protected OrganicLayoutOutputRestriction outputRestriction;
        /// <summary>
        /// Uniformity of edge lengths.
        /// <p>If all edges shall have an about the same length, compactness should be set high. If edges shall have varying lengths, compactness should be set low.</p>
        /// <p>The strength of the start force to prevent overly compact layouts. This means the higher this value the more uniform are the computed edge lengths.</p>
        /// <p>In the Edge Routing mode, this property is modified internally to compensate for the effect of restricting the possible bend positions to grid rows and columns. Therefore, the value calculated internally might not be the same as the value set on this property.</p>
        /// <p>Default value: <code>0.5</code></p>
        /// </summary>
        public double Compactness
        {
            get
            {
                return compactness;
            }

            set
            {
                compactness = value;
            }
        }

        /// <summary>
        /// Specifies whether random factors in the layout should be turned off.
        /// <p>The layouter uses a random sequence of numbers when initially setting up the node positions, but also internally in a few places. This random sequence will be the same on each invocation, therefore leading to very similar results. This can be turned off by setting this property to false. Switching off this property can lead to considerably different layout results on consecutive invocations, even on the same graph.</p>
        /// <p>Default value: <code>true</code></p>
        /// </summary>
        public bool Deterministic
        {
            get
            {
                return deterministic;
            }

            set
            {
                deterministic = value;
            }
        }

        /// <summary>
        /// The minimal distance between nodes if {@see #isNodeSizeAware}  is <code>true</code>
        /// <p>Default value: <code>10.0</code></p>
        /// </summary>
        public double MinimalNodeDistance
        {
            get
            {
                return minimalNodeDistance;
            }

            set
            {
                minimalNodeDistance = value;
            }
        }

        public bool NodeEdgeOverlapAvoided
        {
            get
            {
                return nodeEdgeOverlapAvoided;
            }

            set
            {
                nodeEdgeOverlapAvoided = value;
            }
        }

        public bool NodeOverlapsAllowed
        {
            get
            {
                return nodeOverlapsAllowed;
            }

            set
            {
                nodeOverlapsAllowed = value;
            }
        }

        /// <summary>
        /// Takes the node sizes into account if they are larger than the default node size.
        /// <p>Only if set to <code>true</code>, the minimal node distance defined by {@link #getMinimalNodeDistance() getMinimalNodeDistance} is guaranteed.</p>
        /// <p>Default value: <code>true</code></p>
        /// </summary>
        public bool NodeSizeAware
        {
            get
            {
                return nodeSizeAware;
            }

            set
            {
                nodeSizeAware = value;
            }
        }

        /// <summary>
        /// The length of the edges is restricted to the specified value.
        /// <p>The final lengths might sometimes be somewhat larger / smaller than this value due to constraints.</p>
        /// <p>Default value: <code>10.0 </code></p>
        /// </summary>
        public double PreferredEdgeLength
        {
            get
            {
                return preferredEdgeLength;
            }

            set
            {
                preferredEdgeLength = value;
            }
        }

        /// <summary>
        /// The preferred minimal node distance between nodes if {@link #isNodeSizeAware() } is <code>true</code>.
        /// <p>While the minimal distance defines the limit, the preferred minimal node distance tries to achieve a maximum distance between the nodes. The preferred minimal distance value has to be bigger than or equal to the minimal node distance, otherwise it will be ignored.</p>
        /// <p>Default value: <code>10.0</code></p>
        /// </summary>
        public double PreferredMinimalNodeDistance
        {
            get
            {
                return preferredMinimalNodeDistance;
            }

            set
            {
                preferredMinimalNodeDistance = value;
            }
        }

        /// <summary>
        /// This flag indicates whether the edge routing is applied by the layout algorithm. With this flag, edge routing simplifications, such as the avoidance of bends, are activated. The flag is only user-modifiable if the layout style is 'Organic' ({@link #getLayoutStyle() getLayoutStyle} equals {@link LayoutStyle#ORGANIC}). If the layout style is 'Edge Routing', the flag is internally set to false.
        /// <p>In edge routing layout, which is in force if {@link #isOrganicEdgeRouterEnabled() organicEdgeRouterEnabled} is true , the filling of face regions is suppressed, certain bends might be eliminated, or midpoints might relocate. In the operating mode 'Edge Routing', certain node/edge overlaps might become unavoidable that would be avoided in the operating mode 'Organic'.</p>
        /// <p>Default value: <code>false</code></p>
        /// </summary>
        public bool OrganicEdgeRouterEnabled
        {
            get
            {
                return organicEdgeRouterEnabled;
            }

            set
            {
                organicEdgeRouterEnabled = value;
            }
        }

        /// <summary>
        /// The <see cref="ObdaLix.OrganicEdgeRouterDef">OrganicEdgeRouterDef</see> that specifies the settings for the organic edge router.
        /// </summary>
        public OrganicEdgeRouterDef OrganicEdgeRouter
        {
            get
            {
                return organicEdgeRouter;
            }

            // The new value is used by every later Set, Reset, buffer and XML call, so assigning
            // null here makes those calls fail.
            set
            {
                organicEdgeRouter = value;
            }
        }

        public OrganicLayoutOutputRestriction OutputRestriction
        {
            get
            {
                return outputRestriction;
            }

            set
            {
                outputRestriction = value;
            }
        }

        /// <summary>
        /// Sets all values from <tt>aStageDef</tt>
        /// </summary>
        /// <param name="aStageDef"></param>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            // If aStageDef is a different stage type, only the base part is copied and every
            // organic field keeps its current value.
            if (aStageDef is SmartOrganicLayouterDef)
            {
                SmartOrganicLayouterDef lDef = (SmartOrganicLayouterDef)aStageDef;
                compactness = lDef.compactness;
                deterministic = lDef.deterministic;
                minimalNodeDistance = lDef.minimalNodeDistance;
                nodeEdgeOverlapAvoided = lDef.nodeEdgeOverlapAvoided;
                nodeOverlapsAllowed = lDef.nodeOverlapsAllowed;
                nodeSizeAware = lDef.nodeSizeAware;
                preferredEdgeLength = lDef.preferredEdgeLength;
                preferredMinimalNodeDistance = lDef.preferredMinimalNodeDistance;
                organicEdgeRouterEnabled = lDef.organicEdgeRouterEnabled;
                // The router's values are copied into this object's own router instance. The two
                // objects never end up sharing one router, so a later change to the source does
                // not show here.
                organicEdgeRouter.Set(lDef.organicEdgeRouter);
                outputRestriction = lDef.outputRestriction;
            }
        }

        /// <summary>
        /// Brings the current object in a default status
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            compactness = 0.5;
            deterministic = true;
            minimalNodeDistance = 10.0d;
            nodeEdgeOverlapAvoided = false;
            nodeOverlapsAllowed = false;
            nodeSizeAware = true;
            preferredEdgeLength = 10.0d;
            preferredMinimalNodeDistance = 10.0d;
            organicEdgeRouterEnabled = false;
            organicEdgeRouter.Reset();
            outputRestriction = OrganicLayoutOutputRestriction.None;
        }

        /// <summary>
        /// Conversion from <see cref="QuanoLix.TorlafenBuffer">TorlafenBuffer</see> to local object.
        /// </summary>
        /// <param name="aBuffer"></param>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            compactness = aBuffer.GetDouble();
            deterministic = aBuffer.GetBoolean();
            minimalNodeDistance = aBuffer.GetDouble();
            nodeEdgeOverlapAvoided = aBuffer.GetBoolean();
            nodeOverlapsAllowed = aBuffer.GetBoolean();
            nodeSizeAware = aBuffer.GetBoolean();
            preferredEdgeLength = aBuffer.GetDouble();
            preferredMinimalNodeDistance = aBuffer.GetDouble();
            organicEdgeRouterEnabled = aBuffer.GetBoolean();
            organicEdgeRouter.GetFromBuffer(aBuffer);
            // The enum travels as its underlying int. The cast does not check the value, so an int
            // with no named member is stored unchanged.
            outputRestriction = (OrganicLayoutOutputRestriction)aBuffer.GetInt();
        }

        /// <summary>
        /// Writes the base part first and then this class's fields. The order is the wire format
        /// and must match GetFromBuffer field for field, including the nested router's block placed
        /// between the flag and the output restriction.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            aBuffer.Put(compactness);
            aBuffer.Put(deterministic);
            aBuffer.Put(minimalNodeDistance);
            aBuffer.Put(nodeEdgeOverlapAvoided);
            aBuffer.Put(nodeOverlapsAllowed);
            aBuffer.Put(nodeSizeAware);
            aBuffer.Put(preferredEdgeLength);
            aBuffer.Put(preferredMinimalNodeDistance);
            aBuffer.Put(organicEdgeRouterEnabled);
            organicEdgeRouter.PutIntoBuffer(aBuffer);
            // Written as int to match the GetInt read in GetFromBuffer.
            aBuffer.Put((int)outputRestriction);
        }

        /// <summary>
        /// Handles one attribute per call, selected by its exact, case-sensitive name. Names not
        /// listed here go to the base class. A value that cannot be converted is logged and
        /// skipped, so the field keeps whatever value it held before, and reading carries on with
        /// the next attribute.
        /// </summary>
        protected override void ReadAttribute(System.Xml.XmlReader reader)
        {
            switch (reader.Name)
            {
                case "Compactness":
                    try
                    {
                        // XmlConvert uses the invariant XML format, so the stored text does not
                        // depend on the machine's culture; for example, 0.5 is always written and
                        // read as "0.5".
                        compactness = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "Deterministic":
                    try
                    {
                        // XmlConvert.ToBoolean accepts "true", "false", "1" and "0". Any other
                        // text, including "True", throws and lands in the catch.
                        deterministic = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "MinimalNodeDistance":
                    try
                    {
                        minimalNodeDistance = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "NodeEdgeOverlapAvoided":
                    try
                    {
                        nodeEdgeOverlapAvoided = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "NodeOverlapsAllowed":
                    try
                    {
                        nodeOverlapsAllowed = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;

                case "NodeSizeAware":
                    try
                    {
                        nodeSizeAware = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "PreferredEdgeLength":
                    try
                    {
                        preferredEdgeLength = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "PreferredMinimalNodeDistance":
                    try
                    {
                        preferredMinimalNodeDistance = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "OrganicEdgeRouterEnabled":
                    try
                    {
                        organicEdgeRouterEnabled = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "OutputRestriction":
                    try
                    {
                        // Enum.Parse is case-sensitive here and also accepts a numeric string, so
                        // "0" parses as well as a member name. An unknown name throws and the old
                        // value stays.
                        outputRestriction = (OrganicLayoutOutputRestriction)Enum.Parse(typeof(OrganicLayoutOutputRestriction), reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                default:
                    base.ReadAttribute(reader);
                    break;
            }
        }

        /// <summary>
        /// Base attributes are written first. Attribute names must match the case labels in
        /// ReadAttribute exactly, or the value is silently ignored on reading.
        /// </summary>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            writer.WriteAttributeString("Compactness", System.Xml.XmlConvert.ToString(compactness));
            writer.WriteAttributeString("Deterministic", System.Xml.XmlConvert.ToString(deterministic));
            writer.WriteAttributeString("MinimalNodeDistance", System.Xml.XmlConvert.ToString(minimalNodeDistance));
            writer.WriteAttributeString("NodeEdgeOverlapAvoided", System.Xml.XmlConvert.ToString(nodeEdgeOverlapAvoided));
            writer.WriteAttributeString("NodeOverlapsAllowed", System.Xml.XmlConvert.ToString(nodeOverlapsAllowed));
            writer.WriteAttributeString("NodeSizeAware", System.Xml.XmlConvert.ToString(nodeSizeAware));
            writer.WriteAttributeString("PreferredEdgeLength", System.Xml.XmlConvert.ToString(preferredEdgeLength));
            writer.WriteAttributeString("PreferredMinimalNodeDistance", System.Xml.XmlConvert.ToString(preferredMinimalNodeDistance));
            writer.WriteAttributeString("OrganicEdgeRouterEnabled", System.Xml.XmlConvert.ToString(organicEdgeRouterEnabled));
            // Written as the member name, which Enum.Parse in ReadAttribute turns back into the
            // value.
            writer.WriteAttributeString("OutputRestriction", outputRestriction.ToString());
        }

        /// <summary>
        /// The nested router is stored as a child element named "OrganicEdgeRouterDef". Any other
        /// child element is handed to the base class.
        /// </summary>
        protected override void ReadElement(System.Xml.XmlReader reader)
        {
            if (reader.Name == "OrganicEdgeRouterDef")
            {
                // Loads into the existing router instance instead of creating a new one, so values
                // absent from the element keep their current settings.
                organicEdgeRouter.ReadXml(reader);
            }
            else
            {
                base.ReadElement(reader);
            }
        }

        /// <summary>
        /// The router element is written after the base elements. ReadElement picks it out by name,
        /// so the order only matters to the base class.
        /// </summary>
        protected override void WriteElements(AlfaXmlWriter writer)
        {
            base.WriteElements(writer);
            organicEdgeRouter.WriteXml(writer);
        }
        #endregion Implementation
    }

    /// <summary>
    /// <b>Stage 1: </b><br></br>
    /// Description of YWorks orthogonal layouter.<p></p>
    /// </summary>	
    public class OrthogonalLayouterDef : CanonicMultiStageLayouterDef
    {
        #region Implementation
        public const string XMLTAG = "OrthogonalLayouterDef";
        protected int grid = 20;
        /// <summary>
        /// The default is given as a raw enum number rather than a member name. Reset uses the same
        /// number, and the two must stay equal.
        /// </summary>
        protected yWorks.Layout.Orthogonal.LayoutStyle layoutStyle = (yWorks.Layout.Orthogonal.LayoutStyle)0;
        protected yWorks.Layout.Orthogonal.TreeLayoutStyle treeLayoutStyle =
        (yWorks.Layout.Orthogonal.TreeLayoutStyle)4;
        protected bool optimizePerceivedBends = true;
        protected bool useCrossingPostprocessing = true;
        protected bool useFaceMaximization = false;
        protected bool useLengthReduction = true;
        protected bool useRandomization = true;
        protected bool useSpacePostprocessing = true;

        public int Grid
        {
            get
            {
                return grid;
            }

            set
            {
                grid = value;
            }
        }

        /// <summary>
        /// Specifies how edge routes and bends look like, that is, whether edges are only routed in horizontal and vertical direction or if they are organic. Additionally, node placement is adjusted accordingly.
        /// <p>The default is <code>LayoutStyle.ORTHOGONAL</code>.</p>
        /// </summary>
        public yWorks.Layout.Orthogonal.LayoutStyle LayoutStyle
        {
            get
            {
                return layoutStyle;
            }

            set
            {
                layoutStyle = value;
            }
        }

        /// <summary>
        /// Specifies the layout style for tree-like subcomponents in the layout.
        /// </summary>
        public yWorks.Layout.Orthogonal.TreeLayoutStyle TreeLayoutStyle
        {
            get
            {
                return treeLayoutStyle;
            }

            set
            {
                treeLayoutStyle = value;
            }
        }

        /// <summary>
        /// Specifies whether the interior of faces is filled with bend points.
        /// <p>By default, the algorithm optimizes the number of <em>effective</em>, i.e., visible, actual bends in the drawing. By setting {@link #setOptimizePerceivedBends(boolean) optimizePerceivedBends} to true, a different measure will be optimized: here, two bends are considered to be one bend, if there is unimpeded free space between them. In particular, an S-shape is considered to be two bends by default, regardless of their actual number, since the inner faces are convex. If {@code optimizePerceivedBends} is true, the interior of faces containing such shapes will be filled with bend points automatically. The effect is that the drawing may look better—the number of obvious bends should not be larger and may be smaller. However, even in this case, it may still be preferable to compute a drawing with the smallest amount of actual bends, and not to use the postprocessing. This will yield more "obvious" bends but the optimum number of effective bends.</p>
        /// <p>Default: true</p>
        /// </summary>
        public bool OptimizePerceivedBends
        {
            get
            {
                return optimizePerceivedBends;
            }

            set
            {
                optimizePerceivedBends = value;
            }
        }

        /// <summary>
        /// Flag of the edge crossing postprocessing which tries to reduce the amount of edge crossings computed during the graph {@link TorlafenGraph.TorlafenGraphLayouter#layout layout}. The postprocessing attempts to eliminate a few specific situations, however, those cases are very typical for such layouts. This way, the aesthetics of the result is improved considerably.
        /// <p>Default is true.</p>
        /// </summary>
        public bool UseCrossingPostprocessing
        {
            get
            {
                return useCrossingPostprocessing;
            }

            set
            {
                useCrossingPostprocessing = value;
            }
        }

        /// <summary>
        /// <p>Default: false</p>
        /// <p>If <code>true</code>, a local postprocessing is performed that adds bends to the interior of the faces in the produced orthogonal graph. Note that this postprocessing is not available if the layout is applied to a subgraph of an existing layout, for example, in incremental layout.</p>
        /// <p>Hint: To reduce the perceived number of bends without inserting new bends into the interior of faces, see {@link #isOptimizePerceivedBends optimizePerceivedBends}.</p>
        /// </summary>
        public bool UseFaceMaximization
        {
            get
            {
                return useFaceMaximization;
            }

            set
            {
                useFaceMaximization = value;
            }
        }

        /// <summary>
        /// Flag of the lengthe reduction postprocessing which compacts the model after the graph {@link TorlafenGraph.TorlafenGraphLayouter#layout layout} computation.
        /// <p>Default is true.</p>
        /// </summary>
        public bool UseLengthReduction
        {
            get
            {
                return useLengthReduction;
            }

            set
            {
                useLengthReduction = value;
            }
        }

        /// <summary>
        /// Flag of using some kind of randomization during the graph {@link TorlafenGraph.TorlafenGraphLayouter#layout layout} calculation. Such a randomization is needed to achieve aesthetic appealing almost orthogonal drawings.
        /// <p>Default is true.</p>
        /// </summary>
        public bool UseRandomization
        {
            get
            {
                return useRandomization;
            }

            set
            {
                useRandomization = value;
            }
        }

        /// <summary>
        /// Flag of the space postprocessing which gives some extra space to nodes if possible, to achieve better aesthetics. Furthermore, this stage also fixes some problems that can occur with a certain combination of nodes, edges, and port assignment. The space postprocessing stage also performs a slight compaction. Note that the algorithm may not be able to shorten the edge lengths if there are node overlaps in the input.
        /// <p>Default is true.</p>
        /// </summary>
        public bool UseSpacePostprocessing
        {
            get
            {
                return useSpacePostprocessing;
            }

            set
            {
                useSpacePostprocessing = value;
            }
        }

        /// <summary>
        /// Sets all values from <tt>aStageDef</tt>
        /// </summary>
        /// <param name="aStageDef"></param>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            // For a source of another stage type only the base values are copied.
            if (aStageDef is OrthogonalLayouterDef)
            {
                OrthogonalLayouterDef Def = (OrthogonalLayouterDef)aStageDef;
                grid = Def.grid;
                layoutStyle = Def.layoutStyle;
                treeLayoutStyle = Def.treeLayoutStyle;
                optimizePerceivedBends = Def.optimizePerceivedBends;
                useCrossingPostprocessing = Def.useCrossingPostprocessing;
                useFaceMaximization = Def.useFaceMaximization;
                useLengthReduction = Def.useLengthReduction;
                useRandomization = Def.useRandomization;
                useSpacePostprocessing = Def.useSpacePostprocessing;
            }
        }

        /// <summary>
        /// Brings the current object in a default status
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            grid = 20;
            layoutStyle = (yWorks.Layout.Orthogonal.LayoutStyle)0;
            treeLayoutStyle = (yWorks.Layout.Orthogonal.TreeLayoutStyle)4;
            optimizePerceivedBends = true;
            useCrossingPostprocessing = true;
            useFaceMaximization = false;
            useLengthReduction = true;
            useRandomization = true;
            useSpacePostprocessing = true;
        }

        /// <summary>
        /// Conversion from <see cref="QuanoLix.TorlafenBuffer">TorlafenBuffer</see> to local object.
        /// </summary>
        /// <param name="aBuffer"></param>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            grid = aBuffer.GetInt();
            // The int is cast without validation, so values with no named member are kept as they
            // are.
            layoutStyle = (yWorks.Layout.Orthogonal.LayoutStyle)aBuffer.GetInt();
            optimizePerceivedBends = aBuffer.GetBoolean();
            useCrossingPostprocessing = aBuffer.GetBoolean();
            useFaceMaximization = aBuffer.GetBoolean();
            useLengthReduction = aBuffer.GetBoolean();
            useRandomization = aBuffer.GetBoolean();
            useSpacePostprocessing = aBuffer.GetBoolean();
        }

        /// <summary>
        /// The write order here is the buffer format that GetFromBuffer depends on, field for
        /// field.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            aBuffer.Put(grid);
            aBuffer.Put((int)layoutStyle);
            aBuffer.Put(optimizePerceivedBends);
            aBuffer.Put(useCrossingPostprocessing);
            aBuffer.Put(useFaceMaximization);
            aBuffer.Put(useLengthReduction);
            aBuffer.Put(useRandomization);
            aBuffer.Put(useSpacePostprocessing);
        }

        /// <summary>
        /// One attribute per call, matched by exact name; unknown names go to the base class. A
        /// conversion failure is logged and the field keeps its prior value.
        /// </summary>
        protected override void ReadAttribute(System.Xml.XmlReader reader)
        {
            switch (reader.Name)
            {
                case "Grid":
                    try
                    {
                        // XmlConvert.ToInt32 rejects fractions and out-of-range text such as
                        // "20.5" or "99999999999"; those are logged and grid stays unchanged.
                        grid = System.Xml.XmlConvert.ToInt32(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "LayoutStyle":
                    try
                    {
                        // Case-sensitive name or numeric string; anything else throws and the old
                        // style is kept.
                        layoutStyle = (yWorks.Layout.Orthogonal.LayoutStyle)Enum.Parse(typeof(yWorks.Layout.Orthogonal.LayoutStyle), reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "TreeLayoutStyle":
                    try
                    {
                        treeLayoutStyle = (yWorks.Layout.Orthogonal.TreeLayoutStyle)Enum.Parse(typeof(yWorks.Layout.Orthogonal.TreeLayoutStyle), reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "OptimizePerceivedBends":
                    try
                    {
                        optimizePerceivedBends = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "UseCrossingPostprocessing":
                    try
                    {
                        useCrossingPostprocessing = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "UseFaceMaximization":
                    try
                    {
                        useFaceMaximization = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "UseLengthReduction":
                    try
                    {
                        useLengthReduction = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "UseRandomization":
                    try
                    {
                        useRandomization = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "UseSpacePostprocessing":
                    try
                    {
                        useSpacePostprocessing = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                default:
                    base.ReadAttribute(reader);
                    break;
            }
        }

        /// <summary>
        /// Attribute order has no effect on reading, since ReadAttribute matches by name. The names
        /// must still match its case labels exactly.
        /// </summary>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            writer.WriteAttributeString("LayoutStyle", layoutStyle.ToString());
            writer.WriteAttributeString("TreeLayoutStyle", treeLayoutStyle.ToString());
            writer.WriteAttributeString("Grid", System.Xml.XmlConvert.ToString(grid));
            writer.WriteAttributeString("OptimizePerceivedBends", System.Xml.XmlConvert.ToString(optimizePerceivedBends));
            writer.WriteAttributeString("UseCrossingPostprocessing", System.Xml.XmlConvert.ToString(useCrossingPostprocessing));
            writer.WriteAttributeString("UseFaceMaximization", System.Xml.XmlConvert.ToString(useFaceMaximization));
            writer.WriteAttributeString("UseLengthReduction", System.Xml.XmlConvert.ToString(useLengthReduction));
            writer.WriteAttributeString("UseRandomization", System.Xml.XmlConvert.ToString(useRandomization));
            writer.WriteAttributeString("UseSpacePostprocessing", System.Xml.XmlConvert.ToString(useSpacePostprocessing));
        }
        #endregion Implementation
    }

    /// <summary>
    /// <b>Stage 1: </b><br></br>
    /// Description of YWorks circular layouter.<p></p>
    /// </summary>
    public class CircularLayouterDef : CanonicMultiStageLayouterDef
    {
        #region Implementation
        public const string XMLTAG = "CircularLayouterDef";
        /// <summary>
        /// No initializer, so the enum's zero value applies; Reset sets the same zero explicitly.
        /// </summary>
        protected yWorks.Layout.Circular.LayoutStyle layoutStyle;
        protected int maximalDeviationAngle = 90;
        // default is true
        protected bool placeChildrenOnCommonRadius = true;
        /// <summary>
        /// Both nested stage objects are created once and exposed through getters only. Set, Reset
        /// and reading always work on these same instances, so they can never be null.
        /// </summary>
        protected BalloonLayouterDef balloonLayouter = new BalloonLayouterDef();
        protected SingleCycleLayouterDef singleCycleLayouter = new SingleCycleLayouterDef();

        /// <summary>
        /// Specifies in which way nodes in a subcomponent of the original graph are ordered on the subcomponent's circle.
        /// </summary>
        public yWorks.Layout.Circular.LayoutStyle LayoutStyle
        {
            get
            {
                return layoutStyle;
            }

            set
            {
                layoutStyle = value;
            }
        }

        /// <summary>
        /// Specifies how much the edges are allowed to deviate from the radial direction from a node to its parent.
        /// <p>In detail, specifies how far the angle of an edge can deviate from the ideal radial position where both nodes would be on the same circle and the edge would be radial. This setting is a maximum angle.</p>
        /// </summary>
        public int MaximalDeviationAngle
        {
            get
            {
                return maximalDeviationAngle;
            }

            set
            {
                maximalDeviationAngle = value;
            }
        }

        /// <summary>
        /// By default, the radii of child nodes are all unified, such that all nodes that are not leaf nodes and have the same depth below the root have the same radius.
        /// <p>This may require additional space in some cases.</p>
        /// </summary>
        public bool PlaceChildrenOnCommonRadius
        {
            get
            {
                return placeChildrenOnCommonRadius;
            }

            set
            {
                placeChildrenOnCommonRadius = value;
            }
        }

        /// <summary>
        /// By default, the edges are routed as a polyline from the source to the target node using only two bends at the positions where the edge crosses the node's circle.
        /// <p>The layouter can bundle all edges of a hierarchical group node in a circular fashion. Thus, the span of bundled edges of the group node is restricted to the node's subcomponent circle. This edge bundling is controlled by the properties {@link #isEdgeBundling() isEdgeBundling}, {@link #getEdgeBundlingStrength() EdgeBundlingStrength}, and {@link #getEdgeBundlingQuality() EdgeBundlingQuality}. The alignment of the circular bundles is controlled by the {@link BalloonEdgeBundlingDirection} property.</p>
        /// <p>Note that this feature is available only for trees that are laid out with the {@link #setLayoutStyle layout style}  LayoutStyle.ISOLATED.</p>
        /// </summary>
        public bool EdgeBundling
        {
            // Auto-properties start at false and 0.0, the same values Reset assigns.
            get;
            set;
        }

        public double EdgeBundlingStrength
        {
            get;
            set;
        }

        public double EdgeBundlingQuality
        {
            get;
            set;
        }

        public BalloonLayouterDef BalloonLayouter
        {
            get
            {
                return balloonLayouter;
            }
        }

        public SingleCycleLayouterDef SingleCycleLayouter
        {
            get
            {
                return singleCycleLayouter;
            }
        }

        /// <summary>
        /// Sets all values from <tt>aStageDef</tt>
        /// </summary>
        /// <param name="aStageDef"></param>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            // Only a CircularLayouterDef source copies these fields; other stage types copy the
            // base part alone.
            if (aStageDef is CircularLayouterDef)
            {
                CircularLayouterDef source = (CircularLayouterDef)aStageDef;
                layoutStyle = source.layoutStyle;
                maximalDeviationAngle = source.maximalDeviationAngle;
                placeChildrenOnCommonRadius = source.placeChildrenOnCommonRadius;
                EdgeBundling = source.EdgeBundling;
                EdgeBundlingQuality = source.EdgeBundlingQuality;
                EdgeBundlingStrength = source.EdgeBundlingStrength;
                // Nested settings are copied into this object's own instances, never shared with
                // the source.
                balloonLayouter.Set(source.balloonLayouter);
                singleCycleLayouter.Set(source.singleCycleLayouter);
            }
        }

        /// <summary>
        /// Brings the current object in a default status
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            layoutStyle = (yWorks.Layout.Circular.LayoutStyle)0;
            maximalDeviationAngle = 90;
            placeChildrenOnCommonRadius = true;
            EdgeBundling = false;
            EdgeBundlingQuality = 0;
            EdgeBundlingStrength = 0;
            balloonLayouter.Reset();
            singleCycleLayouter.Reset();
        }

        /// <summary>
        /// Conversion from <see cref="QuanoLix.TorlafenBuffer">TorlafenBuffer</see> to local object.
        /// </summary>
        /// <param name="aBuffer"></param>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            // The int is cast unchecked, so unknown values survive the round trip unchanged.
            layoutStyle = (yWorks.Layout.Circular.LayoutStyle)aBuffer.GetInt();
            maximalDeviationAngle = aBuffer.GetInt();
            placeChildrenOnCommonRadius = aBuffer.GetBoolean();
            EdgeBundling = aBuffer.GetBoolean();
            EdgeBundlingQuality = aBuffer.GetDouble();
            EdgeBundlingStrength = aBuffer.GetDouble();
            balloonLayouter.GetFromBuffer(aBuffer);
            singleCycleLayouter.GetFromBuffer(aBuffer);
        }

        /// <summary>
        /// The wire format. All three edge bundling values are always written here, unlike the XML
        /// form, which writes them only when bundling is on.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            aBuffer.Put((int)layoutStyle);
            aBuffer.Put(maximalDeviationAngle);
            aBuffer.Put(placeChildrenOnCommonRadius);
            aBuffer.Put(EdgeBundling);
            aBuffer.Put(EdgeBundlingQuality);
            aBuffer.Put(EdgeBundlingStrength);
            balloonLayouter.PutIntoBuffer(aBuffer);
            singleCycleLayouter.PutIntoBuffer(aBuffer);
        }

        /// <summary>
        /// Matches attributes by exact name; others go to the base class. Failed conversions are
        /// logged and leave the previous value in place.
        /// </summary>
        protected override void ReadAttribute(System.Xml.XmlReader reader)
        {
            switch (reader.Name)
            {
                case "LayoutStyle":
                    try
                    {
                        layoutStyle = (yWorks.Layout.Circular.LayoutStyle)Enum.Parse(typeof(yWorks.Layout.Circular.LayoutStyle), reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "MaximalDeviationAngle":
                    try
                    {
                        // Must be a whole number. A decimal such as "45.5" fails and the angle
                        // stays unchanged.
                        maximalDeviationAngle = System.Xml.XmlConvert.ToInt32(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "PlaceChildrenOnCommonRadius":
                    try
                    {
                        placeChildrenOnCommonRadius = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "EdgeBundling":
                    try
                    {
                        EdgeBundling = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "EdgeBundlingQuality":
                    try
                    {
                        // Absent whenever bundling was off at write time. In that case this case
                        // never runs and the property keeps its current value.
                        EdgeBundlingQuality = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                case "EdgeBundlingStrength":
                    try
                    {
                        EdgeBundlingStrength = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                    }
                    break;
                default:
                    base.ReadAttribute(reader);
                    break;
            }

        }

        /// <summary>
        /// Nested stages are child elements identified by these names. Each loads into its existing
        /// instance.
        /// </summary>
        protected override void ReadElement(System.Xml.XmlReader reader)
        {
            switch (reader.Name)
            {
                case "BalloonLayouterDef":
                    balloonLayouter.ReadXml(reader);
                    break;
                case "SingleCycleLayouterDef":
                    singleCycleLayouter.ReadXml(reader);
                    break;
                default:
                    base.ReadElement(reader);
                    break;
            }
        }

        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            // layoutStyle+"" yields the enum member name, or its number if it has none; Enum.Parse
            // in ReadAttribute accepts either.
            writer.WriteAttributeString("LayoutStyle", layoutStyle+"");
            writer.WriteAttributeString("MaximalDeviationAngle", System.Xml.XmlConvert.ToString(maximalDeviationAngle));
            writer.WriteAttributeString("PlaceChildrenOnCommonRadius", System.Xml.XmlConvert.ToString(placeChildrenOnCommonRadius));
            // The three bundling attributes are only written when bundling is on. When it is off,
            // reading the file does not reset quality and strength to zero; they keep whatever the
            // object held before reading.
            if (EdgeBundling)
            {
                writer.WriteAttributeString("EdgeBundling", System.Xml.XmlConvert.ToString(EdgeBundling));
                writer.WriteAttributeString("EdgeBundlingQuality", System.Xml.XmlConvert.ToString(EdgeBundlingQuality));
                writer.WriteAttributeString("EdgeBundlingStrength", System.Xml.XmlConvert.ToString(EdgeBundlingStrength));
            }
        }

        /// <summary>
        /// The balloon element is written before the single-cycle element. ReadElement finds each
        /// by name, so neither depends on this order.
        /// </summary>
        protected override void WriteElements(AlfaXmlWriter writer)
        {
            base.WriteElements(writer);
            balloonLayouter.WriteXml(writer);
            singleCycleLayouter.WriteXml(writer);
        }
        #endregion Implementation
    }
}
