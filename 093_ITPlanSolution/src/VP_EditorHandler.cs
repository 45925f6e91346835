/*
 * Vendor product editor handler. Entering remembers the ICTObject and Category references, and
 * locks Category when BelongsTo is set. A confirmed exit runs the base exit and validates the
 * object domain. It then passes any change of the remembered references to the version and vendor
 * product managers.
 */
using System;
using PrideRen;
using AlfaCore;
using QuanoLix;

using PO = PrideRen.AlfaPresentationObject;
using DPO = PrideRen.PageableDataSetBasedPO;

namespace ITPlanSolution {
  [AlfaClassAttribute("EditorHandler")]
  public class VP_EditorHandler : ArtifactEditorHandler {
    /// <summary>
    /// Captured on entry so the exit can tell whether the user changed them.
    /// </summary>
    AlfaReference oldCategory = AlfaReference.Empty;
    AlfaReference ictObject = AlfaReference.Empty;

    [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView) {
      base.OnEnterView(aView);
      try {
        ictObject = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
        oldCategory = Cntx.GetRefValue(aView.BaseReference, "Category");

        AlfaReference prodRef = Cntx.GetRefValue(aView.BaseReference, "BelongsTo");
        // A product with a BelongsTo reference cannot have its category edited here.
        if (!prodRef.IsEmpty) {
          IAlfaControl ctrlCat = aView.FindControlByProperty("Category");
          if (ctrlCat != null) {
            ctrlCat.Enabled = false;
          }
        }
      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes) {
      if (bRes) {
        base.OnExitView(aView, bRes);
        // Errors from the base exit stop all further processing.
        if (aView.ErrorState.IsError) {
          return;
        }
        try {
          ValidateObjectDomain(aView);
          AlfaReference ictRef = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
          // Compared with the value captured on entry, so OnEnterView must have run.
          if (!ictObject.Equals(ictRef)) {
            ICTObjectVersionManager.ChangeICTObject(Cntx, aView.BaseReference, ictRef);
          }

          // When a VP is merged into another one the category changes, so don't do
          // anything here as the got updated automatically by the system.
          if (!Cntx.IsInstanceNew(aView.BaseReference)) {
            // Only existing instances reach this point; a new instance's category is never passed
            // to the manager.
            AlfaReference newCategory = Cntx.GetRefValue(aView.BaseReference, "Category");
            if(!oldCategory.Equals(newCategory)) {
              VendorProductManager.ChangeVendorProductCategory(Cntx, aView.BaseReference, oldCategory, newCategory);
            }            
          }
        } catch (Exception ex) {
          aView.ErrorState.Set(ex, AppError.Error);
        }
      }
    }
  }
}
