/*
 * Runs an editor view that changes an object's release status and comment. OnEnterView caches the
 * base reference, current status and comment, and builds the list of target statuses. Admins get
 * every status in the definition, and other users get only the transitions allowed from the
 * current status. Two data callbacks fill status controls, one with the full status set and one
 * with the permitted targets, and both preselect the current status. On a confirmed exit, the
 * status manager is called only if the selected status or the comment differs from the cached
 * values, so OnEnterView must run before the other handlers.
 */
using System;

using AlfaCore;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ObjectReleaseStatusEditorHandler : AlfaExecutable
    {
        protected AlfaReference baseRef = AlfaReference.Empty;
        protected string curStatus = "";
        protected string curComment = "";
        /// <summary>
        /// Statuses offered as targets. This list starts empty and stays empty, apart from the
        /// current status, when no release status definition exists.
        /// </summary>
        protected AlfaStrArray toStats = new AlfaStrArray();

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            baseRef = aView.BaseReference;
            curStatus = Cntx.GetStrValue(baseRef, "Status", false);
            curComment = Cntx.GetStrValue(baseRef, "Comment");
            AlfaReleaseStatusDef def = Cntx.ReleaseStatusManager.GetReleaseStatusDef(baseRef);
            if (def != null)
            {
                // Admins can jump to any status in the comma-separated StatusSet, while other
                // users are limited by the definition's transition rules from the current status.
                if (Cntx.RightsManager.IsAdminUser())
                    toStats = new AlfaStrArray(def.StatusSet, ',');
                else
                    toStats = def.GetChangeToStatusSet(curStatus);
                CreateStatusControlHint(aView, def);
            }
            // The current status is put in front when missing so the control can still show it as
            // selected. For example, current "Draft" with allowed {"Review","Released"} gives
            // Draft, Review, Released.
            if (!toStats.Contains(curStatus))
                toStats.Insert(0, curStatus);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetCurrentStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReleaseStatusDef def = Cntx.ReleaseStatusManager.GetReleaseStatusDef(baseRef);
                AlfaStrArray dataSetValues = new AlfaStrArray(def.StatusSet, ',');

                aCtrl.DataSet = Cntx.CreateStringDataSet(dataSetValues, false, false, false);
                // Display texts are translated in place, and the current status is then selected
                // so the control opens on it.
                CommonUtil.TranslateMMDataSet(aCtrl.DataSet);
                aCtrl.DataSet.Select(curStatus, true);
            }
            catch (Exception ex)
            {
                // Failures are recorded on the view's error state rather than thrown back to the
                // caller.
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = Cntx.CreateStringDataSet(toStats, false, false, false);
                CommonUtil.TranslateMMDataSet(aCtrl.DataSet);
                aCtrl.DataSet.Select(curStatus, true);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (bRes)
                {
                    IAlfaControl cmntCtrl = aView.FindControl("Comment");
                    // The comment counts as changed only when a Comment control exists. Without
                    // one, an empty comment is passed along with a status change.
                    bool isCmntCtrlPresent = false;
                    string aComment = "";
                    if (cmntCtrl != null)
                    {
                        isCmntCtrlPresent = true;
                        aComment = aView.GetControlValue("Comment", true);
                    }

                    AlfaDataSet ds = aView.GetControlDataSet("NewStatus");
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        // Only the first selected row of NewStatus is used, and the loop stops
                        // after it.
                        for (int i = 0; i < ds.Count; i++)
                        {
                            if (ds[i].IsSelected)
                            {
                                string newStat = ds.GetString(i, "Name", false);
                                // For example, status unchanged but the comment edited with the
                                // control present still triggers the change call. Status and
                                // comment both unchanged makes no call.
                                if (!newStat.Equals(curStatus) || (isCmntCtrlPresent && !aComment.Equals(curComment)))
                                    Cntx.ReleaseStatusManager.ChangeObjectsStatus(baseRef, newStat, aComment);
                                // The cached values are refreshed even when no change call was
                                // made.
                                curStatus = newStat;
                                curComment = aComment;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Joins "Name - translated hint" for each status that has a hint, separated by CRLF.
        /// Statuses without a hint are skipped, so A(x), B(no hint), C(y) gives "A - x\r\nC - y".
        /// The same text goes to both status controls when present.
        /// </summary>
        private void CreateStatusControlHint(IAlfaView aView, AlfaReleaseStatusDef aDef)
        {
            if (aDef == null || aDef.Statuses.Count == 0)
                return;
            IAlfaControl curStatusCtrl = aView.FindControl("CurrentStatus");
            IAlfaControl newStatusCtrl = aView.FindControl("NewStatus");
            string statHint = "";
            for (int i = 0; i < aDef.Statuses.Count; i++)
            {
                AlfaReleaseStatus status = aDef.Statuses[i];
                if (!String.IsNullOrEmpty(status.Hint))
                {
                    if (!String.IsNullOrEmpty(statHint))
                        statHint += "\r\n";
                    statHint += status.Name + " - " + Tr.TranslateMM(status.Hint);
                }
            }
            if (curStatusCtrl != null)
                curStatusCtrl.UserHint = statHint;
            if (newStatusCtrl != null)
                newStatusCtrl.UserHint = statHint;
        }
    }
}
