/*
 * Switches the row header style of custom Gantt reports to icons. For each query report whose
 * template contains Gantt and that has a view definition, the graphic control XML is read into a
 * GanttReportDef, changed and written back, and the report is marked changed.
 */
#region Using directives

using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ITPlanSolution;
#endregion

namespace ITPlanMigration
{
  [AlfaClass("ScriptHandler")]
  public class GantReportDesignMigration: AlfaExecutable
  {
    [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
    public void UpgradeExistGanttReports(AlfaMMDesignHelper aHelper)
    {
      AlfaModelSource ms = Cntx.ModelSource;
      bool report_updated = false;
      foreach(AlfaReport r in ms.ReportManager.Reports)
      {
        // Get all custom gantt reports        
        if(r.Type == AlfaReport.Types.Query
          && r.Template.Contains("Gantt")
          && r.ViewDef != null)
        {
          AlfaControlDef? control_def = CustomGanttReport.GetGraphicControlDef(r.ViewDef);
          string? report_xml = control_def?.XmlDef;
          if(report_xml != null)
          {
            GanttReportDef report_def = new();
            report_def.ReadXml(report_xml);
            report_def.GanttRowHeaderStyle = AlfaGuiScheme.GanttRowHeaderStyling.Icon;
            control_def.XmlDef = XmlSerializableUtils.WriteXml(report_def);
            r.Changed = true;
            report_updated = true;
          }
        }
      }
      // The report manager saves to the database only when at least one report was rewritten, so a
      // model without such reports is left untouched.
      if(report_updated)
        ms.ReportManager.SaveIntoDatabase(true);
    }
  }
}
