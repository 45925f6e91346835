using System.Collections.Generic;
using System.Drawing;

namespace PrideRen
{
    /// <summary>
    /// One level of a tree diagram: the nodes of that level and the area their bounds cover.
    /// Lanes run across the page for horizontal trees and down the page for vertical ones.
    /// </summary>
    public class TreeLane
    {
        public TreeLane(int aLevel)
        {
            Level = aLevel;
        }

        public int Level { get; }

        public List<POTreeNode> Nodes { get; } = new List<POTreeNode>();

        /// <summary>
        /// Union of the bound rectangles of the lane's nodes; empty while the lane has no node.
        /// </summary>
        public RectangleF Rectangle { get; set; } = RectangleF.Empty;

        /// <summary>
        /// Adds the node and widens the lane rectangle by the node's bound rectangle.
        /// </summary>
        public void Add(POTreeNode aNode)
        {
            Nodes.Add(aNode);
            RectangleF r = aNode.BoundRect;
            Rectangle = Rectangle.IsEmpty ? r : RectangleF.Union(Rectangle, r);
        }
    }
}
