/*
 * Handles the presentation object for the data capture template list. OnGetData fills the grid
 * from the template view data set. OnExecuteAction dispatches on the action name to download,
 * create or import template spreadsheets, and it sets the result file and the next button
 * operation. The upload handlers validate an uploaded spreadsheet and offer the validated file for
 * download. OnDuplicateInstance copies a template, and the confirmation handler warns before
 * creating a spreadsheet that would lose columns.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using Briritor.Extensions.Helpers;
using System;
using System.Xml.Linq;

namespace Briritor.Extensions.Core.DCT
{
  [AlfaClass("PresentationObjectHandler")]
  public class ADMIN_CaptureDataNextGen : AlfaExecutable
  {
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      DBQuery.GetDCT(this.Cntx, false);
      AlfaDataSet dctViewDataSet = DCTUtility.GetDCTViewDataSet(this.Cntx);
      anObject.DataSet = dctViewDataSet;
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      string str = anInfo.Name;
      switch (str)
      {
        case "DownloadExcel":
          // A null or empty reference means there is no file to download, so a translated error is
          // set instead.
          AlfaReference latestExcelFile = DCTUtility.GetLatestExcelFile(this.Cntx, anInfo.Reference);
          if (AlfaReference.IsNullOrEmpty(latestExcelFile))
          {
            anObject.ErrorState.Set((Exception) new Exception(ExtensionsTr.Translate("There is no existing data capture template file or data capture template file that was asynchronously created to download.", true)), AppError.Error);
            break;
          }
          anInfo.ResultFile = DCTUtility.DownloadIDOCFile(latestExcelFile);
          anInfo.NextOperation = ButtonOperation.DownloadResultFile;
          break;
        case "CreateExcel":
          // A response flagged with an error shows its message. An async response shows a "cleanup
          // started" style message naming the export scheme, and any other response offers the
          // generated path for download.
          ExcelResponse excelResponse = DataCaptureManager.CreateDCTExcelFile(this.Cntx, anInfo.Reference);
          if (excelResponse?.ErrorMsg != null && excelResponse.ErrorMsg.HasError)
          {
            anObject.ErrorState.Set((Exception) new Exception(excelResponse.ErrorMsg.Msg), AppError.Error);
            break;
          }
          if (excelResponse.Async)
          {
            ADIF_Scheme adifScheme = ADIF_SchemeManager.ReadScheme(this.Cntx, "DCTExport");
            string str1 = "";
            if (adifScheme != null)
            {
              // The scheme's caption is preferred and its name is used when the caption is empty.
              // For example, caption "" and name "DCTExport" gives TranslateMM("DCTExport"). A
              // missing scheme leaves an empty string in the message.
              string text = string.IsNullOrEmpty(adifScheme.Caption) ? adifScheme.Name : adifScheme.Caption;
              str1 = Tr.TranslateMM(text);
            }
            anInfo.Message = string.Format(Tr.Translate((Enum) AlfaInfo.AsyncCleanupOperationInfo), (object) str1);
            anInfo.NextOperation = ButtonOperation.Refresh;
            break;
          }
          anInfo.ResultFile = excelResponse.path;
          anInfo.NextOperation = ButtonOperation.DownloadResultFile;
          break;
        case "ImportStatus":
          anInfo.ModuleFileExt = ".xls,.xlsx";
          // The status reference comes from the clicked row's "DCTStatus" column, which requires
          // the object to be a presentation data set.
          AlfaReference statusReference = (anObject as AlfaPresentationDataSet).DataSet.GetReference(anInfo.Row, "DCTStatus");
          anInfo.ResultFile = DCTUtility.DownloadStatusReportExcel(this.Cntx, statusReference);
          anInfo.NextOperation = ButtonOperation.DownloadResultFile;
          break;
        case "AsyncImport":
          // An async import needs async support to be enabled, and otherwise only an error is
          // shown.
          if (!DCTUtility.IsSupportedAsync(this.Cntx))
          {
            anObject.ErrorState.Set((Exception) new Exception(ExtensionsTr.Tr(DCTErrorMsg.EnableAsync)), AppError.Error);
            break;
          }
          ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(this.Cntx, "DCTImport");
          anInfo.NextOperation = ButtonOperation.DataCapture_UploadTemplate;
          // Builds the XML definition of an asynchronous upload button from the "DCTImport"
          // scheme. An import scheme takes FileRequired from ImportDataRequired and an export
          // scheme takes it from ExportZipRequired.
          ADIF_Button adifButton = new ADIF_Button();
          adifButton.Scheme = scheme.Name;
          adifButton.ControlID = "";
          if (scheme is ADIF_ImportScheme)
          {
            ADIF_ImportScheme adifImportScheme = scheme as ADIF_ImportScheme;
            adifButton.FileRequired = adifImportScheme.ImportDataRequired;
            adifButton.Type = "Import";
          }
          else
          {
            ADIF_ExportScheme adifExportScheme = scheme as ADIF_ExportScheme;
            adifButton.FileRequired = adifExportScheme.ExportZipRequired();
            adifButton.Type = "Export";
          }
          adifButton.Synchron = false;
          anInfo.Button.XmlDef = XmlSerializableUtils.WriteXml((IAlfaXmlSerializable) adifButton);
          // A temporary "CntxAdifJobs" instance becomes the view's context instance for the upload
          // step.
          AlfaInstance tmpInstance = this.Cntx.CreateTmpInstance("CntxAdifJobs");
          anObject.View.ContextInstance = tmpInstance;
          break;
        case "CreateDCTCopy":
          break;
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnUploadFile")]
    public void OnUploadFile(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // Acts only on the "ValidateExcel" action, and a null validation response leaves the action
      // unchanged.
      if (!anInfo.Name.Equals("ValidateExcel"))
        return;
      ExcelResponse excelResponse = DataCaptureManager.ValidateDCTExcelFile(this.Cntx, anInfo.ResultFile);
      if (excelResponse == null)
        return;
      if (excelResponse.ErrorMsg != null && excelResponse.ErrorMsg.HasError)
      {
        anObject.ErrorState.Set((Exception) new Exception(excelResponse.ErrorMsg.Msg), AppError.Error);
      }
      else
      {
        anInfo.ResultFile = excelResponse.path;
        anInfo.NextOperation = ButtonOperation.DownloadResultFile;
        // Registering the validated file path in TmpFiles ties it to the presentation object.
        anObject.TmpFiles.Add(excelResponse.path);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnUploadFile")]
    public void OnValidateFile(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      ExcelResponse excelResponse = DataCaptureManager.ValidateDCTExcelFile(this.Cntx, anInfo.ResultFile);
      if (excelResponse == null)
        return;
      if (excelResponse.ErrorMsg != null && excelResponse.ErrorMsg.HasError)
      {
        anObject.ErrorState.Set((Exception) new Exception(excelResponse.ErrorMsg.Msg), AppError.Error);
      }
      else
      {
        anInfo.ResultFile = excelResponse.path;
        anInfo.NextOperation = ButtonOperation.DownloadResultFile;
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        // Only the "CreateAsCopy" action copies the template; any exception from the copy is shown
        // as the object's error state.
        if (!(anInfo.Name == "CreateAsCopy"))
          return;
        Utility.CreateDCTCopy(this.Cntx, anInfo.Instance, aSrcRef);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetConformationMessage")]
    public void OnGetConformationMessage(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // Resets the confirmation first, so nothing left from a previous click is shown when the
      // template is not found or validates cleanly.
      anInfo.Button.ConfirmMessage = (string) null;
      anInfo.ShowConfirmation = false;
      DataCaptureTemplate dct = DBQuery.GetDCT(this.Cntx, anInfo.Reference);
      if (dct == null)
        return;
      AlfaClass alfaClass = this.Cntx.FindClassByName(dct.Class);
      // A template whose class is not enabled for data capture templates is logged and reported as
      // an error without asking for confirmation.
      if (!alfaClass.EnableForDataCaptureTemplates)
      {
        string message = string.Format(ExtensionsTr.Tr(DCTErrorMsg.EnableDCT), (object) alfaClass.Name);
        FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(message, AlfaExtensions.CORE), this.Cntx.LogWriter, AlfaLogEntryType.ERROR);
        anObject.ErrorState.Set((Exception) new Exception(message), AppError.Error);
      }
      else
      {
        ErrorMsg errorMsg = DataValidation.ValidateDCTEnable(this.Cntx, dct);
        if (errorMsg == null || !errorMsg.HasError)
          return;
        // Validation errors become a confirmation question, letting the user go ahead and create
        // the file without the reported columns.
        anInfo.Button.ConfirmMessage = errorMsg.Msg + "\r\n" + ExtensionsTr.Translate("Would you like to create the XSLX file without these columns?", true);
        anInfo.ShowConfirmation = true;
      }
    }
  }
}
