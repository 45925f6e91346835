// Part of the FlexCel stand-in (not served by NuGet): what XlsFile keeps of one sheet until NPOI writes it.
using System.Collections.Generic;
using FlexCel.Core;

namespace FlexCel.XlsAdapter
{
    internal class XlsSheetData
    {
        internal class Cell
        {
            public object Value;
            public int Xf = -1;
        }

        internal class ColInfo
        {
            public int Width = -1;
            public bool Hidden;
            public int Xf = -1;
        }

        internal class RowInfo
        {
            public int Height = -1;
            public int OutlineLevel;
        }

        internal class Picture
        {
            public byte[] Png;
            public TClientAnchor Anchor;
        }

        internal class Validation
        {
            public TXlsCellRange Range;
            public TDataValidationInfo Info;
        }

        internal class Link
        {
            public TXlsCellRange Range;
            public THyperLink HyperLink;
        }

        /// <summary>Cells by row, then by column (both 1-based).</summary>
        public readonly SortedDictionary<int, SortedDictionary<int, Cell>> Rows = new SortedDictionary<int, SortedDictionary<int, Cell>>();
        public readonly Dictionary<int, ColInfo> Cols = new Dictionary<int, ColInfo>();
        public readonly Dictionary<int, RowInfo> RowInfos = new Dictionary<int, RowInfo>();
        public readonly List<TXlsCellRange> Merges = new List<TXlsCellRange>();
        public readonly List<Validation> Validations = new List<Validation>();
        public readonly List<Link> Links = new List<Link>();
        public readonly List<Picture> Pictures = new List<Picture>();

        public string Name;
        public TXlsSheetVisible Visible = TXlsSheetVisible.Visible;
        public TXlsCellRange AutoFilter;
        public bool SummaryRowsBelowDetail = true;
        public string ProtectionPassword;
        public TSheetProtectionOptions ProtectionOptions;

        public XlsSheetData(string aName)
        {
            Name = aName;
        }

        public Cell GetCell(int aRow, int aCol, bool aCreate)
        {
            SortedDictionary<int, Cell> row;
            if (!Rows.TryGetValue(aRow, out row))
            {
                if (!aCreate)
                    return null;
                row = new SortedDictionary<int, Cell>();
                Rows[aRow] = row;
            }
            Cell cell;
            if (!row.TryGetValue(aCol, out cell) && aCreate)
            {
                cell = new Cell();
                row[aCol] = cell;
            }
            return cell;
        }

        public ColInfo GetCol(int aCol, bool aCreate)
        {
            ColInfo info;
            if (!Cols.TryGetValue(aCol, out info) && aCreate)
            {
                info = new ColInfo();
                Cols[aCol] = info;
            }
            return info;
        }

        public RowInfo GetRowInfo(int aRow, bool aCreate)
        {
            RowInfo info;
            if (!RowInfos.TryGetValue(aRow, out info) && aCreate)
            {
                info = new RowInfo();
                RowInfos[aRow] = info;
            }
            return info;
        }

        /// <summary>The last row that holds a cell, 0 when there is none.</summary>
        public int LastRow
        {
            get
            {
                int last = 0;
                foreach (KeyValuePair<int, SortedDictionary<int, Cell>> r in Rows)
                {
                    if (r.Value.Count > 0)
                        last = r.Key;
                }
                return last;
            }
        }

        /// <summary>The last column that holds a cell in any row, 0 when there is none.</summary>
        public int LastCol
        {
            get
            {
                int last = 0;
                foreach (SortedDictionary<int, Cell> r in Rows.Values)
                {
                    foreach (int c in r.Keys)
                    {
                        if (c > last)
                            last = c;
                    }
                }
                return last;
            }
        }

        public int LastColInRow(int aRow)
        {
            SortedDictionary<int, Cell> row;
            int last = 0;
            if (Rows.TryGetValue(aRow, out row))
            {
                foreach (int c in row.Keys)
                    last = c;
            }
            return last;
        }

        /// <summary>Removes rows aFirst..aLast; the rows below move up.</summary>
        public void DeleteRows(int aFirst, int aLast)
        {
            int count = aLast - aFirst + 1;
            SortedDictionary<int, SortedDictionary<int, Cell>> rows = new SortedDictionary<int, SortedDictionary<int, Cell>>();
            foreach (KeyValuePair<int, SortedDictionary<int, Cell>> r in Rows)
            {
                if (r.Key < aFirst)
                    rows[r.Key] = r.Value;
                else if (r.Key > aLast)
                    rows[r.Key - count] = r.Value;
            }
            Rows.Clear();
            foreach (KeyValuePair<int, SortedDictionary<int, Cell>> r in rows)
                Rows[r.Key] = r.Value;

            Dictionary<int, RowInfo> infos = new Dictionary<int, RowInfo>();
            foreach (KeyValuePair<int, RowInfo> r in RowInfos)
            {
                if (r.Key < aFirst)
                    infos[r.Key] = r.Value;
                else if (r.Key > aLast)
                    infos[r.Key - count] = r.Value;
            }
            RowInfos.Clear();
            foreach (KeyValuePair<int, RowInfo> r in infos)
                RowInfos[r.Key] = r.Value;

            ShiftRanges(Merges, x => x, (x, r) => r, aFirst, aLast);
            ShiftRanges(Validations, v => v.Range, (v, r) => { v.Range = r; return v; }, aFirst, aLast);
            ShiftRanges(Links, l => l.Range, (l, r) => { l.Range = r; return l; }, aFirst, aLast);
            if (AutoFilter != null)
                AutoFilter = ShiftRange(AutoFilter, aFirst, aLast);
            for (int i = Pictures.Count - 1; i >= 0; i--)
            {
                TClientAnchor a = Pictures[i].Anchor;
                if (a.Row1 > aLast)
                    a.Row1 -= count;
                else if (a.Row1 >= aFirst)
                    Pictures.RemoveAt(i);
            }
        }

        private static void ShiftRanges<T>(List<T> aList, System.Func<T, TXlsCellRange> aGet,
            System.Func<T, TXlsCellRange, T> aSet, int aFirst, int aLast)
        {
            for (int i = aList.Count - 1; i >= 0; i--)
            {
                TXlsCellRange r = ShiftRange(aGet(aList[i]), aFirst, aLast);
                if (r == null)
                    aList.RemoveAt(i);
                else
                    aList[i] = aSet(aList[i], r);
            }
        }

        /// <summary>The range after rows aFirst..aLast are removed; null when nothing of it is left.</summary>
        private static TXlsCellRange ShiftRange(TXlsCellRange r, int aFirst, int aLast)
        {
            int count = aLast - aFirst + 1;
            int top = r.Top, bottom = r.Bottom;
            if (top > aLast)
                return new TXlsCellRange(top - count, r.Left, bottom - count, r.Right);
            if (bottom < aFirst)
                return r;
            int removed = System.Math.Min(bottom, aLast) - System.Math.Max(top, aFirst) + 1;
            if (removed >= bottom - top + 1)
                return null;
            int newTop = top < aFirst ? top : aFirst;
            return new TXlsCellRange(newTop, r.Left, newTop + (bottom - top + 1 - removed) - 1, r.Right);
        }
    }
}
