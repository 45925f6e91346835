/*
 * Drives the web settings form for a Gantt visualization of a data workbench: it reads saved Gantt
 * settings into the form, fills the form's lists, and writes the edited settings back to the
 * workbench's current perspective. OnEnterView runs first and resolves the workbench, indexes its
 * available columns and builds the inherited `report` object that every other handler reads or
 * writes. The OnGetControlData handlers fill the calendar, start-date, end-date and attribute
 * lists and enable the year fields. OnButtonClick copies control values into `report` through
 * SendDataToReport, validates them, stores them as XML on the perspective and refreshes any Gantt
 * diagram it came from. Handlers store exceptions in the view's error state instead of throwing
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.DataWorkbench;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using ITPlanSolution;

namespace FenmeTo
{
    /// <summary>
    /// Handler class for the Gantt settings editor; each public handler carries an AlfaMethod
    /// attribute naming the event it serves, and the handlers share the workbench, perspective and
    /// column index set up when the view is entered.
    /// </summary>
    [AlfaClassAttribute("EditorHandler")]
    public class DataWorkbenchGanttReport_DesignerWeb_SubViewHandler : CustomGanttReport_DesignerWeb
    {
        /// <summary>
        /// Read-only access to the workbench resolved in InitForDataWorbench; it stays null until
        /// OnEnterView has run.
        /// </summary>
        public AlfaDataWorkbench DataWorkbench { get { return workbench; } }

        /// <summary>
        /// Workbench whose current perspective is being edited. It comes from the view globals or
        /// from the presentation object's view definition.
        /// </summary>
        AlfaDataWorkbench workbench;
        /// <summary>
        /// Current perspective cast to a Gantt report definition; OnButtonClick writes the
        /// serialized settings into its ReportDef. It is null when the perspective is of another
        /// type.
        /// </summary>
        DataWorkbenchGanttReportDef currentPerspective;

        /// <summary>
        /// Maps ClassName + ClassAlias + Name to the workbench's full column objects, so
        /// GetQueryProperty can swap a visible-list entry for the richer object. It is filled only
        /// when a workbench is found.
        /// </summary>
        Hashtable availableColummsHash = new Hashtable();

        public DataWorkbenchGanttReport_DesignerWeb_SubViewHandler()
        {
        }

        /// <summary>
        /// Returns the indexed column that has the same class name, alias and name as aProp, or
        /// aProp itself when none is indexed. Example: ClassName "Task", alias "T" and name "Due"
        /// give the key "TaskTDue"; if InitForDataWorbench stored a column under that key, that
        /// column is returned.
        /// </summary>
        public AlfaQueryProperty GetQueryProperty(AlfaQueryProperty aProp)
        {
            // The three parts are joined with no separator, in the same order used when the index
            // is built.
            string hashKey = aProp.ClassName + aProp.ClassAlias + aProp.Name;
            AlfaQueryProperty newProp = (AlfaQueryProperty)availableColummsHash[hashKey];

            if (newProp == null)
                return aProp;

            return newProp;
        }

        /// <summary>
        /// Sets up the handler for the view in this order: caption, workbench, perspective, column
        /// index, report object, then the control values. LoadDataFromReport comes last because it
        /// reads the `report` created just before it.
        /// </summary>
        private void InitForDataWorbench(IAlfaView aView)
        {
            aView.Caption = SolTr.Translate("Gantt Visualization Settings");
            // First source: a workbench placed directly in the view globals under
            // "DataWorkbenchObject".
            workbench = (AlfaDataWorkbench)aView.Globals["DataWorkbenchObject"];
            if (workbench == null)
            {
                // Fallback source: a presentation object in the globals whose view definition's
                // OwnerTag holds the workbench. If neither source yields one, workbench stays null
                // and the list handlers that call workbench methods will fail.
                AlfaPresentationObject presObj = (AlfaPresentationObject)aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
                if (presObj != null)
                {
                    workbench = ((AlfaPresentationDef)presObj.View.ViewDef).OwnerTag as AlfaDataWorkbench;
                }

            }

            if (workbench != null)
            {
                currentPerspective = workbench.CurrentPerspective as DataWorkbenchGanttReportDef;
                // Gets every available column so that later lookups by class, alias and name can
                // return the full column object.
                AlfaQueryPropArray allAvailableColumns = workbench.AllAvailableColumns(true, "");
                for (int i = 0; i < allAvailableColumns.Count; i++)
                {
                    AlfaQueryProperty aProp = allAvailableColumns[i];
                    string hashKey = aProp.ClassName + aProp.ClassAlias + aProp.Name;
                    // When keys repeat, the last column listed wins.
                    availableColummsHash[hashKey] = aProp;
                }
            }


            // The report is built even when workbench is null, so LoadDataFromReport always has an
            // object to read.
            report = new GanttDataWorkbenchReportDef(Cntx, workbench, false);

            LoadDataFromReport(aView);

        }

        /// <summary>
        /// Apply action: pushes the form into `report`, validates it, saves it to the perspective
        /// and refreshes the source diagram. A validation failure throws before ReportDef is
        /// written, so the saved perspective is left as it was, but `report` already holds the
        /// edited values.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The checks below must run on the form's values, so the controls are copied into
                // `report` first.
                SendDataToReport(aView);
                if (report.TodayBased)
                {
                    // In today-based mode the year range is reset to the fixed values 0 and 5, and
                    // the year checks are skipped.
                    report.StartYear = 0;
                    report.EndYear = 5;
                }
                else
                {
                    DateTime startYear = new DateTime();
                    DateTime endYear = new DateTime();
                    // A year of -1 skips validation for that bound.
                    if (report.StartYear != -1)
                    {
                        try
                        {
                            // DateTime only accepts years 1 through 9999, so a year such as 0 or
                            // 10000 throws here and becomes the translated "Invalid 'Start Year'"
                            // message.
                            startYear = new DateTime(report.StartYear, 1, 1);
                        }
                        catch (Exception)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Invalid 'Start Year'."));
                        }
                    }
                    if (report.EndYear != -1)
                    {
                        try
                        {
                            endYear = new DateTime(report.EndYear, 1, 1);
                        }
                        catch (Exception)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Invalid 'End Year'."));
                        }
                    }
                    // The order check runs only when both years are set. Equal years pass: 2024
                    // and 2024 give equal dates, so startYear > endYear is false.
                    if (report.StartYear != -1 && report.EndYear != -1 && startYear > endYear)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Please update the 'Start Year' or 'End Year' values so that 'Start Year' is earlier than 'End Year'."));
                    }
                }

                GanttDataWorkbenchReportDef dataWorkbenchGanttDesignerObject = report as GanttDataWorkbenchReportDef;
                // Rejects choosing the same field for both start and end; an empty start property
                // skips this check.
                if (dataWorkbenchGanttDesignerObject != null && !string.IsNullOrEmpty(dataWorkbenchGanttDesignerObject.StartDateProperty) &&
                   dataWorkbenchGanttDesignerObject.StartDateProperty == dataWorkbenchGanttDesignerObject.EndDateProperty)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Same fields cannot be set for 'Start Date' and 'End Date'."));
                }

                // Stores the whole report as XML on the perspective; OnGetCalendarView later reads
                // the saved selection back from this string.
                currentPerspective.ReportDef = XmlSerializableUtils.WriteXml(report);
                // Records the perspective change through the runtime workbench manager, passing
                // the workbench's definition, config and persist flag and the current user's
                // reference when a user is present.
                Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(workbench.Def.Reference, workbench.Def.Name, Cntx.ModelSource.User?.Reference, workbench.Cnfg, false, workbench.Def.ConfigName, workbench.PersistChanges);

                AlfaPresentationObject presObj = aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] as AlfaPresentationObject;
                if (presObj != null)
                {
                    AlfaPresentationGanttDiagram dgm = presObj as AlfaPresentationGanttDiagram;
                    if (dgm != null)
                    {
                        if (dgm.GanttDiagram != null)
                        {
                            // When the editor was opened from a Gantt diagram presentation, the
                            // diagram's time unit is set from the chosen calendar step before the
                            // object is rescanned.
                            AlfaGanttTimeUnit tu = SolutionCommonUtil.GanttCalendarStepToTimeUnit(report.CalendarStep);
                            dgm.GanttDiagram.TimeUnit = tu;
                        }
                    }
                    // Rescan runs for any presentation object in the globals, Gantt or not, so the
                    // new settings are shown.
                    presObj.RescanObject();
                }

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Entry point for the view. It sets the inherited model source `ms`, which the date and
        /// attribute list handlers use to resolve properties, before running the setup.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                ms = Cntx.ModelSource;
                InitForDataWorbench(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }


        /// <summary>
        /// Fills the calendar step list with four fixed values, Yearly, Quarterly, Monthly and
        /// Weekly, each shown through translation while keeping the untranslated value as the
        /// datum.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetCalendarView(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The comma-separated string is split into the four step names. The same array is
                // used below to check the saved value.
                AlfaStrArray calendarViewValues = new AlfaStrArray("Yearly,Quarterly,Monthly,Weekly", ',');
                aCtrl.DataSet = Cntx.CreateStringDataSet(calendarViewValues, false, false, true);
                for (int i = 0; i < aCtrl.DataSet.Count; i++)
                {
                    AlfaValue aVal = aCtrl.DataSet[i].Values[0];
                    if (aVal != null)
                    {
                        AlfaStrValue sVal = aVal as AlfaStrValue;
                        if (sVal != null && sVal.Defined())
                        {
                            sVal.TranslatedDatum = Tr.TranslateMM(sVal.Datum);
                        }
                    }
                }

                // The preselection comes from the XML last saved on the perspective, read into a
                // new report object, not from the in-memory `report`. Edits that have not been
                // applied therefore do not change the preselected step.
                DataWorkbenchGanttReportDef def = workbench.CurrentPerspective as DataWorkbenchGanttReportDef;
                GanttDataWorkbenchReportDef dataWorkbenchGanttDesignerObject = new GanttDataWorkbenchReportDef(Cntx, workbench, true);
                if (!string.IsNullOrEmpty(def.ReportDef))
                {
                    dataWorkbenchGanttDesignerObject.ReadXml(def.ReportDef);
                }

                string selectedCalendarView = dataWorkbenchGanttDesignerObject.CalendarStep;
                // A saved step that is not one of the four names leaves the list with nothing
                // selected.
                if (calendarViewValues.Contains(selectedCalendarView))
                {
                    aCtrl.DataSet.Select(selectedCalendarView, true);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Enables the start-year field only when the report is not today-based. The checkbox's
        /// current text wins over the report: exactly "True" means today-based and any other text
        /// means not. The report's value is used only when the checkbox is missing.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetStartDateValue(IAlfaView aView, IAlfaControl aCtrl)
        {
            bool todayBased = report.TodayBased;
            IAlfaControl startWithDateCTl = aView.FindControl("StartWithCurrentDate");
            if (startWithDateCTl != null)
            {
                if (startWithDateCTl.Data == "True")
                {
                    todayBased = true;
                }
                else
                {
                    todayBased = false;
                }
            }

            aCtrl.Enabled = !todayBased;
        }

        /// <summary>
        /// Same rule as OnGetStartDateValue, applied to the end-year field.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetEndDateValue(IAlfaView aView, IAlfaControl aCtrl)
        {
            bool todayBased = report.TodayBased;
            IAlfaControl startWithDateCTl = aView.FindControl("StartWithCurrentDate");
            if (startWithDateCTl != null)
            {
                if (startWithDateCTl.Data == "True")
                {
                    todayBased = true;
                }
                else
                {
                    todayBased = false;
                }
            }

            aCtrl.Enabled = !todayBased;
        }


        /// <summary>
        /// Lists the date fields the start date can come from: properties of type Date or DateTime,
        /// and generic attributes whose type matches DateTime. Each row keeps the internal name as
        /// the datum and the translated display name as the shown text. The list stays empty when
        /// the workbench has no class.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetStartDate(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaClass startClass = workbench.GetClass();
                AlfaDataSet aSet = new AlfaDataSet();
                aSet.AddColumn("Name", AlfaValueType.String, true);
                if (startClass != null)
                {
                    List<AlfaQueryProperty> props = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, this.workbench);
                    foreach (AlfaQueryProperty aProp in props)
                    {
                        // Each visible entry is replaced by its indexed full column, if one
                        // exists, before its kind is tested.
                        AlfaQueryProperty newProp = GetQueryProperty(aProp);
                        if (newProp.IsProperty)
                        {
                            AlfaProperty pr = newProp.GetProperty(ms);
                            if (pr.Type == AlfaValueType.Date || pr.Type == AlfaValueType.DateTime)
                            {
                                aSet.AddEmptyRow();
                                aSet.PutValue(aSet.Count - 1, "Name", new AlfaStrValue(newProp.Name, Tr.TranslateMM(newProp.ShowName)));
                            }
                        }
                        else if (newProp.Type == "GenericAttribute")
                        {
                            AlfaDataWorkbencConfigProperty genProp = newProp as AlfaDataWorkbencConfigProperty;
                            if (genProp != null)
                            {
                                if (workbench.GenericAttributeTypeMatch(genProp, AlfaCore.AttributeType.DateTime))
                                {
                                    aSet.AddEmptyRow();
                                    // For generic attributes the stored datum is
                                    // GenericAttributeName, not the column name, so the report
                                    // saves that name.
                                    aSet.PutValue(aSet.Count - 1, "Name", new AlfaStrValue(genProp.GenericAttributeName, Tr.TranslateMM(genProp.ShowName)));
                                }
                            }
                        }
                    }
                }

                aCtrl.DataSet = aSet;

                // Preselects the saved start-date field by its datum; an empty value leaves the
                // list with nothing selected.
                string selectedStartDate = ((GanttDataWorkbenchReportDef)report).StartDatePropertyDW;
                if (!string.IsNullOrEmpty(selectedStartDate))
                {
                    aSet.Select(selectedStartDate, true);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Builds the same candidate list as OnGetStartDate and preselects the report's end-date
        /// field.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetEndDate(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaClass startClass = workbench.GetClass();
                AlfaDataSet aSet = new AlfaDataSet();
                aSet.AddColumn("Name", AlfaValueType.String, true);
                if (startClass != null)
                {
                    List<AlfaQueryProperty> props = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, this.workbench);
                    foreach (AlfaQueryProperty aProp in props)
                    {
                        AlfaQueryProperty newProp = GetQueryProperty(aProp);
                        if (newProp.IsProperty)
                        {
                            AlfaProperty pr = newProp.GetProperty(ms);
                            if (pr.Type == AlfaValueType.Date || pr.Type == AlfaValueType.DateTime)
                            {
                                aSet.AddEmptyRow();
                                aSet.PutValue(aSet.Count - 1, "Name", new AlfaStrValue(newProp.Name, Tr.TranslateMM(newProp.ShowName)));
                            }
                        }
                        else if (newProp.Type == "GenericAttribute")
                        {
                            AlfaDataWorkbencConfigProperty genProp = newProp as AlfaDataWorkbencConfigProperty;
                            if (genProp != null)
                            {
                                if (workbench.GenericAttributeTypeMatch(genProp, AlfaCore.AttributeType.DateTime))
                                {
                                    aSet.AddEmptyRow();
                                    aSet.PutValue(aSet.Count - 1, "Name", new AlfaStrValue(genProp.GenericAttributeName, Tr.TranslateMM(genProp.ShowName)));
                                }
                            }
                        }
                    }
                }

                aCtrl.DataSet = aSet;

                string selectedEndDate = ((GanttDataWorkbenchReportDef)report).EndDatePropertyDW;
                if (!string.IsNullOrEmpty(selectedEndDate))
                {
                    aSet.Select(selectedEndDate, true);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Builds the multi-select list of attributes to show on the Gantt chart. It includes
        /// non-container properties plus containers of type LinearIndicator or Reference, RoleType
        /// and Indicator columns, and generic attributes of string, date, date-time, integer or
        /// real type. Rows whose datum appears in the report's DataSetPropertiesDesignerDW are
        /// preselected.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAttributesToDisplay(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaClass startClass = workbench.GetClass();
                AlfaDataSet aSet = new AlfaDataSet();
                aSet.AddColumn("Name", AlfaValueType.String, true);
                AlfaStrArray selectedAttributes = ((GanttDataWorkbenchReportDef)report).DataSetPropertiesDesignerDW;
                if (startClass != null)
                {
                    List<AlfaQueryProperty> props = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, this.workbench);
                    foreach (AlfaQueryProperty aProp in props)
                    {
                        AlfaQueryProperty newProp = GetQueryProperty(aProp);
                        if (newProp.IsProperty)
                        {
                            AlfaProperty pr = newProp.GetProperty(ms);
                            // Properties that do not resolve are skipped.
                            if (pr != null)
                            {

                                if (!pr.IsContainer() || (pr.Type == AlfaValueType.LinearIndicator || pr.Type == AlfaValueType.Reference))
                                {
                                    aSet.AddEmptyRow();
                                    aSet.PutValue(aSet.Count - 1, "Name", new AlfaStrValue(newProp.Name, Tr.TranslateMM(newProp.ShowName)));
                                    if (selectedAttributes.Contains(newProp.Name))
                                    {
                                        aSet[aSet.Count - 1].IsSelected = true;
                                    }
                                }
                            }
                        }
                        else if (newProp.Type == "RoleType" || newProp.Type == "Indicator")
                        {
                            aSet.AddEmptyRow();
                            // RoleType and Indicator rows show their measurement unit text after
                            // the translated name.
                            aSet.PutValue(aSet.Count - 1, "Name", new AlfaStrValue(newProp.Name, Tr.TranslateMM(newProp.ShowName) + newProp.MeasurmentUnitDisplay));
                            if (selectedAttributes.Contains(newProp.Name))
                            {
                                aSet[aSet.Count - 1].IsSelected = true;
                            }
                        }
                        else if (newProp.Type == "GenericAttribute")
                        {
                            List<AlfaCore.AttributeType> genAttrTypes = new List<AlfaCore.AttributeType>()
                          {
                              AlfaCore.AttributeType.String, AlfaCore.AttributeType.DateTime, AlfaCore.AttributeType.Date, AlfaCore.AttributeType.Integer, AlfaCore.AttributeType.Real
                          };
                            AlfaDataWorkbencConfigProperty genProp = newProp as AlfaDataWorkbencConfigProperty;
                            if (genProp != null)
                            {
                                if (workbench.GenericAttributeTypeMatch(newProp, genAttrTypes))
                                {
                                    aSet.AddEmptyRow();
                                    // Generic attribute rows show the name the workbench currently
                                    // gives the attribute, not a translated show name.
                                    aSet.PutValue(aSet.Count - 1, "Name", new AlfaStrValue(genProp.GenericAttributeName, workbench.GetCurrentGenericAttributeName(genProp.GenericAttributeName)));
                                    if (selectedAttributes.Contains(genProp.GenericAttributeName))
                                    {
                                        aSet[aSet.Count - 1].IsSelected = true;
                                    }
                                }
                            }
                        }
                    }
                }

                aCtrl.DataSet = aSet;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Attaches a descriptor for `report` and the workbench to the property grid. It is created
        /// only when the grid has none selected, so later calls keep the same descriptor. Errors go
        /// to the grid's caption bar.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetGanttReportDefPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                GanttDataWorkbenchReportDescriptor cid = anObject.SelectedObject as GanttDataWorkbenchReportDescriptor;
                if (cid == null)
                {
                    cid = new GanttDataWorkbenchReportDescriptor(anObject, (GanttDataWorkbenchReportDef)report, workbench);
                    anObject.SelectedObject = cid;
                }
                // Turns off the grid's method tab.
                anObject.HasMethodTab = false;

            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }


        /// <summary>
        /// Copies `report` into the form controls; controls not found in the view are skipped.
        /// True/false settings are written as the strings "True" and "False", the same strings
        /// SendDataToReport reads back. Any exception is discarded, so a failure part-way leaves
        /// the remaining controls unset.
        /// </summary>
        private void LoadDataFromReport(IAlfaView aView)
        {
            try
            {
                IAlfaControl anIAlfaControl = null;
                // The year fields are filled only when the report is not today-based.
                if (!report.TodayBased)
                {
                    anIAlfaControl = aView.FindControl("StartYear");
                    if (anIAlfaControl != null)
                    {
                        anIAlfaControl.Data = ((GanttDataWorkbenchReportDef)report).StartYearDW;
                    }
                    anIAlfaControl = aView.FindControl("EndYear");
                    if (anIAlfaControl != null)
                    {
                        anIAlfaControl.Data = ((GanttDataWorkbenchReportDef)report).EndYearDW;
                    }
                }
                anIAlfaControl = aView.FindControl("Caption");
                if (anIAlfaControl != null)
                {
                    anIAlfaControl.Data = report.Caption;
                }
                anIAlfaControl = aView.FindControl("AttributesOneColumn");
                if (anIAlfaControl != null)
                {
                    if (((GanttDataWorkbenchReportDef)report).AllObjectIdentifierColumnsAsCaptionDW)
                    {
                        anIAlfaControl.Data = "True";
                    }
                    else
                    {
                        anIAlfaControl.Data = "False";
                    }
                }
                anIAlfaControl = aView.FindControl("StartWithCurrentDate");
                if (anIAlfaControl != null)
                {
                    if (((GanttDataWorkbenchReportDef)report).TodayBasedDW)
                    {
                        anIAlfaControl.Data = "True";
                    }
                    else
                    {
                        anIAlfaControl.Data = "False";
                    }
                }

                anIAlfaControl = aView.FindControl("ShowEnterpriseMilestones");
                if (anIAlfaControl != null)
                {
                    if (((GanttDataWorkbenchReportDef)report).ShowEnterpriseMilestonesDW)
                    {
                        anIAlfaControl.Data = "True";
                    }
                    else
                    {
                        anIAlfaControl.Data = "False";
                    }
                }

                // The control is looked up by the name "ShowProjectMilestores", the same name
                // SendDataToReport uses.
                anIAlfaControl = aView.FindControl("ShowProjectMilestores");
                if (anIAlfaControl != null)
                {
                    if (((GanttDataWorkbenchReportDef)report).ShowProjectMilestonesDW)
                    {
                        anIAlfaControl.Data = "True";
                    }
                    else
                    {
                        anIAlfaControl.Data = "False";
                    }
                }


            }
            catch { }
        }

        /// <summary>
        /// Copies the form controls into `report`, the reverse of LoadDataFromReport; controls that
        /// are missing leave their settings unchanged. Nothing is copied when `report` is not a
        /// GanttDataWorkbenchReportDef.
        /// </summary>
        private void SendDataToReport(IAlfaView aView)
        {
            GanttDataWorkbenchReportDef dataWorkbenchGanttDesignerObject = report as GanttDataWorkbenchReportDef;
            if (dataWorkbenchGanttDesignerObject == null)
                return;

            IAlfaControl anIAlfaControl = null;
            anIAlfaControl = aView.FindControl("AttributesToDisplay");
            if (anIAlfaControl != null)
            {
                AlfaStrArray aVals = new AlfaStrArray();
                // Collects the datums of all selected attribute rows, in list order, skipping
                // undefined values. A null data set yields an empty array, which replaces the
                // previous selection.
                for (int i = 0; i < anIAlfaControl.DataSet?.Count; i++)
                {
                    if (anIAlfaControl.DataSet[i].IsSelected)
                    {
                        AlfaValue aVal = anIAlfaControl.DataSet[i].Values[0];
                        if (aVal != null && aVal.Defined())
                        {
                            aVals.Add(((AlfaStrValue)aVal).Datum);
                        }
                    }
                }
                dataWorkbenchGanttDesignerObject.DataSetPropertiesDesignerDW = aVals;
            }

            anIAlfaControl = aView.FindControl("StartDate");
            if (anIAlfaControl != null)
            {
                // Only the first selected index is used. An empty list or no selection clears the
                // start-date field to "". A selected but undefined value leaves the previous
                // setting in place.
                if (anIAlfaControl.DataSet?.Count > 0 && anIAlfaControl.DataSet.SelectedIndexes?.Count>0 )
                {
                    int selectedIndex = anIAlfaControl.DataSet.SelectedIndexes[0];
                    AlfaValue aVal = anIAlfaControl.DataSet.GetValue(selectedIndex,"Name");
                    if (aVal != null && aVal.Defined())
                    {
                        dataWorkbenchGanttDesignerObject.StartDatePropertyDW = ((AlfaStrValue)aVal).Datum;
                    }
                }
                else
                {
                    dataWorkbenchGanttDesignerObject.StartDatePropertyDW = "";
                }
            }

            // Same single-selection rule as for the start date, applied to the end-date field.
            anIAlfaControl = aView.FindControl("EndDate");
            if (anIAlfaControl != null)
            {
                if (anIAlfaControl.DataSet?.Count > 0 && anIAlfaControl.DataSet.SelectedIndexes?.Count > 0)
                {
                    int selectedIndex = anIAlfaControl.DataSet.SelectedIndexes[0];
                    AlfaValue aVal = anIAlfaControl.DataSet.GetValue(selectedIndex, "Name");
                    if (aVal != null && aVal.Defined())
                    {
                        dataWorkbenchGanttDesignerObject.EndDatePropertyDW = ((AlfaStrValue)aVal).Datum;
                    }
                }
                else
                {
                    dataWorkbenchGanttDesignerObject.EndDatePropertyDW = "";
                }
            }

            // Same single-selection rule, applied to the calendar step; OnButtonClick later turns
            // this step into the diagram's time unit.
            anIAlfaControl = aView.FindControl("CalendarView");
            if (anIAlfaControl != null)
            {
                if (anIAlfaControl.DataSet?.Count > 0 && anIAlfaControl.DataSet.SelectedIndexes?.Count > 0)
                {
                    int selectedIndex = anIAlfaControl.DataSet.SelectedIndexes[0];
                    AlfaValue aVal = anIAlfaControl.DataSet.GetValue(selectedIndex, "Name");
                    if (aVal != null && aVal.Defined())
                    {
                        dataWorkbenchGanttDesignerObject.CalendarStepDW = ((AlfaStrValue)aVal).Datum;
                    }
                }
                else
                {
                    dataWorkbenchGanttDesignerObject.CalendarStepDW = "";
                }
            }
            anIAlfaControl = aView.FindControl("Caption");
            if (anIAlfaControl != null)
            {
                report.Caption = anIAlfaControl.Data;
            }
            anIAlfaControl = aView.FindControl("AttributesOneColumn");
            if (anIAlfaControl != null)
            {
                // Checkbox-style controls count as true only when their text is exactly "True".
                if (anIAlfaControl.Data == "True")
                {
                    dataWorkbenchGanttDesignerObject.AllObjectIdentifierColumnsAsCaptionDW = true;
                }
                else
                {
                    dataWorkbenchGanttDesignerObject.AllObjectIdentifierColumnsAsCaptionDW = false;
                }
            }
            anIAlfaControl = aView.FindControl("StartWithCurrentDate");
            if (anIAlfaControl != null)
            {
                if (anIAlfaControl.Data == "True")
                {
                    dataWorkbenchGanttDesignerObject.TodayBasedDW = true;
                }
                else
                {
                    dataWorkbenchGanttDesignerObject.TodayBasedDW = false;
                }
            }
            anIAlfaControl = aView.FindControl("ShowEnterpriseMilestones");
            if (anIAlfaControl != null)
            {
                if (anIAlfaControl.Data == "True")
                {
                    dataWorkbenchGanttDesignerObject.ShowEnterpriseMilestonesDW = true;
                }
                else
                {
                    dataWorkbenchGanttDesignerObject.ShowEnterpriseMilestonesDW = false;
                }
            }
            anIAlfaControl = aView.FindControl("ShowProjectMilestores");
            if (anIAlfaControl != null)
            {
                if (anIAlfaControl.Data == "True")
                {
                    dataWorkbenchGanttDesignerObject.ShowProjectMilestonesDW = true;
                }
                else
                {
                    dataWorkbenchGanttDesignerObject.ShowProjectMilestonesDW = false;
                }
            }
            // In today-based mode both year strings are cleared; otherwise they are copied from
            // the year fields as entered, and OnButtonClick checks them afterwards.
            if (!report.TodayBased)
            {
                anIAlfaControl = aView.FindControl("StartYear");
                if (anIAlfaControl != null)
                {
                    dataWorkbenchGanttDesignerObject.StartYearDW = anIAlfaControl.Data;
                }
                anIAlfaControl = aView.FindControl("EndYear");
                if (anIAlfaControl != null)
                {
                    dataWorkbenchGanttDesignerObject.EndYearDW = anIAlfaControl.Data;
                }
            }
            else
            {
                dataWorkbenchGanttDesignerObject.EndYearDW = "";
                dataWorkbenchGanttDesignerObject.StartYearDW = "";
            }
        }
    }

}
