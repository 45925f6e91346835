/*
 * Keeps at most one AlfaDataSetCellInfo per column index in a dictionary. Add and Remove(info) key
 * each info by its Col, and lookups return null for a column with no entry.
 */
using System.Collections.Generic;

namespace AlfaCore
{
    public class AlfaDataSetCellInfoArray : IEnumerable<AlfaDataSetCellInfo>
    {

        Dictionary<int, AlfaDataSetCellInfo> _cells = new Dictionary<int, AlfaDataSetCellInfo>();

        public AlfaDataSetCellInfoArray()
        {

        }

        public AlfaDataSetCellInfoArray(int aSize)
        {
            _cells = new Dictionary<int, AlfaDataSetCellInfo>(aSize);
        }

        public void Clear()
        {
            _cells.Clear();
        }

        public int Count => _cells.Count;

        public AlfaDataSetCellInfo this[int colIndex]
        {
            get
            {
                if (_cells.TryGetValue(colIndex, out AlfaDataSetCellInfo cellInfo))
                {
                    return cellInfo;
                }
                return null;
            }

            // The setter can store an info under a key that differs from its Col. Remove(info),
            // AdaptKeysAfterRemoveColumn and CreateCopy all go by Col instead.
            set
            {
                _cells[colIndex] = value;
            }
        }

        /// <summary>
        /// An info whose Col is already present replaces the old entry without changing Count.
        /// Example: adding Col 5 and then Col 2 returns 0 and then 1, and adding another Col 5
        /// afterwards returns 1 again.
        /// </summary>
        public int Add(AlfaDataSetCellInfo aCellInfo)
        {
            _cells[aCellInfo.Col] = aCellInfo;
            return _cells.Count - 1;
        }


        public IEnumerator<AlfaDataSetCellInfo> GetEnumerator()
        {
            return _cells.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _cells.Values.GetEnumerator();
        }

        public void Remove(int colIndex)
        {
            if (_cells.ContainsKey(colIndex))
            {
                _cells.Remove(colIndex);
            }
        }

        public void Remove(AlfaDataSetCellInfo aCellInfo)
        {
            if (_cells.ContainsKey(aCellInfo.Col))
            {
                _cells.Remove(aCellInfo.Col);
            }
        }

        /// <summary>
        /// After removing a column, we must fix the keys of the remaining columns
        /// </summary>
        public void AdaptKeysAfterRemoveColumn()
        {
            // Rebuilds the dictionary by re-adding each info under its current Col, so callers
            // must update the Col values first. Infos that share a Col collapse to the last one
            // enumerated.
            AlfaDataSetCellInfoArray newCells = new AlfaDataSetCellInfoArray();
            var enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                var col = enumerator.Current;
                newCells.Add (col);
            }
            _cells = newCells._cells;
        }

        public AlfaDataSetCellInfoArray CreateCopy()
        {
            // The new array holds the same info objects, re-keyed by Col, so a change to an info
            // shows in both arrays.
            AlfaDataSetCellInfoArray copyArray = new AlfaDataSetCellInfoArray(this.Count);
            foreach (var cell in _cells.Values)
            {
                copyArray.Add(cell);
            }
            return copyArray;
        }
    }

}
