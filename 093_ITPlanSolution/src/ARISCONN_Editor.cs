/*
 * Edits an object that stores a named connection from the shared configuration, together with
 * tenant, database, method filter, versioning state and change list number. OnEnterView must run
 * first, because it loads the configuration into config and the name list into connections, and
 * the control, button and helper methods then read both. Choosing a connection copies its settings
 * only into fields that are still empty. The versioning state decides whether the change list
 * number can be edited. The test button opens a connection from the object's current values and
 * always releases it again.
 */
using System;
using QuanoLix;
using AlfaCore;

using PrideRen;

using MibeNor;

namespace ITPlanSolution
{
   [AlfaClass("EditorHandler")]
    public class ARISCONN_Editor : ArtifactEditorHandler
   {
        /// <summary>
        /// Set in OnEnterView and read by SetConnectionValues and OnTestConnection, which therefore
        /// need OnEnterView to have run first.
        /// </summary>
        ArisApiConfig config;
        /// <summary>
        /// Names offered in the connection drop-down; it starts as an empty array, so
        /// OnGetConnections still has a list if OnEnterView stopped before filling it.
        /// </summary>
        AlfaStrArray connections = new AlfaStrArray();

        public ARISCONN_Editor()
        { }
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            try
            {
                config = ArisApiConfig.GetConfig(Cntx);
                connections = config.GetConnectionNames();
                string conn = Cntx.GetStrValue(aView.BaseReference, "Connection");
                // A new object has no connection yet, so it gets the first configured name and
                // that connection's settings; if no connection is configured it stays empty.
                // Otherwise the stored name is adjoined to the list so the drop-down can show it.
                if (conn == "")
                {
                    if (connections.Count > 0)
                    {
                        conn = connections[0];
                        Cntx.PutValue(aView.BaseReference, "Connection", conn);
                        SetConnectionValues(aView, conn);
                    }
                }
                else
                    connections.Adjoin(conn);
                // Sorting comes after the possible Adjoin, so the stored name is ordered with the
                // rest.
                connections.Sort();
                // Runs on every entry, so a missing versioning state gets its default and the
                // change list field starts in the matching enabled state.
                UpdateChangeList(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Builds the list anew on each request and selects the object's current
                // connection, so a changed value shows as selected.
                AlfaDataSet conns = Cntx.CreateStringDataSet(connections, false, false);
                string conn = Cntx.GetStrValue(aView.BaseReference, "Connection");
                conns.Select(conn, true);
                aCtrl.DataSet = conns;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSubmitConnection(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Uses the connection as stored on the object; because SetConnectionValues fills
                // only empty fields, values the user already entered are kept.
                string conn = Cntx.GetStrValue(aView.BaseReference, "Connection");
                SetConnectionValues(aView, conn);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSubmitVersionState(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Applies the versioning rules again after the user changes the state.
                UpdateChangeList(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        void UpdateChangeList(IAlfaView aView)
        {
            // An empty state is stored as Workspace, so later reads and the switch below see a
            // value.
            string state = Cntx.GetStrValue(aView.BaseReference, "VersioningState");
            if (state == "")
            {
                state = "Workspace";
                Cntx.PutValue(aView.BaseReference, "VersioningState", state);
            }

            AlfaControl edtCL = aView.FindControl("edtChangeListNumber") as AlfaControl;
            if (edtCL != null)
            {
                // Workspace and Current Version clear the change list number and lock its field;
                // Change List unlocks it and keeps the number; any other state changes neither.
                switch (state)
                {
                    case "Workspace":
                        Cntx.ClearValue(aView.BaseReference, "ChangeListNumber");
                        edtCL.Enabled = false;
                        break;
                    case "Current Version":
                        Cntx.ClearValue(aView.BaseReference, "ChangeListNumber");
                        edtCL.Enabled = false;
                        break;
                    case "Change List":
                        edtCL.Enabled = true;
                        break;
                }
            }
        }
        void SetConnectionValues(IAlfaView aView, string aConnection)
        {
            // An unknown name yields no connection and leaves the object unchanged.
            ArisApiConnection connection = config.FindConnection(aConnection);
            if (connection != null)
            {
                if (Cntx.GetStrValue(aView.BaseReference, "Tenant") == "")
                    Cntx.PutValue(aView.BaseReference, "Tenant", connection.Auth_Tenant);
                if (Cntx.GetStrValue(aView.BaseReference, "Database") == "")
                    Cntx.PutValue(aView.BaseReference, "Database", connection.ArisDB);
                if (Cntx.GetStrValue(aView.BaseReference, "MethodFilter") == "")
                    Cntx.PutValue(aView.BaseReference, "MethodFilter", connection.MethodFilter);
                if (Cntx.GetStrValue(aView.BaseReference, "VersioningState") == "")
                    Cntx.PutValue(aView.BaseReference, "VersioningState", connection.VersioningState);
                // A return of int.MinValue counts as no number set, so only then is the
                // connection's number copied.
                if (Cntx.GetIntValue(aView.BaseReference, "ChangeListNumber") == int.MinValue)
                    Cntx.PutValue(aView.BaseReference, "ChangeListNumber", connection.ChangeListNumber);
            }
        }
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnTestConnection(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Cleared first so an earlier result is not left showing if the manager cannot
                // even be created.
                AlfaControl txtMsg = aView.FindControl("txtMessage") as AlfaControl;
                if (txtMsg != null)
                    txtMsg.Data = "";

                ArisApiManager mgr = new ArisApiManager(Cntx, config);
                try
                {
                    // Both success text and the exception message go to the message control; a
                    // failed test does not set the view's error state.
                    mgr.InitConnection(aView.BaseReference);
                    if (txtMsg != null)
                        txtMsg.Data = SolTr.Translate("The database connection is valid.");
                }
                catch (Exception ex)
                {
                    if (txtMsg != null)
                        txtMsg.Data = ex.Message;
                }
                finally
                {
                    // Runs whether or not the connection opened; an exception from releasing it
                    // reaches the outer catch.
                    mgr.ReleaseConnection();
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
   }
}
