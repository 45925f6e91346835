/*
 * Runs a design-time migration step before the metamodel update. If a JIRAConfig XmlObject
 * definition exists and no JIRAIntegrationConfig definition exists, it renames JIRAConfig to
 * JIRAIntegrationConfig and saves the change, reporting through the design tracer. The
 * after-update step does nothing.
 */
namespace Briritor.Extensions.JIRAIntegration;
using global::QuanoLix;
using global::AlfaCore;
using global::ZendeLin;
[AlfaClass("ScriptHandler", "Migration")]
public class JIRAMigration : AlfaMigrationHandler
{
    #region execute methods

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public override void ExecuteMigrationBeforeUpdateMM(AlfaMMDesignHelper aHelper)
    {
        aHelper.DesignManager.Tracer.ReportBegin("Updating JIRAConfig XmlObject");
        AlfaXmlObject jiraConfig = Cntx.ModelSource.ViewManager.GetXmlObjectDef("JIRAConfig");
        AlfaXmlObject jiraIntegrationConfig = Cntx.ModelSource.ViewManager.GetXmlObjectDef("JIRAIntegrationConfig");

        //if JIRAConfig exists, but not JIRAIntegrationConfig, rename it
        if (jiraConfig != null && jiraIntegrationConfig == null)
        {
            jiraConfig.Name = "JIRAIntegrationConfig";
            // The rename is registered and saved only in this branch. When both definitions exist,
            // or neither does, nothing is written.
            Cntx.ModelSource.ViewManager.ChangeObject(jiraConfig);
            aHelper.DesignManager.Tracer.ReportProgress(10, "JIRAConfig renamed to JIRAIntegrationConfig");
            Cntx.ModelSource.ViewManager.SaveIntoDatabase();
        }
        // ReportEnd runs on every path, closing what ReportBegin opened even when no rename
        // happened.
        aHelper.DesignManager.Tracer.ReportEnd(100);
    }

    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public override void ExecuteMigrationAfterUpdateMM(AlfaMMDesignHelper aHelper)
    {

    }

    #endregion

}
