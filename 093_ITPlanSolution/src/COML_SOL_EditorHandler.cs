/*
 * Edits platform-bound component objects on top of the artifact editor base. OnEnterView caches
 * the owner's platform and its template in fields, disables the Tier and Layer pickers when there
 * is no template, and hides the Standard checkbox when the object has no linked Component. The
 * data handlers then read those fields. They build the list of the platform's recursive parts and
 * the template's tier and layer lists, and each returns without data when the field it needs is
 * empty.
 */
using System;
using System.Linq;
using PrideRen;
using ObdaLix;
using AlfaCore;
using QuanoLix;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class COML_SOL_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Stays empty when there is no platform or the platform has no template; it gates
        /// OnGetTiers and OnGetLayers.
        /// </summary>
        AlfaReference platformTemplateRef = AlfaReference.Empty;
        /// <summary>
        /// Owner's platform, read on entry; OnGetAssignedPlatforms does nothing while it is empty.
        /// </summary>
        AlfaReference platformRef = AlfaReference.Empty;
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            if (aView.ErrorState.IsError)
                return;
            try
            {
                platformRef = Cntx.GetRefValue(aView.BaseReference, "Owner.Platform");
                if (!platformRef.IsEmpty)
                    platformTemplateRef = Cntx.GetRefValue(platformRef, "PlatformTemplate");
                // Also true when there is no platform, because the template lookup was then
                // skipped.
                if (platformTemplateRef.IsEmpty)
                {
                    IAlfaControl ctrl = aView.FindControlByProperty("Tier");
                    if (ctrl != null)
                        ctrl.Enabled = false;

                    ctrl = aView.FindControlByProperty("Layer");
                    if (ctrl != null)
                        ctrl.Enabled = false;
                }

                // The Standard checkbox is hidden only when the control exists and the object has
                // no "Component" link.
                IAlfaControl std = aView.FindControl("cbxStandard");
                if (std != null && Cntx.GetRefValue(aView.BaseReference, "Component").IsEmpty)
                    std.Visible = false;

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Lists all parts reached from the platform through "ConsistsOf", labelled as name, then "
        /// v.", then version, with the object's "AssignedPlatforms" preselected. A platform without
        /// direct parts leaves the control without data.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAssignedPlatforms(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (platformRef.IsEmpty)
                    return;

                AlfaRefArray refs = Cntx.GetRefArrayValue(platformRef, "ConsistsOf");
                if (refs.Count == 0)
                    return;
                refs = Cntx.GetAllObjectsRecursive(refs, "ConsistsOf");
                AlfaDataSet ds = Cntx.GetDataSet(refs, "Name,Version", "Name,Version");
                ds.JoinColumns("Name,Version", "Name", " v.");
                refs = Cntx.GetRefArrayValue(aView.BaseReference, "AssignedPlatforms");
                if (refs.Count != 0)
                    ds.Select(refs, true);

                aCtrl.DataSet = ds;

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Tier list from the template, ordered by Position, labelled "Position. Name", with an
        /// inserted empty row 0. Row 0 is selected when the object's Tier is unset or belongs to
        /// another template.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTiers(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (platformTemplateRef.IsEmpty)
                    return;

                AlfaRefArray refs = Cntx.GetRefArrayValue(platformTemplateRef, "Tiers");

                AlfaDataSet ds = Cntx.GetDataSet(refs, "Position,Name", "Position");
                ds.JoinColumns("Position,Name", "Name", ". ");
                ds.InsertRow(0);
                AlfaReference tierRef = Cntx.GetRefValue(aView.BaseReference, "Tier");
                if (tierRef.IsEmpty || refs.IndexOf(tierRef) == -1)
                    ds.Select(0, true);
                else
                    ds.Select(tierRef, true);

                aCtrl.DataSet = ds;

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Layer list built the same way as the tier list. Row 0 is chosen when the stored Layer is
        /// empty or is not one of the template's "Layers".
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetLayers(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (platformTemplateRef.IsEmpty)
                    return;

                AlfaRefArray refs = Cntx.GetRefArrayValue(platformTemplateRef, "Layers");
                AlfaDataSet ds = Cntx.GetDataSet(refs, "Position,Name", "Position");
                ds.JoinColumns("Position,Name", "Name", ". ");
                ds.InsertRow(0);
                AlfaReference layerRef = Cntx.GetRefValue(aView.BaseReference, "Layer");
                if (layerRef.IsEmpty || refs.IndexOf(layerRef) == -1)
                    ds.Select(0, true);
                else
                    ds.Select(layerRef, true);

                aCtrl.DataSet = ds;

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
