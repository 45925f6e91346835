/*
 * Holds the user-editable settings for five graph layout stages: balloon, single cycle, component
 * arrangement, parallel edges and self-loops. Every class follows one pattern: protected fields
 * with defaults, properties tagged for a property grid, and Set to copy from another definition.
 * Reset restores the defaults, GetFromBuffer and PutIntoBuffer give a binary round trip, and
 * ReadAttribute and WriteAttributes give an XML round trip. In every override the base class
 * handles its own state first, then the subclass appends its fields. The binary read and write
 * orders must therefore mirror each other exactly.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

using yWorks.Layout;

using QuanoLix;

namespace ObdaLix
{
    /// <summary>
    /// Settings for a balloon-style layout stage, built on CanonicMultiStageLayouterDef, so every
    /// override below first lets that base handle its inherited settings.
    /// </summary>
    public class BalloonLayouterDef : CanonicMultiStageLayouterDef
    {
        /// <summary>
        /// The new modifier hides an inherited XMLTAG, so code that reads the tag through this
        /// type's static name gets this class's own element name.
        /// </summary>
        public new const string XMLTAG = "BalloonLayouterDef";

        /// <summary>
        /// These initial values, the DefaultValue attributes and the assignments in Reset state the
        /// same defaults three times; a changed default must be changed in all three places or a
        /// reset object will differ from a new one.
        /// </summary>
        protected double compactnessFactor = 0.5;
        protected bool fromSketchMode;
        protected int minimalEdgeLength = 10;
        protected int minimalNodeDistance = 10;
        protected int preferredChildWedge = 340;
        protected int preferredRootWedge = 360;

        /// <summary>
        /// The setter stores any double; the 0 to 1 range in the Description is not checked here,
        /// so a value such as 1.5 is kept and serialized unchanged.
        /// </summary>
        [Category("BalloonLayouter")]
        [Description("The value of this factor should be between 0 and 1 and affects the compactness of the whole node layout (0 = minimum space, 1 = most compact).")]
        [DefaultValue(0.5)]
        public double CompactnessFactor
        {
            get
            {
                return this.compactnessFactor;
            }
            set
            {
                this.compactnessFactor = value;
            }
        }

        /// <summary>
        /// A plain flag with no side effects in the setter; its meaning comes only from whatever
        /// consumes this definition.
        /// </summary>
        [Category("BalloonLayouter")]
        [Description("Specifies that the layout respects the sketch geometry if the value is set to true.")]
        [DefaultValue(false)]
        public bool FromSketchMode
        {
            get
            {
                return this.fromSketchMode;
            }
            set
            {
                this.fromSketchMode = value;
            }
        }

        /// <summary>
        /// Stored as an int, so in XML the value must be an integer string; "10.5" fails to parse
        /// in ReadAttribute and the old value stays.
        /// </summary>
        [Category("BalloonLayouter")]
        [Description("Specifies the minimum length of an edge.")]
        [DefaultValue(10)]
        public int MinimalEdgeLength
        {
            get
            {
                return this.minimalEdgeLength;
            }
            set
            {
                this.minimalEdgeLength = value;
            }
        }

        [Category("BalloonLayouter")]
        [Description("Specifies the minimum distance between two graph objects.")]
        [DefaultValue(10)]
        public int MinimalNodeDistance
        {
            get
            {
                return this.minimalNodeDistance;
            }
            set
            {
                this.minimalNodeDistance = value;
            }
        }

        /// <summary>
        /// Both wedge settings are integer angles with no range check; defaults are 340 for child
        /// wedges and 360 for the root's children.
        /// </summary>
        [Category("BalloonLayouter")]
        [Description("Determines the angle of the wedge that the algorithm will try to assign to all child nodes (exept of the root).")]
        [DefaultValue(340)]
        public int PreferredChildWedge
        {
            get
            {
                return this.preferredChildWedge;
            }
            set
            {
                this.preferredChildWedge = value;
            }
        }

        [Category("BalloonLayouter")]
        [Description("Determines the central angle of the wedge that the algorithm will try to assign to the children of the root node.")]
        [DefaultValue(360)]
        public int PreferredRootWedge
        {
            get
            {
                return this.preferredRootWedge;
            }
            set
            {
                this.preferredRootWedge = value;
            }
        }

        /// <summary>
        /// Unlike the other settings, this auto-property has no Category, Description or
        /// DefaultValue attributes, yet it is copied, reset and serialized like them, as the last
        /// value in both the buffer and the attribute list.
        /// </summary>
        public bool AllowOverlaps
        {
            get;set;
        } = false;

        /// <summary>
        /// Copies settings from another definition after the base copy; if aStageDef is not a
        /// BalloonLayouterDef, only the inherited part is copied and the balloon fields keep their
        /// current values.
        /// </summary>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            if (aStageDef is BalloonLayouterDef)
            {
                // Fields are read directly from the other instance, which protected access permits
                // within the same class; setters are bypassed, which is harmless because they hold
                // no logic.
                BalloonLayouterDef bal = (BalloonLayouterDef)aStageDef;
                this.compactnessFactor = bal.compactnessFactor;
                this.fromSketchMode = bal.fromSketchMode;
                this.minimalEdgeLength = bal.minimalEdgeLength;
                this.minimalNodeDistance = bal.minimalNodeDistance;
                this.preferredChildWedge = bal.preferredChildWedge;
                this.preferredRootWedge = bal.preferredRootWedge;
                this.AllowOverlaps = bal.AllowOverlaps;
            }
        }

        /// <summary>
        /// The base reset runs first, so after this call both inherited and balloon settings are
        /// back at their defaults, for example compactnessFactor 0.5 and preferredChildWedge 340.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.compactnessFactor = 0.5;
            this.fromSketchMode = false;
            this.minimalEdgeLength = 10;
            this.minimalNodeDistance = 10;
            this.preferredChildWedge = 340;
            this.preferredRootWedge = 360;
            AllowOverlaps = false;
        }

        /// <summary>
        /// Reads in exactly the order PutIntoBuffer writes: double, bool, four ints, bool.
        /// Inserting or reordering a value on one side only shifts every later read, so for example
        /// minimalEdgeLength would receive the bytes of a different field.
        /// </summary>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            this.compactnessFactor = aBuffer.GetDouble();
            this.fromSketchMode = aBuffer.GetBoolean();
            this.minimalEdgeLength = aBuffer.GetInt();
            this.minimalNodeDistance = aBuffer.GetInt();
            this.preferredChildWedge = aBuffer.GetInt();
            this.preferredRootWedge = aBuffer.GetInt();
            this.AllowOverlaps = aBuffer.GetBoolean();
        }

        /// <summary>
        /// Appends after the base data, which matches GetFromBuffer consuming the base data first;
        /// a new field belongs at the same position in both methods.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            aBuffer.Put(this.compactnessFactor);
            aBuffer.Put(this.fromSketchMode);
            aBuffer.Put(this.minimalEdgeLength);
            aBuffer.Put(this.minimalNodeDistance);
            aBuffer.Put(this.preferredChildWedge);
            aBuffer.Put(this.preferredRootWedge);
            aBuffer.Put(this.AllowOverlaps);
        }

        /// <summary>
        /// Called per XML attribute and dispatched on the case-sensitive attribute name. A value
        /// that fails to parse is logged at debug level and skipped, leaving the field at its
        /// previous value: CompactnessFactor="abc" leaves 0.5 after Reset.
        /// </summary>
        protected override void ReadAttribute(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "CompactnessFactor":
                    try
                    {
                        // XmlConvert uses the culture-independent XML format, so "0.5" parses on
                        // any system locale while "0,5" throws and is only logged.
                        this.compactnessFactor = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "FromSketchMode":
                    try
                    {
                        // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; other
                        // spellings such as "True" throw and are logged, keeping the previous
                        // flag.
                        this.fromSketchMode = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "MinimalEdgeLength":
                    try
                    {
                        this.minimalEdgeLength = XmlConvert.ToInt32(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "MinimalNodeDistance":
                    try
                    {
                        this.minimalNodeDistance = XmlConvert.ToInt32(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "PreferredChildWedge":
                    try
                    {
                        this.preferredChildWedge = XmlConvert.ToInt32(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "PreferredRootWedge":
                    try
                    {
                        this.preferredRootWedge = XmlConvert.ToInt32(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "AllowOverlaps":
                    try
                    {
                        this.AllowOverlaps = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                // Names not handled here, including those of inherited settings, go to the base
                // reader, which keeps the class chain responsible for its own attributes.
                default:
                    base.ReadAttribute(reader);
                    break;
            }
        }

        /// <summary>
        /// Base attributes are written first, then every balloon setting, whether or not it equals
        /// its default. XmlConvert.ToString produces the same invariant format that ReadAttribute
        /// parses, so written files read back unchanged.
        /// </summary>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            writer.WriteAttributeString("CompactnessFactor", XmlConvert.ToString(this.compactnessFactor));
            writer.WriteAttributeString("FromSketchMode", XmlConvert.ToString(this.fromSketchMode));
            writer.WriteAttributeString("MinimalEdgeLength", XmlConvert.ToString(this.minimalEdgeLength));
            writer.WriteAttributeString("MinimalNodeDistance", XmlConvert.ToString(this.minimalNodeDistance));
            writer.WriteAttributeString("PreferredChildWedge", XmlConvert.ToString(this.preferredChildWedge));
            writer.WriteAttributeString("PreferredRootWedge", XmlConvert.ToString(this.preferredRootWedge));
            writer.WriteAttributeString("AllowOverlaps", XmlConvert.ToString(this.AllowOverlaps));
        }
    }
    /// <summary>
    /// Settings for a stage that places nodes on one circle, also built on
    /// CanonicMultiStageLayouterDef, so its buffer and XML contain the same base part as the
    /// balloon definition.
    /// </summary>
    public class SingleCycleLayouterDef : CanonicMultiStageLayouterDef
    {
        public new const string XMLTAG = "SingleCycleLayouterDef";

        /// <summary>
        /// Per the property descriptions, fixedRadius applies only when automaticRadius is false;
        /// nothing here links the two, both are stored and serialized independently.
        /// </summary>
        protected bool automaticRadius = true;
        protected double fixedRadius = 200;
        protected double initialAngle = 0;
        protected int minimalNodeDistance = 30;
        protected double minimalRadius = 5;

        [Category("SingleCycleLayouter")]
        [Description("Specified if the layouters automatically determines the radius of the cycle.")]
        [DefaultValue(true)]
        public bool AutomaticRadius
        {
            get
            {
                return this.automaticRadius;
            }
            set
            {
                this.automaticRadius = value;
            }
        }

        /// <summary>
        /// The radius is a double with no lower bound enforced; a zero or negative value is stored
        /// as given.
        /// </summary>
        [Category("SingleCycleLayouter")]
        [Description("If not using the AutomaticRadius, this value will specify the used radius.")]
        [DefaultValue(200.0)]
        public double FixedRadius
        {
            get
            {
                return this.fixedRadius;
            }
            set
            {
                this.fixedRadius = value;
            }
        }

        [Category("SingleCycleLayouter")]
        [Description("The used initial angle.")]
        [DefaultValue(0)]
        public double InitialAngle
        {
            get
            {
                return this.initialAngle;
            }
            set
            {
                this.initialAngle = value;
            }
        }

        [Category("SingleCycleLayouter")]
        [Description("The used minimum node distance.")]
        [DefaultValue(30)]
        public int MinimalNodeDistance
        {
            get
            {
                return this.minimalNodeDistance;
            }
            set
            {
                this.minimalNodeDistance = value;
            }
        }

        [Category("SingleCycleLayouter")]
        [Description("The used minimum radius.")]
        [DefaultValue(5)]
        public double MinimalRadius
        {
            get
            {
                return this.minimalRadius;
            }
            set
            {
                this.minimalRadius = value;
            }
        }

        /// <summary>
        /// Same rule as the other Set overrides: the cycle fields are copied only when the source
        /// is a SingleCycleLayouterDef, otherwise only the base part changes.
        /// </summary>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            if (aStageDef is SingleCycleLayouterDef)
            {
                SingleCycleLayouterDef scl = (SingleCycleLayouterDef)aStageDef;
                this.automaticRadius = scl.automaticRadius;
                this.fixedRadius = scl.fixedRadius;
                this.initialAngle = scl.initialAngle;
                this.minimalNodeDistance = scl.minimalNodeDistance;
                this.minimalRadius = scl.minimalRadius;
            }
        }

        /// <summary>
        /// Restores the defaults from the field initializers: automatic radius on, fixed radius
        /// 200, angle 0, node distance 30, minimal radius 5.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.automaticRadius = true;
            this.fixedRadius = 200;
            this.initialAngle = 0;
            this.minimalNodeDistance = 30;
            this.minimalRadius = 5;
        }

        /// <summary>
        /// Read order is bool, double, double, int, double, matching PutIntoBuffer; note
        /// minimalNodeDistance is the only int among the doubles, so a type change there must be
        /// applied to both methods.
        /// </summary>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            this.automaticRadius = aBuffer.GetBoolean();
            this.fixedRadius = aBuffer.GetDouble();
            this.initialAngle = aBuffer.GetDouble();
            this.minimalNodeDistance = aBuffer.GetInt();
            this.minimalRadius = aBuffer.GetDouble();
        }

        /// <summary>
        /// Writes the cycle settings after the base data, in the order GetFromBuffer reads them.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            aBuffer.Put(this.automaticRadius);
            aBuffer.Put(this.fixedRadius);
            aBuffer.Put(this.initialAngle);
            aBuffer.Put(this.minimalNodeDistance);
            aBuffer.Put(this.minimalRadius);
        }

        protected override void ReadAttribute(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "AutomaticRadius":
                    try
                    {
                        this.automaticRadius = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "FixedRadius":
                    try
                    {
                        this.fixedRadius = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "InitialAngle":
                    try
                    {
                        this.initialAngle = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "MinimalNodeDistance":
                    try
                    {
                        this.minimalNodeDistance = XmlConvert.ToInt32(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "MinimalRadius":
                    try
                    {
                        this.minimalRadius = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                default:
                    base.ReadAttribute(reader);
                    break;
            }
        }

        /// <summary>
        /// All five cycle settings are written after the base attributes, using invariant XML
        /// formatting that ReadAttribute accepts.
        /// </summary>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            writer.WriteAttributeString("AutomaticRadius", XmlConvert.ToString(this.automaticRadius));
            writer.WriteAttributeString("FixedRadius", XmlConvert.ToString(this.fixedRadius));
            writer.WriteAttributeString("InitialAngle", XmlConvert.ToString(this.initialAngle));
            writer.WriteAttributeString("MinimalNodeDistance", XmlConvert.ToString(this.minimalNodeDistance));
            writer.WriteAttributeString("MinimalRadius", XmlConvert.ToString(this.minimalRadius));
        }
    }
    /// <summary>
    /// Settings for arranging disconnected components; unlike the first two classes it derives
    /// directly from LayouterStageDef, so its base buffer and attribute data are those of
    /// LayouterStageDef alone.
    /// </summary>
    public class ComponentLayouterDef : LayouterStageDef
    {
        public new const string XMLTAG = "ComponentLayouterDef";

        /// <summary>
        /// When componentArrangement is true the spacing should be strictly positive, per the
        /// ComponentSpacing description; the setters do not check this.
        /// </summary>
        protected bool componentArrangement = true;
        protected double componentSpacing = 10;
        /// <summary>
        /// A gridSpacing of 0 means no grid snapping per its description; any positive value such
        /// as 20 would place component coordinates on multiples of 20.
        /// </summary>
        protected double gridSpacing = 0;
        protected ComponentArrangementStyles style = ComponentArrangementStyles.Rows;

        [Category("ComponentLayouter")]
        [Description("Specifies whether or not to arrange components compactly by setting bounding box rectangles arround the diagram and adjust them sequentially to fit as many of them into the diagram view.")]
        [DefaultValue(true)]
        public bool ComponentArrangement
        {
            get
            {
                return this.componentArrangement;
            }
            set
            {
                this.componentArrangement = value;
            }
        }

        [Category("ComponentLayouter")]
        [Description("Specifies the spacing between different components. Should be strictly positive if componentsArrangement is true.")]
        [DefaultValue(10)]
        public double ComponentSpacing
        {
            get
            {
                return this.componentSpacing;
            }
            set
            {
                this.componentSpacing = value;
            }
        }

        [Category("ComponentLayouter")]
        [Description("If set to a strictly positive value, then the components positions will have coordinates multiples of this value.")]
        [DefaultValue(0)]
        public double GridSpacing
        {
            get
            {
                return this.gridSpacing;
            }
            set
            {
                this.gridSpacing = value;
            }
        }

        [Category("ComponentLayouter")]
        [Description("Specifies the style to use when arranging components spatially.")]
        [DefaultValue(ComponentArrangementStyles.Rows)]
        public ComponentArrangementStyles Style
        {
            get
            {
                return this.style;
            }
            set
            {
                this.style = value;
            }
        }

        /// <summary>
        /// Copies the four component settings only from another ComponentLayouterDef; for any other
        /// stage type only the base part is taken over.
        /// </summary>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            if (aStageDef is ComponentLayouterDef)
            {
                ComponentLayouterDef cmp = (ComponentLayouterDef)aStageDef;
                this.componentArrangement = cmp.componentArrangement;
                this.componentSpacing = cmp.componentSpacing;
                this.gridSpacing = cmp.gridSpacing;
                this.style = cmp.style;
            }
        }

        /// <summary>
        /// Resets arrangement on, spacing 10, no grid and the Rows style.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.componentArrangement = true;
            this.componentSpacing = 10;
            this.gridSpacing = 0;
            this.style = ComponentArrangementStyles.Rows;
        }

        /// <summary>
        /// The style travels as an int and is cast back without a range check, so the numeric
        /// values of ComponentArrangementStyles must stay stable for stored buffers to give the
        /// same style, and an out-of-range number is kept as a raw enum value.
        /// </summary>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            this.componentArrangement = aBuffer.GetBoolean();
            this.componentSpacing = aBuffer.GetDouble();
            this.gridSpacing = aBuffer.GetDouble();
            this.style = (ComponentArrangementStyles)aBuffer.GetInt();
        }

        /// <summary>
        /// Order is bool, double, double, int; the style is written as its underlying number to
        /// match the cast in GetFromBuffer.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            aBuffer.Put(this.componentArrangement);
            aBuffer.Put(this.componentSpacing);
            aBuffer.Put(this.gridSpacing);
            aBuffer.Put((int)this.style);
        }

        /// <summary>
        /// Handles the four component attributes and passes all other names to the base reader;
        /// parse failures are logged and leave the field unchanged.
        /// </summary>
        protected override void ReadAttribute(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "ComponentArrangement":
                    try
                    {
                        this.componentArrangement = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "ComponentSpacing":
                    try
                    {
                        this.componentSpacing = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "GridSpacing":
                    try
                    {
                        this.gridSpacing = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "Style":
                    try
                    {
                        // Enum.Parse is case-sensitive here and matches the names that ToString
                        // writes, such as "Rows"; it also accepts numeric strings. An unknown name
                        // throws ArgumentException, which is logged, and the style keeps its
                        // value.
                        this.style = (ComponentArrangementStyles)Enum.Parse(typeof(ComponentArrangementStyles), reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                default:
                    base.ReadAttribute(reader);
                    break;
            }
        }

        /// <summary>
        /// Writes base attributes, then the three numeric and boolean settings in invariant format,
        /// then the style.
        /// </summary>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            writer.WriteAttributeString("ComponentArrangement", XmlConvert.ToString(this.componentArrangement));
            writer.WriteAttributeString("ComponentSpacing", XmlConvert.ToString(this.componentSpacing));
            writer.WriteAttributeString("GridSpacing", XmlConvert.ToString(this.gridSpacing));
            // The style is written by name rather than number, so XML files keep their meaning
            // even if enum numbers change, unlike the binary buffer.
            writer.WriteAttributeString("Style", this.style.ToString());
        }
    }
    /// <summary>
    /// Settings for routing parallel edges between the same nodes; derives directly from
    /// LayouterStageDef like the component definition.
    /// </summary>
    public class ParallelEdgeLayouterDef : LayouterStageDef
    {
        public new const string XMLTAG = "ParallelEdgeLayouterDef";

        /// <summary>
        /// Per the descriptions, the join-end distance combines relJoinEndDistance as a factor with
        /// absJoinEndDistance as an added amount; no such calculation happens in this class, it
        /// only stores both values.
        /// </summary>
        protected double absJoinEndDistance = 1;
        protected bool adaptiveLineDistances = true;
        protected bool adjustLeadingEdge = true;
        /// <summary>
        /// joinEnds defaults to false while the other two edge flags default to true; Reset repeats
        /// these defaults.
        /// </summary>
        protected bool joinEnds = false;
        protected double lineDistance = 10;
        protected double relJoinEndDistance = 1;
        protected bool directedMode = false;

        [Category("ParallelEdgeLayouter")]
        [Description("Specifies an extra distance which will be added to relJoinEndDistance to calculate the join end distance between edges.")]
        [DefaultValue(1)]
        public double AbsJoinEndDistance
        {
            get
            {
                return this.absJoinEndDistance;
            }
            set
            {
                this.absJoinEndDistance = value;
            }
        }

        [Category("ParallelEdgeLayouter")]
        [Description("Specifies whether or not the layouter is allowed to adjust the line distances to approximately preserve the angles of the edges at bends and port locations.")]
        [DefaultValue(true)]
        public bool AdaptiveLineDistances
        {
            get
            {
                return this.adaptiveLineDistances;
            }
            set
            {
                this.adaptiveLineDistances = value;
            }
        }

        [Category("ParallelEdgeLayouter")]
        [Description("Specifies whether or not the layouter is allowed to change the layout of a selected leading parallel edge arround it's source port, if another selected parallel edge touches the source port.")]
        [DefaultValue(true)]
        public bool AdjustLeadingEdge
        {
            get
            {
                return this.adjustLeadingEdge;
            }
            set
            {
                this.adjustLeadingEdge = value;
            }
        }

        [Category("ParallelEdgeLayouter")]
        [Description("Specifies whether or not edges should be rerouted, if the layouter determines that the joined ends will enter/leave the node at the same angle.")]
        [DefaultValue(false)]
        public bool JoinEnds
        {
            get
            {
                return this.joinEnds;
            }
            set
            {
                this.joinEnds = value;
            }
        }

        [Category("ParallelEdgeLayouter")]
        [Description("Specifies the distance between two parallel edges.")]
        [DefaultValue(10)]
        public double LineDistance
        {
            get
            {
                return this.lineDistance;
            }
            set
            {
                this.lineDistance = value;
            }
        }

        [Category("ParallelEdgeLayouter")]
        [Description("Specifies a factor for determining the distance between edges ending at the same port.")]
        [DefaultValue(1)]
        public double RelJoinEndDistance
        {
            get
            {
                return this.relJoinEndDistance;
            }
            set
            {
                this.relJoinEndDistance = value;
            }
        }

        [Category("ParallelEdgeLayouter")]
        [Description("Specifies that the layout is directed, if the value is set to true.")]
        [DefaultValue(false)]
        public bool DirectedMode
        {
            get
            {
                return this.directedMode;
            }
            set
            {
                this.directedMode = value;
            }
        }

        /// <summary>
        /// Copies all seven parallel-edge settings only when the source is a
        /// ParallelEdgeLayouterDef, after the base copy.
        /// </summary>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            if (aStageDef is ParallelEdgeLayouterDef)
            {
                ParallelEdgeLayouterDef pel = (ParallelEdgeLayouterDef)aStageDef;
                this.absJoinEndDistance = pel.absJoinEndDistance;
                this.adaptiveLineDistances = pel.adaptiveLineDistances;
                this.adjustLeadingEdge = pel.adjustLeadingEdge;
                this.joinEnds = pel.joinEnds;
                this.lineDistance = pel.lineDistance;
                this.relJoinEndDistance = pel.relJoinEndDistance;
                this.directedMode = pel.directedMode;
            }
        }

        /// <summary>
        /// Restores the seven defaults from the field initializers after the base reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.absJoinEndDistance = 1;
            this.adaptiveLineDistances = true;
            this.adjustLeadingEdge = true;
            this.joinEnds = false;
            this.lineDistance = 10;
            this.relJoinEndDistance = 1;
            this.directedMode = false;
        }

        /// <summary>
        /// Read order is double, bool, bool, bool, double, double, bool, matching PutIntoBuffer;
        /// with three adjacent bools, swapping two of them would go unnoticed at read time yet
        /// silently exchange their values.
        /// </summary>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            this.absJoinEndDistance = aBuffer.GetDouble();
            this.adaptiveLineDistances = aBuffer.GetBoolean();
            this.adjustLeadingEdge = aBuffer.GetBoolean();
            this.joinEnds = aBuffer.GetBoolean();
            this.lineDistance = aBuffer.GetDouble();
            this.relJoinEndDistance = aBuffer.GetDouble();
            this.directedMode = aBuffer.GetBoolean();
        }

        /// <summary>
        /// Writes the parallel-edge settings after the base data in the same order GetFromBuffer
        /// reads them.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            aBuffer.Put(this.absJoinEndDistance);
            aBuffer.Put(this.adaptiveLineDistances);
            aBuffer.Put(this.adjustLeadingEdge);
            aBuffer.Put(this.joinEnds);
            aBuffer.Put(this.lineDistance);
            aBuffer.Put(this.relJoinEndDistance);
            aBuffer.Put(this.directedMode);
        }

        /// <summary>
        /// Each of the seven attributes is parsed with XmlConvert and, on failure, logged and
        /// skipped; unmatched names go to the base reader.
        /// </summary>
        protected override void ReadAttribute(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "AbsJoinEndDistance":
                    try
                    {
                        this.absJoinEndDistance = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "AdaptiveLineDistances":
                    try
                    {
                        this.adaptiveLineDistances = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "AdjustLeadingEdge":
                    try
                    {
                        this.adjustLeadingEdge = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "JoinEnds":
                    try
                    {
                        this.joinEnds = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "LineDistance":
                    try
                    {
                        this.lineDistance = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "RelJoinEndDistance":
                    try
                    {
                        this.relJoinEndDistance = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "DirectedMode":
                    try
                    {
                        this.directedMode = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                default:
                    base.ReadAttribute(reader);
                    break;
            }
        }

        /// <summary>
        /// Emits every parallel-edge setting after the base attributes, defaults included, in a
        /// format ReadAttribute parses back.
        /// </summary>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            writer.WriteAttributeString("AbsJoinEndDistance", XmlConvert.ToString(this.absJoinEndDistance));
            writer.WriteAttributeString("AdaptiveLineDistances", XmlConvert.ToString(this.adaptiveLineDistances));
            writer.WriteAttributeString("AdjustLeadingEdge", XmlConvert.ToString(this.adjustLeadingEdge));
            writer.WriteAttributeString("JoinEnds", XmlConvert.ToString(this.joinEnds));
            writer.WriteAttributeString("LineDistance", XmlConvert.ToString(this.lineDistance));
            writer.WriteAttributeString("RelJoinEndDistance", XmlConvert.ToString(this.relJoinEndDistance));
            writer.WriteAttributeString("DirectedMode", XmlConvert.ToString(this.directedMode));
        }
    }
    /// <summary>
    /// Settings for drawing edges that start and end at the same node; derives directly from
    /// LayouterStageDef.
    /// </summary>
    public class SelfLoopLayouterDef : LayouterStageDef
    {
        public new const string XMLTAG = "SelfLoopLayouterDef";

        /// <summary>
        /// An integer count with no lower bound enforced here; the default of 1 is repeated in
        /// Reset.
        /// </summary>
        protected int cornerApproximationPointsCount = 1;
        /// <summary>
        /// Stored as a SelfLoopStyle enum value, written to the buffer as its number and to XML as
        /// its name.
        /// </summary>
        protected SelfLoopStyle layoutStyle = SelfLoopStyle.Orthogonal;
        protected double lineDistance = 1.0;
        protected bool smartSelfloopPlacement = true;

        [Category("SelfLoopLayouter")]
        [Description("The number of edge control points used add to approximate a round corner of a self-loop when compared to a more angular corner.")]
        [DefaultValue(1)]
        public int CornerApproximationPointsCount
        {
            get
            {
                return this.cornerApproximationPointsCount;
            }
            set
            {
                this.cornerApproximationPointsCount = value;
            }
        }

        [Category("SelfLoopLayouter")]
        [Description("Gets or sets the style with which self-loops are laid out.")]
        [DefaultValue(SelfLoopStyle.Orthogonal)]
        public SelfLoopStyle LayoutStyle
        {
            get
            {
                return this.layoutStyle;
            }
            set
            {
                this.layoutStyle = value;
            }
        }

        [Category("SelfLoopLayouter")]
        [Description("Specifies the distance between two self-loops starting at the same port.")]
        [DefaultValue(1.0)]
        public double LineDistance
        {
            get
            {
                return this.lineDistance;
            }
            set
            {
                this.lineDistance = value;
            }
        }

        [Category("SelfLoopLayouter")]
        [Description("Gets or sets whether or not self-loops should be arranged by scanning the graph and assigning best matching angles to position them.")]
        [DefaultValue(true)]
        public bool SmartSelfloopPlacement
        {
            get
            {
                return this.smartSelfloopPlacement;
            }
            set
            {
                this.smartSelfloopPlacement = value;
            }
        }

        /// <summary>
        /// Copies the four self-loop settings only from another SelfLoopLayouterDef; for other
        /// stage types only the base part changes.
        /// </summary>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            if (aStageDef is SelfLoopLayouterDef)
            {
                SelfLoopLayouterDef l = (SelfLoopLayouterDef)aStageDef;
                this.cornerApproximationPointsCount = l.cornerApproximationPointsCount;
                this.layoutStyle = l.layoutStyle;
                this.lineDistance = l.lineDistance;
                this.smartSelfloopPlacement = l.smartSelfloopPlacement;
            }
        }

        /// <summary>
        /// Restores a single corner point, the Orthogonal style, a line distance of 1 and smart
        /// placement on.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.cornerApproximationPointsCount = 1;
            this.layoutStyle = SelfLoopStyle.Orthogonal;
            this.lineDistance = 1;
            this.smartSelfloopPlacement = true;
        }

        /// <summary>
        /// Read order is int, int, double, bool, mirroring PutIntoBuffer; the second int is cast to
        /// SelfLoopStyle without a range check.
        /// </summary>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            this.cornerApproximationPointsCount = aBuffer.GetInt();
            this.layoutStyle = (SelfLoopStyle)aBuffer.GetInt();
            this.lineDistance = aBuffer.GetDouble();
            this.smartSelfloopPlacement = aBuffer.GetBoolean();
        }

        /// <summary>
        /// Writes the self-loop settings after the base data, with the style as its underlying int.
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            aBuffer.Put(this.cornerApproximationPointsCount);
            aBuffer.Put((int)this.layoutStyle);
            aBuffer.Put(this.lineDistance);
            aBuffer.Put(this.smartSelfloopPlacement);
        }

        /// <summary>
        /// Mixed error handling: three attributes use try and catch with debug logging, while
        /// LayoutStyle uses TryParse.
        /// </summary>
        protected override void ReadAttribute(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "CornerApproximationPointsCount":
                    try
                    {
                        this.cornerApproximationPointsCount = XmlConvert.ToInt32(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "LayoutStyle":
                    // TryParse is case-sensitive here and throws nothing, so an unknown style name
                    // leaves layoutStyle unchanged without any log entry, unlike the other
                    // attributes; numeric strings are also accepted.
                    if (Enum.TryParse(reader.Value, out SelfLoopStyle result))
                        this.layoutStyle = result;
                    break;
                case "LineDistance":
                    try
                    {
                        this.lineDistance = XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                case "SmartSelfloopPlacement":
                    try
                    {
                        this.smartSelfloopPlacement = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex) { LogHelper.WriteDebug(LogSubjects.Layout, ex.Message, ex, false); }
                    break;
                default:
                    base.ReadAttribute(reader);
                    break;
            }
        }

        /// <summary>
        /// Writes base attributes, then the four self-loop settings, each in the form its case in
        /// ReadAttribute parses.
        /// </summary>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            writer.WriteAttributeString("CornerApproximationPointsCount", XmlConvert.ToString(this.cornerApproximationPointsCount));
            // Written by name through ToString, so the XML value matches what Enum.TryParse
            // expects when it is read back.
            writer.WriteAttributeString("LayoutStyle", this.layoutStyle.ToString());
            writer.WriteAttributeString("LineDistance", XmlConvert.ToString(this.lineDistance));
            writer.WriteAttributeString("SmartSelfloopPlacement", XmlConvert.ToString(this.smartSelfloopPlacement));
        }
    }
}
