/*
 * Merges the vendor product named by the global MergeWithObject into the edited one. Entering
 * loads both instances for update and fills data sets of the source's sub products, components,
 * standard platforms and technologies. The presentation callbacks show these sets, and the
 * select-all buttons mark them. A confirmed exit moves each selected entry to the base, refusing
 * sub products that would form a BelongsTo loop. It optionally moves documents and roles, then
 * merges project and demand architecture references. fromInst, baseInst and dsComp are inherited.
 */
using System;
using PrideRen;
using AlfaCore;

using PO = PrideRen.AlfaPresentationObject;
using DPO = PrideRen.PageableDataSetBasedPO;
using QuanoLix;

namespace ITPlanSolution {
  [AlfaClassAttribute("EditorHandler")]
  public class VP_MergeEditorHandler : APP_MergeEditorHandler {
    /// <summary>
    /// Filled on entry and read by the display, button and exit handlers; they stay null if
    /// entering failed before them.
    /// </summary>
    protected AlfaDataSet dsSPL, dsVP, dsTechno;

    [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView) {

      try {
        AlfaReference fromRef = (AlfaReference)aView.Globals["MergeWithObject"];
        if (fromRef == null) {
          throw new AlfaSolutionException(SolTr.Translate("Cannot find the global variable MergeWithObject."));
        }

        // Both instances are opened for update because the exit moves relations between them.
        fromInst = Cntx.GetInstanceForUpdate(fromRef);
        if (fromInst == null) {
          throw new AlfaSolutionException(SolTr.Translate("The object has not been found."));
        }
        baseInst = Cntx.GetInstanceForUpdate(aView.BaseReference);

        // Fill sub products data set:
        AlfaSql sql = null;
        sql = new AlfaSql("VendorProduct", "ID,Name,Version,Edition", "Name,Version,Edition");
        // Sub products are vendor products whose BelongsTo contains the source.
        sql.Where = "BelongsTo Contains " + fromRef.ToSqlString();
        dsVP = Cntx.GetDataSet(sql);

        // Non-independent components of the product to merge should stay where they are
        // so that they are can be copied via base product.
        sql = new AlfaSql("Component", "ID,Name,Version", "Name,Version");
        sql.Where = "VendorProduct Contains " + fromRef.ToSqlString();
        // Components are selected and moved in the exit but have no display callback here.
        dsComp = Cntx.GetDataSet(sql);

        // Fill standard platforms data set:
        sql = new AlfaSql("StandardPlatform", "ID,Name,Version", "Name,Version");
        sql.Where = "VendorProducts Contains " + fromRef.ToSqlString();
        dsSPL = Cntx.GetDataSet(sql);

        // Fill technologies data set:
        AlfaRefArray arrPLTechnologies = Cntx.GetRefArrayValue(fromInst, "Technologies");
        // Technologies come from the source's own Technologies relation rather than a query.
        dsTechno = Cntx.GetDataSet(arrPLTechnologies, "ID,Name", "Name");

        CreatePropertiesDataSet();
      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
    public virtual void OnGetSubProducts(AlfaPresentationDataSet anObject) {

      try {
        // Hands over the set built on entry, which is null if entering failed.
        anObject.DataSet = dsVP;

      } catch (Exception ex) {
        anObject.ErrorState.Set(ex, AppError.Error);
        // The error text is also shown in the caption bar.
        anObject.CaptionBarString = ex.Message;
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
    public virtual void OnGetStandardPlatforms(AlfaPresentationDataSet anObject) {

      try {
        anObject.DataSet = dsSPL;

      } catch (Exception ex) {
        anObject.ErrorState.Set(ex, AppError.Error);
        anObject.CaptionBarString = ex.Message;
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
    public virtual void OnGetTechnologies(AlfaPresentationDataSet anObject) {

      try {
        anObject.DataSet = dsTechno;

      } catch (Exception ex) {
        anObject.ErrorState.Set(ex, AppError.Error);
        anObject.CaptionBarString = ex.Message;
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
    public virtual void OnSelectAllSubProducts(IAlfaView aView, IAlfaControl aBtn) {

      try {
        SelectDataSet(dsVP, aBtn);

        // Setting selection by SelectDataSet does not make the presentation control
        // send the cmd to ALFA core which in turns re-fills the data set.
        // Clearing the runtime setting makes the control send the request.
        AlfaControl ctl = (AlfaControl)aView.FindControl("dsVP");
        if (ctl != null) {
          ctl.ClearCoreRunTimeSettings();
        }
      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
    public virtual void OnSelectAllSPL(IAlfaView aView, IAlfaControl aBtn) {

      try {
        SelectDataSet(dsSPL, aBtn);

        // Same forced refresh as for sub products.
        AlfaControl ctl = (AlfaControl)aView.FindControl("dsSPL");
        if (ctl != null) {
          ctl.ClearCoreRunTimeSettings();
        }
      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
    public virtual void OnSelectAllTechnologies(IAlfaView aView, IAlfaControl aBtn) {

      try {
        SelectDataSet(dsTechno, aBtn);

        AlfaControl ctl = (AlfaControl)aView.FindControl("dsTechno");
        if (ctl != null) {
          ctl.ClearCoreRunTimeSettings();
        }
      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
    public override void OnGlobalSelect(IAlfaView aView, IAlfaControl aBtn) {
      // Null checks are needed because entering may have failed before a set was filled.
      base.OnGlobalSelect(aView, aBtn);

      try {
        if (dsVP != null) {
          SelectDataSet(dsVP, aBtn);
        }
        if (dsSPL != null) {
          SelectDataSet(dsSPL, aBtn);
        }
        if (dsTechno != null) {
          SelectDataSet(dsTechno, aBtn);
        }
      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes) {
      if (!bRes) return;

      try {
        // fromInst is null when entering failed before loading it, so nothing is merged.
        if (fromInst == null) {
          return;
        }

        AlfaRefArray allBasedRefs = new AlfaRefArray(baseInst.Reference); ;
        // Holds the base and everything reachable from it via BelongsTo; moving any of these under
        // the base would close a loop.
        allBasedRefs = Cntx.GetAllObjectsRecursive(allBasedRefs, "BelongsTo");

        System.Collections.Hashtable selectedRefs = new System.Collections.Hashtable();

        // Hierarchies
        for (int i = 0; i < dsVP.Count; i++) {
          if (dsVP[i].IsSelected) {
            AlfaInstance subProd = Cntx.GetInstanceForUpdate(dsVP[i].Reference);
            if (allBasedRefs.Contains(dsVP[i].Reference)) {
              string prodName = Cntx.GetStrValue(subProd, "Name");
              string prodVersion = Cntx.GetStrValue(subProd, "Version");
              prodName += " v." + prodVersion;
              // Aborts the rest of the exit; the product is named as "Name v.Version", for example
              // "X v.2".
              throw new AlfaSolutionException(
                String.Format(SolTr.Translate("Attempt to create hierarchy loop with vendor product '{0}'"), prodName)
              );
            }
            VendorProductManager.MoveSubProduct(Cntx, fromInst, baseInst, subProd);
            selectedRefs[subProd.Reference] = subProd.Reference;
          }
        }

        // Components
        for (int i = 0; i < dsComp.Count; i++) {
          if (dsComp[i].IsSelected) {
            AlfaInstance comp = Cntx.GetInstanceForUpdate(dsComp[i].Reference);
            VendorProductManager.MoveComponent(Cntx, fromInst, baseInst, comp);
            selectedRefs[comp.Reference] = comp.Reference;
          }
        }

        // Standard platforms
        for (int i = 0; i < dsSPL.Count; i++) {
          if (dsSPL[i].IsSelected) {
            AlfaInstance spL = Cntx.GetInstanceForUpdate(dsSPL[i].Reference);
            VendorProductManager.MoveStandardPlatform(Cntx, fromInst, baseInst, spL);
            selectedRefs[spL.Reference] = spL.Reference;
          }
        }

        // Technologies
        for (int i = 0; i < dsTechno.Count; i++) {
          if (dsTechno[i].IsSelected) {
            AlfaInstance tech = Cntx.GetInstanceForUpdate(dsTechno[i].Reference);
            VendorProductManager.MoveTechnology(Cntx, fromInst, baseInst, tech);
            selectedRefs[tech.Reference] = tech.Reference;
          }
        }

        // Documents
        if (aView.GetControlValue("cbxAttachments", true).ToUpperInvariant() == "TRUE") {
          AlfaRefArray docs = Cntx.GetRefArrayValue(fromInst, "Documents");
          for (int i = 0; i < docs.Count; i++) {
            Cntx.AddRelation(baseInst.Reference, "Documents", docs[i]);
            Cntx.RemoveRelation(fromInst.Reference, "Documents", docs[i]);
          }
          // After moving each document relation, ALFA_URI rows that point at the source are
          // repointed to the base.
          AlfaUpdateSql sql = new AlfaUpdateSql("ALFA_URI");
          sql.Where = "OBJECT = '" + fromInst.Reference + "'";
          sql.Update = "OBJECT = '" + baseInst.Reference + "'";
          Cntx.ModelSource.ExecuteCommandSql(sql);
        }

        // Roles (Role objekts)
        if (aView.GetControlValue("cbxRoles", true).ToUpperInvariant() == "TRUE") {
          // Role objects whose Object contains the source are updated to point at the base.
          AlfaUpdateSql sql = new AlfaUpdateSql("Role");
          sql.Where = "Object CONTAINS '" + fromInst.Reference + "'";
          sql.Update = "Object = '" + baseInst.Reference + "'";
          Cntx.ModelSource.ExecuteCommandSql(sql);
        }

        // Project references (used in architectures)
        ProjectManager.MergeProjectArch(Cntx, baseInst.Reference, new AlfaRefArray(fromInst.Reference));

        // Demands references (used in architectures)
        DemandManager.MergeDemandArch(Cntx, baseInst.Reference, new AlfaRefArray(fromInst.Reference));
      } catch (Exception ex) {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
