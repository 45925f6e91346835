using System;
using QuanoLix;

namespace AlfaCore.DataStructures
{
    /// <summary>
    /// One instance in a DataTree, with the values of its class entry's show properties.
    /// </summary>
    public class DataTreeNode
    {
        internal DataTreeNode parent;
        private readonly ClassEntry classEntry;
        private readonly AlfaReference reference;
        private readonly AlfaDataSet dataSet;
        private readonly AlfaDataSetRow row;
        private readonly DataTreeNodeCollection nodes = new DataTreeNodeCollection();

        internal DataTreeNode(ClassEntry aClassEntry, AlfaReference aRef, AlfaDataSet aDataSet, AlfaDataSetRow aRow)
        {
            classEntry = aClassEntry;
            reference = aRef;
            dataSet = aDataSet;
            row = aRow;
        }

        public AlfaReference Reference
        {
            get { return reference; }
        }

        public ClassEntry ClassEntry
        {
            get { return classEntry; }
        }

        /// <summary>
        /// Null for a root.
        /// </summary>
        public DataTreeNode Parent
        {
            get { return parent; }
        }

        public DataTreeNodeCollection Nodes
        {
            get { return nodes; }
        }

        /// <summary>
        /// A mark the caller sets, e.g. for nodes that match a search.
        /// </summary>
        public bool Matched { get; set; }

        /// <summary>
        /// The value of a show property; null when the class entry does not show it.
        /// </summary>
        public AlfaValue GetValue(string aPropName)
        {
            int iCol = dataSet.GetColIndex(aPropName);
            return iCol < 0 ? null : row.Values[iCol];
        }

        /// <summary>
        /// "" for a property not shown or not set; with bTranslate a string value in the user's
        /// language.
        /// </summary>
        public string GetStrValue(string aPropName, bool bTranslate)
        {
            AlfaValue value = GetValue(aPropName);
            if (value == null || (!value.Defined() && !(bTranslate && value.TranslationDefined())))
                return "";
            if (bTranslate && value.TranslationDefined())
                return value.ToTranslatedString();
            return value.ToString();
        }

        public bool GetBoolValue(string aPropName)
        {
            AlfaValue value = GetValue(aPropName);
            if (value is AlfaBoolValue boolValue)
                return boolValue.Datum;
            return value != null && value.Defined() && bool.TryParse(value.ToString(), out bool b) && b;
        }

        /// <summary>
        /// Adds this node and its ancestors up to the root.
        /// </summary>
        public void GetAllPathNodes(DataTreeNodeCollection aNodes)
        {
            for (DataTreeNode node = this; node != null; node = node.parent)
                aNodes.Add(node);
        }

        internal void CutBelow(int aLevels)
        {
            if (aLevels <= 0)
            {
                nodes.Clear();
                return;
            }
            for (int i = 0; i < nodes.Count; i++)
                nodes[i].CutBelow(aLevels - 1);
        }
    }
}
