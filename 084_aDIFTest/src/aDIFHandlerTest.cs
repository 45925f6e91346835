/*
 * Handles an ADIF import entry by inserting one row, NAME 'TEST', into that entry's temporary
 * table through the process database.
 */
using AlfaCore;

namespace aDIFTest
{
    [AlfaClass("ADIF_ImportHandler")]
    public class aDIFHandlerTest: AlfaExecutable
    {
        [AlfaCore.AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void OnProcess(ADIF_Process aProcess, ADIF_ImportEntry anEntry)
        {
            // The target table name is read from the entry on each call and placed directly into
            // the SQL text.
            var sql = string.Format("INSERT INTO {0} (NAME) VALUES( 'TEST' )", anEntry.TempDBTable);
            aProcess.Database.ExecuteSql(sql);
        }
 
    }
}
