/*
 * Two editor handlers pick data sources for an instance. BriritorDBConn_Editor uses a REST client
 * built in OnEnterView to list connection names. It filters them to active ones for the connection
 * combo and derives the allowed classes from the chosen connection's implemented classes. It also
 * runs a connection test. The client, the name list and the last-seen connection are fields, so
 * the data callbacks rely on OnEnterView having run first. The abstract local-dataset handler
 * lists available source items, marks the instance's included ones and stores the selected names.
 * Its two subclasses only choose which connection source to create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaCore.Rest.v2;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BriritorDBConn_Editor : ArtifactEditorHandler
    {
        /// <summary>
        /// Created and initialized in OnEnterView. The callbacks dereference it directly, so they
        /// need the view to have been entered.
        /// </summary>
        protected AlfaRestClient restClient = null!;
        private AlfaStrArray connections = new AlfaStrArray();
        /// <summary>
        /// Tracks which connection the class list last matched. OnGetClasses compares it with the
        /// combo to decide whether to restore stored selections.
        /// </summary>
        private string currConnection = "";

        public BriritorDBConn_Editor() { }

        #region EVENTS

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                restClient = new AlfaRestClient(Cntx.ModelSource);
                restClient.Init();

                connections = restClient.GetConnectionNames();

                string sCurrConn = Cntx.GetStrValue(aView.BaseReference, "Connection");
                // With no stored connection and no server connections, the instance stays empty
                // and nothing is written.
                if (sCurrConn == "")
                {
                    if (connections.Count > 0)
                    {
                        // The first name is taken before the Sort below, so the default is the
                        // first in server order, not alphabetically first.
                        sCurrConn = connections[0];
                        Cntx.PutValue(aView.BaseReference, "Connection", sCurrConn);
                        SetConnectionValues(aView, sCurrConn);
                    }
                }
                else
                    connections.Adjoin(sCurrConn);

                connections.Sort();

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Re-applies values for the connection currently stored on the instance, typically after
        /// the user changes the combo.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSubmitConnection(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string sConnection = Cntx.GetStrValue(aView.BaseReference, "Connection");
                SetConnectionValues(aView, sConnection);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        private void SetConnectionValues(IAlfaView aView, string aConnection)
        {
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);
        }

        #endregion

        #region CONTROLS EVENTS

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet allConn = Cntx.CreateStringDataSet(connections, false, false);
                AlfaDataSet resConn = new AlfaDataSet();
                resConn.AddColumn("Name", AlfaValueType.String);

                string sConnInst = Cntx.GetStrValue(aView.BaseReference, "Connection");
                // Sets currConnection to the stored connection, which OnGetClasses later compares
                // with the combo value.
                currConnection = sConnInst;
                for (int i = 0; i < allConn.Count; i++)
                {
                    RestConnectionInfo? connInfo = restClient.FindConnectionByName(allConn.GetString(i, "Name"));
                    // Only names the client can resolve and that are active appear. The stored
                    // connection is selected only if it survives this filter.
                    if (connInfo is not null && connInfo.IsActive)
                    {
                        resConn.AddRow("");
                        resConn.PutValue(resConn.Count - 1, "Name", allConn.GetString(i, "Name"));
                        if (sConnInst == allConn.GetString(i, "Name"))
                            resConn.Select(sConnInst, true);
                    }
                }


                aCtrl.DataSet = resConn;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Builds the allowed-class list from the stored connection's implemented classes. A named
        /// entry adds that class; an entry with only a parent adds every subclass of it. Classes
        /// are kept only when found and having a table, and each name appears at most once.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray lstClasses = new AlfaStrArray();
                AlfaStrArray? children = null;

                string sConnection = Cntx.GetStrValue(aView.BaseReference, "Connection");

                if (!string.IsNullOrEmpty(sConnection))
                {
                    var connInfo = restClient.FindAlfaRestConnection(sConnection);

                    for (int i = 0; i < connInfo.ImplementedToClasses.Count; i++)
                    {
                        var implementedClassInfo = connInfo.ImplementedToClasses[i];
                        if (!string.IsNullOrEmpty(implementedClassInfo.Name))
                        {
                            Cntx.GetClassSettings(implementedClassInfo.Name);
                            AlfaClass? clss = Cntx.ModelSource.FindClassByName(implementedClassInfo.Name);
                            if (clss != null && clss.HasTable && !lstClasses.Contains(connInfo.ImplementedToClasses[i].Name))
                                lstClasses.Add(connInfo.ImplementedToClasses[i].Name);
                        }
                        else if(!string.IsNullOrEmpty(implementedClassInfo.Parent))
                        {
                            children = Cntx.ModelSource.GetAllSubClassesNames(implementedClassInfo.Parent);
                            for (int j = 0; j < children.Count; j++)
                            {
                                Cntx.GetClassSettings(children[j]);
                                AlfaClass? child = Cntx.ModelSource.FindClassByName(children[j]);
                                if (child != null && child.HasTable && !lstClasses.Contains(children[j]))
                                    lstClasses.Add(children[j]);
                            }
                        }
                    }
                }

                AlfaDataSet resClasses = Cntx.CreateStringDataSet(lstClasses, true, false);
                AlfaStrArray selectedClasses = Cntx.GetStrArrayValue(aView.BaseReference, "AllowedClasses");

                // Example: currConnection is "A" and the user switches the combo to "B". This call
                // sees the mismatch, selects nothing and records "B". A later call with "B" still
                // selected re-applies the stored AllowedClasses.
                AlfaControl? cmb = aView.FindControl("cmbConnection") as AlfaControl;
                if (cmb is not null)
                {
                    if (currConnection == cmb.Data)
                    {
                        for (int i = 0; i < selectedClasses.Count; i++)
                        {
                            resClasses.Select(selectedClasses[i], true);
                        }
                    }
                    else
                        currConnection = cmb.Data;
                }

                aCtrl.DataSet = resClasses;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Mirrors the selected rows of cmbAllowedClasses into this control as a read-only list of
        /// choices.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetSelectedClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaControl? cmbClasses = aView.FindControl("cmbAllowedClasses") as AlfaControl;
                if (cmbClasses == null)
                    return;
                AlfaDataSet selectedClasses = new AlfaDataSet();
                
                // CopyFrom takes the source's shape and Clear empties it, so rows are then added
                // only for selected entries.
                selectedClasses.CopyFrom(cmbClasses.DataSet);
                selectedClasses.Clear();
                
                for (int i = 0; i < cmbClasses.DataSet.Count; i++)
                {
                    if (cmbClasses.DataSet[i].IsSelected)
                    {
                        var newRow = cmbClasses.DataSet[i].CreateCopy(true);
                        // The copies are unselected so the mirror list shows them plainly, while
                        // the source rows keep their own selection.
                        newRow.IsSelected = false;
                        selectedClasses.AddRow(newRow, false);
                    }
                }
                aCtrl.DataSet = selectedClasses;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// The result is shown in txtMessage instead of the error state, so a failing test shows as
        /// red text and is not raised as a view error.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnTestConnection(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaControl? txt = aView.FindControl("txtMessage") as AlfaControl;
                if (txt is not null)
                {
                    txt.Data = "";
                }

                try
                {
                    restClient.TestConnection(aView.BaseReference);

                    if (txt is not null)
                    {
                        txt.Data = SolTr.Translate("The connection is valid.");
                        txt.Style.Font.Color = Color.Green;
                    }
                }
                catch (Exception ex)
                {
                    if (txt is not null)
                    {
                        txt.Data = "";
                        if (ex.InnerException is not null)
                        {
                            // Example: inner "timeout", outer "failed" gives "timeout\n\nfailed".
                            txt.Data = ex.InnerException.Message + "\n\n";
                        }
                        txt.Data += ex.Message;
                        txt.Style.Font.Color = Color.Red;
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only for failures outside the test call itself, such as finding the
                // message control.
                aView.ErrorState.Set(e);
            }
        }

        #endregion
    }

    /// <summary>
    /// Base for editors that pick local dataset sources. Subclasses must assign _connSource in
    /// their OnEnterView after calling the base one, which loads _inst.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public abstract class BriritorLocalDatasetsConnection_EditorHandler : ArtifactEditorHandler
    {
        private AlfaInstance? _inst;
        /// <summary>
        /// Set only by subclasses. The data callbacks use it and _inst without checks, so they
        /// depend on the view having been entered.
        /// </summary>
        internal LocalDataSetConnectionSource _connSource;

        #region EVENTS

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                _inst = Cntx.GetInstance(aView.BaseReference);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
        #endregion

        #region CONTROLS ASSIGNED EVENTS

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetDataSetProviders(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // A name set gives quick lookup when marking which available items the instance
                // already includes.
                var includedDataSetProviders = new HashSet<string>(_connSource.GetIncludedSourceItems(_inst!).Select(conn => conn.Name));

                AlfaDataSet allDataSetProviders = Cntx.CreateDataSet();
                allDataSetProviders.AddColumn("Name", AlfaValueType.RefImage);
                foreach (var providerInfo in _connSource.GetAvailableSourceItems())
                {
                    AlfaDataSetRow row = allDataSetProviders.AddEmptyRow();
                    // The RefImage value carries the item's reference and caption for display. Tag
                    // keeps the plain Name that OnSubmitDataSetProviders reads back.
                    row.Values[0].Set(new AlfaRefImage(providerInfo.AlfaRef, providerInfo.Caption));
                    row.Reference = providerInfo.AlfaRef;
                    if (includedDataSetProviders.Contains(providerInfo.Name))
                        row.IsSelected = true;
                    row.Tag = providerInfo.Name;
                }

                // Sorting runs after selection flags are set, so each row keeps its flag when
                // reordered.
                allDataSetProviders.SortByColumn("Name");

                aCtrl.DataSet = allDataSetProviders;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Lists only the included items, using the same column layout and sort as the full list.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetSelectedDataSetProviders(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var dsProviders = Cntx.CreateDataSet();
                dsProviders.AddColumn("Name", AlfaValueType.RefImage);
                foreach (var repInfo in _connSource.GetIncludedSourceItems(_inst!).Select(rep => new AlfaRefImage(rep.AlfaRef, rep.Caption)))
                {
                    var newRow = dsProviders.AddEmptyRow();
                    newRow.Reference = repInfo.Reference;
                    newRow.Values[0].Set(repInfo);
                }

                dsProviders.SortByColumn("Name");

                aCtrl.DataSet = dsProviders;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSubmitDataSetProviders(IAlfaView aView, IAlfaControl aCtrl)
        {
            // No try/catch here, so a failure propagates to the caller. A null or empty dataset
            // returns early and the stored value is left unchanged.
            var ds = aCtrl.DataSet;
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            // Collects the Tag of each selected row, which OnGetDataSetProviders set to the item's
            // Name.
            var providersNames = new AlfaStrArray(
                ds.Rows.Enumerate().Where(r => r.IsSelected)
                .Select(r => (string)r.Tag)
                .ToArray());

            // Stores the chosen names as a string array; with no row selected this writes an empty
            // array.
            Cntx.PutValue(aView.BaseReference, "Connection", providersNames);
        }
        #endregion
    }

    /// <summary>
    /// Uses the reports connection source.
    /// </summary>
    public class BriritorLocalDatasetReportsConnection_EditorHandler : BriritorLocalDatasetsConnection_EditorHandler
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                _connSource = new LocalDataSetReportsConnectionSource(Cntx);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
    }

    /// <summary>
    /// Uses the views connection source.
    /// </summary>
    public class BriritorLocalDatasetsViewConnection_EditorHandler : BriritorLocalDatasetsConnection_EditorHandler
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                _connSource = new LocalDataSetViewsConnectionSource(Cntx);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
    }
}
