/*
 * Builds the aspect list for the view's base object from the operational aspects of its XObject
 * and YObject, merged without duplicates. It removes any existing Aspects relation the list no
 * longer offers and pre-selects the rest. On a confirmed exit it rejects the object when another
 * BusinessAppraisal with the same XObject and YObject overlaps it in aspects. Both handlers record
 * exceptions on the view's error state instead of letting them propagate.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class BAPR_EditorHandler : AlfaExecutable
  {
    public BAPR_EditorHandler() { }
    // Actions & Events
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetAspects(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaDataSet dsAspects = null;
        AlfaRefArray refAspects = null;
        AlfaReference refXObject = Cntx.GetRefValue(aView.BaseReference, "XObject");
        if (!refXObject.IsEmpty)
        {
          refAspects = Cntx.GetRefArrayValue(refXObject, "OperationalAspects");
          if (refAspects.Count > 0)
          {
            AlfaDataSet ds = Cntx.GetDataSet(refAspects, "ShortName", "ShortName");
            if (!AlfaDataSet.IsNullOrEmpty(ds))
              dsAspects = ds;
          }
        }

        AlfaReference refYObject = Cntx.GetRefValue(aView.BaseReference, "YObject");
        if (!refYObject.IsEmpty)
        {
          refAspects = Cntx.GetRefArrayValue(refYObject, "OperationalAspects");
          if (refAspects.Count > 0)
          {
            AlfaDataSet ds = Cntx.GetDataSet(refAspects, "ShortName", "ShortName");
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
              // When XObject yielded nothing, the YObject rows are used as they are; otherwise a
              // YObject aspect is appended only if its reference is not already a row, so an
              // aspect linked to both objects appears once.
              if (dsAspects == null)
                dsAspects = ds;
              else
              {
                for (int r = 0; r < ds.Count; r++)
                  if (dsAspects.Rows.IndexOf(ds[r].Reference) == -1)
                    dsAspects.Rows.Add(ds[r]);
              }
            }
          }
        }

        refAspects = Cntx.GetRefArrayValue(aView.BaseReference, "Aspects");

        // Each stored Aspects entry that the merged list does not offer is removed as a relation,
        // and every entry is removed when neither object offers aspects. Entries that stay are
        // marked selected in the control's data.
        for (int r = 0; r < refAspects.Count; r++)
        {
          if (dsAspects == null || dsAspects.Rows.IndexOf(refAspects[r]) == -1)
            Cntx.RemoveRelation(aView.BaseReference, "Aspects", refAspects[r]);
          else
            dsAspects.Select(refAspects[r], true);
        }

        if (dsAspects != null)
        {
          // Each row's class caption is translated and used as the first sort key, so aspects are
          // grouped by class and then ordered by short name.
          dsAspects.AddColumn("ClassCaption", QuanoLix.AlfaValueType.String, true);
          for (int r = 0; r < dsAspects.Count; r++)
            dsAspects.PutValue(r, "ClassCaption", Tr.TranslateMM(Cntx.FindClassById(dsAspects[r].Reference.ClassId).Caption));
          dsAspects.SortColumns.Clear();
          dsAspects.SortColumns.Add("ClassCaption");
          dsAspects.SortColumns.Add("ShortName");
          dsAspects.Sort();

          // Outside designer mode, the caption is joined into the displayed ShortName column with
          // a tab-and-dash separator.
          if (AlfaRunTimeEnv.AlfaMode != AlfaMode.Designer)
            dsAspects.JoinColumns("ShortName,ClassCaption", "ShortName", " \t\t- ");

          aCtrl.DataSet = dsAspects;
        }
      }
      catch (Exception e) { aView.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // A cancelled exit skips the duplicate check.
      if (!bRes)
        return;
      try
      {
        AlfaRefArray refAspects = Cntx.GetRefArrayValue(aView.BaseReference, "Aspects");
        AlfaReference refXObject = Cntx.GetRefValue(aView.BaseReference, "XObject");
        AlfaReference refYObject = Cntx.GetRefValue(aView.BaseReference, "YObject");
        // Matches BusinessAppraisal instances with the same XObject and YObject, leaving out this
        // object through the REFSTR condition.
        AlfaSql sql = new AlfaSql("BusinessAppraisal", "XObject,YObject");
        sql.Where = string.Format("(AND XObject = '{0}' YObject = '{1}' REFSTR NOT LIKE '{2}')",
          refXObject, refYObject, aView.BaseReference);
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        for (int r = 0; r < ds.Count; r++)
        {
          AlfaRefArray refAspects1 = Cntx.GetRefArrayValue(ds[r].Reference, "Aspects");
          // A clash is either both sides having no aspects or at least one shared aspect. For
          // example, this object {A,B} against another {B} intersects in 1 and throws, while
          // against {C} it passes.
          if (((refAspects1.Count == 0) && (refAspects.Count == 0)) ||
            refAspects1.Intersection(refAspects).Count > 0)
            throw new AlfaSolutionException(SolTr.Translate("A business appraisal with the same attributes is already defined."));
        }
      }
      catch (Exception e) { aView.ErrorState.Set(e); }
    }
  }
}
