/*
 * Lets the user merge records that share an IT Pedia model ID. On entry it loads every row of the
 * edited class whose ITP_CMODEL_ID occurs more than once in COMPONENT. The presentation callback
 * shows those rows with an editable boolean Make Master column, and the change callback records,
 * per model ID, the chosen master and the rows whose cell was cleared. On exit, each master's
 * other rows have their references repointed to the master and are then deleted. The column
 * indexes and both dictionaries are shared between the callbacks, so OnEnterView must run before
 * the others.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ITPedia_MergeDuplicates : AlfaExecutable
    {
        #region Fields

        /// <summary>
        /// Positions in the presented data set, set by OnGetSourceObjects and read by the change
        /// and exit callbacks; both stay -1 until the first presentation.
        /// </summary>
        private int _idxColMakeMaster = -1, _idxColITPId = -1;
        /// <summary>
        /// The IT Pedia ID text is both the SQL column alias and the name matched in
        /// OnGetSourceObjects to find _idxColITPId, so the two uses must stay identical.
        /// </summary>
        private string _colMakeMaster = Tr.Translate("Make Master"), _colITPCModelId = "ITP_CMODEL_ID", _colITPCModelID_DisplayTxt = Tr.Translate("IT Pedia ID");
        private string _colAlfaREFSTR = "REFSTR";
        private const string _prtObjCtrlName = "prtShowDuplicates";
        private string _sClassName = string.Empty;
        /// <summary>
        /// Model ID to the reference marked as master; a dictionary, so each model ID has at most
        /// one master.
        /// </summary>
        private Dictionary<string, AlfaReference> _dtMasterItems;
        /// <summary>
        /// Model ID to the references whose Make Master cell was last set to an empty value; these
        /// rows are shown empty and are neither repointed nor deleted at exit.
        /// </summary>
        private Dictionary<string, List<AlfaReference>> _dtItemsExcluded;
        private AlfaDataSet _dsITPediaDuplicates;

        #endregion Fields

        #region Methods

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            _sClassName = Cntx.GetClassName(aView.BaseReference);
            _dtMasterItems = new Dictionary<string, AlfaReference>();
            _dtItemsExcluded = new Dictionary<string, List<AlfaReference>>();
            // The EXISTS subquery groups COMPONENT by ITP_CMODEL_ID and keeps IDs that occur more
            // than once. For example, IDs A, A and B return only the two A rows. Ordering by model
            // ID keeps duplicates next to each other in the grid.
            string sSql = $"SELECT compParent.{_colAlfaREFSTR}, compParent.ID as 'ID', compParent.NAME as 'Name', compParent.VERSION as 'Version', " +
                $"compParent.{_colITPCModelId} as '{_colITPCModelID_DisplayTxt}', compParent.OBJECTSTATE as 'Object State', " +
                $"compParent.STATUS as 'Status', compParent.STARTDATE as 'Start Date', compParent.ENDDATE as 'End Date' " +
                $"from {_sClassName} compParent " +
                "where EXISTS " +
                $"(SELECT comx.ITP_CMODEL_ID FROM COMPONENT comx where comx.ITP_CMODEL_ID is not null and comx.ITP_CMODEL_ID = compParent.ITP_CMODEL_ID " +
                "group by comx.ITP_CMODEL_ID having COUNT(*) > 1) order by ITP_CMODEL_ID";
            _dsITPediaDuplicates = Cntx.ModelSource.GetDataSetSql(sSql);
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetSourceObjects(AlfaPresentationDataSet anObject)
        {
            int iCol;
            AlfaDataSet anDatast;
            try
            {
                anDatast = Cntx.CreateDataSet();
                // With no duplicate rows the method returns before anObject.DataSet is assigned.
                if (_dsITPediaDuplicates == null || _dsITPediaDuplicates.Rows == null || !_dsITPediaDuplicates.Rows.Any())
                    return;
                anDatast.Info = new AlfaDataSetInfo();

                anDatast.Info.ShowRowNumbers = true;
                anDatast.Info.ShowSelectRowColumn = false;
                anDatast.Info.PersistClientSideState = true;

                iCol = 0;
                // Each source column is copied read-only, the ID column's position is remembered
                // and REFSTR is hidden. iCol is captured by the lambda, so afterwards it equals
                // the number of source columns.
                _dsITPediaDuplicates.Columns.ForEach(srcCol =>
                {
                    AlfaDataSetColInfo dsInfo = new AlfaDataSetColInfo(srcCol, iCol);
                    dsInfo.ReadOnly = true;
                    anDatast.Info.Columns.Add(dsInfo);
                    anDatast.Columns.Add(srcCol);
                    if (srcCol.Equals(_colITPCModelID_DisplayTxt, StringComparison.OrdinalIgnoreCase))
                        _idxColITPId = iCol;
                    if (srcCol.Equals(_colAlfaREFSTR, StringComparison.OrdinalIgnoreCase))
                        dsInfo.IsVisible = false;
                    iCol++;
                });
                // Make Master is appended after all source columns. SubmitDataSet makes each edit
                // send the data set back, which is what reaches OnMasterPropertyValueChanged.
                _idxColMakeMaster = iCol;
                AlfaDataSetColInfo dsInfoMakeMaster = new AlfaDataSetColInfo(_colMakeMaster, iCol);
                dsInfoMakeMaster.ReadOnly = false;
                dsInfoMakeMaster.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.SubmitDataSet;
                anDatast.Info.Columns.Add(dsInfoMakeMaster);
                anDatast.Columns.Add(_colMakeMaster);
                //Value Type
                if (anDatast.ValueTypes == null)
                {
                    // The source value types fill every slot except the last, which is then typed
                    // Boolean for Make Master.
                    anDatast.ValueTypes = new AlfaValueType[anDatast.Columns.Count];
                    _dsITPediaDuplicates.ValueTypes.CopyTo(anDatast.ValueTypes, 0);
                }
                anDatast.ValueTypes[_idxColMakeMaster] = AlfaValueType.Boolean;

                for (int iRow = 0; iRow < _dsITPediaDuplicates.Rows.Count; iRow++)
                {
                    AlfaDataSetRow curRow = anDatast.AddEmptyRow();
                    AlfaReference curRef = _dsITPediaDuplicates.GetReference(iRow, _colAlfaREFSTR);

                    curRow.Reference = curRef;

                    int iIdxDataSet = -1;
                    // Values are copied by position, which works because anDatast's columns were
                    // added in the same order as the source columns.
                    foreach (var srcCol in _dsITPediaDuplicates.Columns)
                    {
                        iIdxDataSet++;
                        var curVal = _dsITPediaDuplicates.GetValue(iRow, srcCol);
                        curRow.Values[iIdxDataSet].Set(curVal);
                    }

                    string sITPCModelID = curRow.GetString(_idxColITPId, true);
                    //Set Make Master Value
                    curRow.Values[_idxColMakeMaster].Set("");
                    if (_dtMasterItems.ContainsKey(sITPCModelID))
                    {
                        if (_dtMasterItems[sITPCModelID].Equals(curRef))
                            curRow.Values[_idxColMakeMaster].Set(true);
                        else
                        {
                            if (_dtItemsExcluded.ContainsKey(sITPCModelID) && _dtItemsExcluded[sITPCModelID].Contains(curRef)) { } //Empty
                            else
                            {
                                //Deselect Item
                                curRow.Values[_idxColMakeMaster].Set(false);
                            }
                        }
                    }

                }

                anObject.DataSet = anDatast;
            }
            catch (Exception ex)
            {
                // Errors are logged and put on the view's error state, so anObject keeps no new
                // data set.
                LogHelper.WriteError(LogSubjects.General, ex.Message, ex, false, "OnGetSourceObjects");
                anObject.View.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnMasterPropertyValueChanged")]
        public virtual void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {

            //Identify Updated Value
            var curVal = anObject.LatestUpdateInfo;
            // No changed cells means no rescan is requested.
            if (curVal == null || !curVal.Any())
                return;

            curVal.DoForEach(item =>
            {
                bool bIsSelected = item.Row.GetBool(_idxColMakeMaster);
                string sITPCModelID = item.Row.GetString(_idxColITPId, true);
                AlfaReference curRef = item.Row.Reference;

                //Update Master
                if (bIsSelected)
                {
                    // Selecting a row replaces any earlier master for its model ID. Ticking R2
                    // after R1 makes R2 the master, and R1 shows false on the next rebuild.
                    if (!_dtMasterItems.ContainsKey(sITPCModelID))
                        _dtMasterItems.Add(sITPCModelID, curRef);
                    _dtMasterItems[sITPCModelID] = curRef;
                }
                else
                {
                    // Unticking removes the master entry only when that row is the current master,
                    // so unticking a non-master leaves the master in place.
                    if (_dtMasterItems.ContainsKey(sITPCModelID) && _dtMasterItems[sITPCModelID].Equals(curRef))
                    {
                        _dtMasterItems.Remove(sITPCModelID);
                    }
                }

                //Update Excluded List
                string sUpdValue = item.NewValue.ToString();
                if (!_dtItemsExcluded.ContainsKey(sITPCModelID))
                    _dtItemsExcluded.Add(sITPCModelID, new List<AlfaReference>());
                // The reference is removed first and re-added only for an empty new value. As a
                // result each reference appears at most once, and setting true or false takes it
                // off the list.
                _dtItemsExcluded[sITPCModelID].Remove(curRef);
                if (string.IsNullOrWhiteSpace(sUpdValue))
                    _dtItemsExcluded[sITPCModelID].Add(curRef);


            });

            // Rescan makes the grid rebuild through OnGetSourceObjects so the true, false and
            // empty states reflect the updated dictionaries.
            anInfo.RescanAfterExecution = true;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // If the duplicates control or its data set is missing, the method returns before the
            // try block, so nothing is merged and the base instance is not deleted. bRes is not
            // read here.
            IAlfaControl prtShowdupsCtrl = aView.FindControl(_prtObjCtrlName);
            if (prtShowdupsCtrl == null)
                return;
            PageableDataSetBasedPO presPO = prtShowdupsCtrl.PresentationObject as PageableDataSetBasedPO;
            AlfaDataSet anUpdatedDs = presPO.DataSet;
            if (anUpdatedDs == null)
                return;
            try
            {
                Dictionary<AlfaReference, List<AlfaReference>> dtMasterSubReferences = new Dictionary<AlfaReference, List<AlfaReference>>();

                _dtMasterItems.DoForEach(mstItems =>
                {
                    // Collects the other rows sharing the master's model ID. A master with no such
                    // rows gets no entry and triggers no update.
                    var curFilteredItems = anUpdatedDs.Rows.Where(r => r.GetString(_idxColITPId, true) == mstItems.Key && !r.Reference.Equals(mstItems.Value)).Select(item => item.Reference);
                    if (curFilteredItems == null || !curFilteredItems.Any()) return;
                    //Remove excluded items
                    dtMasterSubReferences[mstItems.Value] = new List<AlfaReference>();

                    curFilteredItems.DoForEach(item =>
                    {
                        // Cleared rows are left out, so they keep their references and survive the
                        // delete.
                        if (_dtItemsExcluded.ContainsKey(mstItems.Key) && _dtItemsExcluded[mstItems.Key].Contains(item)) { }
                        else
                            dtMasterSubReferences[mstItems.Value].Add(item);
                    });
                });



                //Perform Updates
                MergeProcessing(dtMasterSubReferences);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Application, ex.Message, ex, false, "OnExitView");
            }
            finally
            {
                // The base instance is deleted even when the merge throws. Merge errors are only
                // logged and are not set on the view.
                Cntx.DeleteInstance(aView.BaseReference);
            }
        }

        private void MergeProcessing(Dictionary<AlfaReference, List<AlfaReference>> dtMasterSubReferences)
        {
            // For each master, LocalComponent and PlatformElement references are repointed and
            // then Component's Domain is filled. All deletes run after every update, so references
            // are moved before their targets are removed.
            dtMasterSubReferences.DoForEach(item =>
            {
                AlfaRefArray anChildRefs = new AlfaRefArray();
                anChildRefs.AddRange(item.Value);
                UpdateLocalComponent(item.Key, anChildRefs);
                UpdatePlatformElement(item.Key, anChildRefs);
                UpdateComponent(item.Key, anChildRefs);
            });

            PerformDelete(dtMasterSubReferences);
        }

        private void UpdateLocalComponent(AlfaReference anMasterRef, AlfaRefArray anChildRefs)
        {
            string sClassName = "LocalComponent";
            ExecuteUpdate(sClassName, anMasterRef, anChildRefs);

        }

        private void UpdatePlatformElement(AlfaReference anMasterRef, AlfaRefArray anChildRefs)
        {
            string sClassName = "PlatformElement";
            ExecuteUpdate(sClassName, anMasterRef, anChildRefs);
        }

        private void UpdateComponent(AlfaReference anMasterRef, AlfaRefArray anChildRefs)
        {
            string sClassName = "Component";
            string sPropName = "Domain";
            var curMstInst = Cntx.ModelSource.GetInstance(anMasterRef);
            if (curMstInst == null)
                return;
            // Domain is copied only when the master has none.
            if (curMstInst.GetRefValue(sPropName).GetReferences().Any())
                return;
            var curFilterInst = Cntx.ModelSource.GetDataSet(anChildRefs, sPropName, string.Empty);
            if (curFilterInst == null || curFilterInst.Count == 0)
                return;
            AlfaReference anDomainRef = AlfaReference.Empty;
            // The last non-empty Domain among the duplicates wins. For example, child domains
            // empty, D1 and D2 give D2.
            curFilterInst.Rows.ForEach(item =>
            {
                var curValue = item.GetReference(0);
                if (curValue.IsEmpty)
                    return;
                anDomainRef = curValue;
            });
            if (anDomainRef.IsEmpty)
                return;

            string sUpdSqr = $"Update {sClassName} set DOMAIN = {anDomainRef.ToSqlString()} where REFSTR in ({anMasterRef.ToSqlString()})";
            Cntx.ModelSource.ExecuteNativeSqlDirect(sUpdSqr);

        }

        private void ExecuteUpdate(string sClassName, AlfaReference anMasterRef, AlfaRefArray anChildRefs)
        {
            // Repoints every row of the class whose COMPONENT is any of the duplicates to the
            // master, in one native SQL statement.
            string sUpdSqr = $"Update {sClassName} set COMPONENT = {anMasterRef.ToSqlString()} where COMPONENT in {anChildRefs.ToString_AQL()}";
            Cntx.ModelSource.ExecuteNativeSqlDirect(sUpdSqr);
        }

        private void PerformDelete(Dictionary<AlfaReference, List<AlfaReference>> dtMasterSubReferences)
        {
            // All duplicates of all masters are gathered and deleted in a single call; a master
            // with an empty list adds nothing.
            AlfaRefArray anDeleteRefs = new AlfaRefArray();
            dtMasterSubReferences.DoForEach(kvpair =>
            {
                kvpair.Value.ForEach(item =>
                {
                    anDeleteRefs.Add(item);
                });
            });
            //Delete items in one go
            Cntx.ModelSource.DeleteInstances(anDeleteRefs);
        }
        #endregion Methods
    }
}
