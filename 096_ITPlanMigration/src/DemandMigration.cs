/*
 * Rewrites the comma-separated CLASSIFICATION column of the DEMAND and REQUESTICTO tables in place
 * through direct SQL, turning each comma into a carriage return plus line feed. The statements
 * differ only in how each database dialect builds that two-character string.
 */
using ZendeLin;
using AlfaCore;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]

    public class DemandMigration : AlfaExecutable
    {
       
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdatePropertyClassification(AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = aHelper.MS;

            try
            {
                string strSql = "";
                // Oracle joins CHR(13) and CHR(10) with concat; every other driver type uses
                // CHAR(13)+CHAR(10). For example 'A,B' becomes A, CR, LF, B.
                if (ms.DB.DriverType == AlfaDbDriverType.Oracle)
                {
                    strSql = "UPDATE DEMAND " +
                                                "SET CLASSIFICATION = " +
                                                "REPLACE(CLASSIFICATION, ',', concat(CHR(13),CHR(10)) )";
                    // If the second update fails, the exception reaches the caller after the first
                    // update has already run.
                    ms.DB.ExecuteSql(strSql);

                    strSql = "UPDATE REQUESTICTO " +
                                                "SET CLASSIFICATION = " +
                                                "REPLACE(CLASSIFICATION, ',', concat(CHR(13),CHR(10)) )";
                    ms.DB.ExecuteSql(strSql);
                }
                else
                {
                    strSql = "UPDATE DEMAND " +
                                                "SET CLASSIFICATION = " +
                                                "REPLACE(CLASSIFICATION, ',', CHAR(13)+CHAR(10) )";
                    ms.DB.ExecuteSql(strSql);


                    strSql = "UPDATE REQUESTICTO " +
                                                "SET CLASSIFICATION = " +
                                                "REPLACE(CLASSIFICATION, ',', CHAR(13)+CHAR(10) )";
                    ms.DB.ExecuteSql(strSql);
                }

            }
            catch { throw; }
        }        
    }
}
