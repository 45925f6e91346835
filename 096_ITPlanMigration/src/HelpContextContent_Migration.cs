/*
 * Design-script handler that cleans the ALFA_HELPCONTEXTCONTENT table with two native SQL deletes,
 * and only when the help-context class exists in the model. Progress goes to the design tracer and
 * row counts to the debug log. Any exception is written to the tracer as its message alone and is
 * not rethrown, so the script reports no failure to its caller.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class HelpContextContent_Migration : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CleanHelpContextContents(AlfaMMDesignHelper aHelper)
        {
            try
            {
                aHelper.DesignManager.Tracer.WriteLogInfo("Start HelpContextContent cleanup.");

                String message = String.Format(
                    Tr.Translate("Class {0} not found."), AlfaHelpContentManager.HELPCONTEXTCONTENT_Class);
                // A missing class means there is no table to clean, so the method logs and leaves
                // before any SQL runs.
                if (Cntx.ModelSource.FindClassByName(AlfaHelpContentManager.HELPCONTEXTCONTENT_Class) == null)
                {
                    aHelper.DesignManager.Tracer.WriteLogInfo("End HelpContextContent cleanup - Class not found.");
                    return;
                }

                // Removes duplicates, keeping last one
                String sql = "Delete ah1 from ALFA_HELPCONTEXTCONTENT ah1 where ah1.ALFA_INSTID <> (SELECT MAX(ah2.ALFA_INSTID) FROM ALFA_HELPCONTEXTCONTENT ah2 WHERE ah2.CONTEXTID = ah1.CONTEXTID)";
                // For each CONTEXTID only the row with the highest ALFA_INSTID survives: rows 3
                // and 7 sharing CONTEXTID 'x' lose row 3. Rows whose CONTEXTID is NULL find no
                // match in the subquery, so MAX is NULL, the comparison is unknown and they are
                // not deleted here; that is why the second delete is needed.
                int result = Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                LogHelper.WriteDebug(LogSubjects.General, $"Total number of deleted rows:{result}");

                // Removes rows without CONTEXTID
                sql = "Delete ah1 from ALFA_HELPCONTEXTCONTENT ah1 where CONTEXTID IS NULL";
                result = Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                LogHelper.WriteDebug(LogSubjects.General, $"Total number of null CONTEXTID deleted rows:{result}");

                aHelper.DesignManager.Tracer.WriteLogInfo("End HelpContextContent cleanup.");
            }
            catch (Exception e)
            {
                // Exceptions are swallowed here after logging, so a failure in either delete
                // leaves earlier deletions in place.
                aHelper.DesignManager.Tracer.WriteLogInfo(e.Message);
            }
            
        }
    }
}
