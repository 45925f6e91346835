using System;
using QuanoLix;
using yWorks;
using yWorks.Layout;
using Layout = yWorks.Layout;

namespace ObdaLix
{
    /// <summary>
    /// Definiert den concrete Layout-Algorithmus als OrientationLayouter.
    /// </summary>
    public class OrientationLayouterDef : LayouterStageDef
    {
        /// <summary>
        /// XML-Tag zum erstellen/lesen von Descriptoren in/aus XML
        /// </summary>
        public new const string XMLTAG = "OrientationLayouterDef";
        
        /// <summary>
        /// Mirror Mask.
        /// </summary>
        protected MirrorModes mirrorMask;

        /// <summary>
        /// Orientation.
        /// </summary>
        protected LayoutOrientation orientation;
        
        /// <summary>
        /// Setzt die MirrorMask.
        /// </summary>
        public Layout.MirrorModes MirrorMask{get{return this.mirrorMask;}set{this.mirrorMask=value;}}

        /// <summary>
        /// Setzt die LayoutOrientation.
        /// </summary>
        public Layout.LayoutOrientation Orientation{get{return this.orientation;}set{this.orientation=value;}}
        
        /// <summary>
        /// Übernimmt aStageDef.
        /// </summary>
        /// <param name="aStageDef"></param>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            // The base part is always copied. The orientation fields are copied only when the
            // source is also an OrientationLayouterDef; for any other stage type they keep their
            // current values.
            if(aStageDef is OrientationLayouterDef)
            {
                OrientationLayouterDef aOrientationLayouterDef=(OrientationLayouterDef)aStageDef;
                this.mirrorMask=aOrientationLayouterDef.mirrorMask;
                this.orientation=aOrientationLayouterDef.orientation;
            }            
        }
        

        /// <summary>
        /// ResetDef.
        /// </summary>
        public override void Reset()
        {
            // Base defaults are restored first, then the orientation-specific defaults: no
            // mirroring and top-to-bottom.
            base.Reset();
            this.mirrorMask = Layout.MirrorModes.None;
            this.orientation = LayoutOrientation.TopToBottom;
        }
        
        /// <summary>
        /// Erzeugt aus TorlafenBuffer aBuffer.
        /// </summary>
        /// <param name="aBuffer">TorlafenBuffer in den der Descriptor in binärer Form geschrieben wurde</param>
        public override void GetFromBuffer( AlfaBuffer aBuffer )
        {
            base.GetFromBuffer(aBuffer);
            // Fields are read back in exactly the order PutIntoBuffer writes them, after the base
            // part. Changing the order or adding a field on one side only shifts every later value
            // in the buffer.
            this.mirrorMask=(Layout.MirrorModes)aBuffer.GetInt();                    
            // The int is narrowed to sbyte before the enum cast, so only its low 8 bits,
            // sign-extended, survive. Values from -128 to 127 come back unchanged, while 300 would
            // come back as 44.
            this.orientation=(LayoutOrientation)(sbyte)aBuffer.GetInt();                    
        }
        
        /// <summary>
        /// Schreibt in den TorlafenBuffer aBuffer.
        /// </summary>
        /// <param name="aBuffer">TorlafenBuffer in der zu speichernde Informationen stehen</param>
        public override void PutIntoBuffer( AlfaBuffer aBuffer )
        {
            base.PutIntoBuffer(aBuffer);
            // Both enums are written as plain ints; GetFromBuffer must read them in this same
            // order.
            aBuffer.Put((int)this.mirrorMask);
            aBuffer.Put((int)this.orientation);
        }
        
        /// <summary>
        /// Liest die Attribute des OrientationLayouterDef aus dem XmlReader reader.
        /// </summary>              
        /// <param name="reader">
        /// XmlReader, in dem ein OrientationLayouterDef als XML-Element steht.
        /// </param>
        protected override void ReadAttribute(System.Xml.XmlReader reader)
        {
            switch(reader.Name)
            {               
                case "MirrorMask":
                    try
                    {
                        // Enum.Parse accepts a member name as written by ToString, and also a
                        // numeric string. If it throws, the exception is only logged and
                        // mirrorMask keeps its previous value, so a bad attribute never aborts
                        // reading the element.
                        this.mirrorMask=(Layout.MirrorModes)System.Enum.Parse(typeof(Layout.MirrorModes),reader.Value);                        
                    }
                    catch(Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Layout,e.Message,e);
                    }
                    break;

		        case "Orientation":
                    try
                    {
                        // A value that does not parse is logged, and orientation stays at whatever
                        // it held before, usually the Reset default TopToBottom.
                        this.orientation=(LayoutOrientation)System.Enum.Parse(typeof(LayoutOrientation),reader.Value);                        
                    }
                    catch(Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Layout,e.Message,e);
                    }
                    break;
                    

                // Attributes not handled here go to the base class, so common stage attributes
                // still get read.
                default:
                    base.ReadAttribute(reader);
                    break;
            }
        }

        /// <summary>
        /// Schreibt die Attribute des OrientationLayouterDef als XML-Attribute in writer.
        /// </summary> 
        /// <param name="writer">
        /// XmlWriter, in den die Informationen als XML geschrieben werden.
        /// </param>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            // ToString writes the member name, which ReadAttribute parses back with Enum.Parse.
            writer.WriteAttributeString("MirrorMask",this.mirrorMask.ToString());
            writer.WriteAttributeString("Orientation",this.orientation.ToString());
        }        
    }

    /// <summary>
    /// Definiert einen OrganicEdgeRoutetr
    /// </summary>
    public class OrganicEdgeRouterDef : LayouterStageDef
    {
        #region members

        /// <summary>
        /// XML-Tag zum erstellen/lesen von Descriptoren in/aus XML
        /// </summary>
        public new const string XMLTAG = "OrganicEdgeRouterDef";

        /// <summary>
        /// Kantenzeug überlappt Knoten
        /// </summary>
        protected bool edgeNodeOverlapAllowed=true;

        /// <summary>
        /// minSrcDist
        /// </summary>
        protected double minimalDistance=10.0;

        /// <summary>
        /// Alle Kanten routen
        /// </summary>
        protected bool routingAll=true;

        /// <summary>
        /// Kanten mit Knicken routen
        /// </summary>
        protected bool usingBends=true;

        #endregion

        #region properties

        /// <summary>
        /// Ist Kantenzeug Knoten überlappend
        /// </summary>
        public bool EdgeNodeOverlapAllowed
        {
            get
            {
                return edgeNodeOverlapAllowed;
            }
            set
            {
                edgeNodeOverlapAllowed = value;
            }
        }

        /// <summary>
        /// Gets/Sets die minSrcDist
        /// </summary>
        public double MinimalDistance
        {
            get
            {
                return minimalDistance;
            }
            set
            {
                minimalDistance = value;
            }
        }

        /// <summary>
        /// Sets routingAll
        /// </summary>
        public bool RoutingAll
        {
            get
            {
                return routingAll;
            }
            set
            {
                routingAll = value;
            }
        }

        /// <summary>
        /// Sets usingBends
        /// </summary>
        public bool UsingBends 
        { 
            get
            {
                return usingBends;
            }
            set
            {
                usingBends = value;
            }
        }
        #endregion

        /// <summary>
        /// Übernimmt aStageDef.
        /// </summary>
        /// <param name="aStageDef"></param>
        public override void Set(LayouterStageDef aStageDef)
        {
            base.Set(aStageDef);
            // When the source is a different stage type, only the base settings are taken and the
            // four routing settings stay as they were.
            if (aStageDef is OrganicEdgeRouterDef)
            {
                OrganicEdgeRouterDef aOrganicEdgeRouterDef = (OrganicEdgeRouterDef)aStageDef;
                this.edgeNodeOverlapAllowed = aOrganicEdgeRouterDef.edgeNodeOverlapAllowed;
                this.minimalDistance = aOrganicEdgeRouterDef.minimalDistance;
                this.routingAll = aOrganicEdgeRouterDef.routingAll;
                this.usingBends = aOrganicEdgeRouterDef.usingBends;
            }
        }

        /// <summary>
        /// ResetDef.
        /// </summary>
        public override void Reset()
        {
            // These values equal the field initializers, so a reset object and a newly created one
            // hold the same settings.
            base.Reset();
            this.edgeNodeOverlapAllowed = true;
            this.minimalDistance = 10.0;
            this.routingAll=true;
            this.usingBends=true;
        }

        /// <summary>
        /// Erzeugt aus TorlafenBuffer aBuffer.
        /// </summary>
        /// <param name="aBuffer">TorlafenBuffer in den der Descriptor in binärer Form geschrieben wurde</param>
        public override void GetFromBuffer(AlfaBuffer aBuffer)
        {
            base.GetFromBuffer(aBuffer);
            // The read order must match PutIntoBuffer field for field: bool, double, bool, bool.
            // Swapping a bool and the double would misread all following bytes.
            this.edgeNodeOverlapAllowed = aBuffer.GetBoolean();
            this.minimalDistance = aBuffer.GetDouble();
            this.routingAll=aBuffer.GetBoolean();
            this.usingBends=aBuffer.GetBoolean();
        }

        /// <summary>
        /// Schreibt in den TorlafenBuffer aBuffer.
        /// </summary>
        /// <param name="aBuffer">TorlafenBuffer in der zu speichernde Informationen stehen</param>
        public override void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            base.PutIntoBuffer(aBuffer);
            // This sequence defines the binary layout that GetFromBuffer reads back.
            aBuffer.Put(this.edgeNodeOverlapAllowed);
            aBuffer.Put(this.minimalDistance);
            aBuffer.Put(this.routingAll); 
            aBuffer.Put(this.usingBends);
        }

        /// <summary>
        /// Liest die Attribute des OrganicEdgeRouterDef aus dem XmlReader reader.
        /// </summary>              
        /// <param name="reader">
        /// XmlReader, in dem ein OrganicEdgeRouterDef als XML-Element steht.
        /// </param>
        protected override void ReadAttribute(System.Xml.XmlReader reader)
        {
            switch (reader.Name)
            {
                case "EdgeNodeOverlapAllowed":
                    try
                    {
                        // XmlConvert.ToBoolean accepts "true", "false", "1" and "0", with
                        // surrounding whitespace. Anything else throws and leaves the field
                        // unchanged.
                        this.edgeNodeOverlapAllowed = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Layout, e.Message, e);
                    }
                    break;

                case "MinimalDistance":
                    try
                    {
                        // XmlConvert parses independent of the current culture, so "10.5" reads
                        // the same on any machine, and "INF" or "NaN" are accepted. On failure the
                        // previous distance is kept.
                        this.minimalDistance = System.Xml.XmlConvert.ToDouble(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Layout, e.Message, e);
                    }
                    break;

                case "RoutingAll":
                    try
                    {
                        this.routingAll = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Layout, e.Message, e);
                    }
                    break;

                case "UsingBends":
                    try
                    {
                        this.usingBends = System.Xml.XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Layout, e.Message, e);
                    }
                    break;

                // Unknown names fall through to the base reader, which handles the shared stage
                // attributes.
                default:
                    base.ReadAttribute(reader);
                    break;
            }
        }

        /// <summary>
        /// Schreibt die Attribute des OrganicEdgeRouterDef als XML-Attribute in writer.
        /// </summary> 
        /// <param name="writer">
        /// XmlWriter, in den die Informationen als XML geschrieben werden.
        /// </param>
        protected override void WriteAttributes(AlfaXmlWriter writer)
        {
            base.WriteAttributes(writer);
            // XmlConvert writes booleans as "true"/"false" and doubles in invariant form, matching
            // what ReadAttribute expects.
            writer.WriteAttributeString("EdgeNodeOverlapAllowed", System.Xml.XmlConvert.ToString(edgeNodeOverlapAllowed));
            writer.WriteAttributeString("MinimalDistance", System.Xml.XmlConvert.ToString(minimalDistance));
            writer.WriteAttributeString("RoutingAll", System.Xml.XmlConvert.ToString(routingAll));
            writer.WriteAttributeString("UsingBends", System.Xml.XmlConvert.ToString(usingBends));
        }
    }
}
