/*
 * Typed list of data net nodes over AlfaObjectArray. It has sorting through
 * AlfaDataNetNodeComparer, either by class or by column indexes. It can filter by the class id in
 * each node's reference, map nodes to their references and search for a node by reference.
 */
using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// An array of nodes.
    /// </summary>
    public class AlfaDataNetNodeArray : AlfaObjectArray
    {
        public AlfaDataNetNodeArray() { }

        public AlfaDataNetNodeArray(int aSize) : base(aSize) { }

        public new AlfaDataNetNode this[int index]
        {
            get { return (AlfaDataNetNode)(this as ArrayList)[index]; }
            set { (this as ArrayList)[index] = value; }
        }

        public int Add(AlfaDataNetNode aNode)
        {
            return (this as ArrayList).Add(aNode);
        }

        public int Add(AlfaDataNetNodeArray anArray)
        {
            int i = 0;
            for (int j = 0; j < anArray.Count; j++)
            {
                i = Add(anArray[j]);
            }
            return i;
        }

        public override string ToString()
        {
            // Joins the nodes' strings with single spaces, with no leading or trailing space; an
            // empty array gives an empty string.
            string res = "";
            for (int i = 0; i < this.Count; i++)
            {
                if (i > 0)
                {
                    res = res + " " + this[i].ToString();
                }
                else
                {
                    res += this[i].ToString();
                }
            }
            return res;
        }

        /// <summary>
        /// Sorting nodes by class
        /// </summary>
        public void SortByClass()
        {
            // The comparer is built with true here instead of a list of column indexes.
            AlfaDataNetNodeComparer comparer = new AlfaDataNetNodeComparer(true);
            (this as ArrayList).Sort(comparer);
        }

        /// <summary>
        /// Sorting nodes by indexes. Every index is a column number.
        /// </summary>
        /// <param name="sortIndexes">Columns indexes.</param>
        public void Sort(AlfaIntArray sortIndexes)
        {
            AlfaDataNetNodeComparer comparer = new AlfaDataNetNodeComparer(sortIndexes);
            (this as ArrayList).Sort(comparer);
        }

        /// <summary>
        /// Sorting nodes by index. Index is a column number.
        /// </summary>
        /// <param name="index">Index of column.</param>
        public void Sort(int index)
        {
            // Wraps the single column index in a list so it uses the same comparer as the
            // multi-column sort.
            AlfaIntArray sortIndexes = new AlfaIntArray() { index };
            AlfaDataNetNodeComparer comparer = new AlfaDataNetNodeComparer(sortIndexes);
            (this as ArrayList).Sort(comparer);
        }

        public void RemoveIfClass(int aClassId)
        {
            // Walks backward, so RemoveAt shifts only elements that have already been checked.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].Reference.ClassId == aClassId)
                {
                    this.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Keeps only nodes of the given class id; it also walks backward for the same reason.
        /// </summary>
        public void RemoveIfNotClass(int aClassId)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].Reference.ClassId != aClassId)
                {
                    this.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// References come back in the same order as the nodes.
        /// </summary>
        public AlfaRefArray GetReferences()
        {
            AlfaRefArray res = new AlfaRefArray();
            for (int i = 0; i < this.Count; i++)
            {
                res.Add(this[i].Reference);
            }
            return res;
        }

        /// <summary>
        /// Search the node by reference. The method returs null if the node is not found
        /// </summary>
        public AlfaDataNetNode FindNode(AlfaReference aRef)
        {
            // Linear search that returns the first match; Equals is called on aRef, so aRef must
            // not be null.
            for (int i = 0; i < this.Count; i++)
            {
                if (aRef.Equals(this[i].Reference))
                {
                    return this[i];
                }
            }
            return null;
        }
    }
}
