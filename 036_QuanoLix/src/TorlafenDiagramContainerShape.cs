/*
 * Holds child diagram shapes inside a node shape's box and lays them out, draws them and hit-tests
 * them there. It also lets callers create and remove children through the object-manager
 * interface. Children keep positions relative to originalSize. Whenever Box or Shadow changes,
 * RecalculateLayoutContainer moves them using either anchored offsets or scaling. Drawing, SVG
 * rendering, intersection and active-area code first copy state.CurrCS, then call
 * SetContainerCurrCS so children work in coordinates local to the container's top-left corner, and
 * restore the copy afterwards. An optional background node shape can replace the container's own
 * painting, a named border item among the children gets its frame drawn after the others, and the
 * extra settings round-trip through a binary buffer and XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// The object-manager members cover only shapes held in this container: semantic nodes,
    /// connections, FindNode and CreateNode give empty or null results, and DynObjects is only
    /// written here, lazily created and appended to by CreateObject.
    /// </summary>
    public class AlfaDiagramContainerShape : AlfaDiagramNodeShape, IAlfaDiagramObjectManager
    {
        // Data members for container shapes with dynamic objects

        public List<AlfaDiagramObjectShape> DynObjects { get; set; }

        // internal data

        protected bool bVisibleBackgroundShape;
        /// <summary>
        /// Used only when bVisibleBackgroundShape is false: Draw and RenderHtml5Svg then paint this
        /// shape instead of the base node, and it supplies the back and border colours and the
        /// rounding used for clipping and intersection.
        /// </summary>
        protected AlfaDiagramNodeShape originalBackShape;
        /// <summary>
        /// Reference size against which children's saved positions are expressed; it is Empty until
        /// set, and GetProportionalPosition treats a zero width or height as "no reference".
        /// </summary>
        protected AlfaDSize originalSize = AlfaDSize.Empty;
        /// <summary>
        /// Child shapes in drawing order; FindByName and GetActiveReference return the first match
        /// in this order.
        /// </summary>
        protected AlfaDiagramObjectShapeArray shapes = new AlfaDiagramObjectShapeArray();
        /// <summary>
        /// Selects how RecalculateLayoutContainer, CreateObject and SetShapeAnchor reposition
        /// children; a value other than Anchored or Scalable leaves them where they are.
        /// </summary>
        protected AlfaDiagramLayoutType layoutType = AlfaDiagramLayoutType.Scalable;
        /// <summary>
        /// DesignName of the child treated as the border item; the empty string means there is
        /// none.
        /// </summary>
        protected string borderItem = "";

        /// <summary>
        /// Constructors
        /// </summary>
        public AlfaDiagramContainerShape()
        {
        }

        public AlfaDiagramContainerShape(AlfaDiagramDrawState aState) : base(aState)
        {
        }

        public AlfaDiagramContainerShape(AlfaDiagramContainerShape aShape) : base(aShape)
        {
            // The copy shares references with the source: the same child instances go into the new
            // list and the same back shape is assigned, so Clone must call CloneObjects
            // afterwards.
            originalSize = aShape.originalSize;
            layoutType = aShape.layoutType;
            borderItem = aShape.borderItem;
            bVisibleBackgroundShape = aShape.bVisibleBackgroundShape;
            originalBackShape = aShape.originalBackShape;
            for (int i = 0; i < aShape.shapes.Count; i++)
            {
                shapes.Add(aShape.shapes[i]);
            }
        }
        
        //ITorlafenDiagramObjectManager implementation

        AlfaDiagramObjectArray  IAlfaDiagramObjectManager.GetSemanticNodes()
        {
            // Returns a fresh empty array on each call.
            return new AlfaDiagramObjectArray();
        }

        AlfaDiagramLinkArray IAlfaDiagramObjectManager.GetConnections()
        {
            return new AlfaDiagramLinkArray();
        }

        IAlfaDiagramLink IAlfaDiagramObjectManager.FindLink(string aName)
        {
            // FindByName stops at the first shape with that name, so if an earlier non-link shape
            // has the same name the result is null even when a later link matches.
            AlfaDiagramObjectShape shape = FindByName(aName);
            if ((shape != null) && (shape is AlfaDiagramLinkShape))
            {
                return (AlfaDiagramLinkShape)shape;
            }

            return null;
        }

        /// <summary>
        /// Same first-match rule as FindLink: a non-node shape with the name earlier in the list
        /// yields null.
        /// </summary>
        public  IAlfaDiagramNodeBase FindNodeBase(string aName)
        {
            AlfaDiagramObjectShape shape = FindByName(aName);
            if ((shape != null) && (shape is AlfaDiagramNodeShape))
            {
                return (AlfaDiagramNodeShape)shape;
            }

            return null;
        }


        IAlfaDiagramNode IAlfaDiagramObjectManager.FindNode(string aName)
        {
            return null;
        }

        IAlfaDiagramNode IAlfaDiagramObjectManager.CreateNode(AlfaReference aRef, string itemSource, AlfaDRect rc)
        {
            return null;
        }

        /// <summary>
        /// Accepts the names in the NodeShapeName to EllipseShapeName constants; only node and
        /// ellipse shapes take rc as their Box, line and polygon shapes keep their default
        /// geometry, and an unknown name leaves objectShape null.
        /// </summary>
        public  IAlfaDiagramObject CreateObject(string objectName, AlfaDRect rc)
        {
            AlfaDiagramObjectShape objectShape = null;
            switch (objectName)
            {
                case NodeShapeName:
                    objectShape = new AlfaDiagramNodeShape(State);
                    ((AlfaDiagramNodeShape)objectShape).Box = rc;
                    break;
                case LineShapeName:
                    objectShape = new AlfaDiagramLineShape(State);
                    break;
                case PolygonShapeName:
                    objectShape = new AlfaDiagramPolygonShape(State);
                    break;
                case EllipseShapeName:
                    objectShape = new AlfaDiagramEllipseShape(State);
                    ((AlfaDiagramEllipseShape)objectShape).Box = rc;
                    break;
            }

            // DynObjects is created on first use rather than in a constructor, so it stays null
            // until CreateObject runs.
            if (DynObjects == null)
            {
                DynObjects = new List<AlfaDiagramObjectShape>();
            }

            DynObjects.Add(objectShape);

            if (objectShape != null)
            {
                // The new child's saved position is derived from the container's current size so a
                // later relayout puts it back where it was placed. With originalSize 200x100 and
                // box 300x150 the anchored offset is -100x-50.
                if (layoutType == AlfaDiagramLayoutType.Anchored)
                {
                    AlfaDSize sizeOffset = originalSize - box.Size;
                    objectShape.RecalculateOriginalPosition(sizeOffset);
                }
                else if (layoutType == AlfaDiagramLayoutType.Scalable)
                {
                    // A local copy of box.Size is passed by ref, so the callee cannot change the
                    // container's box through it.
                    AlfaDSize currSize = box.Size;
                    objectShape.RecalculateOriginalScalablePosition(ref originalSize, ref currSize);
                }
                // Only a created shape joins shapes; an unknown name returns null to the caller.
                shapes.Add(objectShape);
            }
            return objectShape; 
        }

        void IAlfaDiagramObjectManager.CreateLinkDecoration(IAlfaDiagramLink aLink, AlfaDecorationPosition aPosition,
                                                            string aText)
        {
        }

        void  IAlfaDiagramObjectManager.DeleteObject(IAlfaDiagramObject anObject)
        {
            // Removes only the first occurrence and ignores objects not in shapes; DynObjects is
            // not touched.
            int index = shapes.IndexOf(anObject);
            if (index != -1)
            {
                shapes.RemoveAt(index);
            }
        }

        IAlfaDiagramLink IAlfaDiagramObjectManager.CreateConnection(IAlfaDiagramNode from, IAlfaDiagramNode to,
                                                                    AlfaReference aRef, string itemSource)
        {
            // The new link is built with the container's State, added to shapes, and its ends are
            // cast to AlfaDiagramNodeShape, so passing any other IAlfaDiagramNode throws
            // InvalidCastException.
            AlfaDiagramLinkShape objectShape = new AlfaDiagramLinkShape(State);

            objectShape.From = (AlfaDiagramNodeShape)from;
            objectShape.To = (AlfaDiagramNodeShape)to;
            objectShape.ObjRef = aRef;

            // From and To are assigned first, before the initial points are set.
            objectShape.SetInitialPoints();

            shapes.Add(objectShape);

            return objectShape;
        }

        IAlfaDiagramLink IAlfaDiagramObjectManager.CreateConnection(IAlfaDiagramNode from, IAlfaDiagramNode to,
                                                                    string itemSource)
        {
            // Differs from the other overload: both arrow styles are set to None and no ObjRef is
            // assigned.
            AlfaDiagramLinkShape objectShape = new AlfaDiagramLinkShape(State);

            objectShape.StartArrow.Style = AlfaLinkArrowStyle.None;
            objectShape.EndArrow.Style = AlfaLinkArrowStyle.None;

            objectShape.From = (AlfaDiagramNodeShape)from;
            objectShape.To = (AlfaDiagramNodeShape)to;
            objectShape.SetInitialPoints();

            shapes.Add(objectShape);

            return objectShape;
        }

        void IAlfaDiagramObjectManager.SubstituteReference(IAlfaDiagramObject anObject, AlfaReference newRef)
        {
            // Objects that are not AlfaDiagramObjectShape are ignored; for a nested container the
            // ObjRef setter also passes the reference on to its children.
            if (anObject is AlfaDiagramObjectShape)
            {
                ((AlfaDiagramObjectShape)anObject).ObjRef = newRef;
            }
        }

        //new methods

        public void SetShapeAnchor(AlfaDiagramObjectShape aShape, AnchorStyles anAnchor)
        {
            // Applies the same anchored or scalable recalculation as CreateObject, so the shape's
            // saved position matches the new anchor at the container's current size; the shape is
            // not required to be in shapes.
            aShape.Anchor = anAnchor;

            if (layoutType == AlfaDiagramLayoutType.Anchored)
            {
                AlfaDSize sizeOffset = originalSize - box.Size;
                aShape.RecalculateOriginalPosition(sizeOffset);
            }
            else if (layoutType == AlfaDiagramLayoutType.Scalable)
            {
                AlfaDSize currSize = box.Size;
                aShape.RecalculateOriginalScalablePosition(ref originalSize, ref currSize);
            }
        }

        /// <summary>
        /// Linear search by DesignName; it returns the first match, or null when nothing matches or
        /// the list is empty.
        /// </summary>
        public AlfaDiagramObjectShape FindByName(string aName)
        {
            for (int i = 0; i < shapes.Count; i++)
            {
                AlfaDiagramObjectShape obj = shapes[i];
                if (obj.DesignName == aName)
                {
                    return obj;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first node child flagged as BoxContentPlaceholder, or null; non-node shapes
        /// are skipped.
        /// </summary>
        public AlfaDiagramNodeShape FindContentPlaceholder()
        {
            for (int i = 0; i < shapes.Count; i++)
            {
                AlfaDiagramObjectShape shape = shapes[i];
                if (shape is AlfaDiagramNodeShape)
                {
                    AlfaDiagramNodeShape node = (AlfaDiagramNodeShape) shape;
                    if (node.BoxContentPlaceholder)
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        public bool HasContentPlaceholder()
        {
            AlfaDiagramNodeShape placeHolder = FindContentPlaceholder();
            return placeHolder != null;
        }

        public string BorderItem
        {
            get
            {
                return borderItem;
            }
            set
            {
                borderItem = value;
            }
        }

        //implementation of virtual methods

        public override AlfaDiagramDrawState State
        {
            get
            {
                return state;
            }
            // The new state goes to the back shape and to every current child so they all convert
            // coordinates with the same draw state.
            set
            {
                state = value;

                //set the same value to all the children shapes
                if (originalBackShape != null)
                {
                    originalBackShape.State = value;
                }

                for (int i = 0; i < shapes.Count; i++)
                {
                    shapes[i].State = value;
                }
            }
        }

        public override AlfaReference ObjRef
        {
            get
            {
                return objRef;
            }
            // The reference is copied to every child but not to the back shape.
            set
            {
                objRef = value;
                //set the same value to all the children shapes
                for (int i = 0; i < shapes.Count; i++)
                {
                    shapes[i].ObjRef = value;
                }
            }
        }

        public AlfaDSize OriginalSize
        {
            get { return originalSize; }
            set { originalSize = value; }
        }

        public AlfaDiagramLayoutType LayoutType
        {
            get { return layoutType; }
            set { layoutType = value; }
        }

        public AlfaDiagramObjectShapeArray Shapes
        {
            get { return shapes; }
        }

        public AlfaDiagramNodeShape OriginalBackShape
        {
            get { return originalBackShape; }
            set { originalBackShape = value; }
        }

        public override bool Enabled
        {
            get
            {
                return bEnabled;
            }
            // Unlike ObjRef, Enabled is also passed to the back shape.
            set
            {
                bEnabled = value;
                //set the same value to all the children shapes
                if (originalBackShape != null)
                {
                    originalBackShape.Enabled = bEnabled;
                }
                for (int i = 0; i < shapes.Count; i++)
                {
                    shapes[i].Enabled = bEnabled;
                }
            }
        }

        public override AlfaDRect Box
        {
            get
            {
                return base.Box;
            }
            // base.Box is set first because RecalculateLayoutContainer reads box.Size to compute
            // the children's offset or scale.
            set
            {
                base.Box = value;
                RecalculateLayoutContainer();
            }
        }

        public override bool Shadow
        {
            get
            {
                return shadow;
            }

            // The shadow flag changes the size available to children, so the layout is
            // recalculated after it is stored.
            set
            {
                base.Shadow = value;
                RecalculateLayoutContainer();
            }
        }

        public bool VisibleBackgroundShape
        {
            get { return bVisibleBackgroundShape; }
            set { bVisibleBackgroundShape = value; }
        }

        public override double Opacity
        {
            get
            {
                return opacity;
            }
            // Children receive the value as ParentOpacity, leaving their own Opacity unchanged.
            set
            {
                opacity = value;
                //set the same value to all the children shapes
                for (int i = 0; i < shapes.Count; i++)
                {
                    shapes[i].ParentOpacity = value;
                }
            }
        }

        /// <summary>
        /// Collects clickable rectangles for the container and its children in device coordinates,
        /// limited to devClipRect; nothing is added, children included, when the box does not
        /// overlap the clip.
        /// </summary>
        public override void GetActiveAreas(ref Rectangle devClipRect, AlfaItemActiveAreaArray areas)
        {
            if (state == null)
            {
                return;
            }

            AlfaDRect devRect = state.ToDevDoubleRect(box);
            Rectangle rcDev = AlfaDRect.Round(devRect);
            rcDev.Intersect(devClipRect);
            if ((rcDev.Width > 0) && ((rcDev.Height > 0)))
            {
                // The container gets an area when either activeRef or objRef is set, and the area
                // itself is built with objRef.
                AlfaReference aRef = activeRef;
                if (aRef.IsEmpty)
                {
                    aRef = objRef;
                }

                if (!aRef.IsEmpty)
                {
                    AlfaItemActiveArea area = new AlfaItemActiveArea(rcDev, objRef, toolTip, bSubmit);
                    area.Name = designName;
                    area.NavigationUrl = navigationUrl;
                    areas.Add(area);
                }

                // Children report areas in container-local coordinates; the outer coordinate
                // system is copied here and restored at the end so the caller's state is
                // unchanged.
                AlfaCoordinateSystem prevCS = new AlfaCoordinateSystem(state.CurrCS);
                SetContainerCurrCS(devRect);

                for (int i = 0; i < shapes.Count; i++)
                {
                    AlfaDiagramObjectShape obj = shapes[i];
                    // Nested containers always recurse because their own children may be active;
                    // leaf children are only asked when they have an active reference, a tooltip
                    // or a URL.
                    if (obj is AlfaDiagramContainerShape)
                    {
                        // The clipped container rectangle becomes the clip for the child, so child
                        // areas cannot extend outside the container.
                        obj.GetActiveAreas(ref rcDev, areas);
                    }
                    else
                    {
                        if ((!obj.ActiveRef.IsEmpty) || (!string.IsNullOrEmpty(obj.ToolTip)) ||
                            (!string.IsNullOrEmpty(obj.NavigationUrl)))
                        {
                            obj.GetActiveAreas(ref rcDev, areas);
                        }
                    }
                }

                state.CurrCS.Set(prevCS);
            }
        }

        /// <summary>
        /// Same test as GetActiveAreas for the container alone: an area only when state is set, the
        /// device rectangle is not empty and activeRef or objRef is set.
        /// </summary>
        public override AlfaItemActiveArea GetSemanticArea()
        {
            AlfaItemActiveArea result = null;

            if (state != null)
            {
                Rectangle rcDev = AlfaDRect.Round(state.ToDevDoubleRect(box));
                if ((rcDev.Width > 0) && (rcDev.Height > 0))
                {
                    AlfaReference aRef = activeRef;
                    if (aRef.IsEmpty)
                    {
                        aRef = objRef;
                    }

                    if (!aRef.IsEmpty)
                    {
                        result = new AlfaItemActiveArea(rcDev, objRef, toolTip, bSubmit);
                        result.Name = designName;
                        result.NavigationUrl = navigationUrl;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A point outside the box gives Empty. Inside, the first child, in shapes order, whose
        /// reference is set and differs from the container's objRef wins; otherwise activeRef is
        /// used, and objRef when activeRef is empty. Unlike the other methods, state is not checked
        /// for null.
        /// </summary>
        public override AlfaReference GetActiveReference(AlfaDPoint point)
        {
            AlfaReference result = AlfaReference.Empty;
            if (box.Contains(point))
            {
                AlfaDRect devRect = state.ToDevDoubleRect(box);

                //convert from logical to device and back so we ensure that mouse and device points match
                Point pDev = state.ToDevPoint(point);

                AlfaCoordinateSystem prevCS = new AlfaCoordinateSystem(state.CurrCS);
                SetContainerCurrCS(devRect);
                // The point is taken to device pixels under the outer coordinate system and back
                // to logical under the container's, so children compare it in their own local
                // coordinates.
                AlfaDPoint pLog = state.ToLogPoint(pDev);
                for (int i = 0; i < shapes.Count; i++)
                {
                    AlfaReference itemRef = shapes[i].GetActiveReference(pLog);
                    // Children carrying the container's own reference are passed over so a more
                    // specific reference from a later child can still win.
                    if ((!itemRef.IsEmpty) && (!itemRef.Equals(objRef)))
                    {
                        result = itemRef;
                        break;
                    }
                }

                if (result.IsEmpty)
                {
                    if (!activeRef.IsEmpty)
                    {
                        result = activeRef;
                    }
                    else
                    {
                        result = objRef;
                    }
                }

                // Restores the caller's coordinate system before returning.
                state.CurrCS.Set(prevCS);
            }

            return result;
        }

        //new virtual methods


        /// <summary>
        /// Used by Torlafen telepath
        /// </summary>
        public override void PutIntoBuffer(AlfaBuffer buffer)
        {
            // The base data comes first, then a version number and the flag, and GetFromBuffer
            // reads them back in the same order.
            base.PutIntoBuffer(buffer);
            int version = 600;
            buffer.Put(version);
            buffer.Put(bVisibleBackgroundShape);
        }

        /// <summary>
        /// Used by Torlafen telepath
        /// </summary>
        public override void GetFromBuffer(AlfaBuffer buffer)
        {
            base.GetFromBuffer(buffer);
            int version = buffer.GetInt();

            // Data with a version below 600 carries no flag, so the field keeps its current value.
            if (version >= 600)
            {
                bVisibleBackgroundShape = buffer.GetBoolean();
            }
        }

        /// <summary>
        /// CustomContent is read before the layout attributes because OriginalSize, LayoutType and
        /// BorderItem are only read when it is true. Missing attributes leave values unchanged, and
        /// Enum.Parse throws on a LayoutType name it does not know.
        /// </summary>
        protected override void ReadXmlAttributes(XmlReader reader)
        {
            base.ReadXmlAttributes(reader);
            string strValue = reader.GetAttribute("VisibleBackgroundShape");
            if (strValue != null)
            {
                bVisibleBackgroundShape = XmlConvert.ToBoolean(strValue);
            }

            strValue = reader.GetAttribute("CustomContent");
            if (strValue != null)
            {
                CustomContent = XmlConvert.ToBoolean(strValue);
            }

            if (CustomContent)
            {
                strValue = reader.GetAttribute("OriginalSize");
                if (strValue != null)
                {
                    OriginalSize = XmlSerializableUtils.DSizeFromXmlString(strValue);
                }

                strValue = reader.GetAttribute("LayoutType");
                if (strValue != null)
                {
                    LayoutType = (AlfaDiagramLayoutType)Enum.Parse(typeof(AlfaDiagramLayoutType), strValue);
                }

                strValue = reader.GetAttribute("BorderItem");
                if (strValue != null)
                {
                    BorderItem = strValue;
                }
            }
        }

        protected override void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            
            // The flag is written only when true; a reader that finds no attribute keeps its
            // default false.
            if (bVisibleBackgroundShape)
            {
                writer.WriteAttributeString("VisibleBackgroundShape", XmlConvert.ToString(bVisibleBackgroundShape));
            }

            // Layout data is written only for custom content, mirroring ReadXmlAttributes.
            // LayoutType is always written then, while OriginalSize and BorderItem are written
            // only when set.
            if (CustomContent)
            {
                if (OriginalSize != AlfaDSize.Empty)
                {
                    writer.WriteAttributeString("OriginalSize", XmlSerializableUtils.DSizeToXmlString(OriginalSize));
                }

                writer.WriteAttributeString("LayoutType", LayoutType.ToString());

                if (!string.IsNullOrEmpty(BorderItem))
                {
                    writer.WriteAttributeString("BorderItem", BorderItem);
                }
            }

        }

        /// <summary>
        /// These names are shared by CreateObject, CreateShapeByName and GetShapeNameFromType, so
        /// XML element names and creatable object names stay the same.
        /// </summary>
        private const string NodeShapeName = "Node";
        private const string LineShapeName = "Line";
        private const string PolygonShapeName = "Polygon";
        private const string EllipseShapeName = "Ellipse";

        /// <summary>
        /// Handles the Shapes and OriginalBackShape child elements and passes every other element
        /// to the base class.
        /// </summary>
        protected override void ReadXmlElement(XmlReader reader)
        {
            string localName = reader.Name;
            switch (localName)
            {
                case "Shapes":
                    bool bShapes = true;
                    // Reads until the first end tag named Shapes; each recognised child element is
                    // created, reads itself, and is appended to the existing list without clearing
                    // it.
                    while (bShapes && reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.EndElement:
                                if (reader.Name == "Shapes")
                                {
                                    bShapes = false;
                                }
                                break;
                            case XmlNodeType.Element:
                                string innerName = reader.Name;
                                AlfaDiagramObjectShape innerObject = CreateShapeByName(innerName);
                                // Elements whose names CreateShapeByName does not recognise are
                                // not read by any shape; the loop simply moves past them.
                                if (innerObject != null)
                                {
                                    innerObject.ReadXml(reader, innerName);
                                    shapes.Add(innerObject);
                                }
                                break;
                        }
                    }
                    break;
                case "OriginalBackShape":
                    bool bBackShape = true;
                    while (bBackShape && reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.EndElement:
                                if (reader.Name == "OriginalBackShape")
                                {
                                    bBackShape = false;
                                }
                                break;
                            case XmlNodeType.Element:
                                string innerName = reader.Name;
                                // Shapes that are not node shapes fail the as-cast and are
                                // ignored; if several elements qualify, the last one read becomes
                                // the back shape.
                                AlfaDiagramNodeShape innerObject = CreateShapeByName(innerName) as AlfaDiagramNodeShape;
                                if (innerObject != null)
                                {
                                    innerObject.ReadXml(reader, innerName);
                                    OriginalBackShape = innerObject;
                                }
                                break;
                        }
                    }
                    break;
                default:
                    base.ReadXmlElement(reader);
                    break;
            }
        }

        /// <summary>
        /// New shapes get the container's current state; null means the name is not one of the four
        /// known shape names.
        /// </summary>
        private AlfaDiagramObjectShape CreateShapeByName(string aShapeName)
        {
            switch (aShapeName)
            {
                case NodeShapeName:
                    return new AlfaDiagramNodeShape(state);
                case LineShapeName:
                    return new AlfaDiagramLineShape(state);
                case PolygonShapeName:
                    return new AlfaDiagramPolygonShape(state);
                case EllipseShapeName:
                    return new AlfaDiagramEllipseShape(state);
            }
            return null;
        }

        protected override void WriteXmlElements(AlfaXmlWriter writer)
        {
            base.WriteXmlElements(writer);
            // Child and back-shape elements are written only for custom content, matching what
            // ReadXmlElement expects.
            if (CustomContent)
            {
                if (shapes.Count > 0)
                {
                    writer.WriteStartElement("Shapes");
                    // Shapes with no known element name are skipped. Node children get
                    // CustomContent set to true as a side effect before they are written.
                    foreach (AlfaDiagramObjectShape innerObject in shapes)
                    {
                        string shapeName = GetShapeNameFromType(innerObject);
                        if (shapeName != null)
                        {
                            AlfaDiagramNodeShape nodeShape = innerObject as AlfaDiagramNodeShape;
                            if (nodeShape != null) nodeShape.CustomContent = true;
                            innerObject.WriteXml(writer, shapeName);
                        }
                    }
                    writer.WriteEndElement();
                }

                if (OriginalBackShape != null)
                {
                    // The wrapper element is written even if the back shape has no known name, and
                    // is then empty.
                    writer.WriteStartElement("OriginalBackShape");
                    string shapeName = GetShapeNameFromType(OriginalBackShape);
                    if (shapeName != null)
                    {
                        OriginalBackShape.WriteXml(writer, shapeName);
                    }
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Ellipse is tested before Node, so an ellipse shape that also counts as a node shape is
        /// written as Ellipse; the order of these tests matters.
        /// </summary>
        private string GetShapeNameFromType(AlfaDiagramObjectShape aShape)
        {
            if (aShape is AlfaDiagramEllipseShape)
            {
                return EllipseShapeName;
            }
            else if (aShape is AlfaDiagramNodeShape)
            {
                return NodeShapeName;
            }
            else if (aShape is AlfaDiagramPolygonShape)
            {
                return PolygonShapeName;
            }
            else if (aShape is AlfaDiagramLineShape)
            {
                return LineShapeName;
            }
            return null;
        }

        public override object Clone()
        {
            // The copy constructor shares the children, and CloneObjects then runs on the copy.
            AlfaDiagramContainerShape obj = new AlfaDiagramContainerShape(this);
            obj.CloneObjects();
            return obj;
        }

        /// <summary>
        /// When originalSize is not zero, returns a rectangle inside aRect that keeps the
        /// container's original proportions; otherwise aRect passes through unchanged before
        /// rounding.
        /// </summary>
        public override AlfaDRect GetProportionalPosition(AlfaDRect aRect, bool bMaximize)
        {
            AlfaDRect aResult = aRect;
            if ((originalSize.Width != 0) && (originalSize.Height != 0))
            {
                // When not maximising and the original size fits in both directions, the result is
                // the original size centred. With original 100x50 and aRect 300x200, the offsets
                // are (100,75) and the result is 100x50 at Left+100, Top+75.
                if (!bMaximize && (originalSize.Width < aRect.Width) && (originalSize.Height < aRect.Height))
                {
                    double offsetX = (aRect.Width - originalSize.Width) / 2;
                    double offsetY = (aRect.Height - originalSize.Height) / 2;

                    aResult.Left = aRect.Left + offsetX;
                    aResult.Top = aRect.Top + offsetY;
                    aResult.Width = originalSize.Width;
                    aResult.Height = originalSize.Height;

                }
                else
                {
                    AlfaDRect rect = aRect;
                    // Otherwise the result fits the aspect ratio. With original 200x100 (aspect 2)
                    // and rect 300x300 (aspect 1), imgAspect is larger, so the height becomes
                    // 300/2=150 and Top moves down by (300-150)/2=75.
                    double imgAspect = originalSize.Width / (double)originalSize.Height;
                    // A zero-height rect skips the fit and returns aRect as it was.
                    if (rect.Height != 0)
                    {
                        double rectAspect = rect.Width / (double)rect.Height;

                        if (imgAspect > rectAspect)
                        {
                            double height = rect.Width / imgAspect;
                            rect.Top += (rect.Height - height) / 2;
                            rect.Height = height;
                        }
                        else
                        {
                            double width = rect.Height * imgAspect;
                            rect.Left += (rect.Width - width) / 2;
                            rect.Width = width;
                        }
                        aResult = rect;
                    }
                }
            }

            aResult.DeflatedRound();
            return aResult;
        }

        public override Color GetBackBrushColor()
        {
            // The back shape supplies the colour only when it exists and the container's own
            // background is hidden.
            if (bVisibleBackgroundShape == true || this.originalBackShape == null)
            {
                return base.GetBackBrushColor();
            }
            else
            {
                return this.originalBackShape.GetBackBrushColor();
            }
        }

        public override Color GetBorderColor()
        {
            if (bVisibleBackgroundShape == true || this.originalBackShape == null)
            {
                return base.GetBorderColor();
            }
            else
            {
                return this.originalBackShape.GetBorderColor();
            }
        }

        /// <summary>
        /// Returns early with no state or an empty device rectangle. The container's own node
        /// drawing happens only when bVisibleBackgroundShape is true; children are drawn only when
        /// there are children or a back shape.
        /// </summary>
        public override void Draw()
        {

            if (state == null)
            {
                return;
            }
            
            AlfaDRect devRect = state.ToDevDoubleRect(box);

            if ((devRect.Width <= 0) || (devRect.Height <= 0))
            {
                return;
            }

            if (bVisibleBackgroundShape)
            {
                base.Draw();
            }

            if ((shapes.Count > 0) || (originalBackShape != null))
            {
                // The outer coordinate system is copied so it can be restored after drawing
                // children in container-local coordinates.
                AlfaCoordinateSystem prevCS = new AlfaCoordinateSystem(state.CurrCS);
                SetContainerCurrCS(devRect);
                Region prevClip = null;

                // In preview mode no clip is read or changed, so the children draw without
                // clipping.
                if (!state.PreviewMode)
                {
                    prevClip = state.Graphics.Clip;
                }
                Rectangle rect = AlfaDRect.Round(devRect);
                // The rectangle is widened by one pixel so the right and bottom edges of children
                // fall inside the clip.
                rect.Width++;
                rect.Height++;

                Region clipRegion;

                double roundSize = 0;
                bool box_rounded = false;

                if (BoxRounded == true)
                {
                    roundSize = this.roundSize;
                    box_rounded = true;
                }
                // When the back shape is used, its rounding takes priority over the container's
                // own.
                if ((bVisibleBackgroundShape == false) && (originalBackShape != null) && (originalBackShape.BoxRounded == true))
                {
                    roundSize = originalBackShape.RoundSize;
                    box_rounded = true;
                }

                if (box_rounded == true)
                {
                    // GetDevRoundSizeInfo takes rect by ref and may change it; a zero round width
                    // or height falls back to a plain rectangular region.
                    rect.Inflate(1, 1);
                    Size roundSizeInfo = GetDevRoundSizeInfo(roundSize, ref rect);

                    if ((roundSizeInfo.Width == 0) || (roundSizeInfo.Height == 0))
                    {
                        clipRegion = new Region(rect);
                    }
                    else
                    {
                        System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                        AddPathRectangle(path, rect, roundSizeInfo);
                        clipRegion = new Region(path);
                        path.Dispose();
                    }
                }
                else
                {
                    clipRegion = new Region(rect);
                }

                if ((bVisibleBackgroundShape == false) && (originalBackShape != null))
                {
                    if (!state.PreviewMode)
                    {
                        // The clip is narrowed to the container region for the back shape only and
                        // then returned to the saved clip.
                        state.Graphics.IntersectClip(clipRegion);
                    }
                    originalBackShape.Draw();
                    if (!state.PreviewMode)
                    {
                        state.Graphics.SetClip(prevClip, CombineMode.Replace);
                    }
                }
                
                // Each child is clipped to the container region and the clip is reset afterwards,
                // so the narrowing applies to one child at a time and does not build up.
                for (int n = 0; n < shapes.Count; n++)
                {
                    AlfaDiagramObjectShape shape = shapes[n];

                    if (shape.Visible)
                    {
                        // The border item is skipped here unless it is the first child, then drawn
                        // at index 0 like any other shape; in either case its frame is drawn after
                        // the loop.
                        if ((borderItem != "") && (shape.DesignName == borderItem))
                        {
                            //Do not draw the border item until all the shapes are drawn
                            if (n > 0)
                            {
                                continue;
                            }
                        }
                        //Clip covering surfaces????
                        //The exclude option paints all type of overlapping shapes and crashes the draw of the container
                        //if we use intersect indexed drawing shapes will show nice colors due to some Gdi issues
                        if (!state.PreviewMode)
                        {
                            state.Graphics.IntersectClip(clipRegion);
                        }
                        shape.Draw();
                        if (!state.PreviewMode)
                        {
                            state.Graphics.SetClip(prevClip, CombineMode.Replace);
                        }
                    }
                }
                
                // Drawing the frame after all children keeps it on top of them; FindBorderItem
                // returns null when no child has the border name or the match is not a node.
                AlfaDiagramNodeShape borderShape = FindBorderItem();
                if (borderShape != null)
                {
                    borderShape.DrawFrame();
                }
                
                // The saved clip is null in preview mode, so it is only disposed when it was read.
                if (prevClip != null)
                {
                    prevClip.Dispose();
                }
                clipRegion.Dispose();
                // Restores the caller's coordinate system after all child drawing.
                state.CurrCS.Set(prevCS);
            }
        }        

        /// <summary>
        /// Connection points use the same rules as intersections.
        /// </summary>
        public override bool GetConnectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        {
            return GetIntersectionPoint(line, bUsePen, ref point);
        }

        /// <summary>
        /// Finds where a line meets the container's visible outline. The shape used depends on the
        /// case: the base node when the background is shown, a plain or back-shape-styled box when
        /// there are no children or a back shape exists, the border item when one is set, or
        /// otherwise the child intersection nearest the line start.
        /// </summary>
        public override bool GetIntersectionPoint(AlfaDiagramLineSegmentShape line, bool bUsePen, ref AlfaDPoint point)
        {
            if (state == null)
            {
                return false;
            }

            AlfaDiagramNodeShape shape = null;
            if (bVisibleBackgroundShape)
            {
                return base.GetIntersectionPoint(line, bUsePen, ref point);
            }
            
            // A temporary node with the same box stands in for the outline. When a back shape
            // exists, it copies the back shape's rounding and pen so the link ends on the visible
            // border.
            if (this.box.Width == 0 || this.box.Height == 0 || shapes.Count == 0 || originalBackShape != null)
            {
                shape = new AlfaDiagramNodeShape(state);
                shape.Box = box;
                if (originalBackShape != null)
                {
                    shape.BoxRounded = originalBackShape.BoxRounded;
                    shape.RoundSize = originalBackShape.RoundSize;
                    shape.PenAttr = originalBackShape.PenAttr;
                }
                return shape.GetIntersectionPoint(line, bUsePen, ref point);
            }

            // The line ends are converted to device points under the outer coordinate system, then
            // to container-local logical points once SetContainerCurrCS has run.
            AlfaDPoint devStart = state.ToDevDoublePoint(line.Start);
            AlfaDPoint devEnd = state.ToDevDoublePoint(line.End);

            Size sizeDev = state.ToDevSize(box.Size);

            if ((sizeDev.Width == 0) || (sizeDev.Height == 0))
            {
                shape = new AlfaDiagramNodeShape(state);
                shape.Box = box;
                return shape.GetIntersectionPoint(line, false, ref point);
            }

            AlfaDRect devRect = state.ToDevDoubleRect(box);

            AlfaCoordinateSystem prevCS = new AlfaCoordinateSystem(state.CurrCS);

            SetContainerCurrCS(devRect);

            AlfaDiagramLineSegmentShape tmpLine = new AlfaDiagramLineSegmentShape(line);

            tmpLine.Start = state.ToLogPoint(devStart);
            tmpLine.End = state.ToLogPoint(devEnd);

            AlfaDPoint tmpPoint = AlfaDPoint.Empty, resultPoint = AlfaDPoint.Empty;
            AlfaDiagramNodeShape centralShape = FindBorderItem();
            if (centralShape != null)
            {
                // Only the border item is tested. A failure returns false with no box fallback,
                // and the coordinate system is restored on both paths.
                bool bResult = centralShape.GetIntersectionPoint(tmpLine, bUsePen, ref tmpPoint);
                if (bResult)
                {
                    // The local hit point is taken to device under the container system, then to
                    // logical after the outer system is restored, so the caller gets it in its own
                    // coordinates.
                    devStart = state.ToDevDoublePoint(tmpPoint);
                }
                state.CurrCS.Set(prevCS);
                if (bResult)
                {
                    point = state.ToLogPoint(devStart);
                    return true;
                }
                
                return false;
            }
            else
            {
                double minDist = double.MaxValue;

                for (int i = 0; i < shapes.Count; i++)
                {
                    if (shapes[i].GetIntersectionPoint(tmpLine, bUsePen, ref tmpPoint))
                    {
                        // Distance is measured in container coordinates from the line start, and
                        // the smallest one wins. With hits at 5 and 12 units, the one at 5 is
                        // kept.
                        double dist = SegmentLength(tmpLine.Start, tmpPoint);
                        if (dist < minDist)
                        {
                            resultPoint = tmpPoint;
                            minDist = dist;
                        }
                    }
                }

                if (minDist < double.MaxValue)
                {
                    devStart = state.ToDevDoublePoint(resultPoint);
                }

                state.CurrCS.Set(prevCS);

                if (minDist < double.MaxValue)
                {
                    point = state.ToLogPoint(devStart);
                    // A child hit that falls outside the container box is rejected and the method
                    // falls through to the plain box intersection.
                    if (box.Contains(point))
                    {
                        return true;
                    }
                }
            }
            // Default when no child was hit or the hit lay outside the box; the pen is ignored.
            shape = new AlfaDiagramNodeShape(state);
            shape.Box = box;
            return shape.GetIntersectionPoint(line, false, ref point);
        }

        /// <summary>
        /// Returns a named child node's rectangle in the container's outer logical coordinates, or
        /// the container's own box when there is no state, no size, no children or no such node.
        /// </summary>
        public override AlfaDRect GetItemRectangle(string itemName)
        {
            if (state == null)
            {
                return box;
            }

            if (this.box.Width == 0 || this.box.Height == 0 || shapes.Count == 0)
            {
                return box;
            }

            Size sizeDev = state.ToDevSize(box.Size);

            if ((sizeDev.Width == 0) || (sizeDev.Height == 0))
            {
                return box;
            }

            AlfaDiagramObjectShape obj = FindByName(itemName);

            if ((obj == null) || (!(obj is AlfaDiagramNodeShape)))
            {
                return box;
            }

            AlfaDRect devRect = state.ToDevDoubleRect(box);
            AlfaCoordinateSystem prevCS = new AlfaCoordinateSystem(state.CurrCS);

            SetContainerCurrCS(devRect);

            // The child's box is converted to device under the container system and then to
            // logical after the outer system is restored.
            AlfaDRect objRect = state.ToDevDoubleRect(((AlfaDiagramNodeShape)obj).Box);

            state.CurrCS.Set(prevCS);
            return state.ToLogRect(objRect);
        }

        public override void RecalculateScalablePosition(ref AlfaDSize orgSize, ref AlfaDSize currSize)
        {
            // The container first repositions itself, then re-lays out its children at the new
            // size.
            base.RecalculateScalablePosition(ref orgSize, ref currSize);
            RecalculateLayoutContainer();
        }

        public override void RecalculateAnchoredPosition(AlfaDSize offsetSize)
        {
            base.RecalculateAnchoredPosition(offsetSize);
            RecalculateLayoutContainer();
        }

        public override void SaveLayoutPosition()
        {
            // Saves the container's own position and then the back shape's and children's, so
            // later relayouts start from these values.
            base.SaveLayoutPosition();
            SaveLayoutContainer();
        }

        /// <summary>
        /// Uses the current box and originalSize, so originalSize must be set for the results to
        /// make sense.
        /// </summary>
        public void RecalculateLayoutContainer()
        {
            if (layoutType == AlfaDiagramLayoutType.Anchored)
            {
                // With originalSize 200x100, box 260x130 and a shadow size of 2, the back shape
                // gets an offset of 60x30 and the children 58x28.
                AlfaDSize sOffset = box.Size - originalSize;

                if (originalBackShape != null)
                {
                    // The back shape takes the full offset before the shadow adjustment, so it
                    // covers the whole box.
                    originalBackShape.RecalculateAnchoredPosition(sOffset);
                }

                //reduce the offset if the shape has shadow
                if (shadow)
                {
                    // 2 is used as the shadow size only when there is no state to supply one.
                    int shadowSize = 2;
                    if (state != null)
                    {
                        shadowSize = state.ShadowSize;
                    }
                    sOffset.Width -= shadowSize;
                    sOffset.Height -= shadowSize;
                }

                for (int i = 0; i < shapes.Count; i++)
                {
                    shapes[i].RecalculateAnchoredPosition(sOffset);
                }
            }
            else if (layoutType == AlfaDiagramLayoutType.Scalable)
            {
                // The back shape scales to the full box, while children scale to the box minus the
                // shadow size.
                AlfaDSize currentSize = box.Size;
                if (originalBackShape != null)
                {
                    originalBackShape.RecalculateScalablePosition(ref originalSize, ref currentSize);
                }

                //reduce the space between the objects if the box has a shadow
                if (shadow)
                {
                    int shadowSize = 2;
                    if (state != null)
                    {
                        shadowSize = state.ShadowSize;
                    }
                    currentSize.Width -= shadowSize;
                    currentSize.Height -= shadowSize;
                }
                
                for (int i = 0; i < shapes.Count; i++)
                {
                    shapes[i].RecalculateScalablePosition(ref originalSize, ref currentSize);
                }
            }
        }

        /// <summary>
        /// Resets the back shape to (0,0) at OriginalSize before saving it, so it always matches
        /// the full original area.
        /// </summary>
        public void SaveLayoutContainer()
        {
            if (originalBackShape != null)
            {
                originalBackShape.Box = new AlfaDRect(new AlfaDPoint(0, 0), OriginalSize);
                originalBackShape.SaveLayoutPosition();
            }

            AlfaDiagramNodeShape borderObject = FindBorderItem();
            if (borderObject != null)
            {
                // The border item is anchored on all sides and sized to the original area, so
                // relayout stretches it with the container; it is saved with the other children in
                // the loop below.
                borderObject.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                borderObject.Box = new AlfaDRect(new AlfaDPoint(0, 0), OriginalSize);
            }

            for (int i = 0; i < shapes.Count; i++)
            {
                shapes[i].SaveLayoutPosition();
            }
        }

        /// <summary>
        /// Puts device origin at the container's top-left with a zero window origin, so children's
        /// logical coordinates are relative to the container; callers copy CurrCS before and Set it
        /// back after.
        /// </summary>
        public void SetContainerCurrCS(AlfaDRect devRect)
        {
            state.CurrCS.WinOrigin = new AlfaDPoint(0, 0);
            state.CurrCS.Origin = devRect.Location;
        }

        internal AlfaDiagramNodeShape FindBorderItem()
        {
            //localmente sólo hay un boxBorderItem por lo que se podría quedar con el primero
            //obtenido sin necesidad de recorrer todos los elementos (comprobar con el repintado gráfico),
            //haciendo break dentro del bucle fuera no, pues hay que dibujar todos menos el bordeador
            if (borderItem == "")
            {
                // An empty name means no border item; a match that is not a node also gives null.
                return null;
            }

            AlfaDiagramObjectShape borderObj = FindByName(borderItem);
            if ((borderObj != null) && (borderObj is AlfaDiagramNodeShape))
            {
                return (AlfaDiagramNodeShape)borderObj;
            }
            
            return null;
        }

        /// <summary>
        /// Copies the visual attributes of a node shape onto the container. The backColor and
        /// opacity fields are written directly, so the Opacity setter's pass-down to children does
        /// not run here.
        /// </summary>
        public void SetShapeAttributes(AlfaDiagramNodeShape aShape)
        {
            this.backColor = aShape.BackColor;
            this.opacity = aShape.Opacity;
            this.PenAttr.Set(aShape.PenAttr);
            this.TextAttr.Set(aShape.TextAttr);
            this.Text = aShape.Text;
            this.BoxRounded = aShape.BoxRounded;
            this.RoundSize = aShape.RoundSize;
            this.BoxDoubleBorder = aShape.BoxDoubleBorder;
            this.DoubleBorderSize = aShape.DoubleBorderSize;
            // BackBrushType is set before HasSimpleBackBrush is tested, so the brush definition is
            // copied only when the new type is not simple.
            this.BackBrushType = aShape.BackBrushType;
            if (!HasSimpleBackBrush)
            {
                this.BackBrushDef.Set(aShape.BackBrushDef);
            }
        }

        public void UpdateOriginalBackShape(AlfaDiagramNodeShape anOriginalShape)
        {
            // The back shape is created on first use, with no state, anchored on all sides and
            // covering (0,0) to OriginalSize, with that layout saved.
            if (this.originalBackShape == null)
            {
                this.originalBackShape = new AlfaDiagramNodeShape();
                this.originalBackShape.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                this.originalBackShape.Box = new AlfaDRect(new AlfaDPoint(0, 0), OriginalSize);
                this.originalBackShape.SaveLayoutPosition();
            }

            // Only visual attributes are copied; the back shape's box, anchor and saved layout
            // stay as they were.
            this.originalBackShape.BackColor = anOriginalShape.BackColor;
            this.originalBackShape.PenAttr.Set(anOriginalShape.PenAttr);
            this.originalBackShape.TextAttr.Set(anOriginalShape.TextAttr);
            this.originalBackShape.Text = anOriginalShape.Text;
            this.originalBackShape.BoxRounded = anOriginalShape.BoxRounded;
            this.originalBackShape.RoundSize = anOriginalShape.RoundSize;
            this.originalBackShape.BoxDoubleBorder = anOriginalShape.BoxDoubleBorder;
            this.originalBackShape.DoubleBorderSize = anOriginalShape.DoubleBorderSize;
            this.originalBackShape.BackBrushType = anOriginalShape.BackBrushType;
            if (!this.originalBackShape.HasSimpleBackBrush)
            {
                this.originalBackShape.BackBrushDef.Set(anOriginalShape.BackBrushDef);
            }
        }

        /// <summary>
        /// Same structure as Draw for SVG output, with no clipping. Here the border item is always
        /// skipped in the loop and only its frame is rendered afterwards.
        /// </summary>
        public override void RenderHtml5Svg()
        {
            if (state == null)
            {
                return;
            }

            Html5SvgGraphics html5svgGraphics = state.GetHtml5SvgGraphics();

            if (html5svgGraphics == null)
            {
                return;
            }

            AlfaDRect devRect = state.ToDevDoubleRect(box);

            if ((devRect.Width <= 0) || (devRect.Height <= 0))
            {
                return;
            }

            if (bVisibleBackgroundShape)
            {
                base.RenderHtml5Svg();
            }

            if ((shapes.Count > 0) || (originalBackShape != null))
            {
                AlfaCoordinateSystem prevCS = new AlfaCoordinateSystem(state.CurrCS);
                SetContainerCurrCS(devRect);

                if ((bVisibleBackgroundShape == false) && (originalBackShape != null))
                {
                    originalBackShape.RenderHtml5Svg();
                }

                for (int n = 0; n < shapes.Count; n++)
                {
                    AlfaDiagramObjectShape shape = shapes[n];

                    if (shape.Visible)
                    {
                        if ((borderItem != "") && (shape.DesignName == borderItem))
                        {
                            continue;
                        }

                        //The second condition avoids repeated active areas with the same url
                        bool bWriteGElement = (!shape.ActiveRef.IsEmpty && !shape.ActiveRef.Equals(objRef));

                        // A child with its own active reference that differs from the container's
                        // is wrapped in a g element carrying its semantic info, so the same target
                        // is not repeated for children that share the container's reference.
                        if (bWriteGElement)
                        {
                            html5svgGraphics.WriteStartElement("g");
                            
                            shape.RenderSemanticInfo(shape.ActiveRef);
                            
                        }

                        shape.RenderHtml5Svg();

                        if (bWriteGElement)
                        {
                            html5svgGraphics.WriteEndElement();
                        }
                    }
                }

                AlfaDiagramNodeShape borderShape = FindBorderItem();
                if (borderShape != null)
                {
                    borderShape.RenderHtml5SvgFrame();
                }

                // Restores the caller's coordinate system once all children are written.
                state.CurrCS.Set(prevCS);
            }
        }

        public override void SetActiveRefImage(Hashtable refHash)
        {
            // The image URL is looked up by activeRef only when it differs from objRef; a missing
            // key gives null from the Hashtable and leaves objImage unchanged.
            if (!activeRef.IsEmpty && !activeRef.Equals(objRef))
            {
                string strImgUrl = (string)refHash[activeRef];
                if (strImgUrl != null)
                {
                    this.objImage = strImgUrl;
                }
            }

            // Every child does its own lookup; the back shape is not included.
            for (int i = 0; i < shapes.Count; i++)
            {
                shapes[i].SetActiveRefImage(refHash);
            }
        }
    }
}
