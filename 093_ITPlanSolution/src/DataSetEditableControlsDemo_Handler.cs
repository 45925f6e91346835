using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    ///  Handler for data set editable controls demo dataset
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DataSetEditableControlsDemo_Handler : AlfaExecutable
    {
        /// <summary>
        /// Template range data sets. Each cell that needs a range gets its own copy, because one
        /// data set cannot be shared by different columns in different rows.
        /// </summary>
        private AlfaDataSet _col1Range;
        private AlfaDataSet _changedOnSubmitColRange;
        private AlfaDataSet _presentationDataSet;

        /// <summary>
        /// Column positions must follow the order in which InitPresesntationDataSet adds Col1 to
        /// Col4.
        /// </summary>
        private const int masterValueColumnIndex        = 0;
        private const int changedOnMasterValueColumnIndex = 1;
        private const int submitColumnIndex             = 2;
        private const int changedOnSubmitColumnIndex    = 3;

        /// <summary>
        /// Called to update data
        /// </summary>
        /// <param name="anObject"></param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Generate data set for presentation object
            InitPresesntationDataSet();

            // Set to PO
            anObject.DataSet = _presentationDataSet;

            AlfaDataSetInfo dsInfo = _presentationDataSet.Info;

            // The editor state of the fourth column follows the bool in the submit column. When it
            // is true the cell is editable with its own range; when false it is read-only and
            // reset to its generated text.
            for (int rowNumber = 0; rowNumber < _presentationDataSet.Count; rowNumber++)
            {
                AlfaDataSetRow r = _presentationDataSet[rowNumber];
                bool submitSubmitValue = r.GetBool(submitColumnIndex);

                AlfaDataSetCellInfo cellInfo = r.GetCellInfo(changedOnSubmitColumnIndex);

                if (submitSubmitValue)
                {
                    if (cellInfo == null)
                    {
                        // cell info does not exist - create it
                        cellInfo = AlfaPresentationDataSet.GetWebCellInfo(dsInfo, r, dsInfo.GetColInfo(changedOnSubmitColumnIndex));
                        r.Cells.Add(cellInfo);
                    }

                    cellInfo.ReadOnly = false;

                    // create reference editor data set selection
                    // NOTE: we cannot use the same data set for different columns in different rows

                    AlfaDataSet colDataSelectionRange = Cntx.CreateDataSet(String.Empty, String.Empty);

                    // copy all data from template set
                    colDataSelectionRange.CopyFrom(_changedOnSubmitColRange);

                    // no row selections by default
                    colDataSelectionRange.ClearSelect();

                    // in this example: select row with the same index as current dataset row index ( if same row exist)
                    if (rowNumber < colDataSelectionRange.Count)
                    {
                        // Row n preselects the nth template value when the template has that many
                        // rows. All ten rows qualify, since the template also has ten entries.
                        colDataSelectionRange[rowNumber].IsSelected = true;
                    }

                    // set data for reference editor
                    cellInfo.Range = colDataSelectionRange;
                }
                else
                {
                    if (cellInfo != null)
                    {
                        cellInfo.ReadOnly = true;
                    }

                    // Resets the cell to its initial value, for example row 3 gives "3_val".
                    r[changedOnSubmitColumnIndex].Set(MakeSumitChangedColValue(rowNumber));
                }
            }
        }

        #region private methods

        private string MakeMasterValColValue(int rowNumber) { return $"val_{rowNumber}"; }

        private string MakeSumitChangedColValue(int rowNumber) { return $"{rowNumber}_val"; }

        private void InitPresesntationDataSet()
        {
            // Built only once per handler instance. Later calls reuse the same data set, so values
            // changed by the user stay across refreshes.
            if (_presentationDataSet == null)
            {
                // create data set for PO
                AlfaDataSet ds = Cntx.CreateDataSet(String.Empty, String.Empty);
                ds.AddColumn("Col1", AlfaValueType.String, false);
                ds.AddColumn("Col2", AlfaValueType.String, false);
                ds.AddColumn("Col3", AlfaValueType.Boolean, false); // submit column
                ds.AddColumn("Col4", AlfaValueType.String, false);

                AlfaStrArray col1Values = new AlfaStrArray();
                AlfaStrArray col2Values = new AlfaStrArray();

                // fill columns
                var rowValues =
                    Enumerable.Range(0, 10)
                              .Select(i => Tuple.Create(MakeMasterValColValue(i), MakeSumitChangedColValue(i)));

                foreach (var column in rowValues)
                {
                    AlfaDataSetRow r = ds.AddEmptyRow();
                    col1Values.Add(column.Item1);
                    col2Values.Add(column.Item2);
                    r[masterValueColumnIndex].Set(column.Item1);
                    r[submitColumnIndex].Set(false);
                    r[changedOnSubmitColumnIndex].Set(column.Item2);
                }

                AlfaDataSetInfo info = new AlfaDataSetInfo();
                ds.Info = info;

                // master value column information
                AlfaDataSetColInfo c1 = info.CreateColInfo("Master Value", masterValueColumnIndex, 20, false);
                _col1Range = Cntx.CreateStringDataSet(col1Values, false, true, false);

                // second column is non-sensitive
                _changedOnSubmitColRange = Cntx.CreateStringDataSet(col2Values, false, true, false);

                c1.Range = _col1Range;

                // Change behavior == notify locally
                // The selected value is supplied in anInfo.Argument as AlfaValue
                c1.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;

                // Second column with DSE controles - initial value is empty
                AlfaDataSetColInfo c2 = info.CreateColInfo("Dependent on MasterValue", changedOnMasterValueColumnIndex, 20, false);
                // Column 2 starts with an empty range. OnValueChanged supplies a range per cell
                // once the master value changes.
                c2.Range = Cntx.CreateStringDataSet(new AlfaStrArray(), false, true, false);

                // create third column, which is nonsensitive and affects submit
                info.CreateColInfo("Submit on change", submitColumnIndex, 20, false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;

                // create fourth column, which will be data set var
                info.CreateColInfo("Dependent on Submit", changedOnSubmitColumnIndex, 20);

                _presentationDataSet = ds;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnMasterPropertyValueChanged")]
        public void OnMasterPropertyValueChanged(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            AlfaPresentationDataSet dsPO = anObject as AlfaPresentationDataSet;
            if (dsPO == null)
            {
                return;
            }

            // The action name tells the two change behaviours apart: the submit column submits,
            // and the master column only notifies locally.
            if (anInfo.Name == "Submit")
            {
                // On submit - handle submitted values
                OnSubmitDataSet(dsPO, anInfo);
            }
            else
            {
                // local notification
                OnValueChanged(dsPO, anInfo);
            }
        }

        /// <summary>
        /// Answers a local change of the master value. Nothing is written to the row itself; the
        /// dependent cell's new range is returned through anInfo.Tag.
        /// </summary>
        private void OnValueChanged(AlfaPresentationDataSet aPoDs, AlfaActionInfo anInfo)
        {
            AlfaDataSet ds = aPoDs.DataSet;
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }

            // check row and column
            int rowId = anInfo.Row;
            int colIndex = anInfo.Column;
            // Out-of-range columns, unknown rows and a missing value all end the handler without
            // any update.
            if (colIndex < 0 || colIndex >= ds.Columns.Count)
            {
                return;
            }

            AlfaDataSetRow currentRow = ds.FindRowByRowID(rowId);
            if (currentRow == null)
            {
                return;
            }

            // get selected value
            AlfaValue av = anInfo.Argument as AlfaValue;
            if (av == null)
            {
                return;
            }

            // modify cell info
            AlfaDataSetCellInfo cellInfo = currentRow.GetCellInfo(changedOnMasterValueColumnIndex);
            if (cellInfo == null)
            {
                // cell info does not exist - create it
                cellInfo = AlfaPresentationDataSet.GetWebCellInfo(ds.Info, currentRow, ds.Info.GetColInfo(changedOnMasterValueColumnIndex));
                currentRow.Cells.Add(cellInfo);
            }

            AlfaDataSet x = Cntx.CreateDataSet(String.Empty, String.Empty);
            x.CopyFrom(_col1Range);

            // all rows in table VAL_COL_1_RANGE - are not selected
            x.ClearSelect();

            foreach (AlfaDataSetRow rr in x.Rows)
            {
                // Marks as selected only the template rows whose value equals the chosen master
                // value.
                rr.IsSelected = rr[0].Equals(av);
            }

            // set CellUpdateInfo to specify changed values
            AlfaDataSetUpdateInfo upd = new AlfaDataSetUpdateInfo(ds);
            upd.AddCellRangeUpdate(currentRow.RowID, changedOnMasterValueColumnIndex, x);

            // add AlfaDataSetUpdateInfo to anInfo.Tag
            anInfo.Tag = upd;
        }

        private void OnSubmitDataSet(AlfaPresentationDataSet poDs, AlfaActionInfo anInfo)
        {
        }

        #endregion
    }
}
