/*
 * Serves the category list of a presentation data set and edits the category tree behind it. With
 * a MasterPlatformCategory as base object, the list shows its ConsistsOf children, and created or
 * added categories are linked under it. With any other base object, the list shows root categories
 * and those actions do nothing. Adding runs in two phases: an enable check that may ask for
 * confirmation, then the attach, guarded by a loop test. Failures are stored in the object's
 * ErrorState rather than rethrown.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClassAttribute("PresentationObjectHandler")]
  public class MPLC_CategoriesDataSet : ITPlanSolution.ObjectRelationDataSet
  {
    public MPLC_CategoriesDataSet()
      : base()
    {
    }

    [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Clearing first means the data set stays null when a category has no children or when any
        // later step throws.
        anObject.DataSet = null;
        ReadDefinition(anObject);

        string className = Cntx.GetClassName(anObject.BaseReference.ClassId);

        if (className == "MasterPlatformCategory")
        {
          // Get a list of present categories, sorted by name
          AlfaRefArray categoryRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");
          if (categoryRefs.Count > 0)
          {
            string dataSetCols = vx.GetDataSetColumns();
            AlfaDataSet ds = Cntx.GetDataSet(categoryRefs, dataSetCols, vx.SortProps);
            vx.CreateDataSetInfo(ds, null);
            anObject.DataSet = ds;
          }// if categories defined
        }
        else
        {
          string dataSetCols = vx.GetDataSetColumns();
          AlfaSql sql = new AlfaSql("MasterPlatformCategory", dataSetCols, vx.SortProps);
          // Only categories without an owner are listed, which are the roots of the hierarchy.
          sql.Where = "BelongsTo IS NULL";
          AlfaDataSet ds = Cntx.GetDataSet(sql);
          vx.CreateDataSetInfo(ds, null);
          anObject.DataSet = ds;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    [AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // A category created under a category becomes its ConsistsOf child; with any other base
        // object no relation is added here.
        if (Cntx.GetClassName(anObject.BaseReference.ClassId) == "MasterPlatformCategory")
        {
          Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    [AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      string class_name = Cntx.GetClassName(anObject.BaseReference);
      // Before entering the dialog put it in the rule
      if (class_name == "MasterPlatformCategory" && anInfo.EnableAction)
      {
        // If the Category already has an owner you need to make sure you want to change the owner.
        if (!Cntx.GetRefValue(anInfo.Reference, "BelongsTo").IsEmpty)
        {
          // This is thrown outside the try, so it leaves the method and reaches the caller as a
          // confirmation request instead of being recorded in ErrorState.
          throw new ActionEnableException(String.Format(SolTr.Translate("Would you like to change the owner of the selected {0}?"),
            Tr.TranslateMM(CommonUtil.GetClassTrCaption(Cntx, anObject.BaseReference))));
        }
        return;
      }
      try
      {
        // Attach the Category to another
        if (class_name == "MasterPlatformCategory")
        {
          // Follows BelongsTo upward from the target category. If the chosen category is already
          // on that chain, making it a child would close a cycle: for example, attaching A under C
          // when C belongs to B and B belongs to A.
          AlfaRefArray existing = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo");
          if (existing.Contains(anInfo.Reference))
          {
            throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the category hierarchy. Please select a subordinate category."));
          }
          Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
          anObject.ErrorState.Error = AppError.None;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    [AlfaMethodAttribute("PresentationObjectHandler", "OnDeleteInstance")]
    public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Deletion is left to MasterPlatformManager; any exception it raises is recorded rather
        // than rethrown.
        MasterPlatformManager.DeleteMasterPlatformCategory(Cntx, anInfo.Reference);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }
  }
}
