/*
 * Extends the artifact editor with an icon-group picker, an icon preview grid, and removal of
 * indicators when the summary evaluation type changes. OnEnterView records the type at entry.
 * OnGetVisualization builds the icon grid from the stored Icons text and caches it per icon group.
 * OnExitView runs the base save, writes the possibly edited grid back to Icons, and compares the
 * new type with the recorded one.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using FlexCel.Core;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class CAPM_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// dsVis and currIconGroup form a cache: the grid is rebuilt only when the selected icon
        /// group differs from currIconGroup, so edits made to dsVis survive repeated presentation
        /// requests.
        /// </summary>
        AlfaDataSet dsVis = null;
        /// <summary>
        /// Type at entry; when it is Empty, no indicators are deleted on exit.
        /// </summary>
        AlfaReference oldEvaluationType = AlfaReference.Empty;
        string currIconGroup = "";

        public CAPM_EditorHandler()
            : base()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            if (aView.ErrorState.IsError)
            {
                return;
            }
            try
            {
                oldEvaluationType = Cntx.GetRefValue(aView.BaseReference, "SummaryEvaluationType");
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetVisualization(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                string iconGrp = Cntx.GetStrValue(anObject.BaseReference, "IconGroup");
                // With no icon group the cache is cleared, so choosing a group again rebuilds the
                // grid from the Icons text.
                if (iconGrp == "")
                {
                    dsVis = null;
                    anObject.DataSet = dsVis;
                    currIconGroup = "";
                    return;
                }
                if (iconGrp != currIconGroup)
                {
                    IndicatorVisualization vis = new IndicatorVisualization();
                    string sText = Cntx.GetStrValue(anObject.BaseReference, "Icons");
                    vis.SetIconsFromText(sText);
                    dsVis = vis.GetIconDataSet(Cntx.ModelSource, iconGrp);
                    currIconGroup = iconGrp;
                }
                anObject.DataSet = dsVis;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetIconGroups(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Lists the names of icon group definitions, inserts a blank first row, and
                // selects the object's current group.
                AlfaSql sql = new AlfaSql("ALFA_GUIDEF", "NAME", "NAME");
                sql.Where = "TYPE ='IconGroupDef'";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.InsertRow(0);
                string currIconGrp = Cntx.GetStrValue(aView.BaseReference, "IconGroup");
                ds.Select(currIconGrp, true);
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
            // On Cancel nothing runs, not even the base exit handling.
            if (!bRes)
            {
                return;
            }
            base.OnExitView(aView, bRes);
            if (aView.ErrorState.IsError)
            {
                return;
            }
            try
            {
                string iconGrp = Cntx.GetStrValue(aView.BaseReference, "IconGroup");
                if (iconGrp != "")
                {
                    // dsVis is null when no grid was built for the current group, and Icons is
                    // then left unchanged.
                    if (dsVis != null)
                    {
                        string sText = IndicatorVisualization.GetIconDataSetText(dsVis);
                        Cntx.PutValue(aView.BaseReference, "Icons", sText);
                    }
                }
                else
                {
                    Cntx.ClearValue(aView.BaseReference, "Icons");
                }
                AlfaReference newEvaluationType = Cntx.GetRefValue(aView.BaseReference, "SummaryEvaluationType");
                // When a type that was set at entry has changed, every CapabilityIndicator of the
                // old type is deleted, with no filter by map or object, and their relations are
                // not deleted.
                if (!oldEvaluationType.IsEmpty && !oldEvaluationType.Equals(newEvaluationType))
                {
                    // delete CapabilityIndicator's instances

                    AlfaDeleteSql del_sql = new AlfaDeleteSql("CapabilityIndicator");
                    del_sql.DeleteRelations = false;
                    del_sql.Where = "EvaluationType CONTAINS '" + oldEvaluationType + "'";
                    Cntx.ModelSource.ExecuteCommandSql(del_sql);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
