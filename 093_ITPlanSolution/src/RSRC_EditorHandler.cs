/*
 * Extends the artifact editor with three fields. The Provider control shows the provider's
 * reference image, and a new instance takes that image text as its Name. The Requestor field shows
 * the project for a resource plan requestor. The cost type list is a tree built from the union of
 * cost types. Base artifact handling runs on entry in every case, but on exit only when the dialog
 * is confirmed.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class RSRC_EditorHandler : ArtifactEditorHandler
    {
        #region Constructors ----------------------------------------------------

        public RSRC_EditorHandler()
            : base()
        {
        }

        #endregion

        #region Methods ---------------------------------------------------------

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // Base handling runs first, so the steps below see the state the artifact editor sets
            // up.
            base.OnEnterView(aView);

            try
            {
                IAlfaControl ctrl = aView.FindControlByProperty("Provider");
                if (ctrl != null)
                {
                    AlfaReference provRef = Cntx.GetRefValue(aView.BaseReference, "Provider");
                    AlfaRefImage refImg = Cntx.ModelSource.GetRefImage(provRef);

                    ctrl.RefImage = refImg;

                    // Only new instances get their Name from the provider image. Existing names
                    // are not overwritten when the editor is reopened.
                    if (Cntx.IsInstanceNew(aView.BaseReference))
                        Cntx.PutValue(aView.BaseReference, "Name", refImg.Image);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRequestor(IAlfaView aView, AlfaControl aCtrl)
        {
            try
            {
                AlfaReference requestorRef = Cntx.GetRefValue(aView.BaseReference, "Requestor");

                // For a ResourcePlan requestor, the control keeps the plan reference but shows the
                // image text of the plan's Project. Any other requestor shows its own reference
                // image.
                if (Cntx.GetClassName(requestorRef) == "ResourcePlan")
                {
                    AlfaReference projRef = Cntx.GetRefValue(requestorRef, "Project");
                    AlfaRefImage refImgPlan = Cntx.ModelSource.GetRefImage(projRef);

                    aCtrl.RefImage = new AlfaRefImage(requestorRef, refImgPlan.Image);
                }
                else
                {
                    AlfaRefImage refImg = Cntx.ModelSource.GetRefImage(requestorRef);
                    aCtrl.RefImage = refImg;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetCostTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Cost types are collected for the "Project" attribute name. The union is turned
                // into an automatic configuration before the tree is built.
                string providerAttrName = "Project";

                MonetaryManager monetaryMgr = new MonetaryManager(Cntx);
                MonetaryTypeConfig types = monetaryMgr.GetCostTypesUnion(providerAttrName).CreateAutoConfig();
                AlfaDataSet ds = monetaryMgr.CreateTreeStyleDataSet(types, true);

                AlfaReference curRef = Cntx.GetRefValue(aView.BaseReference, "CostType");
                // Preselects the stored CostType in the tree before the control receives the data
                // set.
                ds.Select(curRef, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // On cancel the base exit handling is skipped entirely.
            if (bRes)
                base.OnExitView(aView, bRes);
        }
        #endregion
    }
}
