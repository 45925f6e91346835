/*
 * Upgrades stored query reports in two passes. Grid reports bound to
 * ITPlanSolution.CustomGridReport get an OnCreateBookmark method. Gauge, map chart, circular
 * roadmap and portfolio reports get an export button on their first presentation object. Both
 * passes work on the ReportManager of Cntx.ModelSource, which UpgradeCustomReports reloads first.
 * Each pass returns whether it changed anything, so a single save runs only when needed.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System.Linq;

namespace ITPlanMigration;

[AlfaClass("ScriptHandler")]
public class CustomReportsFeatures_Migration : AlfaExecutable
{
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void UpgradeCustomReports(AlfaMMDesignHelper aHelper)
    {
        AlfaModelSource ms = Cntx.ModelSource;
        ms.ReportManager.ReadFromDatabase();

        // Both passes run before the check, so the second runs even when the first finds work;
        // calling them inside the condition would let short-circuiting skip the second.
        bool bookmarksAdded = AddOnCreateBookmarkMethodToGridReports(aHelper);
        bool exportEnabled = EnableExportForGaugesMapChartsAndCircularPortfolios(aHelper);
        if (bookmarksAdded || exportEnabled)
        {
            ms.ReportManager.SaveIntoDatabase();
        }
    }

    private bool AddOnCreateBookmarkMethodToGridReports(AlfaMMDesignHelper aHelper)
    {
        bool IsEligibleForUpgrade(AlfaReport aReport)
        {
            if (aReport.Type != AlfaReport.Types.Query || aReport.Template != "GridReport")
            {
                return false;
            }
            var viewDef = aReport.ViewDef;
            if (viewDef == null)
            {
                return false;
            }
            if (viewDef.AssemblyName != "ITPlan" || viewDef.AssemblyClass != "ITPlanSolution.CustomGridReport")
            {
                return false;
            }
            // Reports that already have an OnCreateBookmark method are skipped, so running the
            // script again never adds a duplicate.
            return !viewDef.Methods.Cast<AlfaMethod>().Any(m => m.Type == "OnCreateBookmark");
        }

        AlfaModelSource ms = Cntx.ModelSource;
        bool hasChanges = false;
        foreach (var report in ms.ReportManager.Reports.Cast<AlfaReport>().Where(IsEligibleForUpgrade))
        {
            report.ViewDef.Methods.Add(new AlfaMethod("OnCreateBookmark", "OnCreateBookmark"));
            report.Changed = true;
            hasChanges = true;
        }

        return hasChanges;
    }

    private bool EnableExportForGaugesMapChartsAndCircularPortfolios(AlfaMMDesignHelper aHelper)
    {
        AlfaModelSource ms = Cntx.ModelSource;
        var hasChanges = false;
        string[] eligibleTemplateNames = ["GaugeReport", "MapChartReport", "CircularRoadmapReport", "PortfolioReport"];

        bool IsEligibleForUpgrade(AlfaReport aReport)
        {
            if (aReport.Type != AlfaReport.Types.Query || !eligibleTemplateNames.Contains(aReport.Template))
            {
                return false;
            }
            var viewDef = aReport.ViewDef;
            if (viewDef == null)
            {
                return false;
            }
            var presentationDefinitions = viewDef.PresentationObjects;
            // The list pattern rejects both null and empty lists, so index 0 used below always
            // exists; only the first presentation object is checked and changed.
            return presentationDefinitions is not null and not [] && !presentationDefinitions[0].HasExportButton;
        }

        foreach (var report in ms.ReportManager.Reports.Cast<AlfaReport>().Where(IsEligibleForUpgrade))
        {
            report.ViewDef.PresentationObjects[0].HasExportButton = true;
            report.Changed = true;
            hasChanges = true;
        }

        return hasChanges;
    }
}
