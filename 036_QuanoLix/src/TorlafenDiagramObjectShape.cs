/*
 * Defines the base diagram shape, which holds the appearance data every shape shares and turns it
 * into GDI+ drawing objects. That data covers colours, brush type and gradient definition, pen and
 * text attributes, opacity, anchoring, references, tooltip and navigation URL. Most drawing and
 * measuring helpers go through the draw state kept in `state`, which converts between logical and
 * device units and supplies the Graphics, so it must be set (constructor, State or SetParentState)
 * before those helpers run. Static and instance geometry helpers compute angles, distances,
 * anchored offsets and ray-cast point-in-polygon tests on logical points. Hit testing, drawing and
 * layout recalculation are virtual methods that do nothing or return false or empty here. The
 * shape persists itself as XML (attributes, then child elements) or into a binary buffer whose
 * write order the read side mirrors field by field.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections;
using Newtonsoft.Json;
using MibeNor;


namespace QuanoLix
{
    /// <summary>
    /// Base for concrete shapes: its hit-test, layout and draw members return false or empty or do
    /// nothing, so a derived class must override them for GetActiveReference, the active-area Rect
    /// and RenderHtml5Svg to produce anything useful.
    /// </summary>
    public class AlfaDiagramObjectShape : ICloneable, IAlfaDiagramObject, IAlfaXmlSerializable, IAlfaItemActiveArea
    {
        int id;
        /// <summary>
        /// objRef identifies the object the shape draws for; it is set through ObjRef or
        /// SetParentState and is never serialized here.
        /// </summary>
        protected AlfaReference objRef = AlfaReference.Empty;
        /// <summary>
        /// activeRef, when not empty, overrides objRef as the reference reported for clicks and
        /// semantic output; it is stored in the "ActiveRef" XML attribute.
        /// </summary>
        protected AlfaReference activeRef = AlfaReference.Empty;

        public const double Epsilon = 0.05;

        [JsonIgnore]
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        int objectId = 0;
        [JsonIgnore]
        public int ObjectId
        {
            get
            {
                return this.objectId;
            }
            set
            {
                this.objectId = value;
            }
        }

        /// <summary>
        /// Falls back to objRef while activeRef is empty, so callers get the object reference
        /// unless an explicit active one was set; the setter only writes activeRef and leaves
        /// objRef unchanged.
        /// </summary>
        [JsonIgnore]
        AlfaReference IAlfaItemActiveArea.Reference
        {
            get
            {
                if (this.activeRef.IsEmpty)
                {
                    return this.objRef;
                }
                return this.activeRef;
            }
            set
            {
                this.activeRef = value;
            }
        }

        /// <summary>
        /// Drawing state shared with the owning diagram; most helpers below read this field
        /// directly rather than the virtual State property, so an override of State does not change
        /// what they use.
        /// </summary>
        protected AlfaDiagramDrawState state;
        protected PenAttributes penAttr = null;
        protected TextAttributes textAttr = null;
        protected Color backColor = Color.White;
        protected Color disabledBackColor = Color.Empty;
        protected string designName = "";
        protected bool bSubmit = false;
        protected AnchorStyles anchor = AnchorStyles.Left | AnchorStyles.Top;
        protected bool bEnabled = true;
        protected string toolTip = "";
        protected bool bVisible = true;
        /// <summary>
        /// A pseudo reference is one whose class, instance and company ids are all -1, the triple
        /// that GetPseudoRef builds.
        /// </summary>
        public static bool IsPseudoRef(AlfaReference aRef)
        {
            return aRef.ClassId == -1 && aRef.InstanceId == -1 && aRef.CompanyId == -1;
        }
        public static AlfaReference GetPseudoRef()
        {
            return new AlfaReference(-1, -1, -1);
        }
        protected string navigationUrl = "";
        protected string objImage = "";
        protected DiagramShapeBackBrushType backBrushType = DiagramShapeBackBrushType.Solid;
        protected DiagramShapeBackBrushDef backBrushDef = null;
        protected double opacity = 1.0;
        protected string activeRefAlias = "";
        protected object genInfo = null;
        protected object tag;
        protected int maxTextLines = -1;

        [JsonIgnore]
        public int MaxTextLines
        {
            get
            {
                return maxTextLines;
            }
            set
            {
                maxTextLines = value;
            }
        }

        [JsonIgnore]
        public string ActiveRefAlias
        {
            get
            {
                return activeRefAlias;
            }
            set
            {
                activeRefAlias = value;
            }
        }

        [JsonIgnore]
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }
        [JsonIgnore]
        object IAlfaItemActiveArea.SystemTag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        [JsonIgnore]
        public string ObjImage
        {
            get
            {
                return this.objImage;
            }
            set
            {
                this.objImage = value;
            }
        }

        /// <summary>
        /// Gray-scale image attributes are shared by every shape and built lazily once; syncRoot
        /// guards creation and volatile makes the published instance visible to other threads.
        /// </summary>
        private static volatile ImageAttributes grayScaleAttr = null;
        private static volatile ColorMatrix grayScaleMatrix = null;
        private static object syncRoot = new object();

        [JsonIgnore]
        protected ImageAttributes GrayScaleAttr
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once built, and the
                // second test inside the lock stops two racing threads from both building.
                // CreateGrayScaleMatrix fills both static fields, so either getter initialises the
                // other.
                if (grayScaleAttr == null)
                {
                    lock (syncRoot)
                    {
                        if (grayScaleAttr == null)
                            CreateGrayScaleMatrix();
                    }
                }
                return grayScaleAttr;
            }
        }
        [JsonIgnore]
        protected ColorMatrix GrayScaleMatrix
        {
            get
            {
                if (grayScaleMatrix == null)
                {
                    lock (syncRoot)
                    {
                        if (grayScaleMatrix == null)
                            CreateGrayScaleMatrix();
                    }
                }
                return grayScaleMatrix;
            }
        }
        /// <summary>
        /// Each matrix row multiplies an input channel, so every output of red, green and blue
        /// becomes 0.5R + 0.5G + 0.5B while alpha passes through unchanged. GDI+ clamps the result,
        /// so for example RGB(100, 50, 30) becomes a gray of 90.
        /// </summary>
        private static void CreateGrayScaleMatrix()
        {
            grayScaleAttr = new ImageAttributes();
            grayScaleMatrix = new ColorMatrix(new float[][]
			{
				new float[] {0.5F, 0.5F, 0.5F, 0, 0},
				new float[] {0.5F, 0.5F, 0.5F, 0, 0},
				new float[] {0.5F, 0.5F, 0.5F, 0, 0},
				new float[] {0, 0, 0, 1, 0},
				new float[] {0, 0, 0, 0, 1}
			}); grayScaleAttr.SetColorMatrix(grayScaleMatrix);
        }


        [JsonIgnore]
        public object GenInfo
        {
            get
            {
                return this.genInfo;
            }
            set
            {
                this.genInfo = value;
            }
        }

        public virtual double Opacity
        {
            get
            {
                return this.opacity;
            }
            set
            {
                this.opacity = value;
            }
        }
        protected double parentOpacity = 1.0;
        [JsonIgnore]
        public double ParentOpacity
        {
            get
            {
                return this.parentOpacity;
            }
            set
            {
                this.parentOpacity = value;
            }
        }
        public DiagramShapeBackBrushType BackBrushType
        {
            get
            {
                return this.backBrushType;
            }
            set
            {
                this.backBrushType = value;
            }
        }

        public DiagramShapeBackBrushDef BackBrushDef
        {
            get
            {
                // Reading BackBrushDef creates a default definition when none exists.
                // WriteXmlElements and PutIntoBuffer test the field, so after such a read the
                // default def is written out as well.
                if (this.backBrushDef == null)
                {
                    this.backBrushDef = new DiagramShapeBackBrushDef();
                }
                return this.backBrushDef;
            }
            set
            {
                this.backBrushDef = value;
            }
        }

        [JsonIgnore]
        public bool Submit
        {
            get
            {
                return this.bSubmit;
            }
            set
            {
                this.bSubmit = value;
            }
        }

        public string ToolTip
        {
            get
            {
                return this.toolTip;
            }
            set
            {
                this.toolTip = value;
            }
        }

        public AlfaReference ActiveRef
        {
            get
            {
                return this.activeRef;
            }
            set
            {
                this.activeRef = value;
            }
        }

        [JsonIgnore]
        public bool Visible
        {
            get
            {
                return this.bVisible;
            }
            set
            {
                this.bVisible = value;
            }
        }

        #region ITorlafenDiagramObject interface
        /// <summary>
        /// The explicit interface members in this region return fixed values and ignore
        /// assignments, except Enabled, which shares bEnabled with the public Enabled property.
        /// </summary>
        [JsonIgnore]
        string IAlfaDiagramObject.ItemSource
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.Enabled
        {
            get
            {
                // Reads and writes bEnabled directly, bypassing the virtual public Enabled, so an
                // override of Enabled is not seen through the interface.
                return bEnabled;
            }
            set
            {
                bEnabled = value;
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanLeaveGroup
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanComeInGroup
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        [JsonIgnore]
        bool IAlfaDiagramObject.CanSelect
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        DiagramItemOperations IAlfaDiagramObject.ItemOperations
        {
            get
            {
                return DiagramItemOperations.Default;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanShow
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanNavigate
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanMove
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanResize
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanDelete
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanDetach
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanEdit
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanConfirmDelete
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.CanSetRights
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        [JsonIgnore]
        bool IAlfaDiagramObject.IsAggregate
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Forwards to the static GetColorList, which starts a fresh ColorCollection on every call.
        /// </summary>
        Color[] IAlfaDiagramObject.GetColorList(int count)
        {
            return GetColorList(count);
        }
        [JsonIgnore]
        IAlfaDiagramObject IAlfaDiagramObject.GroupOwner
        {
            get
            {
                return null;
            }
        }
        [JsonIgnore]
        string IAlfaDiagramObject.Parameters
        {
            get
            {
                return "";
            }
        }
        #endregion

        public string DesignName
        {
            get
            {
                return designName;
            }
            set
            {
                designName = value;
            }
        }

        /// <summary>
        /// Drawing state
        /// </summary>
        [JsonIgnore]
        public virtual AlfaDiagramDrawState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }
        /// <summary>
        /// Pen attributes
        /// </summary>
        public PenAttributes PenAttr
        {
            get
            {
                // Lazily creates default pen attributes. CreatePen() and ReadXmlElement go through
                // this property, so drawing a pen once makes penAttr non-null, and it is then
                // written by WriteXmlElements and PutIntoBuffer.
                if (penAttr == null)
                {
                    penAttr = new PenAttributes();
                }
                return penAttr;
            }
            set
            {
                penAttr = value;
            }
        }
        /// <summary>
        /// Text attributes
        /// </summary>
        public TextAttributes TextAttr
        {
            get
            {
                if (textAttr == null)
                {
                    // Lazily creates default text attributes. As with PenAttr, reading the
                    // property makes textAttr non-null, and from then on it is serialized.
                    textAttr = new TextAttributes();
                }
                return textAttr;
            }
            set
            {
                textAttr = value;
            }
        }

        /// <summary>
        /// Back color
        /// </summary>
        public Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                backColor = value;
            }
        }
        /// <summary>
        /// Back disabled color
        /// </summary>
        [JsonIgnore]
        public Color DisabledBackColor
        {
            get
            {
                return disabledBackColor;
            }
            set
            {
                disabledBackColor = value;
            }
        }

        /// <summary>
        /// Auto Anchor settings
        /// </summary>
        public AnchorStyles Anchor
        {
            get
            {
                return anchor;
            }
            set
            {
                anchor = value;
            }
        }
        [JsonIgnore]
        public virtual AlfaReference ObjRef
        {
            get
            {
                return objRef;
            }
            set
            {
                objRef = value;
            }
        }
        /// <summary>
        /// Project URL
        /// </summary>
        public string NavigationUrl
        {
            get
            {
                return navigationUrl;
            }
            set
            {
                navigationUrl = value;
            }
        }

        /// <summary>
        /// Takes the first count colours from a new ColorCollection, so repeated calls yield the
        /// same sequence. A count of 0 returns an empty array, and a negative count makes the array
        /// allocation throw.
        /// </summary>
        public static Color[] GetColorList(int count)
        {
            Color[] aColors = new Color[count];
            ColorCollection cc = new ColorCollection();
            for (int i = 0; i < count; i++)
            {
                aColors[i] = cc.NextColor();
            }
            return aColors;
        }

        /// <summary>
        /// Only the two explicit gradient types count as non-simple; Solid and the Auto gradient
        /// types, which derive their colours from backColor, are treated as simple.
        /// </summary>
        [JsonIgnore]
        public bool HasSimpleBackBrush
        {
            get
            {
                return (backBrushType != DiagramShapeBackBrushType.HorizontalGradient &&
                    backBrushType != DiagramShapeBackBrushType.VerticalGradient);
            }
        }

        /// <summary>
        /// Combines own and parent opacity, flips a negative product to positive and caps it at 1.
        /// For example 0.5 × 0.8 gives 0.4, −0.5 × 1 gives 0.5 and 2 × 1 gives 1.
        /// </summary>
        public double GetOpacity()
        {
            double result = opacity * parentOpacity;

            if (result < 0) result = Math.Abs(result);

            if (result > 1) result = 1;

            return result;

        }

        public virtual Color GetBackBrushColor()
        {
            // For simple and Auto brushes the back colour is the representative colour; an
            // explicit gradient reports its start colour, or Transparent when no def exists,
            // without creating one.
            if (HasSimpleBackBrush) return backColor;

            if (backBrushDef != null) return backBrushDef.StartColor;
            return Color.Transparent;
        }

        public virtual Color GetBorderColor()
        {
            // Reads the field rather than PenAttr, so asking for the border colour does not create
            // pen attributes.
            if (penAttr != null) return penAttr.Color;
            return Color.Transparent;
        }

        /// <summary>
        /// Goes through the virtual State and ObjRef setters, so derived shapes that override them
        /// can pass the state and reference on to their parts.
        /// </summary>
        public void SetParentState(AlfaDiagramDrawState aState, AlfaReference anObjRef)
        {
            State = aState;
            ObjRef = anObjRef;
        }

        /// <summary>
        /// Base shapes add no active areas and have no semantic area; derived shapes override these
        /// to expose clickable regions.
        /// </summary>
        public virtual void GetActiveAreas(ref Rectangle devClipRect,
            AlfaItemActiveAreaArray areas)
        {
        }
        public virtual AlfaItemActiveArea GetSemanticArea()
        {
            return null;
        }
        /// <summary>
        /// Finds the current active reference for the object
        /// </summary>
        /// <param name="point">Point to check at in logical units</param>
        /// <returns></returns>
        public virtual AlfaReference GetActiveReference(AlfaDPoint point)
        {
            // The base Contains always returns false, so this returns Empty unless a derived class
            // implements hit testing. On a hit, activeRef wins over objRef when set.
            if (Contains(point, true))
            {
                if (!activeRef.IsEmpty) return activeRef;
                return objRef;
            }
            return AlfaReference.Empty;
        }
        /// <summary>
        /// Reset object to default state
        /// </summary>
        protected virtual void Reset()
        {
            // Restores the defaults that WriteXmlAttributes omits, so absent attributes read back
            // as defaults. Design name, active reference, navigation URL, pen and text attributes
            // are not reset here and keep earlier values when their attribute or element is
            // missing.
            this.backColor = Color.White;
            this.anchor = AnchorStyles.Left | AnchorStyles.Top;
            this.toolTip = "";
            this.bSubmit = false;
            this.backBrushType = DiagramShapeBackBrushType.Solid;
            this.backBrushDef = null;
            this.opacity = 1.0;
            this.parentOpacity = 1.0;
            this.objImage = "";
        }

        #region IXmlSerializable interface
        /// <summary>
        /// A missing attribute leaves the current, usually just reset, value. A malformed colour,
        /// brush type or opacity is logged and ignored, while a bad Anchor or ActiveRef value is
        /// not caught and propagates out of ReadXml.
        /// </summary>
        protected virtual void ReadXmlAttributes(XmlReader reader)
        {
            // Attributes with defaults
            String sAttr;
            sAttr = reader.GetAttribute("BackColor");
            if (sAttr != null)
            {
                try
                {
                    backColor = ColorTranslator.FromHtml(sAttr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }//catch
            }
            sAttr = reader.GetAttribute("DesignName");
            if (sAttr != null)
            {
                designName = sAttr;
            }
            sAttr = reader.GetAttribute("Anchor");
            if (sAttr != null)
            {
                // Uses the enum's TypeDescriptor converter, the same one WriteXmlAttributes uses,
                // so flag combinations round-trip in the converter's comma-separated text form.
                anchor = (AnchorStyles)TypeDescriptor.GetConverter(anchor).ConvertFrom(sAttr);
            }
            sAttr = reader.GetAttribute("ToolTip");
            if (sAttr != null)
            {
                toolTip = sAttr;
            }
            sAttr = reader.GetAttribute("BackBrushType");
            if (sAttr != null)
            {
                try
                {
                    backBrushType = (DiagramShapeBackBrushType)Enum.Parse(typeof(DiagramShapeBackBrushType), sAttr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }//catch
            }
            sAttr = reader.GetAttribute("Opacity");
            if (sAttr != null)
            {
                try
                {
                    // XmlConvert parses culture-invariantly, matching XmlConvert.ToString on the
                    // write side, so "0.5" reads the same on any locale.
                    opacity = XmlConvert.ToDouble(sAttr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }//catch
            }
            sAttr = reader.GetAttribute("ActiveRef");
            if (sAttr != null)
            {
                ActiveRef = new AlfaReference(sAttr);
            }
            sAttr = reader.GetAttribute("NavigationUrl");
            if (sAttr != null)
            {
                NavigationUrl = sAttr;
            }
        }
        /// <summary>
        /// Writes only values that differ from the Reset defaults, except BackColor, which is
        /// written every time. ReadXmlAttributes plus Reset therefore restore the same state from a
        /// shorter element.
        /// </summary>
        protected virtual void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            writer.WriteAttributeString("BackColor", ColorTranslator.ToHtml(backColor));
            if (designName != null && designName != "")
            {
                writer.WriteAttributeString("DesignName", designName);
            }
            if (anchor != (AnchorStyles.Left | AnchorStyles.Top))
            {
                writer.WriteAttributeString("Anchor", TypeDescriptor.GetConverter(anchor).ConvertTo(anchor, typeof(string)) as string);
            }
            if (toolTip != "")
            {
                writer.WriteAttributeString("ToolTip", toolTip);
            }
            if (backBrushType != DiagramShapeBackBrushType.Solid)
            {
                writer.WriteAttributeString("BackBrushType", backBrushType.ToString());
            }
            if (opacity != 1.0)
            {
                writer.WriteAttributeString("Opacity", XmlConvert.ToString(opacity));
            }
            if (!AlfaReference.IsNullOrEmpty(ActiveRef))
            {
                writer.WriteAttributeString("ActiveRef", ActiveRef.ToString());
            }
            if (!string.IsNullOrEmpty(NavigationUrl))
            {
                writer.WriteAttributeString("NavigationUrl", NavigationUrl);
            }
        }
        /// <summary>
        /// Dispatches child elements by name to the attribute objects, which the properties create
        /// on demand; any other element name is ignored.
        /// </summary>
        protected virtual void ReadXmlElement(XmlReader reader)
        {
            if (reader.Name == "TextAttributes")
            {
                TextAttr.ReadXml(reader);
            }
            else if (reader.Name == "PenAttributes")
            {
                PenAttr.ReadXml(reader);
            }
            else if (reader.Name == "DiagramShapeBackBrushDef")
            {
                BackBrushDef.ReadXml(reader);
            }
        }
        protected virtual void WriteXmlElements(AlfaXmlWriter writer)
        {
            // Tests the fields rather than the lazy properties, so attribute objects that were
            // never created are not written as empty default elements.
            if (textAttr != null)
            { 
                textAttr.WriteXml(writer); 
            }
            
            if (penAttr != null) 
            { 
                penAttr.WriteXml(writer); 
            }
            
            if (backBrushDef != null) 
            {
                backBrushDef.WriteXml(writer);
            }
        }
        public void ReadXml(XmlReader reader)
        {
            ReadXml(reader, "Shape");
        }
        /// <summary>
        /// Expects the reader on the shape's start element, which names aTagName. When it returns,
        /// the reader is left on the matching end tag, or on the start tag itself for an empty
        /// element.
        /// </summary>
        public void ReadXml(XmlReader reader, string aTagName)
        {
            // Resets before reading so that values from an earlier load do not survive when this
            // XML omits them.
            Reset();

            ReadXmlAttributes(reader);

            // A self-closing element has no children or end tag, so looping on Read would run past
            // it into the parent's content.
            if (reader.IsEmptyElement) return;

            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            // The first pass sees the shape's own start element; its name matches
                            // none of the child names in ReadXmlElement, so it is skipped.
                            ReadXmlElement(reader);
                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            // Only the end tag named aTagName stops the walk; end tags of child
                            // elements fall through and reading continues.
                            if (reader.Name == aTagName) return;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }//switch
            } while (reader.Read());
        }
        public void WriteXml(AlfaXmlWriter writer)
        {
            WriteXml(writer, "Shape");
        }
        public void WriteXml(AlfaXmlWriter writer, string aTagName)
        {
            // Attributes must be written before any child element, since an XML writer cannot add
            // attributes to an element after content has started.
            writer.WriteStartElement(aTagName);

            WriteXmlAttributes(writer);
            WriteXmlElements(writer);

            writer.WriteEndElement();
        }
        #endregion

        #region ICloneable interface
        /// <summary>
        /// The copy constructor shares pen, text and brush-def objects with the source, and
        /// CloneObjects then replaces them with copies so that editing the clone does not affect
        /// the original. Derived types override Clone to construct their own type.
        /// </summary>
        public virtual object Clone()
        {
            AlfaDiagramObjectShape res = new AlfaDiagramObjectShape(this);
            res.CloneObjects();
            return res;
        }
        #endregion

        /// <summary>
        /// Virtual function to clone low-level objects
        /// </summary>
        protected virtual void CloneObjects()
        {
            // Runs on the new instance after the copy constructor, so only the clone's references
            // are replaced; null attributes stay null.
            if (penAttr != null) penAttr = (PenAttributes)penAttr.Clone();
            if (textAttr != null) textAttr = (TextAttributes)textAttr.Clone();
            if (backBrushDef != null) backBrushDef = (DiagramShapeBackBrushDef)backBrushDef.Clone();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AlfaDiagramObjectShape()
        {
        }
        /// <summary>
        /// Constructor with a parameter
        /// </summary>
        public AlfaDiagramObjectShape(AlfaDiagramDrawState aState)
        {
            state = aState;
        }

        /// <summary>
        /// The copy constructor
        /// </summary>
        /// <param name="aShape"></param>
        public AlfaDiagramObjectShape(AlfaDiagramObjectShape aShape)
        {
            // Copies reference-type attributes by reference, leaving CloneObjects to separate
            // them. activeRef, activeRefAlias, disabledBackColor, tag, genInfo, maxTextLines, id
            // and objectId are not copied and keep their defaults.
            state = aShape.state;
            penAttr = aShape.penAttr;
            textAttr = aShape.textAttr;
            bEnabled = aShape.bEnabled;
            backColor = aShape.backColor;
            objRef = aShape.objRef;
            designName = aShape.designName;
            anchor = aShape.anchor;
            opacity = aShape.opacity;
            parentOpacity = aShape.parentOpacity;
            backBrushType = aShape.backBrushType;
            backBrushDef = aShape.backBrushDef;
            toolTip = aShape.toolTip;
            bSubmit = aShape.bSubmit;
            bVisible = aShape.bVisible;
            navigationUrl = aShape.navigationUrl;
            objImage = aShape.objImage;
        }
        /// <summary>
        /// To string representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The base shape has no text form and returns an empty string.
            return "";
        }
        /// <summary>
        /// Call for pen inflation calculation
        /// </summary>
        protected double PenInflation()
        {
            return PenInflation(penAttr);
        }
        /// <summary>
        /// Call for pen inflation calculation
        /// </summary>
        protected double PenInflation(PenAttributes aPenAttr)
        {
            // Half of the pen width, with the width taken as points and converted to millimetres
            // through 25.4 / 72. For example a width of 2 gives 2 × 25.4 / 72 / 2 ≈ 0.353. It
            // falls back to 0.5 when there is no state, no pen, or a width of zero or less.
            double	inflation = 0.5;
            if (state != null && aPenAttr != null)
            {
                if (aPenAttr.Width > 0)
                {
                    inflation = ((double)(aPenAttr.Width) * 25.4) / 72.0 / 2.0;
                }
                else
                {
                    inflation = 0.5;
                }
            }
            return inflation;
        }

        /// <summary>
        /// The angle in radians between line and horizontal direction 
        /// </summary>
        /// <param name="p1">Start point</param>
        /// <param name="p2">End point</param>
        /// <returns></returns>
        public double LineAngle(ref AlfaDPoint p1, ref AlfaDPoint p2)
        {
            // Angle of p1→p2 in [0, 2π), counter-clockwise as seen on screen with Y growing
            // downward. For example, with p1 = (0,0) and p2 = (1,−1) (up and right) the result is
            // π/4; p2 = (1,1) gives 7π/4, and straight down gives 1.5π.
            double dy = p2.Y - p1.Y;
            double dx = p2.X - p1.X;

            if (p2.Y == p1.Y)
            {
                // Equal points take this branch and return π, because the X test is not strictly
                // greater.
                if (p2.X > p1.X) return 0;
                else return Math.PI;
            }
            if (p2.X == p1.X)
            {
                if (p2.Y > p1.Y)
                {
                    return Math.PI * 1.5;
                }
                else return Math.PI / 2;
            }

            // Absolute deltas keep Atan in [0, π/2); the quadrant tests below then place the
            // angle.
            if (dy < 0) dy = (-1.0) * dy;
            if (dx < 0) dx = (-1.0) * dx;

            double res = Math.Atan(dy / dx);

            // Right of p1 and above it on screen is the first quadrant; right and below mirrors
            // the angle to 2π − res. On the left side the angle becomes π − res above and π + res
            // below.
            if (p2.X > p1.X)
            {
                if (p2.Y < p1.Y)
                {
                    return res;
                }
                return 2 * Math.PI - res;
            }
            //p2.X<p1.X
            if (p2.Y < p1.Y)
            {
                return Math.PI - res;
            }
            //p2.Y>p1.Y
            return Math.PI + res;

        }
        /// <summary>
        /// Calculates new point specified by start point, angle and distance to new point
        /// </summary>
        /// <param name="length"></param>
        /// <param name="angle"></param>
        /// <param name="p1"></param>
        /// <returns></returns>
        public AlfaDPoint GetLinePoint(double length, double angle, AlfaDPoint p1)
        {
            // Inverse of LineAngle's convention: Y is subtracted so that positive angles point up
            // on screen. Length 10 at π/2 from (5,5) gives (5,−5).
            return new AlfaDPoint(p1.X + length * Math.Cos(angle),
                p1.Y - length * Math.Sin(angle));
        }
        public double To2PiInterval(double angle)
        {
            // Wraps by whole turns toward the range: −1 becomes −1 + 2π ≈ 5.283 and 7 becomes 7 −
            // 2π ≈ 0.717. Exactly 0 and exactly 2π are both left as they are.
            double doubl_pi = 2 * Math.PI;
            int sign = 1;
            if (angle < 0) sign = -1;
            while (true)
            {
                if (angle >= 0 && angle <= doubl_pi) break;
                angle = angle - sign * doubl_pi;
            }
            return angle;
        }

        /// <summary>
        /// Takes the first-quadrant angle from the two distances and mirrors it into the quadrant
        /// that lastAngle lies in. For example dist = 1 and ortoDist = 1 give π/4, and with
        /// lastAngle = 2 (between π/2 and π) the result is 3π/4. A dist of zero gives π/2 before
        /// mirroring.
        /// </summary>
        public double RealAngle(double dist, double ortoDist, double lastAngle)
        {
            double resAngle;

            if (dist == 0)
            {
                resAngle = Math.PI / 2;
            }
            else
            {
                resAngle = Math.Atan(ortoDist / dist);
            }

            lastAngle = To2PiInterval(lastAngle);

            if (lastAngle >= Math.PI / 2 && lastAngle < Math.PI)
            {
                resAngle = Math.PI - resAngle;
            }
            else
            {
                if (lastAngle >= Math.PI && lastAngle < 3 * Math.PI / 2)
                {
                    resAngle = Math.PI + resAngle;
                }
                else
                {
                    if (lastAngle >= 3 * Math.PI / 2 && lastAngle < 2 * Math.PI)
                    {
                        resAngle = 2 * Math.PI - resAngle;
                    }
                }
            }

            return To2PiInterval(resAngle);
        }

        /// <summary>
        /// Multiplies by π/180, so 90 becomes π/2.
        /// </summary>
        public double DegreesToRadians(double angle)
        {
            return angle * Math.PI / 180.0;
        }

        /// <summary>
        /// Euclidean distance between the two points; order does not matter.
        /// </summary>
        public double SegmentLength(AlfaDPoint start, AlfaDPoint end)
        {
            return Math.Sqrt((start.X - end.X) * (start.X - end.X) + (start.Y - end.Y) * (start.Y - end.Y));
        }

        public double DistanceToLine(ref AlfaDPoint lineStart, ref AlfaDPoint lineEnd, ref AlfaDPoint point)
        {
            // Coefficients of the implicit line a·x + b·y + c = 0 through both points. For
            // (0,0)→(10,0), a = 0, b = 10 and c = 0, so the point (3,4) lies |40| / 10 = 4 away.
            double a = lineStart.Y - lineEnd.Y;
            double b = lineEnd.X - lineStart.X;
            double c = lineStart.X * lineEnd.Y - lineStart.Y * lineEnd.X;

            // When both points coincide there is no line direction, so the distance to the start
            // point is returned instead.
            if (a == 0 && b == 0)
            {
                return (Math.Sqrt((lineStart.Y - point.Y) * (lineStart.Y - point.Y) + (lineStart.X - point.X) * (lineStart.X - point.X)));
            }

            return Math.Abs((a * point.X + b * point.Y + c) / (Math.Sqrt(a * a + b * b)));

        }

        public double DistanceToLine(ref AlfaDPoint lineStart, ref AlfaDPoint lineEnd, ref AlfaDPoint point, ref Boolean inSegment)
        {
            // inSegment reports whether the point's perpendicular foot falls between the
            // endpoints; it stays false for a zero-length segment.
            inSegment = false;
            if (lineStart != lineEnd)
            {
                if (point == lineStart || point == lineEnd)
                {
                    inSegment = true;
                    return 0;
                }

                // Angles are measured relative to the segment's own direction, so the test below
                // works whatever way the segment points.
                double zeroangle = LineAngle(ref lineStart, ref lineEnd);
                double pnt1Angl = LineAngle(ref lineStart, ref point);
                double pnt2Angl = LineAngle(ref point, ref lineEnd);

                pnt1Angl = To2PiInterval(pnt1Angl - zeroangle);
                pnt2Angl = To2PiInterval(pnt2Angl - zeroangle);

                // The start→point and point→end directions must both lie within ±π/2 of the
                // segment direction. That holds only when the projection lies between the two
                // endpoints; beyond either end, one of the two directions turns back by more than
                // π/2.
                if (pnt1Angl <= Math.PI / 2 || pnt1Angl >= (3 * Math.PI / 2))
                {
                    if (pnt2Angl <= Math.PI / 2 || pnt2Angl >= (3 * Math.PI / 2))
                    {
                        inSegment = true;
                    }
                }
            }
            // The returned distance is always to the infinite line, even when inSegment is false.
            return DistanceToLine(ref lineStart, ref lineEnd, ref point);
        }

        /// <summary>
        /// Ray-casting test: counts edges crossed by a horizontal ray running left from the point,
        /// and returns Border as soon as the point lies on an edge or vertex. The closing edge from
        /// the last vertex back to the first is included.
        /// </summary>
        public static AlfaPointPosition GetPointPosition(AlfaDPoint[] polyPoints, AlfaDPoint point)
        {
            int p = 0;
            int np = polyPoints.Length;
            AlfaPointPosition result = AlfaPointPosition.Out;
            // Needs at least three vertices: the walk reads index 2 before its first wrap-around
            // check, so a shorter array makes the indexer throw.
            AlfaDPoint v0 = polyPoints[p++];
            AlfaDPoint v1 = polyPoints[p++];


            for (int i = 0; i < np; ++i)
            {
                // Saves the edge's end vertex before any swap, so the next edge starts from the
                // right vertex even after v0 and v1 were exchanged.
                AlfaDPoint v_prev = v1;
                if (v0.Y != v1.Y)
                {
                    // Orders the edge bottom-to-top by Y so the half-open test below needs only
                    // one form.
                    if (v0.Y > v1.Y)
                    {
                        AlfaDPoint sw = v0;
                        v0 = v1;
                        v1 = sw;
                    }
                    //v0 ниже v1
                    if ((v0.Y <= point.Y) && (point.Y < v1.Y)) //пересекает ли луч по х ребро
                    {
                        // The half-open Y range counts a vertex shared by two edges only once. The
                        // X test cheaply skips edges that lie wholly to the right of the point and
                        // so cannot cross a leftward ray.
                        if ((v0.X <= point.X) || (v1.X <= point.X))
                        {
                            double dx = v1.X - v0.X; double dy = v1.Y - v0.Y;
                            // X of the edge at the point's height. For example, on edge
                            // (0,0)→(4,8) at Y = 2 this gives x0 = 0 + 2 × 4 / 8 = 1.
                            double x0 = v0.X + (point.Y - v0.Y) * dx / dy;
                            if (x0 < point.X)
                            {
                                // Each crossing to the left toggles the result with Inside, so it
                                // flips once per crossing.
                                result ^= AlfaPointPosition.Inside;
                            }
                            else
                            {
                                if (x0 == point.X)
                                    return AlfaPointPosition.Border;
                            }
                        }
                    }
                    else
                    {
                        // The half-open range excludes the upper vertex, so a point sitting
                        // exactly on it is caught here as Border.
                        if ((v1.Y == point.Y) && (v1.X == point.X))
                            return AlfaPointPosition.Border;
                    }
                }
                else
                {
                    // Horizontal edges never count as crossings; they only matter when the point
                    // lies on them, which is Border.
                    if (point.Y == v0.Y)
                        if (((v0.X <= point.X) && (point.X <= v1.X)) ||
                            ((v1.X <= point.X) && (point.X <= v0.X)))
                            return AlfaPointPosition.Border;

                }
                // Advances to the next edge and wraps p to 0, so after np iterations every edge,
                // including the closing one, has been visited once.
                v0 = v_prev;
                v1 = polyPoints[p++];
                if (p == np) p = 0;

            }
            return result;
        }

        /// <summary>
        /// Same ray-casting test as the array overload, over a TorlafenDPointArray. It has the same
        /// two-vertex minimum and the same edge walk, so the two must change together.
        /// </summary>
        public static AlfaPointPosition GetPointPosition(AlfaDPointArray polyPoints, AlfaDPoint point)
        {
            int p = 0;
            int np = polyPoints.Count;
            AlfaPointPosition result = AlfaPointPosition.Out;
            // Reads through the collection's Count and indexer; like the array version, it reads
            // index 2 before wrapping, so it needs three or more points.
            AlfaDPoint v0 = polyPoints[p++];
            AlfaDPoint v1 = polyPoints[p++];


            for (int i = 0; i < np; ++i)
            {
                AlfaDPoint v_prev = v1;
                if (v0.Y != v1.Y)
                {
                    if (v0.Y > v1.Y)
                    {
                        AlfaDPoint sw = v0;
                        v0 = v1;
                        v1 = sw;
                    }
                    //v0 ниже v1
                    if ((v0.Y <= point.Y) && (point.Y < v1.Y)) //пересекает ли луч по х ребро
                    {
                        if ((v0.X <= point.X) || (v1.X <= point.X))
                        {
                            double dx = v1.X - v0.X; double dy = v1.Y - v0.Y;
                            double x0 = v0.X + (point.Y - v0.Y) * dx / dy;
                            if (x0 < point.X)
                            {
                                result ^= AlfaPointPosition.Inside;
                            }
                            else
                            {
                                if (x0 == point.X)
                                    return AlfaPointPosition.Border;
                            }
                        }
                    }
                    else
                    {
                        if ((v1.Y == point.Y) && (v1.X == point.X))
                            return AlfaPointPosition.Border;
                    }
                }
                else
                {
                    if (point.Y == v0.Y)
                        if (((v0.X <= point.X) && (point.X <= v1.X)) ||
                            ((v1.X <= point.X) && (point.X <= v0.X)))
                            return AlfaPointPosition.Border;

                }
                v0 = v_prev;
                v1 = polyPoints[p++];
                if (p == np) p = 0;

            }
            return result;
        }

        /// <summary>
        /// Walks the same edges as GetPointPosition but returns the 0-based index of the edge
        /// holding the point; edge k runs from vertex k to vertex k+1, and the last edge closes
        /// back to vertex 0.
        /// </summary>
        public static int GetSegmentIndex(AlfaDPointArray polyPoints, AlfaDPoint point)
        {
            int p = 0;
            int segindex = 0;
            int np = polyPoints.Count;
            AlfaPointPosition result = AlfaPointPosition.Out;
            AlfaDPoint v0 = polyPoints[p++];
            AlfaDPoint v1 = polyPoints[p++];


            for (int i = 0; i < np; ++i)
            {
                AlfaDPoint v_prev = v1;
                if (v0.Y != v1.Y)
                {
                    if (v0.Y > v1.Y)
                    {
                        AlfaDPoint sw = v0;
                        v0 = v1;
                        v1 = sw;
                    }
                    //v0 ниже v1
                    if ((v0.Y <= point.Y) && (point.Y < v1.Y)) //пересекает ли луч по х ребро
                    {
                        if ((v0.X <= point.X) || (v1.X <= point.X))
                        {
                            double dx = v1.X - v0.X; double dy = v1.Y - v0.Y;
                            double x0 = v0.X + (point.Y - v0.Y) * dx / dy;
                            if (x0 < point.X)
                            {
                                result ^= AlfaPointPosition.Inside;
                            }
                            else
                            {
                                if (x0 == point.X)
                                    return segindex;
                            }
                        }
                    }
                    else
                    {
                        if ((v1.Y == point.Y) && (v1.X == point.X))
                            return segindex;
                    }
                }
                else
                {
                    if (point.Y == v0.Y)
                        if (((v0.X <= point.X) && (point.X <= v1.X)) ||
                            ((v1.X <= point.X) && (point.X <= v0.X)))
                            return segindex;

                }
                v0 = v_prev;
                v1 = polyPoints[p++];
                // Counted only after the edge has been tested, so the value returned inside the
                // loop is the edge just examined.
                segindex++;
                if (p == np) p = 0;

            }
            // Reaching here means no edge held the point; segindex becomes −1 unless the parity
            // result equals Border.
            if (result != AlfaPointPosition.Border) segindex = -1;
            return segindex;
        }




        /// <summary>
        /// Moves or stretches a rectangle by the diagram's size change according to anchoring. With
        /// Left and Right both set the right edge grows by the width change; with Right alone the
        /// rectangle moves by it; with neither it moves by half, truncated to an integer. Top and
        /// Bottom follow the same rules for height.
        /// </summary>
        public AlfaDRect GetOffsetRectangle(ref AlfaDRect aRect, ref AlfaDSize offsetSize, AnchorStyles anAnchor)
        {
            AlfaDRect res = aRect;

            Boolean bLeft = ((anAnchor & AnchorStyles.Left) != 0);
            Boolean bRigth = ((anAnchor & AnchorStyles.Right) != 0);
            double offset = offsetSize.Width;

            if (bRigth)
            {
                if (bLeft)
                {
                    res.Right += offset;
                }
                else
                {
                    res.X += offset;
                }
            }
            else
            {
                if (!bLeft)
                {
                    // The half offset is truncated toward zero: a width change of 7 moves X by 3,
                    // and −7 moves it by −3.
                    res.X += (int)(offset / 2);
                }

            }
            Boolean bTop = ((anAnchor & AnchorStyles.Top) != 0);
            Boolean bBottom = ((anAnchor & AnchorStyles.Bottom) != 0);
            offset = offsetSize.Height;

            if (bBottom)
            {
                if (bTop)
                {
                    res.Bottom += offset;
                }
                else
                {
                    res.Y += offset;
                }
            }
            else
            {
                if (!bTop)
                {
                    // Same truncated centring for the vertical axis: a height change of 5 moves Y
                    // by 2.
                    res.Y += (int)(offset / 2);
                }
            }
            return res;
        }

        /// <summary>
        /// Shares bEnabled with the explicit IAlfaDiagramObject.Enabled; disabled shapes get gray
        /// pens and text and light-gray or custom disabled fills.
        /// </summary>
        [JsonIgnore]
        public virtual bool Enabled
        {
            get
            {
                return bEnabled;
            }
            set
            {
                bEnabled = value;
            }
        }

        //--------------------------------------
        // Pen methods
        //--------------------------------------

        protected Pen CreatePen(PenAttributes aPenAttr)
        {
            // With a state the pen is created by it; without one, the attributes build the pen
            // themselves.
            if (state != null)
            {
                return state.CreatePen(aPenAttr);
            }
            return aPenAttr.CreatePen();
        }

        protected Pen CreateDisablePen(PenAttributes aPenAttr)
        {
            // Same pen geometry as the attributes, but with the colour forced to gray.
            Pen res = CreatePen(aPenAttr);
            res.Color = Color.Gray;
            return res;
        }

        /// <summary>
        /// Disabled shapes use a gray pen unless the pen is transparent, so a hidden border stays
        /// hidden. The caller owns the returned Pen and must dispose it.
        /// </summary>
        public virtual Pen CreatePen()
        {
            Pen res = null;
            if (bEnabled)
            {
                res = CreatePen(PenAttr);
            }
            else
            {
                if (PenAttr.IsTransparent)
                {
                    res = CreatePen(PenAttr);
                }
                else
                {
                    res = CreateDisablePen(PenAttr);
                }
            }

            // Applies effective opacity as the pen's alpha; the test skips the colour rebuild at
            // full opacity.
            if (GetOpacity() != 1.0)
            {
                res.Color = GetAlphaColor(res.Color);
            }
            return res;
        }

        public virtual Pen CreateSolidPen()
        {
            // Keeps colour, width and the disabled and opacity handling of CreatePen but forces a
            // solid dash style.
            Pen res = CreatePen();
            res.DashStyle = DashStyle.Solid;
            return res;
        }

        /// <summary>
        /// Shadows are not stroked: the pen is fully transparent.
        /// </summary>
        public Pen CreateShadowPen()
        {
            return new Pen(Color.Transparent);
        }

        /// <summary>
        /// Empty and Transparent are returned untouched so that "no colour" markers keep their
        /// meaning.
        /// </summary>
        public Color GetAlphaColor(Color aColor)
        {
            if (aColor == Color.Empty || aColor == Color.Transparent)
            {
                return aColor;
            }
            int aVal = 255;
            double opacity = GetOpacity();
            if (opacity != 1.0)
            {
                double b;
                double opa = Math.Abs(opacity);
                // The fractional part of the effective opacity becomes alpha: 0.4 gives (int)(0.4
                // × 255) = 102. Full opacity skips this step and keeps 255.
                b = opa - Math.Truncate(opa);
                aVal = (int)(b * 255);
            }
            return Color.FromArgb(aVal, aColor);
        }

        /// <summary>
        /// Explicit gradients switch to their Auto variants, so CreateBrush(rect) rebuilds the
        /// gradient from the new back colour instead of keeping the stored def.
        /// </summary>
        public void EnforceBackColor(Color aColor)
        {
            backColor = aColor;
            switch (backBrushType)
            {
                case DiagramShapeBackBrushType.HorizontalGradient:
                    {
                        backBrushType = DiagramShapeBackBrushType.AutoHorizontalGradient;
                        break;
                    }
                case DiagramShapeBackBrushType.VerticalGradient:
                    {
                        backBrushType = DiagramShapeBackBrushType.AutoVerticalGradient;
                        break;
                    }
            }
        }

        public virtual Brush CreateBrush()
        {
            // Solid brush in the back colour, with the disabled and opacity rules of
            // CreateBrush(Color) applied.
            return CreateBrush(backColor);
        }

        public virtual Brush CreateBrush(Color aColor)
        {
            Color actColor = aColor;
            // Empty and Transparent keep their value when disabled, so shapes without a fill stay
            // unfilled. Otherwise the disabled colour is used, or LightGray when no disabled
            // colour is set.
            if (!bEnabled && aColor != Color.Empty && aColor != Color.Transparent)
            {
                if (disabledBackColor == Color.Empty)
                {
                    actColor = Color.LightGray;
                }
                else
                {
                    actColor = disabledBackColor;
                }
            }
            if (GetOpacity() != 1.0)
            {
                actColor = GetAlphaColor(actColor);
            }
            return new SolidBrush(actColor);
        }

        /// <summary>
        /// Create grdient brush from backBrushDef
        /// </summary>
        /// <param name="rect">Logical rectangle inside which the brush is created</param>
        /// <returns></returns>
        public Brush CreateBrush(AlfaDRect rect)
        {
            // Solid fills need no geometry. Every other type uses state for device conversion, so
            // state must be set before calling with a non-solid type.
            if (backBrushType == DiagramShapeBackBrushType.Solid)
            {
                return CreateBrush();
            }
            Rectangle rc = state.ToDevRect(rect);
            DiagramShapeBackBrushDef bDef = backBrushDef;
            // A disabled shape ignores its gradient colours and asks the state for a gradient of
            // the same type based on the disabled colour, or LightGray.
            if (!bEnabled)
            {
                Color aColor = disabledBackColor;
                if (aColor == Color.Empty)
                {
                    aColor = Color.LightGray;
                }
                bDef = state.GetBackBrushDef(backBrushType, aColor);
            }
            else
            {
                // Auto gradients are derived from backColor by the state; with no usable back
                // colour there is no def, and the plain brush path below is taken.
                if (backBrushType == DiagramShapeBackBrushType.AutoHorizontalGradient ||
                    backBrushType == DiagramShapeBackBrushType.AutoVerticalGradient)
                {
                    if (backColor == Color.Transparent || backColor == Color.Empty)
                    {
                        bDef = null;
                    }
                    else
                    {
                        bDef = state.GetBackBrushDef(backBrushType, backColor);
                    }
                }
            }
            if (bDef == null)
            {
                return CreateBrush();
            }
            // When the state asks for solid colours, the gradient's middle colour is used as a
            // flat fill.
            if (state.SolidColors)
            {
                return CreateBrush(bDef.MiddleColor);
            }
            return CreateLinearGradientBrush(backBrushType, bDef, rc);
        }

        /// <summary>
        /// Builds a brush that spans the target rectangle along one axis from a one-pixel strip and
        /// tiles that strip across the shape.
        /// </summary>
        public Brush CreateLinearGradientBrush(DiagramShapeBackBrushType aType,
            DiagramShapeBackBrushDef aDef, Rectangle rc)
        {
            LinearGradientMode mode = LinearGradientMode.Vertical;
            WrapMode wm = WrapMode.TileFlipY;
            // Unit strip: for horizontal types its width becomes the device width of rc, and for
            // vertical types the device height. Other types keep a width of 1 and the vertical
            // defaults.
            Rectangle gradRect = new Rectangle(0, 0, 1, 1);
            switch (aType)
            {
                case DiagramShapeBackBrushType.HorizontalGradient:
                case DiagramShapeBackBrushType.AutoHorizontalGradient:
                    {
                        mode = LinearGradientMode.Horizontal;
                        wm = WrapMode.TileFlipX;
                        gradRect.Width = rc.Width;
                        break;
                    }
                case DiagramShapeBackBrushType.VerticalGradient:
                case DiagramShapeBackBrushType.AutoVerticalGradient:
                    {
                        // Vertical gradients are built horizontally and then rotated by 90 degrees
                        // below, so both cases share one strip layout.
                        mode = LinearGradientMode.Horizontal;
                        wm = WrapMode.TileFlipX;
                        gradRect.Width = rc.Height;
                        break;
                    }
            }
            // GDI+ cannot build a LinearGradientBrush over a zero-width rectangle, so an empty
            // target gets a transparent brush.
            if (gradRect.Width == 0 || gradRect.Height == 0)
            {
                return new SolidBrush(Color.Transparent);
            }
            LinearGradientBrush lb = new LinearGradientBrush(gradRect, GetAlphaColor(aDef.StartColor),
                GetAlphaColor(aDef.EndColor), mode);
            if (aType == DiagramShapeBackBrushType.VerticalGradient ||
                aType == DiagramShapeBackBrushType.AutoVerticalGradient)
            {
                // Transforms are prepended, so points are rotated first and then moved. A strip
                // point (x, 0) becomes (0, x + rc.Top), so the gradient runs down from rc.Top over
                // rc.Height pixels.
                lb.TranslateTransform(0, rc.Top);
                lb.RotateTransform(90);
            }
            else
            {
                lb.TranslateTransform(rc.Left, 0);
            }
            lb.WrapMode = wm;
            // Three stops: start at 0, middle at the def's Ratio and end at 1, each passed through
            // GetAlphaColor so the gradient honours opacity.
            ColorBlend cb = new ColorBlend(3);
            cb.Colors[0] = GetAlphaColor(aDef.StartColor);
            cb.Positions[0] = 0.0f;
            cb.Colors[1] = GetAlphaColor(aDef.MiddleColor);
            cb.Positions[1] = aDef.Ratio;
            cb.Colors[2] = GetAlphaColor(aDef.EndColor);
            cb.Positions[2] = 1.0f;
            lb.InterpolationColors = cb;
            return lb;
        }

        public Brush CreateTransparentBrush()
        {
            return new SolidBrush(Color.Transparent);
        }
        public Brush CreateSimpleShadowBrush()
        {
            return new SolidBrush(Color.DimGray);
        }

        /// <summary>
        /// An unfilled shape yields a brush of its own Empty or Transparent colour, so no shadow
        /// shows.
        /// </summary>
        public Brush CreateShadowBrush(GraphicsPath aPath)
        {
            if (backColor == Color.Empty || backColor == Color.Transparent)
            {
                return new SolidBrush(backColor);
            }

            PathGradientBrush pathBr = new PathGradientBrush(aPath);
            pathBr.WrapMode = WrapMode.Clamp;
            // For a path gradient, position 0 is the path boundary and 1 is its centre, so the
            // shadow fades from transparent at the edge to semi-opaque DimGray (alpha 180) within
            // the outer tenth.
            ColorBlend ShadowColors = new ColorBlend(3);
            ShadowColors.Colors = new Color[3] { Color.Transparent, Color.FromArgb(180, Color.DimGray), Color.FromArgb(180, Color.DimGray) };
            ShadowColors.Positions = new float[3] { 0, 0.1f, 1 };
            pathBr.InterpolationColors = ShadowColors;
            return pathBr;
        }

        public virtual Brush CreateTextBrush(TextAttributes textAttr)
        {
            // The parameter hides the textAttr field, so the colour comes from the attributes
            // passed in; disabled text is gray and opacity is applied afterwards.
            Color aColor = textAttr.Color;
            if (!bEnabled)
            {
                aColor = Color.Gray;
            }
            if (GetOpacity() != 1.0)
            {
                aColor = GetAlphaColor(aColor);
            }
            return new SolidBrush(aColor);
        }

        /// <summary>
        /// Create diagram font
        /// </summary>
        /// <returns></returns>
        public Font CreateFont(TextAttributes textAttr)
        {
            // Fonts come from the state, which must be set; the caller disposes the Font.
            return state.CreateFont(textAttr);
        }
        /// <summary>
        /// Draws line segment
        /// </summary>
        /// <param name="aPen"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void DrawLine(Pen aPen, AlfaDPoint from, AlfaDPoint to)
        {
            // Converts both logical points to device points and draws with the caller's pen;
            // without a state nothing is drawn.
            if (state != null)
            {
                Point p1 = state.ToDevPoint(from);
                Point p2 = state.ToDevPoint(to);
                state.Graphics.DrawLine(aPen, p1, p2);
            }
        }
        /// <summary>
        /// Builds the matrix and local rectangle for drawing text rotated in a device rectangle.
        /// The matrix moves the origin to the rectangle's corner and rotates by the orientation;
        /// the rectangle sits at the new origin, sized so that after rotation it covers the
        /// original box.
        /// </summary>
        public void GetTextRectangleInfo(TextAttributes aTextAttr, ref AlfaDRect rect, ref RectangleF aTextRect,
             ref Matrix aMatrix)
        {
            //create new matrix
            if (aMatrix == null) aMatrix = new Matrix();
            RectangleF rc = (RectangleF)rect;
            /*
            set rectangle with integer left and top -
            so rotation would not offset text
            */
            float rx = (float)Math.Ceiling(rc.X);
            // The left and top edges are rounded up to whole pixels and the size grows by the same
            // amount. For example X = 10.3 becomes 11 and the width grows by 0.7.
            rc.Width += rx - rc.X; rc.X = rx;
            rx = (float)Math.Ceiling(rc.Y);
            rc.Height += rx - rc.Y; rc.Y = rx;
            //translate matrix
            aMatrix.Translate(rc.Left, rc.Top);
            aTextRect = new RectangleF(new PointF(0, 0), rc.Size);
            float angle = 0;
            // TopToBottom example on a 100 × 20 box: the text rect becomes 20 wide and −100 high,
            // normalised below to (0, −100, 20, 100). Rotating by 90 maps its corners onto
            // (0,0)–(100,20), back over the box.
            switch (aTextAttr.Orientation)
            {
                case TextOrientation.RightToLeft:
                    {
                        aTextRect.Width = -rc.Width;
                        aTextRect.Height = -rc.Height;
                        angle = 180;
                        break;
                    }
                case TextOrientation.BottomToTop:
                    {
                        aTextRect.Width = -rc.Height;
                        aTextRect.Height = rc.Width;
                        angle = 270;
                        break;
                    }
                case TextOrientation.TopToBottom:
                    {
                        aTextRect.Width = rc.Height;
                        aTextRect.Height = -rc.Width;
                        angle = 90;
                        break;
                    }
                case TextOrientation.LeftToRight:
                    {
                        break;
                    }
            }

            // A negative extent means the rectangle lies on the other side of the origin; it is
            // flipped positive and the origin moved back by the same amount.
            if (aTextRect.Width < 0)
            {
                aTextRect.Width = -aTextRect.Width;
                aTextRect.X -= aTextRect.Width;
            }
            if (aTextRect.Height < 0)
            {
                aTextRect.Height = -aTextRect.Height;
                aTextRect.Y -= aTextRect.Height;
            }
            //rotate matrix
            aMatrix.Rotate(angle);
        }

        /// <summary>
        /// Draws in device units with the given matrix; the font, brush and string format created
        /// here are disposed after drawing.
        /// </summary>
        public void DrawDevText(TextAttributes aTextAttr, RectangleF rc, string text, Matrix aMatrix)
        {
            StringFormat stringFormat = state.CreateStringFormat(aTextAttr);
            Font aFont = CreateFont(aTextAttr);
            Brush textBrush = CreateTextBrush(aTextAttr);

            // With LineLimit set, only whole lines are laid out, so a box shorter than one line
            // would show nothing; the flag is dropped when the graphics reports that the text does
            // not fit.
            if ((stringFormat.FormatFlags & StringFormatFlags.LineLimit) != 0 &&
                    !state.Graphics.CanDrawString(text, aFont, rc, stringFormat, aMatrix))
            {
                //Remove LineLimit
                stringFormat.FormatFlags = (stringFormat.FormatFlags & (~StringFormatFlags.LineLimit));
            }

            state.Graphics.DrawString(text, aFont, textBrush, rc, stringFormat, aMatrix);
            aFont.Dispose();
            textBrush.Dispose();
            stringFormat.Dispose();
        }

        /// <summary>
        /// Draws text according to text attribute
        /// </summary>
        /// <param name="aTextAttr">Specified text attributes</param>
        /// <param name="rect">Logical rectangle in which text is To be drawn</param>
        /// <param name="text">Text to be displayed</param>
        public void DrawText(TextAttributes aTextAttr, AlfaDRect rect, string text)
        {
            if (state != null)
            {
                // Converts to device units keeping fractions, so GetTextRectangleInfo can round
                // the corner itself.
                rect = state.ToDevDoubleRect(rect);
                RectangleF textRect = RectangleF.Empty;
                // Starts from a copy of the current transform, so the text translation and
                // rotation stack on top of any existing view transform without changing the
                // Graphics.
                Matrix aMatrix = state.Graphics.Transform.Clone();

                this.GetTextRectangleInfo(aTextAttr, ref rect, ref textRect, ref aMatrix);

                this.DrawDevText(aTextAttr, textRect, text, aMatrix);
            }
        }
        /// <summary>
        /// Takes a rectangle already in device units and changes state.Graphics' own transform
        /// instead of passing a matrix, restoring the saved transform once the text is drawn.
        /// </summary>
        public void DrawDevText(TextAttributes aTextAttr, AlfaDRect rect, string text)
        {
            if (state != null)
            {
                RectangleF rc;
                // Copy of the transform as it was before this method's changes; it is assigned
                // back after drawing.
                Matrix aMatrix = state.Graphics.Transform.Clone();
                rc = (RectangleF)rect;

                float rx = (float)Math.Ceiling(rc.X);
                rc.Width += rx - rc.X; rc.X = rx;
                rx = (float)Math.Ceiling(rc.Y);
                rc.Height += rx - rc.Y; rc.Y = rx;
                /*
                set rectangle with integer left and top -
                so rotation would not offset text
                */
                state.Graphics.TranslateTransform(rc.Left, rc.Top, MatrixOrder.Prepend);
                //translate matrix with new values
                RectangleF textRect = new RectangleF(new PointF(0, 0), rc.Size);
                float angle = 0;
                switch (aTextAttr.Orientation)
                {
                    case TextOrientation.RightToLeft:
                        {
                            textRect.Width = -rc.Width;
                            textRect.Height = -rc.Height;
                            angle = 180;
                            break;
                        }
                    case TextOrientation.BottomToTop:
                        {
                            textRect.Width = -rc.Height;
                            textRect.Height = rc.Width;
                            angle = 270;
                            break;
                        }
                    case TextOrientation.TopToBottom:
                        {
                            textRect.Width = rc.Height;
                            textRect.Height = -rc.Width;
                            angle = 90;
                            break;
                        }
                    case TextOrientation.LeftToRight:
                        {
                            break;
                        }
                }
                if (textRect.Width < 0)
                {
                    textRect.Width = -textRect.Width;
                    textRect.X -= textRect.Width;
                }
                if (textRect.Height < 0)
                {
                    textRect.Height = -textRect.Height;
                    textRect.Y -= textRect.Height;
                }
                //rotate matrix
                state.Graphics.RotateTransform(angle);

                StringFormat stringFormat = state.CreateStringFormat(aTextAttr);
                Font aFont = CreateFont(aTextAttr);
                Brush textBrush = CreateTextBrush(aTextAttr);

                state.Graphics.DrawString(text, aFont, textBrush, textRect, stringFormat);
                aFont.Dispose();
                textBrush.Dispose();
                // Restores the transform saved on entry so later drawing is not translated or
                // rotated by this text.
                state.Graphics.Transform = aMatrix;
            }
        }
        /// <summary>
        /// Gets logical text size in text box
        /// </summary>
        /// <param name="aTextAttr"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public AlfaDSize GetTextSize(TextAttributes aTextAttr, string text, double aLogWidth)
        {
            // Measures text wrapped at a logical width and returns a logical size; without a state
            // the result is Empty.
            AlfaDSize	result = AlfaDSize.Empty;
            if (state == null) return result;

            Graphics aGraph = state.GetMeasureGraphics();
            SizeF	  size = SizeF.Empty;
            Font	  aFont = null;
            // The wrap width is converted to device pixels because measuring happens on a device
            // Graphics.
            int devWidth = state.ToDevXSize(aLogWidth);
            try
            {
                StringFormat stringFormat = aTextAttr.CreateStringFormat();
                aFont = CreateFont(aTextAttr);
                size = aGraph.MeasureString(text, aFont, devWidth, stringFormat);
            }
            finally
            {
                // The measuring Graphics is borrowed from the state and handed back in finally, so
                // it is released even if font creation or measuring throws.
                state.ReleaseMeasureGraphics();
                if (aFont != null) aFont.Dispose();
            }
            // Vertical orientations swap the measured width and height because the text is drawn
            // rotated by 90 or 270 degrees.
            switch (aTextAttr.Orientation)
            {
                case TextOrientation.LeftToRight:
                case TextOrientation.RightToLeft:
                    {
                        result.Width = size.Width;
                        result.Height = size.Height;
                        break;
                    }
                case TextOrientation.TopToBottom:
                case TextOrientation.BottomToTop:
                    {
                        result.Width = size.Height;
                        result.Height = size.Width;
                        break;
                    }
            }

            return state.ToLogSize(result);
        }
        /// <summary>
        /// Measures with no wrap width, so each line takes its natural length; the orientation swap
        /// and unit conversion match the wrapping overload.
        /// </summary>
        public AlfaDSize GetTextSize(TextAttributes aTextAttr, string text)
        {
            AlfaDSize result = AlfaDSize.Empty;
            if (state == null) return result;

            Graphics aGraph = state.GetMeasureGraphics();
            SizeF size = SizeF.Empty;
            Font aFont = null;
            try
            {
                StringFormat stringFormat = aTextAttr.CreateStringFormat();
                aFont = CreateFont(aTextAttr);
                // Laying out from a point rather than a width means only explicit line breaks
                // start new lines.
                size = aGraph.MeasureString(text, aFont, new PointF(0, 0), stringFormat);
            }
            finally
            {
                state.ReleaseMeasureGraphics();
                if (aFont != null) aFont.Dispose();
            }
            switch (aTextAttr.Orientation)
            {
                case TextOrientation.LeftToRight:
                case TextOrientation.RightToLeft:
                    {
                        result.Width = size.Width;
                        result.Height = size.Height;
                        break;
                    }
                case TextOrientation.TopToBottom:
                case TextOrientation.BottomToTop:
                    {
                        result.Width = size.Height;
                        result.Height = size.Width;
                        break;
                    }
            }
            return state.ToLogSize(result);
        }
        /// <summary>
        /// Draws diagram polygon with possible half-pixel decal
        /// </summary>
        /// <param name="path">Path to add polygon sweep to</param>
        /// <param name="polyPoints">Polygon points</param>
        public void AddPathPolygon(GraphicsPath path, AlfaDPoint[] polyPoints)
        {
            // Adds the polygon without the half-pixel shift.
            AddPathPolygon(path, polyPoints, false);
        }
        /// <summary>
        /// Starts a new figure so the polygon is not joined to earlier path content; each vertex is
        /// converted from logical to device units.
        /// </summary>
        public void AddPathPolygon(GraphicsPath path, AlfaDPoint[] polyPoints, bool bOffsetHalfPixel)
        {
            path.StartFigure();
            PointF[] arr = new PointF[polyPoints.Length];
            for (int i = 0; i < polyPoints.Length; i++)
            {
                PointF pnt = state.ToDevPoint(polyPoints[i]);
                // Shifting by half a pixel puts the vertices on pixel centres, which can keep
                // one-pixel strokes from being spread over two pixels.
                if (bOffsetHalfPixel)
                {
                    pnt.X += 0.5F;
                    pnt.Y += 0.5F;
                }
                arr[i] = pnt;
            }
            path.AddPolygon(arr);
        }

        /// <summary>
        /// Adds four explicit edges as a closed figure, so the path winds top, right, bottom, left.
        /// </summary>
        public void AddPathRectangle(GraphicsPath path, Rectangle rect)
        {
            path.StartFigure();
            path.AddLine(rect.Left, rect.Top, rect.Right, rect.Top);
            path.AddLine(rect.Right, rect.Top, rect.Right, rect.Bottom);
            path.AddLine(rect.Right, rect.Bottom, rect.Left, rect.Bottom);
            path.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Top);
            path.CloseFigure();
        }

        /// <summary>
        /// Corner ellipses measure roundSize, so the corner radius is half of it; a zero dimension
        /// after clamping falls back to sharp corners.
        /// </summary>
        public void AddPathRectangle(GraphicsPath path, Rectangle rect, System.Drawing.Size roundSize)
        {
            // The corner size is clamped to the rectangle's size so the arcs cannot overshoot its
            // edges.
            roundSize.Width = Math.Min(roundSize.Width, rect.Width);
            roundSize.Height = Math.Min(roundSize.Height, rect.Height);
            if (roundSize.Width == 0 || roundSize.Height == 0)
            {
                AddPathRectangle(path, rect);
                return;
            }
            path.StartFigure();
            //cut top left corner
            Rectangle srect = new Rectangle(rect.Location, roundSize);
            // Arcs go clockwise on screen: top-left from 180°, top-right from 270°, bottom-right
            // from 0° and bottom-left from 90°. Moving the corner box between calls places each
            // arc, and GDI+ joins consecutive arcs with straight lines.
            path.AddArc(srect, 180, 90);
            //cut top right corner
            srect.X = rect.Right - roundSize.Width;
            path.AddArc(srect, 270, 90);
            //cut bottom right corner
            srect.Y = rect.Bottom - roundSize.Height;
            path.AddArc(srect, 0, 90);
            //cut bottom left corner
            srect.X = rect.Left;
            path.AddArc(srect, 90, 90);
            path.CloseFigure();
        }

        public void AddPathRectangle(GraphicsPath path, AlfaDRect rect)
        {
            // Converts the logical rectangle to device units and adds it with sharp corners.
            Rectangle devSweep = state.ToDevRect(rect);
            AddPathRectangle(path, devSweep);
        }
        public void AddPathRectangle(GraphicsPath path, AlfaDRect rect, double roundSize)
        {
            // A zero rounding or a degenerate rectangle draws sharp corners, skipping the device
            // size arithmetic below.
            if (roundSize == 0)
            {
                AddPathRectangle(path, rect);
                return;
            }
            if (rect.Width == 0 || rect.Height == 0)
            {
                AddPathRectangle(path, rect);
                return;
            }

            // The logical rounding is limited to the shorter side first: round 6 on a 10 × 4
            // rectangle becomes 4.
            double minRound = Math.Min(roundSize, Math.Min(rect.Width, rect.Height));

            Rectangle devRect = state.ToDevRect(rect);
            int w = state.ToDevXSize(minRound);
            // In device units the corner size stays at least one pixel smaller than the rectangle
            // and is floored at 0. For example, 40 on a 30-pixel width becomes 29.
            w = Math.Min(w, devRect.Width - 1);
            if (w < 0) w = 0;
            int h = state.ToDevYSize(minRound);
            h = Math.Min(h, devRect.Height - 1);
            if (h < 0) h = 0;
            Size size = new Size(w, h);
            AddPathRectangle(path, devRect, size);
        }
        /// <summary>
        /// Computes the same device rectangle and corner size as AddPathRectangle(path, rect,
        /// roundSize) without building a path; zero rounding or a zero-sized rectangle yields a
        /// corner size of 0 × 0.
        /// </summary>
        public void GetDevRectangleInfo(AlfaDRect rect, double roundSize, ref Rectangle devRect, ref Size devRound)
        {
            if (roundSize == 0)
            {
                devRect = state.ToDevRect(rect);
                devRound = new Size(0, 0);
                return;
            }
            if (rect.Width == 0 || rect.Height == 0)
            {
                devRect = state.ToDevRect(rect);
                devRound = new Size(0, 0);
                return;
            }

            double minRound = Math.Min(roundSize, Math.Min(rect.Width, rect.Height));

            devRect = state.ToDevRect(rect);
            int w = state.ToDevXSize(minRound);
            w = Math.Min(w, devRect.Width - 1);
            if (w < 0) w = 0;
            int h = state.ToDevYSize(minRound);
            h = Math.Min(h, devRect.Height - 1);
            if (h < 0) h = 0;
            devRound = new Size(w, h);
        }
        /// <summary>
        /// Works from a device rectangle already known, so the logical rounding is converted as
        /// given, with no shorter-side limit; the result is capped one pixel below each side and
        /// floored at 0.
        /// </summary>
        public Size GetDevRoundSizeInfo(double roundSize, ref Rectangle devRect)
        {
            Size devRound = Size.Empty;

            if (roundSize == 0 || devRect.Width == 0 || devRect.Height == 0)
            {
                devRound = new Size(0, 0);
            }
            else
            {
                int w = state.ToDevXSize(roundSize);
                w = Math.Min(w, devRect.Width - 1);
                if (w < 0)
                {
                    w = 0;
                }
                int h = state.ToDevYSize(roundSize);
                h = Math.Min(h, devRect.Height - 1);
                if (h < 0)
                {
                    h = 0;
                }
                devRound = new Size(w, h);
            }
            return devRound;
        }

        /// <summary>
        /// The write order must match GetFromBuffer exactly. Opacity, tooltip, active reference and
        /// navigation URL are not stored in the buffer.
        /// </summary>
        public virtual void PutIntoBuffer(AlfaBuffer buffer)
        {
            // Format marker written first; readers only expect brush type and def when it is 501
            // or higher.
            int fmnVer = 501;
            buffer.Put(fmnVer);
            buffer.Put(designName);
            string front = ColorTranslator.ToHtml(backColor);
            buffer.Put(front);
            // A boolean presence flag precedes each optional object so the reader knows whether
            // that object's data follows.
            bool bPen = penAttr != null;
            buffer.Put(bPen);
            if (bPen)
            {
                penAttr.PutIntoBuffer(buffer);
            }
            bool bText = textAttr != null;
            buffer.Put(bText);
            if (bText)
            {
                textAttr.PutIntoBuffer(buffer);
            }
            buffer.Put((int)anchor);
            buffer.Put((int)BackBrushType);
            bool bDef = backBrushDef != null;
            buffer.Put(bDef);
            if (bDef)
            {
                backBrushDef.PutIntoBuffer(buffer);
            }
        }

        /// <summary>
        /// Reads the fields in PutIntoBuffer's order. Buffers marked below 501 end after the
        /// anchor, so brush type and def keep their current values.
        /// </summary>
        public virtual void GetFromBuffer(AlfaBuffer buffer)
        {
            int fmnVer = 501;
            fmnVer = buffer.GetInt();
            designName = buffer.GetString();
            string front = buffer.GetString();
            // An unparsable colour is logged and the previous back colour kept; the rest of the
            // buffer is still read.
            try
            {
                backColor = ColorTranslator.FromHtml(front);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
            }
            // Attribute objects are cleared before their presence flag is read, so a buffer
            // without them removes any earlier ones rather than keeping stale data.
            penAttr = null;
            if (buffer.GetBoolean())
            {
                penAttr = new PenAttributes();
                penAttr.GetFromBuffer(buffer);
            }
            textAttr = null;
            if (buffer.GetBoolean())
            {
                textAttr = new TextAttributes();
                textAttr.GetFromBuffer(buffer);
            }
            anchor = (AnchorStyles)buffer.GetInt();
            if (fmnVer >= 501)
            {
                backBrushType = (DiagramShapeBackBrushType)buffer.GetInt();
                backBrushDef = null;
                if (buffer.GetBoolean())
                {
                    backBrushDef = new DiagramShapeBackBrushDef();
                    backBrushDef.GetFromBuffer(buffer);
                }
            }
        }
        #region Framework abstract methods
        //------------------------------------
        // Framework abstract methods
        //------------------------------------
        /// <summary>
        /// Checks whether point is in the shape
        /// </summary>
        /// <param name="point"></param>
        /// <param name="bUsePen"></param>
        /// <returns></returns>
        public virtual bool Contains(AlfaDPoint point, bool bUsePen)
        {
            // Base shapes occupy no area; this and the other hit-test and geometry members below
            // return false or empty until a derived shape overrides them.
            return false;
        }
        /// <summary>
        /// Checks whether rectangle is in the shape
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="bUsePen"></param>
        /// <returns></returns>
        public virtual bool Contains(AlfaDRect rect, bool bUsePen)
        {
            return false;
        }

        /// <summary>
        /// Checks whether point specified is at the border
        /// </summary>
        /// <param name="point"></param>
        /// <param name="bUsePen"></param>
        /// <returns></returns>
        public virtual bool IsBorderPoint(AlfaDPoint point, bool bUsePen)
        {
            return false;
        }
        /// <summary>
        /// Checks whether rectangle touches shape
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="bUsePen"></param>
        /// <returns></returns>
        public virtual bool Touches(AlfaDRect rect, bool bUsePen)
        {
            return false;
        }
        /// <summary>
        /// Checks whether shape is totally inside rectangle
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="bUsePen"></param>
        /// <returns></returns>
        public virtual bool Inside(AlfaDRect rect, bool bUsePen)
        {
            return false;
        }

        /// <summary>
        /// Gets point at line the line specified
        /// </summary>
        /// <param name="line"></param>
        /// <param name="bUsePen"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public virtual bool GetConnectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        {
            return false;
        }
        /// <summary>
        /// Gets point of intersection of shape with line
        /// </summary>
        /// <param name="line"></param>
        /// <param name="bUsePen"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public virtual bool GetIntersectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        {
            return false;
        }

        /// <summary>
        /// Adds rectangles of the shape to the passed array (Rects property for
        /// Groups) using the object's drawing state
        /// </summary>
        /// <param name="rects"></param>
        public virtual void UpdateRectangles(AlfaDRectArray rects)
        {
        }
        /// <summary>
        /// Gets object's rectangle in logical units
        /// </summary>
        /// <returns></returns>
        public virtual AlfaDRect OccupiedRectangle()
        {
            return AlfaDRect.Empty;
        }
        /// <summary>
        /// Shifts shape by logical offset;
        /// </summary>
        /// <param name="offset"></param>
        public virtual void Shift(ref AlfaDSize offset)
        {
        }
        /// <summary>
        /// Checks whether point is inside shape;
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public virtual bool SetPointIntoObject(ref AlfaDPoint point)
        {
            return false;
        }

        /// <summary>
        /// Draws object using drawing state
        /// </summary>
        public virtual void Draw()
        {
        }
        /// <summary>
        /// Draws object frame using drawing state
        /// </summary>
        public virtual void DrawFrame()
        {
        }
        /// <summary>
        /// Calculates text rectangle by aspect ratio;
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public virtual bool GetTextRectangle(AlfaDRect rect, ref AlfaDRect result)
        {
            // Base text layout uses the whole rectangle and reports success.
            result = rect;
            return true;
        }

        #endregion

        #region Recalculation
        /// <summary>
        /// Recalculates anchored position by offset
        /// </summary>
        /// <param name="offsetSize"></param>
        public virtual void RecalculateAnchoredPosition(AlfaDSize offsetSize)
        {
        }
        /// <summary>
        /// Recalculates scalabl position by org and current size
        /// </summary>
        /// <param name="orgSize">Origianl diagram size</param>
        /// <param name="currSize">Current diagram size</param>
        public virtual void RecalculateScalablePosition(ref AlfaDSize orgSize, ref AlfaDSize currSize)
        {
        }
        /// <summary>
        /// Layout recalculation hooks do nothing in the base; shapes with positions override them.
        /// </summary>
        public virtual void RecalculateOriginalScalablePosition(ref AlfaDSize orgSize, ref AlfaDSize currSize)
        {
        }
        public virtual void SaveLayoutPosition()
        {
        }
        /// <summary>
        /// Recalculates after original position modified
        /// </summary>
        /// <param name="offsetSize"></param>
        public virtual void RecalculateOriginalPosition(AlfaDSize offsetSize)
        {
        }
        #endregion

        public virtual void RenderHtml5Svg()
        {
            // Draw runs only when the state supplies an HTML5 SVG graphics, so this does nothing
            // during ordinary rendering.
            if (state == null) return;
            if (state.GetHtml5SvgGraphics() == null) return;
            Draw();
        }

        #region Semantic
        /// <summary>
        /// Writes attributes on the SVG element currently open, so it must run after that element
        /// starts and before its content.
        /// </summary>
        internal void RenderSemanticInfo(AlfaReference aRef)
        {
            if (state == null) return;
            Html5SvgGraphics aGraph = state.GetHtml5SvgGraphics();
            if (aGraph == null) return;
            aGraph.WriteAttributeString("class", "activeItem");
            aGraph.WriteAttributeString("pointer-events", "visible");
            // Each element gets an id from the SVG graphics; the reference string is written next
            // to it for client-side lookup.
            string elemId = aGraph.GetElementId();
            aGraph.WriteAttributeString("id", elemId);
            aGraph.WriteAttributeString("alfaref", aRef.ToRefString());
            // The object image text stands in for the tooltip when no explicit tooltip is set; if
            // both are empty the attribute is omitted.
            string ttip = toolTip;
            if (string.IsNullOrEmpty(toolTip))
                ttip = objImage;
            if (!string.IsNullOrEmpty(ttip))
            {
                aGraph.WriteAttributeString("tooltip", ttip);
            }
            // The submit and navigation attributes are only written when set, so absent attributes
            // mean off or none.
            if (bSubmit)
            {
                aGraph.WriteAttributeString("submit", XmlConvert.ToString(bSubmit));
            }
            if (!string.IsNullOrEmpty(navigationUrl))
            {
                aGraph.WriteAttributeString("navigationurl", navigationUrl);
            }
        }

        /// <summary>
        /// Only an explicit active reference is collected, as a key; the empty value is a
        /// placeholder that a later step can replace with an image.
        /// </summary>
        public virtual void GetReferences(Hashtable refHash)
        {
            if (!activeRef.IsEmpty)
            {
                refHash[activeRef] = "";
            }
        }

        public virtual void SetActiveRefImage(Hashtable refHash)
        {
            // Applies only when an active reference differs from the object's own. Any non-null
            // entry, including the placeholder GetReferences stores, replaces objImage, and a
            // missing key keeps it unchanged.
            if (!activeRef.IsEmpty && (!activeRef.Equals(objRef)))
            {
                string newImage = (string)refHash[activeRef];
                if (newImage != null)
                {
                    objImage = newImage;
                }
            }
        }
        #endregion

        #region ITorlafenItemActiveArea Members

        [JsonIgnore]
        Rectangle IAlfaItemActiveArea.Rect
        {
            get
            {
                // Derived from OccupiedRectangle converted to device units, so it needs a state
                // and is empty for base shapes; assignments are ignored.
                AlfaDRect aRect = this.OccupiedRectangle();
                return this.state.ToDevRect(aRect);
            }
            set
            {
            }
        }

        #endregion


        #region ITorlafenItemActiveArea Members


        [JsonIgnore]
        string IAlfaItemActiveArea.Category
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        [JsonIgnore]
        string IAlfaItemActiveArea.DesignName
        {
            // Shares designName with the public DesignName property.
            get
            {
                return designName;
            }
            set
            {
                designName = value;
            }
        }
        #endregion



        #region IXmlSerializable Members

        [JsonIgnore]
        public string XmlElementTag
        {
            // Matches the default tag that ReadXml and WriteXml use when none is given.
            get { return "Shape"; }
        }

        #endregion
    }
}
