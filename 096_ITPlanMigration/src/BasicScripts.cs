/*
 * Rewrites two stored COMPLIANCECONTROL A_TYPE values, TimeBased and EventBased, into their spaced
 * forms using direct SQL updates; rows already in the new form are not matched.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class BasicScripts : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateComplianceControlEnum(AlfaMMDesignHelper aHelper)
        {
            string sql = "UPDATE COMPLIANCECONTROL SET A_TYPE = 'Time Based' WHERE A_TYPE = 'TimeBased'";
            Cntx.ModelSource.DB.ExecuteSql(sql);

            sql = "UPDATE COMPLIANCECONTROL SET A_TYPE = 'Event Based' WHERE A_TYPE = 'EventBased'";
            Cntx.ModelSource.DB.ExecuteSql(sql);
        }


    }
}
