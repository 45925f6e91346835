/*
 * Gives the dataset its persistence and view-state support. It parses a column display definition
 * into dsInfo, writes rows to XML, and rebuilds a dataset from that XML or from one model
 * instance. It also captures and restores sorting, tree expansion, focus and selection through
 * AlfaDataSetSettings. WriteXml and CreateFromXml work as a pair: columns are written before rows,
 * and the reader relies on that order because row tags are matched against columns already added.
 * The rest builds per-column lookup tables of row positions, computes row heights and layout state
 * from dsInfo, dispatches display filters to every row by filter name, and passes class and
 * stereotype work to top-level rows with the model source ms.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// Summary description for AlfaDataSet.
    /// </summary>
    public partial class AlfaDataSet : IDisposable
    {
        #region create and destroy
        /// <summary>
        /// Parses a definition such as "Code:Item code:80,Qty" into a new dsInfo. Each comma item
        /// is split on ':' into a name, an optional show name and an optional width, so "Code" gets
        /// show name "Item code" and width 80, while "Qty" gets only its column index. Every call
        /// replaces any earlier dsInfo.
        /// </summary>
        public void CreateInfo(String aColumnsDef)
        {
            dsInfo = new AlfaDataSetInfo();

            // parse the column definition
            AlfaStrArray arr = new AlfaStrArray(aColumnsDef, ',');
            for (int i = 0; i < arr.Count; i++)
            {
                AlfaStrArray arrCol = new AlfaStrArray(arr[i], ':');
                // Guards against an item that splits into no parts.
                if (arrCol.Count == 0)
                {
                    continue;
                }

                // first the column name
                int ind = columns.IndexOf(arrCol[0]);
                // The index comes from the dataset's current columns, so the columns must exist
                // before CreateInfo runs; names not found there are skipped silently.
                if (ind == -1)
                {
                    continue;
                }

                // parse the column paramaters
                AlfaDataSetColInfo colInfo = dsInfo.CreateColInfo(arrCol[0], ind);
                if (arrCol.Count > 1)
                {
                    colInfo.ShowName = arrCol[1];
                }

                if (arrCol.Count > 2)
                {
                    try
                    {
                        // A width that isn't an integer, e.g. "wide", is logged at debug level and
                        // the width keeps whatever CreateColInfo gave it; the remaining items are
                        // still parsed.
                        colInfo.Width = Int32.Parse(arrCol[2]);
                    }
                    catch (Exception e)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e, false);
                    }
                }
            }
        }


        #endregion create and destroy

        #region sort modifier

        // a package of sorted selection
        public void AddSortRange(int iStart, int iCount)
        {
            // Ranges are only collected here; iStart and iCount are stored as given, without any
            // range check.
            SortRange aRange = new SortRange(iStart, iCount);
            sortRanges.Add(aRange);
        }
        #endregion sort modifier

        #region save and create new dataset from Xml

        /// <summary>
        /// Writes every column of the dataset, in the dataset's column order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter wr)
        {
            WriteXml(wr, columns.ToCommaString());
        }


        /// <summary>
        /// Emits an AlfaDataSet element holding a fixed Reference column, one AlfaDataSetCol per
        /// requested name, then one AlfaDataSetRow per row with a child element named after each
        /// column. aColNames also sets the output order, so "Name,Qty" writes just those two
        /// columns in that order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter wr, String aColNames)
        {
            AlfaStrArray colNamesArray = new AlfaStrArray(aColNames, ',');

            wr.WriteStartElement("AlfaDataSet");

            // the reference column is mandatory
            wr.WriteStartElement("AlfaDataSetCol");
            wr.WriteStartElement("Name");
            wr.WriteString("Reference");
            wr.WriteEndElement();

            wr.WriteStartElement("Type");
            // The type is written as the enum member name, which ReadXml turns back into a value
            // with Enum.Parse.
            wr.WriteString(Enum.GetName(typeof(QuanoLix.AlfaValueType), QuanoLix.AlfaValueType.String));
            wr.WriteEndElement();

            wr.WriteEndElement();

            // define columns
            AlfaIntArray colInds = new AlfaIntArray();
            // All names are resolved before any per-column output. An unknown name throws only
            // after the AlfaDataSet start and the Reference column are already in the writer, so a
            // caller must discard that output; ToXmlString returns "" in this case.
            for (int i = 0; i < colNamesArray.Count; i++)
            {
                String sName = colNamesArray[i];
                int iInd = columns.IndexOf(sName);
                if (iInd == -1)
                {
                    throw new AlfaCoreException(Tr.Translate("Column does not exist in the dataset: " + sName));
                }

                colInds.Add(iInd);
            }

            for (int i = 0; i < colNamesArray.Count; i++)
            {
                String sName = colNamesArray[i];
                int iInd = colInds[i];
                QuanoLix.AlfaValueType vtype = QuanoLix.AlfaValueType.String;
                if (iInd != -1)
                {
                    vtype = valueTypes[iInd];
                }

                wr.WriteStartElement("AlfaDataSetCol");
                wr.WriteStartElement("Name");
                wr.WriteString(sName);
                wr.WriteEndElement();

                wr.WriteStartElement("Type");
                wr.WriteString(Enum.GetName(typeof(QuanoLix.AlfaValueType), vtype));
                wr.WriteEndElement();
                wr.WriteEndElement();
            }

            // Rows below level 0 are skipped here and reached only through their level-0 row's
            // GetAllChildRows list.
            for (int i = 0; i < Count; i++)
            {
                AlfaDataSetRow row = Rows[i];
                if (row.Level != 0)
                {
                    continue;
                }

                // build line by line
                AlfaDataSetRowArray rowsList = new AlfaDataSetRowArray();
                row.GetAllChildRows(rowsList);
                for (int rl = 0; rl < rowsList.Count; rl++)
                {
                    row = rowsList[rl];

                    // Rows are written flat with no level or parent, so reading the XML back gives
                    // a plain list without the tree.
                    wr.WriteStartElement("AlfaDataSetRow");

                    // An empty reference gets no Reference element, and ReadXmlRow then leaves
                    // that row's reference unset.
                    if (!row.Reference.IsEmpty)
                    {
                        wr.WriteStartElement("Reference");
                        wr.WriteString(row.Reference.ToString());
                        wr.WriteEndElement();
                    }

                    for (int j = 0; j < colNamesArray.Count; j++)
                    {
                        String sName = colNamesArray[j];
                        int iInd = colInds[j];
                        String sVal = "";
                        if (iInd != -1)
                        {
                            // Values are written with ToTranslatedString and read back by
                            // AlfaValue.Set, so the round trip depends on Set accepting that text
                            // form.
                            sVal = row.Values[iInd].ToTranslatedString();
                        }

                        // The column name itself becomes the element tag, which is how ReadXmlRow
                        // maps each value back to its column.
                        wr.WriteStartElement(sName);
                        wr.WriteString(sVal);
                        wr.WriteEndElement();
                    }

                    wr.WriteEndElement();
                }
            }

            wr.WriteEndElement();
        }


        public String ToXmlString()
        {
            return ToXmlString(columns.ToCommaString());
        }

        /// <summary>
        /// Serialises into a growable memory stream and reads it back as UTF-8 text. Any exception
        /// while writing, such as an unknown column name, is swallowed and yields an empty string
        /// instead of partial XML.
        /// </summary>
        public String ToXmlString(String aColNames)
        {
            MemoryStream memStream = new MemoryStream(1024);

            AlfaXmlWriter w = null;
            try
            {
                w = new AlfaXmlWriter(memStream, Encoding.UTF8);
                WriteXml(w, aColNames);
                // Flush pushes buffered output into memStream before the position is reset and the
                // text is read.
                w.Flush();
            }
            catch (Exception)
            {
                if (w != null)
                {
                    w.Close();
                }
                return "";
            }

            // Rewinds so the reader starts at the first byte written.
            memStream.Position = 0;
            StreamReader r = new StreamReader(memStream, Encoding.UTF8);
            String s = r.ReadToEnd();
            r.Close();
            return s;
        }


        /// <summary>
        /// Builds a one-row dataset from a single model instance. Column types come from the
        /// instance class's properties, with String for names the class does not define, and the
        /// only row carries the instance reference.
        /// </summary>
        public static AlfaDataSet CreateFromInstance(AlfaModelSource ms, AlfaInstance anInstance, String aColNames)
        {
            AlfaDataSet ds = new AlfaDataSet("", "");
            ds.ms = ms;

            AlfaClass c = anInstance.Class;

            AlfaStrArray colNamesArray = new AlfaStrArray(aColNames, ',');
            for (int i = 0; i < colNamesArray.Count; i++)
            {
                String sName = colNamesArray[i];
                QuanoLix.AlfaValueType vtype = QuanoLix.AlfaValueType.String;

                AlfaProperty p = c.GetProperty(sName);
                if (p != null)
                {
                    vtype = p.Type;
                }

                ds.AddColumn(sName, vtype, false);
            }

            // The row is added after all columns exist, so it gets a slot per column; it is row 0,
            // which PutValue addresses below.
            ds.AddRow(anInstance.Reference);

            for (int i = 0; i < colNamesArray.Count; i++)
            {
                String sName = colNamesArray[i];
                AlfaValue v = anInstance.GetValue(sName);
                // A null value leaves that cell as the new row created it.
                if (v != null)
                {
                    ds.PutValue(0, sName, v);
                }
            }

            return ds;
        }

        /// <summary>
        /// Parses XML produced by WriteXml into a new dataset. An empty string yields an empty
        /// dataset without columns; otherwise the reader scans for the AlfaDataSet element and
        /// hands it to ReadXml.
        /// </summary>
        public static AlfaDataSet CreateFromXml(AlfaModelSource ms, String xml)
        {
            AlfaDataSet ds = new AlfaDataSet("", "");
            ds.ms = ms;

            if (xml == "")
            {
                return ds;
            }

            XmlTextReader r = null;
            StringReader sr = null;

            try
            {
                sr = new StringReader(xml);

                r = new XmlTextReader(sr);
                // DTD content is ignored rather than processed, so a DOCTYPE in the input is
                // passed over without being applied.
                r.DtdProcessing = DtdProcessing.Ignore;

                while (r.Read())
                {
                    switch (r.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (r.Name == "AlfaDataSet")
                            {
                                ds.ReadXml(r);
                            }
                            break;
                        // The first end element reached at this level ends the parse and returns
                        // what was built so far.
                        case XmlNodeType.EndElement:
                            return ds;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                // Both readers are closed whether parsing finished or an XmlException from Read
                // propagated to the caller.
                if (sr != null)
                {
                    sr.Close();
                }

                if (r != null)
                {
                    r.Close();
                }
            }

            return ds;
        }

        // r is at AlfaDataSet Start
        private void ReadXml(XmlTextReader reader)
        {
            // Reads the dataset body: each AlfaDataSetCol adds a column and each AlfaDataSetRow
            // adds a row, so columns written before rows are available when row tags are matched.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (reader.Name == "AlfaDataSetCol")
                            {
                                String sName = "";
                                String sType = "";
                                // sName and sType stay "" when the column element has no Name or
                                // Type child.
                                ReadXmlColumn(reader, ref sName, ref sType);
                                if (sName != "" || sType != "")
                                {
                                    // The Reference column only mirrors the row reference that
                                    // ReadXmlRow stores apart from the values, so it is never
                                    // added as a data column; this break just leaves the switch.
                                    if (sName == "Reference")
                                    {
                                        break;
                                    }

                                    QuanoLix.AlfaValueType vType = QuanoLix.AlfaValueType.String;
                                    // A missing or unknown type name, e.g. "" or a misspelt
                                    // member, makes Enum.Parse throw; the failure is logged and
                                    // the column falls back to String.
                                    try
                                    {
                                        vType = (QuanoLix.AlfaValueType)Enum.Parse(typeof(QuanoLix.AlfaValueType), sType);
                                    }
                                    catch (Exception e)
                                    {
                                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e, false);
                                    }

                                    AddColumn(sName, vType, false);
                                }
                            }

                            if (reader.Name == "AlfaDataSetRow")
                            {
                                ReadXmlRow(reader);
                            }

                            break;
                        }
                    case XmlNodeType.EndElement:
                        if (reader.Name == "AlfaDataSetRow")
                        {
                            return;
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        // r is at AlfaDataSetRow
        private void ReadXmlRow(XmlTextReader reader)
        {
            // Each AlfaDataSetRow element adds one row before its children are read, so even an
            // element with no children yields a row as AddEmptyRow creates it.
            AlfaDataSetRow row = AddEmptyRow();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Reference")
                        {
                            // ReadString returns the element's text; an empty result leaves the
                            // row without a reference.
                            String rv = reader.ReadString();
                            if (rv != "")
                            {
                                row.Reference = new QuanoLix.AlfaReference(rv);
                            }
                        }
                        else
                        {
                            // according to the tag search for the column
                            int iColIndex = Columns.IndexOf(reader.Name);
                            // Tags that match no column, including tags for columns not declared
                            // earlier in the XML, are ignored.
                            if (iColIndex != -1)
                            {
                                // read the value and put it in the value value array!
                                String sValue = reader.ReadString();
                                // Empty text leaves the cell as AddEmptyRow created it instead of
                                // calling Set with an empty string.
                                if (sValue != "")
                                {
                                    row.Values[iColIndex].Set(sValue);
                                }
                            }
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // Only the row's own end tag ends this row; end tags of other elements are
                        // passed over.
                        if (reader.Name == "AlfaDataSetRow")
                        {
                            return;
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        // r is at AlfaDataSetCol
        private void ReadXmlColumn(XmlTextReader reader, ref String aName, ref String aType)
        {
            // Fills aName and aType from the Name and Type child elements until the column's end
            // tag. Other children are read past and ignored, and a repeated Name or Type keeps the
            // last one.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Name")
                        {
                            aName = reader.ReadString();
                        }

                        if (reader.Name == "Type")
                        {
                            aType = reader.ReadString();
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "AlfaDataSetCol")
                        {
                            return;
                        }

                        break;
                    default:
                        break;
                }
            }
        }
        #endregion save and create new dataset from Xml

        #region tree settings
        /// <summary>
        /// Captures the view state for a later ApplySettings call. It records the row count,
        /// columns and sort state, the expanded tree rows in the form chosen by treeInfoType, the
        /// selected rows as positions and as references, and the focused cell.
        /// </summary>
        public AlfaDataSetSettings GetSettings()
        {
            AlfaDataSetSettings settings = new AlfaDataSetSettings();

            // common settings
            settings.Count = rows.Count;
            settings.Columns.Set(columns);
            settings.SortColumns.Set(sortCols);
            settings.SortColumn = curSortColumn;
            settings.SortOrder = sortOrder;

            AlfaDataSetTreeInfo info = null;
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaDataSetRow row = rows[i];

                // store expanded rows
                if (IsTree && row.IsExpanded && row.Rows != null && row.Rows.Count > 0)
                {
                    switch (treeInfoType)
                    {
                        case DSTreeInfoType.RowId:
                            info = new AlfaDataSetTreeInfo(treeInfoType);
                            info.RowID = row.RowID;
                            settings.TreeInfo.Add(info);

                            break;
                        case DSTreeInfoType.RowNumber:
                            // RowNumber records the position i in rows at save time, together with
                            // the level, so it matches only if the rows come back in the same
                            // order.
                            info = new AlfaDataSetTreeInfo(treeInfoType, i, row.Level);
                            settings.TreeInfo.Add(info);

                            break;
                        case DSTreeInfoType.RowReference:
                            info = new AlfaDataSetTreeInfo(treeInfoType, row.Reference, row.Level);
                            settings.TreeInfo.Add(info);

                            break;
                        default:
                            break;
                    }
                }

                if (row.IsSelected)
                {
                    settings.SelIndexes.Add(i);

                    // add row reference to settings selection
                    QuanoLix.AlfaReference rf = row.Reference;

                    // A selected row with an empty reference still goes into SelIndexes but not
                    // into Selection.
                    if (!rf.IsEmpty)
                    {
                        settings.Selection.Add(rf);
                    }
                }
            }

            var (selRow, selCol) = GetFirstSelectedCell();
            if (selRow > -1 && selCol > -1)
            {
                // Point is built as (column, row), so a focus on row 4, column 2 is stored as X=2,
                // Y=4; ApplySettings reads it back the same way.
                settings.FocusCell = new Point(selCol, selRow);
            }
            else
            {
                // (-1, -1) marks that no cell had focus, which ApplySettings checks before
                // selecting.
                settings.FocusCell = new Point(-1, -1);
            }
            return settings;
        }

        /// <summary>
        /// Restores what GetSettings captured in a fixed order. It drops stale sort state,
        /// re-sorts, collapses and re-expands tree rows, and reveals selected references. Then it
        /// focuses the saved cell and finally selects rows by position or by reference.
        /// </summary>
        public void ApplySettings(AlfaDataSetSettings settings)
        {
            // first bring the build dataset to its initial state, remove leftover sort columns, tree rows (virtual)
            for (int si = sortCols.Count - 1; si >= 0; si--)
            {
                // Walks backwards so RemoveAt does not shift an entry that has not been checked
                // yet.
                if (columns.IndexOf(sortCols[si]) == -1)
                {
                    sortCols.RemoveAt(si);
                }
            }

            // If the current sort column is gone from the columns, the sort state resets to no
            // column with ascending order, which then differs from any saved sort column and
            // triggers the re-sort below.
            if (columns.IndexOf(curSortColumn) == -1)
            {
                curSortColumn = "";
                sortOrder = SqlSortOrder.Ascending;
            }

            if (settings.SortColumn != curSortColumn || settings.SortOrder != sortOrder)
            {
                // perform current sort
                if (sortCols.IndexOf(settings.SortColumn) != -1)
                {
                    // The saved column is applied only while it is still among the sortable
                    // columns; otherwise the current sort stays as it is.
                    curSortColumn = settings.SortColumn;

                    if (settings.SortOrder == SqlSortOrder.Descending)
                    {
                        sortOrder = SqlSortOrder.Ascending;
                    }
                    else
                    {
                        sortOrder = SqlSortOrder.Descending;
                    }
                    SortByColumn(settings.SortColumn);
                }
            }


            // Skipped for non-tree datasets and when no expanded rows were saved, leaving the
            // current expansion untouched.
            if (settings.TreeInfo.Count > 0 && IsTree)
            {
                // collapse all, before expanding any
                CollapseAllRows();

                // expand nodes as required
                for (int i = 0; i < settings.TreeInfo.Count; i++)
                {
                    AlfaDataSetTreeInfo info = settings.TreeInfo[i];
                    switch (info.InfoType)
                    {
                        case DSTreeInfoType.RowId:
                            {
                                if (info.Row == -1)
                                {
                                    continue;
                                }

                                // RowId entries are looked up by ID, so they survive reordering;
                                // an ID no longer present is skipped.
                                int ind = Rows.GetRowIndexByID(info.RowID);
                                if (ind == -1)
                                {
                                    continue;
                                }

                                ExpandRow(ind);
                                break;
                            }
                        case DSTreeInfoType.RowNumber:
                            // Row numbers outside the current rows, e.g. 12 when only 10 rows
                            // exist, are skipped rather than expanded.
                            if (info.Row < 0 || info.Row >= rows.Count)
                            {
                                continue;
                            }

                            ExpandRow(info.Row);
                            break;
                        case DSTreeInfoType.RowReference:
                            {
                                // References are matched against the current rows; a reference not
                                // present now, for example one under a collapsed parent, is
                                // skipped.
                                int ind = rows.IndexOf(info.Reference);
                                if (ind != -1)
                                {
                                    ExpandRow(ind);
                                }
                                else { continue; }
                                break;
                            }
                        default:
                            continue;
                    }
                }
            }
            // make visible rows from list
            if (IsTree && settings.Selection.Count > 0)
            {
                // Expands collapsed ancestors so that each saved selected reference is present in
                // rows before selection is restored by reference.
                MakeRowsVisible(settings.Selection);
            }

            // restore selection of rows
            if (settings.FocusCell.X != -1)
            {
                // The row index Y and the column index X are passed to SelectCell in that order.
                if (settings.FocusCell.Y != -1)
                {
                    SelectCell(settings.FocusCell.Y, settings.FocusCell.X, true);
                }
            }

            // When any selected position was saved, this block decides the whole selection and
            // returns. With RowNumber tree info it matches positions, otherwise it matches
            // references from Selection, so the later Selection block runs only when SelIndexes is
            // empty.
            if (settings.SelIndexes.Count > 0)
            {
                // All rows are cleared first, so rows after an early stop below lose their old
                // selection too.
                for (int j = 0; j < rows.Count; j++)
                {
                    rows[j].IsSelected = false;
                }
                for (int j = 0; j < rows.Count; j++)
                {
                    // TreeInfoType picks the matching rule; e.g. with RowNumber and saved
                    // positions {1, 3}, rows 1 and 3 are selected whatever their references are.
                    if (TreeInfoType == DSTreeInfoType.RowNumber)
                    {
                        if (settings.SelIndexes.IndexOf(j) != -1)
                        {
                            rows[j].IsSelected = true;
                            // With a single saved index, the loop stops at the match.
                            if (settings.SelIndexes.Count == 1)
                            {
                                break;
                            }
                        }
                        continue;
                    }
                    QuanoLix.AlfaReference rf = rows[j].Reference;
                    // Rows with an empty reference are never matched by reference.
                    if (!rf.IsEmpty && settings.Selection.IndexOf(rf) != -1)
                    {
                        rows[j].IsSelected = true;
                        if (settings.Selection.Count == 1)
                        {
                            break;
                        }
                    }
                }
                return;
            }

            // Apply settings selection
            if (settings.Selection.Count > 0)
            {
                // Every row is set, so rows whose references are not in Selection lose any
                // selection they had.
                for (int j = 0; j < Count; j++)
                {
                    if (settings.Selection.Contains(this[j].Reference))
                    {
                        this[j].IsSelected = true;
                    }
                    else
                    {
                        this[j].IsSelected = false;
                    }
                }
            }
        }


        // try to find row with the given reference
        // if it does not belong to the dataset try to find a collapsed parent row...
        // and expand it, continue this process in a loop until the search is successful
        public void MakeRowsVisible(AlfaRefArray aRefs)
        {
            // Each reference is handled on its own; a reference already present in rows needs
            // nothing.
            for (int i = 0; i < aRefs.Count; i++)
            {
                int ind = rows.IndexOf(aRefs[i]);
                if (ind == -1)
                {
                    // search the row in the db first
                    AlfaDataSetRowArray pRows = GetAllParentRows(aRefs[i]);
                    // Parents that are already expanded are skipped. Expanding one that is in rows
                    // changes rows, and the first unexpanded parent not found in rows ends the
                    // walk for this reference.
                    for (int j = 0; j < pRows.Count; j++)
                    {
                        AlfaDataSetRow row = pRows[j];

                        if (row.IsExpanded)
                        {
                            continue;
                        }

                        // IndexOfObject matches the row object itself, not its reference.
                        ind = rows.IndexOfObject(row);
                        if (ind != -1)
                        {
                            ExpandRow(ind);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for aRef among the rows and their descendants and returns the ancestor rows that
        /// GetAllParentRows on the found row collects. The result is empty when the reference
        /// belongs to one of the dataset's own rows or is not found at all.
        /// </summary>
        public AlfaDataSetRowArray GetAllParentRows(QuanoLix.AlfaReference aRef)
        {
            AlfaDataSetRowArray rows = new AlfaDataSetRowArray();

            for (int i = 0; i < Count; i++)
            {
                AlfaDataSetRow row = this[i];

                // A match among the dataset's own rows means no parent has to be expanded, so an
                // empty list is returned at once.
                if (row.Reference.Equals(aRef))
                {
                    return rows;
                }

                if (row.HasChildren)
                {
                    AlfaDataSetRowArray drows = new AlfaDataSetRowArray();
                    row.GetAllChildRows(drows);
                    for (int j = 0; j < drows.Count; j++)
                    {
                        if (drows[j].Reference.Equals(aRef))
                        {
                            drows[j].GetAllParentRows(rows);
                            return rows;
                        }
                    }
                }
            }
            return rows;
        }
        #endregion tree settings

        #region sorting

        // called form Style.cs after table loading, parameters defined in ResultsColInfo
        // based on data type
        //
        public void MakeAllColumnsSortable()
        {
            try
            {
                // Nothing is made sortable for a tree, when bSortable is off, or when there are no
                // rows, because the value types are read from the first row.
                if (!bSortable || IsTree)
                {
                    return;
                }
                if (rows.Count == 0)
                {
                    return;
                }

                AlfaIntArray aColIndexes = new AlfaIntArray();
                // Without dsInfo every column is considered; with it, only the end columns it
                // lists are considered, addressed by their ColIndex.
                if (dsInfo == null)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        aColIndexes.Add(i);
                    }
                }
                else
                {
                    AlfaDataSetColInfoArray cols = dsInfo.GetEndColumns();
                    for (int i = 0; i < cols.Count; i++)
                    {
                        aColIndexes.Add(cols[i].ColIndex);
                    }
                }

                for (int i = 0; i < aColIndexes.Count; i++)
                {
                    int ind = aColIndexes[i];
                    // Sortability comes from the type of the value in row 0; e.g. a column whose
                    // first value is Integer is added, while one holding a StringArray is not.
                    if (IsValueTypeSortable(rows[0][ind].Type))
                    {
                        sortCols.Adjoin(columns[ind]);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a ColIndex beyond the first row's values, is logged at
                // debug level and keeps the columns added to sortCols so far.
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e, false);
            }
        }

        /// <summary>
        /// Only the scalar types listed here count as sortable; every other AlfaValueType,
        /// including Reference, Text and StringArray, returns false.
        /// </summary>
        public static bool IsValueTypeSortable(QuanoLix.AlfaValueType aType)
        {
            switch (aType)
            {
                case QuanoLix.AlfaValueType.Date:
                case QuanoLix.AlfaValueType.DateTime:
                case QuanoLix.AlfaValueType.Real:
                case QuanoLix.AlfaValueType.Decimal:
                case QuanoLix.AlfaValueType.Integer:
                case QuanoLix.AlfaValueType.String:
                case QuanoLix.AlfaValueType.Time:
                    return true;

                default:
                    return false;
            }
        }
        #endregion sorting

        #region analysing

        // optional internal hash table for searches in the dataset.. use it carefully
        //
        public void CreateInternalHash(String aColName)
        {
            // The table is built first, so an invalid column or type throws before internalHash is
            // created or changed; a second call for the same column replaces its earlier table.
            Hashtable htab = CreateHashTableForColumn(aColName);

            if (internalHash == null)
            {
                internalHash = new Hashtable();
            }

            internalHash[aColName] = htab;
        }

        /// <summary>
        /// Returns the rows whose value in aColName equals aKey, using the table from
        /// CreateInternalHash; a key absent from the table gives an empty array. internalHash is
        /// read without a null check, so CreateInternalHash must run first.
        /// </summary>
        public AlfaDataSetRowArray GetRowsFromHash(String aColName, Object aKey)
        {
            AlfaDataSetRowArray rows = new AlfaDataSetRowArray();

            Hashtable htab = (Hashtable)internalHash[aColName];

            if (htab == null)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Hash table for column {0} does not exist."), aColName));
            }

            AlfaIntArray irows = (AlfaIntArray)htab[aKey];

            if (irows == null)
            {
                return rows;
            }

            for (int i = 0; i < irows.Count; i++)
            {
                // The table holds row positions from when it was built, so rows added, removed or
                // reordered since then make these positions point at other rows.
                rows.Add(this[irows[i]]);
            }

            return rows;
        }

        /// <summary>
        /// Maps each distinct non-empty value of a String or Reference column to the ascending list
        /// of row positions holding it. For example, values "A", "B", "A" in rows 0 to 2 give A→[0,
        /// 2] and B→[1]. Empty strings and empty references are left out.
        /// </summary>
        public Hashtable CreateHashTableForColumn(String aColName)
        {
            int colIndex = columns.IndexOf(aColName);

            if (colIndex == -1)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Invalid column name {0}."), aColName));
            }

            Hashtable htab = new Hashtable();
            // With no value types known, the table comes back empty before the column type is
            // checked.
            if (valueTypes == null)
            {
                return htab;
            }

            QuanoLix.AlfaValueType tp = valueTypes[colIndex];

            // allowed column types...
            if (tp != QuanoLix.AlfaValueType.Reference && tp != QuanoLix.AlfaValueType.String)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Hash cannot be created for this type of column {0}."), aColName));
            }

            // fill the hashtable
            for (int i = 0; i < Count; i++)
            {
                Object key = null;
                // get value
                switch (tp)
                {
                    case QuanoLix.AlfaValueType.Reference:
                        QuanoLix.AlfaReference rf = this[i].GetReference(colIndex);
                        if (!rf.IsEmpty)
                        {
                            key = rf;
                        }
                        break;

                    case QuanoLix.AlfaValueType.String:
                        String s = this[i].GetString(colIndex, true);
                        if (s != "")
                        {
                            key = s;
                        }
                        break;
                }

                if (key != null)
                {
                    AlfaIntArray rowInds = (AlfaIntArray)htab[key];
                    if (rowInds != null)
                    {
                        rowInds.Add(i);
                    }
                    else
                    {
                        rowInds = new AlfaIntArray();
                        rowInds.Add(i);
                        htab.Add(key, rowInds);
                    }
                }
            }

            return htab;
        }

        // for tree levels
        public int EnumerateLevels()
        {
            // Returns the deepest level reported by EnumerateLevels for any root row, with each
            // root starting at level 0; with no rows or no roots, the result stays 0.
            int maxLevel = 0;

            for (int i = 0; i < rows.Count; i++)
            {
                AlfaDataSetRow row = rows[i];
                // Rows with a parent are reached through their root's EnumerateLevels call, so
                // only roots start a count.
                if (row.Parent != null)
                {
                    continue;
                }

                int iMax = row.EnumerateLevels(0);
                if (maxLevel < iMax)
                {
                    maxLevel = iMax;
                }
            }

            return maxLevel;
        }

        /// <summary>
        /// Sets each row's Height to a line count: the most lines among its end-column values, and
        /// at least 1. Only StringArray values (one line per item) and Text values (lines as
        /// AlfaStrArray.Set splits them) add lines. For example, a 3-line Text beside a 5-item
        /// StringArray gives 5. Nothing happens unless dsInfo asks for variable row height.
        /// </summary>
        public void CalculateRowHeight()
        {
            if (dsInfo == null || !dsInfo.VariableRowHeight)
            {
                return;
            }

            try
            {
                AlfaStrArray lines = new AlfaStrArray(32);

                AlfaDataSetColInfoArray eCols = dsInfo.GetEndColumns();

                for (int i = 0; i < rows.Count; i++)
                {
                    int iMaxLines = 1;
                    for (int j = 0; j < eCols.Count; j++)
                    {
                        // Cells are read by the column's ColIndex.
                        AlfaValue v = rows[i][eCols[j].ColIndex];
                        // Missing or undefined values add no lines.
                        if (v == null || !v.Defined())
                        {
                            continue;
                        }

                        int iRowLines = 0;

                        if (v.Type == QuanoLix.AlfaValueType.StringArray)
                        {
                            iRowLines = ((AlfaStrCValue)v).Datum.Count;
                        }
                        else if (v.Type == QuanoLix.AlfaValueType.Text)
                        {
                            lines.Set(v.ToString());
                            iRowLines = lines.Count;
                        }

                        if (iMaxLines < iRowLines)
                        {
                            iMaxLines = iRowLines;
                        }
                    }

                    rows[i].Height = iMaxLines;
                }
            }
            catch (Exception e)
            {
                // A failure is logged and ends the pass, leaving the rows not yet reached with
                // their previous heights.
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, e.Message, e, false);
            }
        }

        /// <summary>
        /// Returns false only when dsInfo has columns and the first one still has an empty
        /// rectangle; without dsInfo or columns it reports true. After ClearLayout, this returns
        /// false until a layout fills the first column's rectangle again.
        /// </summary>
        public bool LayoutPerformed()
        {
            if (dsInfo == null || dsInfo.Columns.Count == 0 || !dsInfo.Columns[0].Rectangle.IsEmpty)
            {
                return true;
            }
            return false;
        }

        public void ClearLayout()
        {
            if (dsInfo == null)
            {
                return;
            }

            for (int i = 0; i < dsInfo.Columns.Count; i++)
            {
                dsInfo.Columns[i].Rectangle = Rectangle.Empty;
            }
        }

        public void CreateLayout(Graphics g, Font aCapFont, Font aFont, int aViewWidth, bool bFitToSize)
        {
            // Each call hands the layout work to a new AlfaDataSetLayouter for this dataset; no
            // layouter is kept.
            AlfaDataSetLayouter ifc = new AlfaDataSetLayouter(this);
            ifc.CreateLayout(g, aCapFont, aFont, aViewWidth, bFitToSize);
        }

        // create layout without FIT
        public void CreateLayout(Graphics g, Font aCapFont, Font aFont)
        {
            AlfaDataSetLayouter ifc = new AlfaDataSetLayouter(this);
            ifc.CreateLayout(g, aCapFont, aFont);
        }

        // this method performs filtering and formating on dataset
        public void ApplyFilter(AlfaDataSetColInfo aColInfo, AlfaDsFilter aFilter)
        {
            // A non-empty show name replaces the filter's ColumnName before dispatch. The filter's
            // Name then picks one branch, which calls a row method on every row; an unrecognised
            // name does nothing.
            if (aColInfo.ShowName != "")
            {
                aFilter.ColumnName = aColInfo.ShowName;
            }

            if (aFilter.Name.Equals("COLORASSIGNMENT")) // coloring
            {
                // The color, picture and font-style kinds clear IsApplied before their checks, so
                // a filter skipped by those checks stays marked as not applied.
                aFilter.IsApplied = false;

                if (aFilter.Operation == AlfaDsFilterOperation.None)
                {
                    return;
                }

                // With neither a foreground nor a background color set, coloring is skipped.
                if (aFilter.FgColor.IsEmpty && aFilter.BgColor.IsEmpty)
                {
                    return;
                }

                for (int i = 0; i < Count; i++)
                {
                    this[i].ApplyColorFilter(aFilter, aColInfo.ColIndex);
                }
                return;
            }

            if (aFilter.Name.Equals("DYNAMICCOLORASSIGNMENT"))
            {
                aFilter.IsApplied = false;
                for (int i = 0; i < Count; i++)
                {
                    this[i].ApplyDynamicColorFilter(aFilter, aColInfo.ColIndex);
                }
                return;
            }

            if (aFilter.Name.Equals("PICTUREASSIGNMENT"))
            {
                aFilter.IsApplied = false;

                if (aFilter.Operation == AlfaDsFilterOperation.None)
                {
                    return;
                }

                if (string.IsNullOrEmpty(aFilter.Data))
                {
                    return;
                }

                for (int i = 0; i < Count; i++)
                {
                    this[i].ApplyPictureFilter(aFilter, aColInfo);
                }
                return;
            }

            if (aFilter.Name.Equals("DYNAMICPICTUREASSIGNMENT"))
            {
                aFilter.IsApplied = false;

                for (int i = 0; i < Count; i++)
                {
                    this[i].ApplyDynamicPictureFilter(aFilter, aColInfo);
                }
                return;
            }

            if (aFilter.Name.Equals("LINKASSIGNMENT"))
            {
                int ind2 = -1;
                // ColumnName2 names a second column whose index goes to each row; "ROW" in any
                // letter case, or no name at all, leaves the index at -1.
                if (!string.IsNullOrEmpty(aFilter.ColumnName2) && !aFilter.ColumnName2.Equals("ROW", StringComparison.InvariantCultureIgnoreCase))
                {
                    ind2 = GetColIndex(aFilter.ColumnName2);
                }

                for (int i = 0; i < Count; i++)
                {
                    this[i].ApplyLinkFilter(aFilter, aColInfo.ColIndex, ind2);
                }
                return;
            }

            if (aFilter.Name.Equals("LINKASSIGNMENT_EDIT"))
            {
                for (int i = 0; i < Count; i++)
                {
                    this[i].ApplyEditLinkFilter(aFilter, aColInfo.ColIndex);
                }
                return;
            }

            if (aFilter.Name.Equals("MAKEREFERENCEVALUE"))
            {
                int ind2 = -1;
                // Unlike LINKASSIGNMENT, "ROW" gets no special treatment here and is looked up
                // like any column name.
                if (!string.IsNullOrEmpty(aFilter.ColumnName2))
                {
                    ind2 = GetColIndex(aFilter.ColumnName2);
                }

                for (int i = 0; i < Count; i++)
                {
                    this[i].ApplyMakeReferenceValueFilter(aFilter, aColInfo.ColIndex, ind2);
                }
                return;
            }

            if (aFilter.Name.Equals("FONTSTYLEASSIGNMENT"))
            {
                aFilter.IsApplied = false;

                if (aFilter.Operation == AlfaDsFilterOperation.None)
                {
                    return;
                }

                if (aFilter.FontStyle.IsEmpty)
                {
                    return;
                }

                for (int i = 0; i < Count; i++)
                {
                    this[i].ApplyFontStyleFilter(aFilter, aColInfo.ColIndex);
                }
                return;
            }

            if (aFilter.Name.Equals("FONTSTYLECOLORASSIGNMENT"))
            {
                aFilter.IsApplied = false;

                if (aFilter.Operation == AlfaDsFilterOperation.None)
                {
                    return;
                }

                // Skipped only when no color and no font style are set; any one of them is enough
                // for the filter to run.
                if (aFilter.FgColor.IsEmpty && aFilter.BgColor.IsEmpty && aFilter.FontStyle.IsEmpty)
                {
                    return;
                }

                for (int i = 0; i < Count; i++)
                {
                    this[i].ApplyFontStyleColorFilter(aFilter, aColInfo.ColIndex);
                }
            }
        }

        public void SetColumnNewWidth(int aColIndex, int aNewWidth)
        {
            // aColIndex counts end columns in dsInfo, not dataset columns, and out-of-range values
            // are ignored; dsInfo must exist, because it is read without a check.
            AlfaDataSetColInfoArray endCols = dsInfo.GetEndColumns();

            if (aColIndex < 0 || aColIndex >= endCols.Count)
            {
                return;
            }

            AlfaDataSetColInfo column = endCols[aColIndex];
            column.SetRectangleWidth(aNewWidth);

            // A column that is its own top parent needs nothing more; otherwise RescanRectangle is
            // called on the top parent after the width change.
            AlfaDataSetColInfo topColumn = column.GetTopParent();
            if ((topColumn == column))
            {
                return;
            }

            topColumn.RescanRectangle();
        }

        public static String GetAvailabilityText(AlfaDataSet ds)
        {
            int iCount = 0, iSCount = 0;

            // Counts come from ds only when IsNullOrEmpty is false; otherwise both stay 0 and the
            // text says that no items are available.
            if (!IsNullOrEmpty(ds))
            {
                iCount = ds.Count;
                iSCount = ds.SelectedIndexes.Count;
            }

            return GetAvailabilityText(iSCount, iCount);
        }

        public static String GetAvailabilityText(int selCount,  int dsCount)
        {
            // Picks one of three translated texts. For example, (3, 10) gives "3 selected item(s)
            // from 10." and (0, 10) gives "10 item(s) are available.". Any dsCount of 0 or less
            // gives "No items are available." whatever selCount is. The format string is
            // translated before its numbers are filled in.
            String sText = "";

            if (dsCount > 0)
            {
                if (selCount > 0)
                {
                    sText = String.Format(Tr.Translate("{0} selected item(s) from {1}."), selCount, dsCount);
                }
                else
                {
                    sText = String.Format(Tr.Translate("{0} item(s) are available."), dsCount);
                }
            }
            else
            {
                sText = Tr.Translate("No items are available.");
            }

            return sText;
        }
        #endregion analysing
        #region Stereotype, Class and etc...
        private void SetClassNameByRow(int iTargetCol)
        {
            // Only level-0 rows are updated, and nothing happens without a model source.
            if (ms != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows[i].Level == 0)
                    {
                        rows[i].SetClassNameByRowRef(ms, iTargetCol);
                    }
                }
            }
        }

        private void SetClassCaptionByRow(int iTargetCol)
        {
            if (ms != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows[i].Level == 0)
                    {
                        rows[i].SetClassCaptionByRowRef(ms, iTargetCol);
                    }
                }
            }
        }

        public void SetClassName(int iRefCol, int iClassCol)
        {
            // Like the private helpers, only level-0 rows are handled, but here ms is passed on
            // even when it is null.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Level == 0)
                {
                    this[i].SetClassName(ms, iRefCol, iClassCol);
                }
            }
        }


        public void SetClassCaption(int iRefCol, int iClassCol)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Level == 0)
                {
                    this[i].SetClassCaption(ms, iRefCol, iClassCol);
                }
            }
        }

        public void GetClassSettingInfo(int iRefCol, int iClassCol, int iIconCol, int iForeCol, int iBackCol)
        {
            // Passes the five column indexes unchanged, together with ms, to each level-0 row's
            // GetClassSettingInfo.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Level == 0)
                {
                    this[i].GetClassSettingInfo(ms, iRefCol, iClassCol, iIconCol, iForeCol, iBackCol);
                }
            }
        }

        public void SetStereotypeCaption(int iRefCol, int iStereotypeCol, int iTargetCol)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Level == 0)
                {
                    this[i].SetStereotypeCaption(ms, iRefCol, iStereotypeCol, iTargetCol);
                }
            }
        }

        public void SetStereotypeCaption(AlfaDsFilter aFilter)
        {
            // Uses the same level-0 walk as the index-based overload, but passes the filter to
            // each row instead of column indexes.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Level == 0)
                {
                    this[i].SetStereotypeCaption(ms, aFilter);
                }
            }
        }
        #endregion Stereotype, Class and etc...
    }

}
