/*
 * Design-script handler that only asks the rights manager to prepare local rules for batch
 * execution.
 */
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class LocalRightsRulesMigration : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateLocalRightsRules(AlfaMMDesignHelper helper)
        {
            helper.MS.RightsManager.PrepareLocalRulesForBatchExecution();            
        }
    }
}
