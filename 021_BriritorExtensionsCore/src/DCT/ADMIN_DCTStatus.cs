/*
 * Lists the status entries of one data capture template, found through the view's base reference.
 * It offers the "ImportStatus" action, which downloads the status report spreadsheet for the
 * selected reference.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.DCT
{
  [AlfaClass("PresentationObjectHandler")]
  public class ADMIN_DCTStatus : AlfaExecutable
  {
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      AlfaReference aref = anObject.View.BaseReference;
      AlfaDataSet dctStatusByDct = DCTDBQuery.GetDCTStatusByDCT(this.Cntx, aref);
      anObject.DataSet = dctStatusByDct;
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // Any other action name returns without changing the action info.
      if (!(anInfo.Name == "ImportStatus"))
        return;
      anInfo.ModuleFileExt = ".xls,.xlsx";
      AlfaReference reference = anInfo.Reference;
      anInfo.ResultFile = DCTUtility.DownloadStatusReportExcel(this.Cntx, reference);
      anInfo.NextOperation = ButtonOperation.DownloadResultFile;
    }
  }
}
