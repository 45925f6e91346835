/*
 * Fills the combos in a platform element's editor. Tier and layer lists come from the platform
 * template of the element's owner, sorted by Position and shown as "Position. Name", with a blank
 * first row for no choice. The icon list holds every system icon.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class PlatformElement_EditorHandler : AlfaExecutable
    {
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTiers(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // With no owner or template the control gets no dataset.
                AlfaReference pt = Cntx.GetRefValue(aView.BaseReference, AttributeName.Owner);
                if (pt.IsEmpty)
                    return;
                AlfaReference templ = Cntx.GetRefValue(pt, AttributeName.PlatformTemplate);
                if (templ.IsEmpty)
                    return;
                AlfaRefArray tiers = Cntx.GetRefArrayValue(templ, AttributeName.Tiers);
                AlfaDataSet ds = Cntx.GetDataSet(tiers, AttributeName.Position + "," + AttributeName.Name, AttributeName.Position);
                // Joins the two columns into Name: Position 2 and name "Web" become "2. Web".
                ds.JoinColumns(AttributeName.Position + "," + AttributeName.Name, AttributeName.Name, ". ");
                // Row 0 is the blank choice, selected when the element has no tier or its tier is
                // not on the template.
                ds.InsertRow(0);
                AlfaReference currTier = Cntx.GetRefValue(aView.BaseReference, AttributeName.Tier);
                if (currTier.IsEmpty || tiers.IndexOf(currTier) == -1)
                    ds.Select(0, true);
                else
                    ds.Select(currTier, true);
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
                AlfaReference pt = Cntx.GetRefValue(aView.BaseReference, AttributeName.Owner);
                if (pt.IsEmpty)
                    return;
                AlfaReference templ = Cntx.GetRefValue(pt, AttributeName.PlatformTemplate);
                if (templ.IsEmpty)
                    return;
                // The variable named tiers holds the template's layers; the blank row and
                // selection work as in OnGetTiers.
                AlfaRefArray tiers = Cntx.GetRefArrayValue(templ, AttributeName.Layers);
                AlfaDataSet ds = Cntx.GetDataSet(tiers, AttributeName.Position + "," + AttributeName.Name, AttributeName.Position);
                ds.JoinColumns(AttributeName.Position + "," + AttributeName.Name, AttributeName.Name, ". ");
                ds.InsertRow(0);
                AlfaReference currLayer = Cntx.GetRefValue(aView.BaseReference, AttributeName.Layer);
                if (currLayer.IsEmpty || tiers.IndexOf(currLayer) == -1)
                    ds.Select(0, true);
                else
                    ds.Select(currLayer, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetIcons(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaIconType iconType = AlfaIconType.System;
                // Gathers the names of all system icons and selects the one matching the element's
                // current Icon value.
                var test = Cntx.ModelSource.IconManager.GetAllIcons(iconType);
                AlfaStrArray iconNames = new AlfaStrArray(test.Count);
                foreach (var icon in test)
                {
                    iconNames.Add(icon.Name);
                }
                AlfaDataSet ds = Cntx.CreateStringDataSet(iconNames, true, true, false);
                string currIcon = Cntx.GetStrValue(aView.BaseReference, AttributeName.Icon, false);
                ds.Select(currIcon, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Cancelled);
            }
        }
    }
}
