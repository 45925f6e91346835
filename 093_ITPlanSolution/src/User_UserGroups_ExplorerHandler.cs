/*
 * Lists the current user's groups under the expanded node as leaf nodes ordered by name. Nothing
 * is added when the rights manager has no person reference, when the user has no groups, or when
 * the group records return no rows.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class User_UserGroups_ExplorerHandler : AlfaExecutable
    {
        #region Public Methods
        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (Cntx.RightsManager.PersonRef.IsEmpty)
                {
                    return;
                }
                AlfaRefArray ar = Cntx.RightsManager.UserGroups;
                if (ar.Count == 0)
                {
                    return;
                }
                // The expanded node itself is never consulted, so any node this handler serves
                // shows the same list.
                AlfaDataSet ds = Cntx.GetDataSet(ar, "Name", "Name");
                if (ds.Count == 0)
                {
                    return;
                }
                for (int i = 0; i < ds.Count; i++)
                {
                    string name = ds.GetString(i, "Name");
                    // Each node takes the row's reference and Name, and the groups are leaves.
                    aNode.CreateNode(new AlfaRefImage(ds[i].Reference, name),
                        ds[i].Stereotype).CanHaveNodes = false;
                }
            }
            catch (Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion //Public Methods

    }
}
