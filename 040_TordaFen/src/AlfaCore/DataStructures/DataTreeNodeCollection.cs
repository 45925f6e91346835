using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.DataStructures
{
    public class DataTreeNodeCollection
    {
        private readonly List<DataTreeNode> nodes = new List<DataTreeNode>();

        public int Count
        {
            get { return nodes.Count; }
        }

        public DataTreeNode this[int index]
        {
            get { return nodes[index]; }
        }

        public void Add(DataTreeNode aNode)
        {
            nodes.Add(aNode);
        }

        public void Clear()
        {
            nodes.Clear();
        }

        /// <summary>
        /// The node of aRef among these nodes, with aRecurseChilds also among their descendants;
        /// null when there is none.
        /// </summary>
        public DataTreeNode Find(AlfaReference aRef, bool aRecurseChilds)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Reference.Equals(aRef))
                    return nodes[i];
            }
            if (aRecurseChilds)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    DataTreeNode node = nodes[i].Nodes.Find(aRef, true);
                    if (node != null)
                        return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds to aNodes the nodes of class aClassName among these nodes, with aRecurseChilds
        /// also among their descendants.
        /// </summary>
        public void GetNodes(DataTreeNodeCollection aNodes, string aClassName, bool aRecurseChilds)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].ClassEntry.ClassName == aClassName)
                    aNodes.Add(nodes[i]);
                if (aRecurseChilds)
                    nodes[i].Nodes.GetNodes(aNodes, aClassName, true);
            }
        }

        public void GetAllReferences(AlfaRefArray aRefs)
        {
            for (int i = 0; i < nodes.Count; i++)
                aRefs.Add(nodes[i].Reference);
        }
    }
}
