/*
 * Turns a flat data set into a pivot data set. Source rows are disabled by content filters and
 * prefilters, sorted, and grouped into trees of row and column headers keyed by each value's text.
 * BuildTable then fills the pivot set in one of three ways. It copies enabled rows straight
 * through, copies them with repeated row values blanked, or builds one cross-tab row per leaf row
 * header, with values aggregated under string keys. Spans of row headers are kept as areas keyed
 * by start row and column. Color and picture rules then mark pivot cells and column headers, and
 * each matching rule is kept for the legend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Holds the state of one build: the definition, the source set whose rows it sorts, disables
    /// and moves cell infos out of, and the pivot set it produces. BuildTable needs DTDef and
    /// DataSet set first, and FillLegend has content only after a build in which some rule matched.
    /// </summary>
    public class AlfaDataTable
    {
        /// <summary>
        /// Definition whose row, column and data field lists drive every step; BuildTable writes
        /// PivotColIndex back into its fields.
        /// </summary>
        private DataTableDef dtDef;
        /// <summary>
        /// Source set; BuildTable sorts its rows in place and clears IsEnabled on filtered rows. In
        /// the simple and tree paths it also moves cell infos out of this set.
        /// </summary>
        private AlfaDataSet ds;
        /// <summary>
        /// Result of BuildTable, replaced with a new set on each call.
        /// </summary>
        private AlfaDataSet dsPivot;
        private int colHeaderId;

        /// <summary>
        /// Column header tree: top-level headers, each with Children for the next column field.
        /// </summary>
        private List<DTHeader> columns = new List<DTHeader>();
        /// <summary>
        /// Row header tree built the same way; its headers carry areas giving the pivot rows they
        /// span.
        /// </summary>
        private List<DTHeader> rows = new List<DTHeader>();

        /// <summary>
        /// Maps each distinct value text or data field name to a numeric id string from one shared
        /// counter, so a value and a field name with the same text share an id. Filled by
        /// CreateSourceDataSetHash and emptied at the end of BuildTable.
        /// </summary>
        private Hashtable namesHash = new Hashtable();
        /// <summary>
        /// Maps an id path such as "1_2_3" (row ids, column ids, data field id) to the DTValue that
        /// collects every source value on that path; emptied at the end of BuildTable.
        /// </summary>
        private Hashtable valuesHash = new Hashtable();

        /// <summary>
        /// Areas spanning more than one pivot row, keyed "startRow_pivotCol"; ClearTreeCells reads
        /// it to blank repeated row values.
        /// </summary>
        private Hashtable areasHash = new Hashtable();

        /// <summary>
        /// Fixed culture for parsing filter arguments and for the text compared against content
        /// filter items, so both read the same whatever the thread culture is.
        /// </summary>
        private CultureInfo enGB = new CultureInfo("en-GB");

        /// <summary>
        /// Rules that matched at least one cell or header, keyed by Guid so each appears once in
        /// the legend however many cells it marked.
        /// </summary>
        private Hashtable legendHash = new Hashtable();

        #region PROPERTIES

        public AlfaDataTable()
        {
        }

        public AlfaDataTable(DataTableDef aDef)
        {
            this.dtDef = aDef;
        }

        public DataTableDef          DTDef{get{return this.dtDef;}
                                            set{this.dtDef = value;}
                                          }
        public AlfaDataSet           DataSet{get{return this.ds;}
                                             set{this.ds = value;}
                                          }
        public AlfaDataSet           DsPivot{get{return this.dsPivot;}
                                             set{this.dsPivot = value;}
                                            }
        public int                   ColHeaderId{get{return this.colHeaderId;}
                                                 set{this.colHeaderId = value;}
                                                }
        /// <summary>
        /// Both header lists are cleared and refilled by each BuildTable.
        /// </summary>
        public List<DTHeader>        Columns{get{return this.columns;}}
        public List<DTHeader>        Rows{get{return this.rows;}}
        /// <summary>
        /// Exposes the live area table filled by BuildTable.
        /// </summary>
        public Hashtable             Areas{get{return this.areasHash;}}
        #endregion

        #region BUILD TABLE

        /// <summary>
        /// Sets this.dsPivot
        /// </summary>
        public void BuildTable()
        {
            // The steps run in a fixed order. Filters disable rows, the sort groups them, and
            // header trees and areas are built from the enabled rows. The pivot set is then filled
            // by one of three paths, and rules run last because they test values already written
            // to the pivot set.
            if (AlfaDataSet.IsNullOrEmpty(this.ds))
                throw new PrideRenException(Tr.Translate("Data set is null or empty"));
            this.dsPivot = new AlfaDataSet();
            this.dsPivot.Info = new AlfaDataSetInfo();

            int rowCount = this.dtDef.RowFields.Count;

            List<DTField> allFields = new List<DTField>();

            // Pivot positions put row fields first and data fields after them. With 2 row fields
            // and 3 data fields, the row fields get 0 and 1 and the data fields get 2, 3 and 4.
            for (int i = 0; i < rowCount; i++)
            {
                DTField rowField = this.dtDef.RowFields[i];
                rowField.PivotColIndex = i;
                allFields.Add(rowField);
            }

            for (int i = 0; i < this.dtDef.DataFields.Count; i++)
            {
                DTField dataField = this.dtDef.DataFields[i];
                dataField.PivotColIndex = rowCount + i;
                allFields.Add(dataField);
            }

            // Filtering comes before the sort and the header trees, so disabled rows never create
            // a header, count toward an area or reach the pivot set.
            this.ApplyContentFilters();
            DTRowsComparer rc = new DTRowsComparer(allFields);
            // CreateHeaderTree only ever widens an area's End with Math.Max, so rows under one
            // header must already lie together. The Start..End ranges of the areas depend on this
            // sort of the source rows.
            this.ds.Rows.Sort(rc);
            this.CreateHeaderTree(this.rows, this.dtDef.RowFields);
            this.CreateHeaderTree(this.columns, this.dtDef.ColFields);
            // Only column headers are re-sorted by each field's SortOrder; row headers keep the
            // order in which their values first occur in the sorted rows.
            this.SortColHeaders(this.columns);

            // Row-field columns are added first, so they take pivot positions 0 to
            // RowFields.Count-1 before any column header is handled.
            for (int i = 0; i < this.dtDef.RowFields.Count; i++)
            {
                DTField row = this.dtDef.RowFields[i];
                this.dsPivot.AddColumn(row.ColName, row.ValueType, false);
                row.PivotColIndex = i;
            }
            for (int i = 0; i < this.columns.Count; i++)
                this.columns[i].CreateDSColumns(this);
            // With no row fields, each enabled row becomes one pivot row of data values. With row
            // fields and only a dummy column field, each enabled row becomes one row with repeated
            // row values blanked. In every other case, rows are cross-tabulated through the id
            // hashes.
            if (!this.HasRowFields)
            {
                this.FillSimplePivotDataSet();
            }
            else if (!this.HasColFields)
            {
                this.FillTreeDataSet();
            }
            else
            {
                // The hashes must be filled before CreatePivotRows, which returns early for any
                // header whose name has no id.
                this.CreateSourceDataSetHash();
                for (int i = 0; i < this.rows.Count; i++)
                {
                    DTHeader header = this.Rows[i];
                    // Holds the values of the headers on the current path, one per row-field
                    // level. CreatePivotRows pushes on entry and pops on exit, so the array is
                    // empty again after each top-level header.
                    AlfaValArray hvals = new AlfaValArray(16);
                    this.CreatePivotRows(header, "", hvals);
                    // Each pass walks the whole pivot set again; cells already set to null stay
                    // null, so the repeated passes only blank rows added since the last one.
                    this.ClearTreeCells();
                }
            }
            for (int i = 0; i < this.columns.Count; i++)
            {
                // Column levels and areas are set only after the pivot rows exist.
                this.columns[i].SetLevel(0);
                this.columns[i].CreateArea();
            }
            this.ApplyFieldRules();
            // The id hashes are needed only while filling, so they are emptied here; areasHash is
            // kept.
            this.valuesHash.Clear();
            this.namesHash.Clear();
        }

        /// <summary>
        /// Sorts each level of a header tree by the SortOrder of the first header's field. All
        /// siblings come from the same field, so they share that order. A lone dummy header is left
        /// in place and only its children are sorted.
        /// </summary>
        private void SortColHeaders(List<DTHeader> headers)
        {
            if (headers.Count == 0) return;
            if (headers.Count == 1 && headers[0].IsDummy)
            {
                this.SortColHeaders(headers[0].Children);
                return;
            }
            DTHeaderComparer hc = new DTHeaderComparer(headers[0].Field.SortOrder);
            headers.Sort(hc);
            for (int i = 0; i < headers.Count; i++)
                this.SortColHeaders(headers[i].Children);
        }


        /// <summary>
        /// Creates simple pivot dataset (when there are no RowFields)
        /// </summary>
        private void FillSimplePivotDataSet()
        {
            // With no row fields there are no columns before the data values, so positions start
            // at 0, the same as BuildTable assigned.
            for (int i = 0; i < this.dtDef.DataFields.Count; i++)
                this.dtDef.DataFields[i].PivotColIndex = i;
            for (int i = 0; i < this.ds.Count; i++)
            {
                AlfaDataSetRow row = this.ds[i];
                // Disabled rows get no pivot row, so pivot row i is the i-th enabled source row.
                if (!row.IsEnabled) continue;
                AlfaDataSetRow newRow = new AlfaDataSetRow();
                this.dsPivot.Rows.Add(newRow);
                for (int j = 0; j < this.dtDef.DataFields.Count; j++)
                {
                    DTField field = this.dtDef.DataFields[j];
                    newRow.Values.Add(row[field.DSColIndex]);
                    // A cell's formatting follows its value: the cell info is pointed at the pivot
                    // column, added to the new row and removed from the source row, so a later
                    // build finds none there.
                    AlfaDataSetCellInfo cellInfo = row.GetCellInfo(field.DSColIndex);
                    if (cellInfo != null)
                    {
                        cellInfo.Col = field.PivotColIndex;
                        newRow.Cells.Add(cellInfo);
                        //Remove cell info from original row
                        row.Cells.Remove(field.DSColIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Creates pivot dataset (when there are RowFields).
        /// </summary>
        private void FillTreeDataSet()
        {
            // Areas from CreateHeaderTree count only enabled rows, and this path makes one pivot
            // row per enabled row in sorted order. Those areas therefore already hold pivot row
            // numbers and are registered unchanged.
            for (int i = 0; i < this.rows.Count; i++)
                this.AddRowAreasInHash(rows[i]);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                if (!row.IsEnabled) continue;

                AlfaDataSetRow newRow = new AlfaDataSetRow();
                dsPivot.Rows.Add(newRow);
                
                // colIndex runs across row fields and then data fields, giving the same positions
                // BuildTable assigned.
                int colIndex = 0;
                for (int j = 0; j < this.dtDef.RowFields.Count; j++)
                {
                    DTField rowField = this.dtDef.RowFields[j];
                    rowField.PivotColIndex = colIndex;
                    // Every row gets the full row-field values here; ClearTreeCells blanks the
                    // repeats afterwards.
                    newRow.Values.Add(row[rowField.DSColIndex]);
                    AlfaDataSetCellInfo cellInfo = row.GetCellInfo(rowField.DSColIndex);
                    if (cellInfo != null)
                    {
                        cellInfo.Col = colIndex;
                        newRow.Cells.Add(cellInfo);
                        row.Cells.Remove(rowField.DSColIndex);
                    }
                    colIndex++;
                }

                for (int j = 0; j < this.dtDef.DataFields.Count; j++)
                {
                    DTField dataField = this.dtDef.DataFields[j];
                    dataField.PivotColIndex = colIndex;
                    newRow.Values.Add(row[dataField.DSColIndex]);
                    AlfaDataSetCellInfo cellInfo = row.GetCellInfo(dataField.DSColIndex);
                    if (cellInfo != null)
                    {
                        cellInfo.Col = colIndex;
                        newRow.Cells.Add(cellInfo);
                        row.Cells.Remove(dataField.DSColIndex);
                    }
                    colIndex++;
                }
            }
            this.ClearTreeCells();
        }

        //Adds all header areas in hashtable
        private void AddRowAreasInHash(DTHeader aHeader)
        {
            // Children are registered first and linked to this header's area as their parent. An
            // area is stored only when it spans two or more rows, since a one-row span needs no
            // blanking.
            if (aHeader.Children.Count > 0)
            {
                for (int i = 0; i < aHeader.Children.Count; i++)
                {
                    DTHeader child = aHeader.Children[i];
                    this.AddRowAreasInHash(child);
                    if (aHeader.Area != null && child.Area != null)
                        child.Area.Parent = aHeader.Area;
                }
            }
            if (aHeader.Area.End > aHeader.Area.Start)
            {
                // The key is start row and pivot column. For example, an area from row 4 to 6 in
                // column 1 is stored as "4_1", the key ClearTreeCells builds when it reaches row
                // 4.
                String hashKey = aHeader.Area.Start.ToString() + "_" + aHeader.PivotColIndex.ToString();
                this.areasHash[hashKey] = aHeader.Area;
            }
        }

        //Clears tree cells of processed values
        private void ClearTreeCells()
        {
            // For every pivot row and row-field column, looks up an area starting there and sets
            // that column to null in the rows after the start, up to End. An area with Start 3 and
            // End 5 in column 0 makes rows 4 and 5 lose their column 0 value while row 3 keeps it.
            // A parent area covers its children's rows, so nested spans are blanked too.
            for (int i = 0; i < this.dsPivot.Count; i++)
            {
                String rowId = i.ToString() + "_";
                for (int j = 0; j < dtDef.RowFields.Count; j++)
                {
                    DTField rowField = this.dtDef.RowFields[j];
                    String areaKey = rowId + rowField.PivotColIndex.ToString();
                    if (this.areasHash[areaKey] is DTArea area)
                        for (int k = area.End, r = i + 1; r <= k; r++)
                            dsPivot[r].Values[rowField.PivotColIndex] = null;
                }
            }
        }

        /// <summary>
        /// Walks a row header tree depth first, appending each header's name id to the key and its
        /// value to aHeaderVals. Every leaf adds exactly one pivot row, so a header's area runs
        /// from the row count on entry to the last row on exit.
        /// </summary>
        private void CreatePivotRows(DTHeader aHeader, String aHashKey, AlfaValArray aHeaderVals)
        {
            String nameId = namesHash[aHeader.Name] as String;
            // A header whose name never received an id from CreateSourceDataSetHash is skipped
            // with its whole subtree, adding no rows and getting no new area.
            if (nameId == null) return;
            if (aHashKey != "")
                aHashKey += "_";
            aHashKey += nameId;
            aHeaderVals.Add(aHeader.Value);
            int rowIndex = dsPivot.Count;
            // End stays -1 until the children are done. It is then set to the last row added, so a
            // header whose leaves fill rows 7 and 8 gets the area 7..8.
            DTArea area = new DTArea(rowIndex, -1);
            area.Col = aHeader.PivotColIndex;
            aHeader.Area = area;
            if (aHeader.Children.Count > 0)
            {
                for (int i = 0; i < aHeader.Children.Count; i++)
                {
                    DTHeader child = aHeader.Children[i];
                    this.CreatePivotRows(child,  aHashKey, aHeaderVals);
                    if (aHeader.Area != null && child.Area != null)
                        child.Area.Parent = aHeader.Area;
                }
            }
            else
            {
                List<DTValue> list = new List<DTValue>();
                // Collects the DTValue for each leaf column header under this row path. A column
                // path with no matching key yields nothing, and its cell stays as AddEmptyRow left
                // it.
                for (int i = 0; i < columns.Count; i++)
                {
                    DTHeader colHeader = columns[i];
                    this.GetHeaderValues(colHeader, aHashKey, list);
                }
                AlfaDataSetRow newRow = this.dsPivot.AddEmptyRow(true);
                // The i-th header value on the path goes to pivot column i, which matches the
                // row-field column positions 0 to RowFields.Count-1.
                for (int i = 0; i < aHeaderVals.Count; i++)
                    newRow.Values[i] = aHeaderVals[i];     
                for (int i = 0; i < list.Count; i++)
                {
                    DTValue dval = list[i];
                    // The aggregated result of every source value filed under the key goes into
                    // the column of the leaf column header.
                    newRow.Values[dval.PivotCol] = dval.GetAggregatedValue();
                    // Progress, rating and check-mark cells get their subtype only when exactly
                    // one source value fed the cell; otherwise no subtype cell info is added here.
                    if (dval.Values.Count == 1 && ds.Info != null)
                    {
                        AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(dval.Field.DSColIndex);
                        if (colInfo != null && (colInfo.SubType == AlfaDataSetColSubType.ProgressBar
                                                || colInfo.SubType == AlfaDataSetColSubType.RatingBar
                                                || colInfo.SubType == AlfaDataSetColSubType.CheckMarks)
                          )
                        {
                            AlfaDataSetCellInfo ci = new AlfaDataSetCellInfo(dval.PivotCol);
                            ci.SubType = colInfo.SubType;
                            newRow.Cells.Add(ci);
                        }
                    }
                }                
            }
            // Pop this header's value so the next sibling starts from the parent's path.
            aHeaderVals.RemoveAt(aHeaderVals.Count - 1);
            area.End = dsPivot.Count - 1;
            // A one-row area is not stored, the same rule AddRowAreasInHash follows.
            if (area.End > rowIndex)
            {
                String hashKey = rowIndex.ToString() + "_" + aHeader.PivotColIndex.ToString();
                this.areasHash[hashKey] = area;
            }
        }

        /// <summary>
        /// Extends the key with each column header's name id down to the leaves and adds the
        /// DTValue found there, with PivotCol set to the leaf's pivot column. A lookup succeeds
        /// only where the joined ids equal a key built in CreateSourceDataSetHash, and those keys
        /// end with a data field name id.
        /// </summary>
        private void GetHeaderValues(DTHeader aColHeader, String aHashKey, List<DTValue> list)
        {
            String nameId = namesHash[aColHeader.Name] as String;
            if (aHashKey != "")
                aHashKey += "_";
            aHashKey += nameId;
            if (aColHeader.Children.Count == 0)
            {
              DTValue headerValue = valuesHash[aHashKey] as DTValue;
              if (headerValue != null)
              {
                headerValue.PivotCol = aColHeader.PivotColIndex;
                list.Add(headerValue);
              }
                return;
            }
            for (int i = 0; i < aColHeader.Children.Count; i++)
                GetHeaderValues(aColHeader.Children[i], aHashKey, list);
        }

        /// <summary>
        /// Builds one header level per field from the enabled rows. A row's first field value picks
        /// or creates a top-level header, and each following value picks or creates a child under
        /// the previous one, so headers nest in field order. Headers are keyed by their value's
        /// text in the thread culture, so values that print the same merge into one header.
        /// </summary>
        private void CreateHeaderTree(List<DTHeader> list, List<DTField> fields)
        {
            list.Clear();
            if (fields.Count == 0) return;
            DTHeader header = null;
            // A lone dummy field gets one dummy header named after the field and no area;
            // SortColHeaders and HasColFields treat this case specially.
            if (fields.Count == 1 && fields[0].IsDummy)
            {
                header = new DTHeader(fields[0].ColName);
                header.IsDummy = true;
                header.Value = new AlfaStrValue(fields[0].ColName);
                list.Add(header);
                return;
            }
            Hashtable hash = new Hashtable();
            // rowIndex counts only enabled rows, so areas use enabled-row numbering.
            int rowIndex = -1;
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row =  ds[i];
                if (!row.IsEnabled) continue;
                rowIndex++;
                for (int j = 0; j < fields.Count; j++)
                {
                    DTField field = fields[j];
                    AlfaValue val = null;
                    // A field with DSColIndex -1 takes its own column name as the value in every
                    // row, giving a single header at that level.
                    if (field.DSColIndex != -1)
                        val = row[field.DSColIndex];
                    else
                    {
                        val = new AlfaStrValue(fields[j].ColName);
                    }
                    string hashKey = GetValueAsString(val, ci);
                    if (j == 0)
                    {
                        header = hash[hashKey] as DTHeader;
                        if (header == null)
                        {
                            header = new DTHeader(hashKey);
                            header.Field = field;
                            header.PivotColIndex = field.PivotColIndex;
                            header.Value = val;
                            hash[hashKey] = header;
                            list.Add(header);
                            // Only row-field headers carry areas. A new area covers just this row,
                            // and later rows with the same value path move End forward, so enabled
                            // rows 2, 3 and 4 under one header give Start 2 and End 4.
                            if (field.FieldType == DTFieldType.Row)
                                header.Area = new DTArea(rowIndex, rowIndex);
                        }
                        else
                        {
                           if (field.FieldType == DTFieldType.Row)
                                header.Area.End = Math.Max(header.Area.End, rowIndex);
                        }
                    }
                    else
                    {
                        // Children are found in the parent's own Hash, so the same text under two
                        // different parents gives two separate headers.
                        DTHeader child = header.Hash[hashKey] as DTHeader;
                        if (child == null)
                        {
                            child = new DTHeader(hashKey);
                            child.Field = field;
                            child.PivotColIndex = field.PivotColIndex;
                            child.Value = val;
                            header.Hash[hashKey] = child;
                            header.AddChild(child);
                            if (field.FieldType == DTFieldType.Row)
                                child.Area = new DTArea(rowIndex, rowIndex);
                        }
                        else
                        {
                            if (field.FieldType == DTFieldType.Row)
                                child.Area.End = Math.Max(child.Area.End, rowIndex);
                        }
                        header = child;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each distinct text an id and files every enabled row's data values under a key
        /// made of row-field ids, column-field ids and the data field name's id, joined by "_". Row
        /// values North and Q1 with data field Sales, when first seen, get ids 1, 2 and 3. The key
        /// "1_2_3" then gathers the Sales values of every row with the same two texts.
        /// </summary>
        private void CreateSourceDataSetHash()
        {
            this.namesHash.Clear();
            this.valuesHash.Clear();
            List<DTField> fields = new List<DTField>();
            for (int i = 0; i < this.dtDef.RowFields.Count; i++)
                fields.Add(this.dtDef.RowFields[i]);
            for (int i = 0; i < this.dtDef.ColFields.Count; i++)
                fields.Add(this.dtDef.ColFields[i]);            
            long count = 0;
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            for (int i = 0; i < this.ds.Count; i++)
            {
                string posId = "";
                AlfaDataSetRow row = this.ds[i];
                if (!row.IsEnabled) continue;
                for (int j = 0; j < fields.Count; j++)
                {
                    DTField field = fields[j];
                    // A field with no source column contributes its column name instead of a
                    // value.
                    string fieldValue = field.ColName;
                    if (field.DSColIndex != -1)
                        fieldValue = GetValueAsString(row[field.DSColIndex], ci);
                    string hashKey = this.namesHash[fieldValue] as string;
                    if (hashKey == null)
                    {
                        count++;
                        hashKey = count.ToString();
                        this.namesHash[fieldValue] = hashKey;
                    }
                    if (!String.IsNullOrEmpty(posId)) posId += "_";
                    posId += hashKey;
                }
                
                int n = this.dtDef.DataFields.Count;
                for (int j = 0; j < n; j++)
                {
                    DTField field = this.dtDef.DataFields[j];
                    string fieldValue = field.ColName;
                    // Data field names share the counter and the table with values, so a value
                    // whose text equals a data field name uses the same id.
                    string hashKeyMs = this.namesHash[fieldValue] as string;
                    if (hashKeyMs == null)
                    {
                        count++;
                        hashKeyMs = count.ToString();
                        this.namesHash[fieldValue] = hashKeyMs;
                    }
                    string hashKey = posId + "_" + hashKeyMs;
                    AlfaValue val = row[field.DSColIndex];
                    DTValue dtval = valuesHash[hashKey] as DTValue;
                    // The first value on a key creates the DTValue; later values on the same key
                    // are appended to its Values list, which is cast to ArrayList.
                    if (dtval == null)
                    {
                        dtval = new DTValue(field, val);
                        valuesHash[hashKey] = dtval;
                    }
                    else
                        ((ArrayList)dtval.Values).Add(val);                
                }                
            }
        }

        #endregion
        
        /// <summary>
        /// Return null on error
        /// </summary>
        /// <param name="aFieldName"></param>
        /// <returns></returns>
        public DTField FindFieldByName(string aFieldName)
        {
            // Row fields are searched before column and data fields, so when a name repeats across
            // lists the row field is returned.
            DTField field;
            field = DTField.FindFieldByName(dtDef.RowFields, aFieldName);
            if (field != null) return field;
            field = DTField.FindFieldByName(dtDef.ColFields, aFieldName);
            if (field != null) return field;
            field = DTField.FindFieldByName(dtDef.DataFields, aFieldName);
            if (field != null) return field;
            return null;
        }

        /// <summary>
        /// Return null on error
        /// </summary>
        /// <param name="aFieldType"></param>
        /// <param name="aFieldGuid"></param>
        /// <returns></returns>
        public DTField FindField(string aFieldType, string aFieldGuid)
        {
            // The type text is matched exactly and case-sensitively; any other text returns null.
            switch (aFieldType)
            {
                case "Column":
                    return DTField.FindFieldByGuid(dtDef.ColFields, aFieldGuid);
                case "Row":
                    return DTField.FindFieldByGuid(dtDef.RowFields, aFieldGuid);
                case "Data":
                    return DTField.FindFieldByGuid(dtDef.DataFields, aFieldGuid);
                default:
                    break;
            }
            return null;
        }
        
        /// <summary>
        /// Gets true if pivot table has row fields
        /// </summary>
        public bool HasRowFields
        { 
            // True when at least one row field exists; a dummy row field counts.
            get{return this.dtDef.RowFields.Count == 0 ? false : true;}
        }

        /// <summary>
        /// Gets true if pivot table has column fields
        /// </summary>
        public bool HasColFields
        {
            get
            {
                // False only when the sole column field is a dummy. An empty column field list
                // counts as having column fields, which sends BuildTable to the cross-tab path.
                if (this.dtDef.ColFields.Count == 1 && this.dtDef.ColFields[0].IsDummy)
                    return false;
                return true;
            }
        }

        #region APPLY FILTERS

        private void ApplyContentFilters()
        {
            // Each filter only clears IsEnabled and skips rows already disabled, so all filters
            // combine as an AND and their order does not change the final set. Column filters are
            // skipped when the only column field is a dummy.
            if (AlfaDataSet.IsNullOrEmpty(this.ds)) return;
            this.ApplyContentFilters(this.dtDef.RowFields);
            if (this.HasColFields) this.ApplyContentFilters(this.dtDef.ColFields);
            this.ApplyContentFilters(this.dtDef.DataFields);
        }
        
        private void ApplyContentFilters(List<DTField> fields)
        {
            if (fields == null || fields.Count == 0)
                return;
            for (int i = 0; i < fields.Count; i++)
            {
                DTField field = fields[i];
                // A content filter without items is ignored; prefilters run for every field
                // regardless.
                if (field.ContentFilter != null && field.ContentFilter.Items.Count > 0)
                    this.ApplyContentFilter(field);
                this.ApplyPreFilters(field);
            }            
        }

        
        /// <summary>
        /// Compares each enabled row's value, as en-GB text with undefined values as "(blank)",
        /// against the item list. In keeps only rows whose text is listed; every other operation
        /// drops rows whose text is listed.
        /// </summary>
        private void ApplyContentFilter(DTField aField)
        {
            AlfaDsFilterOperation op = aField.ContentFilter.Operation;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                if (!row.IsEnabled) continue;
                string fieldValueStr = GetValueAsString(row[aField.DSColIndex], enGB);
                if (op == AlfaDsFilterOperation.In)
                {
                    if (!aField.ContentFilter.Items.Contains(fieldValueStr))                    
                        ds.Rows[i].IsEnabled = false;
                }
                else
                {
                    if (aField.ContentFilter.Items.Contains(fieldValueStr))                    
                        ds.Rows[i].IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Uses the field's prefilter items that pass InitFilterItem and drops each enabled row
        /// that fails any of them. Items with bad arguments are left out, and when none are left no
        /// row is dropped.
        /// </summary>
        private void ApplyPreFilters(DTField aField)
        {
            bool ok;
            List<DTFilterItem> list = new List<DTFilterItem>();
            for (int i = 0; i < aField.FilterItems.Count; i++)
            {
                DTFilterItem item = aField.FilterItems[i];
                if (item.ItemType != DTFilterItemType.Prefilter) continue;
                if (this.InitFilterItem(item, aField))
                    list.Add(item);
            }
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                if (!row.IsEnabled) continue;
                ok = true;
                for (int j = 0; j < list.Count; j++)
                {
                    DTFilterItem item = list[j];
                    if (item.ItemType != DTFilterItemType.Prefilter) continue;
                    ok = this.EvaluateFilterItem(row[aField.DSColIndex], item);
                    if (!ok) break;
                }
                if (!ok)
                    ds[i].IsEnabled = false;
            }   
        }

        /// <summary>
        /// Tests one value against one initialized item. A null value never passes, and an empty
        /// value fails every operation except IsNull. Date comparisons ignore the time of
        /// day. Text comparisons trim the value but not the argument and follow the current
        /// culture. An unknown operation passes.
        /// </summary>
        private bool EvaluateFilterItem(AlfaValue aVal, DTFilterItem anItem)
        {
            if (aVal == null) return false;
            switch (anItem.Operation)
            {
                case AlfaDsFilterOperation.IsNotNull:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    return true;
                case AlfaDsFilterOperation.IsNull:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return true;
                    return false;
                case AlfaDsFilterOperation.EqualTo:
                case AlfaDsFilterOperation.NotEqualTo:
                    // An empty value leaves equals false, so NotEqualTo passes it even though
                    // EqualTo fails it.
                    bool equals = true;
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        equals = false;
                    else if (aVal.Type == AlfaValueType.Date || aVal.Type == AlfaValueType.DateTime)
                        equals = ((AlfaDateTimeValue)aVal).Datum.Date == anItem.DateArg1.Date;
                    else if (aVal.Type == AlfaValueType.Integer)
                        equals = ((AlfaIntValue)aVal).Datum == anItem.IntArg1;
                    else if (aVal.Type == AlfaValueType.Real)
                        equals = ((AlfaRealValue)aVal).Datum == anItem.RealArg1;
                    else if (aVal.Type == AlfaValueType.Boolean)
                    {
                        // Only the exact lower-case text "true" counts as true; any other argument
                        // compares as false.
                        bool hasVal = anItem.Arg1.Equals("true");
                        equals = ((AlfaBoolValue)aVal).Datum == hasVal;
                    }
                    else
                        equals = aVal.ToString().Trim().Equals(anItem.Arg1);
                    if (anItem.Operation == AlfaDsFilterOperation.EqualTo)
                        return equals;
                    return !equals;
                case AlfaDsFilterOperation.Between:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    else if  (aVal.Type == AlfaValueType.Date || aVal.Type == AlfaValueType.DateTime)
                    {
                        DateTime valDt = ((AlfaDateTimeValue)aVal).Datum;
                        return valDt.Date >= anItem.DateArg1.Date && valDt.Date <= anItem.DateArg2.Date;
                    }
                    else if (aVal.Type == AlfaValueType.Integer)                    
                    {
                        int val = ((AlfaIntValue)aVal).Datum;
                        return val >= anItem.IntArg1 && val <= anItem.IntArg2;
                    }
                    else if (aVal.Type == AlfaValueType.Real)                    
                    {
                        double val = ((AlfaRealValue)aVal).Datum;
                        return val >= anItem.RealArg1 && val <= anItem.RealArg2;
                    }
                    else
                    {
                        string val = aVal.ToString().Trim();
                        // The text range is inclusive at both ends, so the value "b" with
                        // arguments "a" and "c" passes.
                        return val.CompareTo(anItem.Arg1) >= 0 && val.CompareTo(anItem.Arg2) <= 0;                        
                    }
                case AlfaDsFilterOperation.Contains:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    return aVal.ToString().Trim().IndexOf(anItem.Arg1) != -1;
                case AlfaDsFilterOperation.DoesNotContain:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    return aVal.ToString().Trim().IndexOf(anItem.Arg1) == -1;
                case AlfaDsFilterOperation.StartsWith:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    return aVal.ToString().Trim().StartsWith(anItem.Arg1);
                case AlfaDsFilterOperation.EndsWith:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    return aVal.ToString().Trim().EndsWith(anItem.Arg1);
                case AlfaDsFilterOperation.LessThan:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    else if  (aVal.Type == AlfaValueType.Date || aVal.Type == AlfaValueType.DateTime)
                        return ((AlfaDateTimeValue)aVal).Datum.Date < anItem.DateArg1.Date;
                    else if (aVal.Type == AlfaValueType.Integer)
                        return ((AlfaIntValue)aVal).Datum < anItem.IntArg1;
                    else if (aVal.Type == AlfaValueType.Real)
                        return ((AlfaRealValue)aVal).Datum < anItem.RealArg1;
                    else
                        return aVal.ToString().Trim().CompareTo(anItem.Arg1) < 0;
                case AlfaDsFilterOperation.LessThanOrEqualTo:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    else if  (aVal.Type == AlfaValueType.Date || aVal.Type == AlfaValueType.DateTime)
                        return ((AlfaDateTimeValue)aVal).Datum.Date <= anItem.DateArg1.Date;
                    else if (aVal.Type == AlfaValueType.Integer)
                        return ((AlfaIntValue)aVal).Datum <= anItem.IntArg1;
                    else if (aVal.Type == AlfaValueType.Real)
                        return ((AlfaRealValue)aVal).Datum <= anItem.RealArg1;
                    else
                        return aVal.ToString().Trim().CompareTo(anItem.Arg1) <= 0;
                case AlfaDsFilterOperation.GreaterThan:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    else if  (aVal.Type == AlfaValueType.Date || aVal.Type == AlfaValueType.DateTime)
                        return ((AlfaDateTimeValue)aVal).Datum.Date > anItem.DateArg1.Date;
                    else if (aVal.Type == AlfaValueType.Integer)
                        return ((AlfaIntValue)aVal).Datum > anItem.IntArg1;
                    else if (aVal.Type == AlfaValueType.Real)
                        return ((AlfaRealValue)aVal).Datum > anItem.RealArg1;
                    else
                        return aVal.ToString().Trim().CompareTo(anItem.Arg1) > 0;
                case AlfaDsFilterOperation.GreaterThanOrEqualTo:
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    else if  (aVal.Type == AlfaValueType.Date || aVal.Type == AlfaValueType.DateTime)
                        return ((AlfaDateTimeValue)aVal).Datum.Date >= anItem.DateArg1.Date;
                    else if (aVal.Type == AlfaValueType.Integer)
                        return ((AlfaIntValue)aVal).Datum >= anItem.IntArg1;
                    else if (aVal.Type == AlfaValueType.Real)
                        return ((AlfaRealValue)aVal).Datum >= anItem.RealArg1;
                    else
                        return aVal.ToString().Trim().CompareTo(anItem.Arg1) >= 0;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Rules run per source field for row and data columns, and per header for column headers,
        /// since column field values live in the headers rather than in pivot cells.
        /// </summary>
        private void ApplyFieldRules()
        {
            for (int i = 0; i < this.dtDef.RowFields.Count; i++)
                this.ApplyFieldRules(this.dtDef.RowFields[i]);
            for (int i = 0; i < this.dtDef.DataFields.Count; i++)
                this.ApplyFieldRules(this.dtDef.DataFields[i]);
            if (this.HasColFields)
            {
                for (int i = 0; i < this.columns.Count; i++)
                    this.ApplyHeaderRules(this.columns[i]);
            }
        }

        private void ApplyHeaderRules(DTHeader aHeader)
        {
            // Both this return and the icon-column return below also skip the header's children.
            if (aHeader.IsDummy || aHeader.Field == null) return;
            if (ds.Info != null)
            {
                AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(aHeader.Field.DSColIndex);
                if (colInfo != null && AlfaDataSetColInfo.IsIconSubtype(colInfo.SubType))
                {
                    // An icon-typed column marks the header with its subtype and takes no color or
                    // picture rules.
                    aHeader.CellInfo = new AlfaDataSetCellInfo();
                    aHeader.CellInfo.SubType = colInfo.SubType;
                    return;
                }
            }
            if (aHeader.Field.FilterItems.Count > 0)
            {
                DTField field = aHeader.Field;
                List<DTFilterItem> list = new List<DTFilterItem>();
                for (int i = 0; i < field.FilterItems.Count; i++)
                {
                    DTFilterItem item = field.FilterItems[i];
                    if (item.ItemType == DTFilterItemType.Prefilter) continue;
                    if (this.InitFilterItem(item, field))
                        list.Add(item);
                }
                for (int i = 0; i < list.Count; i++)
                {
                    DTFilterItem item = list[i];
                    // Rules are applied in list order to one shared cell info, so a later matching
                    // color rule overwrites colors set by an earlier one.
                    if (this.EvaluateFilterItem(aHeader.Value, item))
                    {
                        item.Caption = field.Caption;
                        if (aHeader.CellInfo == null)
                            aHeader.CellInfo = new AlfaDataSetCellInfo();
                        if (item.ItemType == DTFilterItemType.ColorRule)
                            this.ApplyColorRule(aHeader.CellInfo, item);
                        else if (item.ItemType == DTFilterItemType.PictureRule)
                            this.ApplyPictureRule(aHeader.CellInfo, item);
                    }
                }
            }
            for (int i = 0; i < aHeader.Children.Count; i++)
                ApplyHeaderRules(aHeader.Children[i]);
        }

        /// <summary>
        /// An icon-typed source column gets icon cells and no color or picture rules. Otherwise,
        /// each non-prefilter rule that initializes is tested against the field's pivot values and
        /// applied to the cells it matches.
        /// </summary>
        private void ApplyFieldRules(DTField aField)
        {
            if (ds.Info != null)
            {
                AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(aField.DSColIndex);
                if (colInfo != null && AlfaDataSetColInfo.IsIconSubtype(colInfo.SubType))
                {
                    this.CreateIconCellsInfo(aField, colInfo.SubType);
                    return;
                }
            }

            if (aField.FilterItems.Count == 0) return;
            List<DTFilterItem> list = new List<DTFilterItem>();
            for (int i = 0; i < aField.FilterItems.Count; i++)
            {
                DTFilterItem item = aField.FilterItems[i];
                if (item.ItemType == DTFilterItemType.Prefilter) continue;
                if (this.InitFilterItem(item, aField))
                    list.Add(item);
            }
            if (list.Count == 0) return;
            for (int i = 0; i < this.dsPivot.Count; i++)
            {
                if (aField.FieldType == DTFieldType.Data)
                {
                    // Only data fields reach here, so DataFields.Count is at least one. n is how
                    // many times the data fields repeat across the pivot columns. With 2 row
                    // fields, 3 data fields and 11 columns, n is 3, so a data field at position 3
                    // is tested in columns 3, 6 and 9.
                    int n = (this.dsPivot.Columns.Count - dtDef.RowFields.Count) / dtDef.DataFields.Count;
                    for (int j = 0; j < n; j++)
                    {
                        int pivotInd = aField.PivotColIndex + j * dtDef.DataFields.Count;
                        for (int k = 0; k < list.Count; k++)
                        {
                            DTFilterItem item = list[k];
                            if (this.EvaluateFilterItem(dsPivot[i][pivotInd], item))
                            {
                                AlfaDataSetCellInfo ci = dsPivot[i].GetCellInfo(pivotInd);
                                // CreateCellInfo is called only when the cell has no cell info
                                // yet.
                                if (ci == null)
                                    ci = dsPivot[i].CreateCellInfo(pivotInd);
                                item.Caption = aField.Caption;
                                if (item.ItemType == DTFilterItemType.ColorRule)
                                    this.ApplyColorRule(ci, item);
                                else if (item.ItemType == DTFilterItemType.PictureRule)
                                    this.ApplyPictureRule(ci, item);
                            }
                        }
                    }
                }
                else
                {
                    for (int k = 0; k < list.Count; k++)
                    {
                        DTFilterItem item = list[k];
                        // Row-field cells blanked by ClearTreeCells are null and fail every test,
                        // so rules mark only the first row of a span.
                        if (this.EvaluateFilterItem(dsPivot[i][aField.PivotColIndex], item))
                        {
                            AlfaDataSetCellInfo ci = dsPivot[i].GetCellInfo(aField.PivotColIndex);
                            if (ci == null)
                                ci = dsPivot[i].CreateCellInfo(aField.PivotColIndex);
                            item.Caption = aField.Caption;
                            if (item.ItemType == DTFilterItemType.ColorRule)
                                this.ApplyColorRule(ci, item);
                            else if (item.ItemType == DTFilterItemType.PictureRule)
                                this.ApplyPictureRule(ci, item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Background and foreground are parsed separately, so a bad value leaves only that color
        /// unset. The rule is recorded for the legend whether or not either parse worked.
        /// </summary>
        private void ApplyColorRule(AlfaDataSetCellInfo aCellInfo, DTFilterItem anItem)
        {
            try
            {
                try
                {
                    aCellInfo.BgColor = ColorTranslator.FromHtml(anItem.BgColor);
                }
                catch { }
                try   
                {
                    aCellInfo.FgColor = ColorTranslator.FromHtml(anItem.FgColor);
                }
                catch { }
                legendHash[anItem.Guid] = anItem;
            }
            catch { }
        }


        /// <summary>
        /// The rule's render style becomes the cell subtype and its icon becomes the cell data; the
        /// rule is recorded for the legend.
        /// </summary>
        private void ApplyPictureRule(AlfaDataSetCellInfo aCellInfo, DTFilterItem anItem)
        {
            aCellInfo.SubType = anItem.RenderStyle;
            aCellInfo.Data = anItem.Icon;
            legendHash[anItem.Guid] = anItem;
        }

        /// <summary>
        /// Adds an icon cell info for each non-null value in the field's column and in every
        /// DataFields.Count-th column after it. Blanked or empty pivot cells get none.
        /// </summary>
        private void CreateIconCellsInfo(DTField aField, AlfaDataSetColSubType aSubType)
        {
            for (int i = 0; i < this.dsPivot.Count; i++)
            {
                for (int j = aField.PivotColIndex; j < dsPivot.Columns.Count; j+=dtDef.DataFields.Count)
                {
                    if (dsPivot[i][j] != null)
                    {
                        AlfaDataSetCellInfo cell = new AlfaDataSetCellInfo(j);
                        cell.SubType = aSubType;
                        dsPivot[i].Cells.Add(cell);   
                    }
                }   
            }            
        }

        /// <summary>
        /// Check if item is valid and initializes arguments
        /// </summary>
        /// <param name="anItem"></param>
        /// <param name="aField"></param>
        /// <returns></returns>
        private bool InitFilterItem(DTFilterItem anItem, DTField aField)
        {
            // IsNull and IsNotNull need no argument and are accepted at once.
            if (anItem.Operation == AlfaDsFilterOperation.IsNotNull ||
                anItem.Operation == AlfaDsFilterOperation.IsNull
               )
                return true;
            if (string.IsNullOrEmpty(anItem.Arg1))
                return false;
            // Between needs both arguments. Every other operation gets Arg2 cleared, which changes
            // the item itself and makes the parsing below stop after the first argument.
            if (anItem.Operation == AlfaDsFilterOperation.Between)
            {
                if (String.IsNullOrEmpty(anItem.Arg2))
                    return false;
            }
            else
                anItem.Arg2 = "";
            AlfaValueType valType = aField.ValueType;
            // For date, integer and real fields, arguments are parsed in en-GB and stored on the
            // item for EvaluateFilterItem; other value types keep only the text. A parse failure
            // rejects the item.
            if (valType == AlfaValueType.Date || valType == AlfaValueType.DateTime)
            {
                DateTime dateVal1;
                DateTime dateVal2;
                if (!DateTime.TryParse(anItem.Arg1, enGB, DateTimeStyles.None, out dateVal1))
                    return false;
                anItem.DateArg1 = dateVal1;
                if (String.IsNullOrEmpty(anItem.Arg2))
                    return true;
                if (!DateTime.TryParse(anItem.Arg2, enGB, DateTimeStyles.None, out dateVal2))
                    return false;
                anItem.DateArg2 = dateVal2;
            }
            else if (valType == AlfaValueType.Integer)
            {
                int intVal1;
                int intVal2;
                if (!int.TryParse(anItem.Arg1, NumberStyles.Integer, enGB, out intVal1))
                    return false;
                anItem.IntArg1 = intVal1;
                if (String.IsNullOrEmpty(anItem.Arg2))
                    return true;
                if (!int.TryParse(anItem.Arg2, NumberStyles.Integer, enGB, out intVal2))
                    return false;
                anItem.IntArg2 = intVal2;
            }
            else if (valType == AlfaValueType.Real)
            {
                float fltVal1;
                float fltVal2;
                // Real arguments are parsed as float and stored in RealArg1 and RealArg2.
                if (!float.TryParse(anItem.Arg1, NumberStyles.Float, enGB, out fltVal1))
                    return false;
                anItem.RealArg1 = fltVal1;
                if (String.IsNullOrEmpty(anItem.Arg2))
                    return true;
                if (!float.TryParse(anItem.Arg2, NumberStyles.Float, enGB, out fltVal2))
                    return false;
                anItem.RealArg2 = fltVal2;
            }
            // Picture rules need an icon, and color rules need at least one of the two colors.
            if (anItem.ItemType == DTFilterItemType.PictureRule)
            {
                if (string.IsNullOrEmpty(anItem.Icon))
                    return false;
            }
            else if (anItem.ItemType == DTFilterItemType.ColorRule)
            {
                if (string.IsNullOrEmpty(anItem.BgColor) && string.IsNullOrEmpty(anItem.FgColor))
                    return false;
            }
            return true;
        }

        #endregion

        #region LEGEND

        /// <summary>
        /// True once any rule has matched a cell or header in a build.
        /// </summary>
        public bool HasLegend()
        {
            return legendHash.Count > 0;
        }

        /// <summary>
        /// Splits recorded rules into a color group and a picture group, each three columns wide.
        /// Each entry shows the translated field caption, followed by either the translated legend
        /// text or the operation's print name and its quoted arguments. A Between rule on 10 and 20
        /// without legend text gives the name followed by '10' '20'. Hashtable enumeration order is
        /// unspecified, so entries have no fixed order.
        /// </summary>
        public void FillLegend(AlfaPOLegend legend)
        {
            if (legendHash.Count == 0) return;
            List<DTFilterItem> colorItems = new List<DTFilterItem>();
            List<DTFilterItem> pictItems = new List<DTFilterItem>();
            IDictionaryEnumerator enu = legendHash.GetEnumerator();
            while (enu.MoveNext())
            {
                DTFilterItem item = enu.Value as DTFilterItem;
                if (item.ItemType == DTFilterItemType.ColorRule)
                    colorItems.Add(item);
                else if (item.ItemType == DTFilterItemType.PictureRule)
                    pictItems.Add(item);
            }
            if (colorItems.Count > 0)
            {
                AlfaPOLegendGroup group = legend.CreateGroup(Tr.Translate("Cell Colors"));
                group.ColumnCount = 3;
                for (int i = 0; i < colorItems.Count; i++)
                {
                    DTFilterItem item = colorItems[i];
                    string cap1 = GetFieldTranslatedCaption(item.Caption);
                    string cap2 = item.Legend != "" ? Tr.TranslateMM(item.Legend) : "";
                    if (cap2 == "")
                    {
                        cap2 = DTFilterItem.OperationPrintName(item.Operation);
                        if (item.MustHaveArgument)
                        {
                            cap2 = cap2 + " '" + item.Arg1 + "'";
                            if (!String.IsNullOrEmpty(item.Arg2))
                                cap2 = cap2 + " '" + item.Arg2 + "'";
                        }
                    }
                    AlfaPOLegendItem l = group.CreateRectangleWithCaption(cap2, cap1);
                    // Both colors are set in one try, so a bad background color also leaves the
                    // caption color unset.
                    try
                    {
                        l.BackgroundColor = ColorTranslator.FromHtml(item.BgColor);
                        l.CaptionForeColor = ColorTranslator.FromHtml(item.FgColor);
                    }
                    catch{}
                }
            }
            if (pictItems.Count > 0)
            {
                AlfaPOLegendGroup group = legend.CreateGroup(Tr.Translate("Cell Pictures"));
                group.ColumnCount = 3;
                for (int i = 0; i < pictItems.Count; i++)
                {
                    DTFilterItem item = pictItems[i];
                    string cap1 = GetFieldTranslatedCaption(item.Caption);
                    string cap2 = item.Legend != "" ? Tr.TranslateMM(item.Legend) : "";
                    if (cap2 == "")
                    {
                        cap2 = DTFilterItem.OperationPrintName(item.Operation);
                        if (item.MustHaveArgument)
                        {
                            cap2 = cap2 + " '" + item.Arg1 + "'";
                            if (!String.IsNullOrEmpty(item.Arg2))
                                cap2 = cap2 + " '" + item.Arg2 + "'";
                        }
                    }
                    // Icons are passed with an unknown type, and the caption joins the field
                    // caption and the rule text with " - ".
                    AlfaIconType ft = AlfaIconType.Unknown;
                    group.CreateIcon(item.Icon, ft, cap1 + " - " + cap2);
                }
            }
        }

        /// <summary>
        /// When AlfaStrArray splits a caption such as "Orders.Amount" into exactly two parts, each
        /// part is translated and the two are rejoined with a dot. Any other caption is translated
        /// whole.
        /// </summary>
        private string GetFieldTranslatedCaption(string aCap)
        {
            if (aCap.IndexOf('.') != -1)
            {
                AlfaStrArray arr = new AlfaStrArray(aCap, '.');
                if (arr.Count == 2)
                    aCap = Tr.TranslateMM(arr[0]) + "." + Tr.TranslateMM(arr[1]);
                else
                    aCap = Tr.TranslateMM(aCap);
            }
            else
                aCap = Tr.TranslateMM(aCap);
            return aCap;
        }

        #endregion

        #  region STATIC
        /// <summary>
        /// Gives the text used for header keys, id hashes and content filters. Undefined values
        /// become "(blank)", and strings are trimmed and use their translation when one is defined.
        /// Dates use the culture's short date pattern, and booleans become "true" or "false".
        /// </summary>
        public static string GetValueAsString(AlfaValue aVal, CultureInfo ci)
        {
            if (!aVal.Defined())
                return "(blank)";
            // Calls below that take no culture argument run under ci; finally restores the
            // caller's culture even if a cast throws.
            CultureInfo savedCi = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                switch (aVal.Type)
                {
                    case AlfaValueType.Text:
                    case AlfaValueType.String:
                        return aVal.TranslationDefined() ? aVal.ToTranslatedString().Trim() : ((string)aVal.Datum).Trim();
                    case AlfaValueType.Date:
                        return ((AlfaDateTimeValue)aVal).Datum.ToString("d", ci);
                    case AlfaValueType.Integer:
                        return ((AlfaIntValue)aVal).ToString();
                    case AlfaValueType.Real:
                        return ((AlfaRealValue)aVal).ToString();
                    case AlfaValueType.Boolean:
                        if ( ((AlfaBoolValue)aVal).Datum )
                            return "true";
                        return "false";
                    case AlfaValueType.RefImage: 
                        return ((AlfaRefImageValue)aVal).Datum.Image.Trim();
                    default:
                        return aVal.ToString().Trim();
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = savedCi;
            }
        }
 
        #endregion
        
    }
}
