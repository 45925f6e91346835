using System;
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class UITheme_Migration : AlfaExecutable
    {
        /// <summary>
        /// MigrateDefaultGroupStyleAttributes function execution saves the default GroupBox or TabContainer and GroupBox style attributes 
        /// from Option Theme to the settings saved inside the tool options. This way, the users will keep the modified default styles 
        /// for the AE, SE or AD classes after migration to version 11.0.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateDefaultGroupStyleAttributes(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            // A failure is only logged, so the rest of the migration keeps running.
            try
            {
                Cntx.ModelSource.ThemeManager.MigrateDefaultGroupStyleAttributes(Cntx.ModelSource);
            }
            catch (Exception ex)
            {
                aHelper.DesignManager.Tracer.WriteLogInfo(ex.Message);
            }
        }

        /// <summary>
        /// The CleanUITheme function removes from the database any UITheme objects that are already deleted from the GUI interfaces.
        /// This function must only be run for the landscap model.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CleanUITheme(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            try
            {
                // Start and end are logged so that a missing end marks a failure that was caught.
                aHelper.DesignManager.Tracer.WriteLogInfo("Start theme cleanup.");
                Cntx.ModelSource.ThemeManager.CleanupUITheme(Cntx.ModelSource);
                aHelper.DesignManager.Tracer.WriteLogInfo("End theme cleanup.");
            }
            catch (Exception ex)
            {
                aHelper.DesignManager.Tracer.WriteLogInfo(ex.Message);
            }
        }
    }
}
