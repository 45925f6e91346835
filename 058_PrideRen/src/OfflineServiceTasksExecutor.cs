/*
 * Scheduled task handler that runs two cleanups. The first deletes expired offline-execution
 * records from the model database. The second deletes publication documents whose expire date has
 * passed. Each cleanup turns an exception into an ErrorState and returns null on success.
 * OnExecute runs both cleanups, then reports the offline-records error first, the publications
 * error second, or an Ok state when neither failed.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen.ObjectPublication;

namespace PrideRen
{
    [AlfaClass("EvenCodeHandler")]
    public class OfflineServiceTasksExecutor : AlfaExecutable
    {
        public ErrorState OnExecute(AEMF_TaskEventArg arg)
        {
            // Both cleanups run before either result is checked, so a failure deleting offline
            // records does not skip the publication cleanup.
            ErrorState result = DeleteExpiredOfflineRecords();
            ErrorState publicationsResult = DeleteExpiredObjectPublications();
            if (result != null)
            {
                return result;
            }
            if (publicationsResult != null)
            {
                return publicationsResult;
            }
            return new ErrorState()
            {
                Error = AppError.Ok,
                Message = "Offline Service Task completed successfully."
            };
        }
        private ErrorState DeleteExpiredOfflineRecords()
        {
            try
            {
                OfflineExecution.OfflineDataRepository.DeleteExpiredRecords(Cntx.ModelSource.DB);
                return null;
            }
            catch (Exception ex)
            {
                return new ErrorState(ex);
            }
        }
        private ErrorState DeleteExpiredObjectPublications()
        {
            var docManager = Cntx.ModelSource.DocManager;
            try
            {
                //Delete object publications
                // Expired date contains the date after which the publication can be deleted  by the service    
                DocNodeInfo publicationsFolder = docManager.FindFolderByName(null, ObjectPublisherBase.PublicationsIDOCFolder);
                if (publicationsFolder == null)
                {
                    // A missing publications folder means there is nothing to delete, and it
                    // counts as success.
                    return null;
                }
                
                var docs = docManager.ReadDocuments(publicationsFolder);
                // The cutoff is captured once in local time, so every document is compared against
                // the same instant.
                DateTime currentDate = DateTime.Now;
                
                // The flag turns true only after every deletion has finished. If a deletion
                // throws, the finally block ends the transaction with false, and the outer catch
                // converts the exception into an ErrorState.
                bool bTransFlag = false;
                Cntx.StartTransaction();
                try
                {
                    // Only documents whose ExpireDate is strictly earlier than the cutoff are
                    // deleted. Cast throws if an entry is not a DocNodeInfo, and the outer catch
                    // reports that.
                    foreach (var doc in docs.Cast<DocNodeInfo>()
                                 .Where(ni => ni.ExpireDate < currentDate))
                    {
                        docManager.DeleteDocument(doc);
                    }
                    bTransFlag = true;
                }
                finally
                {
                    Cntx.EndTransaction(bTransFlag);
                }
                return null;
            }
            catch (Exception ex)
            {
                return new ErrorState(ex);
            }
        }
    }
}
