/*
 * Shows the CapabilityAspect instances whose CapabilityMap contains the viewed object, with
 * columns, aliases and widths taken from the class's metadata. Creating an aspect links it to the
 * viewed object, and deleting one first removes the CapabilityIndicator records that point to it.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CAPM_Aspects : ObjectRelationDataSet
  {
    public CAPM_Aspects()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Cleared first so that if a later step throws, no data set from before this call stays
        // assigned.
        anObject.DataSet = null;
        this.ReadDefinition(anObject);

        string showProps = vx.GetClassShowProps("CapabilityAspect");
        string sortProps = vx.GetClassSortProps("CapabilityAspect");
        AlfaSql sql = new AlfaSql("CapabilityAspect", showProps, sortProps);
        sql.Where = "CapabilityMap Contains '" + anObject.BaseReference + "'";
        AlfaDataSet dataSet = Cntx.GetDataSet(sql);
        dataSet.Info = new AlfaDataSetInfo();
        dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
        dataSet.Info.ShowRowNumbers = false;
        // Every returned column gets a translated alias header and its class default width.
        for ( int i = 0; i < dataSet.Columns.Count; i++)
        {
          string columnName = dataSet.Columns[i];
          string alias = vx.GetClassPropertyAlias("CapabilityAspect", columnName);
          int width = GetDataSetColDefaultWidth("CapabilityAspect", columnName);
          dataSet.Info.CreateColInfo(Tr.Translate(alias), dataSet.Columns.IndexOf(columnName), width);
        }
        anObject.DataSet = dataSet;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // The new aspect is added to the viewed object's Aspects relation.
        Cntx.AddRelation(anObject.BaseReference, "Aspects", anInfo.Reference);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Deletes every CapabilityIndicator whose Aspect contains the aspect being deleted.
        AlfaDeleteSql sql = new AlfaDeleteSql("CapabilityIndicator");
        sql.Where = "Aspect CONTAINS '" + anInfo.Reference + "'";
        Cntx.ModelSource.ExecuteCommandSql(sql);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string name = anInfo.Name;
        base.OnExecuteAction(anObject, anInfo);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
