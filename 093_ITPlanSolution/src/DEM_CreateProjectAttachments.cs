/*
 * Shows project attachments with an extra Copy checkbox column. The first data set loaded is kept
 * in mainDataSet, and later calls reuse it instead of loading again.
 */
using System;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class DEM_CreateProjectAttachments : ObjectDocumentsDataSet
  {
    public DEM_CreateProjectAttachments()
    {
    }

    private void CreateAttachmentsDataSet(AlfaPresentationDataSet anObject)
    {
      // On reuse, the definition is read again and the buttons and column info are rebuilt around
      // the kept data set.
      if (mainDataSet != null)
      {
        anObject.DataSet = mainDataSet;
        base.ReadDefinition(anObject);
        CheckPOButtons(anObject);
        CreateDataSetInfo();
        CreateAdditionalCols();
      }
      else
      {
        // On the first call, the base handler loads the attachments and its result is kept for
        // later calls.
        base.OnGetData(anObject);
        mainDataSet = anObject.DataSet;
        CreateAdditionalCols();
      }
    }
    
    private void CreateAdditionalCols()
    {
      if (mainDataSet != null)
      {
        // Copy is added only once, with every row set to true. A reused data set keeps the values
        // it already holds.
        if (!mainDataSet.Columns.Contains("Copy"))
        {
          mainDataSet.AddColumn("Copy", AlfaValueType.Boolean, false);
          mainDataSet.SetColumnValue("Copy", new AlfaBoolValue(true));
        }

        mainDataSet.Info.CreateColInfo(SolTr.Translate("Copy"), mainDataSet.GetColIndex("Copy"), 10, false);
      }
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        CreateAttachmentsDataSet(anObject);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
