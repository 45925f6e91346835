/*
 * Adds missing semantic analysis (class property usage) information to every database view held by
 * the DbExtensionManager. Views are loaded from the database only when none are loaded yet. All
 * views are saved once at the end if any view was updated.
 */
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin;
using ITPlanSolution;
using System;

namespace ITPlanMigration;

[AlfaClass("ScriptHandler")]
public class DbViews_AddSemanticAnalysisData : AlfaExecutable
{
    /// <summary>
    /// Version 11.9:
    /// - Add Semantic Analysis information to all DbViews that don't have it yet.
    /// </summary>
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void AddSemanticAnalysisDataToDbViews(AlfaMMDesignHelper aHelper)
    {
        AlfaModelSource ms = Cntx.ModelSource;
        AlfaDbExtManager dbExtensionManager = ms.DbExtensionManager;
        if (dbExtensionManager.Views.Count == 0)
        {
            dbExtensionManager.ReadFromDatabase();
        }

        bool hasChanges = false;
        foreach (AlfaDbView view in dbExtensionManager.Views)
        {
            // Views that already have usage info are left alone, so the script can be run again
            // without recomputing them.
            if (!view.ClassPropertiesUsageInfo.HasContent())
            {
                // If one view fails, a warning is logged and the loop moves on; that view stays
                // unmarked and does not count as a change.
                try
                {
                    AlfaReportClassPropertiesUsageInfo.Update(view, ms);
                    view.Changed = true;
                    hasChanges = true;
                }
                catch (Exception ex)
                {
                    aHelper.DesignManager.Tracer.WriteLogWarning(
                        SolTr.Translate(
                            $"Error occurred when adding Semantic Analysis information to the database view '{view.Name}': ({ex.Message}). Please review the database view query."));
                }
            }
        }

        if (hasChanges)
        {
            dbExtensionManager.SaveIntoDatabase();
        }
    }
}
