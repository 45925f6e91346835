using System;
using System.Collections;
using System.Drawing;
using ITPlanSolution;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{

    /// <summary>
    /// Working layout figures for one node or one strip. Area is in the same units as Width times
    /// Height.
    /// </summary>
    public class TreeMapLayoutInfo
    {
        public double Area;
        public double Width;
        public double Height;
        public bool Vertical;
    }

    // TreeMapNode is a node to build tree maps for generic data. Holds information
    // about dimensions and size.
    public class TreeMapNode : DiagramItemBase, ITreemapSizeable
    {

        int level;
        TreeMapNode parent;
        string caption = "";
        TreeMapNodeArray children = new TreeMapNodeArray();

        TreeMapLayoutInfo info;

        ReportSizeRule.ItemSize itemSize = ReportSizeRule.ItemSize.Medium;
        /// <summary>
        /// double.MinValue marks a value that was never set. SetAggregatedValue turns it into 0.
        /// </summary>
        double itemValue = double.MinValue;

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        // Default constructor
        public TreeMapNode()
        {
            backColor = Color.White;
            foreColor = Color.Black;
        }

        public TreeMapNode(AlfaReference aRef)
        {
            reference = aRef;
            backColor = Color.White;
            foreColor = Color.Black;
        }

        public TreeMapNode(AlfaRefImage aRefImage)
        {
            reference = aRefImage.Reference;
            image = aRefImage.Image;
            backColor = Color.White;
            foreColor = Color.Black;
        }

        // Layout information of the node
        public TreeMapLayoutInfo Info
        {
            get { return info; }
            set { info = value; }
        }

        public double ItemValue
        {
            get { return itemValue; }
            set { itemValue = value; }
        }

        public TreeMapNode Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public TreeMapNodeArray Children
        {
            get { return children; }
        }

        public ReportSizeRule.ItemSize Size
        {
            get { return itemSize; }
            set { itemSize = value; }
        }

        // Creates a child of this node
        public TreeMapNode CreateChild(AlfaRefImage aRefImage)
        {
            TreeMapNode aNode = new TreeMapNode(aRefImage);
            // The parent link and level must be set here, because GetLevelNodes matches on level.
            // A node added to Children by other means keeps level 0.
            aNode.parent = this;
            aNode.level = level + 1;
            Children.Add(aNode);
            return aNode;
        }

        // Finds the maximum level of a tree map in given node
        public int GetMaxLevel()
        {
            // A leaf returns 1, so the count includes this node. A root with children and
            // grandchildren gives 3.
            int maxLevel = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                int cl = Children[i].GetMaxLevel();
                maxLevel = Math.Max(maxLevel, cl);
            }

            return maxLevel + 1;
        }

        // Finds the nodes in given level
        public void GetLevelNodes(int aLevel, TreeMapNodeArray anArray)
        {
            if (level == aLevel)
            {
                anArray.Add(this);
                return;
            }

            // Levels only grow downward, so when the requested level is at or above this node's
            // level, no descendant can match.
            if (aLevel <= level) return;

            for (int i = 0; i < Children.Count; i++)
                Children[i].GetLevelNodes(aLevel, anArray);
        }

        // Finds reference of parents for a give tree map node
        public AlfaRefArray GetParentRefs()
        {
            AlfaRefArray tmp = new AlfaRefArray();
            // The result starts with this node's own reference and ends with the root's.
            TreeMapNode aParent = this;
            while (true)
            {
                tmp.Add(aParent.Reference);
                if (aParent.parent == null)
                    break;
                aParent = aParent.parent;
            }
            return tmp;
        }

        // Gathers childen references for a parent in tree map
        public void GetChildReferences(AlfaRefArray tmp)
        {
            tmp.Adjoin(reference);
            for (int i = 0; i < Children.Count; i++)
                Children[i].GetChildReferences(tmp);
        }

        // Creates the layout information of the node and its children
        public void CreateLayoutInfo()
        {
            // This replaces earlier layout values. Each node gets fresh info, and its children
            // array gets its own strip info.
            info = new TreeMapLayoutInfo();
            children.CreateLayoutInfo();
        }

        // Summation to create a value for displaying meaningful tree map
        public double SetAggregatedValue()
        {
            // A leaf with no value counts as 0. A node with children always overwrites its own
            // value with the sum of its children, e.g. children 2, 3 and unset give 5.
            if (itemValue == double.MinValue)
                itemValue = 0;
            if (Children.Count > 0)
            {
                itemValue = 0;
                for (int i = 0; i < Children.Count; i++)
                    itemValue += Children[i].SetAggregatedValue();
            }
            return itemValue;
        }
    }

    // Create a TreeMapNodeArray object for reserving tree map nodes
    public class TreeMapNodeArray : AlfaObjectArray
    {
        /// <summary>
        /// Strip-level layout for the nodes in this array, separate from each node's own Info.
        /// </summary>
        TreeMapLayoutInfo info;

        public TreeMapNodeArray()
            : base(4)
        { }

        public TreeMapNodeArray(int aSize)
            : base(aSize)
        { }

        public TreeMapLayoutInfo Info
        {
            get { return info; }
            set { info = value; }
        }

        /// <summary>
        /// Hides the base indexer to return typed nodes. An element that is not a TreeMapNode
        /// throws InvalidCastException on read.
        /// </summary>
        public new TreeMapNode this[int index]
        {
            get
            {
                return (TreeMapNode)((ArrayList)this)[index];
            }
            set
            {
                ((ArrayList)this)[index] = value;
            }
        }

        // In this class lexicographical comparer is used for sorting
        private class TreeMapNodeImageComparer : IComparer
        {
            // Implements compare operation for two object references
            public int Compare(Object x, Object y)
            {
                TreeMapNode xTreeMapNode = x as TreeMapNode;
                TreeMapNode yTreeMapNode = y as TreeMapNode;

                return xTreeMapNode.Image.CompareTo(yTreeMapNode.Image);
            }
        }

        // Sort tree map nodes for rendering depending on image
        public void SortLexicographically()
        {
            Sort(new TreeMapNodeImageComparer());
        }

        // Finds the tree map node from a given reference
        public TreeMapNode FindByReference(AlfaReference aRef)
        {
            // The first match wins. Returns null when no node has the reference.
            for (int i = 0; i < Count; i++)
                if (this[i].Reference.Equals(aRef))
                    return this[i];
            return null;
        }

        // Compiles referances of the nodes so as to add them into the drawing later
        public AlfaRefArray GetReferences()
        {
            AlfaRefArray tmp = new AlfaRefArray();
            for (int i = 0; i < Count; i++)
                tmp.Adjoin(this[i].Reference);
            return tmp;
        }

        // Adding nodes of a given array to this one
        public void Add(TreeMapNodeArray anArray)
        {
            for (int i = 0; i < anArray.Count; i++)
                Add(anArray[i]);
        }

        public void CreateLayoutInfo()
        {
            // GetSumArea, ScaleToAreaRatio, RecomputeStrip and the size changers read Info on the
            // array and on every node, so this must run before them.
            info = new TreeMapLayoutInfo();
            for (int i = 0; i < Count; i++)
                this[i].CreateLayoutInfo();
        }

        // Removes last element of the array
        public void RemoveLast()
        {
            if (Count > 0)
                RemoveAt(Count - 1);
        }

        // Looping through the nodes to create a value replecate the sum of node values
        public double GetSumValue()
        {
            double tmp = 0;
            for (int i = 0; i < Count; i++)
            {
                TreeMapNode item = this[i];
                tmp += item.ItemValue;
            }
            return tmp;
        }

        // Finds the children with positive values in the tree map
        public TreeMapNodeArray GetPositiveNodeList()
        {
            TreeMapNodeArray tmp = new TreeMapNodeArray();
            for (int i = 0; i < Count; i++)
            {
                TreeMapNode item = this[i];
                // Zero, negative and unset values are left out, so they never receive any area.
                if (item.ItemValue > 0)
                    tmp.Add(item);
            }

            return tmp;
        }

        // Sums the areas of the nodes
        public double GetSumArea()
        {
            double tmp = 0;
            for (int i = 0; i < Count; i++)
            {
                TreeMapNode item = this[i];
                tmp += item.Info.Area;
            }
            return tmp;
        }

        // Sets the area of each node to its value scaled by the given ratio
        public void ScaleToAreaRatio(double anAreaRatio)
        {
            for (int i = 0; i < Count; i++)
            {
                TreeMapNode item = this[i];
                // Example: value 20 with ratio 50 gives area 1000.
                item.Info.Area = item.ItemValue * anAreaRatio;
            }
        }

        // Changes the width of the strip and of each of its nodes
        public void ChangeWidth(int dx)
        {
            // The same dx goes to the strip and to every node, so the nodes keep their widths
            // relative to the strip.
            Info.Width += dx;
            for (int i = 0; i < Count; i++)
            {
                TreeMapNode item = this[i];
                item.Info.Width += dx;
            }
        }

        // Changes the height of the strip and of each of its nodes
        public void ChangeHeight(int dy)
        {
            Info.Height += dy;
            for (int i = 0; i < Count; i++)
            {
                TreeMapNode item = this[i];
                item.Info.Height += dy;
            }
        }

        // Based on values of given height and width, a new area is formed for the map
        // while looping, a value of space between nodes is considered between perimeters
        public bool RecomputeStrip(double aTotalArea, double aTotalWidth, double aTotalHeight, int aStripSpace, int anItemSpace)
        {
            Info.Height = aTotalHeight;
            Info.Width = aTotalWidth;

            // This is the strip's share of the total area, and it sets the strip's thickness.
            // Example: area 3000 of 10000 in a region 200 high gives a horizontal strip 60 high.
            double ratio = GetSumArea() / aTotalArea;
            if (!Info.Vertical)
            {
                // The strip height must be set before the loop, because each item's width is
                // derived from it.
                Info.Height = aTotalHeight * ratio;

                for (int i = 0; i < Count; i++)
                {
                    TreeMapNode item = this[i];
                    item.Info.Height = Info.Height;
                    // Truncated to whole units. Every item after the first gives up anItemSpace
                    // for the gap before it. Example: area 1200 / height 60 = 20, minus space 4 =
                    // 16.
                    int iw = (int)(item.Info.Area / Info.Height);
                    if (i > 0)
                        iw -= anItemSpace;
                    // A single item is kept even at zero or negative size. With more items, false
                    // is returned, and the strip and earlier items keep the values already
                    // written.
                    if (iw <= 0 && Count > 1) // Failed to compute the rectangles
                        return false;
                    item.Info.Width = iw;
                }
            }
            else
            {
                Info.Width = aTotalWidth * ratio;

                for (int i = 0; i < Count; i++)
                {
                    TreeMapNode item = this[i];
                    int ih = (int)(item.Info.Area / Info.Width);
                    if (i > 0)
                        ih -= anItemSpace;
                    if (ih <= 0 && Count > 1) // Failed to compute the rectangles 
                        return false;
                    item.Info.Height = ih;
                    item.Info.Width = Info.Width;
                }
            }

            return true;
        }

        // Averages out the ratio between height and width in the array 
        public double GetAverageAspectRatio()
        {
            // An empty array yields double.MinValue rather than 0.
            if (Count == 0)
                return double.MinValue;


            double tmp = 0;

            // The ratio is length along the strip over thickness across it. Items of zero
            // thickness add nothing but still count in the divisor.
            if (!Info.Vertical)
            {
                for (int i = 0; i < Count; i++)
                {
                    TreeMapNode item = this[i];
                    if (item.Info.Height != 0)
                        tmp += item.Info.Width / item.Info.Height;
                }
            }
            else
            {
                for (int i = 0; i < Count; i++)
                {
                    TreeMapNode item = this[i];
                    if (item.Info.Width != 0)
                        tmp += item.Info.Height / item.Info.Width;
                }
            }

            return tmp / Count;
        }

        // Places the nodes one after another starting at aStartPoint, horizontally
        // or vertically, leaving aSpace between neighbouring nodes
        public void SetRectangles(Point aStartPoint, int aSpace)
        {
            if (!Info.Vertical)
            {
                int startX = aStartPoint.X;
                for (int i = 0; i < Count; i++)
                {
                    TreeMapNode item = this[i];
                    // Sizes are truncated to whole pixels. Example: start 10, strip width 100.7,
                    // last node ending at 105 makes that node 5 wider.
                    Rectangle iRect = new Rectangle(startX, aStartPoint.Y, (int)item.Info.Width, (int)item.Info.Height);
                    // The gap goes before every node but the first, matching the space
                    // RecomputeStrip took off each width.
                    if (i > 0)
                        iRect.X += aSpace;

                    // Last node is not drawn correctly due to rounded lengths. Adjust the rectangle.
                    if (i == Count - 1)
                        iRect.Width += (int)(aStartPoint.X + Info.Width - iRect.Right);

                    item.Rectangle = iRect;
                    startX = iRect.Right;
                }
            }
            else
            {
                int startY = aStartPoint.Y;
                for (int i = 0; i < Count; i++)
                {
                    TreeMapNode item = this[i];
                    Rectangle iRect = new Rectangle(aStartPoint.X, startY, (int)item.Info.Width, (int)item.Info.Height);
                    if (i > 0)
                        iRect.Y += aSpace;

                    // Last node not drawn correctly due to rounded lengths.
                    if (i == Count - 1)
                        iRect.Height += (int)(aStartPoint.Y + Info.Height - iRect.Bottom);

                    item.Rectangle = iRect;
                    startY = iRect.Bottom;
                }
            }
        }
    }
}
