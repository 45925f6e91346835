/*
 * Design-script handler that makes ALFA_USER_ADDITIONAL_PROPS hold exactly one row per person. It
 * first deletes duplicate and orphaned rows, then counts the persons that have no row. It reserves
 * that many instance ids and inserts the missing rows with a single SQL Server INSERT ... SELECT.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class MigrateAdditionalUserProps : AlfaExecutable
    {
        /// <summary>
        /// SQL to delete all ALFA_USER_ADDITIONAL_PROPS without a connected user or with user_refs that exist 2 or more times.
        /// </summary>
        const string SQL_DELETE_TEXT =
@"DELETE FROM ALFA_USER_ADDITIONAL_PROPS WHERE REFSTR IN
(SELECT REFSTR FROM
(SELECT REFSTR, ROW_NUMBER() OVER (PARTITION BY USER_REF ORDER BY INSTGUID DESC) rn FROM ALFA_USER_ADDITIONAL_PROPS) cnt
WHERE cnt.rn > 1
UNION SELECT REFSTR FROM ALFA_USER_ADDITIONAL_PROPS WHERE USER_REF IS NULL)
";

        const string SQL_FIND_TEXT =
@"SELECT REFSTR FROM PERSON 
WHERE REFSTR NOT IN (SELECT USER_REF FROM ALFA_USER_ADDITIONAL_PROPS)
";

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void NormalizeDatabaseTable(AlfaMMDesignHelper helper)
        {
            AlfaModelSource ms = helper.MS;

            // The delete runs before counting, so the count and the insert see the table with
            // duplicates and orphans already removed.
            ms.ExecuteNativeSqlDirect(SQL_DELETE_TEXT);

            AlfaClass c = ms.FindClassByName("ALFA_USER_ADDITIONAL_PROPS");

            string SQL_COUNT_TEXT =
$@"SELECT COUNT(1) AS TOTAL_INST FROM PERSON P 
WHERE NOT EXISTS (SELECT 1 FROM {c.DBTableName} WHERE USER_REF = P.REFSTR)";

            AlfaDataSet dataSet = ms.GetDataSetSql(SQL_COUNT_TEXT);

            // No count row or a zero count ends the method without reserving ids.
            if (AlfaDataSet.IsNullOrEmpty(dataSet)) return;

            int totalInst = dataSet.GetInt(0, "TOTAL_INST");
            if (totalInst == 0) return;

            // The inserted rows use ids instId+1 through instId+totalInst. For example, with
            // instId 100 and three persons the rows get ALFA_INSTID 101, 102 and 103 and REFSTR
            // values of the form '<class id>-101-0'.
            int instId = ms.ReserveInstanceId(c, totalInst);

            String SQL_INSERT_TEXT =
$@"INSERT INTO {c.DBTableName} (REFSTR, INSTGUID, USER_REF, MANDATEMASK, ALFA_INSTID) 
SELECT CONCAT(CONCAT('{c.Id}-',{instId}+USERS.ROWNUM),'-0'), SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33), USERS.REFSTR, 1, {instId}+USERS.ROWNUM
FROM (
SELECT 
ROW_NUMBER() OVER(ORDER BY P.ALFA_INSTID ASC) AS ROWNUM,
P.REFSTR
FROM PERSON P
WHERE NOT EXISTS (SELECT 1 FROM {c.DBTableName} WHERE USER_REF = P.REFSTR)
) USERS";

            ms.DB.ExecuteSql(SQL_INSERT_TEXT);
        }
    }
}
