using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One row of an AlfaDataSet: the cell values, the object the row stands for, optional
    /// per-cell display infos and, in a tree, the child rows below it.
    /// </summary>
    public partial class AlfaDataSetRow
    {
        AlfaValArray values;
        AlfaReference reference = new AlfaReference();
        AlfaDataSetCellInfoArray cells = new AlfaDataSetCellInfoArray();
        AlfaDataSetRowArray rows;
        bool bHasChildren;

        /// <summary>Categories the row belongs to (for example "EDIT"); null until one is added.</summary>
        public List<string> _categories;

        public AlfaDataSetRow()
        {
            values = new AlfaValArray();
        }

        /// <summary>
        /// aSize is only the initial capacity of the values; the caller adds them.
        /// </summary>
        public AlfaDataSetRow(int aSize)
        {
            values = new AlfaValArray(aSize);
        }

        public AlfaDataSetRow(AlfaReference aRef) : this()
        {
            reference = aRef ?? new AlfaReference();
        }

        #region Properties

        public AlfaValArray Values => values;

        public AlfaValue this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        /// <summary>The object the row stands for; an empty reference, never null, when unset.</summary>
        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value ?? new AlfaReference(); }
        }

        public string RefStr => reference.ToString();

        public object Tag { get; set; }
        public object UserData { get; set; }

        public AlfaDataSetCellInfoArray Cells => cells;

        /// <summary>The child rows; null until a child is added.</summary>
        public AlfaDataSetRowArray Rows => rows;

        public AlfaDataSetRow Parent { get; set; }

        /// <summary>Depth in the tree; 0 for a root row.</summary>
        public int Level { get; set; }

        /// <summary>
        /// True once a child is added; it can also be set for rows whose children are loaded
        /// later.
        /// </summary>
        public bool HasChildren
        {
            get { return bHasChildren; }
            set { bHasChildren = value; }
        }

        public bool IsSelected { get; set; }
        public bool IsExpanded { get; set; }
        public bool Changed { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public bool IsSelectable { get; set; } = true;
        public bool CanEditInstance { get; set; } = true;
        public bool CanNavigate { get; set; } = true;
        public bool HasHierarchicalSubLevels { get; set; }

        public string Category { get; set; } = "";
        public int Stereotype { get; set; }
        public int Mandates { get; set; }
        public int Height { get; set; } = 1;
        public int RowID { get; set; }
        public int ParentRowId { get; set; } = AlfaDataSet.RootLevelParentRowID;
        public AppError Status { get; set; }

        public AlfaDataSetRowInfo RowInfo { get; set; }

        public int DataQualityScore { get; set; }
        public string DataQualityMaxSeverity { get; set; } = "";
        public AlfaCore.DataQuality.DataQuality DataQualityInfo { get; set; }

        public List<AlfaDataSetRowDynamicWebLink> DynamicWebLinks { get; set; }

        #endregion

        #region Categories

        /// <summary>Adds aCategory once; adding it again does nothing.</summary>
        public void AddCategory(string aCategory)
        {
            if (_categories == null)
                _categories = new List<string>();
            if (!_categories.Contains(aCategory))
                _categories.Add(aCategory);
        }

        #endregion

        #region Cell infos

        /// <summary>The cell info of column iCol, or null when the cell has none.</summary>
        public AlfaDataSetCellInfo GetCellInfo(int iCol)
        {
            return cells[iCol];
        }

        public AlfaDataSetCellInfo GetOrCreateCellInfo(int iCol)
        {
            return cells[iCol] ?? CreateCellInfo(iCol);
        }

        /// <summary>The cell info of column iCol; a missing one is created read-only or not as bReadOnly says.</summary>
        public AlfaDataSetCellInfo GetOrCreateCellInfo(int iCol, bool bReadOnly)
        {
            return cells[iCol] ?? CreateCellInfo(iCol, bReadOnly);
        }

        /// <summary>
        /// The CreateCellInfo overloads replace any cell info the column already has.
        /// </summary>
        public AlfaDataSetCellInfo CreateCellInfo(int iCol)
        {
            return AddCellInfo(new AlfaDataSetCellInfo(iCol));
        }

        public AlfaDataSetCellInfo CreateCellInfo(int iCol, bool bReadOnly)
        {
            return AddCellInfo(new AlfaDataSetCellInfo(iCol, bReadOnly));
        }

        public AlfaDataSetCellInfo CreateCellInfo(int iCol, AlfaDataSet aRange)
        {
            return AddCellInfo(new AlfaDataSetCellInfo(iCol, aRange));
        }

        public AlfaDataSetCellInfo CreateCellInfo(int iCol, Color aFgColor)
        {
            return AddCellInfo(new AlfaDataSetCellInfo(iCol, aFgColor));
        }

        public AlfaDataSetCellInfo CreateCellInfo(int iCol, Color aFgColor, Color aBgColor)
        {
            return AddCellInfo(new AlfaDataSetCellInfo(iCol, aFgColor, aBgColor));
        }

        public AlfaDataSetCellInfo CreateCellInfo(int iCol, Color aFgColor, Color aBgColor, Font aFont)
        {
            return AddCellInfo(new AlfaDataSetCellInfo(iCol, aFgColor, aBgColor, aFont));
        }

        public AlfaDataSetCellInfo CreateCellInfo(AlfaDataSetCellInfo anInfo)
        {
            return AddCellInfo(new AlfaDataSetCellInfo(anInfo));
        }

        AlfaDataSetCellInfo AddCellInfo(AlfaDataSetCellInfo anInfo)
        {
            cells.Add(anInfo);
            return anInfo;
        }

        public void RemoveCellInfo(int iCol)
        {
            cells.Remove(iCol);
        }

        /// <summary>
        /// The references shown in cell iCol: those held by its value, or else the reference
        /// of its cell info.
        /// </summary>
        public AlfaRefArray GetCellReferences(int iCol)
        {
            AlfaRefArray res = new AlfaRefArray();
            if (iCol >= 0 && iCol < values.Count && values[iCol] != null)
            {
                AlfaRefArray refs = values[iCol].GetReferences();
                if (refs != null)
                {
                    foreach (AlfaReference r in refs)
                        res.Add(r);
                }
            }
            if (res.Count == 0)
            {
                AlfaDataSetCellInfo ci = cells[iCol];
                if (ci != null && !AlfaReference.IsNullOrEmpty(ci.Reference))
                    res.Add(ci.Reference);
            }
            return res;
        }

        #endregion

        #region Typed value access

        AlfaValue ValueAt(int iCol)
        {
            if (iCol < 0 || iCol >= values.Count)
                return null;
            return values[iCol];
        }

        /// <summary>The text of cell iCol; an empty string when the column is out of range.</summary>
        public string GetString(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            return v == null ? "" : v.ToString();
        }

        /// <summary>0 for an undefined cell or a text that is not a number.</summary>
        public int GetInt(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaIntValue iv)
                return iv.Datum;
            if (v is AlfaRealValue rv)
                return Convert.ToInt32(rv.Datum);
            if (v is AlfaBoolValue bv)
                return bv.Datum ? 1 : 0;
            if (v != null && v.Defined() && int.TryParse(v.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int res))
                return res;
            return 0;
        }

        public double GetReal(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaRealValue rv)
                return rv.Datum;
            if (v is AlfaIntValue iv)
                return iv.Datum;
            if (v != null && v.Defined() && double.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double res))
                return res;
            return 0;
        }

        /// <summary>Like GetReal, but also accepts texts in the current culture; 0 on failure.</summary>
        public double GetValueAsDoubleSafe(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaRealValue || v is AlfaIntValue)
                return GetReal(iCol);
            string s = v?.ToString();
            if (string.IsNullOrEmpty(s))
                return 0;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double res))
                return res;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out res))
                return res;
            return 0;
        }

        /// <summary>DateTime.MinValue when the cell holds no date.</summary>
        public DateTime GetDate(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaDateTimeValue dv)
                return dv.Datum;
            if (v != null && v.Defined() && DateTime.TryParse(v.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime res))
                return res;
            return DateTime.MinValue;
        }

        /// <summary>null for an undefined cell.</summary>
        public bool? GetNullableBool(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v == null || !v.Defined())
                return null;
            if (v is AlfaBoolValue bv)
                return bv.Datum;
            if (v is AlfaIntValue iv)
                return iv.Datum != 0;
            if (bool.TryParse(v.ToString(), out bool res))
                return res;
            return null;
        }

        /// <summary>The cell text parsed as TEnum (case-insensitive), or defaultVal.</summary>
        public TEnum GetEnum<TEnum>(int iCol, TEnum defaultVal) where TEnum : struct
        {
            AlfaValue v = ValueAt(iCol);
            if (v == null || !v.Defined())
                return defaultVal;
            if (v is AlfaIntValue iv && typeof(TEnum).IsEnum)
                return (TEnum)Enum.ToObject(typeof(TEnum), iv.Datum);
            if (Enum.TryParse(v.ToString(), true, out TEnum res))
                return res;
            return defaultVal;
        }

        /// <summary>
        /// The reference in cell iCol: the value's reference for reference cells, otherwise the
        /// cell text read as a reference string; the empty reference for an empty cell (the callers
        /// test IsEmpty).
        /// </summary>
        public AlfaReference GetReference(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v == null || !v.Defined())
                return AlfaReference.Empty;
            if (v is AlfaRefValue rv)
                return rv.Datum;
            if (v is AlfaRefImageValue riv)
                return riv.Datum;
            string s = v.ToString();
            return string.IsNullOrEmpty(s) ? AlfaReference.Empty : new AlfaReference(s);
        }

        public AlfaRefImage GetRefImageValue(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaRefImageValue riv)
                return riv.Datum;
            AlfaReference r = GetReference(iCol);
            return AlfaReference.IsNullOrEmpty(r) ? null : new AlfaRefImage(r);
        }

        public AlfaStrArray GetStrArray(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaStrCValue sv)
                return sv.Datum;
            return v == null ? new AlfaStrArray() : v.ToStringArray();
        }

        public AlfaIntArray GetIntArray(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaIntCValue iv)
                return iv.Datum;
            AlfaIntArray res = new AlfaIntArray();
            if (v != null && v.Defined())
                res.Add(GetInt(iCol));
            return res;
        }

        public AlfaRealArray GetRealArray(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaRealCValue rv)
                return rv.Datum;
            AlfaRealArray res = new AlfaRealArray();
            if (v != null && v.Defined())
                res.Add(GetReal(iCol));
            return res;
        }

        /// <summary>An empty (undefined) reference array gives an empty array, never null.</summary>
        public AlfaRefArray GetRefArray(int iCol)
        {
            AlfaValue v = ValueAt(iCol);
            if (v is AlfaRefCValue rv && rv.Datum != null)
                return rv.Datum;
            AlfaRefArray res = new AlfaRefArray();
            if (v != null)
            {
                AlfaRefArray refs = v.GetReferences();
                if (refs != null)
                {
                    foreach (AlfaReference r in refs)
                        res.Add(r);
                }
            }
            return res;
        }

        /// <summary>The numeric value of iCol in this row and all its descendants.</summary>
        public double GetColumnSum(int iCol)
        {
            double sum = GetReal(iCol);
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    sum += rows[i].GetColumnSum(iCol);
            }
            return sum;
        }

        /// <summary>Writes the sum of the columns aColIndexes into column aSumColIndex.</summary>
        public void CreateRowSum(AlfaIntArray aColIndexes, int aSumColIndex)
        {
            double sum = 0;
            for (int i = 0; i < aColIndexes.Count; i++)
                sum += GetReal(aColIndexes[i]);
            AlfaValue target = ValueAt(aSumColIndex);
            if (target != null)
                target.Set(sum);
        }

        #endregion

        #region Images

        /// <summary>All cell texts joined by aSep.</summary>
        public string GetImage(string aSep)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Count; i++)
            {
                if (i > 0)
                    sb.Append(aSep);
                sb.Append(values[i] == null ? "" : values[i].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// The texts of the cells of the given columns joined by aSep (a look-ahead list's columns),
        /// translated when bGetTranslated is set; an index outside the row gives an empty text.
        /// </summary>
        public string GetImage(List<int> aColIndexes, string aSep, bool bGetTranslated)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < aColIndexes.Count; i++)
            {
                if (i > 0)
                    sb.Append(aSep);
                int col = aColIndexes[i];
                AlfaValue val = (col >= 0 && col < values.Count) ? values[col] : null;
                if (val != null)
                    sb.Append(bGetTranslated ? val.ToTranslatedString() : val.ToString());
            }
            return sb.ToString();
        }

        /// <summary>The row's reference with GetImage(aSep) as its text.</summary>
        public AlfaRefImage GetRefImage(string aSep)
        {
            AlfaRefImage res = new AlfaRefImage(reference);
            res.Image = GetImage(aSep);
            return res;
        }

        /// <summary>The first cell's text, translated when bGetTranslated is set.</summary>
        public string Image(bool bGetTranslated)
        {
            if (values.Count == 0 || values[0] == null)
                return "";
            return bGetTranslated ? values[0].ToTranslatedString() : values[0].ToString();
        }

        public string Image(AlfaIntArray aCols, bool bGetTranslated)
        {
            return Image(aCols, " ", bGetTranslated);
        }

        /// <summary>The texts of the columns aCols joined by aSep; empty cells are left out.</summary>
        public string Image(AlfaIntArray aCols, string aSep, bool bGetTranslated)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < aCols.Count; i++)
            {
                AlfaValue v = ValueAt(aCols[i]);
                if (v == null)
                    continue;
                string s = bGetTranslated ? v.ToTranslatedString() : v.ToString();
                if (string.IsNullOrEmpty(s))
                    continue;
                if (sb.Length > 0)
                    sb.Append(aSep);
                sb.Append(s);
            }
            return sb.ToString();
        }

        #endregion

        #region Tree

        /// <summary>
        /// A new child row with this row's number of columns, each an empty value of the same
        /// type.
        /// </summary>
        public AlfaDataSetRow CreateSubRow()
        {
            AlfaDataSetRow row = new AlfaDataSetRow(values.Count);
            for (int i = 0; i < values.Count; i++)
                row.values.Add(values[i] == null ? null : AlfaValue.MakeValue(values[i].Type));
            AddRow(row);
            return row;
        }

        public void AddRow(AlfaDataSetRow aRow)
        {
            AddRow(aRow, true);
        }

        /// <summary>
        /// Appends aRow as the last child. With bExpand the parent is expanded, so the child is
        /// visible.
        /// </summary>
        public void AddRow(AlfaDataSetRow aRow, bool bExpand)
        {
            if (rows == null)
                rows = new AlfaDataSetRowArray();
            rows.Add(aRow);
            aRow.Parent = this;
            aRow.SetLevel(Level + 1);
            bHasChildren = true;
            if (bExpand)
                IsExpanded = true;
        }

        void SetLevel(int aLevel)
        {
            Level = aLevel;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].SetLevel(aLevel + 1);
            }
        }

        /// <summary>
        /// A copy of the values (each value copied), the reference, the flags and the cell infos.
        /// With bDeep the child rows are copied too; otherwise the copy has none.
        /// </summary>
        public AlfaDataSetRow CreateCopy(bool bDeep)
        {
            AlfaDataSetRow row = new AlfaDataSetRow(values.Count);
            for (int i = 0; i < values.Count; i++)
                row.values.Add(values[i]?.GetCopy());
            row.reference = reference;
            row.cells = cells.CreateCopy();
            row.Tag = Tag;
            row.UserData = UserData;
            row.Level = Level;
            row.IsSelected = IsSelected;
            row.Changed = Changed;
            row.IsEnabled = IsEnabled;
            row.IsReadOnly = IsReadOnly;
            row.IsSelectable = IsSelectable;
            row.CanEditInstance = CanEditInstance;
            row.CanNavigate = CanNavigate;
            row.HasHierarchicalSubLevels = HasHierarchicalSubLevels;
            row.Category = Category;
            row.Stereotype = Stereotype;
            row.Mandates = Mandates;
            row.Height = Height;
            row.Status = Status;
            row.RowInfo = RowInfo == null ? null : new AlfaDataSetRowInfo(RowInfo);
            row.DataQualityScore = DataQualityScore;
            row.DataQualityMaxSeverity = DataQualityMaxSeverity;
            row.DataQualityInfo = DataQualityInfo;
            row._categories = _categories == null ? null : new List<string>(_categories);
            row.DynamicWebLinks = DynamicWebLinks == null ? null : new List<AlfaDataSetRowDynamicWebLink>(DynamicWebLinks);
            if (bDeep && rows != null)
            {
                row.IsExpanded = IsExpanded;
                for (int i = 0; i < rows.Count; i++)
                    row.AddRow(rows[i].CreateCopy(true), false);
            }
            return row;
        }

        /// <summary>Adds this row and all its descendants, depth-first in pre-order, to aRows.</summary>
        public void GetAllChildRows(AlfaDataSetRowArray aRows)
        {
            aRows.Add(this);
            if (rows == null)
                return;
            for (int i = 0; i < rows.Count; i++)
                rows[i].GetAllChildRows(aRows);
        }

        /// <summary>Adds the ancestors of this row, nearest first, to aRows.</summary>
        public void GetAllParentRows(AlfaDataSetRowArray aRows)
        {
            for (AlfaDataSetRow p = Parent; p != null; p = p.Parent)
                aRows.Add(p);
        }

        /// <summary>
        /// Adds the descendants that are visible while this row is expanded: each child, and
        /// below it its own visible rows when it is expanded too.
        /// </summary>
        public void GetVisibleRows(AlfaDataSetRowArray aRows)
        {
            if (rows == null || !IsExpanded)
                return;
            for (int i = 0; i < rows.Count; i++)
            {
                aRows.Add(rows[i]);
                rows[i].GetVisibleRows(aRows);
            }
        }

        public int GetVisibleRowsCount()
        {
            if (rows == null || !IsExpanded)
                return 0;
            int count = rows.Count;
            for (int i = 0; i < rows.Count; i++)
                count += rows[i].GetVisibleRowsCount();
            return count;
        }

        /// <summary>This row and all its descendants.</summary>
        public int GetRowsCount()
        {
            int count = 1;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    count += rows[i].GetRowsCount();
            }
            return count;
        }

        /// <summary>Levels below this row: 0 for a row without children.</summary>
        public int GetDepth()
        {
            int depth = 0;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    depth = Math.Max(depth, rows[i].GetDepth() + 1);
            }
            return depth;
        }

        /// <summary>
        /// Gives this row aLevel and its descendants the following levels; returns the deepest
        /// level set.
        /// </summary>
        public int EnumerateLevels(int aLevel)
        {
            Level = aLevel;
            int max = aLevel;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    max = Math.Max(max, rows[i].EnumerateLevels(aLevel + 1));
            }
            return max;
        }

        /// <summary>
        /// Numbers this row and its descendants in pre-order from startId on and links each
        /// child to its parent's id; totalRowsCount grows by the rows numbered.
        /// </summary>
        public void GenerateRowID(ref int startId, ref int totalRowsCount)
        {
            RowID = startId++;
            totalRowsCount++;
            if (Parent == null)
                ParentRowId = AlfaDataSet.RootLevelParentRowID;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    rows[i].ParentRowId = RowID;
                    rows[i].GenerateRowID(ref startId, ref totalRowsCount);
                }
            }
        }

        public void Expand()
        {
            if (bHasChildren || (rows != null && rows.Count > 0))
                IsExpanded = true;
        }

        public void Collapse()
        {
            IsExpanded = false;
        }

        /// <summary>Collapses this row and every descendant.</summary>
        public void CollapseDeep()
        {
            IsExpanded = false;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    rows[i].CollapseDeep();
            }
        }

        /// <summary>This row, or the first descendant, whose RowID is aRowId.</summary>
        public AlfaDataSetRow GetRowById(int aRowId)
        {
            if (RowID == aRowId)
                return this;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    AlfaDataSetRow row = rows[i].GetRowById(aRowId);
                    if (row != null)
                        return row;
                }
            }
            return null;
        }

        /// <summary>This row, or the first descendant, whose reference equals aRef.</summary>
        public AlfaDataSetRow GetRowByRef(AlfaReference aRef)
        {
            if (reference.Equals(aRef))
                return this;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    AlfaDataSetRow row = rows[i].GetRowByRef(aRef);
                    if (row != null)
                        return row;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the descendants whose cells are all empty and that have no children left.
        /// </summary>
        public void RemoveEmptyRows()
        {
            if (rows == null)
                return;
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                AlfaDataSetRow row = rows[i];
                row.RemoveEmptyRows();
                if ((row.rows == null || row.rows.Count == 0) && row.IsEmpty())
                    rows.RemoveAt(i);
            }
            bHasChildren = rows.Count > 0;
        }

        bool IsEmpty()
        {
            for (int i = 0; i < values.Count; i++)
            {
                if (!AlfaValue.IsNullOrEmpty(values[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Orders the root-level children by getOrderNumber (keeping the others behind them), and
        /// so on down the tree.
        /// </summary>
        public void ReorderRows(Func<AlfaDataSetRow, int> getOrderNumber)
        {
            if (rows == null || rows.Count == 0)
                return;
            List<AlfaDataSetRow> sorted = new List<AlfaDataSetRow>(rows);
            sorted.Sort((a, b) => getOrderNumber(a).CompareTo(getOrderNumber(b)));
            rows.Clear();
            foreach (AlfaDataSetRow row in sorted)
            {
                rows.Add(row);
                row.ReorderRows(getOrderNumber);
            }
        }

        /// <summary>Approximate bytes held by the values of this row and its descendants.</summary>
        public int GetMemorySize()
        {
            int size = 0;
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] != null)
                    size += values[i].GetMemorySize();
            }
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                    size += rows[i].GetMemorySize();
            }
            return size;
        }

        #endregion

        #region Buffer

        /// <summary>
        /// Writes the row and, after it, its child rows. GetFromBuffer reads the same order.
        /// </summary>
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            bool hasRef = !AlfaReference.IsNullOrEmpty(reference);
            aBuffer.Put(hasRef);
            if (hasRef)
                reference.PutIntoBuffer(aBuffer);
            values.PutIntoBuffer(aBuffer);

            aBuffer.Put(Level);
            aBuffer.Put(RowID);
            aBuffer.Put(ParentRowId);
            aBuffer.Put(IsSelected);
            aBuffer.Put(IsExpanded);
            aBuffer.Put(bHasChildren);
            aBuffer.Put(Changed);
            aBuffer.Put(IsEnabled);
            aBuffer.Put(IsReadOnly);
            aBuffer.Put(IsSelectable);
            aBuffer.Put(CanEditInstance);
            aBuffer.Put(CanNavigate);
            aBuffer.Put(HasHierarchicalSubLevels);
            aBuffer.Put(Category ?? "");
            aBuffer.Put(Stereotype);
            aBuffer.Put(Mandates);
            aBuffer.Put(Height);
            aBuffer.Put((int)Status);
            aBuffer.Put(DataQualityScore);
            aBuffer.Put(DataQualityMaxSeverity ?? "");

            aBuffer.Put(RowInfo != null);
            if (RowInfo != null)
                RowInfo.PutIntoBuffer(aBuffer);

            aBuffer.Put(cells.Count);
            foreach (AlfaDataSetCellInfo ci in cells)
                ci.PutIntoBuffer(aBuffer);

            int catCount = _categories == null ? -1 : _categories.Count;
            aBuffer.Put(catCount);
            for (int i = 0; i < catCount; i++)
                aBuffer.Put(_categories[i]);

            int linkCount = DynamicWebLinks == null ? -1 : DynamicWebLinks.Count;
            aBuffer.Put(linkCount);
            for (int i = 0; i < linkCount; i++)
                DynamicWebLinks[i].PutIntoBuffer(aBuffer);

            int childCount = rows == null ? -1 : rows.Count;
            aBuffer.Put(childCount);
            for (int i = 0; i < childCount; i++)
                rows[i].PutIntoBuffer(aBuffer);
        }

        public void GetFromBuffer(AlfaBuffer aBuffer, byte aStreamVersion)
        {
            if (aBuffer.GetBoolean())
            {
                reference = new AlfaReference();
                reference.GetFromBuffer(aBuffer);
            }
            else
            {
                reference = new AlfaReference();
            }
            values = new AlfaValArray();
            values.GetFromBuffer(aBuffer);

            Level = aBuffer.GetInt();
            RowID = aBuffer.GetInt();
            ParentRowId = aBuffer.GetInt();
            IsSelected = aBuffer.GetBoolean();
            IsExpanded = aBuffer.GetBoolean();
            bHasChildren = aBuffer.GetBoolean();
            Changed = aBuffer.GetBoolean();
            IsEnabled = aBuffer.GetBoolean();
            IsReadOnly = aBuffer.GetBoolean();
            IsSelectable = aBuffer.GetBoolean();
            CanEditInstance = aBuffer.GetBoolean();
            CanNavigate = aBuffer.GetBoolean();
            HasHierarchicalSubLevels = aBuffer.GetBoolean();
            Category = aBuffer.GetString();
            Stereotype = aBuffer.GetInt();
            Mandates = aBuffer.GetInt();
            Height = aBuffer.GetInt();
            Status = (AppError)aBuffer.GetInt();
            DataQualityScore = aBuffer.GetInt();
            DataQualityMaxSeverity = aBuffer.GetString();

            if (aBuffer.GetBoolean())
            {
                RowInfo = new AlfaDataSetRowInfo();
                RowInfo.GetFromBuffer(aBuffer, aStreamVersion);
            }
            else
            {
                RowInfo = null;
            }

            cells = new AlfaDataSetCellInfoArray();
            int cellCount = aBuffer.GetInt();
            for (int i = 0; i < cellCount; i++)
            {
                AlfaDataSetCellInfo ci = new AlfaDataSetCellInfo();
                ci.GetFromBuffer(aBuffer, aStreamVersion);
                cells.Add(ci);
            }

            int catCount = aBuffer.GetInt();
            _categories = catCount < 0 ? null : new List<string>(catCount);
            for (int i = 0; i < catCount; i++)
                _categories.Add(aBuffer.GetString());

            int linkCount = aBuffer.GetInt();
            DynamicWebLinks = linkCount < 0 ? null : new List<AlfaDataSetRowDynamicWebLink>(linkCount);
            for (int i = 0; i < linkCount; i++)
            {
                AlfaDataSetRowDynamicWebLink link = new AlfaDataSetRowDynamicWebLink();
                link.GetFromBuffer(aBuffer);
                DynamicWebLinks.Add(link);
            }

            int childCount = aBuffer.GetInt();
            rows = childCount < 0 ? null : new AlfaDataSetRowArray(childCount);
            for (int i = 0; i < childCount; i++)
            {
                AlfaDataSetRow child = new AlfaDataSetRow();
                child.GetFromBuffer(aBuffer, aStreamVersion);
                child.Parent = this;
                rows.Add(child);
            }
        }

        #endregion
    }
}
