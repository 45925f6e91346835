/*
 * Dashboard editor handler that fills a connection list limited to connections for which the
 * current person, or one of that person's user groups, is responsible. It marks the connection
 * already set on the edited object as selected. It keeps that list so the description handler can
 * show the chosen connection's description. On a confirmed exit it refuses to proceed unless a
 * responsible user or at least one responsible user group is set.
 */
using System;
using System.Data;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Linq;

namespace ITPlanSolution
{
    /// <summary>
    /// Handler for editing of Dashboards
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class DevExpressDashboard_EditorHandler : ArtifactEditorHandler
    {
        #region Private constants
        private const string ConnectionClassName = "BriritorLocalDatasetsConnection";
        private const string ConnectionPropName = "Connection";
        private const string ResponsibleUserPropName = "ResponsibleUser";
        #endregion Private constants

        #region Private fields / properties
        /// <summary>
        /// Holds the list last built by OnGetConnections; OnGetConnectionDescription reads it and
        /// shows nothing until it has been filled.
        /// </summary>
        private AlfaDataSet _connections;
        #endregion Private fields / properties

        #region AlfaExecutable overrides
        #region OnEnterView
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
        }
        #endregion OnEnterView
        #endregion AlfaExecutable overrides

        #region IAlfaExecutable event handlers
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetConnections(
          IAlfaView aView,
          IAlfaControl aCtrl)	// the control requesting data
        {

            // QUERY current user and the user groups the user belongs to
            var currentUser = PersonManager.GetCurrentPerson(Cntx);
            var currentUserGroups = DEVEXDBD_DataManager.GetAllUserGroupsUserBelongsTo(Cntx);
            // With groups, this adds a second OR term and closes the parenthesis opened in the
            // Where on the next lines; without groups it only closes it, e.g. "(OR ResponsibleUser
            // CONTAINS <user>)".
            var groupsCond = currentUserGroups.Count > 0
                ? $" {ResponsibleUserGroupsPropName} CONTAINSOR {currentUserGroups.ToSqlString()})"
                : ")";

            var connQuery = new AlfaSql(ConnectionClassName, "Name,Description", "Name");
            connQuery.Where = "(OR ResponsibleUser CONTAINS " + currentUser.ToSqlString() + groupsCond;
            var connections = Cntx.GetDataSet(connQuery);

            var curConnectionRef = Cntx.GetRefValue(aView.BaseReference, ConnectionPropName);
            // Each row is set or cleared, so only rows whose reference equals the object's current
            // connection end up selected.
            foreach (var row in connections.Rows.Enumerate())
            {
                row.IsSelected = row.Reference.Equals(curConnectionRef);
            }

            aCtrl.DataSet = connections;

            _connections = connections;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetConnectionDescription(
          IAlfaView aView,
          IAlfaControl aCtrl)	// the control requesting data
        {
            // Cleared first so that every early return below leaves an empty description rather
            // than a stale one.
            aCtrl.Data = string.Empty;

            if (_connections is null)
                return;

            var connRef = Cntx.GetRefValue(((AlfaView)aView).BaseInstance, ConnectionPropName);
            if (AlfaReference.IsNullOrEmpty(connRef))
                return;

            // The description is looked up only among the cached rows, so a connection the current
            // person cannot access yields an empty description.
            var row = _connections.Rows.Enumerate().FirstOrDefault(r => connRef.Equals(r.Reference));
            if (row == null)
                return;

            aCtrl.Data = row.GetString(_connections.GetColIndex("Description"), true);
        }
        #endregion IAlfaExecutable event handlers

		#region Briritor EditorHandler

        #region OnExitView
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // The check runs only when the dialog is confirmed; a cancelled exit goes straight to
            // the base handler.
            if (bRes)
            {
                // Specifying user / groups IS MANDATORY.
                if (AlfaReference.IsNullOrEmpty(Cntx.GetRefValue(aView.BaseReference, ResponsibleUserPropName))
                    && Cntx.GetRefArrayValue(aView.BaseReference, ResponsibleUserGroupsPropName).Count == 0)
                {
                    // Thrown before base.OnExitView, so the base exit processing is skipped when
                    // neither a user nor a group is set.
                    throw new AlfaSolutionException(SolTr.Translate("Authorized User or at least one Authorized User Group must be assigned."));
                }
            }

            base.OnExitView(aView, bRes);
        }
        #endregion OnExitView
        #endregion Briritor EditorHandler
    }
}
