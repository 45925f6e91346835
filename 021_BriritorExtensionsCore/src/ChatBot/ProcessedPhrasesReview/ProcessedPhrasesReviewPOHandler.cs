/*
 * Handles list actions on processed phrases. Executing an action flips a phrase's ANALYZED flag.
 * Deleting a phrase removes it and, recursively, every phrase linked to it through the
 * NLPPREPROCESSINGBASEPHRASES relation, inside one transaction.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace Briritor.Extensions.Core.ChatBot.ProcessedPhrasesReview
{
    [AlfaClass("PresentationObjectHandler")]
    public class ProcessedPhrasesReviewPOHandler : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void MarkAnalyzed(AlfaPresentationDataSet presentationObject, AlfaActionInfo anInfo)
        {
            var phraseRef = anInfo.Reference;
            var analyzed = Cntx.GetBoolValue(phraseRef, "ANALYZED");
            var phraseInstance = Cntx.GetInstanceForUpdate(phraseRef);
            // Stores the negation of the current value, so running the action twice restores the
            // original flag.
            Cntx.ModelSource.PutValue(phraseInstance, "ANALYZED", !analyzed);
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDelete(AlfaPresentationDataSet presentationObject, AlfaActionInfo anInfo)
        {
            Cntx.StartTransaction();
            try
            {
                DeletePhrase(anInfo.Reference);
            }
            catch
            {
                // Any exception from the recursive delete rolls back all deletions made so far and
                // is rethrown; commit happens only after the whole tree is gone.
                Cntx.EndTransaction(false);
                throw;
            }
            Cntx.EndTransaction(true);
        }

        private void DeletePhrase(AlfaReference phraseRef)
        {
            var sql = $"SELECT * FROM RELATIONS WHERE TOREF={phraseRef.ToSqlString()} AND PROPERTY='NLPPREPROCESSINGBASEPHRASES'";
            var relsDs = Cntx.ModelSource.GetDataSetSql(sql);
            for (var i = 0; i < relsDs.Rows.Count; i++)
            {
                var preProcessedPhrase = relsDs.GetReference(i, "FROMREF");
                // Depth-first: phrases whose FROMREF points at this one are deleted, with their
                // own dependants, before the phrase itself at the end.
                DeletePhrase(preProcessedPhrase);
            }
            Cntx.ModelSource.DeleteInstance(phraseRef);
        }
    }
}
