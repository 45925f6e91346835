/*
 * Lets the user pick which tiers and layers of a platform view stay visible, stored as HiddenTiers
 * and HiddenLayers relations on the base object. OnEnterView loads the platform view for the
 * object's owner and drops the Position and Icon columns. The two control handlers check every row
 * except the hidden ones. On a confirmed exit, unchecked rows form the new hidden set, and
 * UpdateRelations applies only the difference from the stored set.
 */
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class PLATVIEW_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Shared across the handlers: the Tiers and Layers datasets given to the controls are the
        /// same objects whose row selection OnExitView reads back.
        /// </summary>
        private PlatformManager.PlatformView platformView;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference pt = Cntx.GetRefValue(aView.BaseReference, AttributeName.Owner);
                platformView = PlatformManager.GetPlatformView(Cntx, pt, true); // dohledá odpovídající model layers a tier
                if (platformView != null)
                {   // vyhoď zbytečné atributy
                    if (platformView.Tiers != null)
                        platformView.Tiers.RemoveColumns(AttributeName.Position + "," + AttributeName.Icon);
                    if (platformView.Layers != null)
                        platformView.Layers.RemoveColumns(AttributeName.Position + "," + AttributeName.Icon);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTiers(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (platformView == null || platformView.Tiers == null) return;
                AlfaRefArray hiddenTiers = Cntx.GetRefArrayValue(aView.BaseReference, AttributeName.HiddenTiers);
                // všechny
                AlfaDataSet ds = platformView.Tiers;
                // A row is checked unless it appears in the hidden list: tiers A, B and C with
                // HiddenTiers {B} leave A and C checked.
                ds.SelectAll(true);
                // zak. ty co jsou v HiddenTiers - nejsou odškrtnuté na template
                ds.Select(hiddenTiers, false);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetLayers(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (platformView ==  null || platformView.Layers == null) return;
                AlfaRefArray hiddenLayers = Cntx.GetRefArrayValue(aView.BaseReference, AttributeName.HiddenLayers);
                // všechny
                AlfaDataSet ds = platformView.Layers;
                ds.SelectAll(true);
                // zak. ty co jsou v HiddenLayers - nejsou odškrtnuté na template
                ds.Select(hiddenLayers, false);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes) return; // nothing to do
            // save changes
            try
            {
                // When platformView or a dataset is null, that part is skipped and the stored
                // relations stay as they were.
                if (platformView != null)
                {   // tiers
                    if (platformView.Tiers != null)
                    {   // update HiddenTiers on Platform View
                        AlfaRefArray currHiddenTiers = Cntx.GetRefArrayValue(aView.BaseReference, AttributeName.HiddenTiers);
                        AlfaRefArray newHiddenTiers = new AlfaRefArray();
                        // The hidden set is the complement of the selection, so a newly added tier
                        // that the user leaves checked is never stored.
                        foreach (AlfaDataSetRow row in platformView.Tiers.Rows)
                        {
                            if (!row.IsSelected)        // nevybrané v editoru tak je skryjeme
                                newHiddenTiers.Add(row.Reference);
                        }
                        UpdateRelations(currHiddenTiers, newHiddenTiers, aView.BaseReference, AttributeName.HiddenTiers);
                    }
                    if (platformView.Layers != null)
                    {   // layers
                        AlfaRefArray currHiddenLayers = Cntx.GetRefArrayValue(aView.BaseReference, AttributeName.HiddenLayers);
                        AlfaRefArray newHiddenLayers = new AlfaRefArray();
                        foreach (AlfaDataSetRow row in platformView.Layers.Rows)
                        {
                            if (!row.IsSelected)    // nevybrané v editoru tak je skryjeme
                                newHiddenLayers.Add(row.Reference);
                        }
                        UpdateRelations(currHiddenLayers, newHiddenLayers, aView.BaseReference, AttributeName.HiddenLayers);
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }

        private void UpdateRelations(AlfaRefArray oldRefs, AlfaRefArray newRefs, AlfaReference aBaseRef, string aProperty)
        {
            // Only the changes are written: an old set of {B} and a new set of {C} add C and
            // remove B, while an unchanged set makes no calls.
            foreach (AlfaReference reference in newRefs.Difference(oldRefs))
                Cntx.AddRelation(aBaseRef, aProperty, reference);
            foreach (AlfaReference reference in oldRefs.Difference(newRefs))
                Cntx.RemoveRelation(aBaseRef, aProperty, reference);
        }
    }
}
