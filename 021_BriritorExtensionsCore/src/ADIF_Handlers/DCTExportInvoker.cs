/*
 * Runs as the ADIF export handler's OnProcess step and builds a data capture template Excel file
 * for the template named by an event. It then uploads the file as a document and links it back to
 * the template. The in-memory transaction is switched on, the export database transaction is
 * suspended, and the file is built in the export's temp directory. Creation users are copied from
 * the event when present, the file is uploaded to the configured folder, and the temp directory is
 * deleted. The finally block undoes each transaction change only if it was made. Errors are
 * logged, not rethrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using Briritor.Extensions.Core.DCT;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ADIF_Handlers
{
    [AlfaClass("ADIF_ExportHandler")]
    public class DCTExportInvoker : AlfaExecutable
    {
        [AlfaMethod("ADIF_ExportHandler", "OnProcess")]

        public void OnExportDCT(ADIF_Export export, ADIF_ExportEntry entry)
        {
            // These flags record which transaction changes this call made, so the finally block
            // reverts only those. They stay false if an early step throws.
            var updateInmemTransaction = false;
            var endStartTransaction = false;
            try
            {
                updateInmemTransaction = CommonUtils.UpdateInMemoryTransaction(this.Cntx, true);
                // When the session user has no reference, the user is reloaded by ID. The reloaded
                // copy is adopted only if it has a reference; otherwise the current user is kept.
                if (AlfaReference.IsNullOrEmpty(this.Cntx.ModelSource.User.Reference))
                {
                    var user = this.Cntx.ModelSource.UserManager.ReadUser(this.Cntx.ModelSource.User.ID);
                    if (user != null && !AlfaReference.IsNullOrEmpty(user.Reference))
                    {
                        this.Cntx.ModelSource.User = user;
                    }
                }

                FileHelper.WriteLogs(ExtensionsTr.Translate("Data capture template export started asynchronously."), this.Cntx.LogWriter, AlfaLogEntryType.INFO);
                if (export.Database.IsOpen())
                {
                    // The open database transaction is ended here and restarted in finally, so
                    // template creation and upload below run outside it.
                    export.Database.EndTransactionInternal(false);
                    endStartTransaction = true;
                }
                // This validation runs after the transaction is suspended, so these throws still
                // reach the finally block that restarts it.
                if (string.IsNullOrWhiteSpace(export.Arguments.EventCallbackID))
                {
                    throw new Exception(ExtensionsTr.Translate("Event callback ID is empty."));
                }
                var eventcallbackID = new AlfaReference(export.Arguments.EventCallbackID);
                Event evt = this.Cntx.ModelSource.EventManager.ReadEvent(eventcallbackID);

                if (evt == null)
                {
                    throw new Exception(ExtensionsTr.Translate("Event doesn't exist."));
                }
                var alfaReference = new AlfaReference(evt.BaseObject);
                if (AlfaReference.IsNullOrEmpty(alfaReference))
                {
                    throw new Exception(ExtensionsTr.Translate("Data capture template reference is empty."));
                }
                var aDirectory = export.TempDir;
                var excelResponse = DataCaptureManager.CreateExcel(this.Cntx, alfaReference, aDirectory);
                // The creation and last-update user fields on the newly created template instance
                // are overwritten only when both the event's user info and user ID are non-blank.
                if (!(string.IsNullOrWhiteSpace(evt.UserInfo) || string.IsNullOrWhiteSpace(evt.UserID)))
                {
                    var memTransInstance = this.Cntx.ModelSource.MemTransaction.CreatedInstances.Find(excelResponse.RDCT);
                    memTransInstance.PutValue("CREATION_USER", evt.UserInfo);
                    memTransInstance.PutValue("CREATION_USER_REF", new AlfaReference(evt.UserID));
                    memTransInstance.PutValue("LAST_UPDATE_USER", evt.UserInfo);
                }

                DocNodeInfo iDOCFolder = null;
                iDOCFolder = this.Cntx.ModelSource.DocManager.FindFolderByPath(export.Arguments.IDocFolder);
                var docSrcFile = export.Arguments.IDocFile;
                var uploadDocment = this.Cntx.ModelSource.DocManager.UploadDocument(iDOCFolder, excelResponse.path);
                // The created template instance is looked up again and gets the uploaded
                // document's reference in its IDOC field.
                var memTransInstance1 = this.Cntx.ModelSource.MemTransaction.CreatedInstances.Find(excelResponse.RDCT);
                this.Cntx.PutValue(memTransInstance1, "IDOC", uploadDocment.Reference);
                AlfaExportImport.DeleteTmpExportDir(export.TempDir);
                FileHelper.WriteLogs(ExtensionsTr.Translate("Data capture template export completed asynchronously."), this.Cntx.LogWriter, AlfaLogEntryType.INFO);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(CommonUtils.GetCurrentMethodName() + APIExManager.GetExceptionMessage(ex, AlfaExtensions.CORE), this.Cntx.LogWriter, AlfaLogEntryType.ERROR);
            }
            finally
            {
                if (updateInmemTransaction)
                {
                    CommonUtils.UpdateInMemoryTransaction(this.Cntx, false);
                }
                if (endStartTransaction)
                {
                    export.Database.StartTransactionInternal();
                }
            }
        }
    }
}
