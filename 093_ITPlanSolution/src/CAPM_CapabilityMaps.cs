/*
 * Lists all BusinessCapabilityMap instances, with no filter on the viewed object, using column
 * settings from the class metadata. Once at least one map exists, the Delete and CreateNew buttons
 * are disabled, so this view offers no creation or deletion while a map is present.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CAPM_CapabilityMaps : ObjectRelationDataSet
  {
    public CAPM_CapabilityMaps()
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

        string showProps = vx.GetClassShowProps("BusinessCapabilityMap");
        string sortProps = vx.GetClassSortProps("BusinessCapabilityMap");
        AlfaSql sql = new AlfaSql("BusinessCapabilityMap", showProps, sortProps);
        AlfaDataSet dataSet = Cntx.GetDataSet(sql);
        dataSet.Info = new AlfaDataSetInfo();
        dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
        dataSet.Info.ShowRowNumbers = false;
        // Every returned column gets a translated alias header and the class default width.
        for ( int i = 0; i < dataSet.Columns.Count; i++)
        {
          string columnName = dataSet.Columns[i];
          string alias = vx.GetClassPropertyAlias("BusinessCapabilityMap", columnName);
          int width = GetDataSetColDefaultWidth("BusinessCapabilityMap", columnName);
          dataSet.Info.CreateColInfo(Tr.Translate(alias), dataSet.Columns.IndexOf(columnName), width);
        }
        anObject.DataSet = dataSet;
        // With zero maps both buttons keep their default state. With one or more, both are
        // disabled.
        if (dataSet.Count >= 1)
        {
          anObject.EnableButton("Delete", false);
          anObject.EnableButton("CreateNew", false);
        }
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
        // All actions are handled by the base class.
        base.OnExecuteAction(anObject, anInfo);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
