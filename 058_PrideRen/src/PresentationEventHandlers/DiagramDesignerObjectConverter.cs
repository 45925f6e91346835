/*
 * Converts diagram model objects (nodes, pools, lines, links, ports and attached text boxes) into
 * designer transfer objects, and applies edited transfer objects back onto the model. The Get
 * methods multiply model coordinates and sizes by pxmm and fill most style fields only where a
 * value differs from the default snapshots, so GetJsonSettings, which ignores nulls, keeps
 * unchanged defaults out of the JSON. The Update methods work the other way: they apply only the
 * fields a transfer object carries and turn designer values back into model units through
 * GetLogValue, GetLogPoint and GetLogRect. UpdateDiagramObject picks the right Update method by
 * runtime type. GetDesignerSettings, GetTextAttributes, GetPoolSettings and GetDBrush read named
 * instance values through the model source context.
 */
using System;
using QuanoLix.Utilities;

namespace PrideRen.PresentationEventHandlers {
    /// <summary>
    /// One instance holds the model source, the scale factor and the default style snapshots that
    /// every Get and Update method reads; it keeps no per-diagram state, so a single converter can
    /// serve several diagrams.
    /// </summary>
    public class DiagramDesignerObjectConverter {
        private AlfaCore.AlfaModelSource ms;
        /// <summary>
        /// Chooses how designer values turn back into model units: when true, GetLogPoint,
        /// GetLogRect and both GetLogValue overloads return values unchanged; when false they
        /// divide by pxmm and floor. The outgoing Get conversions multiply by pxmm whatever this
        /// flag holds.
        /// </summary>
        private bool bPixelUnits;
        /// <summary>
        /// Scale between model units and designer units. Outgoing values are multiplied by it and
        /// incoming ones divided and floored, so a model X of 10 becomes 40 and a designer X of 41
        /// comes back as 10.
        /// </summary>
        private int pxmm= 4;
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush defBrush= MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush.Default;
        /// <summary>
        /// Default pen, text and node-style snapshots. GetPenAttributes, GetTextAttributes and
        /// GetNodeStyle compare each model value with these and leave a field unset when it
        /// matches.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DPenAttributes defPen= MibeNor.Model.Response.AlfaControlModels.Diagram.DPenAttributes.Default;
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes defText= MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes.Default;
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DNodeStyle defNodeStyle= MibeNor.Model.Response.AlfaControlModels.Diagram.DNodeStyle.Default;

        /// <summary>
        /// The model source is used only by the settings readers, which go through ms.Context.
        /// </summary>
        public DiagramDesignerObjectConverter(AlfaCore.AlfaModelSource aMS) {
            ms= aMS;
        }
        /// <summary>
        /// Builds the designer node for any node object, or returns null for null input. Identity,
        /// flags and enabled state come first. Subtype extras follow: user-item content, the bitmap
        /// image refresh and pool data. Geometry and style come from the node shape.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.Diagram.DNode GetNode(QuanoLix.AlfaDiagramNodeBase aNode) {
            if(aNode == null) {
                return null;
            }
            // MF comes from GetObjectFlags, which also writes flags into the node's StateFlags.
            // Group is null when the node has no group owner.
            MibeNor.Model.Response.AlfaControlModels.Diagram.DNode result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DNode {
                OT= aNode.ObjectNameShort,
                Id= aNode.UniqueId,
                MF= (int)this.GetObjectFlags(aNode),
                PF= (int)aNode.PersistentFlags,
                Group= aNode.GroupOwner?.UniqueId,
                Enabled= aNode.Enabled
            };
            // An empty object reference is left out entirely, not sent as an empty string.
            if (!aNode.ObjRef.IsEmpty) {
                result.Ref= aNode.ObjRef.ToRefString();
            }
            // HI and HU are set only when true. UpdateNode applies them only when they carry a
            // value, so a flag that was false comes back unset and the model value stays as it is.
            if (aNode.HiddenInternal) {
                result.HI= true;
            }
            if (aNode.HiddenByUser) {
                result.HU= true;
            }

            if(aNode is QuanoLix.AlfaDiagramUserItem dUserItem) {
                // NotResizable is added to the transferred PF and not to the node itself.
                // UpdateNode writes PF straight into PersistentFlags, so after a round trip this
                // bit is stored on the node.
                if(!dUserItem.IsResizableItem()) {
                    result.PF |= (int)QuanoLix.AlfaDiagramObjectPersistentState.NotResizable;
                }
                result.Source= dUserItem?.Source;
                result.BGShapeVisible= dUserItem.VisibleBackgroundShape;
                result.OC= dUserItem.OriginalContent;
            }
            if (aNode is QuanoLix.AlfaDiagramBitmap dBitmap) {
                // Runs before the shape is read below, so any change it makes to the shape is
                // included in this node's image and geometry.
                dBitmap.SetShapeImage();
            }
            // A node whose shape is not an AlfaDiagramNodeShape gets no Type, Rect, styles or
            // internal content.
            QuanoLix.AlfaDiagramNodeShape sh= aNode.Shape as QuanoLix.AlfaDiagramNodeShape;
            if (sh != null) {
                SetNodeFromShape(sh, result);
            }
            if (aNode is QuanoLix.AlfaDiagramPool aPool) {
                // Pool data is added after the shape fields, so a pool carries both its box and
                // its lane columns.
                result.Pool= GetPool(aPool);
            }
            return result;
        }
        /// <summary>
        /// Converts a line object into a node record that carries a point list instead of ports.
        /// The rectangle is the occupied area of the line, not a stored box.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DNode GetLineNode(QuanoLix.AlfaDiagramLine aLine) {
            MibeNor.Model.Response.AlfaControlModels.Diagram.DNode result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DNode {
                OT= aLine.ObjectNameShort,
                Id= aLine.UniqueId
            };
            if(aLine.GroupOwner != null) {
                result.Group= aLine.GroupOwner.UniqueId;
            }
            result.BasicStyle= GetBasicStyle(aLine.Shape);
            QuanoLix.AlfaDRect box= aLine.OccupiedRectangle();
            result.Rect= GetRectangle(box);
            // A line with fewer than two points sends no point list at all, instead of an empty or
            // one-element list.
            if(aLine.Points.Count > 1) {
                result.Points= GetAllPoints(aLine.Points);
            }
            return result;
        }
        /// <summary>
        /// Text heights are scaled by pxmm like coordinates, but GridPenWidth is passed through
        /// unscaled.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DPool GetPool(QuanoLix.AlfaDiagramPool aPool) {
            MibeNor.Model.Response.AlfaControlModels.Diagram.DPool result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DPool {
                Caption= ConvertString(aPool.Text),
                TitleColor= ConvertColorToHtml(aPool.TitleColor),
                TitlePosition= aPool.TitlePosition,
                LaneTextAttr= GetTextAttributes(aPool.LaneTextAttr),
                PoolTextHeight= aPool.PoolTextHeight * this.pxmm,
                LaneTextHeight= aPool.LaneTextHeight * this.pxmm,
                GridPenWidth= aPool.GridPenWidth,
                GridPenStyle= (int)aPool.GridPenStyle
            };
            // Columns are laid along the pool's long side: the width of the box when the title is
            // at Top or Bottom, otherwise its height. A pool with no columns sends no list.
            if (aPool.Columns.Count > 0) {
                result.Columns= new System.Collections.Generic.List<MibeNor.Model.Response.AlfaControlModels.Diagram.DPoolColumn>();
                int poolExt= 0;
                QuanoLix.AlfaDRect box= aPool.Box;
                if (aPool.TitlePosition == "Top" || aPool.TitlePosition == "Bottom") {
                    poolExt= (int)box.Width;
                }
                else {
                    poolExt= (int)box.Height;
                }
                // Running total of the widths already emitted, in model units. Entries that are
                // not table columns are skipped and add nothing to it.
                int cumWidth= 0;
                for (int k= 0; k < aPool.Columns.Count; k++) {
                    QuanoLix.AlfaDiagramTableColumn aColumn= aPool.Columns[k] as QuanoLix.AlfaDiagramTableColumn;
                    if(aColumn != null) {
                        int columnWidth= aColumn.Width;
                        // Only the last column is stretched, and only when the columns fall short
                        // of the pool extent. With an extent of 100 and widths 30 and 40, the
                        // total is 70, so the last column becomes 70 and the designer receives 120
                        // and 280. Columns that overflow are never shrunk.
                        if(k == aPool.Columns.Count - 1 && cumWidth + columnWidth < poolExt) {
                            columnWidth= poolExt - cumWidth;
                        }
                        result.Columns.Add(new MibeNor.Model.Response.AlfaControlModels.Diagram.DPoolColumn { Caption= aColumn.Text, Width= columnWidth * this.pxmm, Color= ConvertColorToHtml(aColumn.Color)});
                        cumWidth+= columnWidth;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills type, styles, rectangle, text and image of a node from its shape. The text passes
        /// through ConvertString, so carriage returns are removed.
        /// </summary>
        private void SetNodeFromShape(QuanoLix.AlfaDiagramNodeShape aShape, MibeNor.Model.Response.AlfaControlModels.Diagram.DNode result) {
            if(aShape == null) {
                return;
            }
            result.Type= GetTypeFromShape(aShape);
            result.BasicStyle= GetBasicStyle(aShape);
            result.NodeStyle= GetNodeStyle(aShape);
            QuanoLix.AlfaDRect box= aShape.Box;
            result.Rect= GetRectangle(box);
            result.InternalContent= new MibeNor.Model.Response.AlfaControlModels.Diagram.DNodeInternalContent {
                Text= ConvertString(aShape.Text)
            };
            // The image is attached only when the shape has one. The other InternalContent fields
            // are always created, so every shaped node sends at least its text.
            if(aShape?.Image != null) {
                result.InternalContent.Image= GetImage(aShape);
            }
        }

        /// <summary>
        /// Builds the designer edge for a link, or returns null when the link is missing, lacks
        /// either end node, or has fewer than two points. The first and last points are the port
        /// positions and any points between them are bends.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.Diagram.DEdge GetEdge(QuanoLix.AlfaDiagramLink aLink) {
            if(aLink == null) {
                return null;
            }
            if(aLink.From == null || aLink.To == null || aLink.Points.Count < 2) {
                return null;
            }
            MibeNor.Model.Response.AlfaControlModels.Diagram.DEdge result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DEdge {
                Id= aLink.UniqueId,
                OT= aLink.ObjectNameShort,
                MF= (int)this.GetObjectFlags(aLink),
                PF= (int)aLink.PersistentFlags,
                SourceNode= aLink.From.UniqueId,
                TargetNode= aLink.To.UniqueId,
                BasicStyle= GetBasicStyle(aLink.Shape),
                Enabled= aLink.Enabled,
            };
            if (!aLink.ObjRef.IsEmpty) {
                result.Ref= aLink.ObjRef.ToRefString();
            }
            if (aLink.HiddenInternal) {
                result.HI= true;
            }
            if (aLink.HiddenByUser) {
                result.HU= true;
            }
            // Type comes from the link shape, so it is normally "link", or "obj" when the shape is
            // missing.
            result.Type= GetTypeFromShape(aLink.Shape);

            // Both branches compute the same edge style. User links also send Source and the
            // background-shape flag.
            if(aLink is QuanoLix.AlfaDiagramUserLink dUserLink) {
                result.Source= dUserLink.Source;
                result.BGShapeVisible= dUserLink?.VisibleBackgroundShape;
                result.EdgeStyle= GetEdgeStyle(aLink.Shape as QuanoLix.AlfaDiagramLinkShape);
            }
            else {
                result.EdgeStyle= GetEdgeStyle(aLink.Shape as QuanoLix.AlfaDiagramLinkShape);
            }

            QuanoLix.AlfaDPoint fromPort= aLink.Points[0];
            QuanoLix.AlfaDPoint toPort= aLink.Points[aLink.Points.Count - 1];
            // Two points mean a straight edge with no bends. With four points, indexes 1 and 2
            // become the two bends.
            if (aLink.Points.Count > 2) {
                result.Bends= GetBendPoints(aLink.Points);
            }
            // Each end uses the real port when the link has one. Otherwise a port is made at the
            // end point. SourcePort and TargetPort carry only the port ids; the ports themselves
            // are not stored in the edge.
            MibeNor.Model.Response.AlfaControlModels.Diagram.DPort port= null;
            if(aLink.FromPort != null) {
                port= GetPort(aLink.FromPort);
            }
            else {
                // CreatePort draws a new id from the diagram on every call, so converting the same
                // unported link twice gives different port ids.
                port= CreatePort(aLink.Owner, aLink.From.UniqueId, fromPort);
            }
            result.SourcePort= port.Id;
            if(aLink.ToPort != null) {
                port= GetPort(aLink.ToPort);
            }
            else {
                port= CreatePort(aLink.Owner, aLink.To.UniqueId, toPort);
            }
            result.TargetPort= port.Id;
            return result;
        }

        /// <summary>
        /// Returns null when the port or its owner is missing. Location is scaled by pxmm and
        /// LocParam is passed through.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.Diagram.DPort GetPort(QuanoLix.AlfaDiagramPort aPort) {
            MibeNor.Model.Response.AlfaControlModels.Diagram.DPort result= null;
            if(aPort != null && aPort.PortOwner != null) {
                result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DPort() {
                    Id= aPort.UniqueId,
                    Location= GetPoint(aPort.Location),
                    Owner= aPort.PortOwner.UniqueId,
                    LocParam= aPort.LocParam
                };
            }
            return result;
        }

        /// <summary>
        /// Makes a port that exists only in the transfer object. It is owned by the given node,
        /// sits at the given point and uses a new unique id from the diagram. Nothing is added to
        /// the model.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DPort CreatePort(QuanoLix.AlfaDiagram aDiagram, int aNodeId, QuanoLix.AlfaDPoint aPortPoint) {
            int ownerId= aNodeId;
            int portId= aDiagram.GetUniqueId();
            return new MibeNor.Model.Response.AlfaControlModels.Diagram.DPort() {
                Id= portId,
                Location= GetPoint(aPortPoint),
                Owner= ownerId
            };
        }
        
        /// <summary>
        /// Builds a label for a text box attached to another object, and returns null for a free
        /// text box. Placement data comes from the decoration definition when it gives a result,
        /// and otherwise from the tie info. Decor boxes are marked with IsDBox.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.Diagram.DLabel GetLabel(QuanoLix.AlfaDiagramTextBox aTextBox) {
            if (aTextBox == null || aTextBox.AttachedTo == null) {
                return null;
            }
            QuanoLix.AlfaDiagramObject owner= aTextBox.AttachedTo;
            MibeNor.Model.Response.AlfaControlModels.Diagram.DLabel result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DLabel();
            result.Id= aTextBox.UniqueId;
            result.Type= GetTypeFromShape(aTextBox.Shape);
            result.OT= aTextBox.ObjectNameShort;
            result.Text= ConvertString(aTextBox.Text);
            result.Owner= owner?.UniqueId;
            result.BasicStyle= GetBasicStyle(aTextBox.Shape);
            result.Enabled= aTextBox.Enabled;
            QuanoLix.AlfaDRect box= aTextBox.Box;
            result.Rect= GetRectangle(box);
            // An empty or null LocParam is left out instead of being sent as is.
            if (!aTextBox.LocParam.IsEmptyOrNull()) {
                result.LocParam= aTextBox.LocParam;
            }

            // Decoration placement wins. The tie info is used only when there is no decoration, or
            // when GetLabelInfoFromDecorDef returns null, for example for a link decoration with
            // position None.
            MibeNor.Model.Response.AlfaControlModels.Diagram.DLabelConnnectionInfo conInfo= null;
            if(aTextBox.DecorDef != null) {
                conInfo= GetLabelInfoFromDecorDef(aTextBox);
            }
            if (conInfo == null && aTextBox.TieInfo != null) {
                // The tie fields are renamed on the way: the tie Distance becomes Ratio along the
                // segment, and OrtoDistance, scaled by pxmm, becomes the perpendicular Distance.
                conInfo= new MibeNor.Model.Response.AlfaControlModels.Diagram.DLabelConnnectionInfo() {
                    Angle= aTextBox.TieInfo.Angle,
                    Ratio= aTextBox.TieInfo.Distance,
                    OwnerPosition= aTextBox.TieInfo.Position,
                    Distance= aTextBox.TieInfo.OrtoDistance * this.pxmm,
                    FromStart= true
                };
                if (owner is QuanoLix.AlfaDiagramLink olink) {
                    // For a rotated tie, the perpendicular distance is reduced to the nearest box
                    // corner that the line reports as crossing. Each corner only ever lowers dist,
                    // so the result is at most OrtoDistance. The value is scaled by pxmm at the
                    // end.
                    if (aTextBox.TieInfo.Angle != 0 && aTextBox.State != null) {
                        QuanoLix.AlfaDiagramLineSegmentShape line= ((QuanoLix.AlfaDiagramLinkShape)olink.Shape).CreateSegmentShape(aTextBox.TieInfo);
                        double dist= aTextBox.TieInfo.OrtoDistance;
                        bool cross= false;
                        QuanoLix.AlfaDPoint corner= box.TopLeft;
                        double aDist= line.GetPointDistance(ref corner, ref cross);
                        if(cross && aDist < dist) {
                            dist= aDist;
                        }
                        corner= box.TopRight;
                        aDist= line.GetPointDistance(ref corner, ref cross);
                        if (cross && aDist < dist) {
                            dist= aDist;
                        }
                        corner= box.BottomRight;
                        aDist= line.GetPointDistance(ref corner, ref cross);
                        if (cross && aDist < dist) {
                            dist= aDist;
                        }
                        corner= box.BottomLeft;
                        aDist= line.GetPointDistance(ref corner, ref cross);
                        if (cross && aDist < dist) {
                            dist= aDist;
                        }
                        conInfo.Distance= dist * this.pxmm;
                    }
                    // The angle is brought back into the range from -π to π. For example, 4.0
                    // becomes 4.0 - 2π, about -2.28, and -4.0 becomes about 2.28. Only one turn is
                    // removed, so angles beyond ±3π stay out of range.
                    double reangle= aTextBox.TieInfo.Angle;
                    if(reangle > Math.PI) {
                        reangle-= Math.PI * 2;
                    }
                    else if(reangle < -Math.PI) {
                        reangle+= Math.PI * 2;
                    }
                    conInfo.ReAngle= reangle;
                    var pos= conInfo.OwnerPosition;
                    // A tie on the last point or past it is moved to the final segment and
                    // measured from the other end. With three link points and position 2,
                    // OwnerPosition becomes 1 and a ratio of 0.3 becomes 0.7. The distance is
                    // negated for negative angles here and for positive angles in the other
                    // branch.
                    if (pos >= olink.Points.Count - 1) {
                        conInfo.OwnerPosition= olink.Points.Count - 2;
                        conInfo.Ratio= 1 - conInfo.Ratio;
                        conInfo.Distance= (reangle < 0) ? -conInfo.Distance : conInfo.Distance;
                    }
                    else {
                        conInfo.Distance= (reangle > 0) ? -conInfo.Distance : conInfo.Distance;
                    }
                }
            }
            // A decor box whose shape is not attached to anything is sent with HideDBLine,
            // whatever the label is attached to.
            if (aTextBox is QuanoLix.AlfaDiagramDecorBox) {
                result.IsDBox= true;
                if(((QuanoLix.AlfaDiagramDecorBoxShape)aTextBox.Shape).AttachedTo == null) {
                    result.HideDBLine= true;
                }
            }
            result.ConInfo= conInfo;
            return result;
        }

        /// <summary>
        /// Turns a decoration definition into label placement. A node owner gets only a position
        /// and a fixed distance. A link decoration gets a segment index, a ratio and a distance
        /// depending on its position. Any other case returns null, so GetLabel falls back to the
        /// tie info.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DLabelConnnectionInfo GetLabelInfoFromDecorDef(QuanoLix.AlfaDiagramTextBox aTextBox) {
            if (aTextBox.AttachedTo != null && aTextBox.AttachedTo is QuanoLix.AlfaDiagramNodeBase dNode) {
                QuanoLix.DiagramObjectDecoration decorDef= aTextBox.DecorDef;
                if (decorDef == null) {
                    return null;
                }
                // Fixed offset of 3 model units, which becomes 12 designer units with pxmm at 4.
                double dis= 3;
                return new MibeNor.Model.Response.AlfaControlModels.Diagram.DLabelConnnectionInfo() { OwnerPosition= (int)decorDef.Position, Distance= dis * this.pxmm };
            }
            else if (aTextBox.DecorDef is QuanoLix.LinkDecoration decorDef) {
                if (decorDef.Position == QuanoLix.AlfaDecorationPosition.None) {
                    return null;
                }
                // Defaults for link decorations: OwnerPosition from the tie info, Angle 0, and a
                // Distance of 1 that is not scaled by pxmm. Each case below overrides part of
                // this. A position not listed keeps these defaults.
                MibeNor.Model.Response.AlfaControlModels.Diagram.DLabelConnnectionInfo conInfo= new MibeNor.Model.Response.AlfaControlModels.Diagram.DLabelConnnectionInfo() { OwnerPosition= aTextBox.TieInfo.Position, FromStart= true };
                conInfo.Angle= 0;
                conInfo.Distance= 1;
                switch (decorDef.Position) {
                    // The Pure variants differ from their plain forms only in setting Distance to
                    // 0. Start positions use segment 0 at ratio 0.2.
                    case QuanoLix.AlfaDecorationPosition.PureStart:
                        conInfo.Distance= 0;
                        conInfo.OwnerPosition= 0;
                        conInfo.Ratio= 0.2;
                        break;
                    case QuanoLix.AlfaDecorationPosition.Start:
                        conInfo.OwnerPosition= 0;
                        conInfo.Ratio= 0.2;
                        break;
                    // Center positions ask ToPointIndex for the segment, passing -3 and the link's
                    // point count, or 2 when the owner is not a link, and then sit at ratio 0.5.
                    case QuanoLix.AlfaDecorationPosition.Center:
                        int nPoints= 2;
                        if (aTextBox.AttachedTo != null && aTextBox.AttachedTo is QuanoLix.AlfaDiagramLink link) {
                            nPoints= link.Points.Count;
                        }
                        conInfo.OwnerPosition= QuanoLix.AlfaDiagramTiePosition.ToPointIndex(-3, nPoints);
                        conInfo.Ratio= 0.5;
                        break;
                    case QuanoLix.AlfaDecorationPosition.PureCenter:
                        int nP= 2;
                        if (aTextBox.AttachedTo != null && aTextBox.AttachedTo is QuanoLix.AlfaDiagramLink l1) {
                            nP= l1.Points.Count;
                        }
                        conInfo.OwnerPosition= QuanoLix.AlfaDiagramTiePosition.ToPointIndex(-3, nP);
                        conInfo.Ratio= 0.5;
                        conInfo.Distance= 0;
                        break;
                    // End positions keep the segment taken from the tie info, clear FromStart and
                    // use ratio 0.2.
                    case QuanoLix.AlfaDecorationPosition.PureEnd:
                        conInfo.Distance= 0;
                        conInfo.FromStart= false;
                        conInfo.Ratio= 0.2;
                        break;
                    case QuanoLix.AlfaDecorationPosition.End:
                        conInfo.FromStart= false;
                        conInfo.Ratio= 0.2;
                        break;
                }
                return conInfo;
            }
            return null;
        }

        /// <summary>
        /// Arrows whose style is None are left out. Otherwise the arrow Size is cast to int, which
        /// truncates any fraction, and the style becomes its numeric type.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DEdgeStyle GetEdgeStyle(QuanoLix.AlfaDiagramLinkShape aLink) {
            if(aLink == null) {
                return null;
            }
            MibeNor.Model.Response.AlfaControlModels.Diagram.DEdgeStyle result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DEdgeStyle();
            if(aLink.StartArrow.Style != QuanoLix.AlfaLinkArrowStyle.None) {
                result.StartArrow= new MibeNor.Model.Response.AlfaControlModels.Diagram.DEdgeArrow {
                    Length= (int)aLink.StartArrow.Size,
                    Type= (int)aLink.StartArrow.Style
                };
            }
            if (aLink.EndArrow.Style != QuanoLix.AlfaLinkArrowStyle.None) {
                result.EndArrow= new MibeNor.Model.Response.AlfaControlModels.Diagram.DEdgeArrow {
                    Length= (int)aLink.EndArrow.Size,
                    Type= (int)aLink.EndArrow.Style
                };
            }
            return result;
        }
        /// <summary>
        /// Combines the four box flags into one BoxForm bit mask, then adds shadow, round size,
        /// double-border size and polygon settings only where they differ from the default node
        /// style.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DNodeStyle GetNodeStyle(QuanoLix.AlfaDiagramNodeShape aNode) {
            if(aNode == null) {
                return null;
            }
            QuanoLix.AlfaDiagramBoxForm boxForm= 0;
            if (aNode.BoxRounded) {
                boxForm|= QuanoLix.AlfaDiagramBoxForm.Rounded;
            }
            if (aNode.BoxDoubleBorder) {
                boxForm|= QuanoLix.AlfaDiagramBoxForm.DoubleBorder;
            }
            if (aNode.BoxNonRectangular) {
                boxForm|= QuanoLix.AlfaDiagramBoxForm.NonRectangular;
            }
            if (aNode.BoxContentPlaceholder) {
                boxForm|= QuanoLix.AlfaDiagramBoxForm.ContentPlaceholder;
            }
            MibeNor.Model.Response.AlfaControlModels.Diagram.DNodeStyle result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DNodeStyle {
                BoxForm= (int)boxForm
            };
            if (aNode.Shadow != defNodeStyle.Shadow) {
                result.Shadow= aNode.Shadow;
            }
            // Round size is sent only for rounded boxes. It is scaled by pxmm, halved and floored,
            // so a round size of 5 gives 10. UpdateNodeStyle doubles and divides again, giving
            // back 5.
            if (aNode.BoxRounded && aNode.RoundSize != defNodeStyle.RoundSize) {
                result.RoundSize= Math.Floor(aNode.RoundSize * this.pxmm / 2);
            }
            // The double-border size is sent only when the box has a double border and the size is
            // not the default. It is scaled by pxmm like a coordinate.
            if (aNode.BoxDoubleBorder && aNode.DoubleBorderSize != defNodeStyle.DoubleBorderSize) {
                result.DoubleBorderSize= aNode.DoubleBorderSize * this.pxmm;
            }
            // Polygonal shapes also send arrow length, scaled by pxmm, and edge direction as a
            // number, each only when it differs from the default.
            if(aNode != null && aNode is QuanoLix.AlfaDiagramPolygonalShape poly) {
                if (poly != null) {
                    if (poly.ArrowLength != defNodeStyle.ArrowLen) {
                        result.ArrowLen= poly.ArrowLength * this.pxmm;
                    }
                    if ((int)poly.Edge != defNodeStyle.EdgeDir) {
                        result.EdgeDir= (int)poly.Edge;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Groups pen, text, brush and opacity for any shape. Opacity is always sent, while pen and
        /// text fields go through the default comparison.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DBasicStyle GetBasicStyle(QuanoLix.AlfaDiagramObjectShape anObj) {
            if(anObj == null) {
                return null;
            }
            return new MibeNor.Model.Response.AlfaControlModels.Diagram.DBasicStyle {
                PenAttr= GetPenAttributes(anObj.PenAttr),
                TAttr= GetTextAttributes(anObj.TextAttr),
                Brush= GetBrush(anObj),
                Opacity= anObj.Opacity
            };
        }

        /// <summary>
        /// Maps a shape to the short type name the designer uses. The tests run in order and the
        /// first match wins, so a shape that passes several tests gets the earliest name. A null or
        /// unmatched shape gives "obj".
        /// </summary>
        private string GetTypeFromShape(QuanoLix.AlfaDiagramObjectShape aShape) {
            string objType= "obj";
            if(aShape is QuanoLix.AlfaDiagramPoolShape) {
                objType= "pool";
            }
            else if (aShape is QuanoLix.AlfaDiagramContainerShape) {
                objType= "ctr";
            }
            else if (aShape is QuanoLix.AlfaDiagramPolygonalShape) {
                objType= "po";
            }
            else if (aShape is QuanoLix.AlfaDiagramEllipseShape) {
                objType= "el";
            }
            else if (aShape is QuanoLix.AlfaDiagramLinkShape) {
                objType= "link";
            }
            else if (aShape is QuanoLix.AlfaDiagramPolygonShape) {
                objType= "poly";
            }
            else if (aShape is QuanoLix.AlfaDiagramLineShape) {
                objType= "line";
            }
            else if (aShape is QuanoLix.AlfaDiagramNodeShape) {
                objType= "node";
            }
            return objType;
        }
        /// <summary>
        /// Maps a shape to an upper-case internal code. Rhomb, triangle and arrow-rectangle shapes
        /// are tested before the general polygonal test, so they get their own codes and not "PO".
        /// A null or unmatched shape gives "obj".
        /// </summary>
        private string GetObjectTypeFromShape(QuanoLix.AlfaDiagramObjectShape aShape) {
            string objType= "obj";
            if (aShape is QuanoLix.AlfaDiagramPoolShape) {
                objType= "POOL";
            }
            else if (aShape is QuanoLix.AlfaDiagramContainerShape) {
                objType= "UI";
            }
            else if (aShape is QuanoLix.AlfaDiagramRhombShape) {
                objType= "RM";
            }
            else if (aShape is QuanoLix.AlfaDiagramTriangleShape) {
                objType= "TR";
            }
            else if (aShape is QuanoLix.AlfaDiagramArrowRectangleShape) {
                objType= "AR";
            }
            else if (aShape is QuanoLix.AlfaDiagramDoubleArrowRectangleShape) {
                objType= "DAR";
            }
            else if (aShape is QuanoLix.AlfaDiagramPolygonalShape) {
                objType= "PO";
            }
            else if (aShape is QuanoLix.AlfaDiagramEllipseShape) {
                objType= "E";
            }
            else if (aShape is QuanoLix.AlfaDiagramLinkShape) {
                objType= "UL";
            }
            else if (aShape is QuanoLix.AlfaDiagramPolygonShape) {
                objType= "POL";
            }
            else if (aShape is QuanoLix.AlfaDiagramLineShape) {
                objType= "LN";
            }
            else if (aShape is QuanoLix.AlfaDiagramNodeShape) {
                objType= "RT";
            }
            return objType;
        }
        /// <summary>
        /// Converts a lower-case designer type name into the internal code. It accepts "rm", "tr",
        /// "ar" and "dar", which GetTypeFromShape never produces. Any other name, null included,
        /// gives "obj".
        /// </summary>
        private string GetObjectTypeFromShapeType(string aType) {
            string aInternalType= "obj";
            switch (aType) {
                case "pool":
                    aInternalType= "POOL";
                    break;
                case "ctr":
                    aInternalType= "UI";
                    break;
                case "rm":
                    aInternalType= "RM";
                    break;
                case "tr":
                    aInternalType= "TR";
                    break;
                case "ar":
                    aInternalType= "AR";
                    break;
                case "dar":
                    aInternalType= "DAR";
                    break;
                case "po":
                    aInternalType= "PO";
                    break;
                case "el":
                    aInternalType= "E";
                    break;
                case "link":
                    aInternalType= "UL";
                    break;
                case "poly":
                    aInternalType= "POL";
                    break;
                case "line":
                    aInternalType= "LN";
                    break;
                case "node":
                    aInternalType= "RT";
                    break;
            }
            return aInternalType;
        }

        /// <summary>
        /// Sends only the text attributes that differ from the default snapshot. Enum values go as
        /// integers, and null input gives null.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes GetTextAttributes(QuanoLix.TextAttributes tAttr) {
            if(tAttr == null) {
                return null;
            }
            MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes();
            if (tAttr.Name != this.defText.Name) {
                result.Name= tAttr.Name;
            }
            if(tAttr.Size != defText.Size) {
                result.Size= tAttr.Size;
            }
            // Colors are compared as HTML strings, ignoring case, so "#FFFFFF" and "#ffffff" both
            // count as equal to the same default.
            string tColor= this.ConvertColorToHtml(tAttr.Color);
            if (!string.Equals(tColor, defText.Color, StringComparison.OrdinalIgnoreCase)) {
                result.Color= tColor;
            }
            if ((int)tAttr.Style != defText.Style) {
                result.Style= (int)tAttr.Style;
            }
            if ((int)tAttr.HorAlign != defText.HorAlign) {
                result.HorAlign= (int)tAttr.HorAlign;
            }
            if ((int)tAttr.VerAlign != defText.VerAlign) {
                result.VerAlign= (int)tAttr.VerAlign;
            }
            if ((int)tAttr.Orientation != defText.Orientation) {
                result.Orientation= (int)tAttr.Orientation;
            }
            if(tAttr.WordWrap != defText.WordWrap) {
                result.WordWrap= tAttr.WordWrap;
            }
            return result;
        }
        /// <summary>
        /// Same pattern as for text: color, width and dash style are set only when they differ from
        /// the default pen.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DPenAttributes GetPenAttributes(QuanoLix.PenAttributes penAttr) {
            if(penAttr == null) {
                return null;
            }
            MibeNor.Model.Response.AlfaControlModels.Diagram.DPenAttributes result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DPenAttributes();
            string pColor= this.ConvertColorToHtml(penAttr.Color);
            if (!string.Equals(pColor, defPen.Color, StringComparison.OrdinalIgnoreCase)) {
                result.Color= pColor;
            }
            if(penAttr.Width != defPen.Width) {
                result.Width= penAttr.Width;
            }
            if((int)penAttr.Style != defPen.Style) {
                result.Style= (int)penAttr.Style;
            }
            return result;
        }
        /// <summary>
        /// Every brush sends its Type. A solid brush sends its color in MC. A gradient sends start,
        /// middle and end colors plus ratio.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush GetBrush(QuanoLix.AlfaDiagramObjectShape aShape) {
            if(aShape == null) {
                return null;
            }
            MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush {
                Type= (int)aShape.BackBrushType
            };
            QuanoLix.DiagramShapeBackBrushDef brush= null;
            switch (aShape.BackBrushType) {
                case QuanoLix.DiagramShapeBackBrushType.Solid:
                    result.MC= this.ConvertColorToHtml(aShape.BackColor);
                    break;
                case QuanoLix.DiagramShapeBackBrushType.AutoHorizontalGradient:
                // The brush definition for automatic gradients is obtained from the shape's State,
                // so these two types need a non-null State.
                case QuanoLix.DiagramShapeBackBrushType.AutoVerticalGradient:
                    // Default gradients are derived from the diagram state and the single back
                    // color. Explicit gradients carry their own definition.
                    brush= aShape.State.GetBackBrushDef(aShape.BackBrushType, aShape.BackColor);
                    break;
                case QuanoLix.DiagramShapeBackBrushType.HorizontalGradient:
                case QuanoLix.DiagramShapeBackBrushType.VerticalGradient:
                    brush= aShape.BackBrushDef;
                    break;
                // Any other brush type sends only its numeric Type, with no colors.
                default:
                    break;
            }
            // For gradients, MC is the middle color. For a solid brush, MC was already filled with
            // the back color above.
            if (brush != null) {
                result.SC= ConvertColorToHtml(brush.StartColor);
                result.MC= ConvertColorToHtml(brush.MiddleColor);
                result.EC= ConvertColorToHtml(brush.EndColor);
                result.R= brush.Ratio;
            }
            return result;
        }

        /// <summary>
        /// System colors are rebuilt from their RGB parts, so the designer receives a color code
        /// instead of a system color name. Alpha is not part of the HTML form either way.
        /// </summary>
        private string ConvertColorToHtml(System.Drawing.Color aColor){
            if (aColor.IsSystemColor) {
                return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(aColor.R, aColor.G, aColor.B));
            }
            return System.Drawing.ColorTranslator.ToHtml(aColor);
        }

        /// <summary>
        /// Computes the flags sent as MF. It also adds EditableContent, and CanSubstitute for nodes
        /// that allow substitution and have an AddSelector other than the empty string, to the
        /// object's own StateFlags. Calling it changes the model object as well as returning the
        /// result.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DObjectFlags GetObjectFlags(QuanoLix.AlfaDiagramObject anObj) {
            MibeNor.Model.Response.AlfaControlModels.Diagram.DObjectFlags result= 0;
            if (anObj != null) {
                if (anObj.IsSemantic && anObj.CanEdit) {
                    anObj.StateFlags|= QuanoLix.AlfaDiagramObjectState.EditableContent;
                }
                if (anObj is QuanoLix.AlfaDiagramNode aNode) {
                    if (aNode.NodeDef != null) {
                        if (aNode.NodeDef.EnableSubstitute) {
                            if (aNode.NodeDef.AddSelector != "") {
                                aNode.StateFlags|= QuanoLix.AlfaDiagramObjectState.CanSubstitute;
                            }
                        }
                    }
                }
                // The cast copies the raw bits from StateFlags as they are. Semantic is then
                // forced on or off from IsSemanticNode and IsSemanticLink, whatever that bit held
                // before.
                result= (MibeNor.Model.Response.AlfaControlModels.Diagram.DObjectFlags)anObj.StateFlags;
                if (anObj.IsSemanticNode || anObj.IsSemanticLink) {
                    result|= MibeNor.Model.Response.AlfaControlModels.Diagram.DObjectFlags.Semantic;
                }
                else {
                    result&= ~MibeNor.Model.Response.AlfaControlModels.Diagram.DObjectFlags.Semantic;
                }
            }
            return result;
        }

        private MibeNor.Model.Response.AlfaControlModels.Diagram.DImage GetImage(QuanoLix.AlfaDiagramNodeShape aShape) {
            if(aShape == null) {
                return null;
            }
            // The shape overload only unpacks the image, name and scaling of the shape and returns
            // null for a missing shape.
            return GetImage(aShape.Image, aShape.ImageName, aShape.ImageScaling);
        }
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DImage GetImage(QuanoLix.NodeImage nodeImage, string imageName, QuanoLix.DiagramShapeImageScaling imageScaling) {
            if(nodeImage == null) {
                return null;
            }
            MibeNor.Model.Response.AlfaControlModels.Diagram.DImage result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DImage {
                Name= imageName
            };
            // Scale is the designer default, so its scaling type is not sent.
            if (imageScaling != QuanoLix.DiagramShapeImageScaling.Scale) {
                result.ScalingType= (int)imageScaling;
            }
            // Size comes from the loaded bitmap when there is one. Otherwise small icons are 22 by
            // 22 and large ones 32 by 32, and any other icon type leaves the size unset.
            if(nodeImage.Image != null) {
                result.Width= nodeImage.Image.Width;
                result.Height= nodeImage.Image.Height;
            }
            else {
                switch (nodeImage.GetIconType()) {
                    case QuanoLix.AlfaIconType.Small:
                        result.Width= 22;
                        result.Height= 22;
                        break;
                    case QuanoLix.AlfaIconType.Large:
                        result.Width= 32;
                        result.Height= 32;
                        break;
                }
            }
            // Only static images send a request path. The designer loads them separately.
            if(nodeImage.Type == QuanoLix.NodeImage.ImageType.StaticImage) {
                result.Path= nodeImage.RequestPathName;
            }
            return result;
        }

        /// <summary>
        /// Scales all four values by pxmm. The box at (2, 3) with size 10 by 5 becomes (8, 12) with
        /// size 40 by 20.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DRect GetRectangle(QuanoLix.AlfaDRect aBox) {
            return new MibeNor.Model.Response.AlfaControlModels.Diagram.DRect {
                X= aBox.X * this.pxmm,
                Y= aBox.Y * this.pxmm,
                Width= aBox.Width * pxmm,
                Height= aBox.Height * this.pxmm
            };
        }
        /// <summary>
        /// Same scaling for integer rectangles. Each product is computed in int before being
        /// stored.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DRect GetRectangle(System.Drawing.Rectangle aBox) {
            return new MibeNor.Model.Response.AlfaControlModels.Diagram.DRect {
                X= aBox.X * this.pxmm,
                Y= aBox.Y * this.pxmm,
                Width= aBox.Width * pxmm,
                Height= aBox.Height * this.pxmm
            };
        }
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint GetPoint(QuanoLix.AlfaDPoint aPoint) {
            return new MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint {
                X= aPoint.X * this.pxmm,
                Y= aPoint.Y * this.pxmm
            };
        }
        /// <summary>
        /// Skips the first and last points, which are the port ends, and scales the rest. A
        /// two-point link gives an empty list.
        /// </summary>
        private System.Collections.Generic.List<MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint> GetBendPoints(QuanoLix.AlfaDPointArray points) {
            System.Collections.Generic.List<MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint> result= new System.Collections.Generic.List<MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint>();
            for(int i= 1; i < points.Count - 1; i++) {
                result.Add(new MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint {
                    X= points[i].X * this.pxmm,
                    Y= points[i].Y * this.pxmm
                });
            }
            return result;
        }

        /// <summary>
        /// Keeps every point, ends included, and is used for line objects, which have no ports.
        /// </summary>
        private System.Collections.Generic.List<MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint> GetAllPoints(QuanoLix.AlfaDPointArray points) {
            System.Collections.Generic.List<MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint> result= new System.Collections.Generic.List<MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint>();
            for (int i= 0; i < points.Count; i++) {
                result.Add(new MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint {
                    X= points[i].X * this.pxmm,
                    Y= points[i].Y * this.pxmm
                });
            }
            return result;
        }

        /// <summary>
        /// Builds a background record from a shape's type, basic style and node style. It has no
        /// geometry, and a null shape gives null.
        /// </summary>
        private MibeNor.Model.Response.AlfaControlModels.Diagram.DTemplateBackground GetOriginalBackground(QuanoLix.AlfaDiagramNodeShape aShape) {
            if(aShape == null) {
                return null;
            }
            return new MibeNor.Model.Response.AlfaControlModels.Diagram.DTemplateBackground {
                Type= GetTypeFromShape(aShape),
                BasicStyle= GetBasicStyle(aShape),
                NodeStyle= GetNodeStyle(aShape),
            };
        }

        /// <summary>
        /// Removes every carriage return, so "a\r\nb" becomes "a\nb". Null stays null.
        /// </summary>
        private string ConvertString(string str) {
            return str?.Replace("\r", "");
        }

        /// <summary>
        /// Applies ConvertString to every string value in the dictionary and leaves values of other
        /// types unchanged.
        /// </summary>
        private void ConvertItemData(System.Collections.Generic.Dictionary<string, object> aData) {
            foreach(string key in aData.Keys) {
                object val= aData[key];
                if(val != null && val is string str) {
                    string aValue= ConvertString(str);
                    if(aValue != null) {
                        aData[key]= aValue;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the update path by the model object's type. A link expects a DEdge. A text box
        /// takes a DLabel when it gets one and is otherwise updated as a node. Everything else
        /// expects a DNode. A transfer object of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public void UpdateDiagramObject(QuanoLix.AlfaDiagramObject anObj, System.Object dObj) {
            switch (anObj) {
                case QuanoLix.AlfaDiagramLink link:
                    MibeNor.Model.Response.AlfaControlModels.Diagram.DEdge denot= (MibeNor.Model.Response.AlfaControlModels.Diagram.DEdge)dObj;
                    this.UpdateEdge(link, denot);
                    break;
                case QuanoLix.AlfaDiagramTextBox textBox:
                    if(dObj is MibeNor.Model.Response.AlfaControlModels.Diagram.DLabel dl) {
                        this.UpdateLabel(textBox, dl);
                    }
                    else {
                        MibeNor.Model.Response.AlfaControlModels.Diagram.DNode dn= (MibeNor.Model.Response.AlfaControlModels.Diagram.DNode)dObj;
                        this.UpdateNode(anObj, dn);
                    }
                    break;
                default:
                    MibeNor.Model.Response.AlfaControlModels.Diagram.DNode donp= (MibeNor.Model.Response.AlfaControlModels.Diagram.DNode)dObj;
                    this.UpdateNode(anObj, donp);
                    break;
            }
        }

        /// <summary>
        /// A label without OT is ignored completely. The layout is applied before the text and
        /// style, so the tie position is recomputed from the new box.
        /// </summary>
        public void UpdateLabel(QuanoLix.AlfaDiagramTextBox aTextBox, MibeNor.Model.Response.AlfaControlModels.Diagram.DLabel dl) {
            if (dl.OT == null) {
                return;
            }
            this.UpdateLabelLayout(aTextBox, dl);
            // Text is always overwritten, so a missing text clears the label, while LocParam is
            // changed only when one is sent.
            aTextBox.Text= dl.Text ?? "";
            this.UpdateBasicStyle(aTextBox, dl.BasicStyle);
            if (dl.LocParam != null) {
                aTextBox.LocParam= dl.LocParam;
            }
        }

        /// <summary>
        /// After the box moves, the owner recalculates where the text box is tied to it. This keeps
        /// the tie data used by GetLabel in step with the new position.
        /// </summary>
        public void UpdateLabelLayout(QuanoLix.AlfaDiagramTextBox aTextBox, MibeNor.Model.Response.AlfaControlModels.Diagram.DLabel dl) {
            if(dl.Rect != null) {
                aTextBox.Box= GetLogRect(dl.Rect);
                if(aTextBox.AttachedTo != null) {
                    aTextBox.AttachedTo.SetTextBoxTiePosition(aTextBox, -1, true);
                }
            }
        }
        /// <summary>
        /// Applies a designer node to a node object and ignores any other object type, or a payload
        /// without OT. Flags, reference and hidden states change only when sent. Text and user-item
        /// content are always replaced, and "" is used when they are missing.
        /// </summary>
        public void UpdateNode(QuanoLix.AlfaDiagramObject anObj, MibeNor.Model.Response.AlfaControlModels.Diagram.DNode dn) {
            if (anObj is QuanoLix.AlfaDiagramNodeBase aNode) {
                if (dn.OT == null) {
                    return;
                }
                // PF is stored as is, so a NotResizable bit added by GetNode is stored on the node
                // as well.
                if (dn.PF.HasValue) {
                    aNode.PersistentFlags= (QuanoLix.AlfaDiagramObjectPersistentState)dn.PF.Value;
                }
                if (dn.Ref != null) {
                    aNode.ObjRef.Set(dn.Ref);
                }
                if (dn.HI.HasValue) {
                    aNode.HiddenInternal= dn.HI.Value;
                }
                if (dn.HU.HasValue) {
                    aNode.HiddenByUser= dn.HU.Value;
                }
                UpdateNodeLayout(anObj, dn);
                aNode.Text= dn.InternalContent?.Text ?? "";

                if(anObj is QuanoLix.AlfaDiagramUserItem dUserItem) {
                    dUserItem.OriginalContent= dn.OC ?? "";
                    if(dn.Source != null && dn.Source != dUserItem.Source) {
                        dUserItem.Source= dn.Source;
                    }
                    if(dn.BGShapeVisible != null) {
                        dUserItem.VisibleBackgroundShape= (bool)dn.BGShapeVisible;
                    }
                }

                UpdateBasicStyle(anObj, dn.BasicStyle);
                // The shape is cast to AlfaDiagramNodeShape, so any node updated here must have a
                // node shape. The polygon settings are then applied as well when the shape is
                // polygonal.
                UpdateNodeStyle((QuanoLix.AlfaDiagramNodeShape)aNode.Shape, dn.NodeStyle);
                if(aNode.Shape is QuanoLix.AlfaDiagramPolygonalShape polygonalShape) {
                    UpdatePolygonalNodeStyle(polygonalShape, dn.NodeStyle);
                }

                // The image path is applied only to rectangle objects. Other node types ignore it.
                string iPath= dn.InternalContent?.Image?.Path;
                if (iPath != null && aNode is QuanoLix.AlfaDiagramRectObj aRectObj) {
                    aRectObj.ImagePath= iPath;
                }

                // UpdatePool reads the pool payload without a null check, so a pool node needs
                // Pool set in its transfer object.
                if (aNode is QuanoLix.AlfaDiagramPool aPool) {
                    UpdatePool(aPool, dn.Pool);
                }
            }
        }

        /// <summary>
        /// Writes pool title, heights, lane text and columns back. The caption always replaces the
        /// text, and "" is used when it is missing.
        /// </summary>
        public void UpdatePool(QuanoLix.AlfaDiagramPool aPool, MibeNor.Model.Response.AlfaControlModels.Diagram.DPool dp) {
            aPool.Text= dp.Caption ?? "";
            if(dp.TitleColor != null) {
                aPool.TitleColor= System.Drawing.ColorTranslator.FromHtml(dp.TitleColor);
            }
            if(dp.TitlePosition != null) {
                aPool.TitlePosition= dp.TitlePosition;
            }
            if(dp.PoolTextHeight != null) {
                // Heights come back in model units: 20 designer units give 5 with pxmm at 4, and
                // 21 also gives 5 because the result is floored.
                aPool.PoolTextHeight= (int)GetLogValue((int)dp.PoolTextHeight);
            }
            if(dp.LaneTextHeight != null) {
                aPool.LaneTextHeight= (int)GetLogValue((int)dp.LaneTextHeight);
            }
            if (dp.LaneTextAttr != null) {
                UpdateTextAttributes(aPool.LaneTextAttr, dp.LaneTextAttr);
            }
            // Columns are always rebuilt, so a payload with no column list removes all columns. A
            // stretched last column is stored with its stretched width.
            aPool.Columns.Clear();
            if (dp.Columns != null) {
                for (int i= 0; i < dp.Columns.Count; i++) {
                    MibeNor.Model.Response.AlfaControlModels.Diagram.DPoolColumn jColumn= dp.Columns[i];
                    QuanoLix.AlfaDiagramTableColumn aColumn= new QuanoLix.AlfaDiagramTableColumn();
                    if(jColumn.Caption != null) {
                        aColumn.Text= jColumn.Caption;
                    }
                    if(jColumn.Width != null) {
                        aColumn.Width= (int)GetLogValue((int)jColumn.Width);
                    }
                    if(jColumn.Color != null) {
                        aColumn.Color= System.Drawing.ColorTranslator.FromHtml(jColumn.Color);
                    }
                    aPool.Columns.Add(aColumn);
                }
            }
        }
        /// <summary>
        /// Only the box is updated here. Nodes that are not AlfaDiagramNodeBase, and payloads
        /// without Rect, are left unchanged.
        /// </summary>
        public void UpdateNodeLayout(QuanoLix.AlfaDiagramObject anObj, MibeNor.Model.Response.AlfaControlModels.Diagram.DNode dn) {
            if(anObj is QuanoLix.AlfaDiagramNodeBase aNode) {
                if (dn.Rect != null) {
                    aNode.Box= GetLogRect(dn.Rect);
                }
            }
        }
        /// <summary>
        /// Applies a designer edge to a link. Unlike UpdateNode, it also writes MF into StateFlags,
        /// which replaces every state bit at once.
        /// </summary>
        public void UpdateEdge(QuanoLix.AlfaDiagramLink aLink, MibeNor.Model.Response.AlfaControlModels.Diagram.DEdge de) {
            if (de.OT == null) {
                return;
            }
            if (de.MF.HasValue) {
                aLink.StateFlags= (QuanoLix.AlfaDiagramObjectState)de.MF.Value;
            }
            if (de.PF.HasValue) {
                aLink.PersistentFlags= (QuanoLix.AlfaDiagramObjectPersistentState)de.PF.Value;
            }
            if (de.Ref != null) {
                aLink.ObjRef.Set(de.Ref);
            }
            if (de.HI.HasValue) {
                aLink.HiddenInternal= de.HI.Value;
            }
            if (de.HU.HasValue) {
                aLink.HiddenByUser= de.HU.Value;
            }
            // Layout is rebuilt before the user-link data and style are applied.
            UpdateEdgeLayout(aLink, de);
            if(aLink is QuanoLix.AlfaDiagramUserLink dULink) {
                if(de.Source != null && de.Source != dULink.Source) {
                    dULink.Source= de.Source;
                }
                if (de.BGShapeVisible != null) {
                    dULink.VisibleBackgroundShape= (bool)de.BGShapeVisible;
                }
            }
            UpdateBasicStyle(aLink, de.BasicStyle);
        }
        public void UpdateEdgeLayout(QuanoLix.AlfaDiagramLink aLink, MibeNor.Model.Response.AlfaControlModels.Diagram.DEdge de) {
            // The point list is rebuilt from scratch: the start port location, the designer bends,
            // then the end port location. A missing port keeps the old end point instead.
            System.Collections.Generic.List<QuanoLix.AlfaDPoint> oldPoints= new System.Collections.Generic.List<QuanoLix.AlfaDPoint>();
            // The old points are copied first because Points is cleared before the ends are added
            // again. With old points A, B and C, no ports and one bend, the result is A, the bend
            // and C. With fewer than two old points and no ports, only the bends remain.
            for (int i= 0; i < aLink.Points.Count; i++) {
                oldPoints.Add(aLink.Points[i]);
            }
            aLink.Points.Clear();
            if(aLink.FromPort != null) {
                aLink.Points.Add(aLink.FromPort.Location);
            }
            else if(oldPoints.Count > 1) {
                aLink.Points.Add(oldPoints[0]);
            }
            if (de.Bends != null) {
                foreach (var bendPoses in de.Bends) {
                    aLink.Points.Add(GetLogPoint(bendPoses));
                }
            }
            if(aLink.ToPort != null) {
                aLink.Points.Add(aLink.ToPort.Location);
            }
            else if(oldPoints.Count > 1) {
                aLink.Points.Add(oldPoints[oldPoints.Count - 1]);
            }
        }

        /// <summary>
        /// Moves a port and sets its LocParam, and only for the fields the designer sent. The
        /// location is converted back to model units.
        /// </summary>
        public void UpdatePort(QuanoLix.AlfaDiagramPort aPort, MibeNor.Model.Response.AlfaControlModels.Diagram.DPort dp) {
            if (dp.Location != null) {
                QuanoLix.AlfaDPoint aPortPoint= GetLogPoint(dp.Location);
                aPort.Location= aPortPoint;
            }
            if (dp.LocParam != null) {
                aPort.LocParam= dp.LocParam;
            }
        }

        /// <summary>
        /// Applies the node style fields that were sent. BoxForm is split back into the four box
        /// flags, so a BoxForm that is sent always sets all four.
        /// </summary>
        private void UpdateNodeStyle(QuanoLix.AlfaDiagramNodeShape aNode, MibeNor.Model.Response.AlfaControlModels.Diagram.DNodeStyle style) {
            if (style == null) {
                return;
            }
            if (style.BoxForm != null) {
                // The cast through byte keeps only the low eight bits, so larger values lose their
                // upper bits.
                QuanoLix.AlfaDiagramBoxForm boxForm= (QuanoLix.AlfaDiagramBoxForm)(byte)style.BoxForm;
                aNode.BoxRounded= (boxForm & QuanoLix.AlfaDiagramBoxForm.Rounded) != 0;
                aNode.BoxDoubleBorder= (boxForm & QuanoLix.AlfaDiagramBoxForm.DoubleBorder) != 0;
                aNode.BoxNonRectangular= (boxForm & QuanoLix.AlfaDiagramBoxForm.NonRectangular) != 0;
                aNode.BoxContentPlaceholder= (boxForm & QuanoLix.AlfaDiagramBoxForm.ContentPlaceholder) != 0;
            }
            if(style.RoundSize != null) {
                // Reverses GetNodeStyle by doubling before the conversion: a designer round size
                // of 10 gives floor(20 / 4), which is 5.
                aNode.RoundSize= GetLogValue((double)style.RoundSize * 2);
            }
            if(style.Shadow != null) {
                aNode.Shadow= (bool)style.Shadow;
            }
            if(style.DoubleBorderSize != null) {
                aNode.DoubleBorderSize= (int)GetLogValue((double)style.DoubleBorderSize);
            }
        }

        /// <summary>
        /// Polygonal settings. Arrow length goes back to model units and the edge direction goes
        /// through byte like the other enum fields.
        /// </summary>
        private void UpdatePolygonalNodeStyle(QuanoLix.AlfaDiagramPolygonalShape anObj, MibeNor.Model.Response.AlfaControlModels.Diagram.DNodeStyle style) {
            if (style == null) {
                return;
            }
            if(style.ArrowLen != null) {
                anObj.ArrowLength= GetLogValue((double)style.ArrowLen);
            }
            if(style.EdgeDir != null) {
                anObj.Edge= (QuanoLix.AlfaEdgeDirection)(byte)style.EdgeDir;
            }
        }
        /// <summary>
        /// Opacity, pen, text and brush are each applied only when present. The brush goes to the
        /// object's Shape.
        /// </summary>
        private void UpdateBasicStyle(QuanoLix.AlfaDiagramObject anObj, MibeNor.Model.Response.AlfaControlModels.Diagram.DBasicStyle style) {
            if(style == null) {
                return;
            }
            if (style.Opacity != null) {
                anObj.Opacity= (double)style.Opacity;
            }
            UpdatePenAttributes(anObj.PenAttr, style.PenAttr);
            UpdateTextAttributes(anObj.TextAttr, style.TAttr);
            UpdateBrush(anObj.Shape, style.Brush);
        }
        /// <summary>
        /// Color text that ColorTranslator.FromHtml cannot parse throws here, unlike the text and
        /// brush colors, which catch parse failures.
        /// </summary>
        private void UpdatePenAttributes(QuanoLix.PenAttributes penAttr, MibeNor.Model.Response.AlfaControlModels.Diagram.DPenAttributes dAttr) {
            if(dAttr == null) {
                return;
            }
            if(dAttr.Color != null) {
                penAttr.Color= System.Drawing.ColorTranslator.FromHtml(dAttr.Color);
            }
            if(dAttr.Width != null) {
                penAttr.Width= (float)dAttr.Width;
            }
            if(dAttr.Style != null) {
                penAttr.Style= (System.Drawing.Drawing2D.DashStyle)dAttr.Style;
            }
        }
        /// <summary>
        /// A color that AlfaColorTranslator cannot parse is ignored and the previous color stays.
        /// The font name is not read from the transfer object here.
        /// </summary>
        private void UpdateTextAttributes(QuanoLix.TextAttributes tAttr, MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes dAttr) {
            if(dAttr == null) {
                return;
            }
            if(dAttr.Size != null) {
                tAttr.Size= (float)dAttr.Size;
            }
            if(dAttr.Style != null) {
                tAttr.Style= (System.Drawing.FontStyle)dAttr.Style;
            }
            if(dAttr.Color != null) {
                try {
                    tAttr.Color= AlfaCore.AlfaColorTranslator.FromHtml(dAttr.Color);
                }
                catch {

                }
            }
            if(dAttr.HorAlign != null) {
                tAttr.HorAlign= (QuanoLix.HorAlignment)(byte)dAttr.HorAlign;
            }
            if(dAttr.VerAlign != null) {
                tAttr.VerAlign= (QuanoLix.VerAlignment)(byte)dAttr.VerAlign;
            }
            if(dAttr.Orientation != null) {
                tAttr.Orientation= (QuanoLix.TextOrientation)(byte)dAttr.Orientation;
            }
            if(dAttr.WordWrap != null) {
                tAttr.WordWrap= (bool)dAttr.WordWrap;
            }
        }
        /// <summary>
        /// The new Type is applied first, and the switch then reads the updated type, so a brush
        /// switched to solid takes its color from MC.
        /// </summary>
        private void UpdateBrush(QuanoLix.AlfaDiagramObjectShape aShape, MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush dBrush) {
            if(dBrush == null) {
                return;
            }
            if(dBrush.Type != null) {
                aShape.BackBrushType= (QuanoLix.DiagramShapeBackBrushType)(int)dBrush.Type;
            }
            switch (aShape.BackBrushType) {
                case QuanoLix.DiagramShapeBackBrushType.Solid:
                case QuanoLix.DiagramShapeBackBrushType.AutoHorizontalGradient:
                case QuanoLix.DiagramShapeBackBrushType.AutoVerticalGradient:
                    if(dBrush.MC != null) {
                        try  {
                            aShape.BackColor= AlfaCore.AlfaColorTranslator.FromHtml(dBrush.MC);
                        }
                        catch {

                        }
                    }
                    break;
                case QuanoLix.DiagramShapeBackBrushType.HorizontalGradient:
                case QuanoLix.DiagramShapeBackBrushType.VerticalGradient:
                    // Gradient colors are written into the shape's existing brush definition, and
                    // each one that fails to parse is skipped separately.
                    QuanoLix.DiagramShapeBackBrushDef brush= aShape.BackBrushDef;
                    if(dBrush.SC != null) {
                        try {
                            brush.StartColor= AlfaCore.AlfaColorTranslator.FromHtml(dBrush.SC);
                        }
                        catch {

                        }
                    }
                    if(dBrush.MC != null) {
                        try {
                            brush.MiddleColor= AlfaCore.AlfaColorTranslator.FromHtml(dBrush.MC);
                        }
                        catch {

                        }
                    }
                    if(dBrush.EC != null) {
                        try {
                            brush.EndColor= AlfaCore.AlfaColorTranslator.FromHtml(dBrush.EC);
                        }
                        catch {

                        }
                    }
                    if(dBrush.R != null) {
                        brush.Ratio= (float)dBrush.R;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the designer settings from named instance values. GetIntValue returns
        /// Int32.MinValue when there is no value, and those settings are left unset instead.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramSettings GetDesignerSettings(AlfaCore.AlfaInstance anInst) {
            MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramSettings settings= new MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramSettings();
            AlfaCore.IAlfaContext context= this.ms.Context;
            settings.DrawGrid= context.GetBoolValue(anInst, "DrawGrid");
            int size= context.GetIntValue(anInst, "GridSize");
            if(size != Int32.MinValue) {
                settings.GridSize= size;
            }
            settings.GridMode= context.GetBoolValue(anInst, "GridMode");
            settings.ElbowedConnections= context.GetBoolValue(anInst, "ElbowedConnections");
            settings.CenterConnections= context.GetBoolValue(anInst, "CenterConnections");
            // A missing or negative smoothing length becomes 0, so this setting is always sent.
            size= context.GetIntValue(anInst, "SmoothingLength");
            if(size == int.MinValue || size < 0) {
                size= 0;
            }
            settings.SmoothingLength= size;
            settings.WarnLayoutChanges= context.GetBoolValue(anInst, "WarnLayoutChanges");
            settings.AutomaticallyRescan= context.GetBoolValue(anInst, "AutomaticallyRescan");
            settings.SaveWorkInProgress= context.GetBoolValue(anInst, "SaveWorkInProgress");
            size= context.GetIntValue(anInst, "SavePeriod");
            if(size != Int32.MinValue) {
                settings.SavePeriod= size;
            }
            settings.Format= context.GetStrValue(anInst, "Format");
            settings.Landscape= context.GetBoolValue(anInst, "Landscape");
            settings.DiagramSizeUnit= context.GetStrValue(anInst, "DiagramSizeUnit");
            size= context.GetIntValue(anInst, "Width");
            if(size != Int32.MinValue) {
                settings.Width= size;
            }
            size= context.GetIntValue(anInst, "Height");
            if(size != Int32.MinValue) {
                settings.Height= size;
            }
            return settings;
        }

        /// <summary>
        /// Reads default text attributes from instance values and keeps only those that differ from
        /// the default snapshot. A size must be positive to count.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes GetTextAttributes(AlfaCore.AlfaInstance anInst) {
            MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes tAttr= new MibeNor.Model.Response.AlfaControlModels.Diagram.DTextAttributes();
            AlfaCore.IAlfaContext anCont= this.ms.Context;
            int size= anCont.GetIntValue(anInst, "Size");
            if(size != Int32.MinValue && size > 0) {
                if (size != this.defText.Size) {
                    tAttr.Size= size;
                }
            }
            // Bold and Italic are combined as FontStyle flags, so both set give 3. The result is
            // compared with the default style as a number.
            System.Drawing.FontStyle fs= 0;
            if(anCont.GetBoolValue(anInst, "Bold")) {
                fs|= System.Drawing.FontStyle.Bold;
            }
            if(anCont.GetBoolValue(anInst, "Italic")) {
                fs|= System.Drawing.FontStyle.Italic;
            }
            if((int)fs != this.defText.Style) {
                tAttr.Style= (int)fs;
            }
            // Alignment and orientation are read as enum names. Empty or unparseable text leaves
            // the field unset.
            string aVal= anCont.GetStrValue(anInst, "HorAlignment");
            QuanoLix.HorAlignment hAlign;
            if(!aVal.IsEmptyOrNull() && Enum.TryParse(aVal, out hAlign)) {
                if ((int)hAlign != this.defText.HorAlign) {
                    tAttr.HorAlign= (int)hAlign;
                }
            }
            aVal= anCont.GetStrValue(anInst, "VerAlignment");
            QuanoLix.VerAlignment vAlign;
            if(!aVal.IsEmptyOrNull() && Enum.TryParse(aVal, out vAlign)) {
                if ((int)vAlign != this.defText.VerAlign) {
                    tAttr.VerAlign= (int)vAlign;
                }
            }
            aVal= anCont.GetStrValue(anInst, "Orientation");
            QuanoLix.TextOrientation aOrient;
            if(!aVal.IsEmptyOrNull() && Enum.TryParse(aVal, out aOrient)) {
                if ((int)aOrient != this.defText.Orientation) {
                    tAttr.Orientation= (int)aOrient;
                }
            }
            bool aBool= anCont.GetBoolValue(anInst, "WordWrap");
            if(aBool != this.defText.WordWrap) {
                tAttr.WordWrap= aBool;
            }
            // The instance color is compared with the default using case-sensitive Equals and sent
            // as stored, without being converted through ConvertColorToHtml.
            aVal= anCont.GetStrValue(anInst, "Color");
            if(!aVal.IsEmptyOrNull()) {
                if (!aVal.Equals(this.defText.Color)) {
                    tAttr.Color= aVal;
                }
            }
            return tAttr;
        }
        /// <summary>
        /// Starts from DPool.Default and overrides header position and the two header sizes when
        /// the instance holds them. The sizes are not scaled by pxmm.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.Diagram.DPool GetPoolSettings(AlfaCore.AlfaInstance anInst) {
            AlfaCore.IAlfaContext anCont= this.ms.Context;
            MibeNor.Model.Response.AlfaControlModels.Diagram.DPool pSet= MibeNor.Model.Response.AlfaControlModels.Diagram.DPool.Default;
            string str= anCont.GetStrValue(anInst, "HeaderPosition");
            if(!str.IsEmptyOrNull()) {
                pSet.TitlePosition= str;
            }
            int aPSize= anCont.GetIntValue(anInst, "PoolHeaderSize");
            if(aPSize != Int32.MinValue) {
                pSet.PoolTextHeight= aPSize;
            }
            aPSize= anCont.GetIntValue(anInst, "LaneHeaderSize");
            if(aPSize != Int32.MinValue) {
                pSet.LaneTextHeight= aPSize;
            }
            return pSet;
        }

        /// <summary>
        /// Returns an empty brush when no Value is stored. Otherwise it deserializes the stored
        /// JSON text as a DBrush.
        /// </summary>
        public MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush GetDBrush(AlfaCore.AlfaInstance anInst) {
            MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush result= new MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush();
            string val= ((AlfaCore.IAlfaContext)ms.Context).GetStrValue(anInst, "Value");
            if (val != null) {
                result= QuanoLix.JsonUtils.DeserializeObject<MibeNor.Model.Response.AlfaControlModels.Diagram.DBrush>(val, false);
            }
            return result;
        }

        /// <summary>
        /// Converts grid size and smoothing length from designer units to model units in place. A
        /// grid size of 20 becomes 5 with pxmm at 4.
        /// </summary>
        public void ToLogValues(MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramSettings settings) {
            if(settings == null) {
                return;
            }
            if(settings.GridSize != null) {
                settings.GridSize= (int)GetLogValue((int)settings.GridSize);
            }
            if(settings.SmoothingLength != null) {
                settings.SmoothingLength= (int)GetLogValue((int)settings.SmoothingLength);
            }
        }

        /// <summary>
        /// Converts a designer point to model units. (41, 7) gives (10, 1), and a negative
        /// coordinate floors downwards, so -3 gives -1.
        /// </summary>
        private QuanoLix.AlfaDPoint GetLogPoint(MibeNor.Model.Response.AlfaControlModels.Diagram.DPoint aPoint) {
            if(bPixelUnits) {
                return new QuanoLix.AlfaDPoint(aPoint.X, aPoint.Y);
            }
            else {
                return new QuanoLix.AlfaDPoint(Math.Floor(aPoint.X / this.pxmm), Math.Floor(aPoint.Y / this.pxmm));
            }
        }

        /// <summary>
        /// Each of the four values is floored on its own, so a width of 39 gives 9 even when X
        /// gives an exact result.
        /// </summary>
        private QuanoLix.AlfaDRect GetLogRect(MibeNor.Model.Response.AlfaControlModels.Diagram.DRect aRect) {
            if (bPixelUnits) {
                return new QuanoLix.AlfaDRect(aRect.X, aRect.Y, aRect.Width, aRect.Height);
            }
            else {
                return new QuanoLix.AlfaDRect(Math.Floor(aRect.X / this.pxmm), Math.Floor(aRect.Y / this.pxmm), Math.Floor(aRect.Width / this.pxmm), Math.Floor(aRect.Height / this.pxmm));
            }
        }
        /// <summary>
        /// The cast to double makes Math.Floor round down negative values as well: -3 gives -1
        /// instead of 0.
        /// </summary>
        public double GetLogValue(int aValue) {
            if(bPixelUnits) {
                return aValue;
            }
            else {
                return Math.Floor((double)aValue / this.pxmm);
            }
        }
        private double GetLogValue(double aValue) {
            if(bPixelUnits) {
                return aValue;
            }
            else {
                return Math.Floor(aValue / this.pxmm);
            }
        }

        /// <summary>
        /// Rounds up instead of down: 41 gives 11, while GetLogValue gives 10.
        /// </summary>
        public double GetLogCeilingValue(int aValue) {
            if(bPixelUnits) {
                return aValue;
            }
            else {
                return Math.Ceiling((double)aValue / this.pxmm);
            }
        }

        /// <summary>
        /// Serializer settings for the transfer objects. Null properties are dropped, which is how
        /// unchanged defaults stay out of the JSON. Names become camel case except those given
        /// explicitly, and objects are compared by reference when looking for loops, which are
        /// skipped instead of failing.
        /// </summary>
        public static Newtonsoft.Json.JsonSerializerSettings GetJsonSettings(){
              Newtonsoft.Json.JsonSerializerSettings js= new Newtonsoft.Json.JsonSerializerSettings {
                NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore,
                ReferenceLoopHandling= Newtonsoft.Json.ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling= Newtonsoft.Json.PreserveReferencesHandling.None,
                ContractResolver= new Newtonsoft.Json.Serialization.DefaultContractResolver {
                    NamingStrategy= new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy {
                        OverrideSpecifiedNames= false
                    }
                },
                EqualityComparer= System.Collections.Generic.ReferenceEqualityComparer.Instance,
            };
            return js;
         }
    }
}
