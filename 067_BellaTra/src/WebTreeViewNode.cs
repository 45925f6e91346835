/*
 * Models a tree of text nodes, each holding a child list, a parent link, a depth level, and check,
 * expansion, image and tag state. Nodes are built top-down with CreateNode, which gives each child
 * its parent, its tree and a level one deeper than its creator. Root, IsRoot and FullPath treat
 * level 1 as a top node and level 0 as the node above it. Recursive queries walk the child lists
 * depth-first to find tags, gather checked nodes and count descendants or visible rows.
 * AlfaTreeNodeArray is the child list and compares by reference; AlfaTreeViewEventArgs pairs a
 * node with a cancel flag.
 */
using System;
using AlfaCore;

namespace BellaTra;


    public class AlfaTreeNode
    {
        private string text = "";
        /// <summary>
        /// Copied into each child by CreateNode and DeepCopy, so a subtree shares its creator's
        /// tree reference.
        /// </summary>
        internal AlfaTreeView tree;
        internal AlfaTreeNode parent;
        private AlfaTreeNodeArray nodes;
        private bool bChecked;
        private bool bCanBeChecked;
        private bool bKeepCheck;
        private int imageIndex;
        private int selImageIndex;
        internal bool bExpanded;
        private object tag;
        /// <summary>
        /// Starts true and is set back to true by Clear.
        /// </summary>
        internal bool bCanHaveNodes = true;
        internal bool isBuild;
        /// <summary>
        /// Depth below the level-0 node: top nodes are 1 and each CreateNode adds one. FullPath,
        /// Root and IsRoot read this value rather than counting parents.
        /// </summary>
        internal int level;

        internal AlfaTreeNode()
        {
            nodes = new AlfaTreeNodeArray(this);
        }

        internal AlfaTreeNode(string aText)
        {
            nodes = new AlfaTreeNodeArray(this);
            text = aText;
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Joins texts from this node up to, but not including, the first level-0 ancestor,
        /// separated by backslashes. For example, B at level 2 under A at level 1 gives "A\B", and
        /// a level-0 node gives an empty string.
        /// </summary>
        public string FullPath
        {
            get
            {
                string fullPath = "";

                AlfaTreeNode node = this;
                while (node.level > 0)
                {
                    if (fullPath == "")
                        fullPath = node.text;
                    else
                        fullPath = node.text + @"\" + fullPath;
                    node = node.parent;
                }

                return fullPath;
            }
        }

        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; }
        }

        public int SelectedImageIndex
        {
            get { return selImageIndex; }
            set { selImageIndex = value; }
        }

        /// <summary>
        /// Position among the parent's children, found by reference; -1 when there is no parent.
        /// </summary>
        public int Index
        {
            get
            {
                if (parent != null)
                    return parent.nodes.IndexOf(this);
                return -1;
            }
        }

        public bool IsExpanded
        {
            get { return bExpanded; }
            set { bExpanded = value; }
        }

        public AlfaTreeNodeArray Nodes
        {
            get { return nodes; }
        }

        public AlfaTreeNode Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Following sibling in the parent's list; null for the last child or a node without a
        /// parent.
        /// </summary>
        public AlfaTreeNode NextNode
        {
            get
            {
                if (parent == null)
                    return null;
                int i = parent.nodes.IndexOf(this);
                if (i == parent.nodes.Count - 1)
                    return null;
                return parent.nodes[i + 1];
            }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public AlfaTreeView TreeView
        {
            get { return tree; }
        }

        public bool CanHaveNodes
        {
            get { return bCanHaveNodes; }
            set { bCanHaveNodes = value; }
        }

        public bool IsBuild
        {
            get { return isBuild; }
            set { isBuild = value; }
        }

        public int Level
        {
            get { return level; }
        }

        /// <summary>
        /// Climbs parent links to the first node at level 1, which may be this node. It returns
        /// null if the chain ends first, as it does from a level-0 node.
        /// </summary>
        public AlfaTreeNode Root
        {
            get
            {
                AlfaTreeNode theNode = this;
                for (theNode = this; theNode != null; theNode = theNode.parent)
                    if (theNode.level == 1)
                        return theNode;
                return null;
            }
        }

        public bool IsRoot
        {
            get
            {
                return (level == 1);
            }
        }
            public bool IsChecked
            {
                get
                {
                    return bChecked;
                }
                set
                {
                    bChecked = value;
                }
            }

         

            public bool CanBeChecked
            {
                get
                {
                    return bCanBeChecked;
                }
                set
                {
                    bCanBeChecked = value;
                }
            }

            public bool KeepCheck
            {
                get
                {
                    return bKeepCheck;
                }
                set
                {
                    bKeepCheck = value;
                }
            }

            /// <summary>
            /// Unchecks this node and every descendant; KeepCheck is not consulted.
            /// </summary>
            public void ClearCheck()
            {
                bChecked = false;
                if (nodes != null)
                { 
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        nodes[i].ClearCheck();
                    }
                }
            }

            /// <summary>
            /// Appends this node and then all descendants in depth-first pre-order to the caller's
            /// list, without clearing it first.
            /// </summary>
            public void GetAllChildNodes(AlfaTreeNodeArray tmp)
            {
                tmp.Add(this);
                if (nodes != null)
                { 
                for (int i = 0; i < nodes.Count; i++)
                {
                     nodes[i].GetAllChildNodes(tmp);
                }
                }
            }

        /// <summary>
        /// Depth-first pre-order search that returns the first node whose tag is the same reference
        /// as anObj. A null tag is skipped, so searching for null finds nothing.
        /// </summary>
        public AlfaTreeNode FindNodeByTag(object anObj)
        {
            if (tag != null)
            { 
               if (tag == anObj) 
                    return this;
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaTreeNode n = nodes[i].FindNodeByTag(anObj);
                if (n != null)
                    return n;
            }
            return null;
        }

        /// <summary>
        /// Adds the child before setting its parent, tree and level. A level-1 node creates level-2
        /// children.
        /// </summary>
        public AlfaTreeNode CreateNode(string aText)
        {
            AlfaTreeNode n = new AlfaTreeNode(aText);
            nodes.Add(n);
            n.parent = this;
            n.tree = this.TreeView;
            n.level = level + 1;
            return n;
        }

        public AlfaTreeNode CreateNode(string aText, object aTag)
        {
            AlfaTreeNode n = this.CreateNode(aText);
            n.tag = aTag;
            return n;
        }

        /// <summary>
        /// Stops at the first checked node, whether this one or a descendant.
        /// </summary>
        public bool HasCheckedNode()
        {
            if (bChecked)
                return true;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].HasCheckedNode())
                    return true;
            }
            return false;
        }

        public AlfaTreeNodeArray GetCheckedNodes()
        {
            // The owner argument is not stored, so null is accepted here.
            AlfaTreeNodeArray ar = new AlfaTreeNodeArray(null);
            GetCheckedNodes(ar);
            return ar;
        }

        /// <summary>
        /// Collects checked nodes in depth-first pre-order, so a checked parent precedes its
        /// checked descendants.
        /// </summary>
        private void GetCheckedNodes(AlfaTreeNodeArray anArray)
        {
            if (bChecked)
                anArray.Add(this);
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].GetCheckedNodes(anArray);
            }
        }

        /// <summary>
        /// Counts the children of an expanded node and recurses only into children that are
        /// themselves expanded; a collapsed node returns 0. Example: an expanded node with three
        /// children, one expanded with two leaves, gives 3 + 2 = 5.
        /// </summary>
        public int GetVisibleNodeCount()
        {
            int num = 0;
            if (bExpanded)
                num = num + nodes.Count;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (bExpanded && nodes[i].bExpanded)
                    num = num + nodes[i].GetVisibleNodeCount();
            }
            return num;
        }

        public override string ToString()
        {
            return text;
        }

        /// <summary>
        /// Detaches the children by nulling their parent links, then empties the list and resets
        /// the flags. Text, tag, level, KeepCheck and image indexes are kept.
        /// </summary>
        internal void Clear()
        {
            for (int i = 0; i < nodes.Count; i++)
                nodes[i].parent = null;
            nodes.Clear();
            bCanHaveNodes = true;
            isBuild = false;
            bExpanded = false;
            bChecked = false;
            bCanBeChecked = false;
        }

        public int GetNodeCount(bool includeSubTrees)
        {
            if (!includeSubTrees)
                return this.nodes.Count;
            return this.GetNodeCount();
        }
        /// <summary>
        /// Counts all descendants but not this node. Two children with three leaves each give 2 + 3
        /// + 3 = 8.
        /// </summary>
        internal int GetNodeCount()
        {
            int num = this.nodes.Count;
            for (int i = 0; i < this.nodes.Count; ++i)
                num += this.nodes[i].GetNodeCount();
            return num;
        }

        public void Collapse()
        {
            throw new Exception(Tr.Translate("AlfaTreeView.Collapse() is not implemented."));
        }

        public void Expand()
        {
            throw new Exception(Tr.Translate("AlfaTreeNode.Collapse() is not implemented."));
        }

        public void ExpandAll()
        {
            throw new Exception(Tr.Translate("AlfaTreeNode.ExpandAll() is not implemented."));
        }

        public void Toggle()
        {
            throw new Exception(Tr.Translate("AlfaTreeNode.Tagle() is not implemented."));
        }

        /// <summary>
        /// Lightens a colour by multiplying each channel by 1.04 once per level. If any channel
        /// would pass 255, it returns the previous step's value. For example, (100,100,100) with
        /// aNum 2 becomes 104 and then 108.16, giving (104,108,108) after the byte casts truncate.
        /// The result uses the three-argument FromArgb, so it is opaque.
        /// </summary>
        public static System.Drawing.Color GetLevelColor(System.Drawing.Color aColor, int aNum)
        {
            if (aNum == 0)
                return aColor;
            double mul = 1.04;
            double r = aColor.R;
            double g = aColor.G;
            double b = aColor.B;

            for (int i = 0; i < aNum; i++)
            {
                r = r * mul;
                g = g * mul;
                b = b * mul;
                if (r > 255 || g > 255 || b > 255)
                {
                    r = r / mul;
                    g = g / mul;
                    b = b / mul;
                    return System.Drawing.Color.FromArgb((byte)r, (byte)g, (byte)b);
                }
            }
            return System.Drawing.Color.FromArgb((byte)r, (byte)g, (byte)b);
        }

        /// <summary>
        /// Sets only the parent link; the node is not added to or removed from any child list.
        /// </summary>
        internal void SetParent(AlfaTreeNode aParent)
        {
            parent = aParent;
        }

        /// <summary>
        /// Recursively copies the subtree; the copies of the children are re-parented to the new
        /// node. The top copy keeps the original's parent and tree but is not added to that
        /// parent's child list. The tag reference is shared, not cloned.
        /// </summary>
        public AlfaTreeNode DeepCopy()
        {
            AlfaTreeNode n = new AlfaTreeNode();
            n.tree = this.tree;
            n.parent = this.parent;
            n.text = text;
            n.bChecked = bChecked;
            n.bCanBeChecked = bCanBeChecked;
            n.bKeepCheck = bKeepCheck;
            n.imageIndex = this.imageIndex;
            n.selImageIndex = this.selImageIndex;
            n.bExpanded = this.bExpanded;
            n.tag = this.tag;
            n.isBuild = this.isBuild;
            n.bCanHaveNodes = this.bCanHaveNodes;
            n.level = this.level;
            for (int i = 0; i < this.nodes.Count; i++)
            {
                AlfaTreeNode aNode = this.nodes[i].DeepCopy();
                n.nodes.Add(aNode);
                aNode.parent = n;
            }
            return n;
        }
    }

    /// <summary>
    /// ArrayList of child nodes with a typed indexer; Add and the other base members still accept
    /// any object.
    /// </summary>
    public class AlfaTreeNodeArray : System.Collections.ArrayList
    {
        public AlfaTreeNodeArray()
        {
        }

        /// <summary>
        /// The owner argument is not stored.
        /// </summary>
        internal AlfaTreeNodeArray(AlfaTreeNode anOwner)
        {
        }

        public new AlfaTreeNode this[int index]
        {
            get { return (AlfaTreeNode)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Compares by reference with ==, so a node equal by Equals but not identical is not found.
        /// </summary>
        public override int IndexOf(object anObject)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == anObject)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Carries the node an event concerns and a Cancel flag that a handler can set.
    /// </summary>
    [Serializable]
    public class AlfaTreeViewEventArgs
    {
        private AlfaTreeNode node;
        private bool bCancel;

        public AlfaTreeViewEventArgs(AlfaTreeNode aNode)
        {
            node = aNode;
        }

        public AlfaTreeNode Node
        {
            get { return node; }
        }

        public bool Cancel
        {
            get { return bCancel; }
            set { bCancel = value; }
        }
    }
