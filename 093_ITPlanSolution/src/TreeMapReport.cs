/*
 * Builds tree-map style reports as diagrams. The outer view handler answers view events and builds
 * a TreeMap from the report definition. It then passes the tree to a render helper, which draws
 * one of four layouts or a three-lane class navigator. The report definition is read from the
 * diagram control's XML and kept in a field, while the tree and the diagram are rebuilt on every
 * data request. A selected object, chosen through the "ShowConnectedItems" action, is saved in
 * run-time settings, restored on the next request, and narrows which items stay enabled. A nested
 * presenter splits the column layout into horizontal pages, and static helpers create the view
 * definition and list a report's queries, translatable strings and shape templates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class TreeMapReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner, IMetamodelObjectsConsumer
    {
        /// <summary>
        /// Pages the column-per-root TreeMap layout so that each root's column stays whole on one
        /// horizontal page.
        /// </summary>
        public class TreeMapReportPresenter : DiagramLaneReportPresenterBase
        {
            private TreeMapReportDef reportDef;
            private TreeMap tree;

            public TreeMapReportPresenter(TreeMapReportDef aReportDef, TreeMap aTree)
            {
                reportDef = aReportDef;
                tree = aTree;
            }

            /// <summary>
            /// Fills horPages with one tuple per page: horizontal start offset, page width, and the
            /// diagram objects of the root columns shown on that page.
            /// </summary>
            protected override void CalculatePageLanes(Size aLogPageSize)
            {
                int hor_margin = reportDef.Margin;
                int hor_item_width = reportDef.ItemWidth;
                int hor_space = reportDef.Space;
                // Counts the item columns that fit. One spare Space is added because n columns
                // need only n-1 gaps. Example: width 200, Margin 10, ItemWidth 40 and Space 5 give
                // (200-10+5)/45 = 4 columns and a page width of 10 + 160 + 15 = 185.
                int hor_num_of_items = (aLogPageSize.Width - hor_margin + hor_space) / (hor_item_width + hor_space);
                int hor_page_width = hor_margin + hor_num_of_items * hor_item_width + (hor_num_of_items - 1) * hor_space;

                // When at most one column fits, grouping by root gives nothing useful. Default
                // offsets from the page size are used instead, and no objects are attached to
                // those pages.
                if (hor_num_of_items <= 1)
                {
                    CreateDefaultHorOffsets(aLogPageSize);
                    for (int i = 0; i < horOffsets.Count - 1; ++i)
                    {
                        System.Tuple<double, double, AlfaDiagramObjectArray> ds = new System.Tuple<double, double, AlfaDiagramObjectArray>(horOffsets[i], horOffsets[i + 1] - horOffsets[i], null); ;
                        horPages.Add(ds);
                    }
                    return;
                }

                int j = 0;

                // Walks the roots in steps of the column count, and each step becomes one page.
                // With 4 columns and 10 roots, the pages hold roots 0-3, 4-7 and 8-9.
                while (j < tree.Roots.Count)
                {
                    // The offset is j item widths plus j gaps, so in the example above the second
                    // page starts at 4*40 + 4*5 = 180.
                    double xOffset = hor_item_width * j;

                    if (j > 0)
                    {
                        xOffset += hor_space * j;
                    }

                    AlfaDiagramObjectArray r = new AlfaDiagramObjectArray();

                    for (int k = j; k < j + hor_num_of_items && k < tree.Roots.Count; ++k)
                    {
                        TreeMapNode node = tree.Roots[k];

                        // Both the root's container object and its Group are attached, so each
                        // page carries the whole column.
                        r.Add(node.DiagramObject);
                        r.Add(node.DiagramObject.Group);
                    }
                    var offset = new Tuple<Double, Double, AlfaDiagramObjectArray>(xOffset, hor_page_width, r);

                    horPages.Add(offset);

                    j = j + hor_num_of_items;
                }
            }
        }

        /// <summary>
        /// Draws a built TreeMap into an AlfaDiagram using the layout settings of the report
        /// definition. A non-empty selection list passed in makes every item outside it disabled in
        /// CreateNode.
        /// </summary>
        public class TreeMapReportRenderHelper
        {
            private IAlfaContext Cntx;
            private TreeMapReportDef reportDef;
            private TreeMap tree;
            private AlfaRefArray selectedObjects = new AlfaRefArray();

            public TreeMapReportRenderHelper(IAlfaContext aCntx, TreeMapReportDef aReportDef, TreeMap aTree, AlfaRefArray aSelectedObjects)
            {
                Cntx = aCntx;
                reportDef = aReportDef;
                tree = aTree;
                selectedObjects = aSelectedObjects;
            }

            /// <summary>
            /// Lays a class out in three lanes from an AlfaClassNavigator: left, central and right,
            /// drawn with column index 0, 1 and 2. Each lane stacks its areas down from the top
            /// margin, and the tallest lane sets the diagram height. An empty diagram is returned
            /// when the tree has no levels and no class name is given.
            /// </summary>
            public AlfaDiagram CreateDiagramForClassNavigator(AlfaPresentationDiagram anObject, AlfaReference aBaseRef, string className)
            {
                AlfaDiagram diagram = anObject.CreateDiagram();
                diagram.BaseReference = aBaseRef;
                diagram.Landscape = true;
                diagram.SetFormat(AlfaDiagramFormat.DefaultFormatName);
                if (tree.Levels == 0 && string.IsNullOrEmpty(className))
                {
                    return diagram;
                }
                Size size = new Size(0, 0);
                size.Width = diagram.Width;
                AlfaDPoint startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                int maxHeight = reportDef.Margin;
                int height = reportDef.Margin;

                // All three lanes share this item template.
                string srcForItem = SolutionOptionsManager.GetUserItemSource(Cntx, "ReportItems:ClassItem");
                // Central Item
                if (!string.IsNullOrEmpty(className))
                {
                    // If the class is not found, nothing is drawn and the height stays at the
                    // margin.
                    var cl = Cntx.ModelSource.FindClassByName(className);
                    if (cl != null)
                    {
                        AlfaClassNavigator navigtor = new AlfaClassNavigator(Cntx.ModelSource, false);
                        var leftLane = navigtor.CreateLeftLane(cl);
                        var centralLane = navigtor.CreateCentralLane(cl);
                        var rightLane = navigtor.CreateRightLane(cl);

                        //central

                        var nodes = new TreeMapNodeArray();
                        Cntx.ModelSource.FindClassByName(className);

                        // Each lane restarts at the top margin so that the three columns line up.
                        startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                        height = reportDef.Margin;
                        if (centralLane.Items != null)
                        {
                            for (int j = 0; j < centralLane.Items.Count; j++)
                            {
                                var item = (ItemInfo)centralLane.Items[j];
                                // Height continues from the current startPoint.Y, so every central
                                // item's height counts toward this lane.
                                height = (int)startPoint.Y;
                                nodes = new TreeMapNodeArray();
                                // Each central item is drawn with an empty node array, so its area
                                // shows only the class caption. With zero rows the area height
                                // works out to 2*Margin - Space.
                                height += DrawLayerDiagramObjectsForClassNavigator(diagram, startPoint, nodes, srcForItem, 1, item.ClassName);

                                height += reportDef.Margin;
                                startPoint.Y = height;
                            }

                            if (maxHeight < height)
                                maxHeight = height;
                        }

                        // left
                        startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                        height = reportDef.Margin;
                        if (leftLane.Items != null)
                        {
                            for (int j = 0; j < leftLane.Items.Count; j++)
                            {
                                var item = (ItemInfo)leftLane.Items[j];
                                nodes = new TreeMapNodeArray();
                                // For side-lane items, one node is made per relation. Each node
                                // sits on a temporary instance of the item's class and is
                                // captioned with the relation's property name, giving one row per
                                // relation.
                                if (item != null && item.Relations != null)
                                {
                                    var itemCL = Cntx.ModelSource.FindClassByName(item.ClassName);

                                    for (int i = 0; i < item.Relations.Count; i++)
                                    {
                                        var nodeleft = new TreeMapNode(Cntx.ModelSource.CreateTmpInstance(itemCL).Reference);
                                        nodeleft.Caption = item.Relations[i].PropName;
                                        nodes.Add(nodeleft);
                                    }
                                }

                                // Column index 0 leaves startPoint.X at the margin, so the left
                                // lane sits at the left edge.
                                height += DrawLayerDiagramObjectsForClassNavigator(diagram, startPoint, nodes, srcForItem, 0, item.ClassName);
                                height += reportDef.Margin;
                                startPoint.Y = height;
                            }
                            if (maxHeight < height)
                                maxHeight = height;
                        }

                        // right
                        startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                        height = reportDef.Margin;
                        if (rightLane.Items != null)
                        {
                            startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                            for (int j = 0; j < rightLane.Items.Count; j++)
                            {
                                // A failure on one right-lane item is swallowed so the rest of the
                                // lane still draws. The lane height does not grow for that item.
                                try
                                {
                                    var item = (ItemInfo)rightLane.Items[j];
                                    nodes = new TreeMapNodeArray();
                                    if (item != null && item.Relations != null)
                                    {
                                        var itemCL = Cntx.ModelSource.FindClassByName(item.ClassName);

                                        for (int i = 0; i < item.Relations.Count; i++)
                                        {
                                            var noderight = new TreeMapNode(Cntx.ModelSource.CreateTmpInstance(itemCL).Reference);
                                            noderight.Caption = item.Relations[i].PropName;
                                            nodes.Add(noderight);
                                        }
                                    }

                                    height += DrawLayerDiagramObjectsForClassNavigator(diagram, startPoint, nodes, srcForItem, 2, item.ClassName);
                                    height += reportDef.Margin;
                                    startPoint.Y = height;
                                }
                                catch (Exception)
                                {

                                }
                            }
                            if (maxHeight < height)
                                maxHeight = height;
                        }

                        // The tallest of the three lanes becomes the diagram height.
                        height = maxHeight;
                    }
                }

                size.Height = height;

                diagram.PagePresenter = new DiagramPagePresenterLeafNode();
                // The diagram is only ever grown to fit its content, never shrunk.
                if (diagram.Height < size.Height)
                    diagram.Height = size.Height;
                if (diagram.Width < size.Width)
                    diagram.Width = size.Width;

                return diagram;
            }

            /// <summary>
            /// Creates the diagram for a normal report. If the tree has no levels, the diagram is
            /// returned empty. Otherwise the method branches on reportDef.Layout. Rectangular
            /// layouts use the rectangles already set on the nodes. TreeMap draws one column per
            /// root and uses the paging presenter. LayerDiagram stacks one band per tree level. A
            /// layout not handled here draws nothing.
            /// </summary>
            public AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
            {
                AlfaDiagram diagram = anObject.CreateDiagram();
                diagram.BaseReference = aBaseRef;
                diagram.Landscape = true;
                diagram.SetFormat(AlfaDiagramFormat.DefaultFormatName);
                if (tree.Levels == 0)
                {
                    return diagram;
                }
                Size size = new Size(0, 0);

                TreeMapLayout layout = reportDef.Layout;
                if (layout == TreeMapLayout.RectangularTreeMap
                    || layout == TreeMapLayout.ClusteredRectangularTreeMap)
                {
                    DrawStripTreeMapObjects(diagram, tree, ref size);
                    diagram.PagePresenter = new DiagramPagePresenterLeafNode();
                }
                else if (layout == TreeMapLayout.TreeMap)
                {
                    string srcForItem = SolutionOptionsManager.GetUserItemSource(Cntx, "ReportItems:ReportItem");
                    DrawTreeMapObjects(diagram, tree, ref size, srcForItem);
                    diagram.PagePresenter = new TreeMapReportPresenter(reportDef, tree);
                }
                else if (layout == TreeMapLayout.LayerDiagram)
                {
									// With screen-size-dependent width, the diagram width is taken
									// from the web context before any band is sized, because band
									// width follows diagram width.
									if (reportDef.ScreenSizeDependentWidth)
										anObject.SetDiagramSizeByWebContext(diagram, true);
									size.Width = diagram.Width;
                    AlfaDPoint startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                    int height = reportDef.Margin;
                    string srcForItem = SolutionOptionsManager.GetUserItemSource(Cntx, "ReportItems:ClassItem");
                    // Each level becomes one band, and the next band starts one Margin below the
                    // previous band's bottom. Example: Margin 10 and two bands 120 high give a
                    // final height of 10+120+10+120+10 = 270.
                    for (int i = 0; i < tree.Levels; i++)
                    {
                        TreeMapNodeArray nodes = tree.GetLevelNodes(i);

                        // Sorting is applied per level, so only the order of items inside one band
                        // changes.
                        if (reportDef.SortLayerLexicoraphically)
                            nodes.SortLexicographically();
                        height += DrawLayerDiagramObjects(diagram, startPoint, nodes, srcForItem);

                        height += reportDef.Margin;
                        startPoint.Y = height;
                    }

                    size.Height = height;

                    diagram.PagePresenter = new DiagramPagePresenterLeafNode();
                }
                
                if (diagram.Height < size.Height)
                    diagram.Height = size.Height;
                if (diagram.Width < size.Width)
                    diagram.Width = size.Width;

                tree.SetDiagramItemsValues();
                return diagram;
            }


            /// <summary>
            /// The output size is fixed to ReportWidth by ReportHeight, and the node rectangles are
            /// used as given in that space.
            /// </summary>
            private void DrawStripTreeMapObjects(AlfaDiagram aDiagram, TreeMap aTree, ref Size aSize)
            {
                aSize.Width = reportDef.ReportWidth;
                aSize.Height = reportDef.ReportHeight;
                for (int i = 0; i < aTree.Roots.Count; i++)
                {
                    TreeMapNode node = aTree.Roots[i];
                    RenderStripTreeMapNode(aDiagram, node);
                }
            }

            /// <summary>
            /// Rectangle.Truncate drops fractions, so a node under one unit wide or high (say 0.7)
            /// is skipped together with its whole subtree. A parent is created before its children,
            /// and a child is grouped under its parent only when both have a diagram object.
            /// </summary>
            private void RenderStripTreeMapNode(AlfaDiagram aDiagram, TreeMapNode aNode)
            {
                Rectangle r = Rectangle.Truncate(aNode.Rectangle);
                if (r.Width <= 0 || r.Height <= 0)
                {
                    return;
                }
                CreateStripTreeMapNode(aDiagram, aNode);
                for (int i = 0; i < aNode.Children.Count; i++)
                {
                    TreeMapNode child = aNode.Children[i];
                    RenderStripTreeMapNode(aDiagram, child);
                    if (aNode.DiagramObject != null && child.DiagramObject != null)
                    {
                        child.DiagramObject.SetGroupOwner(aNode.DiagramObject);
                    }
                }
            }

            /// <summary>
            /// Chooses the shape template and the decorations that fit the node's rectangle. Nodes
            /// with children use the folder template and others the item template, and the node's
            /// own ShapeTemplate overrides both. Roots of the clustered layout keep only the image.
            /// </summary>
            private AlfaDiagramUserItem CreateStripTreeMapNode(AlfaDiagram aDiagram, TreeMapNode aNode)
            {
                RectangleF r = aNode.Rectangle;
                AlfaDRect R = new AlfaDRect(r.X, r.Y, r.Width, r.Height);
                bool showIcon = reportDef.ShowClassIcon;
                bool showIndicator = reportDef.ShowIndicator;
                bool showImage = true;
                bool showMultiple = reportDef.ShowMultipleIndicators;
                string nodeSource = "ReportItems:TreeMapItem";
                if (reportDef.Layout == TreeMapLayout.ClusteredRectangularTreeMap && aNode.Parent == null)
                {
                    showIcon = false;
                    showIndicator = false;
                    showImage = true;
                    showMultiple = false;
                }
                else if (aNode.Children.Count > 0)
                {
                    nodeSource = "ReportItems:TreeMapFolder";
                }
                if (!string.IsNullOrEmpty(aNode.ShapeTemplate))
                {
                    nodeSource = aNode.ShapeTemplate;
                }

                AlfaDiagramUserItem node = aDiagram.CreateNode(aNode.Reference, nodeSource, R, false);

                // Size thresholds are checked after the node is created and affect only what is
                // rendered. Example: a 15 by 8 box with an icon and a single indicator passes the
                // 12/6 test, but at under 20 wide it loses the icon and keeps the indicator. A 7
                // by 8 box also loses its image.
                if (showMultiple && R.Height <= 6)
                {
                    showMultiple = false;
                }
                if (R.Width < 12 || R.Height < 6)
                {
                    showIcon = false;
                    showIndicator = false;
                }
                if (R.Width < 8 || R.Height < 6)
                {
                    showImage = false;
                }
                if (showIcon && showIndicator && !showMultiple)
                {
                    if (R.Width < 20)
                        showIcon = false;

                }

                aNode.RenderToDiagramItem(node, showIcon, showIndicator, 1, showMultiple, reportDef.FillPolicy, showImage);

                // OnBeforeNavigate reads this URL when the area is selected.
                node.NavigationUrl = aNode.View;

                return node;
            }

            /// <summary>
            /// Draws one column per root: a container node with a header 10 high, and its children
            /// stacked below it. The children are indented 0.6 and made 1.3 narrower through
            /// CreateNode. Each container is then stretched down over its children, and the next
            /// column starts Space to its right. Example: Margin 10, container width 40 and Space 5
            /// with three roots end with X at 145, so the width is 155.
            /// </summary>
            private void DrawTreeMapObjects(AlfaDiagram aDiagram, TreeMap aTree, ref Size aSize, string aNodeSource)
            {
                aSize.Width = aDiagram.Width;
                aSize.Height = aDiagram.Height;
                int maxHeight = reportDef.Margin;
                AlfaDPoint nextPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                AlfaDSize rootSize = new AlfaDSize(reportDef.ItemWidth, reportDef.MediumHeight);
                double border = 0;
                // Borders thicker than one point are converted with PointsToMM. Half a border is
                // added before the first child and a full border between children, matching
                // CreateNode, which shrinks each item's bounds by half a border.
                if (reportDef.ItemBorderWidth > 1f)
                    border = DiagramUtility.PointsToMM(reportDef.ItemBorderWidth);

                for (int i = 0; i < aTree.Roots.Count; ++i)
                {
                    TreeMapNode root = aTree.Roots[i];

                    AlfaDRect r = new AlfaDRect(nextPoint, rootSize);
                    AlfaDiagramObject obj = aDiagram.CreateNode(root.Reference, "ReportItems:ContainerItem", r, false);
                    obj.ToolTip = root.Image;
                    obj.Category = root.Category;
                    root.DiagramObject = obj;
                    AlfaDiagramUserItem item = (AlfaDiagramUserItem)obj;
                    item.Shape.BackColor = reportDef.AreaBackColor;
                    item.SetText("Image", root.Image);
                    item.SetIcon("Icon_1", "arrow_right", false);
                    item.Box = new AlfaDRect(item.Box.Left, item.Box.Top, item.Box.Width, 10);
                    AlfaDPoint nextChildPoint = new AlfaDPoint(nextPoint);
                    nextChildPoint.X = nextChildPoint.X + (0.6);
                    nextChildPoint.Y = nextChildPoint.Y + (10 + reportDef.Space + border / 2);
                    for (int j = 0; j < root.Children.Count; ++j)
                    {
                        TreeMapNode child = root.Children[j];

                        AlfaDiagramUserItem childItem = CreateNode(aDiagram, child, nextChildPoint, 1.3, aNodeSource);
                        childItem.SetGroupOwner(obj);

                        nextChildPoint.Y = (nextChildPoint.Y + (childItem.Box.Height + reportDef.Space + border));
                    }
                    // The container's height runs from its top to just past the last child's
                    // trailing gap.
                    item.Box = new AlfaDRect(item.Box.Left, item.Box.Top, item.Box.Width, nextChildPoint.Y - nextPoint.Y);
                    // The result height is the largest container bottom plus one Margin.
                    maxHeight = (int)Math.Max(maxHeight, item.Box.Top + item.Box.Height);
                    nextPoint.X = (nextPoint.X + (reportDef.Space + item.Box.Width));
                }
                maxHeight = maxHeight + reportDef.Margin;
                aSize.Height = maxHeight;
                int maxWidth = (int)(nextPoint.X + reportDef.Margin);
                aSize.Width = maxWidth;
            }

            private int DrawLayerDiagramObjects(AlfaDiagram aDiagram, AlfaDPoint aStartPoint, TreeMapNodeArray nodes, string aNodeSource)
            {
                // Usable width leaves four margins. Column count is floor(width / (ItemWidth +
                // Space)) and rows are rounded up. Example: 7 items in 3 columns gives 3 rows. If
                // the width fits no column, one column is used.
                int width = aDiagram.Width - reportDef.Margin * 4;
                AlfaRefArray items = nodes.GetReferences();
                int countItems = items.Count;
                int rows = 1;
                int cols = 1;
                if (countItems > 0)
                {
                    // Integer division yields the column count here. Example: usable width 160,
                    // ItemWidth 40 and Space 5 give 3 columns.
                    cols = Math.Max(1, width / (reportDef.ItemWidth + reportDef.Space));
                    rows = countItems / cols;
                    if (countItems % cols != 0)
                        rows++;
                }
                // Area height is two margins plus one MediumHeight per row, with a Space between
                // rows. Example: Margin 10, MediumHeight 30, Space 5 and 3 rows give 20 + 90 + 10
                // = 120. With no nodes, rows stays 1, so an empty band is still one row high.
                int areaHeight = reportDef.Margin * 1 + reportDef.Margin * 1 + (rows - 1) * (reportDef.MediumHeight + reportDef.Space) + reportDef.MediumHeight;
                // The area is inset one margin on each side, and items start one more margin
                // inside it. That is why the usable width above leaves out four margins.
                int areaWidth = aDiagram.Width - reportDef.Margin * 2;
                AlfaDRect areaRect = new AlfaDRect(aStartPoint, new AlfaDSize(areaWidth, areaHeight));
                AlfaDiagramNode area = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", areaRect);
                AlfaStrArray s = new AlfaStrArray();
                // The area caption lists the class or stereotype captions of its nodes, collected
                // with Adjoin and joined by commas.
                for (int i = 0; i < nodes.Count; ++i)
                {
                    string classCaption = GetNodeClassCaption(nodes[i]);
                    s.Adjoin(classCaption);
                }
                area.Text = s.ToCommaString();
                area.BackColor = reportDef.AreaBackColor;
                area.TextAttr.Bold = true;
                area.TextAttr.Name = "Arial";
                area.TextAttr.Size = 8;
                area.TextAttr.HorAlign = HorAlignment.Center;
                area.TextAttr.Color = Color.DarkGray;


                AlfaDPoint nodeStartPoint = aStartPoint;
                AlfaDSize nodeSize = new AlfaDSize(reportDef.ItemWidth, reportDef.MediumHeight);
                // Items are placed row by row at index i*cols+j, stopping after the last item, so
                // the final row may be only partly filled. Nodes are found by reference in the
                // order given by GetReferences.
                for (int i = 0; i < rows; ++i)
                {
                    nodeStartPoint.Y = aStartPoint.Y + reportDef.Margin + (i * (reportDef.MediumHeight + reportDef.Space));
                    for (int j = 0; j < cols; ++j)
                    {
                        int nodeIdx = i * cols + j;
                        if (nodeIdx >= countItems)
                        {
                            break;
                        }
                        nodeStartPoint.X = aStartPoint.X + reportDef.Margin + (j * (reportDef.ItemWidth + reportDef.Space));
                        AlfaReference nodeRef = items[nodeIdx];
                        TreeMapNode node = nodes.FindByReference(nodeRef);
                        AlfaDiagramUserItem item = CreateNode(aDiagram, node, nodeStartPoint, 0, aNodeSource);
                        item.SetGroupOwner(area);
                    }
                }
                return areaHeight;
            }

            /// <summary>
            /// Draws one class-navigator lane area, with one node per row in a single column,
            /// captioned with the given text. The column index sets X to row*(Width/3 - 2*Margin +
            /// 2*Margin). Example: Width 300 and Margin 10 give an area width of 80, with X = 100
            /// for index 1 and X = 200 for index 2. Index 0 keeps the X passed in.
            /// </summary>
            private int DrawLayerDiagramObjectsForClassNavigator(AlfaDiagram aDiagram, AlfaDPoint aStartPoint, TreeMapNodeArray nodes, string aNodeSource, int row = 1,string caption="")
            {
                int width = aDiagram.Width / 3 - reportDef.Margin * 2;
                int itemHeight = aDiagram.Width / 3 - reportDef.Margin * 2;
                if (row > 0)
                {
                    aStartPoint.X = (double)(row * (itemHeight + reportDef.Margin * 2));
                }

                int rows = nodes.Count;
                // This is the same height formula as the layer bands, with rows equal to the node
                // count.
                int areaHeight = reportDef.Margin * 1 + reportDef.Margin * 1 + (rows - 1) * (reportDef.MediumHeight + reportDef.Space) + reportDef.MediumHeight;
                int areaWidth = width;

                AlfaDRect areaRect = new AlfaDRect(aStartPoint, new AlfaDSize(areaWidth, areaHeight));
                AlfaDiagramNode area = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", areaRect);

							
                area.Text = caption;
                area.BackColor = reportDef.AreaBackColor;
                area.TextAttr.Bold = true;
                area.TextAttr.Name = "Arial";
                area.TextAttr.Size = 8;
                area.TextAttr.HorAlign = HorAlignment.Center;
                area.TextAttr.Color = Color.DarkGray;

                AlfaDPoint nodeStartPoint = aStartPoint;
                int i = 0;
                
                foreach(TreeMapNode node in nodes)
                {
                    nodeStartPoint.Y = aStartPoint.Y + reportDef.Margin + (i * (reportDef.MediumHeight + reportDef.Space));
                    int j = 0;
                    {
                        nodeStartPoint.X = aStartPoint.X + reportDef.Margin + (j * (reportDef.ItemWidth + reportDef.Space));

                        AlfaDiagramUserItem item = CreateNode(aDiagram, node, nodeStartPoint, 0, aNodeSource);
                        // The Image text is set to the node caption, which for side lanes is the
                        // relation name.
                        item.SetText("Image", node.Caption);

                        item.SetGroupOwner(area);
                    }
                    i++;
                    
                }

                return areaHeight;
            }

            // The TreeMap items are rendered with one level indentation
            public AlfaDiagramUserItem CreateNode(AlfaDiagram aDiagram, TreeMapNode aNode, AlfaDPoint aPoint, double aWidthSqueeze, string aNodeSource)
            {
                // The node's own shape template, when set, replaces the template passed by the
                // caller.
                if (!string.IsNullOrEmpty(aNode.ShapeTemplate))
                {
                    aNodeSource = aNode.ShapeTemplate;
                }
                AlfaDSize rootSize = new AlfaDSize(reportDef.ItemWidth, reportDef.MediumHeight);
                AlfaDSize size = new AlfaDSize(rootSize);
                // The width squeeze narrows indented children. Example: ItemWidth 40 with a
                // squeeze of 1.3 gives 38.7.
                size.Width -= aWidthSqueeze;
                AlfaDRect bounds = new AlfaDRect(aPoint, size);
                if (reportDef.ItemBorderWidth > 1f)
                {
                    double border = DiagramUtility.PointsToMM(reportDef.ItemBorderWidth);
                    bounds.Inflate(-border / 2, -border / 2);
                }
                AlfaDiagramUserItem item = aDiagram.CreateNode(aNode.Reference, aNodeSource, bounds, false);
                bool showIcon = reportDef.ShowClassIcon;
                bool showIndicator = reportDef.ShowIndicator;

                aNode.RenderToDiagramItem(item, showIcon, showIndicator, 1, reportDef.ShowMultipleIndicators, reportDef.FillPolicy);

                // In the TreeMap layout, an item's height follows the node's size class:
                // SmallHeight, MediumHeight or LargeHeight, with MediumHeight for any other value.
                // Columns in DrawTreeMapObjects then stack items of varying height.
                if (reportDef.Layout == TreeMapLayout.TreeMap)
                {
                    switch (aNode.Size)
                    {
                        case ReportSizeRule.ItemSize.Small:
                            item.Box = new AlfaDRect(item.Box.Left, item.Box.Top, item.Box.Width, reportDef.SmallHeight);
                            break;
                        case ReportSizeRule.ItemSize.Medium:
                            item.Box = new AlfaDRect(item.Box.Left, item.Box.Top, item.Box.Width, reportDef.MediumHeight);
                            break;
                        case ReportSizeRule.ItemSize.Large:
                            item.Box = new AlfaDRect(item.Box.Left, item.Box.Top, item.Box.Width, reportDef.LargeHeight);
                            break;
                        default:
                            item.Box = new AlfaDRect(item.Box.Left, item.Box.Top, item.Box.Width, reportDef.MediumHeight);
                            break;
                    }
                }
                // While a selection list is present, items whose reference is not in it are
                // disabled. With an empty list, every item stays enabled.
                if (selectedObjects.Count > 0 && !selectedObjects.Contains(item.ObjRef))
                {
                    item.Enabled = false;
                }
                return item;
            }


            /// <summary>
            /// Returns the translated class caption. The stereotype caption replaces it when the
            /// node's stereotype index lies inside the class's stereotype list. The result is an
            /// empty string when the class id is not found.
            /// </summary>
            private string GetNodeClassCaption(TreeMapNode aNode)
            {
                string caption = "";
                AlfaClass cl = Cntx.ModelSource.FindClassById(aNode.Reference.ClassId);
                if (cl != null)
                {
                    caption = Tr.TranslateMM(Cntx.GetClassCaption(cl.Id));
                    if (aNode.Stereotype >= 0
                        && aNode.Stereotype < cl.Stereotypes.Count)
                    {
                        AlfaStereotype stereotype = cl.Stereotypes[aNode.Stereotype];
                        if (stereotype != null)
                        {
                            caption = Tr.TranslateMM(stereotype.Caption);
                        }
                    }
                }
                return caption;
            }
        }

        /// <summary>
        /// Rebuilt on every OnGetData call.
        /// </summary>
        private TreeMap tree;
        /// <summary>
        /// Filled from the diagram control's XML by Init, which runs only while Initialized is
        /// false.
        /// </summary>
        private TreeMapReportDef reportDef = new TreeMapReportDef();
        /// <summary>
        /// Set by the ShowConnectedItems action or restored from run-time settings.
        /// </summary>
        private AlfaReference selectedObject = AlfaReference.Empty;
        /// <summary>
        /// Derived from selectedObject by the tree and passed to the render helper. It keeps its
        /// previous value while no object is selected.
        /// </summary>
        private AlfaRefArray selectedObjects = new AlfaRefArray();

        /// <summary>
        /// Creates a new view for displaying the TreeMap report
        /// infers the view def from the report def
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="aReport"></param>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            // Builds the view definition in code: a collapsible parameters panel holding a submit
            // button, plus a diagram presentation. The method names listed for the presentation
            // match the AlfaMethod attributes on this class's handlers, and AssemblyClass names
            // this class. The finished definition is stored on the report both as an object and as
            // XML.
            AlfaViewDef views = new AlfaViewDef();
            views.CanCreateBookmark = true;
            views.OwnerTag = aReport;
            views.Name = "Report_View";
            views.Caption = Tr.TranslateMM(aReport.Caption);
            views.SaveContext = true;
            views.Type = AlfaViewDef.Types.GraphicView;
            views.DesignType = AlfaViewDef.DesignTypes.Undefined;
            views.Accessibility = AlfaAccessibility.Public;
            views.AssemblyName = "ITPlan";
            views.AssemblyClass = "ITPlanSolution.TreeMapReport";
            views.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));
            AlfaControlDef pnlPanel = new AlfaControlDef();
            pnlPanel.Name = "ParametersPanel";
            pnlPanel.Collapsable = true;
            pnlPanel.Type = "Panel";
            pnlPanel.Dock = "Top";
            pnlPanel.Height = 87;
            pnlPanel.TabIndex = 0;
            views.Controls.Add(pnlPanel);
            AlfaControlDef btnButton = new AlfaControlDef();
            btnButton.Name = "SubmitButton";
            btnButton.Type = "Button";
            btnButton.DefaultButton = true;
            btnButton.Height = 20;
            btnButton.Width = 100;
            btnButton.Caption = "Update";
            btnButton.Submit = true;
            btnButton.Left = 300;
            btnButton.Top = 20;
            btnButton.TabIndex = 0;
            btnButton.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
            pnlPanel.Controls.Add(btnButton);
            AlfaControlDef prsPresentation = new AlfaControlDef();
            prsPresentation.Name = "TreeMap";
            prsPresentation.Type = "Presentation";
            prsPresentation.SubType = "Diagram";
            prsPresentation.Dock = "Fill";
            prsPresentation.RefreshOnSubmit = true;
            // "PO1" is the name given below to the presentation object this control shows.
            prsPresentation.Source = "PO1";
            prsPresentation.TabIndex = 1;
            prsPresentation.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
            prsPresentation.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
            prsPresentation.Methods.Add(new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));
            prsPresentation.Methods.Add(new AlfaMethod("OnSaveRunTimeSettings", "OnSaveRunTimeSettings"));
            views.Controls.Add(prsPresentation);
            AlfaPresentationDef presentationObject = new AlfaPresentationDef();
            views.PresentationObjects.Add(presentationObject);
            presentationObject.Name = "PO1";
            presentationObject.AssemblyName = "";
            presentationObject.AssemblyClass = "";
            presentationObject.HasActionButton = false;
            presentationObject.HasDeleteButton = false;
            presentationObject.HasDetachButton = false;
            presentationObject.HasEditButton = false;
            presentationObject.HasShowButton = false;
            presentationObject.HasExportButton = true;
            presentationObject.HasNavigateButton = true;
            presentationObject.HasToolBar = true;
            presentationObject.HasCaptionBar = true;
            presentationObject.HasZoomButton = false;
            AlfaButton relatedItemsButton = new AlfaButton();
            // OnExecuteAction switches on this name, and Init hides the button unless the layout
            // is LayerDiagram.
            relatedItemsButton.Name = "ShowConnectedItems";
            relatedItemsButton.Caption = "Show Connected Items";
            relatedItemsButton.Picture = "Refesh";
            relatedItemsButton.DisableInShowMode = false;
            relatedItemsButton.Operation = ButtonOperation.Action;
            relatedItemsButton.ApplyTo = "SingleSelection";
            relatedItemsButton.Transaction = false;
            relatedItemsButton.RescanAfterExecution = true; // refresh the view after the operation is performed by the button 
            presentationObject.Buttons.Add(relatedItemsButton);
            AlfaPresentationItemDef artifactItemDef = new AlfaPresentationItemDef("Artifact");
            artifactItemDef.CanDelete = false;
            artifactItemDef.CanDetach = false;
            artifactItemDef.CanEdit = false;
            artifactItemDef.CanShow = false;
            artifactItemDef.CanNavigate = true;
            presentationObject.Items.Add(artifactItemDef);
            // A publication control is added only when the report has publication definitions.
            if (aReport.PublicationDefs.Count > 0)
            {
                aReport.InsertPublicationControl(views, prsPresentation);
            }
            aReport.ViewDef = views;
            aReport.View = views.WriteXml();
        }

        private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            // Searches every control in the view for the first one of type Presentation with
            // subtype Diagram. Its XmlDef holds the tree-map report definition. The result is null
            // when there is no view definition or no such control.
            if (aViewDef == null)
            {
                return null;
            }
            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "Diagram");
        }

        public static TreeMapReportDef ReadReportDef(AlfaViewDef aViewDef)
        {
            // Returns null when the view, the diagram control or its XML is missing. Otherwise
            // returns a definition read from the "TreeMapReportDef" element.
            if (aViewDef == null)
            {
                return null;
            }
            AlfaControlDef diagramControlDef = GetGraphicControlDef(aViewDef);
            TreeMapReportDef res = new TreeMapReportDef();
            if (diagramControlDef != null && diagramControlDef.XmlDef.HasContent())
            {
                XmlSerializableUtils.ReadXml(res, "TreeMapReportDef", diagramControlDef.XmlDef);
                return res;
            }
            return null;
        }

        public IEnumerable<MetamodelObjectIdentifier> EnumerateUsedObjects(object aConsumer, string anObjectsType = null)
        {
            // Runs lazily as an iterator. For a report, with no type filter or the "Diagram"
            // filter, it yields each class entry's non-empty shape template as a Diagram object.
            // Any other consumer yields nothing.
            if (aConsumer is AlfaReport rep)
            {
                if (anObjectsType == null || anObjectsType == "Diagram")
                {
                    var tmrd = ReadReportDef(rep.ViewDef);
                    if (tmrd != null)
                    {
                        foreach (ReportClassEntry ce in tmrd.ClassEntries)
                        {
                            if (ce.ShapeTemplate.HasContent())
                                yield return new MetamodelObjectIdentifier("Diagram", ce.ShapeTemplate);
                        }
                    }
                }
            }
        }

        public bool RenameUsedObject(object aConsumer, MetamodelObjectIdentifier anId, string aNewName)
        {
            // not supported
            return false;
        }

        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            // Gathers the strings to translate. These are the size legend text (rectangular
            // layouts only), the names of the color and size rules, and whatever the translation
            // scanner finds in each query. A failing rule query is skipped on its own. A failing
            // root or class-entry query is logged and ends the scan, but the strings found so far
            // are kept.
            AlfaStrArray res = new AlfaStrArray();
            AlfaControlDef diagramControlDef = GetGraphicControlDef(aReport.ViewDef);
            if (diagramControlDef == null)
            {
                return res;
            }
            TreeMapReportDef def = new TreeMapReportDef();
            def.ReadXml(diagramControlDef.XmlDef);

            if (def.IsRectangularTreeMap && !QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(def.SizeLegendText))
                res.Add(def.SizeLegendText);
            var namesToTranslate = def.ColorRules.Cast<INameable>().Concat(def.SizeRules.Cast<INameable>()).Select(no => no.Name).Where(n => !QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(n)).ToList();
            foreach (var n in namesToTranslate)
                res.Add(n);
            try
            {
                // Root queries are scanned first, so a failure in one of them also skips every
                // rule and class-entry query.
                for (int i = 0; i < def.RootQueries.Count; i++)
                {
                    AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)def.RootQueries[i]).Query.Trim(), res, Cntx.ModelSource);
                }
                for (int i = 0; i < def.SizeRules.Count; i++)
                {
                    try
                    {
                        AlfaTranslationScanner.ScanReportQuery(((ReportSizeRule)def.SizeRules[i]).Query.Trim(), res, Cntx.ModelSource);
                    }
                    catch (Exception)
                    {
                    }
                }
                for (int i = 0; i < def.IndicatorRules.Count; i++)
                {
                    try
                    {
                        AlfaTranslationScanner.ScanReportQuery(((ReportIndicatorRule)def.IndicatorRules[i]).Query.Trim(), res, Cntx.ModelSource);
                    }
                    catch (Exception)
                    {
                    }
                }
                for (int i = 0; i < def.ColorRules.Count; i++)
                {
                    try
                    {
                        AlfaTranslationScanner.ScanReportQuery(((ReportColorRule)def.ColorRules[i]).Query.Trim(), res, Cntx.ModelSource);
                    }
                    catch (Exception)
                    {
                    }
                }
                for (int i = 0; i < def.ClassEntries.Count; i++)
                {
                    ReportClassEntry ce = (ReportClassEntry)def.ClassEntries[i];
                    if (ce == null || ce.Queries.Count == 0)
                    {
                        continue;
                    }
                    for (int j = 0; j < ce.Queries.Count; j++)
                    {
                        AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)ce.Queries[j]).Query.Trim(), res, Cntx.ModelSource);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
            }
            return res;
        }

        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            if (!(aQueryInfoObj.Owner is AlfaReport oRep)) return;
            AlfaControlDef diagramControlDef = GetGraphicControlDef(oRep.ViewDef);
            // Without a diagram control or with empty XML, no queries are registered.
            if (diagramControlDef == null || diagramControlDef.XmlDef.IsEmptyOrNull())
            {
                return;
            }
            TreeMapReportDef def = new TreeMapReportDef();
            def.ReadXml(diagramControlDef.XmlDef);

            try
            {
                // Each query is registered with a translated label naming where it came from.
                // OfType skips entries that do not implement IReportQuery.
                foreach (var q in def.RootQueries.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(q, SolTr.Translate("Root Query"));

                foreach (var q in def.ColorRules.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(q, SolTr.Translate("Color Rule Query"));

                foreach (var q in def.SizeRules.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(q, SolTr.Translate("Size Rule Query"));

                foreach (var q in def.IndicatorRules.OfType<IReportQuery>())
                    aQueryInfoObj.AddQuery(q, SolTr.Translate("Indicator Rule Query"));

                // Class-entry queries are flattened across all entries, with null entries dropped.
                foreach (var ce in def.ClassEntries.OfType<ReportClassEntry>().Where(ce => ce != null).SelectMany(ce => ce.Queries.OfType<IReportQuery>()))
                    aQueryInfoObj.AddQuery(ce, SolTr.Translate("Class Entry Query"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
            }
        }

        public TreeMapReport()
        {
        }

        private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            // Adds the save button from DiagramViewManager before reading the definition from the
            // presentation control's XML.
            DiagramViewManager.CreateSaveSilverlightButton(anObject);

            reportDef.ReadXml(anObject.Control.XmlDef);
            AlfaButton button = anObject.FindButtonByName("ShowConnectedItems");
            // The ShowConnectedItems button is hidden for every layout except LayerDiagram.
            if (button != null && reportDef.Layout != TreeMapLayout.LayerDiagram)
            {
                button.Visible = false;
            }
        }
        
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDiagram anObject)
        {
            // Handles a data request. It resolves the base reference (and, for the class
            // navigator, the class name), initializes the definition once, rebuilds the tree,
            // renders the diagram and optionally adds the legend. Any exception is shown on the
            // caption bar instead of a diagram.
            try
            {
                if (!bExecute) return;
                string className = "";
                // Restoring the saved object comes before the tree is built, so
                // GetSelectedReferences below can use it.
                if (anObject.RestoreSettings) RestoreSettings(anObject);
                AlfaReference xx = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                xx = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                // A non-empty master reference overrides the context selector value.
                AlfaReference baseRef = anObject.MasterReference;
                if (!baseRef.IsEmpty)
                    xx = baseRef;

                AlfaReport rep = (AlfaReport)anObject.View.ViewDef.OwnerTag;
                bool isClassNavigator = false;

                // Class-navigator mode applies when the view has no owning report and the
                // presentation has this name. The class name comes from the
                // "ClassNameForClassNavigator" external value if present, otherwise from the
                // thread data slot of the same name. Lookup failures are ignored and leave the
                // name empty.
                if(rep == null && anObject.Name == "TreeMapReport_ClassNavigation")
                {
                    isClassNavigator = true;
                    var cmb = anObject.View.FindControl("cmbClasses");
                    if(cmb != null)
                    {
                        try
                        {
                            if(anObject.View.ExternalValueHash.ContainsKey("ClassNameForClassNavigator"))
                            {
                                var str = (AlfaValue)anObject.View.ExternalValueHash["ClassNameForClassNavigator"];
                                if(str.Defined())
                                {
                                    className = (string)str.Datum;
                                }
                            }
                            else
                            {
                                className = (string)System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("ClassNameForClassNavigator"));
                            }
                        }
                        catch(Exception)
                        {

                        }

                        // On first load the combobox is filled with the classes that have a table,
                        // and the row matching the class name is marked selected. Later loads take
                        // the class from the selected row. The base reference is cleared on first
                        // load and whenever a selected row is found.
                        if(cmb.DataSet == null || cmb.DataSet.Count == 0)
                        {
                            AlfaDataSet ds = new AlfaDataSet("NAME");
                            for(int i = 0;i < Cntx.ModelSource.Classes.Count;i++)
                            {
                                if(Cntx.ModelSource.Classes[i].HasTable)
                                {
                                    var row = ds.AddRow(Cntx.ModelSource.Classes[i].Name);
                                    if(className == Cntx.ModelSource.Classes[i].Name)
                                    {
                                        row.IsSelected = true;
                                    }
                                }
                            }
                            cmb.DataSet = ds;
                            xx = AlfaReference.Empty;
                        }
                        else
                        {
                            for(int i = 0;i < cmb.DataSet.Count; i ++)
                            {
                                if (cmb.DataSet[i].IsSelected)
                                {
                                    className = cmb.DataSet.GetString(i, "NAME");
                                    xx = AlfaReference.Empty;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        className = "";
                    }
                }

                // A report bound to a class draws nothing until a base reference exists, and the
                // current diagram is left untouched.
                if (rep != null && !string.IsNullOrEmpty(rep.ApplyToClass) && xx.IsEmpty && !isClassNavigator)
                    return;

                if (!reportDef.Initialized)
                {
                    Init(anObject, xx);
                }
                tree = new TreeMap(Cntx, reportDef);

                tree.CreateTree(anObject, xx, anObject.ContextReference);
                // Connected items are recomputed only when an object is selected.
                if (!selectedObject.IsEmpty)
                {
                    selectedObjects = tree.GetSelectedReferences(selectedObject);
                }

                TreeMapReportRenderHelper helper = new TreeMapReportRenderHelper(Cntx, reportDef, tree, selectedObjects);

                AlfaDiagram diagram = null;
                // The class navigator is drawn only in navigator mode, and every other request
                // gets the layout diagram.
                if (!isClassNavigator)
                {
                    diagram = helper.CreateDiagram(anObject, xx);
                }
                else
                {
                    diagram = helper.CreateDiagramForClassNavigator(anObject, xx, className);
                }

                if (diagram != null)
                {
                    diagram.Dirty = true;
                    diagram.SuppressRescan = true;
                    diagram.Rescan();
                }
                anObject.Diagram = diagram;
                if (reportDef.ShowLegend)
                {
                    CreateLegend(anObject);
                }
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }

        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ShowConnectedItems":
                        // The first selected object is kept. The button's RescanAfterExecution
                        // setting makes the next OnGetData narrow the items by it.
                        selectedObject = anObject.GetSelection()[0];
                        break;
                    case "GenerateSLXML":
                        DiagramViewManager.SaveSilverlightXML(anObject);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors go to the presentation's error state rather than the caption bar.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Navigates to the URL that CreateStripTreeMapNode copied from the node's View. If
                // the area has no URL, anInfo is left unchanged.
                if (anObject.SelectedArea != null && !string.IsNullOrEmpty(anObject.SelectedArea.NavigationUrl))
                {
                    anInfo.SetOperation(ButtonOperation.Navigate);
                    anInfo.View = anObject.SelectedArea.NavigationUrl;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnSaveRunTimeSettings")]
        public void OnSaveRunTimeSettings(AlfaPresentationObject anObject)
        {
            try
            {
                // Saved as a single "SelectedObject:<reference>" entry that replaces
                // SolutionSettings. Nothing is written when no object is selected.
                if (!selectedObject.IsEmpty)
                {
                    AlfaStrArray s = new AlfaStrArray();
                    s.Add("SelectedObject:" + selectedObject.ToString());
                    anObject.RunTimeSettings.SolutionSettings = s;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        private bool RestoreSettings(AlfaPresentationObject anObject)
        {
            // Returns false only when no settings exist. Parse failures are swallowed, and the
            // method still returns true.
            if (anObject.RunTimeSettings == null || anObject.RunTimeSettings.SolutionSettings == null)
            {
                return false;
            }

            try
            {
                AlfaStrArray res = (AlfaStrArray)anObject.RunTimeSettings.SolutionSettings;
                for (int i = 0; i < res.Count; i++)
                {
                    // Each entry is split on ':' into a key and a value, and only the
                    // SelectedObject key is read.
                    AlfaStrArray setting = new AlfaStrArray(res[i], ':');
                    if (setting[0] == "SelectedObject")
                    {
                        selectedObject = new AlfaReference(setting[1]);
                    }
                }
            }
            catch
            {
            }

            return true;
        }

        protected void CreateLegend(AlfaPresentationObject anObject)
        {
            // Adds legend groups for each non-empty rule list, in the order color, size,
            // indicator. Rectangular layouts with size legend text also get a "Size" group holding
            // a bordered transparent rectangle captioned with the translated text.
            AlfaPOLegend legend = anObject.CreateLegend();

            // populate all items
            if (reportDef.ColorRules.Count > 0)
                ReportColorRule.AddToLegend(legend, reportDef.ColorRules);
            if(reportDef.SizeRules.Count > 0)
                ReportSizeRule.AddToLegend(legend, reportDef.SizeRules);
            if (reportDef.IndicatorRules.Count > 0)
                ReportIndicatorRule.AddToLegend(legend, reportDef.IndicatorRules);

            if (reportDef.IsRectangularTreeMap && !QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(reportDef.SizeLegendText))
            {
                var group = legend.CreateGroup(SolTr.Translate("Size"));
                group.CreateRectangle(Tr.TranslateMM(reportDef.SizeLegendText), Color.Transparent).DrawBorder = true;
            }
        }
    }
}
