/*
 * Models a rectangular diagram node. It holds the node's box, box-form flags, round size,
 * double-border size, shadow flag, text and optional image, and uses them for hit testing, line
 * connection, rendering and persistence. The geometry queries Contains, IsBorderPoint,
 * GetConnectionPoint and GetIntersectionPoint split a rounded box into four straight edges plus
 * four corner circles of diameter rs, built from temporary line and ellipse shapes. Draw and
 * RenderHtml5Svg share GetDoubleBorderRectangleAndRoundSize, DrawImage and GetTextRectangle, so a
 * change to inset or corner math affects GDI+ and SVG output alike. orgBox keeps a saved layout
 * rectangle that the Recalculate methods rescale or offset into box. State is stored three ways:
 * XML attributes, Json.NET members and an ordered AlfaBuffer stream whose read and write orders
 * must match.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using System.Xml;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;
namespace QuanoLix
{
    // Base class for classes that implement diagram shape (ex: TorlafenDiagramLineShape, TorlafenDiagramTextShape ...)
    public class AlfaDiagramNodeShape : AlfaDiagramObjectShape, IAlfaDiagramNode
    {
        /// <summary>
        /// Bit flags that the Box* properties read and write (Rounded, NonRectangular,
        /// DoubleBorder, ContentPlaceholder); zero means a plain rectangle. JsonProperty makes
        /// Json.NET include this protected field, while the bool views over it are JsonIgnore'd, so
        /// the flags are stored once.
        /// </summary>
        [JsonProperty]
        protected AlfaDiagramBoxForm boxForm;		// box form (normal, rounded)
        /// <summary>
        /// Drawn only inside a normal, non-rounded box; Draw and RenderHtml5Svg set it to null if
        /// drawing it throws, so a failing image is skipped on later draws.
        /// </summary>
        protected NodeImage image;					// object box image 
        /// <summary>
        /// When set, Draw first paints an offset copy of the form and then shrinks the body by
        /// state.ShadowSize in width and height.
        /// </summary>
        protected bool shadow;						// box plain shadow
        protected string text = "";					// object box text
        /// <summary>
        /// Drives every geometry query, all drawing and the scalable or anchored layout; XML
        /// loading floors its four values to whole units.
        /// </summary>
        protected AlfaDRect box = AlfaDRect.Empty;	// object box (position & size, including "non-allocated" space)
        /// <summary>
        /// Corner diameter for rounded forms; each geometry method clamps it to the smaller box
        /// side before use, and GetConnectionPoint doubles it first.
        /// </summary>
        protected double roundSize = 3;				// rounded box round size
        /// <summary>
        /// Inset between the outer and inner frame; GetDoubleBorderRectangleAndRoundSize caps it at
        /// half the smaller side minus one, and drawing adds no inner frame when it is zero or
        /// less.
        /// </summary>
        protected int doubleBorderSize = 1;         // double border (there is just one at the moment) size in pixels
        /// <summary>
        /// Chooses how DrawImage fits the image: Stretch fills the target, Scale keeps the aspect
        /// ratio, and ScaleMin or ScaleMinPos use the zoomed natural size when it fits.
        /// </summary>
        protected DiagramShapeImageScaling imageScaling = DiagramShapeImageScaling.Stretch;// image scaling
        /// <summary>
        /// Follows the Image setter whenever a non-null image is assigned; otherwise only XML
        /// loading with CustomContent changes it, and Reset leaves it as it is.
        /// </summary>
        public NodeImage.ImageType ImageType { get; private set; } = NodeImage.ImageType.SmallIcon;

        /// <summary>
        /// Written to XML only when CustomContent is true and the name is not empty.
        /// </summary>
        protected string imageName = "";

        /// <summary>
        /// Holds an AlfaDRect or null. SaveLayoutPosition, ResetBoxes and the RecalculateOriginal*
        /// methods fill it, and the Recalculate*Position methods derive box from it. While it is
        /// null, RecalculateScalablePosition and RecalculateAnchoredPosition leave box unchanged.
        /// </summary>
        protected object orgBox;                    // original size location of the box

        // Constructors
        public AlfaDiagramNodeShape() : base()
        {
        }
        /// <summary>
        /// Attaches the shape to a diagram state; without one, Draw, the SVG renderers,
        /// GetActiveAreas and GetSemanticArea return early.
        /// </summary>
        public AlfaDiagramNodeShape(AlfaDiagramDrawState aState) : base(aState)
        {
        }
        /// <summary>
        /// Copies every node-level setting from aShape after the base copy; Clone calls it and then
        /// CloneObjects. Reference-typed members such as image are assigned as they are.
        /// </summary>
        public AlfaDiagramNodeShape(AlfaDiagramNodeShape aShape) : base(aShape)
        {
            textAttr = aShape.textAttr;		// text attribute (font, color ...)
            text = aShape.text;
            box = aShape.box;
            boxForm = aShape.boxForm;
            roundSize = aShape.roundSize;
            doubleBorderSize = aShape.doubleBorderSize;
            image = aShape.image;
            shadow = aShape.shadow;
            imageScaling = aShape.imageScaling;
            imageName = aShape.imageName;
            CustomContent = aShape.CustomContent;
            ImageType = aShape.ImageType;

            // orgBox is rebuilt through the AlfaDRect copy constructor rather than assigned, so
            // the copy gets its own saved-layout object; a null orgBox stays null.
            if (aShape.orgBox != null)
            {
                orgBox = new AlfaDRect((AlfaDRect)aShape.orgBox);
            }
        }
        // Properties

        IAlfaDiagramLinkEnumerator IAlfaDiagramNode.Inputs => null;

        /// <summary>
        /// Like Inputs above, this explicit IAlfaDiagramNode member returns null, so callers going
        /// through the interface get no link enumerator from this shape.
        /// </summary>
        IAlfaDiagramLinkEnumerator IAlfaDiagramNode.Outputs => null;



        public string ImageName
        {
            get { return imageName; }
            set
            {
                imageName = value;
            }
        }

        /// <summary>
        /// Gates reading and writing of ImageName and ImageType in XML, and is carried over by the
        /// copy constructor.
        /// </summary>
        public bool CustomContent { get; set; }

        /// <summary>
        /// Excluded from Json.NET output; XML and AlfaBuffer persistence store the backing field
        /// instead.
        /// </summary>
        [JsonIgnore]
        public DiagramShapeImageScaling ImageScaling
        {
            get { return imageScaling; }
            set
            {
                imageScaling = value;
            }
        }
        public virtual bool Shadow
        {
            get { return shadow; }
            set
            {
                shadow = value;
            }
        }

        /// <summary>
        /// Assigning null clears the image but keeps the last ImageType, so the type of a
        /// previously set image survives.
        /// </summary>
        [JsonIgnore]
        public NodeImage Image
        {
            get { return image; }
            set
            {
                image = value;
                if (value != null)
                    ImageType = value.Type;
            }
        }
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
            }
        }
        /// <summary>
        /// Replaces the box without touching orgBox, so a later Recalculate*Position call will
        /// overwrite it from the saved layout.
        /// </summary>
        public virtual AlfaDRect Box
        {
            get { return box; }
            set
            {
                box = value;
            }
        }

        /// <summary>
        /// Exposes the saved layout rectangle boxed as object; it is null until a layout has been
        /// saved.
        /// </summary>
        [JsonIgnore]
        public object OrgBox { get { return orgBox; } }


        /// <summary>
        /// True whenever the Rounded bit is clear, even if DoubleBorder or NonRectangular are set;
        /// the setter toggles only Rounded, so this is always the exact inverse of BoxRounded.
        /// </summary>
        [JsonIgnore]
        public bool BoxNormal						// (ro) 'true' if box form is normal, NOT rounded...
        {
            get { return (boxForm & AlfaDiagramBoxForm.Rounded) == 0; }
            set
            {
                if (value) boxForm &= ~AlfaDiagramBoxForm.Rounded;
                else boxForm |= AlfaDiagramBoxForm.Rounded;
            }
        }

        /// <summary>
        /// Setting it to true or false flips only the Rounded bit and leaves the other form flags
        /// as they were.
        /// </summary>
        [JsonIgnore]
        public bool BoxRounded						// (ro) 'true' if box form is a rounded one (or one of the rounded subtypes)...
        {
            get { return (boxForm & AlfaDiagramBoxForm.Rounded) != 0; }
            set
            {
                if (value) boxForm |= AlfaDiagramBoxForm.Rounded;
                else boxForm &= ~AlfaDiagramBoxForm.Rounded;
            }
        }

        /// <summary>
        /// Stored and reported here, but none of the geometry or drawing code in this class
        /// branches on this bit.
        /// </summary>
        [JsonIgnore]
        public bool BoxNonRectangular				// (ro) 'true' if box form is some kind of non-rectangular shape...
        {
            get { return (boxForm & AlfaDiagramBoxForm.NonRectangular) != 0; }
            set
            {
                if (value) boxForm |= AlfaDiagramBoxForm.NonRectangular;
                else boxForm &= ~AlfaDiagramBoxForm.NonRectangular;
            }
        }

        /// <summary>
        /// Draw, DrawFrame and the SVG renderers add the inner frame only when this bit is set and
        /// doubleBorderSize is positive; GetTextRectangle applies its inset whenever the bit is
        /// set.
        /// </summary>
        [JsonIgnore]
        public bool BoxDoubleBorder					// (ro) 'true' if box has double border
        {
            get { return (boxForm & AlfaDiagramBoxForm.DoubleBorder) != 0; }
            set
            {
                if (value) boxForm |= AlfaDiagramBoxForm.DoubleBorder;
                else boxForm &= ~AlfaDiagramBoxForm.DoubleBorder;
            }
        }

        /// <summary>
        /// Like NonRectangular, a flag this class stores but does not consult in its own geometry
        /// or drawing.
        /// </summary>
        [JsonIgnore]
        public bool BoxContentPlaceholder			// (ro) 'true' if box is used as children's content placeholder
        {
            get { return (boxForm & AlfaDiagramBoxForm.ContentPlaceholder) != 0; }
            set
            {
                if (value) boxForm |= AlfaDiagramBoxForm.ContentPlaceholder;
                else boxForm &= ~AlfaDiagramBoxForm.ContentPlaceholder;
            }
        }
        /// <summary>
        /// No range check here; zero or negative values just leave out the inner frame in drawing,
        /// while GetTextRectangle still uses the value as its inset whenever DoubleBorder is set.
        /// </summary>
        public int DoubleBorderSize					// double border size (in pixels), NOT relative to zooming (has effect only when needed/used)...
        {
            get { return doubleBorderSize; }
            set
            {
                doubleBorderSize = value;
            }
        }
        /// <summary>
        /// No range check; every consumer clamps it to the smaller box side, so roundSize 30 on a
        /// 100x20 box gives a corner diameter of 20.
        /// </summary>
        public double RoundSize						// round size in case of rounded box form, NOT relative to zooming (has effect only when needed/used)...
        {
            get { return roundSize; }
            set
            {
                roundSize = value;
            }
        }

        // Methods (public)
        public virtual AlfaDRect GetItemRectangle(string itemName)
        {
            // Every item name maps to the whole box here; derived shapes can override this virtual
            // method to return sub-areas.
            return box;
        }

        // Get active areas
        public override void GetActiveAreas(ref Rectangle devClipRect, AlfaItemActiveAreaArray areas)
        {
            // Active areas are in device coordinates, which need the owning state, so a detached
            // shape yields none.
            if (state == null) return		// there is no diagram state to be the "owner" of this object

            ;
            // The box is converted to device pixels and clipped to devClipRect; a shape fully
            // outside the clip has zero width or height after Intersect and adds nothing.
            Rectangle areaRect = state.ToDevRect(box);
            areaRect.Intersect(devClipRect);					// intersect with preselected clip rectangle
            if ((areaRect.Width > 0) && (areaRect.Height > 0))
            {
                // activeRef takes precedence and objRef is the fallback; when both are empty no
                // area is produced, even if the box is visible.
                AlfaReference linkRef = activeRef;
                if (linkRef.IsEmpty) linkRef = objRef;
                if (!linkRef.IsEmpty)							// valid active area...
                {
                    // Each added area carries this shape's tooltip, submit flag, design name and
                    // navigation URL.
                    AlfaItemActiveArea area = new AlfaItemActiveArea(areaRect, linkRef, toolTip, bSubmit);
                    area.Name = designName;
                    area.NavigationUrl = navigationUrl;
                    areas.Add(area);
                }
            }
        }
        /// <summary>
        /// Follows the same rules as GetActiveAreas but without a clip rectangle. Null is returned
        /// when the state is absent, the device box has no area, or neither activeRef nor objRef is
        /// set.
        /// </summary>
        public override AlfaItemActiveArea GetSemanticArea()
        // Get object semantic area, null if area is not semantic active area
        {
            if (state == null) return null; 	// there is no diagram state to be the "owner" of this object

            AlfaItemActiveArea area = null;

            Rectangle areaRect = state.ToDevRect(box);
            if ((areaRect.Width > 0) && (areaRect.Height > 0))
            {
                AlfaReference linkRef = activeRef;
                if (linkRef.IsEmpty) linkRef = objRef;
                if (!linkRef.IsEmpty)							// valid active area...
                {
                    area = new AlfaItemActiveArea(areaRect, linkRef, toolTip, bSubmit);
                    area.Name = designName;
                    area.NavigationUrl = navigationUrl;
                }
            }
            return area;
        }

        // Resetting
        protected override void Reset()
        {
            // Restores the same defaults as the field initializers after the base defaults;
            // ImageType, CustomContent and orgBox are not touched here.
            base.Reset();		// default basic property settings
            text = "";
            box = AlfaDRect.Empty;
            boxForm = AlfaDiagramBoxForm.Normal;
            roundSize = 3;
            doubleBorderSize = 1;
            image = null;
            shadow = false;
            imageScaling = DiagramShapeImageScaling.Stretch;
            imageName = "";
        }

        // XML serialization/deserialization
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            // Base attributes are read first. Every attribute below is optional, and an absent one
            // leaves the current value in place, so reading onto a shape that was not reset merges
            // values.
            base.ReadXmlAttributes(reader);

            string sAttrValue = reader.GetAttribute("Text");
            if (sAttrValue != null)
            {
                text = sAttrValue;
            }
            sAttrValue = reader.GetAttribute("Left");
            if (sAttrValue != null)
            {
                // Box coordinates are floored to whole units, so Left "10.7" becomes 10 and "-0.5"
                // becomes -1; XmlConvert parses XML Schema number text, so the decimal separator
                // is always a dot.
                box.Left = Math.Floor(XmlConvert.ToDouble(sAttrValue));
            }
            sAttrValue = reader.GetAttribute("Top");
            if (sAttrValue != null)
            {
                box.Top = Math.Floor(XmlConvert.ToDouble(sAttrValue));
            }
            sAttrValue = reader.GetAttribute("Width");
            if (sAttrValue != null)
            {
                box.Width = Math.Floor(XmlConvert.ToDouble(sAttrValue));
            }
            sAttrValue = reader.GetAttribute("Height");
            if (sAttrValue != null)
            {
                box.Height = Math.Floor(XmlConvert.ToDouble(sAttrValue));
            }
            // An empty BoxForm is checked before the type converter is used and yields Normal. Any
            // other value goes through the enum's TypeDescriptor converter, which reads back the
            // text that WriteXmlAttributes produces with the same converter.
            sAttrValue = reader.GetAttribute("BoxForm");
            if (sAttrValue != null)
            {
                if (sAttrValue == "")
                {
                    boxForm = AlfaDiagramBoxForm.Normal;
                    // This is a fix for versions before 3.0: Empty string was stored for normal (0) form !
                }
                else boxForm = (AlfaDiagramBoxForm)TypeDescriptor.GetConverter(boxForm).ConvertFrom(sAttrValue);
            }
            sAttrValue = reader.GetAttribute("RoundSize");
            if (sAttrValue != null)
            {
                // A malformed RoundSize is logged at debug level and the previous value is kept,
                // whereas malformed DoubleBorderSize, Shadow or CustomContent values throw out of
                // this method.
                try
                {
                    roundSize = XmlConvert.ToDouble(sAttrValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }
            sAttrValue = reader.GetAttribute("DoubleBorderSize");
            if (sAttrValue != null)
            {
                doubleBorderSize = XmlConvert.ToInt32(sAttrValue);
            }
            sAttrValue = reader.GetAttribute("Shadow");
            if (sAttrValue != null)
            {
                shadow = XmlConvert.ToBoolean(sAttrValue);
            }
            sAttrValue = reader.GetAttribute("ImageScaling");
            if (sAttrValue != null)
            {
                // An unknown ImageScaling name is logged and ignored, which leaves the earlier
                // scaling; Enum.Parse with this overload is case-sensitive.
                try
                {
                    imageScaling = (DiagramShapeImageScaling)Enum.Parse(typeof(DiagramShapeImageScaling), sAttrValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }
            sAttrValue = reader.GetAttribute("CustomContent");
            if (sAttrValue != null)
            {
                CustomContent = XmlConvert.ToBoolean(sAttrValue);
            }
            // CustomContent may come from this element or from a value already on the shape. Only
            // when it is true are ImageName and ImageType read, and ImageType is read only when an
            // ImageName is present.
            if (CustomContent)
            {
                sAttrValue = reader.GetAttribute("ImageName");
                if (sAttrValue != null)
                {
                    ImageName = sAttrValue;
                    sAttrValue = reader.GetAttribute("ImageType");
                    if (sAttrValue != null)
                    {
                        // Unlike ImageScaling, an unknown ImageType name is not caught, so the
                        // exception leaves this method.
                        ImageType = (NodeImage.ImageType)Enum.Parse(typeof(NodeImage.ImageType), sAttrValue);
                    }
                }
            }

        }
        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            // Writes the attributes that ReadXmlAttributes reads: Text is skipped when empty,
            // while the box values, form, sizes, shadow and scaling are always written.
            base.WriteXmlAttributes(writer);

            if (text != "")
            {
                writer.WriteAttributeString("Text", text);
            }
            // XmlConvert writes culture-independent text, but the reader floors these values, so a
            // fractional Left of 10.7 loads back as 10.
            writer.WriteAttributeString("Left", XmlConvert.ToString(box.Left));
            writer.WriteAttributeString("Top", XmlConvert.ToString(box.Top));
            writer.WriteAttributeString("Width", XmlConvert.ToString(box.Width));
            writer.WriteAttributeString("Height", XmlConvert.ToString(box.Height));
            // The TypeDescriptor converter turns the flags into the enum's name text, which
            // ReadXmlAttributes converts back with ConvertFrom.
            writer.WriteAttributeString("BoxForm", (string)TypeDescriptor.GetConverter(boxForm).ConvertTo(boxForm, typeof(string)));
            writer.WriteAttributeString("RoundSize", XmlConvert.ToString(roundSize));
            writer.WriteAttributeString("DoubleBorderSize", XmlConvert.ToString(doubleBorderSize));
            writer.WriteAttributeString("Shadow", XmlConvert.ToString(shadow));
            writer.WriteAttributeString("ImageScaling", imageScaling.ToString());
            // CustomContent is written only when true, and ImageName and ImageType only with a
            // non-empty name; these are the same conditions under which they are read back.
            if (CustomContent)
            {
                writer.WriteAttributeString("CustomContent", XmlConvert.ToString(CustomContent));
                if (!string.IsNullOrEmpty(ImageName))
                {
                    writer.WriteAttributeString("ImageName", ImageName);
                    writer.WriteAttributeString("ImageType", ImageType.ToString());
                }
            }
        }

        //attributes
        public bool ShouldSerializeBackColor()
        {
            // Json.NET and the component model call ShouldSerialize<Name> methods by naming
            // convention to decide whether a member is written; BackColor is the only member in
            // this group that answers true.
            return true;
        }

        /// <summary>
        /// DesignName, Anchor, ToolTip, BackBrushType, Opacity, ActiveRef and NavigationUrl are all
        /// excluded by these methods.
        /// </summary>
        public bool ShouldSerializeDesignName()
        {
            return false;
        }

        public bool ShouldSerializeAnchor()
        {
            return false;
        }

        public bool ShouldSerializeToolTip()
        {
            return false;
        }

        public bool ShouldSerializeBackBrushType()
        {
            return false;
        }

        public bool ShouldSerializeOpacity()
        {
            return false;
        }
        public bool ShouldSerializeActiveRef()
        {
            return false;
        }
        public bool ShouldSerializeNavigationUrl()
        {
            return false;
        }


        //attributes
        public bool ShouldDeserializeBackColor()
        {
            // The ShouldDeserialize methods repeat the ShouldSerialize answers member for member:
            // true for BackColor, false for the other seven.
            return true;
        }

        public bool ShouldDeserializeDesignName()
        {
            return false;
        }

        public bool ShouldDeserializeAnchor()
        {
            return false;
        }

        public bool ShouldDeserializeToolTip()
        {
            return false;
        }

        public bool ShouldDeserializeBackBrushType()
        {
            return false;
        }

        public bool ShouldDeserializeOpacity()
        {
            return false;
        }
        public bool ShouldDeserializeActiveRef()
        {
            return false;
        }
        public bool ShouldDeserializeNavigationUrl()
        {
            return false;
        }


        /// <summary>
        /// Element reading and writing add nothing beyond the base class, because this class keeps
        /// all of its node data in attributes.
        /// </summary>
        protected override void ReadXmlElement(XmlReader reader)
        {
            base.ReadXmlElement(reader);
        }
        protected override void WriteXmlElements(AlfaXmlWriter writer)
        {
            base.WriteXmlElements(writer);
        }

        // Cloning (public)
        public override object Clone()
        {
            // Always creates an AlfaDiagramNodeShape, so a derived class must override Clone to
            // get a copy of its own type.
            AlfaDiagramNodeShape dupl = new AlfaDiagramNodeShape(this);
            dupl.CloneObjects();	// clone objects that belong to this instance so not to reference the same objects as the original
            return dupl;
        }

        // Cloning (protected)
        protected override void CloneObjects()
        // Create clone instances of all objects that belong to this instance, 
        // so not to reference the same objects as the original
        // NOTE: this is default handling; actual shape may contain some another objects 
        // and have to override this method (and to call base, of course) to solve the problem...
        {
            // Adds no duplication of its own over what the base class does.
            base.CloneObjects();
        }


        // Own methods (public)
        public void GetDoubleBorderRectangleAndRoundSize(ref AlfaDRect rect, ref AlfaDRect dbRect, ref double dbRoundSize)
        {
            // The inner frame is inset by doubleBorderSize, but never by more than half the
            // smaller side minus one: with doubleBorderSize 5 on a 30x8 rectangle the inset is
            // min(5, 3) = 3. A non-positive size makes dbRect equal to rect.
            if (doubleBorderSize > 0)
            {
                double dbInflate = Math.Min((double)doubleBorderSize, Math.Min(rect.Width, rect.Height) / 2.0 - 1);
                dbRect = rect.InflatedBy(-dbInflate, -dbInflate);
            }
            else dbRect = rect;
            // Normal boxes have square corners, so the inner corner size is zero.
            if (BoxNormal)
            {
                dbRoundSize = 0;
            }
            else
            {
                // The inner corner diameter is the clamped outer one scaled by the ratio of the
                // half-diagonals, then clamped to the inner rectangle's smaller side. For example,
                // roundSize 10 with half-diagonals of 25 (outer) and 18 (inner) gives 10 * 18 / 25
                // = 7.2.
                double max = Math.Min((double)roundSize, Math.Min(rect.Width, rect.Height));
                double outerDiag = Math.Sqrt(rect.Width * rect.Width + rect.Height * rect.Height) / 2.0;
                double innerDiag = Math.Sqrt(dbRect.Width * dbRect.Width + dbRect.Height * dbRect.Height) / 2.0;
                dbRoundSize = Math.Min(max * innerDiag / outerDiag, Math.Min(dbRect.Width, dbRect.Height));
            }
        }
        protected AlfaDRect GetInflatedBox()
        {
            // Grows the box by PenInflation on both axes, so the pen-aware hit tests and
            // UpdateRectangles cover the stroke; a zero inflation returns box unchanged.
            double inflate = PenInflation();
            if (inflate != 0) return box.InflatedBy(inflate, inflate);
            else return box;
        }

        /// <summary>
        /// Assigns only the Size part of box, bypassing the virtual Box setter and leaving orgBox
        /// alone.
        /// </summary>
        public void SetBoxSize(AlfaDSize size) { box.Size = size; }

        public override void PutIntoBuffer(AlfaBuffer buffer)
        {
            base.PutIntoBuffer(buffer);
            // The version is written right after the base data so that GetFromBuffer can tell
            // whether the trailing imageScaling value is present.
            int version = 501;		// First buffer version - 1.0.1  
            buffer.Put(version);
            // The field order here is the stream format: box, form, round size, border size,
            // shadow, text, scaling, and GetFromBuffer must read in exactly this order. Image,
            // image name, CustomContent and ImageType are not part of this stream.
            box.PutIntoBuffer(buffer);
            buffer.Put((int)boxForm);
            buffer.Put(roundSize);
            buffer.Put(doubleBorderSize);
            buffer.Put(shadow);
            buffer.Put(text);
            buffer.Put((int)imageScaling);
        }
        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            base.GetFromBuffer(buffer);
            // The version is read before any field; only streams of version 501 or later carry
            // imageScaling at the end, and older ones stop after text and leave the scaling
            // unchanged.
            int version = buffer.GetInt();
            box.GetFromBuffer(buffer);
            boxForm = (AlfaDiagramBoxForm)buffer.GetInt();
            roundSize = buffer.GetDouble();
            doubleBorderSize = buffer.GetInt();
            shadow = buffer.GetBoolean();
            text = buffer.GetString();
            if (version >= 501)			// version 501 - diagram newly opened on the client side
            {
                imageScaling = (DiagramShapeImageScaling)buffer.GetInt();
            }
        }
        public override bool Contains(AlfaDPoint point, bool bUsePen)
        // Check if shape contains point; bUsePen - use object pen attributes for calculation...
        {
            // With bUsePen the test uses the pen-inflated box, so a click on a thick border still
            // counts as inside.
            AlfaDRect aBox = box;
            if (bUsePen) aBox = GetInflatedBox();

            if (BoxNormal) return aBox.Contains(point);
            else								// rounded box...
            {
                // A rounded box is tested as the union of two overlapping bands and four corner
                // circles. For example, a 100x40 box with roundSize 10 gives rs 10: a horizontal
                // band from 5 to 95 across the full height, a vertical band from 5 to 35 across
                // the full width, and 10x10 circles in the corners.
                double rs = Math.Min((double)roundSize, Math.Min(aBox.Width, aBox.Height));
                AlfaDRect r = new AlfaDRect(new AlfaDPoint(aBox.Left + rs / 2, aBox.Top), new AlfaDSize(aBox.Width - rs, aBox.Height));
                r.Normalize();
                if (r.Contains(point)) return true;

                r = new AlfaDRect(new AlfaDPoint(aBox.Left, aBox.Top + rs / 2), new AlfaDSize(aBox.Width, aBox.Height - rs));
                r.Normalize();
                if (r.Contains(point)) return true;

                // A single temporary ellipse is moved to each corner in turn (top-left, top-right,
                // bottom-right, bottom-left) and tested without pen inflation, because aBox
                // already includes it when requested.
                AlfaDiagramEllipseShape tempEllipse = new AlfaDiagramEllipseShape(state);
                AlfaDRect ellRect = new AlfaDRect(aBox.Left, aBox.Top, rs, rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.Contains(point, false)) return true;

                ellRect.Location = new AlfaDPoint(aBox.Right - rs, aBox.Top);
                tempEllipse.Box = ellRect;
                if (tempEllipse.Contains(point, false)) return true;

                ellRect.Location = new AlfaDPoint(aBox.Right - rs, aBox.Bottom - rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.Contains(point, false)) return true;

                ellRect.Location = new AlfaDPoint(aBox.Left, aBox.Bottom - rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.Contains(point, false)) return true;

                return false;
            }
        }
        public override bool Contains(AlfaDRect rect, bool bUsePen)
        // Check if shape contains rectangle; bUsePen - use object pen attributes for calculation...
        {
            // Rectangle containment ignores the rounding and tests against the plain or the
            // pen-inflated box.
            if (bUsePen) return GetInflatedBox().Contains(rect);
            else return box.Contains(rect);
        }
        public override bool IsBorderPoint(AlfaDPoint point, bool bUsePen)
        // Check if shape border passes through point; bUsePen - use object pen attributes for calculation...
        {
            // The border is traced with a temporary segment that carries this shape's pen, so the
            // pen width sets the hit tolerance when bUsePen is true; unlike Contains, the box
            // itself is never inflated here.
            AlfaDiagramLineSegmentShape tempLine = new AlfaDiagramLineSegmentShape(state);
            tempLine.PenAttr = penAttr;

            // The four edges are tested clockwise from the top, and the first one that contains
            // the point ends the search.
            if (BoxNormal)
            {
                tempLine.Start = box.TopLeft;
                tempLine.End = box.TopRight;
                if (tempLine.Contains(point, bUsePen)) return true;
                tempLine.Start = box.TopRight;
                tempLine.End = box.BottomRight;
                if (tempLine.Contains(point, bUsePen)) return true;
                tempLine.Start = box.BottomRight;
                tempLine.End = box.BottomLeft;
                if (tempLine.Contains(point, bUsePen)) return true;
                tempLine.Start = box.BottomLeft;
                tempLine.End = box.TopLeft;
                if (tempLine.Contains(point, bUsePen)) return true;
            }
            else								// rounded box...
            {
                // Straight edges stop rs/2 short of each corner, which is where the corner circle
                // of radius rs/2 meets the side.
                double rs = Math.Min((double)roundSize, Math.Min(box.Width, box.Height));
                tempLine.Start = new AlfaDPoint(box.Left + rs / 2, box.Top);
                tempLine.End = new AlfaDPoint(box.Right - rs / 2, box.Top);
                if (tempLine.Contains(point, bUsePen)) return true;
                tempLine.Start = new AlfaDPoint(box.Right, box.Top + rs / 2);
                tempLine.End = new AlfaDPoint(box.Right, box.Bottom - rs / 2);
                if (tempLine.Contains(point, bUsePen)) return true;
                tempLine.Start = new AlfaDPoint(box.Left + rs / 2, box.Bottom);
                tempLine.End = new AlfaDPoint(box.Right - rs / 2, box.Bottom);
                if (tempLine.Contains(point, bUsePen)) return true;
                tempLine.Start = new AlfaDPoint(box.Left, box.Top + rs / 2);
                tempLine.End = new AlfaDPoint(box.Left, box.Bottom - rs / 2);
                if (tempLine.Contains(point, bUsePen)) return true;

                AlfaDiagramEllipseShape tempEllipse = new AlfaDiagramEllipseShape(state);
                AlfaDRect ellRect = new AlfaDRect(box.Left, box.Top, rs, rs);
                tempEllipse.Box = ellRect;
                // A corner circle's border counts only in its outer quarter; for the top-left
                // corner the point must lie left of Left + rs/2 and above Top + rs/2. This
                // discards the three inner quarters of the circle, which lie inside the box.
                if (tempEllipse.IsBorderPoint(point, bUsePen) && (point.X < (box.Left + rs / 2) && point.Y < (box.Top + rs / 2)))
                    return true;
                ellRect.Location = new AlfaDPoint(box.Right - rs, box.Top);
                tempEllipse.Box = ellRect;
                if (tempEllipse.IsBorderPoint(point, bUsePen) && (point.X > box.Right - rs / 2) && (point.Y < (box.Top + rs / 2)))
                    return true;
                ellRect.Location = new AlfaDPoint(box.Right - rs, box.Bottom - rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.IsBorderPoint(point, bUsePen) && (point.X > box.Right - rs / 2) && (point.Y > box.Bottom - rs / 2))
                    return true;
                ellRect.Location = new AlfaDPoint(box.Left, box.Bottom - rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.IsBorderPoint(point, bUsePen) && (point.X < (box.Left + rs / 2) && point.Y > (box.Bottom - rs / 2)))
                    return true;
            }
            return false;
        }
        public override bool Touches(AlfaDRect rect, bool bUsePen)
        // Check if shape touches the rectangle; bUsePen - use object pen attributes for calculation...
        {
            if (bUsePen) return GetInflatedBox().Touches(rect);
            else return box.Touches(rect);
        }
        public override bool Inside(AlfaDRect rect, bool bUsePen)
        // Check if shape is inside the rectangle; bUsePen - use object pen attributes for calculation...
        {
            if (bUsePen) return rect.Contains(GetInflatedBox());
            else return rect.Contains(box);
        }
        /// <summary>
        /// Returns the first hit in the order top, right, bottom and left edge, then the corner
        /// arcs, rather than the hit nearest the line start; GetIntersectionPoint below picks the
        /// nearest one.
        /// </summary>
        public override bool GetConnectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        // Checks if a line segment connects border point (line segment must be planar)...
        {
            AlfaDRect aBox = box;
            if (bUsePen) aBox = GetInflatedBox();

            AlfaDiagramLineSegmentShape tempLine = new AlfaDiagramLineSegmentShape(state);
            if (BoxNormal)
            {
                tempLine.Start = aBox.TopLeft;
                tempLine.End = aBox.TopRight;
                if (tempLine.GetIntersectionPoint(line, false, ref point)) return true;
                tempLine.Start = aBox.TopRight;
                tempLine.End = aBox.BottomRight;
                if (tempLine.GetIntersectionPoint(line, false, ref point)) return true;
                tempLine.Start = aBox.BottomRight;
                tempLine.End = aBox.BottomLeft;
                if (tempLine.GetIntersectionPoint(line, false, ref point)) return true;
                tempLine.Start = aBox.BottomLeft;
                tempLine.End = aBox.TopLeft;
                if (tempLine.GetIntersectionPoint(line, false, ref point)) return true;
            }
            else								// rounded box...
            {
                // Here the corner diameter is twice roundSize, clamped to the smaller side, so
                // roundSize 3 gives rs 6 and the straight edges start 3 units from each corner.
                double rs = Math.Min((double)roundSize * 2, Math.Min(aBox.Width, aBox.Height));
                tempLine.Start = new AlfaDPoint(aBox.Left + rs / 2, aBox.Top);
                tempLine.End = new AlfaDPoint(aBox.Right - rs / 2, aBox.Top);
                if (tempLine.GetIntersectionPoint(line, false, ref point)) return true;
                tempLine.Start = new AlfaDPoint(aBox.Right, aBox.Top + rs / 2);
                tempLine.End = new AlfaDPoint(aBox.Right, aBox.Bottom - rs / 2);
                if (tempLine.GetIntersectionPoint(line, false, ref point)) return true;
                tempLine.Start = new AlfaDPoint(aBox.Left + rs / 2, aBox.Bottom);
                tempLine.End = new AlfaDPoint(aBox.Right - rs / 2, aBox.Bottom);
                if (tempLine.GetIntersectionPoint(line, false, ref point)) return true;
                tempLine.Start = new AlfaDPoint(aBox.Left, aBox.Top + rs / 2);
                tempLine.End = new AlfaDPoint(aBox.Left, aBox.Bottom - rs / 2);
                if (tempLine.GetIntersectionPoint(line, false, ref point)) return true;

                AlfaDiagramEllipseShape tempEllipse = new AlfaDiagramEllipseShape(state);
                AlfaDRect ellRect = new AlfaDRect(aBox.Left, aBox.Top, rs, rs);
                tempEllipse.Box = ellRect;
                // Ellipse hits go to interPt first and are copied to point only after the
                // outer-quarter check passes.
                AlfaDPoint interPt = AlfaDPoint.Empty;
                if (tempEllipse.GetIntersectionPoint(line, false, ref interPt) && (interPt.X < (aBox.Left + rs / 2) && interPt.Y < (aBox.Top + rs / 2)))
                {
                    point = interPt;
                    return true;
                }
                ellRect.Location = new AlfaDPoint(aBox.Right - rs, aBox.Top);
                tempEllipse.Box = ellRect;
                if (tempEllipse.GetIntersectionPoint(line, false, ref interPt) && (interPt.X > aBox.Right - rs / 2) && (interPt.Y < (aBox.Top + rs / 2)))
                {
                    point = interPt;
                    return true;
                }
                ellRect.Location = new AlfaDPoint(aBox.Right - rs, aBox.Bottom - rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.GetIntersectionPoint(line, false, ref interPt) && (interPt.X > aBox.Right - rs / 2) && (interPt.Y > aBox.Bottom - rs / 2))
                {
                    point = interPt;
                    return true;
                }
                ellRect.Location = new AlfaDPoint(aBox.Left, aBox.Bottom - rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.GetIntersectionPoint(line, false, ref interPt) && (interPt.X < (aBox.Left + rs / 2) && interPt.Y > (aBox.Bottom - rs / 2)))
                {
                    point = interPt;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every crossing of the line with the box outline and returns the one nearest
        /// line.Start, as measured by SegmentLength; point is written only when at least one
        /// crossing exists.
        /// </summary>
        public override bool GetIntersectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        // Checks if a line segment crosses border point (line segment must be planar)...
        {
            AlfaDRect aBox = box;
            if (bUsePen) aBox = GetInflatedBox();

            AlfaDiagramLineSegmentShape tempLine = new AlfaDiagramLineSegmentShape(state);
            AlfaDPoint temp = AlfaDPoint.Empty;
            AlfaDPoint minPt = AlfaDPoint.Empty;
            // double.MaxValue means that no crossing has been found yet, and the final found test
            // relies on it.
            double minLen = double.MaxValue;
            double len;

            if (BoxNormal)
            {
                tempLine.Start = aBox.TopLeft;
                tempLine.End = aBox.TopRight;
                if (tempLine.GetIntersectionPoint(line, false, ref temp))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
                tempLine.Start = aBox.TopRight;
                tempLine.End = aBox.BottomRight;
                if (tempLine.GetIntersectionPoint(line, false, ref temp))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
                tempLine.Start = aBox.BottomRight;
                tempLine.End = aBox.BottomLeft;
                if (tempLine.GetIntersectionPoint(line, false, ref temp))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
                tempLine.Start = aBox.BottomLeft;
                tempLine.End = aBox.TopLeft;
                if (tempLine.GetIntersectionPoint(line, false, ref temp))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
            }
            else								// rounded box...
            {
                // Rounded handling matches Contains and IsBorderPoint: rs is roundSize clamped to
                // the smaller side, the straight parts stop rs/2 before each corner, and arc hits
                // count only in each circle's outer quarter.
                double rs = Math.Min((double)roundSize, Math.Min(aBox.Width, aBox.Height));
                tempLine.Start = new AlfaDPoint(aBox.Left + rs / 2, aBox.Top);
                tempLine.End = new AlfaDPoint(aBox.Right - rs / 2, aBox.Top);
                if (tempLine.GetIntersectionPoint(line, false, ref temp))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
                tempLine.Start = new AlfaDPoint(aBox.Right, aBox.Top + rs / 2);
                tempLine.End = new AlfaDPoint(aBox.Right, aBox.Bottom - rs / 2);
                if (tempLine.GetIntersectionPoint(line, false, ref temp))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
                tempLine.Start = new AlfaDPoint(aBox.Left + rs / 2, aBox.Bottom);
                tempLine.End = new AlfaDPoint(aBox.Right - rs / 2, aBox.Bottom);
                if (tempLine.GetIntersectionPoint(line, false, ref temp))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
                tempLine.Start = new AlfaDPoint(aBox.Left, aBox.Top + rs / 2);
                tempLine.End = new AlfaDPoint(aBox.Left, aBox.Bottom - rs / 2);
                if (tempLine.GetIntersectionPoint(line, false, ref temp))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }

                AlfaDiagramEllipseShape tempEllipse = new AlfaDiagramEllipseShape(state);
                AlfaDRect ellRect = new AlfaDRect(aBox.Left, aBox.Top, rs, rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.GetIntersectionPoint(line, false, ref temp) && (temp.X < (aBox.Left + rs / 2) && temp.Y < (aBox.Top + rs / 2)))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
                ellRect.Location = new AlfaDPoint(aBox.Right - rs, aBox.Top);
                tempEllipse.Box = ellRect;
                if (tempEllipse.GetIntersectionPoint(line, false, ref temp) && (temp.X > aBox.Right - rs / 2) && (temp.Y < (aBox.Top + rs / 2)))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
                ellRect.Location = new AlfaDPoint(aBox.Right - rs, aBox.Bottom - rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.GetIntersectionPoint(line, false, ref temp) && (temp.X > aBox.Right - rs / 2) && (temp.Y > aBox.Bottom - rs / 2))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
                ellRect.Location = new AlfaDPoint(aBox.Left, aBox.Bottom - rs);
                tempEllipse.Box = ellRect;
                if (tempEllipse.GetIntersectionPoint(line, false, ref temp) && (temp.X < (aBox.Left + rs / 2) && temp.Y > (aBox.Bottom - rs / 2)))
                {
                    len = SegmentLength(line.Start, temp);
                    if (len < minLen)
                    {
                        minPt = temp;
                        minLen = len;
                    }
                }
            }

            // A line that misses the outline leaves point untouched and returns false.
            if (minLen < double.MaxValue)		// found
            {
                point = minPt;

                return true;
            }

            return false;
        }
        public override void UpdateRectangles(AlfaDRectArray rects)
        {
            // Reports the pen-inflated box, so the rectangle added for this shape covers its
            // stroke as well as its interior.
            rects.Add(GetInflatedBox());
        }
        public override AlfaDRect OccupiedRectangle()
        {
            // The occupied rectangle is the bare box without pen inflation, unlike the one
            // UpdateRectangles adds.
            return box;
        }
        public override void Shift(ref AlfaDSize offset)
        {
            // Moves only box; orgBox keeps the saved layout, so a later Recalculate*Position call
            // starts from the unshifted position.
            box += offset;
        }

        public override bool SetPointIntoObject(ref AlfaDPoint point)
        {
            // box is shrunk by half a unit and normalized only for the Contains call and then
            // restored from r, so points lying on the edge count as outside.
            AlfaDRect r = box;
            box.Inflate(-0.5, -0.5);
            box.Normalize();
            bool bResult = Contains(point, false);
            box = r;
            if (!bResult)
            {
                // For a point outside, each coordinate on or beyond the box edge on its axis is
                // replaced by the rounded centre coordinate. For example, box (0,0,100,50) and
                // point (120,20) become (50,20): X is snapped, while Y is already inside its range
                // and stays. True reports that the point was adjusted.
                AlfaDPoint center = box.Center;
                center.Round();

                if (point.X <= box.Left || point.X >= box.Right)
                    point.X = center.X;
                if (point.Y <= box.Top || point.Y >= box.Bottom)
                    point.Y = center.Y;
                return true;
            }
            return false;
        }

        // Positioning utilities
        public virtual AlfaDRect GetProportionalPosition(AlfaDRect aRect, bool bMaximize)
        {
            // Returns a copy of aRect passed through DeflatedRound; derived shapes can override
            // this virtual method for other placements.
            AlfaDRect result = aRect;
            result.DeflatedRound();
            return result;
        }

        // Drawing
        public override void Draw()
        {
            // Draws in layers: optional shadow, body fill, image, outline of the outer and inner
            // frames, then text. Nothing is drawn without a state.
            if (state == null) return;	// there is no diagram state to be the "owner" of this object

            AlfaDRect rect = new AlfaDRect(box);
            // The shadow offset is taken in whole units by truncating state.ShadowSize.
            int shadowSize = (int)state.ShadowSize;
            GraphicsPath m_Path = new GraphicsPath();
            Brush m_Brush = null;
            Pen m_Pen = null;

            if (shadow)			// desen shadow
            {
                // The shadow is the same form moved down and right by shadowSize; the path is
                // reset afterwards so that it can hold the body outline.
                rect.Left += shadowSize;
                rect.Top += shadowSize;

                if (BoxRounded) AddPathRectangle(m_Path, rect, roundSize);
                else AddPathRectangle(m_Path, rect);

                m_Brush = CreateShadowBrush(m_Path);
                m_Pen = CreateShadowPen();
                state.Graphics.DrawPath(m_Pen, m_Brush, m_Path);

                m_Path.Reset();
                m_Pen.Dispose();
                m_Brush.Dispose();

                // The body returns to its position but loses shadowSize in width and height, so
                // the shadow stays visible along the right and bottom edges.
                rect.Left -= shadowSize;
                rect.Top -= shadowSize;
                rect.Width -= shadowSize;
                rect.Height -= shadowSize;
            }
            m_Pen = CreatePen();
            m_Brush = CreateBrush(rect);

            // Only the outer form is in the path when it is filled; the inner frame is appended
            // afterwards, so the final DrawPath strokes both frames while the fill covers just the
            // outer one.
            if (BoxNormal) AddPathRectangle(m_Path, rect);
            else AddPathRectangle(m_Path, rect, roundSize);
            state.Graphics.FillPath(m_Brush, m_Path);

            AlfaDRect dbRect = AlfaDRect.Empty;
            double dbRoundSize = 0;
            // Computed on every draw, but the result is used only when the double-border bit is
            // set and doubleBorderSize is positive.
            GetDoubleBorderRectangleAndRoundSize(ref rect, ref dbRect, ref dbRoundSize);

            if ((BoxDoubleBorder)			// all frames of an overlayed form
                 && (doubleBorderSize > 0))
            {
                if (BoxNormal) AddPathRectangle(m_Path, dbRect);
                else AddPathRectangle(m_Path, dbRect, dbRoundSize);
            }
            // Images are drawn only in normal boxes, after the fill and before the outline, so the
            // stroke is painted over the image edge.
            if (BoxNormal && (image != null))
            // Draw in image in normal obx only
            {
                // draw image (image could not use Antialiasing mode desen Metafile Image)
                Rectangle destRect = state.ToDevRect(rect);

                // The destination is shrunk by about half the pen width so the image sits inside
                // the stroke: width 2 insets by 1, and width 3 by 2 (integer 3/2 = 1, plus 1). The
                // extra pixel added to width and height then gives back one unit on the right and
                // bottom.
                int width = (int)penAttr.Width;
                if (width % 2 == 0) destRect.Inflate(-width / 2, -width / 2);
                else destRect.Inflate(-width / 2 - 1, -width / 2 - 1);
                destRect.Width += 1;
                destRect.Height += 1;

                try
                {
                    // A failing image draw clears image, so later draws skip it.
                    DrawImage(image, destRect, imageScaling, Enabled);
                }
                catch
                {
                    image = null;
                }
            }

            state.Graphics.DrawPath(m_Pen, m_Path);

            AlfaDRect textRect = AlfaDRect.Empty;
            // Text uses the body rectangle after the shadow shrink, with the pen, double-border
            // and corner insets applied by GetTextRectangle; a rectangle with no area skips the
            // text.
            if (GetTextRectangle(rect, ref textRect))
            {
                DrawText(TextAttr, textRect, text);
            }
            m_Pen.Dispose();
            m_Brush.Dispose();
            m_Path.Dispose();
        }
        /// <summary>
        /// Fits the image into aDestRect according to aScaling, then draws it gray-scaled when
        /// disabled, plainly at opacity 1, or with a colour-matrix alpha otherwise. A null image,
        /// or a zero height in the aspect-fit paths, draws nothing.
        /// </summary>
        public void DrawImage(NodeImage anImage, Rectangle aDestRect, DiagramShapeImageScaling aScaling, bool bEnabled)
        {
            if (anImage == null) return;

            Size sourceSize = anImage.GetImageSize();
            Rectangle sourceRect = new Rectangle(0, 0, sourceSize.Width, sourceSize.Height);
            int tempWidth, tempHeight;

            switch (aScaling)
            {
                case DiagramShapeImageScaling.Scale:
                    if (sourceRect.Height == 0 || aDestRect.Height == 0) return;
                    // Scale keeps the aspect ratio and centres the image. For example, a 200x100
                    // image (ratio 2) in a 100x100 rectangle (ratio 1) takes the height branch:
                    // height 100 / 2 = 50, with top moved down by (100 - 50) / 2 = 25.
                    double imgRatio = (double)sourceRect.Width / (double)sourceRect.Height;
                    double objectRatio = (double)aDestRect.Width / (double)aDestRect.Height;
                    if (imgRatio < objectRatio)		// compression on the width needs
                    {
                        tempWidth = (int)(aDestRect.Height * imgRatio);
                        int left = aDestRect.Left + (aDestRect.Width - tempWidth) / 2;
                        aDestRect = new Rectangle(left, aDestRect.Top, tempWidth, aDestRect.Height);
                    }
                    else								// compression on height needs
                    {
                        tempHeight = (int)(aDestRect.Width / imgRatio);
                        int top = aDestRect.Top + (aDestRect.Height - tempHeight) / 2;
                        aDestRect = new Rectangle(aDestRect.Left, top, aDestRect.Width, tempHeight);
                    }
                    break;

                case DiagramShapeImageScaling.ScaleMin:
                case DiagramShapeImageScaling.ScaleMinPos:
                    // ScaleMin and ScaleMinPos first try the image at its zoomed natural size: a
                    // 16x16 image at zoom 2 becomes 32x32 and is used as it is if it fits, centred
                    // for ScaleMin and at the top-left for ScaleMinPos.
                    double state_zoom = state.ZoomFactor;
                    Size zoomedSize = (Size)new AlfaDSize((double)sourceRect.Width * state_zoom, (double)sourceRect.Height * state_zoom);

                    if ((zoomedSize.Width <= aDestRect.Width) && (zoomedSize.Height <= aDestRect.Height))
                    // zoomed image fits into destination rectangle
                    {
                        int destTop = aDestRect.Top;
                        int destLeft = aDestRect.Left;

                        if (aScaling == DiagramShapeImageScaling.ScaleMin)	// aligned in the center
                        {
                            destTop += (aDestRect.Height - zoomedSize.Height) / 2;
                            destLeft += (aDestRect.Width - zoomedSize.Width) / 2;
                        }
                        // else - aligned on the top-left
                        aDestRect = new Rectangle(destLeft, destTop, zoomedSize.Width, zoomedSize.Height);
                    }
                    else
                    {
                        // When the zoomed image does not fit, both modes fall back to the same
                        // centred aspect-fit as Scale, so ScaleMinPos is centred in this case too.
                        if (sourceRect.Height == 0 || aDestRect.Height == 0) return;
                        double imRatio = (double)sourceRect.Width / (double)sourceRect.Height;
                        double objRatio = (double)aDestRect.Width / (double)aDestRect.Height;

                        if (imRatio < objRatio)		// compression on the width needs
                        {
                            tempWidth = (int)(aDestRect.Height * imRatio);
                            int left = aDestRect.Left + (aDestRect.Width - tempWidth) / 2;
                            aDestRect = new Rectangle(left, aDestRect.Top, tempWidth, aDestRect.Height);
                        }
                        else								// compression on height needs
                        {
                            tempHeight = (int)(aDestRect.Width / imRatio);
                            int top = aDestRect.Top + (aDestRect.Height - tempHeight) / 2;
                            aDestRect = new Rectangle(aDestRect.Left, top, aDestRect.Width, tempHeight);
                        }
                    }
                    break;

                case DiagramShapeImageScaling.Stretch:
                default:
                    // Stretch and any other value leave aDestRect as given, so the whole source is
                    // stretched to it.
                    break;
            }

            if (!bEnabled)
            {
                // Disabled shapes ignore opacity and use the gray-scale attributes and matrix.
                state.Graphics.DrawImage(anImage, aDestRect, sourceRect, GraphicsUnit.Pixel, GrayScaleAttr, GrayScaleMatrix);
            }
            else
            {
                double opacity = GetOpacity();
                if (opacity == 1)
                {
                    state.Graphics.DrawImage(anImage, aDestRect, sourceRect, GraphicsUnit.Pixel);
                }
                else
                {
                    // Alpha is the fractional part of the absolute opacity: 0.4 stays 0.4, 1.25
                    // becomes 0.25 and -0.6 becomes 0.6. A whole number other than 1, such as 0 or
                    // 2, yields 0, so the image is drawn fully transparent.
                    double alpha = Math.Abs(opacity);
                    alpha = alpha - Math.Truncate(alpha);
                    ColorMatrix imageColorMatrix = new ColorMatrix(new float[][]
                        {
                            new float[] {1, 0, 0, 0, 0},
                            new float[] {0, 1, 0, 0, 0},
                            new float[] {0, 0, 1, 0, 0},
                            new float[] {0, 0, 0, 1, 0},
                            new float[] {0, 0, 0, 0, 1}
                        });
                    // Matrix33 is the alpha scaling entry of the identity colour matrix, so only
                    // transparency changes and the colours are kept.
                    imageColorMatrix.Matrix33 = (float)alpha;
                    ImageAttributes imageColorMatrixAttr = new ImageAttributes();
                    imageColorMatrixAttr.SetColorMatrix(imageColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                    state.Graphics.DrawImage(anImage, aDestRect, sourceRect, GraphicsUnit.Pixel, imageColorMatrixAttr, imageColorMatrix);
                    imageColorMatrixAttr.Dispose();
                }
            }
        }
        /// <summary>
        /// Strokes the outer form and, when enabled, the inner double-border frame, with no fill,
        /// image, shadow or text. The shadow is not painted, but the rectangle still loses the
        /// shadow size so that the frame lines up with the body Draw paints.
        /// </summary>
        public override void DrawFrame()
        {
            // Draws shape frame only (pen and brush)...
            GraphicsPath m_Path = new GraphicsPath();
            Pen m_Pen = null;

            int shadowSize = (int)state.ShadowSize;
            AlfaDRect rect = new AlfaDRect(box);
            if (shadow)
            {
                rect.Width -= shadowSize;
                rect.Height -= shadowSize;
            }
            m_Pen = CreatePen();
            Brush m_Brush = CreateBrush();

            if (BoxNormal) AddPathRectangle(m_Path, rect);
            else AddPathRectangle(m_Path, rect, roundSize);
            // The outer figure is closed before the inner frame is appended, so the two outlines
            // stay separate figures in one path.
            m_Path.CloseFigure();

            if ((BoxDoubleBorder)			// all frames of an overlayed form
                 && (doubleBorderSize > 0))
            {
                AlfaDRect dbRect = AlfaDRect.Empty;
                double dbRoundSize = 0;
                GetDoubleBorderRectangleAndRoundSize(ref rect, ref dbRect, ref dbRoundSize);

                if (BoxNormal) AddPathRectangle(m_Path, dbRect);
                else AddPathRectangle(m_Path, dbRect, dbRoundSize);
            }
            state.Graphics.DrawPath(m_Pen, m_Path);

            m_Pen.Dispose();
            m_Brush.Dispose();
            m_Path.Dispose();
        }
        public void DrawNavigationElement()
        {
            // The state decides where the marker goes and which points it has; an empty rectangle
            // or null points draw nothing.
            Rectangle navigationRect = state.GetNavigationElementRectangle(box, true);
            if ((navigationRect.Width > 0) && (navigationRect.Height > 0))
            {
                Point[] points = state.GetNavigationElementPoints(navigationRect);
                if (points != null)
                {
                    Brush brush = new SolidBrush(state.GetNavigationElementColor());
                    state.Graphics.FillPolygon(brush, points);
                    brush.Dispose();
                }
            }
        }

        /// <summary>
        /// Shrinks rect step by step into result: first by the pen inflation when the state asks
        /// for it, then by the double-border inset, then by a corner inset for rounded forms.
        /// Returns false only when the rectangle has no positive area after the pen step, and
        /// result is then left unchanged.
        /// </summary>
        public override bool GetTextRectangle(AlfaDRect rect, ref AlfaDRect result)
        // Calculate visible text rectangle into given rectangle area...
        {
            if ((state != null) && (state.UsePenWidthForTexts))
            // Pen width should be included in text outline calculation...
            {
                double inflate = PenInflation();
                rect.Inflate(-inflate, -inflate);
            }
            if ((rect.Height <= 0) || (rect.Width <= 0)) return false;

            if (BoxDoubleBorder)			// all frames of an overlayed form
            {
                // Uses the same inset cap as GetDoubleBorderRectangleAndRoundSize, applied here
                // whenever the DoubleBorder bit is set.
                double dbInflate = Math.Min((double)doubleBorderSize, Math.Min(rect.Width, rect.Height) / 2.0 - 1);
                result = rect.InflatedBy(-dbInflate, -dbInflate);
            }
            else result = rect;

            if (BoxRounded)
            {
                // The corner diameter follows the double-border scaling rule of
                // GetDoubleBorderRectangleAndRoundSize and is then floored at zero.
                double maxRS = Math.Min((double)roundSize, Math.Min(rect.Width, rect.Height));
                if (BoxDoubleBorder)
                {
                    double outerD = Math.Sqrt(rect.Width * rect.Width + rect.Height * rect.Height) / 2.0;
                    double innerD = Math.Sqrt(result.Width * result.Width + result.Height * result.Height) / 2.0;
                    maxRS = Math.Min(maxRS * innerD / outerD, Math.Min(result.Width, result.Height));
                }
                if (maxRS < 0) maxRS = 0;

                AlfaDRect ellRect = new AlfaDRect(result.TopLeft, new AlfaDSize(maxRS, maxRS));

                AlfaDPoint interPt = AlfaDPoint.Empty;
                AlfaDiagramEllipseShape tempEllipse = new AlfaDiagramEllipseShape(state);
                tempEllipse.PenAttr = penAttr;
                tempEllipse.Box = ellRect;
                AlfaDiagramLineSegmentShape tempLine = new AlfaDiagramLineSegmentShape(state);
                tempLine.Start = result.TopLeft;
                // A segment from the top-left corner to the centre of the corner circle crosses
                // the arc, and the offsets of that crossing from the circle's box become the
                // inset. For a circle of diameter 10 the crossing lies geometrically about 5 * (1
                // - 0.707) = 1.46 units in on each axis. If no crossing is found, a quarter of the
                // diameter is used instead.
                tempLine.End = new AlfaDPoint(result.Left + maxRS / 2, result.Top + maxRS / 2);
                if (tempEllipse.GetIntersectionPoint(tempLine, false, ref interPt) &&
                    (interPt.X < (result.Left + maxRS / 2) && interPt.Y < (result.Top + maxRS / 2)))
                {
                    result.Inflate(-(interPt.X - ellRect.Left), -(interPt.Y - ellRect.Top));
                }
                else result.Inflate(-maxRS / 4, -maxRS / 4);
            }
            return true;
        }
        public AlfaDPoint GetTiePoint(AlfaDiagramTiePosition tieInfo)
        // Retrieve tie index point...
        {
            // Turns the stored polar position (distance and angle from the box centre) into a
            // point via GetLinePoint and rounds it to whole units; SetTiePosition computes the
            // inverse, so a round trip can shift the point by that rounding.
            AlfaDPoint center = box.Center;
            AlfaDPoint result = GetLinePoint(tieInfo.Distance, tieInfo.Angle, center);
            result.Round();

            return result;
        }

        public void SetTiePosition(AlfaDiagramTiePosition tieInfo, AlfaDPoint point)
        // set tie index position...
        {
            // The angle and length come from a temporary segment from the box centre to the point,
            // so a later GetTiePoint rebuilds the point relative to wherever the box has since
            // moved.
            AlfaDiagramLineSegmentShape line = new AlfaDiagramLineSegmentShape(State);
            line.Start = box.Center;
            line.End = point;
            tieInfo.Angle = line.Angle;
            tieInfo.Distance = line.Length;
        }
        public override void RecalculateScalablePosition(ref AlfaDSize orgSize, ref AlfaDSize currSize)
        {
            // Does nothing until a layout has been saved, and a zero orgSize is skipped to avoid
            // dividing by zero.
            if (orgBox == null) return;

            if (orgSize.Width == 0 || orgSize.Height == 0) return;

            AlfaDRect rect = (AlfaDRect)orgBox;

            // Each coordinate is scaled by currSize over orgSize on its axis. For example, a saved
            // box (10,20,100,50) with orgSize 200x100 and currSize 400x300 gives (20,60,200,150).
            rect.X = (rect.X * currSize.Width) / orgSize.Width;
            rect.Y = (rect.Y * currSize.Height) / orgSize.Height;
            rect.Width = (rect.Width * currSize.Width) / orgSize.Width;
            rect.Height = (rect.Height * currSize.Height) / orgSize.Height;

            box = rect;
        }
        public override void RecalculateAnchoredPosition(AlfaDSize offsetSize)
        {
            // Moves or stretches the saved box by offsetSize according to anchor via
            // GetOffsetRectangle, and clamps any negative width or height to zero before storing
            // the result in box.
            if (orgBox == null) return;

            AlfaDRect rect = (AlfaDRect)orgBox;
            rect = GetOffsetRectangle(ref rect, ref offsetSize, anchor);

            if (rect.Width < 0) rect.Width = 0;		// avoid negative dimensions...
            if (rect.Height < 0) rect.Height = 0;

            box = rect;
        }
        public override void SaveLayoutPosition()
        {
            // Snapshots the current box as the base for later scalable or anchored recalculation.
            orgBox = box;
        }

        public void ResetBoxes(AlfaDRect aRect)
        {
            // Sets the current and the saved box together, so a following Recalculate call starts
            // from aRect.
            box = aRect;
            orgBox = box;
        }

        public void OffsetBoxes(double dx, double dy)
        {
            // Moves both rectangles by the same offset so they stay in step; orgBox must already
            // hold a rectangle, for example after SaveLayoutPosition or ResetBoxes.
            box.Offset(dx, dy);

            orgBox = ((AlfaDRect)orgBox).OffsetBy(dx, dy);
        }

        public override void RecalculateOriginalScalablePosition(ref AlfaDSize orgSize, ref AlfaDSize currSize)
        // Recalculate the original position of the "anchored" shape
        {
            // Works as the inverse of RecalculateScalablePosition, scaling the current box by
            // orgSize over currSize; with a zero current size, the box is saved unscaled. For
            // example, box (20,60,200,150) with orgSize 200x100 and currSize 400x300 gives back
            // (10,20,100,50).
            if (currSize.Width == 0 || currSize.Height == 0)
            {
                orgBox = box;
                return;
            }

            AlfaDRect rect = box;

            rect.X = (rect.X * orgSize.Width) / currSize.Width;
            rect.Y = (rect.Y * orgSize.Height) / currSize.Height;
            rect.Width = (rect.Width * orgSize.Width) / currSize.Width;
            rect.Height = (rect.Height * orgSize.Height) / currSize.Height;

            orgBox = rect;
        }
        public override void RecalculateOriginalPosition(AlfaDSize offsetSize)
        // Recalculate the original position of the "anchored" shape
        {
            // Derives the saved box from the current one through the same GetOffsetRectangle call
            // that RecalculateAnchoredPosition uses, with negative sizes clamped to zero.
            AlfaDRect rect = box;
            rect = GetOffsetRectangle(ref rect, ref offsetSize, anchor);

            if (rect.Width < 0) rect.Width = 0;		// avoid negative dimensions...
            if (rect.Height < 0) rect.Height = 0;

            orgBox = rect;
        }

        public override void RenderHtml5Svg()
        {
            // Renders the same layers as Draw to the state's HTML5/SVG graphics in device units;
            // it returns early when there is no state, no SVG graphics or an empty device box.
            if (state == null) return;	// there is no diagram state to be the "owner" of this object
            Html5SvgGraphics graph = state.GetHtml5SvgGraphics();
            if (graph == null) return;		// to render

            AlfaDRect devBox = state.ToDevDoubleRect(box);
            if (devBox.Width <= 0 || devBox.Height <= 0) return;

            AlfaDRect rect = new AlfaDRect(box);
            Size rs = Size.Empty;
            // The SVG path takes a whole-number corner size: 2.5 rounds away from zero to 3, and
            // non-rounded forms use 0.
            int roundSizeView = BoxRounded ? (int)(Math.Round(roundSize, MidpointRounding.AwayFromZero)) : 0;
            Rectangle fDevRect = Rectangle.Empty;
            Brush fBrush = null;
            Pen fPen = null;

            if (shadow)
            {
                // The SVG graphics supplies the shadow rectangle; the body then loses
                // state.ShadowSize in width and height as in Draw, but here without truncation to
                // whole units.
                AlfaDRect shadowRect = graph.GetShadowRectangle(rect);
                GetDevRectangleInfo(shadowRect, roundSizeView, ref fDevRect, ref rs);
                graph.DrawShadowRectangle(fDevRect, rs);
                rect.Width -= state.ShadowSize;
                rect.Height -= state.ShadowSize;
            }

            fPen = CreatePen();
            fBrush = CreateBrush(rect);
            GetDevRectangleInfo(rect, roundSizeView, ref fDevRect, ref rs);

            // A plain box with no image and no double border is drawn with one combined fill and
            // stroke; otherwise the fill, image, outer stroke and inner stroke are issued
            // separately, so the image sits between fill and outline.
            if (image == null && !BoxDoubleBorder)
            {
                graph.DrawRectangle(fPen, fBrush, fDevRect, rs);
            }
            else
            {
                graph.FillRectangle(fBrush, fDevRect, rs);

                AlfaDRect dbRect = AlfaDRect.Empty;
                double dbRoundSize = 0;
                GetDoubleBorderRectangleAndRoundSize(ref rect, ref dbRect, ref dbRoundSize);

                if (BoxNormal && (image != null))
                {
                    // Image placement copies Draw's pen-width inset and one-pixel widening, and a
                    // failing image is dropped in the same way.
                    Rectangle destRect = state.ToDevRect(rect);

                    int width = (int)penAttr.Width;
                    if (width % 2 == 0) destRect.Inflate(-width / 2, -width / 2);
                    else destRect.Inflate(-width / 2 - 1, -width / 2 - 1);
                    destRect.Width += 1;
                    destRect.Height += 1;

                    try
                    {
                        DrawImage(image, destRect, imageScaling, Enabled);
                    }
                    catch
                    {
                        image = null;
                    }
                }
                graph.DrawRectangle(fPen, fDevRect, rs);

                if (BoxDoubleBorder && doubleBorderSize > 0)
                {
                    // The inner frame passes the unrounded dbRoundSize to GetDevRectangleInfo,
                    // whereas the outer frame uses the whole-number corner size.
                    GetDevRectangleInfo(dbRect, dbRoundSize, ref fDevRect, ref rs);
                    graph.DrawRectangle(fPen, fDevRect, rs);
                }
            }

            AlfaDRect textRect = AlfaDRect.Empty;
            if (GetTextRectangle(rect, ref textRect))
            {
                DrawText(TextAttr, textRect, text);
            }
            fPen.Dispose();
            fBrush.Dispose();
        }

        public void RenderHtml5SvgFrame()
        {
            // Outline-only SVG counterpart of DrawFrame: the outer form is stroked, plus the inner
            // frame when the double-border bit is set and doubleBorderSize is positive; no shadow,
            // fill, image or text is drawn.
            if (state == null) return;	// there is no diagram state to be the "owner" of this object
            Html5SvgGraphics graph = state.GetHtml5SvgGraphics();
            if (graph == null) return;		// to render

            AlfaDRect devBox = state.ToDevDoubleRect(box);
            if (devBox.Width <= 0 || devBox.Height <= 0) return;

            AlfaDRect rect = new AlfaDRect(box);
            Size rs = Size.Empty;
            int roundSizeView = BoxRounded ? (int)(Math.Round(roundSize, MidpointRounding.AwayFromZero)) : 0;
            Rectangle fDevRect = Rectangle.Empty;
            Pen fPen = null;

            if (shadow)
            {
                rect.Width -= state.ShadowSize;
                rect.Height -= state.ShadowSize;
            }

            fPen = CreatePen();
            Brush fBrush = CreateBrush(rect);
            GetDevRectangleInfo(rect, roundSizeView, ref fDevRect, ref rs);

            if (!BoxDoubleBorder)
            {
                graph.DrawRectangle(fPen, fDevRect, rs);
            }
            else
            {
                AlfaDRect dbRect = AlfaDRect.Empty;
                double dbRoundSize = 0;
                GetDoubleBorderRectangleAndRoundSize(ref rect, ref dbRect, ref dbRoundSize);
                graph.DrawRectangle(fPen, fDevRect, rs);

                if (BoxDoubleBorder && doubleBorderSize > 0)
                {
                    GetDevRectangleInfo(dbRect, dbRoundSize, ref fDevRect, ref rs);
                    graph.DrawRectangle(fPen, fDevRect, rs);
                }
            }
            fPen.Dispose();
            fBrush.Dispose();
        }
    }

}
