/*
 * Fills the status details view from the view's base reference. On "MenuDownload" it reads that
 * instance's IDOC reference and offers the linked file for download, or shows a translated error
 * when no file is linked.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.Core.DCT
{
  [AlfaClass("ViewHandler")]
  public class DCTStatusDetailsView : AlfaExecutable
  {
    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      AlfaReference aref = anObject.View.BaseReference;
      AlfaDataSet collectionUiDataSet = DCTUtility.GetSCTStatusDetailsUIDataSet(this.Cntx, aref);
      anObject.DataSet = collectionUiDataSet;
    }

    [AlfaMethod("ViewHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      string str = anInfo.Name;
      if (str == null || !(str == "MenuDownload"))
        return;
      // The file comes from the IDOC reference attribute of the viewed instance and not from the
      // action's own reference.
      AlfaReference refValue = this.Cntx.GetRefValue(anObject.View.BaseReference, "IDOC");
      if (AlfaReference.IsNullOrEmpty(refValue))
      {
        anObject.ErrorState.Set((Exception) new Exception(ExtensionsTr.Translate("Data capture template status file doesn't exist.", true)), AppError.Error);
      }
      else
      {
        anInfo.ResultFile = DCTUtility.DownloadIDOCFile(refValue);
        anInfo.NextOperation = ButtonOperation.DownloadResultFile;
      }
    }
  }
}
