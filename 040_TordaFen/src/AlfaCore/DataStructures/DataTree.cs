using System;
using QuanoLix;

namespace AlfaCore.DataStructures
{
    /// <summary>
    /// A tree of instances of the classes in Classes, hung together by each class's parent
    /// property: an instance whose parent is not in the tree is a root.
    /// </summary>
    public class DataTree
    {
        private readonly AlfaModelSource ms;
        private readonly int maxLevels;
        private readonly ClassEntryCollection classes = new ClassEntryCollection();
        private readonly DataTreeNodeCollection rootNodes = new DataTreeNodeCollection();

        public DataTree(AlfaModelSource aMS) : this(aMS, int.MaxValue)
        {
        }

        /// <summary>
        /// Nodes deeper than aMaxLevels below a root are left out.
        /// </summary>
        public DataTree(AlfaModelSource aMS, int aMaxLevels)
        {
            ms = aMS;
            maxLevels = aMaxLevels;
        }

        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }

        public ClassEntryCollection Classes
        {
            get { return classes; }
        }

        public DataTreeNodeCollection RootNodes
        {
            get { return rootNodes; }
        }

        /// <summary>
        /// Reads the instances of every class entry with its show properties and links each to
        /// the node its parent property names.
        /// </summary>
        public void GetByParentProperty()
        {
            GetByParentProperty(null);
        }

        /// <summary>
        /// As GetByParentProperty(), reading only the entry of class aClassName.
        /// </summary>
        public void GetByParentProperty(string aClassName)
        {
            rootNodes.Clear();
            DataTreeNodeCollection all = new DataTreeNodeCollection();
            System.Collections.Generic.Dictionary<AlfaReference, DataTreeNode> byRef = new System.Collections.Generic.Dictionary<AlfaReference, DataTreeNode>();
            System.Collections.Generic.Dictionary<DataTreeNode, AlfaReference> parents = new System.Collections.Generic.Dictionary<DataTreeNode, AlfaReference>();
            for (int i = 0; i < classes.Count; i++)
            {
                ClassEntry entry = classes[i];
                if (aClassName != null && entry.ClassName != aClassName)
                    continue;
                AlfaStrArray show = new AlfaStrArray(entry.ShowProperties);
                if (entry.ParentProperty != "" && show.IndexOf(entry.ParentProperty) < 0)
                    show.Add(entry.ParentProperty);
                string className = entry.Stereotype != "" ? entry.ClassName + ":" + entry.Stereotype : entry.ClassName;
                AlfaDataSet ds = ms.GetDataSet(new AlfaSql(className, show.ToString(",")));
                int parentCol = entry.ParentProperty != "" ? ds.GetColIndex(entry.ParentProperty) : -1;
                for (int r = 0; r < ds.Count; r++)
                {
                    AlfaDataSetRow row = ds[r];
                    DataTreeNode node = new DataTreeNode(entry, row.Reference, ds, row);
                    byRef[row.Reference] = node;
                    all.Add(node);
                    AlfaReference parentRef = parentCol >= 0 ? row.GetReference(parentCol) : null;
                    if (parentRef != null && !parentRef.IsEmpty)
                        parents[node] = parentRef;
                }
            }
            for (int i = 0; i < all.Count; i++)
            {
                DataTreeNode node = all[i];
                DataTreeNode parent;
                if (parents.TryGetValue(node, out AlfaReference parentRef) && byRef.TryGetValue(parentRef, out parent) && parent != node)
                {
                    node.parent = parent;
                    parent.Nodes.Add(node);
                }
                else
                    rootNodes.Add(node);
            }
            for (int i = 0; i < rootNodes.Count; i++)
                rootNodes[i].CutBelow(maxLevels);
        }
    }
}
