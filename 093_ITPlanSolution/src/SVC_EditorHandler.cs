/*
 * Edits a service-related artifact, handling its integration connections and, for method
 * parameters, its business data. Connections load lazily, at most once per handler, the first time
 * either connection control asks for data. That load fills the usage list, the current master
 * usage and the pool of available connections. The exit handler runs the base exit first and, if
 * connections were loaded, syncs usages with the master and release selections: it flags the
 * master, creates missing usages and deletes the ones no longer chosen. Business data is listed
 * from the usages of the method's operation, and its attributes are rebuilt from the currently
 * chosen BusinessData. On exit, ServiceOperationMethodParameter instances are validated and may
 * get a generated name.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    // Deriving from ArtifactEditorHandler due to unneeded Operation Type handling
    [AlfaClass("EditorHandler")]
    public class SVC_EditorHandler : ArtifactEditorHandler
    {
        #region Fields

        /// <summary>
        /// Set on the first InitConnections call and never reset, so the load runs once; OnExitView
        /// syncs connections only when it is true.
        /// </summary>
        private bool bInitConns;
        private IntegrationConnectionUsage masterUsage;
        private AlfaDataSet allConnDS;
        private AlfaDataSet dsBusinessData;
        private AlfaDataSet dsBusinessDataAttribute;
        /// <summary>
        /// Existing usages of the edited object; OnExitView removes kept entries from it and then
        /// deletes whatever remains, apart from the master's.
        /// </summary>
        private IntegrationConnectionUsageArray allUsages = new IntegrationConnectionUsageArray();
        private AlfaRefArray allConns = new AlfaRefArray();
        private AlfaReference masterConn = AlfaReference.Empty;

        #endregion Fields

        #region Methods

        private void InitConnections(IAlfaView aView)
        {
            if (!bInitConns)
            {
                // The flag is set before loading, so the load is not retried on a later call even
                // if it throws partway.
                bInitConns = true;
                allUsages = IntegrationConnectionManager.GetObjectConnections(Cntx as AlfaContext,
                    aView.BaseReference);
                masterUsage = allUsages.FindMaster();
                if (masterUsage != null)
                {
                    masterConn = masterUsage.Connection;
                }

                ServiceRegistryManager mgr = ServiceRegistryManager.GetManager(Cntx, aView);
                // With no manager, allConns stays empty and the list holds only the blank row.
                mgr?.GetAvailableConnections(allConns);
                allConnDS = Cntx.GetDataSet(allConns, "Name", "Name");
                // The blank row at index 0 carries AlfaReference.Empty, which stands for "no
                // connection".
                allConnDS.InsertRow(0, AlfaReference.Empty);
            }
        }
        
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetMasterConnection(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                InitConnections(aView);
                // Builds a fresh list rather than copying allConnDS, then selects the row whose
                // reference equals masterConn; with no master the Empty blank row is the one
                // selected.
                AlfaDataSet ds = Cntx.GetDataSet(allConns, "Name", "Name");
                ds.InsertRow(0, AlfaReference.Empty);
                aCtrl.DataSet = ds;
                for (int i = 0; i < ds.Count; i++)
                {
                    ds[i].IsSelected = ds[i].Reference.Equals(masterConn);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetReleaseConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                InitConnections(aView);
                // The master chosen in the IntegrationConnection control overrides the stored
                // masterConn, so the release list follows the current master choice rather than
                // the saved one.
                IAlfaControl master = aView.FindControl("IntegrationConnection");
                if (master != null && master.DataSet != null && master.DataSet.Selection.Count > 0)
                {
                    masterConn = master.DataSet.Selection[0];
                }

                AlfaRefArray usedConns = allUsages.GetConnectionReferences();
                AlfaDataSet ds = new AlfaDataSet();
                ds.CopyFrom(allConnDS);
                // Walks backwards so that RemoveAt(i) does not shift the rows still to be visited.
                // Removing the master keeps it out of the release list. With no master, the blank
                // Empty row matches and is removed.
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    if (ds[i].Reference.Equals(masterConn))
                    {
                        ds.Rows.RemoveAt(i);
                    }
                    else
                    {
                        // A connection starts selected when any existing usage, the master's
                        // included, refers to it.
                        ds[i].IsSelected = usedConns.Contains(ds[i].Reference);
                    }
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            base.OnExitView(aView, bRes);
            // Stops if the base exit reported an error, so no usages change after a failed base
            // save.
            if (aView.ErrorState.IsError)
            {
                return;
            }

            try
            {
                if (bInitConns)
                {
                    AlfaReference master = AlfaReference.Empty;
                    IAlfaControl ctrl = aView.FindControl("IntegrationConnection");
                    if (ctrl != null && ctrl.DataSet != null && ctrl.DataSet.Selection.Count > 0)
                    {
                        master = ctrl.DataSet.Selection[0];
                    }

                    AlfaRefArray conns = new AlfaRefArray();
                    ctrl = aView.FindControl("ReleaseConnections");
                    if (ctrl != null && ctrl.DataSet != null)
                    {
                        conns = ctrl.DataSet.Selection;
                    }

                    // Release connections require a master; the thrown exception is caught below
                    // and put into the view's error state.
                    if (conns.Count > 0 && master.IsEmpty)
                    {
                        throw new AlfaSolutionException(
                            SolTr.Translate("One of the connections must be selected as the master connection."));
                    }

                    // Example: old master A, new master C with no usage. A's
                    // IsMasterRepositoryRecord is cleared and a new usage for C is created with
                    // the master flag set to true.
                    if (masterUsage == null || !masterUsage.Connection.Equals(master))
                    {
                        // master has changed
                        if (masterUsage != null)
                        {
                            Cntx.GetInstanceForUpdate(masterUsage.Reference);
                            Cntx.PutValue(masterUsage.Reference, "IsMasterRepositoryRecord", false);
                        }

                        if (!master.IsEmpty)
                        {
                            masterUsage = allUsages.FindUsageByConnection(master);
                            if (masterUsage != null)
                            {
                                Cntx.GetInstanceForUpdate(masterUsage.Reference);
                                Cntx.PutValue(masterUsage.Reference, "IsMasterRepositoryRecord", true);
                            }
                            else
                            {
                                IntegrationConnectionManager.CreateUsageInstance(Cntx, aView.BaseReference, master, "", true);
                            }
                        }
                    }

                    // Each selected release connection either gets a new usage or is taken off
                    // allUsages, which marks it as kept.
                    for (int i = 0; i < conns.Count; i++)
                    {
                        IntegrationConnectionUsage usage = allUsages.FindUsageByConnection(conns[i]);
                        if (usage == null)
                        {
                            // we need to add new reference to this connection
                            IntegrationConnectionManager.CreateUsageInstance(Cntx, aView.BaseReference, conns[i], "", false);
                        }
                        else
                        {
                            // the reference exists, so we will not delete it.
                            allUsages.Remove(usage);
                        }
                    }

                    // all the remaining usages need to be deleted
                    for (int i = 0; i < allUsages.Count; i++)
                    {
                        // The master's usage is spared even though it is still in allUsages. For
                        // example, with usages A and B, master A and release connections none, B
                        // is deleted. With master C and release B, A is deleted.
                        if (!allUsages[i].Connection.Equals(master))
                        {
                            Cntx.DeleteInstance(allUsages[i].Reference);
                        }
                    }
                }

                // Runs for every exit that reaches this point, whether or not connections were
                // loaded; it does its own class check.
                if (!UpdateForSvcOpMethodParam(aView))
                {
                    bRes = false;
                }
                
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetBusinessData(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The list depends only on the method's operation, so it is built once and reused on
            // every later call.
            if (AlfaDataSet.IsNullOrEmpty(dsBusinessData))
            {
                PopulateBusinessData(aView);
            }

            if (AlfaDataSet.IsNullOrEmpty(dsBusinessData))
            {
                return;
            }

            AlfaDataSet ds = Cntx.CreateDataSet();
            ds.CopyFrom(dsBusinessData);
            AlfaReference selected = Cntx.GetRefValue(aView.BaseReference, "BusinessData");
            if (!selected.IsEmpty)
            {
                ds.Select(selected, true);
            }

            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetBusinessDataAttribute(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Always rebuilt, because the attribute list depends on the BusinessData chosen at the
            // moment of the call.
            PopulateBusinessDataAttribute(aView);

            if (AlfaDataSet.IsNullOrEmpty(dsBusinessDataAttribute))
            {
                return;
            }

            AlfaDataSet ds = Cntx.CreateDataSet();
            ds.CopyFrom(dsBusinessDataAttribute);
            AlfaReference selected = Cntx.GetRefValue(aView.BaseReference, "BusinessDataAttribute");
            if (!selected.IsEmpty)
            {
                ds.Select(selected, true);
            }

            AlfaIntArray sSelctedIndex = ds.SelectedIndexes;
            // The control receives display strings such as "Id (Int)" instead of the attribute
            // rows themselves.
            aCtrl.DataSet = CombineDataSet(ds, sSelctedIndex, new List<string>() { "Name", "Type" }, "{0} ({1})");
        }

        private void PopulateBusinessData(IAlfaView aView)
        {
            // Follows the base instance's Method to its Operation; the casts require the view to
            // be an AlfaView.
            AlfaRefValue methodRef = ((AlfaView)aView).BaseInstance.GetRefValue("Method");
            AlfaRefValue operRef = Cntx.GetInstance(methodRef.Datum).GetRefValue("Operation");

            AlfaReference baseRef = ((AlfaView)aView).BaseInstance.Reference;

            AlfaSql sql = new AlfaSql("BusinessDataUsage", "Data", "");
            // Lists BusinessDataUsage rows whose Object is that operation and takes their Data
            // references as the choices.
            sql.Where = $"Object = {operRef.Datum.ToSqlString()}";

            AlfaDataSet ds = Cntx.GetDataSet(sql);

            AlfaRefArray refs = new AlfaRefArray();
            for (int i = 0; i < ds.Count; i++)
            {
                refs.Add(ds.GetReference(i, "Data"));
            }

            dsBusinessData = Cntx.GetDataSet(refs, "Name,Version", "Name");
            dsBusinessData.InsertRow(0);
        }

        private void PopulateBusinessDataAttribute(IAlfaView aView)
        {
            // Cleared first, so that an empty BusinessData leaves no attributes from an earlier
            // choice behind.
            dsBusinessDataAttribute = null;
            AlfaReference busDataRef = Cntx.GetRefValue(aView.BaseReference, "BusinessData");
            if (busDataRef.IsEmpty)
            {
                return;
            }

            AlfaRefArray attrs = Cntx.GetRefArrayValue(busDataRef, "Attributes");
            dsBusinessDataAttribute = Cntx.GetDataSet(attrs, "Name,Type", "Name");
            dsBusinessDataAttribute.InsertRow(0);
        }

        private AlfaDataSet CombineDataSet(AlfaDataSet dsSource, AlfaIntArray sSelctedIndex, List<string> lstColmnNames, string sFormattedColumn)
        {
            try
            {
                AlfaStrArray lstCombinedAttributes = new AlfaStrArray();

                // For each row, the listed columns' non-blank values fill the format in order; a
                // row with no such values adds no string.
                for (int iIndex = 0; iIndex < dsSource.Rows.Count; iIndex++)
                {
                    AlfaStrArray lstValues = new AlfaStrArray();
                    lstColmnNames.ForEach(iColName =>
                    {
                        string Value = dsSource.GetString(iIndex, iColName);
                        if (!string.IsNullOrWhiteSpace(Value))
                        {
                            lstValues.Add(Value);
                        }
                    });

                    if (lstValues.Count > 0)
                    {
                        lstCombinedAttributes.Add(string.Format(sFormattedColumn, lstValues.ToArray()));
                    }
                }

                AlfaDataSet ds = Cntx.CreateStringDataSet(lstCombinedAttributes, false, true, false);

                if (sSelctedIndex.Count > 0)
                {
                    // Only the first selected index is carried over to the string set.
                    ds.Select(sSelctedIndex[0], true);
                }

                return ds;
            }
            catch
            {
                return dsSource;
            }
        }

        private bool UpdateForSvcOpMethodParam(IAlfaView aView)
        {
            string sClassName = ((AlfaView)aView).BaseInstance.Class.Name;

            // Only ServiceOperationMethodParameter instances, matched without regard to case, get
            // the attribute write-back and validation; every other class passes.
            if (!string.Equals("ServiceOperationMethodParameter", sClassName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // The chosen row in the ComboBox3 control is looked up by index in
            // dsBusinessDataAttribute, so that set must already be built, which
            // OnGetBusinessDataAttribute does.
            AlfaIntArray sSelctedIndex = ((IAlfaControl)aView.FindControl("ComboBox3")).DataSet.SelectedIndexes;
            if (sSelctedIndex.Count > 0)
            {
                AlfaReference oBusDataAttrRefForInstance = dsBusinessDataAttribute.Rows[sSelctedIndex[0]].Reference;

                if (!oBusDataAttrRefForInstance.IsEmpty)
                {
                    Cntx.PutValue(aView.BaseReference, "BusinessDataAttribute", oBusDataAttrRefForInstance);
                }
            }

            string sName = ((AlfaView)aView).BaseInstance.GetStrValue("Name").ToString();
            AlfaReference oBusDataRef = Cntx.GetRefValue(aView.BaseReference, "BusinessData");
            AlfaReference oBusDataAttrRef = Cntx.GetRefValue(aView.BaseReference, "BusinessDataAttribute");

            string sValidationMsg = ValidateInputValues(aView, sName, oBusDataRef, oBusDataAttrRef);

            if (!string.IsNullOrWhiteSpace(sValidationMsg))
            {
                aView.ErrorState.SetError(sValidationMsg);
                return false;
            }

            // A blank name is generated when a business data or attribute is set. The parts are
            // joined with no separator, blanks dropped: "Order", "2" and "Id" give "Order2Id".
            if (string.IsNullOrWhiteSpace(sName) && !(oBusDataRef.IsEmpty && oBusDataAttrRef.IsEmpty))
            {
                List<string> lstNameWithBusAndAttr = new List<string>()
                {
                    Cntx.GetStrValue(oBusDataRef, "Name"),
                    Cntx.GetStrValue(oBusDataRef, "Version"),
                    Cntx.GetStrValue(oBusDataAttrRef, "Name")
                };

                lstNameWithBusAndAttr.RemoveAll(string.IsNullOrWhiteSpace);
                Cntx.PutValue(aView.BaseReference, "Name", string.Concat(lstNameWithBusAndAttr));
            }
            return true;
        }

        private string ValidateInputValues(IAlfaView aView, string sName, AlfaReference oBusDataRef, AlfaReference oBusDataAttrRef)
        {
            string sMsg = string.Empty;
            string sDataType = ((AlfaView)aView).BaseInstance.GetStrValue("DataType").ToString();

            // The checks pass whenever BusinessData or BusinessDataAttribute is set. They fail
            // only with everything empty, with just a name, or with just a data type, and each
            // case has its own message.
            if (string.IsNullOrWhiteSpace(sName) && string.IsNullOrWhiteSpace(sDataType) && oBusDataRef.IsEmpty && oBusDataAttrRef.IsEmpty)
            {
                return SolTr.Translate("Name, Data Type, Business Data, Business Data Attribute - all fields cannot be empty.");
            }
            else if (!string.IsNullOrWhiteSpace(sName) && string.IsNullOrWhiteSpace(sDataType) && oBusDataRef.IsEmpty && oBusDataAttrRef.IsEmpty)
            {
                return SolTr.Translate("Data Type field cannot be empty.");
            }
            else if (!string.IsNullOrWhiteSpace(sDataType) && string.IsNullOrWhiteSpace(sName) && oBusDataRef.IsEmpty && oBusDataAttrRef.IsEmpty)
            {
                return SolTr.Translate("The name must be defined.");
            }

            return sMsg;
        }
        #endregion Methods
    }
}
