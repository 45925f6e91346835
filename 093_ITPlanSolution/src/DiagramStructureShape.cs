/*
 * Lays out a tree of DiagramStructureItem nodes as an organisation-chart style diagram, then turns
 * it into diagram items and connector lines. SetItemPositions walks the tree depth-first with an
 * explicit stack, places items in logical units level by level, and records the layout extent in
 * logSize. UpdateBoxSize can grow the box to that extent. CalculateScreenPos then maps logical
 * coordinates into the box through the shared info object, and CreateDiagramItems emits a user
 * item per node plus links. SetItemPositions has to run before the other steps, because they read
 * the logSize and info that it fills.
 */
using System;
using System.Drawing;
using QuanoLix;
using ITPlanSolution;

namespace ITPlanSolution
{

    public class DiagramStructureShape
    {
        /// <summary>
        /// Base unit for proportional sizing. With ProportionDef on, every ratio below is
        /// multiplied by this, so widthRatio 1 gives items 10 units wide and vertRatio 0.3 gives a
        /// 3-unit gap between levels.
        /// </summary>
        private const double StructureItemHeight = 10;
        /// <summary>
        /// Default margin kept between the layout and each edge of the box, 2 units on each axis.
        /// The constructor starts logMargins from it.
        /// </summary>
        private static AlfaDSize StructureMargins = new(2, 2);

        protected bool itemShadow;
        protected DiagramStructureItem root;
        public bool bRenderMode;
        /// <summary>
        /// Target rectangle in diagram coordinates. UpdateBoxSize may enlarge it, and
        /// CalculateScreenPos fits the layout inside it.
        /// </summary>
        private AlfaDRect box;
        /// <summary>
        /// These hold item width and height, the horizontal and vertical gaps, and the shadow size.
        /// With bProportionDef set they are read as multiples of StructureItemHeight, otherwise as
        /// absolute logical units (see SetPositionInfo).
        /// </summary>
        protected double widthRatio = 1.0;
        protected double heightRatio = 1.0;
        protected double vertRatio = 0.3;
        protected double horzRatio = 0.3;
        protected double shadowRatio = 0.1;
        protected int levels = 3;
        protected double horzMargins = 2;
        protected double vertMargins = 2;
        protected Color itemShadowColor = Color.Black;
        protected Color itemBoxColor = Color.Black;
        protected Color itemBoxBackColor = Color.White;
        protected Color itemLinkColor = Color.Black;
        protected string relationName = "";
        protected AlfaOrientation orientation = AlfaOrientation.Vertical;

        protected bool showMode;
        protected string shapeName = "";
        /// <summary>
        /// When true, CalculateScreenPos stretches the layout to fill the box. When false, it keeps
        /// scale 1 and centres the layout if it fits.
        /// </summary>
        protected bool bAutoMaximize = true;
        /// <summary>
        /// When true, UpdateBoxSize grows the box to fit logSize plus margins.
        /// </summary>
        protected bool bAutoSize = false;
        protected bool bProportionDef = true;

        /// <summary>
        /// Holds layout parameters and per-level free positions, shared by SetPositionInfo,
        /// SetItemPositions and CalculateScreenPos and then handed to root.SetScreenPos.
        /// </summary>
        protected AlfaStructurePositionInfo info = new AlfaStructurePositionInfo();
        protected AlfaDSize logMargins = AlfaDSize.Empty;
        /// <summary>
        /// Extent of the whole laid-out tree in logical units. It is computed at the end of
        /// SetItemPositions and read by UpdateBoxSize and CalculateScreenPos.
        /// </summary>
        protected AlfaDSize logSize = AlfaDSize.Empty;


        public AlfaDiagramDrawState State { get; set; }

        public DiagramStructureShape() : base()
        {
            logMargins = StructureMargins;
        }

        public DiagramStructureShape(AlfaDiagramDrawState aState) : this()
        {
            State = aState;
        }


        public bool RenderMode
        {
            get { return bRenderMode; }
            set { bRenderMode = value; }
        }

        public DiagramStructureItem Root
        {
            get { return root; }
            set { root = value; }
        }

        public double WidthRatio
        {
            get { return widthRatio; }
            set { widthRatio = value; }
        }

        public double HeightRatio
        {
            get { return heightRatio; }
            set { heightRatio = value; }
        }

        public double VertRatio
        {
            get { return vertRatio; }
            set { vertRatio = value; }
        }

        public double HorzRatio
        {
            get { return horzRatio; }
            set { horzRatio = value; }
        }

        public double ShadowRatio
        {
            get { return shadowRatio; }
            set { shadowRatio = value; }
        }

        public int Levels
        {
            get { return levels; }
            set { levels = value; }
        }

        public double HorzMargins
        {
            get { return horzMargins; }
            set { horzMargins = value; }
        }

        public double VertMargins
        {
            get { return vertMargins; }
            set { vertMargins = value; }
        }

        public Color ItemShadowColor
        {
            get { return itemShadowColor; }
            set { itemShadowColor = value; }
        }

        public Color ItemBoxColor
        {
            get { return itemBoxColor; }
            set { itemBoxColor = value; }
        }

        public Color ItemBoxBackColor
        {
            get { return itemBoxBackColor; }
            set { itemBoxBackColor = value; }
        }

        public Color ItemLinkColor
        {
            get { return itemLinkColor; }
            set { itemLinkColor = value; }
        }

        public bool ItemShadow
        {
            get { return itemShadow; }
            set { itemShadow = value; }
        }

        public string RelationName
        {
            get { return relationName; }
            set { relationName = value; }
        }

        public AlfaOrientation Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        public bool ShowMode
        {
            get { return showMode; }
            set { showMode = value; }
        }

        public string ShapeName
        {
            get { return shapeName; }
            set { shapeName = value; }
        }

        public bool AutoMaximize
        {
            get { return bAutoMaximize; }
            set { bAutoMaximize = value; }
        }

        public bool ProportionDef
        {
            get { return bProportionDef; }
            set { bProportionDef = value; }
        }

        public bool AutoSize
        {
            get { return bAutoSize; }
            set { bAutoSize = value; }
        }


        /// <summary>
        /// Replaces any existing root with a new item bound to the given reference. Children are
        /// attached to the returned item.
        /// </summary>
        public DiagramStructureItem CreateRoot(AlfaReference aRef)
        {
            DiagramStructureItem item = new DiagramStructureItem();
            item.Reference = aRef;

            root = item;

            return item;
        }

        /// <summary>
        /// Same as the reference overload, except the new root carries only display text.
        /// </summary>
        public DiagramStructureItem CreateRoot(string aText)
        {
            DiagramStructureItem item = new DiagramStructureItem();
            item.Text = aText;

            root = item;

            return item;
        }


        /// <summary>
        /// Only grows the box, never shrinks it: each side becomes the larger of its current value
        /// and the needed size plus 1. Example: logSize 36 x 23 with margins 2 needs 40 x 27, so a
        /// 30 x 50 box becomes 41 x 50.
        /// </summary>
        public void UpdateBoxSize()
        {
            if (bAutoSize)
            {
                AlfaDSize size = new AlfaDSize(logSize.Width + logMargins.Width * 2, logSize.Height + logMargins.Height * 2);
                if ((box.Width < size.Width) || (box.Height < size.Height))
                {
                    box.Width  = Math.Max(box.Width, size.Width + 1);
                    box.Height = Math.Max(box.Height, size.Height + 1);
                }
            }
        }

        // Calculates the Shape's coordinates from Diagram's box and presentation attributes
        internal void CalculateScreenPos()
        {
            if (root == null)
            {
                return;
            }

            // Space left inside the box after taking a margin off both sides.
            AlfaDSize freeSize = new AlfaDSize(box.Width - logMargins.Width * 2, box.Height - logMargins.Height * 2);

            // The fit test is strict, so a layout exactly as large as the free space is stretched
            // rather than centred.
            if (!bAutoMaximize && (freeSize.Width > logSize.Width) && (freeSize.Height > logSize.Height))
            {
                // shape fits free places 
                AlfaDSize logShift = new AlfaDSize(logMargins.Width + (freeSize.Width - logSize.Width) / 2, logMargins.Height + (freeSize.Height - logSize.Height) / 2);
                // Centres the unscaled layout. With box 100 x 50, margins 2 and logSize 36 x 23,
                // the free size is 96 x 46, so the origin shifts by (2 + 30, 2 + 11.5) = (32,
                // 13.5) from the box's top-left.
                info.LogOrigin = box.TopLeft + logShift;
                info.LogRatio = new AlfaDSize(1, 1);
            }
            else
            {
                // Stretches to fill, scaling each axis on its own, so the layout's aspect ratio is
                // not kept. Example: free 96 x 46 over logSize 36 x 23 gives ratios 2.67 and 2.
                info.LogOrigin = box.TopLeft + logMargins;
                AlfaDSize ratio = AlfaDSize.Empty;
                ratio.Width  = (box.Width  - logMargins.Width  * 2) / logSize.Width;
                ratio.Height = (box.Height - logMargins.Height * 2) / logSize.Height;
                info.LogRatio = ratio;
            }

            // Maximum shadow would be the same size of the scaled item size
            info.LogShadowSize = Math.Min(State.ShadowSize, Math.Min(info.LogRatio.Width, info.LogRatio.Height) * info.ShadowSize);

            // The shadow cap above uses the smaller ratio: ratios 2.67 and 2 with a shadow of 1
            // give 2, unless State.ShadowSize is smaller. The resulting info is then passed to the
            // root.
            root.SetScreenPos(info);
        }


        /// <summary>
        /// Walks the tree in pre-order with an explicit stack, using each item's Opened counter as
        /// the index of the next child to visit. An item's diagram item and links are created the
        /// first time it is reached, so Rect must already hold its final position.
        /// </summary>
        internal void CreateDiagramItems(AlfaDiagram aDiagram)
        {
            if (root == null)
            {
                return;
            }

            // prepare

            var stack = new System.Collections.Generic.List<object>(1);
            stack.Add(root);
            // Opened must start at 0 for the root. Popped items reset theirs to 0, so the tree can
            // be walked again by later passes.
            root.Opened = 0;

            PenAttributes boxPen = new PenAttributes();
            boxPen.Color = itemBoxColor;
            
            PenAttributes linkPen = new PenAttributes();
            linkPen.Color = itemLinkColor;

            // create

            while (stack.Count > 0)
            {
                int topIndex = stack.Count - 1;
                DiagramStructureItem structureItem = (DiagramStructureItem)stack[topIndex];
                int childrenCount = structureItem.Children.Count;

                // Revisit of an item whose children are in progress: push the next child or, once
                // all are done, pop the item.
                if (structureItem.Opened > 0)
                {
                    if (structureItem.Opened >= structureItem.Children.Count)
                    {
                        structureItem.Opened = 0;
                        stack.RemoveAt(topIndex);
                    }
                    else
                    {
                        stack.Add(structureItem.Children[structureItem.Opened]);
                        structureItem.Opened++;
                    }
                }
                else
                {
                    // First visit: push the first child, if any, before creating this item's
                    // objects below. Leaves are popped at once.
                    if (childrenCount > 0)
                    {
                        stack.Add(structureItem.Children[0]);
                        structureItem.Opened = 1;
                    }
                    else
                    {
                        stack.RemoveAt(topIndex);
                    }

                    // create item for every structureItem

                    AlfaDiagramUserItem item = aDiagram.CreateUserItem(structureItem.Reference, "", structureItem.Rect, false, -1);
                    // Shadow is only switched on here. When itemShadow is false, the item keeps
                    // whatever CreateUserItem gave it.
                    if (itemShadow)
                    {
                        item.Shadow = itemShadow;
                        item.VisibleBackgroundShape = true;
                    }

                    // Only items of a standard group get the shape's box colours and pen. Other
                    // items keep their own styling.
                    if (AlfaDiagramUserItem.IsStandard(item.GroupName))
                    // apply standard attributes
                    {
                        item.BackColor = itemBoxBackColor;
                        item.PenAttr.Set(boxPen);
                    }


                    // create link from parent

                    if (structureItem.Parent != null)
                    {
                        // Stub link from this item up to the middle of the gap below its parent;
                        // the root has no parent and gets none. Example: parent bottom 10 and
                        // child top 13 give a segment from y 11.5 to 13 at the child's centre X.
                        AlfaDiagramLine line = CreateLine(aDiagram);
                        line.PenAttr.Set(linkPen);

                        if (orientation == AlfaOrientation.Vertical)
                        {
                            AlfaDPoint child = new AlfaDPoint(structureItem.Rect.CenterX, structureItem.Rect.Top);
                            AlfaDPoint parent = new AlfaDPoint(child.X, (structureItem.Parent.Rect.Bottom + structureItem.Rect.Top) / 2);
                            line.Points.Add(parent);
                            line.Points.Add(child);
                        }
                        else
                        {
                            AlfaDPoint child = new AlfaDPoint(structureItem.Rect.Left, structureItem.Rect.CenterY);
                            AlfaDPoint parent = new AlfaDPoint((structureItem.Parent.Rect.Right + structureItem.Rect.Left) / 2, child.Y);
                            line.Points.Add(parent);
                            line.Points.Add(child);

                        }

                    }


                    // create links to children

                    if (childrenCount > 0)
                    {
                        // First a link from the parent down to the mid-gap line, then a bar at
                        // that height from the first child's centre to the last child's. Together
                        // with the children's stubs this draws a bracket-shaped connector. The
                        // same two point variables are moved and added again for the bar.
                        AlfaDiagramLine line = CreateLine(aDiagram);
                        line.PenAttr.Set(linkPen);

                        DiagramStructureItem firstChild = structureItem.Children[0];
                        DiagramStructureItem lastChild = structureItem.Children[childrenCount - 1];

                        if (orientation == AlfaOrientation.Vertical)
                        {
                            AlfaDPoint parent = new AlfaDPoint(structureItem.Rect.CenterX, structureItem.Rect.Bottom);
                            AlfaDPoint child = new AlfaDPoint(parent.X, (structureItem.Rect.Bottom + firstChild.Rect.Top) / 2);
                            line.Points.Add(parent);
                            line.Points.Add(child);
                            parent.Y = child.Y;
                            parent.X = firstChild.Rect.CenterX;
                            child.X = lastChild.Rect.CenterX;
                            line.Points.Add(parent);
                            line.Points.Add(child);
                        }
                        else
                        {
                            // Mirrors the vertical case: the link leaves the right edge to the
                            // middle of the horizontal gap, then a vertical bar runs from the
                            // first child's centre Y to the last child's.
                            AlfaDPoint parent = new AlfaDPoint(structureItem.Rect.Right, structureItem.Rect.CenterY);
                            AlfaDPoint child = new AlfaDPoint((structureItem.Rect.Right + firstChild.Rect.Left) / 2, parent.Y);
                            line.Points.Add(parent);
                            line.Points.Add(child);
                            parent.X = child.X;
                            parent.Y = firstChild.Rect.CenterY;
                            child.Y = lastChild.Rect.CenterY;
                            line.Points.Add(parent);
                            line.Points.Add(child);
                        }

                    }


                }
            }
        }

        /// <summary>
        /// Creates a Line object through the diagram, adds it to the diagram's objects and sets its
        /// owner. The cast expects CreateObjectByName to return an AlfaDiagramLine for that name.
        /// </summary>
        private AlfaDiagramLine CreateLine(AlfaDiagram aDiagram)
        {
            AlfaDiagramLine line = (AlfaDiagramLine)aDiagram.CreateObjectByName("Line", -1);
            aDiagram.Objects.Add(line);
            aDiagram.SetOwner(line);

            return line;
        }

        /// <summary>
        /// Fills info from the ratios. With bProportionDef they are scaled by StructureItemHeight:
        /// widthRatio 1, heightRatio 1 and horzRatio 0.3 give a 10 x 10 item and a 3-unit
        /// horizontal gap. Otherwise they are used as absolute sizes. Clearing FreePos makes each
        /// layout start with no occupied positions.
        /// </summary>
        private void SetPositionInfo()
        {
            if (bProportionDef)
            {
                info.ItemSize = new AlfaDSize(StructureItemHeight * widthRatio, StructureItemHeight * heightRatio);
                info.Distance = new AlfaDSize(StructureItemHeight * horzRatio, StructureItemHeight * vertRatio);
                info.ShadowSize = StructureItemHeight * shadowRatio;
            }
            else
            {
                info.ItemSize = new AlfaDSize(widthRatio, heightRatio);
                info.Distance = new AlfaDSize(horzRatio, vertRatio);
                info.ShadowSize = shadowRatio;
            }
            info.Orientation = orientation;
            info.FreePos.Clear(); 
        }

        /// <summary>
        /// Positions every item in logical units, starting at 0 for the root. FreePos holds, per
        /// tree level, the far edge of the last item placed on that level along the spreading axis
        /// (X for vertical, Y for horizontal). New items on a level start one gap after it, so
        /// items on one level cannot overlap. Parents are finished after their children and centred
        /// over them.
        /// </summary>
        public void SetItemPositions()
        {
            if (root == null)
            {
                return;
            }

            SetPositionInfo();

            // add after-last position
            if (info.Orientation == AlfaOrientation.Vertical)
            {
                // Seeding with minus one gap makes the first item on a level start at exactly 0.
                info.FreePos.Add(-info.Distance.Width);
                root.BoxLeft = 0;
            }
            else
            {
                info.FreePos.Add(-info.Distance.Height);
                root.BoxTop = 0;
            }

            // for root 

            int level = 0;
            DiagramStructureItem structureItem;

            // set positions

            var stack = new System.Collections.Generic.List<object>();
            stack.Add(root);
            root.Opened = 0;
    
            if (info.Orientation == AlfaOrientation.Vertical)
            {

                while (stack.Count > 0)
                {
                    int topIndex = stack.Count - 1;
                    structureItem = (DiagramStructureItem)stack[topIndex];
                    int childrenCount = structureItem.Children.Count;
                    // The stack depth equals the tree depth, so the top index is the current
                    // item's level.
                    level = topIndex;

                    if (structureItem.Opened > 0)
                    {
                        if (structureItem.Opened >= childrenCount)
                        {
                            structureItem.Opened = 0;
                            stack.RemoveAt(topIndex);
                            // All children are placed, so the parent is centred over the span from
                            // its first child's left to its last child's right. It is never moved
                            // left of where it already sits. Example with 10-unit items and 3-unit
                            // gaps: children at 0, 13 and 26 give (0 + 36 - 10) / 2 = 13.
                            structureItem.BoxLeft = Math.Max(structureItem.BoxLeft, (structureItem.Children[0].BoxLeft + structureItem.Children[(childrenCount - 1)].BoxRight - info.ItemSize.Width) / 2);
                        }
                        else
                        {
                            stack.Add(structureItem.Children[structureItem.Opened]);
                            // Later siblings go one gap past the furthest item already on the
                            // child level, which may belong to an earlier subtree.
                            structureItem.Children[structureItem.Opened].BoxLeft = info.FreePos[level + 1] + info.Distance.Width;
                            structureItem.Opened++;
                            continue;
                        }
                    }
                    else
                    {
                        if (childrenCount > 0)
                        {
                            //always add to the last element empty position
                            if (info.FreePos.Count == level + 1)
                                info.FreePos.Add(-info.Distance.Width);

                            // The first child aims to centre the children under the parent, but
                            // never starts left of the level's next free slot. Example: a parent
                            // at 0 with three children wants 0 - 13 * 2 / 2 = -13, so the free
                            // slot 0 wins.
                            stack.Add(structureItem.Children[0]);
                            structureItem.Children[0].BoxLeft = Math.Max(info.FreePos[level + 1] + info.Distance.Width, structureItem.BoxLeft - (info.ItemSize.Width + info.Distance.Width) * (childrenCount - 1) / 2);
                            structureItem.Opened = 1;
                            // will be calculated next, after the children finish
                            continue;
                        }
                        else
                            stack.RemoveAt(topIndex);
                    }

                    // Reached only when an item is final, either a leaf or a parent whose children
                    // are done. Its level fixes its top: level 1 with 10-unit items and 3-unit
                    // gaps gives top 13.
                    structureItem.BoxRight = structureItem.BoxLeft + info.ItemSize.Width;
                    structureItem.BoxTop = (info.ItemSize.Height + info.Distance.Height) * level;
                    structureItem.BoxBottom = structureItem.BoxTop + info.ItemSize.Height;

                    // Records this item's right edge as the level's occupied extent for later
                    // items.
                    info.FreePos[level] = structureItem.BoxRight;

                }
            }
            else
            {
                // Same algorithm with the axes swapped: levels advance along X, and items on a
                // level stack along Y.
                while (stack.Count > 0)
                {
                    int topIndex = stack.Count - 1;
                    structureItem = (DiagramStructureItem)stack[topIndex];
                    int childrenCount = structureItem.Children.Count;
                    level = topIndex;

                    if (structureItem.Opened > 0)
                    {
                        if (structureItem.Opened >= childrenCount)
                        {
                            structureItem.Opened = 0;
                            stack.RemoveAt(topIndex);
                            structureItem.BoxTop = Math.Max(structureItem.BoxTop, (structureItem.Children[0].BoxTop + structureItem.Children[(childrenCount - 1)].BoxBottom - info.ItemSize.Height) / 2);
                        }
                        else
                        {
                            stack.Add(structureItem.Children[structureItem.Opened]);
                            structureItem.Children[structureItem.Opened].BoxTop = info.FreePos[level + 1] + info.Distance.Height;
                            structureItem.Opened++;
                            continue;
                        }
                    }
                    else
                    {
                        if (childrenCount > 0)
                        {
                            //always add to the last element empty position
                            if (info.FreePos.Count == level + 1)
                                info.FreePos.Add(-info.Distance.Height);

                            stack.Add(structureItem.Children[0]);
                            structureItem.Children[0].BoxTop = Math.Max(info.FreePos[level + 1] + info.Distance.Height, structureItem.BoxTop - (info.ItemSize.Height + info.Distance.Height) * (childrenCount - 1) / 2);
                            structureItem.Opened = 1;
                            // will be calculated next, after the children finish
                            continue;
                        }
                        else
                            stack.RemoveAt(topIndex);
                    }

                    structureItem.BoxBottom = structureItem.BoxTop + info.ItemSize.Height;
                    structureItem.BoxLeft = (info.ItemSize.Width + info.Distance.Width) * level;
                    structureItem.BoxRight = structureItem.BoxLeft + info.ItemSize.Width;

                    // Records this item's bottom edge as the level's occupied extent.
                    info.FreePos[level] = structureItem.BoxBottom;

                }
            }
            
            // calculate size

            double dMaxFreePos = 0;
            // The largest free position is the extent along the spreading axis. If none is
            // positive, the size falls back to one item.
            for (int i = 0; i < info.FreePos.Count; i++)
                if (info.FreePos[i] > dMaxFreePos)
                    dMaxFreePos = info.FreePos[i];

            if (info.Orientation == AlfaOrientation.Vertical)
            {
                if (dMaxFreePos == 0)
                {
                    logSize.Width = info.ItemSize.Width;
                }
                else
                {
                    logSize.Width = dMaxFreePos;
                }
                // Depth extent is one item plus one gap per level, less the trailing gap. Two
                // levels of 10-unit items with 3-unit gaps give 13 * 2 - 3 = 23.
                logSize.Height = (info.ItemSize.Height + info.Distance.Height) * info.FreePos.Count - info.Distance.Height;
            }
            else
            {
                if (dMaxFreePos == 0)
                {
                    logSize.Height = info.ItemSize.Height;
                }
                else
                {
                    logSize.Height = dMaxFreePos;
                }
                logSize.Width = (info.ItemSize.Width + info.Distance.Width) * info.FreePos.Count - info.Distance.Width;
            }
        }

    }
}
