/*
 * Script-handler class with one design-script step, AddSemanticAnalysisDataToReports, whose body
 * performs no operations.
 */
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
#pragma warning disable CS0618
    [AlfaClass("ScriptHandler")]
#pragma warning restore CS0618
    public class Reports_AddingSemanticAnalysisData : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void AddSemanticAnalysisDataToReports(AlfaMMDesignHelper aHelper)
        {
        }
     }
}
