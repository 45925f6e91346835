/*
 * Declares a migration handler whose two overridden hooks, run before and after the update, are
 * tagged with the same attribute values and have empty bodies.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;


namespace Briritor.Extensions.ServiceNowDataGetter
{
  [AlfaClass("ScriptHandler", "Migration")]
  public class ServiceNowMigration : AlfaMigrationHandler
  {

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public override void ExecuteMigrationBeforeUpdateMM(AlfaMMDesignHelper aHelper)
    {
    }


    /// <summary>
    /// Its body, like the earlier hook's, is empty, so no migration step runs here.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public override void ExecuteMigrationAfterUpdateMM(AlfaMMDesignHelper aHelper)
    {
    }

  }
}
