/*
 * Retires every active report that AlfaReportManager classifies as a custom pivot table report
 * with an active analysis component. Reports are read from the database only when none are loaded.
 * They are saved back only if at least one report's state changed.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System.Linq;

namespace ITPlanMigration;

[AlfaClass("ScriptHandler")]
public class CustomPivotTableReport_Migration : AlfaExecutable
{
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void SetActiveAnalisysReportsToRetired(AlfaMMDesignHelper aHelper)
    {
        var t = aHelper.DesignManager.Tracer;
        AlfaReportManager rm = aHelper.MS.ReportManager;
        // Reports are loaded only when the collection is empty, so an already loaded set is reused
        // as it is.
        if (rm.Reports.Count == 0)
        {
            rm.ReadFromDatabase();
        }

        var hasChanges = false;
        foreach ( var report in rm.Reports.OfType<AlfaReport>().Where(rep => rep.State == AlfaReport.States.Active &&
                                                                             AlfaReportManager.IsCustomPivotTableReportWithActiveAnalysisComponent(rep)))
        {
            report.State = AlfaReport.States.Retired;
            report.Changed = true;
            hasChanges = true;

        }

        if (hasChanges)
        {
            rm.SaveIntoDatabase(true);
        }

    }
}
