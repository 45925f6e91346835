/*
 * Applies one edited value from a data workbench grid to many rows at once in a dialog, then
 * writes the accepted changes back. OnEnterView takes the sender presentation dataset from the
 * view globals and switches the workbench's edit manager into bulk mode. The first
 * OnGetPresentationData call builds ds, a copy of the sender's grid cut down to the rows in its
 * LatestUpdateInfo with the new value already applied, plus the snapshot dsInitial. Submit edits
 * inside the dialog are rescanned by HandleFieldEdit. On a confirmed exit, every editable cell
 * that differs from dsInitial is saved through the edit manager, either inside a transaction or,
 * in a wizard step, by updating the instances directly.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataActionRules;
using PrideRen;
using PrideRen.DataWorkbench;
using MibeNor.Model.Configuration.DataSetConfiguration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BulkUpdateDialog_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Presentation dataset of the grid that opened the dialog; its LatestUpdateInfo names the
        /// rows and column being bulk edited.
        /// </summary>
        private AlfaPresentationDataSet sender;
        private AlfaDataWorkbench _dataWorkbench;
        private DataWorkbenchEditionManager editManager;
        /// <summary>
        /// Set after the first OnGetPresentationData so the dataset is built only once and later
        /// refreshes keep the dialog's edits.
        /// </summary>
        private bool bInitialized;
        /// <summary>
        /// Set when some rows rejected the new value, and reported through OnlyFewRowsUpdated.
        /// </summary>
        private bool bAppliedOnlyPartial;

        private AlfaDataSet ds;
        private AlfaDataSet dsInitial; //backup version for ds, it will only be changed once to store the initial values
        private AlfaRefArray selRefs = new AlfaRefArray();

        public BulkUpdateDialog_EditorHandler()
        {


        }

        private void SetViewSize(IAlfaView aView)
        {
            AlfaView anAlfaView = (AlfaView)aView;
            // The dialog grows with the content: 3 selected rows and 4 visible columns give a
            // height of 300 and a width of 800.
            anAlfaView.Height = 150 + 50 * ((AlfaDataSet)sender.DataSet).SelectedIndexes.Count;
            anAlfaView.Width = 200 + 150 * _dataWorkbench.GetVisibleColumnsByCurrentPerspective(null)!.Count;
        }


        [AlfaMethod("ViewHandler", "OnMasterPropertyValueChanged")]
        public void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Only the Submit action is handled; other master property changes are ignored.
            if (anInfo.Name == "Submit")
                HandleFieldEdit(anObject, anInfo);
        }

        /// <summary>
        /// Skips cells that did not change or cannot take the value and throws on the first cell
        /// carrying a failure message, which leaves any later cells unscanned. The edit manager
        /// rescans the rest.
        /// </summary>
        private void HandleFieldEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bReadOnly = false)
        {
            var updatedCells = anObject.LatestUpdateInfo;
            if (updatedCells == null || !updatedCells.Any())
                return;

            AlfaDataSet ds = anObject.DataSet;
            if (bReadOnly || AlfaDataSet.IsNullOrEmpty(ds))
                return;

            foreach (CellUpdateInfo cellUpdate in updatedCells)
            {
                if (!cellUpdate.IsChanged || !cellUpdate.CanSetUpdatedValue)
                    continue;

                if (!String.IsNullOrEmpty(cellUpdate.FailedMessage))
                    throw new AlfaSolutionException(cellUpdate.FailedMessage);

                editManager.RescanUpdatedCell(anObject.DataSet, cellUpdate);
            }
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                aView.CheckUniqueKey = false;

                //this is the way to get the sender
                sender = aView.Globals["dw-bulkupdate-sender"] as AlfaPresentationDataSet;
                // If the sender global is missing, the dereference throws and the error lands in
                // the view's ErrorState, as it does for a sender whose view is not owned by a data
                // workbench.
                _dataWorkbench = sender.View.ViewDef.OwnerTag as AlfaDataWorkbench;
                if (_dataWorkbench == null)
                    throw new AlfaSolutionException("Bulk editor is only supported for data workbench.");

                editManager = _dataWorkbench.EditManager;
                editManager.IsBulkEditor = true;
                // The unboxing throws unless the global holds a bool.
                editManager.IsWizardStep = (bool)aView.Globals["dw-bulkupdate-iswizardstep"];

                // Runs last because it reads both sender and _dataWorkbench.
                SetViewSize(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!bInitialized)
                {
                    CreateDataSet(anObject);

                    editManager.CreateRolesTypeMap(ds, ds.GetRowReferences()); 

                    this.bInitialized = true;

                    // bAppliedOnlyPartial is set while CreateDataSet applies the sender's updates,
                    // so it can only be read after that call.
                    if (bAppliedOnlyPartial)                    
                        anObject.OnlyFewRowsUpdated = true;                    
                    else

                        anObject.OnlyFewRowsUpdated = false;

                }

                // A Point stored in the globals carries the row in X and the column in Y; it is
                // applied only when inside the grid and is then cleared so it is used once.
                object lastSelectedCell = anObject.View.Globals["last-selected-cell"];
                if (lastSelectedCell != null && lastSelectedCell is Point)
                {
                    Point cellIndices = (Point)lastSelectedCell;
                    int row = cellIndices.X;
                    int col = cellIndices.Y;
                    if (ds.Count > row && ds.Columns.Count > col)
                    {
                        ds.SelectCell(row, col, true);
                    }
                }
                anObject.View.Globals["last-selected-cell"] = null;

                // With selection off the user cannot change which rows are selected; the rows stay
                // as CreateDataSet selected them.
                ds.SelectionMode = DataSetSelMode.None;
                anObject.DataSet = ds;
                anObject.DataProvidingMode = DataFeedMode.Immediate;                
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Cancelling only leaves bulk mode; nothing is written.
            if (!bRes)
            {
                editManager.IsBulkEditor = false;
                return;
            }

            try
            {
                if (ds == null)
                    return;

                AlfaInstArray wizardInstances = new AlfaInstArray();
                HashSet<AlfaReference> instancesToReload = new HashSet<AlfaReference>();
                // A transaction is opened only outside wizard steps; in a wizard step the changed
                // instances are collected and written directly in the finally block.
                if (!editManager.IsWizardStep)
                    Cntx.StartTransaction();

                List<DataActionRulesExecutionInfo> dataActionRulesExecInfos = new List<DataActionRulesExecutionInfo>();

                bool wasExecutionFinished = false;
                try
                {
                    for (int row = 0; row < ds.Count; ++row)
                    {
                        AlfaDataSetRow currRow = ds[row];
                        // Rows that are not selected, or whose instance cannot be fetched for
                        // update, are skipped.
                        if (!currRow.IsSelected)
                        {
                            continue;
                        }

                        AlfaInstance instance = Cntx.GetInstanceForUpdate(currRow.Reference);
                        if (instance == null)
                        {
                            continue;
                        }

                        for (int col = 0; col < ds.Columns.Count; ++col)
                        {
                            AlfaDataSetCellInfo currCell = ds.GetCellInfo(row, col);
                            if (currCell == null)
                            {
                                continue;
                            }

                            if (!currCell.ReadOnly)
                            {
                                string curColNName = ds.Columns[col];
                                AlfaValue newCellValue = ds.GetValue(row, curColNName);

                                dsInitial.GetCellInfo(row, col);
                                AlfaValue initialCellValue = dsInitial.GetValue(row, curColNName);

                                //if initial and current values differ then save the new one (empty to non-empty transition also counts a value change)
                                if ((initialCellValue == null && newCellValue != null)
                                    || (initialCellValue != null && newCellValue == null)
                                    || (((initialCellValue != null) && (!initialCellValue.Equals(newCellValue))))
                                )
                                {
                                    // Because dsInitial was copied before the sender's value was
                                    // applied, the bulk-edited cell normally differs and is saved
                                    // here.
                                    editManager.SaveCellNewValue(ds, newCellValue, currRow, col);

                                    //save data action rules since we will not persist the changes directly in database, only stored in memory
                                    (string cName, string aName, AlfaReference baseObject) = editManager.GetTriggerDataActionsData(ds, currRow, col);
                                    // Rules are collected per changed cell only when the edit
                                    // manager names a base object and inline-editing data actions
                                    // exist for the returned names.
                                    if (baseObject != AlfaReference.Empty)
                                    {
                                        var dataActions = Cntx.ModelSource.DataActionManager.GetDataActionsForInlineEditing(cName, aName);
                                        if (dataActions.Count > 0)
                                        {
                                            DataActionRulesExecutionInfo info = new DataActionRulesExecutionInfo
                                            {
                                                DataActions = dataActions,
                                                BaseObject = baseObject
                                            };
                                            dataActionRulesExecInfos.Add(info);
                                        }
                                    }

                                    // Rows with at least one saved change get their instance
                                    // rights reloaded after the save.
                                    instancesToReload.Add(currRow.Reference);

                                    if (editManager.IsWizardStep)
                                    {
                                        wizardInstances.Add(instance);
                                    }
                                }

                                //keep a copy of the current value on the cell
                                if (newCellValue != null)
                                    currCell.Tag = newCellValue.GetCopy();
                                else
                                    currCell.Tag = null;
                            }
                        }

                    }

                    // Reached only if the loop completes; the finally block passes this flag to
                    // EndTransaction.
                    wasExecutionFinished = true;
                }
                finally
                {
                    if (!editManager.IsWizardStep)
                    {
                        // The collected rules are attached to the open transaction before it ends.
                        if (dataActionRulesExecInfos != null && dataActionRulesExecInfos.Count > 0)
                        {
                            Cntx.ModelSource.GetActiveTransaction().DataActionRulesExecInfos = dataActionRulesExecInfos;
                        }

                        var result = Cntx.EndTransaction(wasExecutionFinished);
                        // A transaction that did not execute or reported an error becomes an
                        // exception, caught below, with the error text included when there is one.
                        if (result != null && (!result.Executed || !String.IsNullOrEmpty(result.LastErrorMessage)))
                        {
                            if (!String.IsNullOrEmpty(result.LastErrorMessage))
                            {
                                throw new AlfaSolutionException(String.Format(SolTr.Translate("Your changes could not be applied. Please review the data or Cancel the operation. Error message: '{0}'."), result.LastErrorMessage));
                            }
                            else
                            {
                                throw new AlfaSolutionException(String.Format(SolTr.Translate("Your changes could not be applied. Please review the data or Cancel the operation."), result.LastErrorMessage));
                            }
                        }
                    }
                    else if (wasExecutionFinished && wizardInstances.Count > 0)
                    {
                        Cntx.ModelSource.UpdateInstancesDirect(wizardInstances, true, true, dataActionRulesExecInfos);
                    }
                }

                // Reached only when no exception occurred; the sender's updates are marked
                // applied.
                foreach (var ci in sender.LatestUpdateInfo)
                    ci.IsApplied = true;

                editManager.IsBulkEditor = false;

                editManager.ReloadInstanceRights(instancesToReload);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Builds ds from the sender's grid in this order: keeps only the rows named in
        /// LatestUpdateInfo, selects them, snapshots them into dsInitial, preselects the edited
        /// cell, applies the sender's value and registers the column ranges.
        /// </summary>
        private void CreateDataSet(AlfaPresentationDataSet po)
        {
            if (selRefs == null)
                selRefs = new AlfaRefArray();

            int colIndex = -1;

            foreach (CellUpdateInfo cellUpdate in sender.LatestUpdateInfo)
            {
                // After the loop colIndex holds the column of the last update, or -1 when there
                // was none.
                colIndex = cellUpdate.CellInfo.Col;
                selRefs.Add(cellUpdate.Row.Reference);               
            }

            ds = new AlfaDataSet();
            ds.CopyFrom(sender.DataSet);
            ds.Info.HandleBulkEditExternally = false;
            ds.Info.PersistClientSideState = false;
            ds.Info.DisableCellNavigation = true;
            // Rows not referenced by an update are dropped and the rest selected; these selected
            // rows are what OnExitView later iterates.
            ds.RemoveRowsIfNot(selRefs);
            ds.SelectAll();

            dsInitial = new AlfaDataSet();
            dsInitial.CopyFrom(ds); //keep a copy of the initial data set until Ok is pressed, to determine which cells needs to be updated

            // Selects the edited column in the first selected row only.
            if (colIndex > -1)
            {
                for (int i = 0; i < ds.Count; ++i)
                {
                    if (ds[i].IsSelected)
                    {
                        ds.SelectCell(i, colIndex, true);
                        break;
                    }
                }
            }

            editManager.ClearRegisteredColumnValues(ds);

            ApplyCellUpdatesFromSender(ds, po);

            for (int row = 0; row < ds.Count; ++row)
            {
                for (int col = 0; col < ds.Columns.Count; ++col)
                {
                    AlfaDataSetCellInfo currCell = ds.GetCellInfo(row, col);
                    // Columns with a value range have it registered with the edit manager before
                    // the column values are saved.
                    if (currCell?.Range != null)
                    {
                        editManager.RegisterColumnHeadersRange(currCell.Range, col);
                    }
                }
            }

            editManager.SaveDataSetRegisteredColumnValues(ds);           
        }

        /// <summary>
        /// Checks the new value against the column's property range definitions once for all rows,
        /// then replaces each target cell with a copy of the sender's cell info, applying the value
        /// only on rows found valid.
        /// </summary>
        private void ApplyCellUpdatesFromSender(AlfaDataSet dataSet, AlfaPresentationDataSet po)
        {
            var cellUpdates = sender?.LatestUpdateInfo?.ToArray();
            if (cellUpdates == null || cellUpdates.Length == 0) return;

            // Only the first update's value and column are used for the range check.
            var cu = cellUpdates[0];  // All updates share same value
            var val = cu.NewValue;

            var invalidRowRefs = po.GetInvalidRowRefsForPropertyRangeDefinitions(
                val,
                dataSet.Info.GetColInfo(cu.CellInfo.Col)?.QueryProperty,
                cellUpdates
            );

            // Apply updates only to valid rows
            foreach (var update in cellUpdates)
            {
                // Rows are matched by RowID; updates for rows not in the dialog are skipped.
                var targetRow = dataSet.FindRowByRowID(update.Row.RowID);
                if (targetRow == null) continue;

                bool isValid = !invalidRowRefs.Contains(targetRow.Reference);
                // The flag is also written back onto the sender's update object.
                update.CanSetUpdatedValue = isValid;

                // Remove existing cell
                var colIndex = update.CellInfo.Col;
                var originalCell = new AlfaDataSetCellInfo(update.CellInfo);
                targetRow.RemoveCellInfo(colIndex);
                targetRow.Cells.Add(originalCell);

                // Apply new update
                var updateInfo = new CellUpdateInfo(
                    targetRow,
                    originalCell,
                    update.NewValue,
                    update.RangeSelectedindices,
                    null,
                    false)
                {
                    CanSetUpdatedValue = isValid
                };

                if (isValid)
                {
                    updateInfo.Apply();
                    editManager.RescanUpdatedCell(dataSet, updateInfo);
                }
                else
                {
                    // Mark the cell as failed to apply the changes
                    originalCell.FailedToApplyChanges = true;
                    // One rejected row is enough to mark the dialog as only partly applied.
                    bAppliedOnlyPartial = true;
                }
            }
        }

    }
}
