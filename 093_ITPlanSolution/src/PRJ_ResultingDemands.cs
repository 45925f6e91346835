/*
 * Lists the Demand instances whose OutputOfProject relation contains the base reference, and links
 * demands created through the "CreateDemand" action back to it. Columns and sort order come from
 * the handler's Demand definition entry, and captions come from the Demand class properties. The
 * DemandManager is created on the first data request and kept for later calls on the same handler.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_ResultingDemands : ObjectRelationDataSet
  {
    DemandManager demMngr;
    #region Constructors and destructors

    public PRJ_ResultingDemands()
    {
    }

    #endregion
    #region Methods

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // The definition is read before the Demand entry is looked up; if there is no such entry,
        // the method returns without setting a data set.
        ReadDefinition(anObject);

        AlfaClassEntry de = vx.Entries.Find("Demand");
        if (de == null)
          return;

        // The manager is created and initialized only once per handler instance and reused
        // afterwards.
        if (demMngr == null)
        {
          this.demMngr = new DemandManager(Cntx);
          demMngr.Init();
        }

        demMngr.UpdateCreateButton(anObject, "");

        AlfaSql sql = new AlfaSql("Demand", de.ShowProps, de.SortProps);
        // If the base reference is null, the null-conditional yields null, which concatenates as
        // empty, so the filter compares against ''.
        sql.Where = "OutputOfProject CONTAINS '" + anObject.BaseReference?.ToString() + "'";
        AlfaDataSet ds = Cntx.GetDataSet(sql);

        AlfaClass instClass = Cntx.ModelSource.FindClassByName("Demand");
        ds.Info = new AlfaDataSetInfo() { FixedColCount = vx.NumberOfFixedColumns };
        // Each returned column gets the caption of the Demand property of the same name, keeping
        // the column indexes aligned.
        for (int i = 0; i < ds.Columns.Count; i++)
        {
          AlfaProperty ActProp = instClass.GetProperty(ds.Columns[i]);
          ds.Info.CreateColInfo(Cntx.GetPropertyCaption(instClass, ActProp, true), i);
        }
        CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");

        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (Exception E)
      {
        anObject.ErrorState.Set(E, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // Only the "CreateDemand" action links the new instance in anInfo.Reference to the base
      // object; other actions do nothing here.
      if (anInfo.Name == "CreateDemand")
        Cntx.AddRelation(anInfo.Reference, "OutputOfProject", anObject.BaseReference);
    }

    #endregion
  }

}
