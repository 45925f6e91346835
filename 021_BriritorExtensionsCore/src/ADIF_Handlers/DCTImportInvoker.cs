/*
 * Runs as the ADIF import handler's OnGetImportData step: it finds one import file, passes it to
 * the data capture import with an optional event callback, and logs the record totals. A debug zip
 * path on the import takes priority over the supplied directory; otherwise the most recently
 * written file in that directory is used. A zip is unpacked into a new GUID-named subfolder and
 * must contain exactly one file. The in-memory transaction is switched on first and off in
 * finally. Every error, including one from that reset, is logged instead of thrown.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Core.DCT;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ADIF_Handlers
{
    [AlfaClass("ADIF_ImportHandler")]
    public class DCTImportInvoker : AlfaCore.AlfaExecutable
    {
        [AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]

        public void OnImportDCT(ADIF_Import anImport, ADIF_ImportEntry anImportEntry, string aDir)
        {

            Briritor.Extensions.Core.DCT.Utility.UpdateInMemoryTransaction(this.Cntx, true);
            // This is declared outside the try so the finally block can name the template in its
            // error message. It stays null if the import fails before the name is read.
            string dctName = null;
            try
            {
                string filePath = string.Empty;
                if (!string.IsNullOrWhiteSpace(anImport.DebugImportZipFile))
                {
                    var fileInfo = new System.IO.FileInfo(anImport.DebugImportZipFile);
                    // The extension is upper-cased before comparing, so .zip and .ZIP both take
                    // the extract path.
                    if (fileInfo.Extension.ToUpper() == ".ZIP")
                    {
                        var directoryPath = System.IO.Path.Combine(aDir, AlfaGuid.New());
                        ZipUtils.ExtractZipFile(anImport.DebugImportZipFile, directoryPath, true);
                        var files = System.IO.Directory.GetFiles(directoryPath);
                        if (files.Length != 1)
                        {
                            throw new AlfaException(ExtensionsTr.Translate("Only 1 import file is allowed"));
                        }
                        var info = new System.IO.FileInfo(files[0]);
                        filePath = System.IO.Path.Combine(directoryPath, info.Name);
                    }
                    else
                    {
                        // A non-zip debug file is looked for by its name inside aDir, not at its
                        // own full path.
                        filePath = System.IO.Path.Combine(aDir, fileInfo.Name);
                    }
                }
                else if (!string.IsNullOrWhiteSpace(aDir))
                {
                    var directoryInfo = new System.IO.DirectoryInfo(aDir);
                    // The file with the newest LastWriteTime wins. If a.xlsx was written before
                    // b.zip, b.zip is picked and extracted and a.xlsx is ignored.
                    var fileInfo = directoryInfo.GetFiles().OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                    if (fileInfo == null)
                    {
                        throw new AlfaException(DCT.DCTErrorMsg.NoFile);
                    }

                    if (fileInfo.Extension.ToUpper() == ".ZIP")
                    {
                        var directoryPath = System.IO.Path.Combine(aDir, AlfaGuid.New());
                        ZipUtils.ExtractZipFile(fileInfo.FullName, directoryPath, true);
                        var files = System.IO.Directory.GetFiles(directoryPath);
                        if (files == null)
                        {
                            throw new AlfaException(ExtensionsTr.Translate("Provide at lease 1 file."));
                        }
                        if (files != null && files.Length != 1)
                        {
                            throw new AlfaException(ExtensionsTr.Translate("Only 1 import file is allowed"));
                        }
                        var info = new System.IO.FileInfo(files[0]);
                        filePath = System.IO.Path.Combine(directoryPath, info.Name);

                    }
                    else
                    {
                        filePath = System.IO.Path.Combine(aDir, fileInfo.Name);
                    }
                }
                // filePath is still empty here when neither a debug file nor a directory was
                // given. The error is logged here and logged again by the catch below.
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    FileHelper.WriteLogs(DCTErrorMsg.NoFile, this.Cntx.LogWriter, AlfaLogEntryType.ERROR);
                    throw new Exception(DCT.DCTErrorMsg.NoFile);
                }
                // A missing callback ID is passed on as AlfaReference.Empty rather than skipped.
                var callBackId = AlfaReference.Empty;
                if (!string.IsNullOrWhiteSpace(anImport.Arguments.EventCallbackID))
                {
                    callBackId = new AlfaReference(anImport.Arguments.EventCallbackID);
                }
                var result = DataCaptureManager.ImportData(this.Cntx, filePath, callBackId);
                dctName = this.Cntx.GetStrValue(result.ExcelInfo.RTTReference, "Name");
                // An error reported in the result is only logged, and the totals are still written
                // below.
                if (result.ErrorMsg != null)
                {
                    FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(result.ErrorMsg.Msg, AlfaExtensions.CORE), this.Cntx.LogWriter, AlfaLogEntryType.ERROR);
                }
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("*** Total Records: {0};\r\nProcessed Records: {1};\r\nDiscarded Records: {2};"),
                    result.TotalRecords,
                    result.ProcessedRecords,
                    result.DiscardedRecords), this.Cntx.LogWriter, AlfaLogEntryType.INFO);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), this.Cntx.LogWriter, AlfaLogEntryType.ERROR);
            }
            finally
            {
                // The reset has its own try, so a failure there is logged with the user, template
                // name and message instead of escaping the finally block.
                try
                {
                    Briritor.Extensions.Core.DCT.Utility.UpdateInMemoryTransaction(this.Cntx, false);
                }
                catch (Exception ex)
                {
                    FileHelper.WriteToADIFAndLogHelper(string.Format(ExtensionsTr.Tr(DCTErrorMsg.SqlError), this.Cntx.GetCurrentUser().Reference,dctName ,ex.Message).GetExceptionMessage(AlfaExtensions.CORE), this.Cntx.LogWriter, AlfaLogEntryType.ERROR);
                }

            }
        }
    }


}
