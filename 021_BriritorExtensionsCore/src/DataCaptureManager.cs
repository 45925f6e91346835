/*
 * Builds data-capture Excel workbooks from a template and imports filled-in workbooks back. Each
 * job runs at once or is handed to an asynchronous event, depending on the template's "Async"
 * flag. GenerateTemplateFile runs through CreateDCTExcelFile, which validates and then either
 * raises an export event or calls CreateExcel. ImportData(stream) runs through ImportDCTExcelFile,
 * which either raises an import event or calls ImportData(context, ExcelInfo) and then
 * ProcessImportData. The static workers report problems as an ErrorMsg on an ExcelResponse or
 * ImportStatus, and the instance methods turn that into an ErrorState. After an event finishes,
 * GetResultInfo builds the user notification through GetAsynchronousDCTEventResult, and the same
 * code switches in-memory transaction mode on and off around creation and import.
 */
#region Imports
using System;
using System.IO;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using QuanoLix.Utilities;
using QuanoLix.TextFormatting;
using AlfaCore.Rest.v2;
using AlfaCore.Events;
using System.Collections.Generic;
using Briritor.Extensions.Core.DCT;
#endregion Imports

#region AlfaExtensions.CORE

namespace Briritor.Extensions.Core
{
  /// <summary>
  /// Provides method to manage event log 
  /// </summary>
  [AlfaClass("SolutionManagerHandler", "DataCaptureManager")]
  public class DataCaptureManager : AlfaExecutable
    , IDataCaptureManager
    , IEventResultHandler
  {

    /// <summary>
    /// Maps the ExcelResponse from CreateDCTExcelFile onto an ErrorState. Warning and Error types
    /// pass their message through. Any other case gives an info message saying whether generation
    /// was queued or completed. aFileName is written only in the synchronous non-error case and
    /// otherwise keeps the caller's value. Exceptions, including those CreateExcel throws for
    /// unsupported classes or type errors, are caught here and become an error state.
    /// </summary>
    public ErrorState GenerateTemplateFile(AlfaReference dctRef, ref string aFileName)
    {
      ErrorState input = new ErrorState();
      try
      {
        ExcelResponse importStatus = CreateDCTExcelFile(this.Cntx, dctRef);
        // The null-conditional sends a response whose ErrorMsg is null to the default branch
        // instead of throwing, as it does for any ErrorType other than Warning or Error.
        switch (importStatus.ErrorMsg?.ErrorType)
        {
          case AppError.Warning:
            input.SetWarning(importStatus.ErrorMsg.Msg);
            break;
          case AppError.Error:
            input.SetError(importStatus.ErrorMsg.Msg);
            break;
          default:
            // In the asynchronous case no file exists yet; the download link reaches the user
            // later, through the DCTExport branch of GetAsynchronousDCTEventResult.
            if (importStatus.Async)
            {
              input.SetInfo(Tr.Translate(AlfaInfo.TempFileGeneratingAsync.GetDescription()));
              break;
            }
            else
            {
              // The path is the one CreateExcel received from CreateXlxsInThread.
              aFileName = importStatus.path;
              input.SetInfo("Data Capture Template has been generated synchronously.");
              break;
            }
        }
      }
      catch (Exception ex)
      {
        input.SetError(ex.Message);
      }
      return input;
    }

    /// <summary>
    /// Uses the same latest-file lookup as GetTemplateFile, so a true result means GetTemplateFile
    /// has a document to download.
    /// </summary>
    public bool IsDownloadTemplateAvailable(AlfaReference dctRef)
    {
      AlfaReference latestExcelFile = DCTUtility.GetLatestExcelFile(this.Cntx, dctRef);
      if (AlfaReference.IsNullOrEmpty(latestExcelFile))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Downloads the latest generated Excel document for the template into the runtime temp folder
    /// and returns that local path, or an empty string when no document is found. The path is
    /// TmpPhysicalPath followed directly by the document name, with no separator inserted here.
    /// </summary>
    public string GetTemplateFile(AlfaReference dctRef)
    {
      string str = "";
      AlfaReference latestExcelFile = DCTUtility.GetLatestExcelFile(this.Cntx, dctRef);
      if (!AlfaReference.IsNullOrEmpty(latestExcelFile))
      {
        DocNodeInfo instance = this.Cntx.ModelSource.DocManager.FindDocumentByReference(latestExcelFile);
        str = AlfaRunTimeEnv.TmpPhysicalPath + instance.Name;
        this.Cntx.ModelSource.DocManager.DownloadDocument(instance, str);
      }
      return str;

    }

    /// <summary>
    /// Converts the ImportStatus from ImportDCTExcelFile into an ErrorState. HasError takes
    /// priority, then the asynchronous case, then completion. On completion a warning message is
    /// appended after two spaces; for a warning "3 rows skipped" the info reads "The import has
    /// finished.  3 rows skipped".
    /// </summary>
    public ErrorState ImportData(string aFileName, Stream inStream)
    {
      ErrorState input = new ErrorState();
      var status = ImportDCTExcelFile(Cntx, inStream);
      // ImportDCTExcelFile marks its "no valid records" case with HasError true but type Warning,
      // so that case is reported here as an error, not as info.
      if (status.ErrorMsg != null && status.ErrorMsg.HasError)
      {
        input.SetError(status.ErrorMsg.Msg);
      }
      else if (status.Async)
      {
        input.SetInfo(ExtensionsTr.Translate("File has been uploaded for asynchronous import.", false));
      }
      else
      {
        var message = ExtensionsTr.Translate("The import has finished.", false);
        input.SetInfo(message);
        // Because the HasError branch is checked first, only warnings whose HasError is false
        // reach this point.
        if (status.ErrorMsg != null && status.ErrorMsg.ErrorType == AppError.Warning && !string.IsNullOrWhiteSpace(status.ErrorMsg.Msg))
        {
          message = message + "  " + status.ErrorMsg.Msg;
          input.SetInfo(message);
        }
      }
      return input;
    }
    #region Public methods

    #region IEventResultHandler Members

    /// <summary>
    /// The notification is produced entirely by GetAsynchronousDCTEventResult.
    /// </summary>
    public EventResultInfo GetResultInfo(Event ev)
    {
      var resultInfo = new EventResultInfo();
      return GetAsynchronousDCTEventResult(ev);
    }

    /// <summary>
    /// This handler offers no log file for these events; callers receive NotSupportedException.
    /// </summary>
    public string GetLogFile(Event ev, EventResultInfo info)
    {
      throw new NotSupportedException();
    }

    #endregion

    #endregion

    #region static methods

    /// <summary>
    /// Checks run in a fixed order: empty reference, license, data-capture enablement, and then,
    /// only for templates with "Async" set, platform async support. Each failure returns early with
    /// HasError set and type Error. The async path raises an export event and returns without a
    /// path. The sync path replaces this response with CreateExcel's, so the ErrorMsg created here
    /// is not carried on that path.
    /// </summary>
    public static ExcelResponse CreateDCTExcelFile(IAlfaContext aCntx, AlfaReference dct)
    {
      var err = new ErrorMsg();
      ExcelResponse response = new ExcelResponse();
      response.ErrorMsg = err;
      if (AlfaReference.IsNullOrEmpty(dct))
      {
        err.HasError = true;
        err.ErrorType = AppError.Error;
        err.Msg = ExtensionsTr.Translate("Data Capture Template has not been found", false);
        return response;
      }
      if (!DCTUtility.ValidateLicense(aCntx, dct))
      {
        err.HasError = true;
        err.ErrorType = AppError.Error;
        err.Msg = Tr.Translate(AlfaError.LIC_ADIF_INVALID_URL.GetDescription());
        return response;
      }
      bool asynchronous = aCntx.GetBoolValue(dct, "Async");

      if (!DataValidation.IsEnabledForDataCapture(aCntx, dct))
      {
        // The enablement failure is logged first; the user message is then formatted with the
        // template's "Class" value.
        FileHelper.WriteLogs(
          CommonUtils.GetCurrentMethodName() +
          APIExManager.GetExceptionMessage(ExtensionsTr.Tr(DCTErrorMsg.EnableDCT), AlfaExtensions.CORE), aCntx.LogWriter, AlfaLogEntryType.ERROR);
        string label = aCntx.GetStrValue(dct, "Class");
        err.HasError = true;
        err.ErrorType = AppError.Error;
        err.Msg = string.Format(ExtensionsTr.Tr(DCTErrorMsg.EnableDCT), label);
        response.ErrorMsg = err;
        return response;
      }

      if (asynchronous)
      {
        if (!DCTUtility.IsSupportedAsync(aCntx))
        {
          FileHelper.WriteLogs(
            CommonUtils.GetCurrentMethodName() +
            APIExManager.GetExceptionMessage(ExtensionsTr.Tr(DCTErrorMsg.EnableAsync), AlfaExtensions.CORE), aCntx.LogWriter, AlfaLogEntryType.ERROR);
          err.HasError = true;
          err.ErrorType = AppError.Error;
          err.Msg = ExtensionsTr.Tr(DCTErrorMsg.EnableAsync);
          response.ErrorMsg = err;
          return response;
        }
        // The workbook is produced later by the event, and the result is read back under the event
        // name "DCTExport".
        DCTUtility.CreateDCTExportEvent(aCntx, dct);
        response.Async = true;
      }
      else
      {
        // CreateExcel can throw; that exception is not caught here and reaches the caller, which
        // GenerateTemplateFile catches.
        response = CreateExcel(aCntx, dct);
        response.Async = false;
      }

      return response;
    }



    /// <summary>
    /// Parses the uploaded stream, extracts ExcelInfo, then checks for a data set, validates the
    /// sheet and checks the license against the template named in the workbook. It then either
    /// queues an import event or imports at once. A reader that cannot be built gives a
    /// NoValidRecords error and logs the exception text at Info level. A missing data set gives
    /// NoValidRecords with type Warning but HasError true.
    /// </summary>
    public static ImportStatus ImportDCTExcelFile(IAlfaContext aCntx, Stream inStream)
    {
      var err = new ErrorMsg();
      ImportStatus status = new ImportStatus();
      AlfaDataSetExcelReaderEx excelReader = null;
      try
      {
        excelReader = new AlfaDataSetExcelReaderEx(inStream);
      }
      catch (Exception e)
      {
        err.HasError = true;
        err.ErrorType = AppError.Error;
        err.Msg = ExtensionsTr.Tr(DCTErrorMsg.NoValidRecords);
        status.ErrorMsg = err;
        FileHelper.WriteToLogHelper(e.Message, LogSubjects.Application, LogHelperType.Info);
        return status;
      }

      // Only the asynchronous branch writes this file.
      var tempworkingFileName = AlfaRunTimeEnv.TmpPhysicalPath + "\\Export_" + AlfaGuid.New() + ".xlsx";
      ExcelInfo excelInfo = Utility.GetExcelInfo(excelReader);

      if (excelInfo.dsExport == null)
      {
        err.HasError = true;
        err.ErrorType = AppError.Warning;
        err.Msg = ExtensionsTr.Tr(DCTErrorMsg.NoValidRecords);
        status.ErrorMsg = err;
        return status;
      }

      err = DataValidation.ValidateExcelSheet(aCntx, excelInfo);
      if (err != null && err.HasError)
      {
        status.ErrorMsg = err;
        return status;
      }

      // The license is checked against the template reference read from the workbook, not against
      // a reference passed in.
      if (!DCTUtility.ValidateLicense(aCntx, excelInfo.DCTReference))
      {
        err.HasError = true;
        err.ErrorType = AppError.Error;
        err.Msg = Tr.Translate(AlfaError.LIC_ADIF_INVALID_URL.GetDescription());
        status.ErrorMsg = err;
        return status;
      }

      bool asynchronous = aCntx.GetBoolValue(excelInfo.DCTReference, "Async");
      if (asynchronous)
      {
        // The template sheet is made active before saving, so the saved copy opens on it.
        excelInfo.xls.ActiveSheetByName = DCTExcelSheetConstants.DCTSheetName;
        excelInfo.xls.Save(tempworkingFileName);
        // The temp copy is deleted as soon as CreateDCTImportEvent returns, so the file exists
        // only for the duration of that call.
        DCTUtility.CreateDCTImportEvent(aCntx, excelInfo.DCTReference, excelInfo.RTTReference, tempworkingFileName);
        File.Delete(tempworkingFileName);
        status.Async = true;
      }
      else
      {
        // The synchronous import passes no license validation state and runs inside ImportData's
        // in-memory transaction handling.
        status = ImportData(aCntx, excelInfo, null);
        status.Async = false;
      }
      return status;
    }

    /// <summary>
    /// Builds the workbook synchronously. It turns on in-memory transaction mode and loads the
    /// template. A class outside the supported list, or a type validation error, throws after
    /// switching the mode back off. It then creates a runtime template and builds a data set by
    /// stereotype. The returned response carries the runtime template reference and the saved file
    /// path.
    /// </summary>
    public static ExcelResponse CreateExcel(IAlfaContext aCntx, AlfaReference dct, string tempDir = null)
    {
      bool updateInMemoryTransaction = false;
      ExcelResponse response = new ExcelResponse();

      updateInMemoryTransaction = CommonUtils.UpdateInMemoryTransaction(aCntx, true);
      string PathOfExcelTemp = string.Empty;
      if (AlfaReference.IsNullOrEmpty(dct))
      {
        return response;
      }
      Dictionary<string, string> sheetComments = new Dictionary<string, string>();

      DataCaptureTemplate dataCaptureTemplate = DBQuery.GetDCT(aCntx, dct);

      if (!Utility.GetDataCaptureSupportedClasses(aCntx).Contains(dataCaptureTemplate.Class))
      {
        if (updateInMemoryTransaction) CommonUtils.UpdateInMemoryTransaction(aCntx, false);
        throw new Exception(string.Format(ExtensionsTr.Tr(DCTErrorMsg.EnableDCT), dataCaptureTemplate.Class));
      }

      // Columns that fail the enable check do not stop generation; they are removed from the
      // template details.
      DCTEnableErrorMsg err = DataValidation.ValidateDCTEnable(aCntx, dataCaptureTemplate);
      if (err.Columns.Count > 0)
      {
        // If the validation lists "Cost" and "Owner", every detail with either name is dropped and
        // the workbook is built from the remaining details.
        dataCaptureTemplate.DataCaptureTemplateDetails.RemoveAll(s => err.Columns.Contains(s.Name));
      }

      ErrorMsg typeError = DataValidation.ValidateTypeInfo(aCntx, dataCaptureTemplate);
      if (typeError.HasError)
      {
        if (updateInMemoryTransaction) CommonUtils.UpdateInMemoryTransaction(aCntx, false);
        throw new Exception(typeError.Msg);
      }

      DCTCntx ctx = new DCTCntx();
      ctx.Cntx = aCntx;
      ctx.DataCaptureTemplate = dataCaptureTemplate;
      ctx.tempDir = tempDir;
      ctx.IsFastLane = DCTUtility.CheckFastLane(aCntx);

      // The runtime template reference is kept in the context for the data-set builders, in the
      // response, and as a sheet comment, so it is written into the workbook.
      RDCTReference rdctRef = Utility.CreateRuntimeTemplate(aCntx, dataCaptureTemplate);
      ctx.RTDCTRef = rdctRef.RDCT;
      response.RDCT = rdctRef.RDCT;
      RuntimeDataCaptureTemplate rtdct = DBQuery.GetActiveTrRTDCT(aCntx, rdctRef);

      ctx.rtDCT = rtdct;
      sheetComments.Add(DCTExcelSheetConstants.RuntimeTemplateReference, rdctRef.RDCT.ToString());
      ExcelDataSetArray ds = null;

      // Class uses CreateExcelDataSet, Cost and ProjectCost share the budget builder, and any
      // other stereotype uses the reference builder. All four write the workbook through
      // CreateXlxsInThread with the same sheet comments.
      if (dataCaptureTemplate.Stereotype.Equals(DCTStereotype.Class))
      {
        ds = Utility.CreateExcelDataSet(ctx);
        PathOfExcelTemp = Utility.CreateXlxsInThread(ctx, ds, sheetComments);
      }
      else if (dataCaptureTemplate.Stereotype.Equals(DCTStereotype.Cost))
      {
        ds = Utility.CreateBudgetExcelDataSet(ctx);
        PathOfExcelTemp = Utility.CreateXlxsInThread(ctx, ds, sheetComments);

      }
      else if (dataCaptureTemplate.Stereotype.Equals(DCTStereotype.ProjectCost))
      {
        ds = Utility.CreateBudgetExcelDataSet(ctx);
        PathOfExcelTemp = Utility.CreateXlxsInThread(ctx, ds, sheetComments);

      }
      else
      {
        ds = Utility.CreateRefExcelDataSet(ctx);
        PathOfExcelTemp = Utility.CreateXlxsInThread(ctx, ds, sheetComments);

      }

      if (updateInMemoryTransaction)
      {
        CommonUtils.UpdateInMemoryTransaction(aCntx, false);
      }

      response.path = PathOfExcelTemp;
      return response;
    }

    /// <summary>
    /// Imports from a workbook on disk and attaches the given event reference to the ExcelInfo. It
    /// calls ProcessImportData directly, without toggling in-memory transaction mode. Reader or
    /// parsing exceptions are thrown to the caller, because they occur before ProcessImportData's
    /// own try block.
    /// </summary>
    public static ImportStatus ImportData(IAlfaContext Cntx, string filePath, AlfaReference evRef)
    {
      ImportStatus status = new ImportStatus();
      AlfaDataSetExcelReaderEx excelReader = new AlfaDataSetExcelReaderEx(filePath);
      ExcelInfo excelinfo = Utility.GetExcelInfo(excelReader);
      excelinfo.Event = evRef;
      return ProcessImportData(Cntx, excelinfo, null);
    }

    /// <summary>
    /// Runs ProcessImportData inside in-memory transaction mode. Any exception becomes an Error
    /// ErrorMsg and is logged as a warning. The finally block switches the mode off only when the
    /// earlier call returned true. If switching off fails, the failure is logged and
    /// status.ErrorMsg is replaced with a SimpleSqlError message, even after a successful import.
    /// </summary>
    public static ImportStatus ImportData(IAlfaContext Cntx, ExcelInfo excelInfo, AlfaLicenseValidationState anLicValidation)
    {
      ImportStatus status = new ImportStatus();
      var isInMemoryTransaction = false;
      // The template name is read before the import, so the finally block can include it in the
      // SQL error message.
      var templateName = Cntx.GetStrValue(excelInfo.RTTReference, "Name");
      try
      {
        isInMemoryTransaction = CommonUtils.UpdateInMemoryTransaction(Cntx, true);
        status = ProcessImportData(Cntx, excelInfo, anLicValidation);

      }
      catch (Exception e)
      {
        string errorMsgCustomerDetailed = e.Message;
        FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() +
                  APIExManager.GetExceptionMessage(errorMsgCustomerDetailed, AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.WARNING);
        ErrorMsg err = new ErrorMsg();
        err.HasError = true;
        err.ErrorType = AppError.Error;
        err.Msg = e.Message;
        status.ErrorMsg = err;
        return status;
      }
      finally
      {
        if (isInMemoryTransaction)
        {
          try
          {
            Utility.UpdateInMemoryTransaction(Cntx, false);
          }
          catch (Exception ex)
          {
              // The logged message names the current user reference, the template and the
              // exception text, and it goes to both log targets.
              var msg = string.Format(ExtensionsTr.Tr(DCTErrorMsg.SqlError), Cntx.GetCurrentUser().Reference, templateName, ex.Message);
              FileHelper.WriteToADIFAndLogHelper(msg, Cntx.LogWriter, AlfaLogEntryType.WARNING, LogSubjects.Application, LogHelperType.Info);
              ErrorMsg err = new ErrorMsg();
            err.HasError = true;
            err.ErrorType = AppError.Error;
            err.Msg = ExtensionsTr.Tr(DCTErrorMsg.SimpleSqlError) + ex.Message;
            status.ErrorMsg = err;
          }

        }
      }
      return status;
    }

    /// <summary>
    /// Performs the import. It rejects a missing data set, then a sheet with no rows or with every
    /// first-column cell empty. It validates the sheet and saves a copy of the workbook as
    /// uploaded. Stereotype-specific processing then writes per-row results back into the workbook.
    /// The status copy and the original are uploaded, row counts are taken from IsValid, and a
    /// SUCCESS status is stored along with its details. Any exception becomes an Error ErrorMsg.
    /// </summary>
    public static ImportStatus ProcessImportData(IAlfaContext Cntx, ExcelInfo excelInfo, AlfaLicenseValidationState anLicValidateStatus)
    {
      ImportStatus status = new ImportStatus();
      status.ExcelInfo = excelInfo;
      try
      {
        ErrorMsg err = new ErrorMsg();

        if (excelInfo.dsExport == null)
        {
          string errMsg = err.Msg;
          FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() +
                   APIExManager.GetExceptionMessage(errMsg, AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.ERROR);
          err.HasError = true;
          err.ErrorType = AppError.Warning;
          err.Msg = ExtensionsTr.Tr(DCTErrorMsg.NoValidRecords);
          status.ErrorMsg = err;
          return status;
        }
        var noofEmptyOperation = new AlfaStrValue(string.Empty);
        // Counts rows whose first column equals the empty string. With 5 rows and 5 empty, the
        // import stops with NoOperationDefined; with 5 rows and 4 empty, it continues.
        var emptyRows = excelInfo.dsExport.FindRowsByValue(0, noofEmptyOperation);

        if (excelInfo.dsExport.Count == 0 || emptyRows.Count == excelInfo.dsExport.Count)
        {
          string errMsg = err.Msg;
          FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() +
                   APIExManager.GetExceptionMessage(errMsg, AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.ERROR);
          err.HasError = true;
          err.ErrorType = AppError.Warning;
          err.Msg = ExtensionsTr.Tr(DCTErrorMsg.NoOperationDefined);
          status.ErrorMsg = err;
          // DCTReference is refreshed from the runtime template's DataCaptureTemplate field before
          // the FAILED status record is written.
          excelInfo.DCTReference = Cntx.GetRefValue(excelInfo.RTTReference, "DataCaptureTemplate");
          status.DCTStatusReference = Utility.UpdateImportStatus(Cntx, excelInfo, err.Msg, DCTExecStatus.FAILED);
          return status;
        }

        err = DataValidation.ValidateExcelSheet(Cntx, excelInfo);
        if (err != null && err.HasError)
        {
          string errMsg = err.Msg;
          FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() +
                   APIExManager.GetExceptionMessage(errMsg, AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.WARNING);
          status.ErrorMsg = err;
          return status;
        }

        string stereotype = Cntx.GetStrValue(excelInfo.DCTReference, "Stereotype");
        string scope = Cntx.GetStrValue(excelInfo.RTTReference, "StatusReportScope");
        // One GUID names both uploads: the status workbook becomes "<guid>.xlsx" and the original
        // becomes "DCTUploadFile_<guid>.xlsx".
        var excelGuid = AlfaGuid.New();
        var originalFileName = "DCTUploadFile_" + excelGuid;
        var modifiedFileName = originalFileName + ".xlsx";
        var filePath = AlfaRunTimeEnv.TmpPhysicalPath + @"\" + originalFileName + ".xlsx";
        excelInfo.xls.ActiveSheetByName = DCTExcelSheetConstants.DCTSheetName;
        // This copy is saved before processing, so it keeps the workbook as uploaded; the status
        // copy is saved later, after per-row results are written.
        excelInfo.xls.Save(filePath);

        // The dispatch mirrors CreateExcel: Cost and ProjectCost share ProcessCostImportData.
        // Every branch then writes row status into the workbook using the runtime template's
        // StatusReportScope.
        if (stereotype.Equals(DCTStereotype.Class))
        {
          Utility.ProcessClassImportData(Cntx, excelInfo);
          DataValidation.UpdateStatusInExcel(Cntx, excelInfo.xls, excelInfo.dsExport, scope);
        }
        else if (stereotype.Equals(DCTStereotype.Cost))
        {
          Utility.ProcessCostImportData(Cntx, excelInfo);
          DataValidation.UpdateStatusInExcel(Cntx, excelInfo.xls, excelInfo.dsExport, scope);
        }
        else if (stereotype.Equals(DCTStereotype.ProjectCost))
        {
          Utility.ProcessCostImportData(Cntx, excelInfo);
          DataValidation.UpdateStatusInExcel(Cntx, excelInfo.xls, excelInfo.dsExport, scope);
        }
        else
        {
          Utility.ProcessReferenceImportData(Cntx, excelInfo);
          DataValidation.UpdateStatusInExcel(Cntx, excelInfo.xls, excelInfo.dsExport, scope);
        }
        // The template sheet is made active again so that the saved status workbook opens on it.
        excelInfo.xls.ActiveSheetByName = DCTExcelSheetConstants.DCTSheetName;

        //Upload the status excel
        string tempworkingStatusPath = AlfaRunTimeEnv.TmpPhysicalPath + @"\Export" + AlfaGuid.New() + ".xlsx";
        excelInfo.xls.Save(tempworkingStatusPath);
        string statusFileName = excelGuid + ".xlsx";
        AlfaReference serverExcelFilePath = DCTDocManager.UploadIntoIdoc(Cntx, tempworkingStatusPath, statusFileName);
        excelInfo.IDOCReference = serverExcelFilePath;

        //Upload the import file
        AlfaReference serverImportedFilePath = DCTDocManager.UploadIntoIdoc(Cntx, filePath, modifiedFileName);
        excelInfo.DCTUploadFile = serverImportedFilePath;
        File.Delete(tempworkingStatusPath);
        File.Delete(filePath);

        // The total counts every data-set row. The two other counts include only rows whose
        // IsValid equals false or true, so they need not add up to the total.
        status.TotalRecords = excelInfo.dsExport.Count;
        // One boolean value is reused: it is set to false for the discarded query and then to true
        // for the processed query.
        AlfaValue Valueexpo = AlfaValue.MakeValue(AlfaValueType.Boolean);
        Valueexpo.Set(false);
        status.DiscardedRecords = excelInfo.dsExport.FindRowsByValue("IsValid", Valueexpo).Count;
        Valueexpo.Set(true);
        status.ProcessedRecords = excelInfo.dsExport.FindRowsByValue("IsValid", Valueexpo).Count;
        excelInfo.iStatus = status;
        string msg = string.Empty;
        // The SUCCESS status is written first so its reference can be stamped on each detail
        // before UpdateImportStatusDetails saves the details.
        status.DCTStatusReference = Utility.UpdateImportStatus(Cntx, excelInfo, msg, DCTExecStatus.SUCCESS);
        excelInfo.StatusDetails.ForEach(s => s.DCTStatusReference = status.DCTStatusReference);
        Utility.UpdateImportStatusDetails(Cntx, excelInfo);
      }
      catch (Exception e)
      {
        string errMsg = e.Message;
        FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() +
                 APIExManager.GetExceptionMessage(errMsg, AlfaExtensions.CORE), Cntx.LogWriter, AlfaLogEntryType.WARNING);
        ErrorMsg err = new ErrorMsg();
        err.HasError = true;
        err.ErrorType = AppError.Error;
        err.Msg = e.Message;
        status.ErrorMsg = err;
        return status;
      }
      return status;
    }




    public EventResultInfo GetAsynchronousDCTEventResult(Event ev)
    {
      EventResultInfo resultInfo = new EventResultInfo();
      AlfaReference reference = ev.BaseObject;
      if (AlfaReference.IsNullOrEmpty(reference))
      {
        throw new Exception(
          ExtensionsTr.Translate(
                "Data capture template reference is empty.",
                true));
      }
      string templateName = this.Cntx.GetStrValue(reference, "Name");

      if(ev.Name.Equals("DCTImport"))
      {
                // The explicit cast throws InvalidCastException if the event's user args are not a
                // RestAdifRequestBase. A missing "@RDCTReference" returns an empty result.
                if (!((RestAdifRequestBase)AlfaEventUtils.GetImportEventUserArgs(ev)).UserArgs.TryGetValue("@RDCTReference", out var input))
                {
                    return resultInfo;
                }
                AlfaReference RTTReference = new AlfaReference(input);
        
                DCTStatus status = DCTDBQuery.GetLatestStatus(this.Cntx, reference, RTTReference, ev.Reference);


        // The import counts as failed when the event is in an error state, when no status record
        // is found, or when the record is FAILED.
        if (AlfaEventUtils.IsErrorState(ev.State) ||
                        status == null ||
                        status.STATUS == DCTExecStatus.FAILED)
        {
          string ErrMessage = ExtensionsTr.Tr(DCTErrorMsg.NF_ImportFailed_Message);
          // The status message is appended to the plain message only. The formatted message bolds
          // the template name in the bare text, so a status message such as "Row 4 invalid"
          // appears only in Message.
          resultInfo.Message = string.Format(ErrMessage, templateName) + (string.IsNullOrWhiteSpace(status?.MESSAGE) ? string.Empty : " " + status.MESSAGE);
          resultInfo.FormattedMessage = FormattedTextHelper.ApplyBoldFormat(ErrMessage, new string[] { templateName });
          resultInfo.LogCaption = AlfaNotificationText.JS_Download_Log.GetDescription();

          // The failure text is stored in the event's CALLBACK_MESSAGE inside its own transaction,
          // which opens the event for update and ends with true.
          Cntx.StartTransaction();
          Cntx.GetInstanceForUpdate(ev.Reference);
          Cntx.PutValue(ev.Reference, "CALLBACK_MESSAGE", resultInfo.Message);
          Cntx.EndTransaction(true);
        }
        else
        {
          // The download link is the IDOC reference on the status record.
          AlfaReference downloadPath = status.IDOC;
          string ErrMessageSuccess = ExtensionsTr.Tr(DCTErrorMsg.NF_Import_Message);
          resultInfo.DownloadPath = downloadPath.ToString();
          resultInfo.Message = string.Format(ErrMessageSuccess, templateName);
          resultInfo.FormattedMessage = FormattedTextHelper.ApplyBoldFormat(ErrMessageSuccess, new string[] { templateName });
          resultInfo.DownloadCaption = AlfaNotificationText.DCT_Download_Excel.GetDescription();
          // On failure the status message is appended above; on success it is appended here.
          if (!string.IsNullOrWhiteSpace(status.MESSAGE))
          {
            resultInfo.Message = resultInfo.Message + " " + status.MESSAGE;
          }
        }

        resultInfo.EventState = ev.State;
        return resultInfo;
      }

      if (ev.Name.Equals("DCTExport"))
      {
        if (AlfaEventUtils.IsErrorState(ev.State))
        {
          string errMessage = ExtensionsTr.Tr(DCTErrorMsg.NF_ExportFailed_Message);
          resultInfo.Message = string.Format(ExtensionsTr.Tr(DCTErrorMsg.NF_ExportFailed_Message), templateName);
          resultInfo.LogCaption = AlfaNotificationText.JS_Download_Log.GetDescription();
          resultInfo.FormattedMessage = FormattedTextHelper.ApplyBoldFormat(errMessage, new string[] { templateName });
        }
        else
        {
          // The export link is whatever the latest-file lookup returns at this moment;
          // IsDownloadTemplateAvailable and GetTemplateFile use the same lookup.
          AlfaReference downloadPath = DCTUtility.GetLatestExcelFile(this.Cntx, reference);

          string message = ExtensionsTr.Tr(DCTErrorMsg.NF_Export_Message);

          resultInfo.DownloadPath = downloadPath.ToString();
          resultInfo.Message = string.Format(ExtensionsTr.Tr(DCTErrorMsg.NF_Export_Message), templateName);
          resultInfo.DownloadCaption = AlfaNotificationText.DCT_Download_Excel.GetDescription();
          resultInfo.FormattedMessage = FormattedTextHelper.ApplyBoldFormat(message, new string[] { templateName });
        }
        resultInfo.EventState = ev.State;
        return resultInfo;
      }

      return resultInfo;
    }



    /// <summary>
    /// Validation only, with nothing imported. It parses the file, checks for a data set and
    /// validates the sheet. ValidateExcelData then reopens the same file from its path for
    /// row-level checks. A file that cannot be read gives a NoValidRecords error and logs the
    /// exception text at Info level.
    /// </summary>
    public static ExcelResponse ValidateDCTExcelFile(IAlfaContext aCntx, string filePath)
    {
      ErrorMsg err = new ErrorMsg();
      ExcelResponse response = new ExcelResponse();

      ExcelInfo excelInfo = null;

      try
      {
        excelInfo = Utility.GetExcelInfo(new AlfaDataSetExcelReaderEx(filePath));
      }
      catch (Exception e)
      {
        err.HasError = true;
        err.ErrorType = AppError.Error;
        err.Msg = ExtensionsTr.Tr(DCTErrorMsg.NoValidRecords);
        response.ErrorMsg = err;
        FileHelper.WriteToLogHelper(e.Message, LogSubjects.Application, LogHelperType.Info);
        return response;
      }
      if (excelInfo.dsExport == null)
      {
        err.HasError = true;
        err.ErrorType = AppError.Warning;
        err.Msg = ExtensionsTr.Tr(DCTErrorMsg.NoValidRecords);
        response.ErrorMsg = err;
        return response;
      }

      err = DataValidation.ValidateExcelSheet(aCntx, excelInfo);
      if (err != null && err.HasError)
      {
        response.ErrorMsg = err;
        return response;
      }

      response = ValidateExcelData(aCntx, filePath);
      response.Async = false;
      return response;

    }

    /// <summary>
    /// Writes a validation-annotated copy of the workbook to a new temp path and returns it in
    /// path; this method does not delete it. Only the Class stereotype gets row validation and
    /// annotations; other stereotypes are saved without them.
    /// </summary>
    public static ExcelResponse ValidateExcelData(IAlfaContext Cntx, string filePath)
    {
      ErrorMsg err = new ErrorMsg();
      ExcelResponse response = new ExcelResponse();
      var filePathValidation = AlfaRunTimeEnv.TmpPhysicalPath + @"\" + AlfaGuid.New() + ".xlsx";
      ExcelInfo excelInfo = Utility.GetExcelInfo(new AlfaDataSetExcelReaderEx(filePath));


      if (excelInfo.dsExport == null)
      {
        err.HasError = true;
        err.ErrorType = AppError.Warning;
        err.Msg = ExtensionsTr.Tr(DCTErrorMsg.NoValidRecords);
        response.ErrorMsg = err;
        return response;
      }
      AlfaValue emptyString = new AlfaStrValue(string.Empty);
      var emptyRows1 = excelInfo.dsExport.FindRowsByValue(0, emptyString);
      // This check runs before the Count check, so an empty data set matches 0 == 0 here and
      // reports NoOperationDefined, not NoValidRecords.
      if (emptyRows1.Count == excelInfo.dsExport.Count)
      {
        err.HasError = true;
        err.ErrorType = AppError.Warning;
        err.Msg = ExtensionsTr.Tr(DCTErrorMsg.NoOperationDefined);
        response.ErrorMsg = err;
        return response;
      }
      if (excelInfo.dsExport.Count == 0)
      {
        err.HasError = true;
        err.ErrorType = AppError.Warning;
        err.Msg = ExtensionsTr.Tr(DCTErrorMsg.NoValidRecords);
        response.ErrorMsg = err;
        return response;
      }
      err = DataValidation.ValidateExcelSheet(Cntx, excelInfo);
      if (err != null && err.HasError)
      {
        response.ErrorMsg = err;
        return response;
      }

      string stereotype = Cntx.GetStrValue(excelInfo.DCTReference, "Stereotype");

      if (stereotype.Equals(DCTStereotype.Class))
      {
        Utility.ValidateClassImportData(Cntx, excelInfo);
        DataValidation.UpdateValidationStatusInExcel(Cntx, excelInfo.xls, excelInfo.dsExport);
      }
      excelInfo.xls.ActiveSheetByName = DCTExcelSheetConstants.DCTSheetName;

      excelInfo.xls.Save(filePathValidation);
      response.path = filePathValidation;
      return response;
    }
    #endregion static methods


  }
}
#endregion AlfaExtensions.CORE
