using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The rows of a data set, or the child rows of one tree row. Built on the project's object
    /// array so that the untyped list operations (IndexOfObject, Sort with a comparer) keep
    /// working, and typed enumeration is offered on top of it.
    /// </summary>
    [Serializable]
    public partial class AlfaDataSetRowArray : AlfaObjectArray, IEnumerable<AlfaDataSetRow>
    {
        public AlfaDataSetRowArray() : base() { }

        /// <summary>
        /// aSize is only the initial capacity; the array starts empty.
        /// </summary>
        public AlfaDataSetRowArray(int aSize) : base(aSize) { }

        public AlfaDataSetRowArray(IEnumerable<AlfaDataSetRow> aRows) : base()
        {
            foreach (AlfaDataSetRow row in aRows)
                base.Add(row);
        }

        /// <summary>Sorts the rows with a typed comparer.</summary>
        public void Sort(IComparer<AlfaDataSetRow> aComparer)
        {
            base.Sort((IComparer)Comparer<AlfaDataSetRow>.Create(aComparer.Compare));
        }

        public new AlfaDataSetRow this[int index]
        {
            get { return (AlfaDataSetRow)base[index]; }
            set { base[index] = value; }
        }

        public int Add(AlfaDataSetRow aRow)
        {
            return base.Add(aRow);
        }

        /// <summary>
        /// Performs the action on each row, in order.
        /// </summary>
        public void ForEach(Action<AlfaDataSetRow> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            for (int i = 0; i < Count; i++)
                action(this[i]);
        }

        /// <summary>
        /// Appends the rows of anArray by reference; the rows are not copied.
        /// </summary>
        public void Add(AlfaDataSetRowArray anArray)
        {
            if (anArray == null)
                return;
            for (int i = 0; i < anArray.Count; i++)
                base.Add(anArray[i]);
        }

        public new IEnumerator<AlfaDataSetRow> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The first row, in this array or among their child rows (depth-first), whose reference
        /// equals aRef; null when there is none.
        /// </summary>
        public AlfaDataSetRow FindRowByReference(AlfaReference aRef)
        {
            if (aRef == null)
                return null;
            for (int i = 0; i < Count; i++)
            {
                AlfaDataSetRow row = this[i].GetRowByRef(aRef);
                if (row != null)
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Index in this array of the row whose reference equals aRef (the data set's rows by
        /// instance: AlfaDataSet.GetValueByRowRef, the panels' look-ups); child rows are not
        /// searched; -1 when there is none.
        /// </summary>
        public int IndexOf(AlfaReference aRef)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Reference != null && this[i].Reference.Equals(aRef))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Index in this array of the row with the given RowID; child rows are not searched.
        /// </summary>
        public int GetRowIndexByID(int aRowId)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].RowID == aRowId)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Takes the row with the given RowID out of this array (child rows are not searched); does
        /// nothing when no row has it.
        /// </summary>
        public void RemoveRowByID(int aRowId)
        {
            int i = GetRowIndexByID(aRowId);
            if (i != -1)
                RemoveAt(i);
        }

        /// <summary>
        /// Orders the rows by class id of their references, then by the reference text, so rows
        /// of one class become adjacent. Rows without a reference go first.
        /// </summary>
        public void SortByClass()
        {
            base.Sort(new ClassComparer());
        }

        sealed class ClassComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                AlfaDataSetRow a = (AlfaDataSetRow)x;
                AlfaDataSetRow b = (AlfaDataSetRow)y;
            bool aEmpty = AlfaReference.IsNullOrEmpty(a.Reference);
            bool bEmpty = AlfaReference.IsNullOrEmpty(b.Reference);
            if (aEmpty || bEmpty)
                return aEmpty == bEmpty ? 0 : (aEmpty ? -1 : 1);
            int res = Comparer.Default.Compare(a.Reference.ClassId, b.Reference.ClassId);
            if (res != 0)
                return res;
            return string.CompareOrdinal(a.Reference.ToString(), b.Reference.ToString());
            }
        }

        public void Sort(AlfaIntArray aSortIndexes, bool bDescending)
        {
            Sort(aSortIndexes, bDescending, false);
        }

        /// <summary>
        /// Sorts by the values of the given columns, the first index deciding first. With
        /// bIgnoreUndefined, rows whose value is undefined stay after the defined ones in both
        /// directions.
        /// </summary>
        public void Sort(AlfaIntArray aSortIndexes, bool bDescending, bool bIgnoreUndefined)
        {
            Sort(aSortIndexes, 0, Count, bDescending, bIgnoreUndefined);
        }

        public void Sort(AlfaIntArray aSortIndexes, int iStart, int iCount, bool bDescending)
        {
            Sort(aSortIndexes, iStart, iCount, bDescending, false);
        }

        public void Sort(AlfaIntArray aSortIndexes, int iStart, int iCount, bool bDescending, bool bIgnoreUndefined)
        {
            if (aSortIndexes == null || aSortIndexes.Count == 0 || iCount < 2)
                return;
            base.Sort(iStart, iCount, new RowValueComparer(aSortIndexes, bDescending, bIgnoreUndefined));
        }

        /// <summary>
        /// Sorts this array and, below each row, its child rows with the same columns.
        /// </summary>
        public void SortRecursive(AlfaIntArray aSortIndexes, bool bDescending)
        {
            Sort(aSortIndexes, bDescending, false);
            for (int i = 0; i < Count; i++)
            {
                AlfaDataSetRowArray children = this[i].Rows;
                if (children != null && children.Count > 1)
                    children.SortRecursive(aSortIndexes, bDescending);
            }
        }

        /// <summary>
        /// Reads aCount top-level rows written by AlfaDataSetRow.PutIntoBuffer, after skipping
        /// aSkip rows. Each row is added with its expanded descendants in pre-order, the way a
        /// tree data set lists its visible rows.
        /// </summary>
        public void GetRowsSegmentFromBuffer(int aCount, AlfaBuffer aBuffer, int aSkip, byte aStreamVersion)
        {
            for (int i = 0; i < aSkip; i++)
            {
                AlfaDataSetRow skipped = new AlfaDataSetRow();
                skipped.GetFromBuffer(aBuffer, aStreamVersion);
            }
            for (int i = 0; i < aCount; i++)
            {
                AlfaDataSetRow row = new AlfaDataSetRow();
                row.GetFromBuffer(aBuffer, aStreamVersion);
                base.Add(row);
                if (row.IsExpanded)
                    row.GetVisibleRows(this);
            }
        }

        internal sealed class RowValueComparer : IComparer
        {
            readonly AlfaIntArray indexes;
            readonly bool bDescending;
            readonly bool bIgnoreUndefined;

            public RowValueComparer(AlfaIntArray anIndexes, bool aDescending, bool anIgnoreUndefined)
            {
                indexes = anIndexes;
                bDescending = aDescending;
                bIgnoreUndefined = anIgnoreUndefined;
            }

            public int Compare(object x, object y)
            {
                AlfaDataSetRow a = (AlfaDataSetRow)x;
                AlfaDataSetRow b = (AlfaDataSetRow)y;
                for (int i = 0; i < indexes.Count; i++)
                {
                    int col = indexes[i];
                    AlfaValue va = col < a.Values.Count ? a.Values[col] : null;
                    AlfaValue vb = col < b.Values.Count ? b.Values[col] : null;
                    bool aDef = va != null && va.Defined();
                    bool bDef = vb != null && vb.Defined();
                    int res;
                    if (!aDef || !bDef)
                    {
                        if (aDef == bDef)
                            continue;
                        res = aDef ? -1 : 1;
                        if (bIgnoreUndefined)
                            return res;
                    }
                    else
                    {
                        res = va.CompareTo(vb);
                    }
                    if (res != 0)
                        return bDescending ? -res : res;
                }
                return 0;
            }
        }

        /// <summary>The index of the first row that matches aMatch; -1 when none does.</summary>
        public int FindIndex(Predicate<AlfaDataSetRow> aMatch)
        {
            for (int i = 0; i < Count; i++)
            {
                if (aMatch(this[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The first row of this array (child rows are not searched) that aMatch accepts; null
        /// when there is none.
        /// </summary>
        public AlfaDataSetRow Find(Predicate<AlfaDataSetRow> aMatch)
        {
            int i = FindIndex(aMatch);
            return i == -1 ? null : this[i];
        }

        /// <summary>
        /// The first row of this array (child rows are not searched) whose reference differs from
        /// aRef; null when every row holds aRef.
        /// </summary>
        public AlfaDataSetRow FindFirstNotEqualRow(AlfaReference aRef)
        {
            return Find(r => r != null && !Equals(r.Reference, aRef));
        }
    }
}
