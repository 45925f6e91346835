/*
 * Builds a lane diagram from query results and renders it into a diagram whose width can be split
 * across pages. CreateReport runs each query: every top-level row becomes a lane, its child rows
 * become that lane's nodes, and the nodes' own child rows become links to nodes in the next or
 * previous lane. LayoutReport then measures caption and content heights and places each node.
 * RenderToDiagram draws the lane boxes, then the nodes, then the links, and attaches a presenter
 * that splits the width into pages. The three calls must run in that order, because each one reads
 * the lanes, heights and rectangles that the one before it fills.
 */
using System;
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using PrideRen;
using System.Collections;
using System.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// Holds the lane list and the two measured heights between the build, layout and render
    /// phases, so one instance serves one report run.
    /// </summary>
    public class DynamicLaneReport : CustomReportBase, IReportContext
    {
        private DynamicLaneReportDef reportDef;
        private AlfaReport report;

        /// <summary>
        /// Lanes in left-to-right order. Lane i links only to lane i-1 or i+1, so the index order
        /// is also the order used for layout and paging.
        /// </summary>
        private List<DynamicLane> lanes = new List<DynamicLane>();
        /// <summary>
        /// Height of the header band over all lanes, kept as the largest wrapped caption height.
        /// Zero means no lane has a caption, and then no header is drawn.
        /// </summary>
        private int captionHeight;
        private int contentHeight;

        /// <summary>
        /// Diagram item type used to create every node. The constructor replaces this default with
        /// the solution option.
        /// </summary>
        private string userItemSource = "ReportItems:ObjectIconItem";

        public DynamicLaneReport(IAlfaContext aCntx, DynamicLaneReportDef aDef, AlfaReport aReport) : base(aCntx)
        {
            reportDef = aDef;
            report = aReport;
            userItemSource = SolutionOptionsManager.GetUserItemSource(aCntx, "ReportItems:ObjectIconItem");
        }

        /// <summary>
        /// Stores the object and references that GetDataSet uses, then builds lanes from every
        /// query in order. Links are built only after all queries have run, because a link can
        /// point into a lane that a later row or query creates.
        /// </summary>
        public void CreateReport(AlfaPresentationObject anObject, AlfaReference aBaseRef, AlfaReference aContextRef)
        {
            pObject = anObject;
            baseRef = aBaseRef;
            contextRef = aContextRef;

            // These legend tables are created only when the definition asks for a legend.
            // SetLegendInfo fills them while items are built.
            if (reportDef.ShowLegend)
            {
                legend = anObject.CreateLegend();
                legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
                legendGroupEntries = new Dictionary<Tuple<string, string>, AlfaPOLegendItem>();
            }

            if (reportDef.IndicatorRules.Count > 0)
            {
                irm.Init();
            }

            // Built from the first non-empty dataset and then reused for all later queries, so
            // every query is read with that first dataset's column positions.
            CustomReportColumnInfo info = null;

            for (int rq = 0; rq < reportDef.Queries.Count; rq++)
            {
                ReportQueryDef query = reportDef.Queries[rq];
                AlfaDataSet dataSet = GetDataSet(query);
                if (AlfaDataSet.IsNullOrEmpty(dataSet) == false)
                {
                    if (info == null)
                    {
                        info = CreateColumnInfo(dataSet, reportDef);
                    }

                    for (int i = 0; i < dataSet.Count; i++)
                    {
                        AlfaDataSetRow row = dataSet[i];
                        // Only root rows start a lane. Child rows are read through their parent in
                        // CreateLaneAndNodes and CreateLinks.
                        if (row.Parent != null) continue;
                        CreateLaneAndNodes(row, info);
                    }
                }
            }

            // Runs even when no dataset had rows. CreateLinks then gets a null info and returns at
            // once.
            CreateLinks(info);

            // Indicator rules are applied to nodes only. GetAllItems leaves out lanes and links.
            ArrayList items = GetAllItems();
            if (items.Count > 0)
            {
                irm.ShowMultipleIndicators = true;
                irm.InitRules(reportDef.IndicatorRules);
                irm.ApplyRules(items);
            }
        }

        /// <summary>
        /// Adds one lane per root row, even a row with no children, so a lane with no nodes still
        /// takes a column. Lane-wide sizes and colours come from the definition first, and the row
        /// and class settings may change them afterwards.
        /// </summary>
        private void CreateLaneAndNodes(AlfaDataSetRow aRow, CustomReportColumnInfo anInfo)
        {
            var lane = new DynamicLane();
            lanes.Add(lane);

            lane.NodeWidth = reportDef.ItemLaneWidth;
            lane.LinkWidth = reportDef.LinkLaneWidth;
            lane.Alignment = reportDef.Alignment;
            lane.ItemHeight = reportDef.ItemHeight;
            lane.BackColor = reportDef.ItemLaneColor;
            lane.LinkLaneColor = reportDef.LinkLaneColor;

            // Row values are applied first, then class settings fill only what is still empty,
            // then the extra columns and legend data are applied on top.
            lane.SetAttributesFromRow(aRow);
            SetItemAttributes(lane);
            SetAdditionalAttributesFromRow(lane, aRow, anInfo);
            SetLegendInfo(lane, aRow, anInfo);

            // The lane's Image value, as filled from the row, becomes the header text over the
            // node column. The line-text column supplies the header over the link column to its
            // right.
            lane.NodeCaption = lane.Image;
            lane.LinkCaption = GetRowValue(aRow, anInfo.LineTextColumn, "");

            // create nodes
            for (int i = 0; i < aRow.Rows.Count; i++)
            {
                AlfaDataSetRow childRow = aRow.Rows[i];
                var item = new DynamicLaneNode();
                lane.Nodes.Add(item);
                
                item.Row = childRow;
                item.SetAttributesFromRow(childRow);
                SetItemAttributes(item);
                SetAdditionalAttributesFromRow(item, childRow, anInfo);
                SetLegendInfo(item, childRow, anInfo);

                // Indexes the node by reference so CreateLinks and HasNode can find it. If two
                // child rows share a reference, both stay in Nodes, but the later one replaces the
                // earlier in this index.
                lane.DictNodes[item.Reference] = item;
            }
        }

        /// <summary>
        /// Scans every node's child rows. Each row with a target reference becomes a link from that
        /// node to the matching node in the neighbouring lane. Rows that point outside the lane
        /// range, or to a reference that the neighbouring lane doesn't hold, are skipped without an
        /// error.
        /// </summary>
        private void CreateLinks(CustomReportColumnInfo anInfo)
        {
            // A ToColumn of -1 means the data has no target column, so no links can be built.
            if (anInfo == null || anInfo.ToColumn ==  -1) return;

            for (int li = 0; li < lanes.Count; li++)
            {
                DynamicLane lane = lanes[li];
                bool isLastLane = li == lanes.Count - 1;

                foreach (DynamicLaneNode node in lane.Nodes)
                {
                    // create links
                    for (int i = 0; i < node.Row.Rows.Count; i++)
                    {
                        AlfaDataSetRow childRow = node.Row.Rows[i];

                        AlfaReference backRef = node.Reference;
                        AlfaReference toRef = GetRowValue(childRow, anInfo.ToColumn, AlfaReference.Empty);
                        if (backRef.IsEmpty || toRef.IsEmpty) continue;

                        // The direction is compared case-insensitively. Only "PREV" points left,
                        // and any other value, including an empty one, points to the next lane.
                        bool prev = GetRowValue(childRow, anInfo.LinkDirectionColumn, "").ToUpperInvariant() == "PREV";

                        // The last lane has no lane to its right and the first has none to its
                        // left, so these two checks keep the index lookup below in range.
                        if (isLastLane && prev == false)
                        {
                            continue;
                        }

                        if (li == 0 && prev)
                        {
                            continue;
                        }

                        DynamicLane otherLane = prev ? lanes[li - 1] : lanes[li + 1];
                        DynamicLaneNode toNode;
                        // A link needs its target inside the adjacent lane. A reference found only
                        // in lanes further away is dropped.
                        if (otherLane.DictNodes.TryGetValue(toRef, out toNode) == false)
                        {
                            continue;
                        }

                        var link = new DynamicLaneLink();
                        lane.Links.Add(link);

                        // Definition colours are set before SetLineInfoAttributes, so class
                        // settings only take effect when the definition colour is Empty. Row
                        // columns read afterwards can still override both.
                        link.LineInfo.Color = reportDef.LinkColor;
                        link.LineInfo.TextColor = reportDef.LinkTextColor;
                        link.LineInfo.TextBackColor = lane.LinkLaneColor;
                        link.LineInfo.EndCap = ReportLineCap.Triangle;

                        link.SetAttributesFromRow(childRow);
                        SetLineInfoAttributes(link, link.LineInfo);

                        link.From = node;
                        link.To = toNode;

                        SetAdditionalAttributesFromRow(link.LineInfo, childRow, anInfo);

                        // The link's own back colour follows the final line colour so the legend
                        // entry made next shows the same colour as the drawn line.
                        link.BackColor = link.LineInfo.Color;
                        SetLegendInfo(link, childRow, anInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Column positions come only from the shared base-report mapping. The lane report adds no
        /// columns of its own.
        /// </summary>
        private CustomReportColumnInfo CreateColumnInfo(AlfaDataSet ds, DynamicLaneReportDef aDef)
        {
            CustomReportColumnInfo ret = new CustomReportColumnInfo();

            FillBaseColumnInfo(ret, ds, aDef);

            return ret;
        }

        /// <summary>
        /// The measuring graphics are released in finally, so a failure while measuring doesn't
        /// leave them held. Caption and content heights must be known before nodes can be placed,
        /// which fixes the call order.
        /// </summary>
        public void LayoutReport()
        {
            var mi = new DiagramReportMeasureInfo();
            mi.InitState(cntx.ModelSource.GuiScheme);
            mi.InitMeasureGraphics();

            try
            {
                SetCaptionHeight(mi);
                SetContentHeight(mi);
                LayoutLaneNodes(mi);
            }
            finally
            {
                mi.ReleaseMeasureGraphics();
            }
        }

        /// <summary>
        /// Adds the definition's indicator rules to the legend object that CreateReport made when
        /// ShowLegend was set.
        /// </summary>
        public void CreateLegend(AlfaPresentationObject anObject)
        {
            var lg = legend;
            ArrayList irules = reportDef.GetIndicatorRules();
            ReportIndicatorRule.AddToLegend(lg, irules);
        }

        /// <summary>
        /// Takes the tallest caption over all lanes so every header cell shares one height. Text is
        /// wrapped at the cell width minus 2, and 2 is added to the result. For example, a caption
        /// that measures 12 gives 14.
        /// </summary>
        private void SetCaptionHeight(DiagramReportMeasureInfo anInfo)
        {
            captionHeight = 0;

            var atTextRegular = anInfo.GetAppTextAtrr(reportDef.CaptionFontSize);

            for (int i = 0; i < lanes.Count; i++)
            {
                DynamicLane lane = lanes[i];
                if (lane.NodeCaption != "")
                {
                    int rectWidth = lane.NodeWidth;
                    int h = anInfo.GetLogTextHeight(lane.NodeCaption, atTextRegular, rectWidth - 2);
                    h += 2;
                    if (captionHeight < h)
                    {
                        captionHeight = h;
                    }
                }

                // The last lane's link caption is skipped because no link column is drawn after
                // the last lane.
                if (i < lanes.Count - 1 && lane.LinkCaption != "")
                {
                    int rectWidth = lane.LinkWidth;
                    int h = anInfo.GetLogTextHeight(lane.LinkCaption, atTextRegular, rectWidth - 2);
                    h += 2;
                    if (captionHeight < h)
                    {
                        captionHeight = h;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the tallest node stack over all lanes, so all lanes are drawn with the same
        /// height. If no lane has nodes the result is 0, and LayoutLaneNodes then places nothing.
        /// </summary>
        private void SetContentHeight(DiagramReportMeasureInfo anInfo)
        {
            contentHeight = 0;

            for (int li = 0; li < lanes.Count; li++)
            {
                DynamicLane lane = lanes[li];
                if (lane.Nodes.Count > 0)
                {
                    int count = lane.Nodes.Count;
                    
                    // With top and bottom padding of 5, item height 20, spacing 4 and 3 nodes, h =
                    // 10 + 60 + 8 = 78. Spacing counts only the gaps between nodes.
                    int h = reportDef.ItemPadding.Top + reportDef.ItemPadding.Bottom;
                    h += lane.ItemHeight * count + reportDef.ItemSpacing * (count - 1);

                    if (contentHeight < h)
                    {
                        contentHeight = h;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each node a rectangle in logical units. Lanes advance left to right by node width
        /// plus link width, and nodes stack downwards in list order inside the lane's content area.
        /// </summary>
        private void LayoutLaneNodes(DiagramReportMeasureInfo anInfo)
        {
            if (contentHeight == 0)
            {
                return;
            }

            // Content starts below the header band, which has captionHeight, plus the definition's
            // start indent.
            Point startPos = new Point(reportDef.StartIndent.Width, reportDef.StartIndent.Height);
            startPos.Y += captionHeight;

            for (int li = 0; li < lanes.Count; li++)
            {
                DynamicLane lane = lanes[li];
                int blockTop = 0;
                Rectangle padding = reportDef.ItemPadding;

                if (lane.Nodes.Count > 0)
                {
                    int count = lane.Nodes.Count;
                    int h = padding.Top + padding.Bottom;
                    h += lane.ItemHeight * count + reportDef.ItemSpacing * (count - 1);

                    // Shorter lanes are shifted inside the shared content height. An alignment
                    // outside these three cases, or a lane with no nodes, keeps blockTop at 0.
                    switch(lane.Alignment)
                    {
                        case VerticalAlignment.Top:
                            blockTop = 0;
                            break;

                        case VerticalAlignment.Center:
                            // With contentHeight 78 and a one-node lane whose h is 30, blockTop =
                            // (78 - 30) / 2 = 24. Integer division rounds down.
                            blockTop = (contentHeight - h) / 2;
                            break;

                        case VerticalAlignment.Bottom:
                            blockTop = contentHeight - h;
                            break;
                    }
                }

                Point pos = startPos;
                pos.Offset(padding.Left, padding.Top + blockTop);
                // Each node spans the node column minus the left and right padding values and is
                // exactly one item high.
                Size size = new Size(lane.NodeWidth - (padding.Left + padding.Right), lane.ItemHeight);
                
                for (int i = 0; i < lane.Nodes.Count; i++)
                {
                    DynamicLaneNode node = lane.Nodes[i];
                    Rectangle rect = new Rectangle(pos, size);
                    node.Rectangle = rect;
                    pos.Y += lane.ItemHeight + reportDef.ItemSpacing;
                }

                // The link width is added only between lanes, which matches the widths used by
                // SetCaptionHeight and RenderToDiagram.
                startPos.X += lane.NodeWidth;
                if (li < lanes.Count - 1)
                {
                    startPos.X += lane.LinkWidth;
                }
            }
        }
        
        /// <summary>
        /// Creates the diagram objects, all in logical units from the layout. For each lane, a
        /// transparent group rectangle over the node column owns the caption cells and the node and
        /// link boxes. Nodes are added to the lane group afterwards, then the links, and the
        /// diagram size and pager are set last.
        /// </summary>
        public void RenderToDiagram(AlfaDiagram aDiagram)
        {
            Point lanePos = new Point(reportDef.StartIndent.Width, reportDef.StartIndent.Height);
            AlfaDRect boundsRect = AlfaDRect.Empty;
            int maxWidth = reportDef.StartIndent.Width;

            for(int li = 0; li < lanes.Count; li++)
            {
                DynamicLane lane = lanes[li];

                int rectY = lanePos.Y;
                int rectWidth = lane.NodeWidth;
                bool hasLink = li < lanes.Count - 1;

                if (hasLink)
                {
                    rectWidth += lane.LinkWidth;
                }
                maxWidth = Math.Max(maxWidth, lanePos.X + rectWidth);

                // The group rectangle covers only the node column, over the header and content
                // height. The link column's boxes are still owned by it through SetGroupOwner.
                boundsRect = new AlfaDRect(lanePos.X, rectY, lane.NodeWidth, contentHeight + captionHeight);
                var grpBox = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", boundsRect);
                grpBox.BackColor = System.Drawing.Color.Transparent;
                grpBox.PenAttr.Color = System.Drawing.Color.Transparent;
                lane.SetBasicNodeInfo(grpBox);
                lane.DiagramObject = grpBox;
                
                // Header cells are drawn only when some lane has a caption, and the link header
                // cell only where a link column follows.
                if (captionHeight > 0)
                {
                    rectY = lanePos.Y;
                    boundsRect = new AlfaDRect(lanePos.X, rectY, lane.NodeWidth, captionHeight);
                    var badge = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", boundsRect);
                    badge.Text = lane.NodeCaption;
                    badge.TextAttr.Size = reportDef.CaptionFontSize;
                    badge.TextAttr.HorAlign = HorAlignment.Center;
                    badge.PenAttr.Color = System.Drawing.Color.Transparent;
                    badge.BackColor = reportDef.CaptionBackColor;
                    badge.SetGroupOwner(grpBox);

                    if (hasLink)
                    {
                        boundsRect = new AlfaDRect(lanePos.X + lane.NodeWidth, rectY, lane.LinkWidth, captionHeight);
                        var linkBadge = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", boundsRect);
                        linkBadge.Text = lane.LinkCaption;
                        linkBadge.TextAttr.Size = reportDef.CaptionFontSize;
                        linkBadge.TextAttr.HorAlign = HorAlignment.Center;
                        linkBadge.PenAttr.Color = System.Drawing.Color.Transparent;
                        linkBadge.BackColor = reportDef.CaptionBackColor;
                        linkBadge.SetStateFlags(AlfaDiagramObjectState.Link, true);
                        linkBadge.SetGroupOwner(grpBox);
                    }
                }

                // Lane and link boxes start under the header band. Their colour and border come
                // from the lane after the row and class attributes were applied.
                rectY = lanePos.Y + captionHeight;
                boundsRect = new AlfaDRect(lanePos.X, rectY, lane.NodeWidth, contentHeight);
                var laneBox = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", boundsRect);
                laneBox.BackColor = lane.BackColor;
                laneBox.PenAttr.Color = lane.BorderColor;
                laneBox.PenAttr.Width = lane.BorderWidth;
                laneBox.PenAttr.Style = lane.BorderStyle;
                laneBox.SetStateFlags(AlfaDiagramObjectState.Link, true);
                laneBox.SetGroupOwner(grpBox);

                if (hasLink)
                {
                    boundsRect = new AlfaDRect(lanePos.X + lane.NodeWidth, rectY, lane.LinkWidth, contentHeight);
                    var linkBox = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", boundsRect);
                    linkBox.BackColor = lane.LinkLaneColor;
                    linkBox.PenAttr.Color = lane.BorderColor;
                    linkBox.PenAttr.Width = lane.BorderWidth;
                    linkBox.PenAttr.Style = lane.BorderStyle;
                    linkBox.SetStateFlags(AlfaDiagramObjectState.Link, true);
                    linkBox.SetGroupOwner(grpBox);
                }

                // Advances by node width plus, except after the last lane, link width. This is the
                // same step that LayoutLaneNodes uses, so the boxes line up with the node
                // rectangles.
                lanePos.X += rectWidth;
            }

            // Draw nodes
            for (int li = 0; li < lanes.Count; li++)
            {
                DynamicLane lane = lanes[li];
                for (int ni = 0; ni < lane.Nodes.Count; ni++)
                {
                    DynamicLaneNode node = lane.Nodes[ni];
                    // All nodes are drawn before any link, because RenderLinkToDiagram needs each
                    // node's DiagramNode to attach the connection.
                    RenderItemToDiagram(aDiagram, node);
                    if (node.DiagramObject != null)
                    {
                        node.DiagramObject.SetGroupOwner(lane.DiagramObject);
                    }
                }
            }

            // Draw links
            for (int li = 0; li < lanes.Count; li++)
            {
                DynamicLane lane = lanes[li];
                for (int lki = 0; lki < lane.Links.Count; lki++)
                {
                    DynamicLaneLink link = lane.Links[lki];
                    RenderLinkToDiagram(aDiagram, link);
                }
            }

            // The start indent is added again as a right and bottom margin, so the diagram is
            // framed by the same gap on all sides.
            aDiagram.Width = maxWidth + reportDef.StartIndent.Width;
            aDiagram.Height = reportDef.StartIndent.Height + captionHeight + contentHeight + reportDef.StartIndent.Height;
            aDiagram.PagePresenter = new DynamicLaneReportPresenter(this);
        }

        #region Rendering to Diagram

        /// <summary>
        /// Draws one link as a straight two-point connection between the facing edges of its two
        /// node boxes. Line colour and text are applied only when their colours aren't Empty.
        /// </summary>
        private void RenderLinkToDiagram(AlfaDiagram aDiagram, DynamicLaneLink aLink)
        {
            string type = "ReportItems:Connection";

            // If either end lacks a drawn node, the link is skipped without an error.
            if (aLink.From == null || aLink.From.DiagramNode == null || aLink.To == null || aLink.To.DiagramNode == null)
            {
                return;
            }
            
            AlfaDRect fromBox = aLink.From.DiagramNode.Box;
            AlfaDRect toBox = aLink.To.DiagramNode.Box;

            // The line starts 1 unit inside the source's right edge and ends 1 unit inside the
            // target's left edge. For source 100–150 and target 250–300, that is 149 to 251.
            double fromX = fromBox.Right - 1;
            double toX = toBox.Left + 1;
            // A link to the previous lane has its target on the left, so the edges swap. For
            // source 250–300 and target 100–150, 299 > 101 gives 251 to 149.
            if (fromX > toX)
            {
                fromX = fromBox.Left + 1;
                toX = toBox.Right - 1;
            }

            var linkObj = aDiagram.CreateConnection(aLink.From.DiagramNode, aLink.To.DiagramNode, aLink.Reference, type, bQuite: false);

            linkObj.Stereotype = aLink.Stereotype;
            linkObj.Category = aLink.Category;

            // The default routing is replaced by two points at each box's vertical centre.
            linkObj.Points.Clear();
            linkObj.Points.Add(new AlfaDPoint(fromX, fromBox.CenterY));
            linkObj.Points.Add(new AlfaDPoint(toX, toBox.CenterY));

            // An Empty line colour leaves the connection's default pen and arrows untouched.
            if (aLink.LineInfo.Color != System.Drawing.Color.Empty)
            {
                linkObj.VisibleBackgroundShape = true;
                linkObj.BackColor = aLink.LineInfo.Color;
                linkObj.PenAttr.Color = aLink.LineInfo.Color;
                linkObj.PenAttr.Style = aLink.LineInfo.Style;
                linkObj.PenAttr.Width = aLink.LineInfo.Width;

                linkObj.StartArrow.Style = DiagramItemBase.ToLinkArrow(aLink.LineInfo.StartCap);
                linkObj.EndArrow.Style = DiagramItemBase.ToLinkArrow(aLink.LineInfo.EndCap);
            }

            // The centre label is added only when a text colour is set. The label's background
            // uses the link-lane colour given in CreateLinks, so it blends with the column behind
            // it.
            if (aLink.LineInfo.TextColor != System.Drawing.Color.Empty)
            {
                if (aLink.TextAttr != null)
                {
                    linkObj.TextAttr.Set(aLink.TextAttr);
                }

                linkObj.TextAttr.Color = aLink.LineInfo.TextColor;

                LinkDecoration ld = new LinkDecoration(
                    AlfaDecorationPosition.Center,
                    aLink.LineInfo.Text,
                    aLink.LineInfo.TextBackColor
                );
                aDiagram.CreateLinkDecoration(linkObj, ld);
            }
        }

        /// <summary>
        /// Creates the diagram node for one item from its layout rectangle, using the solution's
        /// item type. It stores the node on the item for later link drawing, then lets the item
        /// draw itself with the definition's icon and indicator options.
        /// </summary>
        private void RenderItemToDiagram(AlfaDiagram aDiagram, DynamicLaneNode anItem)
        {
            RectangleF dr = anItem.Rectangle;
            string type = userItemSource;
            AlfaDRect boundsRect = new AlfaDRect(dr.Left, dr.Top, dr.Width, dr.Height);

            // Borders wider than 1 point are converted to millimetres, and the box is inflated by
            // minus half of that on each side. The box shrinks by one border width in total, so
            // the stroke stays inside the laid-out cell.
            if (anItem.BorderWidth > 1)
            {
                double borderOffs = DiagramUtility.PointsToMM(anItem.BorderWidth);
                boundsRect.Inflate(-borderOffs / 2f, -borderOffs / 2f);
            }

            var box = aDiagram.CreateNode(anItem.Reference, type, boundsRect, bQuite: false);
            anItem.DiagramNode = box;

            // Check picture 
            string strIcon = cntx.GetStrValue(anItem.Reference, "Icon");
            // A non-blank Icon attribute on the object always replaces the picture, including one
            // taken from class settings.
            if (string.IsNullOrWhiteSpace( strIcon ) == false)
            {
                anItem.Picture = strIcon;
            }

            bool showInd = reportDef.ShowIndicator;
            bool showClassIcon = reportDef.ShowClassIcon;

            anItem.RenderToDiagramItem(box, showClassIcon, showInd, 1, reportDef.ShowMultipleIndicators, reportDef.FillPolicy);
        }

        #region Group rendering

        /// <summary>
        /// Disables every diagram object, then enables the object whose active area matches the
        /// selection, along with everything reachable from it. A node enables its whole upstream
        /// and downstream chain. A link enables itself, its labels, everything upstream of its
        /// source and everything downstream of its target.
        /// </summary>
        public void EnableConnectedItems(AlfaDiagram aDiagram, AlfaItemActiveArea aSelArea, System.Drawing.Size aFullSize)
        {
            if (aSelArea == null || aSelArea.Reference.IsEmpty)
            {
                return;
            }

            // Everything is disabled first, so only the chains enabled below stay active. A null
            // or empty selection returns earlier and leaves the diagram unchanged.
            for (int i = 0; i < aDiagram.Objects.Count; i++)
            {
                aDiagram.Objects[i].Enabled = false;
            }

            AlfaItemActiveAreaArray areas = new AlfaItemActiveAreaArray();
            Rectangle bounds = new Rectangle(0, 0, aFullSize.Width, aFullSize.Height);

            for (int i = 0; i < aDiagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = aDiagram.Objects[i];
                // Several objects can share a reference. Only the one whose active area has the
                // same reference and the same rectangle as the selection counts.
                if (obj.ObjRef.IsEmpty == false
                    && obj.ObjRef.Equals(aSelArea.Reference))
                {
                    areas.Clear();
                    obj.GetActiveAreas(ref bounds, areas);

                    bool isSelAreaObj = false;
                    for (int ai = 0; ai < areas.Count; ai++)
                    {
                        AlfaItemActiveArea area = areas[ai];
                        if (aSelArea.Reference.Equals(area.Reference) && aSelArea.Rect == area.Rect)
                        {
                            isSelAreaObj = true;
                            break;
                        }
                    }

                    if (isSelAreaObj)
                    {
                        if (obj  is AlfaDiagramNode)
                        {
                            var node = (AlfaDiagramNode)obj;
                            EnableDiagramNodes(node, true, true);
                        }
                        else if (obj is AlfaDiagramLink)
                        {
                            var link = (AlfaDiagramLink)obj;
                            link.Enabled = true;
                            link.AttachedBoxes.Enable(true);

                            // The source is walked only through its inputs and the target only
                            // through its outputs, so branches that leave the chain sideways stay
                            // disabled.
                            EnableDiagramNodes(link.From, true, false);
                            EnableDiagramNodes(link.To, false, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables the node, then walks inputs upstream, outputs downstream, or both. Each
        /// recursive call keeps to a single direction.
        /// </summary>
        private void EnableDiagramNodes(AlfaDiagramNode aNode, bool bInputs, bool bOutputs)
        {
            aNode.Enabled = true;

            if (bInputs)
            {
                for (int i = 0; i < aNode.Inputs.Count; i++)
                {
                    AlfaDiagramLink input = aNode.Inputs[i];
                    input.Enabled = true;
                    input.AttachedBoxes.Enable(true);
                    // Recursion stops at nodes that are already enabled, which also ends the walk
                    // when the links form a cycle.
                    if (input.From.Enabled == false)
                    {
                        EnableDiagramNodes(input.From, true, false);
                    }
                }
            }

            if (bOutputs)
            {
                for (int i = 0; i < aNode.Outputs.Count; i++)
                {
                    AlfaDiagramLink output = aNode.Outputs[i];
                    output.Enabled = true;
                    output.AttachedBoxes.Enable(true);
                    if (output.To.Enabled == false)
                    {
                        EnableDiagramNodes(output.To, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every node of every lane, in lane order, for the indicator rules.
        /// </summary>
        private ArrayList GetAllItems()
        {
            ArrayList ret = new ArrayList(100);

            for (int i = 0; i < lanes.Count; i++)
            {
                DynamicLane lane = lanes[i];
                for (int j = 0; j < lane.Nodes.Count; j++)
                {
                    ret.Add(lane.Nodes[j]);
                }
            }

            return ret;
        }

        #endregion

        #endregion

        #region Custom Dataset query

        /// <summary>
        /// Runs one report query and returns its rows as a flat, expanded dataset, or null when the
        /// query text is only whitespace.
        /// </summary>
        AlfaDataSet GetDataSet(ReportQueryDef aSearchEntry)
        {
            // Only leading whitespace and line breaks are trimmed, so an empty check here catches
            // a query that is blank.
            string strQuery = aSearchEntry.Query.TrimStart(new char[] { '\r', '\n', '\t', ' ' });
            if (strQuery == "")
            {
                return null;
            }

            CustomReportExecutor exec = new CustomReportExecutor(cntx.ModelSource, AlfaDbRestrictedUserType.Undefined, report);
            exec.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;

            AlfaDataSet ds = null;
            // With a presentation object the executor runs the query against it and the base and
            // context references. Row stereotypes are filled only when the query text requires
            // them.
            if (pObject != null)
            {
                ds = exec.ExecuteQuery(pObject, strQuery, "", baseRef, contextRef);

                if (CommonUtil.RequireRowStereotypes(strQuery))
                {
                    CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
                }
            }
            else
            {
                strQuery = AlfaSql.GetParametrizedSql(Cntx.ModelSource, strQuery, baseRef, contextRef, null);
                ds = exec.GetDataSetByBriritorQuery(strQuery);
            }
            // Tree results are expanded so each row's Rows collection is filled.
            // CreateLaneAndNodes and CreateLinks walk the row tree through those collections.
            if (ds.IsTree)
            {
                ds.ExpandAllRows();
            }

            NormalizeDataSet(ds);
            return ds;
        }

        #endregion

        #region Set Item props

        /// <summary>
        /// Looks up class settings by the item's class and stereotype name. Those settings fill
        /// only colours and a picture that the row left empty. Items without a reference, or whose
        /// class has no settings, keep their row values.
        /// </summary>
        void SetItemAttributes(DiagramItemBase anItem)
        {
            string classname = "";
            if (anItem.Reference.IsEmpty == false)
            {
                classname = Cntx.ModelSource.GetClassAndStereotypeName(anItem.Reference, anItem.Stereotype);
            }

            AlfaClassSettings cs = null;
            if (classname != "")
            {
                cs = Cntx.GetClassSettings(classname);
            }

            if (cs != null)
            {
                if (anItem.BackColor == Color.Empty)
                {
                    anItem.BackColor = cs.BackColor;
                }
                if (anItem.ForeColor == Color.Empty)
                {
                    anItem.ForeColor = cs.ForeColor;
                }
                if (anItem.Picture == "")
                {
                    anItem.Picture = cs.Picture;
                }
            }

            // The Icon attribute is applied last, so it wins over both the row picture and the
            // class picture.
            string strIcon = cntx.GetStrValue(anItem.Reference, "Icon");
            if (string.IsNullOrWhiteSpace( strIcon ) == false)
            {
                anItem.Picture = strIcon;
            }
        }
        
        /// <summary>
        /// Works like SetItemAttributes, but for link lines. The class back colour becomes the line
        /// colour and the class fore colour becomes the text colour, in each case only while the
        /// value is still Empty.
        /// </summary>
        void SetLineInfoAttributes(DiagramItemBase anItem, ReportLineInfo aLineInfo)
        {
            string classname = "";
            if (anItem.Reference.IsEmpty == false)
            {
                classname = Cntx.ModelSource.GetClassAndStereotypeName(anItem.Reference, anItem.Stereotype);
            }

            AlfaClassSettings cs = null;
            if (classname != "")
            {
                cs = Cntx.GetClassSettings(classname);
            }

            if (cs != null)
            {
                if (aLineInfo.Color == Color.Empty)
                {
                    aLineInfo.Color = cs.BackColor;
                }
                if (aLineInfo.TextColor == Color.Empty)
                {
                    aLineInfo.TextColor = cs.ForeColor;
                }
            }
        }

        #endregion


        #region Dynamic Lane Classes

        /// <summary>
        /// One vertical column of nodes plus the link column to its right. The numeric defaults are
        /// replaced from the report definition when a lane is created.
        /// </summary>
        class DynamicLane : DiagramItemBase
        {
            public VerticalAlignment Alignment;
            public List<DynamicLaneNode> Nodes = new List<DynamicLaneNode>();
            public List<DynamicLaneLink> Links = new List<DynamicLaneLink>();
            public string NodeCaption = "";
            public string LinkCaption = "";
            public int NodeWidth = 50;
            public int LinkWidth = 100;
            public int ItemHeight = 10;
            /// <summary>
            /// Reference-to-node index for this lane, used by CreateLinks to resolve targets and by
            /// HasNode during paging.
            /// </summary>
            public Dictionary<AlfaReference, DynamicLaneNode> DictNodes = new Dictionary<AlfaReference, DynamicLaneNode>();
            public System.Drawing.Color LinkLaneColor = Color.Empty;

            /// <summary>
            /// True only when the diagram object is the very instance drawn for this lane's node
            /// with that reference. The UniqueId check rejects other objects that share the
            /// reference.
            /// </summary>
            public bool HasNode(AlfaDiagramObject aDiagramObject)
            {
                DynamicLaneNode node;
                if (DictNodes.TryGetValue(aDiagramObject.ObjRef, out node)
                    && node.DiagramObject != null
                    && aDiagramObject.UniqueId == node.DiagramObject.UniqueId)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// A node keeps its source row so CreateLinks can read its child rows, and keeps its drawn
        /// node so links can attach to it.
        /// </summary>
        class DynamicLaneNode : DiagramItemBase
        {
            public AlfaDiagramNode DiagramNode;
            public AlfaDataSetRow Row;
        }

        /// <summary>
        /// From and To are set only in CreateLinks, and each link is stored in the lane of its From
        /// node.
        /// </summary>
        class DynamicLaneLink : DiagramItemBase
        {
            public ReportLineInfo LineInfo = new ReportLineInfo();

            public DynamicLaneNode From;
            public DynamicLaneNode To;

            public AlfaLinkArrowStyle StartStyle;
            public AlfaLinkArrowStyle EndStyle = AlfaLinkArrowStyle.Triangle;
        }

        /// <summary>
        /// Splits the rendered diagram into horizontal pages by whole lanes. Neighbouring pages
        /// share one lane so links between lanes are never cut.
        /// </summary>
        class DynamicLaneReportPresenter : DiagramLaneReportPresenterBase
        {
            private DynamicLaneReport report;

            public DynamicLaneReportPresenter(DynamicLaneReport aReport) 
            {
                report = aReport;
            }

            /// <summary>
            /// Works out how many lanes fit on a page and builds one page entry per group of lanes.
            /// Each entry holds the offset, the width and the diagram objects it must show.
            /// </summary>
            protected override void CalculatePageLanes(Size aLogPageSize)
            {
                int startPos = report.reportDef.StartIndent.Width;
                int navLaneWidth = report.reportDef.ItemLaneWidth;
                int linkLaneWidth = report.reportDef.LinkLaneWidth;

                // n lanes need startPos + n·node + (n−1)·link of width, and this solves that for
                // n. For page 1000, start 20, node 150 and link 100: (1000 − 20 + 100) / 250 = 4,
                // and horSize = 20 + 600 + 300 = 920.
                int lanesOnPage = (aLogPageSize.Width - startPos + linkLaneWidth) / (navLaneWidth + linkLaneWidth );
                int horSize = startPos + navLaneWidth * lanesOnPage + linkLaneWidth * (lanesOnPage - 1);

                // When one lane or none fits, lane-based paging can't advance, so the base class's
                // default horizontal offsets are used instead.
                if (lanesOnPage <= 1)
                {
                    CreateDefaultHorOffsets(aLogPageSize);
                    for (int i = 0; i < horOffsets.Count - 1; ++i)
                    {
                        var o = new Tuple<double, double, AlfaDiagramObjectArray>(horOffsets[i], horOffsets[i + 1] - horOffsets[i], null);
                        horPages.Add(o);
                    }
                    return;
                }

                // Each page starts with the last lane of the previous page, because data is displayed between lanes
                for (int i = 0; i < Math.Max(report.lanes.Count - 1, 1) && i < report.lanes.Count; i += lanesOnPage - 1)
                {
                    // Pages start at lanes 0, n−1, 2(n−1) and so on. With 5 lanes and 4 per page,
                    // the pages start at lanes 0 and 3, and the second page holds lanes 3 and 4.
                    DynamicLaneReport.DynamicLane lane = report.lanes[i];

                    // The page offset is the lane's left edge relative to the start indent, i.e. i
                    // times node width plus link width.
                    double offsX = navLaneWidth * i;
                    if (i > 0)
                    {
                        offsX += linkLaneWidth * i;
                    }

                    var objects = new AlfaDiagramObjectArray();

                    // The last lane range is clipped to the lane count, so the final page may hold
                    // fewer lanes.
                    for (int li = i; li < i + lanesOnPage && li < report.lanes.Count; li++)
                    {
                        var laneItem = report.lanes[li];
                        DynamicLaneReport.DynamicLane nextLane = null;
                        DynamicLaneReport.DynamicLane prevLane = null;
                        if (li > 0)
                        {
                            prevLane = report.lanes[li - 1];
                        }
                        if (li < report.lanes.Count - 1)
                        {
                            nextLane = report.lanes[li + 1];
                        }

                        // The lane's drawn object and its Group are added so the page shows the
                        // lane boxes and captions.
                        objects.Add(laneItem.DiagramObject);
                        objects.Add(laneItem.DiagramObject.Group);

                        foreach (DynamicLaneNode node in laneItem.Nodes)
                        {
                            var dgrNode = (node.DiagramObject as AlfaDiagramNode);
                            foreach (AlfaDiagramLink from in dgrNode.Inputs)
                            {
                                // A connection goes on the page only when its other end lies in an
                                // adjacent lane. Its attached label boxes are added with it.
                                if ((nextLane != null && nextLane.HasNode(from.From))
                                    || (prevLane != null && prevLane.HasNode(from.From)))
                                {
                                    objects.Add(from);
                                    foreach (AlfaDiagramTextBox box in from.AttachedBoxes)
                                    {
                                        objects.Add(box);
                                    }
                                }
                            }

                            foreach (AlfaDiagramLink to in dgrNode.Outputs)
                            {
                                if ((nextLane != null && nextLane.HasNode(to.To))
                                    || (prevLane != null && prevLane.HasNode(to.To)))
                                {
                                    objects.Add(to);
                                    foreach (AlfaDiagramTextBox box in to.AttachedBoxes)
                                    {
                                        objects.Add(box);
                                    }
                                }
                            }
                        }
                    }

                    // Every page uses the full-page width computed above, even when its last group
                    // holds fewer lanes.
                    var item = new Tuple<double, double, AlfaDiagramObjectArray>(offsX, horSize, objects);
                    horPages.Add(item);
                }
            }
        }

        #endregion
    }
}
