/*
 * Models a tree of diagram nodes, each holding a reference, text, picture, colours, a position and
 * measured text layout. CreateSubNode attaches a child, sets its parent and makes its level one
 * more than its parent's. CalculatePosition or CalculatePositionVert, called on the root with a
 * shared counter, numbers nodes in preorder and then centres each parent on its first and last
 * child along one axis, so leaf coordinates must already be set. SetBoundRect merges NodeRect with
 * the node and attribute text rectangles, rotated if requested. The search and collection helpers
 * walk the tree depth-first in child order.
 */
using System.Collections.Generic;
using System.Drawing;
using QuanoLix; 
using static QuanoLix.AlfaGuiScheme; 

using static QuanoLix.TextMeasuring; 

namespace PrideRen
{
    public class POTreeNode
    {
        /// <summary>
        /// Given a preorder number by CalculatePosition or CalculatePositionVert, or set through
        /// Id; FindNodeById matches on this value.
        /// </summary>
        protected int id;
        
        //parent node with nested nodes
        protected POTreeNode parent;
        /// <summary>
        /// Children in creation order; the first and last entries decide where the parent is
        /// centred during positioning.
        /// </summary>
        protected List<POTreeNode> nodes = new List<POTreeNode>();
        /// <summary>
        /// Set only by CreateSubNode as the parent's level plus one, so a root keeps 0 and a node
        /// put straight into Nodes also keeps 0.
        /// </summary>
        protected int level;

        //reference and description
        protected AlfaReference reference = AlfaReference.Empty;
        protected AlfaReference source  = AlfaReference.Empty;
        protected string text = "";
        protected string picture = "";

        protected string cstmAttrName = "";
        protected string cstmAttrValue = "";
        protected string linkText = "";
        protected string tooltip = "";

        //optional text colors
        protected System.Drawing.Color backColor = Color.Empty;
        protected System.Drawing.Color borderColor = Color.Gray;
        protected System.Drawing.Color textColor = Color.Black;
        protected System.Drawing.Color linkColor = Color.Gray;
        protected System.Drawing.Color linkTextColor = Color.Gray;

        //position
        protected float x, y;

        protected string view = "";

        public RenderType RenderType { get; set; }
        public RectangleF BoundRect { get; set; } = RectangleF.Empty;
        public RectangleF NodeRect { get; set; } = RectangleF.Empty;
        public RectangleF NodeRectangleIncludingImgAndText = RectangleF.Empty;

        public TextInfo NodeTextInfo { get; } = new TextInfo();
        public TextInfo LinkTextInfo { get; } = new TextInfo();
        public TextInfo AttrTextInfo { get; } = new TextInfo();

        public int nodePadding { get; set; } = 4;
        public int NodeBorderWeight { get; set; } = 1;
        public LineStyle NodeBorderLineStyle { get; set; } = LineStyle.Solid;

        public int NodeMaxWidth { get; set; } = 120;
        public int NodeMaxHeight { get; set; } = 50;

        public int LinkWeight { get; set; } = 1;
        public LineStyle LinkStyle { get; set; } = LineStyle.Solid;

        /// <summary>
        /// Holds the measured text pieces of one label, their shared anchor, and a list of vertical
        /// coordinates.
        /// </summary>
        public class TextInfo
        {
            public List<StringRectangleObject> Texts { get; } = new List<StringRectangleObject>();
            public StringAlignment Anchor { get; set; }
            public List<int> VerticalCoordinates { get; set; } = new List<int>();

            /// <summary>
            /// Picks a point on the rectangle's bottom edge by anchor: for a rectangle at (10,20)
            /// sized 40x8, Near gives (10,28), Center (30,28) and Far (50,28).
            /// </summary>
            public PointF GetRotatePoint(RectangleF aRect, StringAlignment anchor)
            {
                PointF rotatePoint = new PointF(aRect.X, aRect.Bottom);
                switch (anchor)
                {
                    case StringAlignment.Near:
                        break;
                    case StringAlignment.Center:
                        rotatePoint.X += aRect.Width / 2f;
                        break;
                    case StringAlignment.Far:
                        rotatePoint.X += aRect.Width;
                        break;
                }

                return rotatePoint;
            }

            /// <summary>
            /// Returns the rectangle turned a quarter turn, with width and height swapped and
            /// placed against the bottom-edge point for the anchor. For (10,20) sized 40x8, Near
            /// gives (2,-12) sized 8x40, so its bottom-right corner is at (10,28). Center gives
            /// (22,8), putting (30,28) at the middle of its right edge. Far gives (42,28), so its
            /// top-right corner is at (50,28).
            /// </summary>
            public RectangleF RotateRectangle(RectangleF aRect, StringAlignment anchor)
            {
                PointF rotatePoint = GetRotatePoint(aRect, anchor);
                // Only the swapped size is kept from this constructor; each anchor case below
                // overwrites X and Y.
                RectangleF rotatedRect = new RectangleF(0, 0, aRect.Height ,aRect.Width);
                switch(anchor)
                {
                    case StringAlignment.Near:
                        rotatedRect.X = aRect.X - aRect.Height;
                        rotatedRect.Y = aRect.Bottom - aRect.Width;
                        break;

                    case StringAlignment.Center:
                        rotatedRect.X = aRect.X - aRect.Height + aRect.Width / 2;
                        rotatedRect.Y = aRect.Bottom - aRect.Width / 2;
                        break;

                    case StringAlignment.Far:
                        rotatedRect.X = aRect.X + aRect.Width - aRect.Height;
                        rotatedRect.Y = aRect.Bottom;
                        break;
                }

                return rotatedRect;
            }
        } 

        public RectangleF NodeAsLabelRect { get; set; } = RectangleF.Empty;
        public List<StringRectangleObject> nodeAsLabelText { get; set; } = new List<StringRectangleObject>();

        public POTreeNode()
        {
        }
        public POTreeNode(AlfaReference aRef, string aText)
        {
            reference = aRef;
            text = aText;
        }
        public POTreeNode Parent
        {
            get { return parent; }
        }
        public List<POTreeNode> Nodes
        {
            get { return nodes; }
        }
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }
        public AlfaReference Source
        {
            get { return source; }
            set { source = value; }
        }
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        public string Picture
        {
            get { return picture; }
            set { picture = value; }
        }
        public string CustomAttributeName
        {
            get { return cstmAttrName; }
            set { cstmAttrName = value; }
        }
        public string CustomAttributeValue {
            get { return cstmAttrValue; }
            set { cstmAttrValue = value; }
        }
        public string LinkText {
            get { return linkText; }
            set { linkText = value; }
        }
        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value; }
        }
        public int Level
        {
            get { return level; }
        }

        public Color BackColor
        {
          get { return backColor; }
          set { backColor = value; }
        }
        public Color BorderColor
        {
          get { return borderColor; }
          set { borderColor = value; }
        }
        public Color TextColor
        {
          get { return textColor; }
          set { textColor = value; }
        }

        public Color LinkColor
        {
          get { return linkColor; }
          set { linkColor = value; }
        }

        public Color LinkTextColor
        {
          get { return linkTextColor; }
          set { linkTextColor = value; }
        }

        public float X
        {
            get { return x; }
            set { x = value; }
        }

        public float Y
        {
            get { return y; }

            set { y = value; }
        }
      
        public string View
        {
            get
            {
                return view;
            }
            set
            {
                view = value;
            }
        }

        /// <summary>
        /// Declared without override, so this version runs only when it is called through a
        /// POTreeNode-typed reference.
        /// </summary>
        public string ToString()
        {
            string tmp = text;

            // The space and the reference's text are appended only for a non-empty reference;
            // otherwise the bare node text is returned.
            if (!reference.IsEmpty)
              tmp = tmp + " " + reference?.ToString();

            return tmp;
        }

        /// <summary>
        /// Each new child goes at the end of Nodes, so creation order becomes the left-to-right
        /// order used by the traversals and by positioning.
        /// </summary>
        public POTreeNode CreateSubNode()
        {
            POTreeNode node = new POTreeNode();
            node.parent = this;
            node.level = this.level + 1;

            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Sets the reference and text straight on the new child's fields, just as the two-argument
        /// constructor would.
        /// </summary>
        public POTreeNode CreateSubNode(AlfaReference aRef, string aText)
        {
            POTreeNode node = new POTreeNode();
            node.parent = this;
            node.level = level + 1;
            node.reference = aRef;
            node.text = aText;

            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Returns the largest of aLevel and the levels of this node and all its descendants; for a
        /// root at 0 with a grandchild at 2, GetMaxLevel(0) returns 2.
        /// </summary>
        public int GetMaxLevel(int aLevel)
        {
            aLevel = System.Math.Max(aLevel, level);

            for(int i=0; i<nodes.Count; i++)
                aLevel = System.Math.Max(aLevel, nodes[i].GetMaxLevel(aLevel));

            return aLevel;
        }

        /// <summary>
        /// Collects leaves in left-to-right order, so calling this on a childless root adds only
        /// the root itself.
        /// </summary>
        public void GetAllEndNodes(List<POTreeNode> anArray)
        {
            if (nodes.Count == 0)
                anArray.Add(this);
            else
                for (int i=0; i<nodes.Count; i++)
                    nodes[i].GetAllEndNodes(anArray);
        }

        /// <summary>
        /// Adds descendants in preorder but never the node it is called on, so a leaf adds nothing.
        /// </summary>
        public void GetAllNodes(List<POTreeNode> anArray)
        {
            if (nodes.Count == 0)
                return;
            else
                for (int i = 0; i < nodes.Count; i++) {
                    anArray.Add(nodes[i]);
                    nodes[i].GetAllNodes(anArray);
                }
        }

        /// <summary>
        /// Post-increment gives this node the current counter value before its children are
        /// numbered; starting at 1, a root with two leaf children gets 1 and the children get 2 and
        /// 3.
        /// </summary>
        public void CalculatePosition(ref int anId)
        {
            id = anId++;

            // A leaf's y is left as it was, so leaf positions have to be assigned before this
            // pass.
            if (nodes.Count == 0) return;

            for (int i=0; i<nodes.Count; i++)
                nodes[i].CalculatePosition(ref anId);

            // Only the first and last children count here, and any children between them do not
            // move the parent. With first at 10 and last at 50, the parent's y becomes 30. When
            // the two are equal, the parent takes that same value.
            float first = nodes[0].y;
            float last = nodes[nodes.Count - 1].y;

            if (first == last)
                y = first;
            else
                y =( first + (last - first) / 2);
        }


        /// <summary>
        /// Same numbering and centring as CalculatePosition, but along x, for a tree laid out top
        /// to bottom.
        /// </summary>
        public void CalculatePositionVert(ref int anId)
        {
            id = anId++;

            if (nodes.Count == 0) return;

            for (int i = 0; i < nodes.Count; i++)
                nodes[i].CalculatePositionVert(ref anId);

            float first = nodes[0].x;
            float last = nodes[nodes.Count - 1].x;

            if (first == last)
                x = first;
            else
                x = (first + (last - first) / 2);
        }

        /// <summary>
        /// Searches in preorder and returns the first match, so with duplicate ids the node nearer
        /// the root or further left wins; returns null when nothing matches.
        /// </summary>
        public POTreeNode FindNodeById(int anId)
        {
            if (id == anId)
                return this;

            for(int i=0; i<nodes.Count; i++)
            {
                POTreeNode found = nodes[i].FindNodeById(anId);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// Compares with reference.Equals, so the first node in preorder whose reference equals
        /// aRef wins; nodes still holding TorlafenReference.Empty can match an empty aRef.
        /// </summary>
        public POTreeNode FindNodeByRef(AlfaReference aRef)
        {
            if (reference.Equals(aRef))
                return this;

            for (int i=0; i<nodes.Count; i++)
            {
                POTreeNode found = nodes[i].FindNodeByRef(aRef);
                if (found != null)
                    return found;
            }

            return null;
        }

      /// <summary>
      /// BoundRect starts from NodeRect and takes in every rectangle in NodeTextInfo and
      /// AttrTextInfo, each rotated by its own TextInfo's anchor when bRotateText is set.
      /// LinkTextInfo is not included.
      /// </summary>
      public void SetBoundRect(bool bRotateText)
      {
        RectangleF totalRect = RectangleF.Empty;
        RectangleF tempRect = NodeRect;
        // RectangleF counts a rectangle with zero or negative width or height as empty, so such a
        // NodeRect is left out and the first text rectangle becomes the starting total.
        if (!tempRect.IsEmpty)
          totalRect = NodeRect;

        foreach(var x in NodeTextInfo.Texts)
        {
          RectangleF r = x.Rectangle;
          if (bRotateText)
          {
            r = NodeTextInfo.RotateRectangle(r, NodeTextInfo.Anchor);
          }

          // While the running total is still empty, it is replaced rather than unioned, so an
          // empty starting rectangle does not pull the result towards the origin.
          if (totalRect.IsEmpty)
            totalRect = r;
          else
            totalRect = RectangleF.Union(totalRect, r);
        }

        foreach (var y in AttrTextInfo.Texts)
        {
          RectangleF r = y.Rectangle;
          if (bRotateText)
          {
            r = AttrTextInfo.RotateRectangle(r, AttrTextInfo.Anchor);
          }

          if (totalRect.IsEmpty)
            totalRect = r;
          else
            totalRect = RectangleF.Union(totalRect, r);
        }

        // Overwrites any earlier bounds on each call; with no NodeRect and no text it ends up as
        // RectangleF.Empty.
        BoundRect = totalRect;
      }
    }
}
