/*
 * Extends the component editor for objects tied to a platform. OnEnterView first runs the base
 * setup. It then caches the owner's platform and that platform's template in two fields, and locks
 * controls the object cannot change. The three data handlers use those fields to fill their lists:
 * the platform's nested parts, and the template's tiers and layers. Each handler returns without
 * setting data when the field it needs is empty. Because of this, OnEnterView must run before
 * them.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class COML_EditorHandler : COM_EditorHandler
    {
        /// <summary>
        /// Stays empty when the owner has no platform or the platform has no template; OnGetTiers
        /// and OnGetLayers leave their controls without data in that case.
        /// </summary>
        AlfaReference platformTemplateRef = AlfaReference.Empty;
        /// <summary>
        /// Platform of the owning object; OnGetAssignedPlatforms lists its parts only when this is
        /// set.
        /// </summary>
        AlfaReference platformRef = AlfaReference.Empty;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            // Stops when the base component setup has already failed, so the view is not changed
            // further.
            if (aView.ErrorState.IsError)
                return;
            try
            {
                platformRef = Cntx.GetRefValue(aView.BaseReference, "Owner.Platform");
                if (!platformRef.IsEmpty)
                    platformTemplateRef = Cntx.GetRefValue(platformRef, "PlatformTemplate");
                // Without a template there are no tiers or layers to choose from, so both pickers
                // are disabled. This also happens when there is no platform, because the template
                // field then stays empty.
                if (platformTemplateRef.IsEmpty)
                {
                    IAlfaControl ctrl = aView.FindControlByProperty("Tier");
                    if (ctrl != null)
                        ctrl.Enabled = false;

                    ctrl = aView.FindControlByProperty("Layer");
                    if (ctrl != null)
                        ctrl.Enabled = false;
                }
                // An object linked to a component cannot change its Type, and for a "Service"
                // component its Standard flag is locked too.
                AlfaReference componentRef = Cntx.GetRefValue(aView.BaseReference, "Component");
                if (!componentRef.IsEmpty)
                {
                    string compType = Cntx.GetStrValue(componentRef, "Type");
                    IAlfaControl ctrl = aView.FindControlByProperty("Type");
                    if (ctrl != null)
                        ctrl.Enabled = false;

                    if (compType == "Service")
                    {
                        ctrl = aView.FindControlByProperty("Standard");
                        if (ctrl != null)
                            ctrl.Enabled = false;
                    }

                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Lists every part reached from the platform through "ConsistsOf", recursively, sorted by
        /// name and version. The two columns are joined into Name with " v." between them, so a
        /// part "Server" with version "2" shows as "Server v.2". Parts already in the object's
        /// "AssignedPlatforms" are preselected.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAssignedPlatforms(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (platformRef.IsEmpty)
                    return;

                AlfaRefArray refs = Cntx.GetRefArrayValue(platformRef, "ConsistsOf");
                // A platform with no direct parts leaves the control without a data set.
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
        /// Lists the template's tiers by Position, labelled as "Position. Name", for example "1.
        /// Frontend". An inserted row 0 acts as the empty choice. That row is selected when the
        /// object has no tier or its tier is not one of this template's tiers.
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
        /// Same pattern as OnGetTiers but for the template's "Layers": rows are ordered by Position
        /// and labelled as "Position. Name", with row 0 as the empty choice. Row 0 is selected when
        /// the object's layer is unset or not among the template's layers.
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
