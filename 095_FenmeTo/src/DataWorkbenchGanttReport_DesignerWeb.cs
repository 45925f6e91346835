/*
 * Backs the settings editor for a Gantt visualization of a data workbench. On entering the view it
 * takes the workbench from the view globals, builds a report definition and copies its values into
 * the form controls. Control-data handlers fill the calendar, date and attribute lists from the
 * workbench's chart-visible properties, and they enable or disable date inputs from the
 * current-date checkbox. On a confirmed exit the control values are written back into the report
 * and checked. The report is then serialized as XML into the workbench's current perspective, and
 * the workbench usage is updated. OnEnterView must run first, since every other handler reads the
 * workbench or report it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using PrideRen;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;

namespace FenmeTo {
  /// <summary>
  /// Editor handler whose methods are bound to view events by the AlfaMethod attributes. It assigns
  /// a GanttDataWorkbenchReportDef to the inherited report field, so the casts of report to that
  /// type below rely on InitForDataWorbench having run.
  /// </summary>
  [AlfaClass("EditorHandler")]
  public class DataWorkbenchGanttReport_DesignerWeb: CustomGanttReport_DesignerWeb {

    /// <summary>
    /// Workbench taken from the view's "DataWorkbenchObject" global on entry; null until
    /// OnEnterView reaches that step.
    /// </summary>
    AlfaDataWorkbench workbench;
    
    public AlfaDataWorkbench DataWorkbench {
      get {
        return workbench;
      }
    }

    /// <summary>
    /// Current perspective of the workbench as a Gantt definition; OnExitView stores the serialized
    /// report in its ReportDef. The as-cast leaves it null if the perspective is of another type.
    /// </summary>
    DataWorkbenchGanttReportDef currentPerspective;

    public DataWorkbenchGanttReport_DesignerWeb(): base() {
      
    }

    /// <summary>
    /// Order matters: workbench must be set before the perspective and report are built from it,
    /// and the report before LoadDataFromReport copies its values into the controls.
    /// </summary>
    private void InitForDataWorbench(IAlfaView aView) {
      
      aView.Caption = SolTr.Translate("Gantt Visualization Settings");

      workbench = (AlfaDataWorkbench)aView.Globals["DataWorkbenchObject"];

      currentPerspective = workbench.CurrentPerspective as DataWorkbenchGanttReportDef;
      // Built with false as the last argument, whereas OnGetCalendarView builds its own with true;
      // this instance is the one SendDataToReport edits and OnExitView saves.
      report = new GanttDataWorkbenchReportDef(Cntx, workbench, false);

      LoadDataFromReport(aView);
    }


    [AlfaMethod("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView) {
      try {
        // ms is used later by item.GetProperty(ms) in the date and attribute list handlers.
        ms = Cntx.ModelSource;

        InitForDataWorbench(aView);        

      } catch(Exception exc) {
        // Any failure, such as a workbench global that is not an AlfaDataWorkbench, is reported on
        // the view instead of propagating.
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetCalendarView(IAlfaView aView, IAlfaControl aCtrl) {
      try {
        AlfaStrArray calendarStepsSA = new AlfaStrArray("Yearly,Quarterly,Monthly,Weekly", ',');
        aCtrl.DataSet = Cntx.CreateStringDataSet(calendarStepsSA, false, false);
        DataWorkbenchGanttReportDef currentPerspective = workbench.CurrentPerspective as DataWorkbenchGanttReportDef;
        GanttDataWorkbenchReportDef report = new GanttDataWorkbenchReportDef(Cntx, workbench, true);
        // If ReportDef is empty the fresh report keeps whatever CalendarStep its constructor gives
        // it.
        if (!String.IsNullOrEmpty(currentPerspective.ReportDef)) {
          report.ReadXml(currentPerspective.ReportDef);
        }        
        string calendarStep = report.CalendarStep;
        // A stored step outside the four entries, e.g. "Daily", leaves nothing selected.
        if (calendarStepsSA.Contains(calendarStep)) {
          aCtrl.DataSet.Select(calendarStep);
        }        
      } catch(Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetStartDateValue(IAlfaView aView, IAlfaControl aCtrl) {
      bool freezeUnfreeze = report.TodayBased;
      IAlfaControl todayDateControl = aView.FindControl("StartWithCurrentDate");

      if (todayDateControl != null) {
        if (todayDateControl.Data == "True") {
          freezeUnfreeze = true;
        } else {
          freezeUnfreeze = false;
        }
      }

      aCtrl.Enabled = !freezeUnfreeze;
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetEndDateValue(IAlfaView aView, IAlfaControl aCtrl) {
      bool freezeUnfreeze = report.TodayBased;
      IAlfaControl todayDateControl = aView.FindControl("StartWithCurrentDate");

      if (todayDateControl != null) {
        if (todayDateControl.Data == "True") {
          freezeUnfreeze = true;
        } else {
          freezeUnfreeze = false;
        }
      }

      aCtrl.Enabled = !freezeUnfreeze;
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetStartDate(IAlfaView aView, IAlfaControl aCtrl) {
      try {
        AlfaClass cls = workbench.GetClass();
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("Name", AlfaValueType.String, true);
                
        if (cls != null) {
          List<AlfaQueryProperty> propsAD = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, workbench);
          foreach (var item in propsAD) {
            if (item.IsProperty) {
              AlfaProperty p = item.GetProperty(ms);
              // Plain properties qualify when their type is Date or DateTime. Generic attributes
              // qualify when GenericAttributeTypeMatch accepts them for AttributeType.Date, and
              // their row takes GenericAttributeName instead of item.Name. Items of any other kind
              // are skipped.
              if (p.Type == AlfaValueType.Date || p.Type == AlfaValueType.DateTime) {
                ds.AddEmptyRow();
                // Each row is appended empty and then filled at index Count - 1, the row just
                // added.
                ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(item.Name, item.ShowName));

              }
            } else {
              if (item.Type == "GenericAttribute") {
                AlfaDataWorkbencConfigProperty gen = item as AlfaDataWorkbencConfigProperty;
                if (gen != null && workbench.GenericAttributeTypeMatch(gen, AttributeType.Date)) {
                  ds.AddEmptyRow();
                  ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(gen.GenericAttributeName, gen.ShowName));
                }
              }
            }
          }
        }

        aCtrl.DataSet = ds;

        // An empty stored name leaves the list with no selection. Unless the user then picks one,
        // SendDataToReport turns that into an empty StartDatePropertyDW.
        string value = ((GanttDataWorkbenchReportDef)report).StartDatePropertyDW;

        if (!string.IsNullOrEmpty(value)) {
          ds.Select(value);
        }
      } catch(Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetEndDate(IAlfaView aView, IAlfaControl aCtrl) {
      try {

        AlfaClass cls = workbench.GetClass();
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("Name", AlfaValueType.String, true);
                
        if (cls != null) {
          List<AlfaQueryProperty> propsAD = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, workbench);
          foreach (var item in propsAD) {
            if (item.IsProperty) {
              AlfaProperty p = item.GetProperty(ms);
              if (p.Type == AlfaValueType.Date || p.Type == AlfaValueType.DateTime) {
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(item.Name, item.ShowName));
              }
            } else {
              if (item.Type == "GenericAttribute") {
                AlfaDataWorkbencConfigProperty gen = item as AlfaDataWorkbencConfigProperty;
                if (gen != null && workbench.GenericAttributeTypeMatch(gen, AttributeType.Date)) {
                  ds.AddEmptyRow();
                  ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(gen.GenericAttributeName, gen.ShowName));
                }
              }
            }
          }
        }

        aCtrl.DataSet = ds;

        string value = ((GanttDataWorkbenchReportDef)report).EndDatePropertyDW;

        if (!string.IsNullOrEmpty(value)) {
          ds.Select(value);
        }

      } catch(Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetAttributesToDisplay(IAlfaView aView, IAlfaControl aCtrl) {
      try {
        AlfaClass cls = workbench.GetClass();
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("Name", AlfaValueType.String, true);

        AlfaStrArray selected = ((GanttDataWorkbenchReportDef)report).DataSetPropertiesDesignerDW;
        
        if (cls != null) {          
          List<AlfaQueryProperty> propsAD = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, workbench);
          foreach (var item in propsAD) {
            if (item.IsProperty) {
              AlfaProperty p = item.GetProperty(ms);
              // Properties are offered unless they are containers; Enum and EnumString properties
              // are offered even then.
              if (!p.IsContainer() || p.Type == AlfaValueType.Enum || p.Type == AlfaValueType.EnumString) {
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(item.Name, item.ShowName));

                if (selected.Contains(item.Name)) {
                  ds[ds.Count - 1].IsSelected = true;
                }
              }
            }

            // Role types and indicators are listed without any type check.
            if (item.Type == "RoleType" || item.Type == "Indicator") {
              ds.AddEmptyRow();
              ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(item.Name, item.ShowName));
              if (selected.Contains(item.Name)) {
                ds[ds.Count - 1].IsSelected = true;
              }
            } else {
              if (item.Type == "GenericAttribute") {
                // Generic attributes qualify when their type is one of these five; a new list is
                // built for each such item.
                List<AttributeType> attTypes = new List<AttributeType>() { AttributeType.SingleValueList, AttributeType.Date, AttributeType.Real, AttributeType.Integer, AttributeType.String };
                AlfaDataWorkbencConfigProperty gen = item as AlfaDataWorkbencConfigProperty;
                if (gen != null && workbench.GenericAttributeTypeMatch(item, attTypes)) {
                  ds.AddEmptyRow();
                  ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(gen.GenericAttributeName, gen.ShowName));
                  if (selected.Contains(gen.GenericAttributeName)) {
                    ds[ds.Count - 1].IsSelected = true;
                  }
                }
              }
            }
          }
        }

        aCtrl.DataSet = ds;
      } catch(Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }
    
    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetGanttReportDefPropertyGrid(AlfaPresentationPropertyGrid anObject) {
      try {
        GanttDataWorkbenchReportDescriptor w = anObject.SelectedObject as GanttDataWorkbenchReportDescriptor;
        if (w == null) {
          w = new GanttDataWorkbenchReportDescriptor(anObject, (GanttDataWorkbenchReportDef)report, workbench);
          anObject.SelectedObject = w;
        }
        anObject.HasMethodTab = false;
      } catch(Exception exc) {
        anObject.CaptionBarException = exc;
      }
    }

    /// <summary>
    /// Copies report values into the controls, writing booleans as the strings "True" or "False"
    /// that SendDataToReport and the enable handlers compare against. A missing control is skipped.
    /// Any exception ends the copy silently, leaving the later controls unfilled.
    /// </summary>
    private void LoadDataFromReport(IAlfaView aView) {
      try {
        IAlfaControl ctrl = null;
        
        // Year inputs are filled only when the report is not today-based.
        if (!report.TodayBased) {
          ctrl = aView.FindControl("StartYear");
          if (ctrl != null) {
            ctrl.Data = ((GanttDataWorkbenchReportDef)report).StartYearDW;
          }
          ctrl = aView.FindControl("EndYear");
          if (ctrl != null) {
            ctrl.Data = ((GanttDataWorkbenchReportDef)report).EndYearDW;
          }
        }

        ctrl = aView.FindControl("Caption");
        if (ctrl != null) {
          ctrl.Data = report.Caption;
        }

        ctrl = aView.FindControl("AttributesOneColumn");
        if (ctrl != null) {
          if (((GanttDataWorkbenchReportDef)report).AllObjectIdentifierColumnsAsCaptionDW) {
            ctrl.Data = "True";
          } else {
            ctrl.Data = "False";
          }
        }

        ctrl = aView.FindControl("StartWithCurrentDate");
        if (ctrl != null) {
          if (((GanttDataWorkbenchReportDef)report).TodayBasedDW) {
            ctrl.Data = "True";
          } else {
            ctrl.Data = "False";
          }
        }

        ctrl = aView.FindControl("ShowEnterpriseMilestones");
        if (ctrl != null) {
          if (((GanttDataWorkbenchReportDef)report).ShowEnterpriseMilestonesDW) {
            ctrl.Data = "True";
          } else {
            ctrl.Data = "False";
          }
        }

        // SendDataToReport looks up this same control name, so both must change together.
        ctrl = aView.FindControl("ShowProjectMilestores");
        if (ctrl != null) {
          if (((GanttDataWorkbenchReportDef)report).ShowProjectMilestonesDW) {
            ctrl.Data = "True";
          } else {
            ctrl.Data = "False";
          }
        }

      } catch {
      }
    }

    /// <summary>
    /// Reverse of LoadDataFromReport: it reads each control that exists and writes the matching
    /// report properties. Controls absent from the view leave their properties unchanged. It
    /// returns at once if the report field is not a GanttDataWorkbenchReportDef.
    /// </summary>
    private void SendDataToReport(IAlfaView aView) {
      GanttDataWorkbenchReportDef report = this.report as GanttDataWorkbenchReportDef;
      if (report == null) {
        return;
      }

      IAlfaControl ctrl = null;

      ctrl = aView.FindControl("AttributesToDisplay");
      if (ctrl != null) {
        AlfaStrArray selected = new AlfaStrArray();

        // With a null DataSet the lifted comparison i < null is false, so no rows are read and an
        // empty selection replaces the stored attributes. Only the first value of each checked row
        // is kept, and undefined values are dropped.
        for (int i = 0; i < ctrl.DataSet?.Count; i++) {
          if (ctrl.DataSet[i].IsSelected) {
            AlfaValue av = ctrl.DataSet[i].Values[0];
            if (av != null && av.Defined()) {
              selected.Add(((AlfaStrValue)av).Datum);
            }
          }
        }
        report.DataSetPropertiesDesignerDW = selected;
      }

      ctrl = aView.FindControl("StartDate");
      if (ctrl != null) {
        // With no rows or no selection the property is cleared to "". If the first selected row's
        // Name value is undefined, the previous property stays in place.
        if (ctrl.DataSet?.Count > 0 && ctrl.DataSet.SelectedIndexes?.Count > 0) {
          int idx = ctrl.DataSet.SelectedIndexes[0];
          AlfaValue av = ctrl.DataSet.GetValue(idx, "Name");
          if ((av != null) && av.Defined()) {
            report.StartDatePropertyDW = ((AlfaStrValue)av).Datum;
          }
        } else {
          report.StartDatePropertyDW = "";
        }
      }

      ctrl = aView.FindControl("EndDate");
      if (ctrl != null) {
        if (ctrl.DataSet?.Count > 0 && ctrl.DataSet.SelectedIndexes?.Count > 0) {
          int idx = ctrl.DataSet.SelectedIndexes[0];
          AlfaValue av = ctrl.DataSet.GetValue(idx, "Name");
          if ((av != null) && av.Defined()) {
            report.EndDatePropertyDW = ((AlfaStrValue)av).Datum;
          }
        } else {
          report.EndDatePropertyDW = "";
        }
      }

      ctrl = aView.FindControl("CalendarView");
      if (ctrl != null) {
        if (ctrl.DataSet?.Count > 0 && ctrl.DataSet.SelectedIndexes?.Count > 0) {
          int idx = ctrl.DataSet.SelectedIndexes[0];
          AlfaValue av = ctrl.DataSet.GetValue(idx, "Name");
          if ((av != null) && av.Defined()) {
            report.CalendarStepDW = ((AlfaStrValue)av).Datum;
          }
        } else {
          report.CalendarStepDW = "";
        }
      }

      ctrl = aView.FindControl("Caption");
      if (ctrl != null) {
        report.Caption = ctrl.Data;
      }

      ctrl = aView.FindControl("AttributesOneColumn");
      if (ctrl != null) {
        if (ctrl.Data == "True") {
          report.AllObjectIdentifierColumnsAsCaptionDW = true;
        } else {
          report.AllObjectIdentifierColumnsAsCaptionDW = false;
        }
      }

      ctrl = aView.FindControl("StartWithCurrentDate");
      if (ctrl != null) {
        if (ctrl.Data == "True") {
          report.TodayBasedDW = true;
        } else {
          report.TodayBasedDW = false;
        }
      }

      ctrl = aView.FindControl("ShowEnterpriseMilestones");
      if (ctrl != null) {
        if (ctrl.Data == "True") {
          report.ShowEnterpriseMilestonesDW = true;
        } else {
          report.ShowEnterpriseMilestonesDW = false;
        }
      }

      ctrl = aView.FindControl("ShowProjectMilestores");
      if (ctrl != null) {
        if (ctrl.Data == "True") {
          report.ShowProjectMilestonesDW = true;
        } else {
          report.ShowProjectMilestonesDW = false;
        }
      }

      // In today-based mode both year strings are cleared instead of being read from the controls.
      if (!report.TodayBased) {
        ctrl = aView.FindControl("StartYear");
        if (ctrl != null) {
          report.StartYearDW = ctrl.Data;
        }
        ctrl = aView.FindControl("EndYear");
        if (ctrl != null) {
          report.EndYearDW = ctrl.Data;
        }
      } else {
        report.EndYearDW = "";
        report.StartYearDW = "";
      }
    }
    
    
    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes) {
      if (!bRes) {
        return;
      }
      try {
        SendDataToReport(aView);

        // Today-based reports get fixed values, StartYear 0 and EndYear 5, and skip the year
        // checks below.
        if (report.TodayBased) {
          report.StartYear = 0;
          report.EndYear = 5;
        } else {
          DateTime startTime = new();
          DateTime endTime = new();
          // A year of -1 is not checked. Any other value must form a valid DateTime: 0 or 10000
          // make the constructor throw, which is rethrown as an invalid-year message.
          if(report.StartYear != -1) {
            try {
              startTime = new DateTime(report.StartYear, 1, 1);
            } catch(Exception) {
              throw new AlfaSolutionException(SolTr.Translate("Invalid 'Start Year'."));            
            }
          }

          if(report.EndYear != -1) {
            try {
              endTime = new DateTime(report.EndYear, 1, 1);
            } catch(Exception) {
              throw new AlfaSolutionException(SolTr.Translate("Invalid 'End Year'."));
            }
          }

          // Only a strictly later start is rejected: StartYear 2026 with EndYear 2024 throws,
          // while 2024 with 2024 passes.
          if (report.StartYear != -1 && report.EndYear != -1 && startTime > endTime) {
            throw new AlfaSolutionException(SolTr.Translate("Please update the 'Start Year' or 'End Year' values so that 'Start Year' is earlier than 'End Year'."));
          }
        }

        GanttDataWorkbenchReportDef r = this.report as GanttDataWorkbenchReportDef;

        // Compares StartDateProperty and EndDateProperty rather than the DW values written above;
        // an empty start property skips the check.
        if (r != null && !string.IsNullOrEmpty(r.StartDateProperty) && r.StartDateProperty == r.EndDateProperty) {
          throw new AlfaSolutionException(SolTr.Translate("Same fields cannot be set for 'Start Date' and 'End Date'."));
        }

        // Serialization happens after all checks, so a rejected form leaves the perspective's
        // stored definition unchanged.
        currentPerspective.ReportDef = XmlSerializableUtils.WriteXml(report);

        // Passes the workbench definition's reference and name, the current user's reference (null
        // when there is no user) and the workbench configuration.
        Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(workbench.Def.Reference, workbench.Def.Name, Cntx.ModelSource.User?.Reference, workbench.Cnfg, false, "", false);

      } catch(Exception exc) {
        aView.ErrorState.Set(exc, AppError.Error);
      }
    }
  }
}
