/*
 * Builds empty AlfaDataSet layouts for job schedule, report, ADIF import, indicator, IDOC,
 * dependency, workflow and calendar views. Most factories follow the same path: add typed columns
 * in a fixed order, assign a fresh AlfaDataSetInfo, then register column-info entries, each
 * pairing a header passed through ExtensionsTr.Tr with the Index value from a column enum. The
 * methods share no state, and each call returns a new dataset. ShowAdditionalProperties writes
 * into ds.Info, so it must run on a dataset whose Info is already set, such as one returned by a
 * factory here.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core.JobSchedule;

public class JSDataSetManager
{

    /// <summary>
    /// Returns a tree-flagged dataset with nine columns. Column-info entries are placed by each
    /// ADMIN_Job_ScheduleDataSetColumn Index value, so those values must follow the AddColumn order
    /// below for every header to land on its column. JSType, JSName and NextRunTime pass true as
    /// the third AddColumn argument; the other columns use the two-argument overload.
    /// </summary>
    public static AlfaDataSet CreateJSPresentationDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet AlfaDataSet = aCntx.CreateDataSet();

        AlfaDataSet.IsTree = true;
        AlfaDataSet.AddColumn(ADMIN_Job_ScheduleDataSetColumn.JSType.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADMIN_Job_ScheduleDataSetColumn.JSName.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADMIN_Job_ScheduleDataSetColumn.Stereotype.Name, AlfaValueType.Text);
        // Scheme is added as a column but gets no CreateColInfo entry below, unlike the other
        // eight columns.
        AlfaDataSet.AddColumn(ADMIN_Job_ScheduleDataSetColumn.Scheme.Name, AlfaValueType.Text);
        AlfaDataSet.AddColumn(ADMIN_Job_ScheduleDataSetColumn.NextRunTime.Name, AlfaValueType.DateTime, true);
        AlfaDataSet.AddColumn(ADMIN_Job_ScheduleDataSetColumn.State.Name, AlfaValueType.Text);
        AlfaDataSet.AddColumn(ADMIN_Job_ScheduleDataSetColumn.OccurenceTime.Name, AlfaValueType.DateTime);
        AlfaDataSet.AddColumn(ADMIN_Job_ScheduleDataSetColumn.ExecutionTime.Name, AlfaValueType.DateTime);
        AlfaDataSet.AddColumn(ADMIN_Job_ScheduleDataSetColumn.CompletionTime.Name, AlfaValueType.DateTime);
        // Assigning a new AlfaDataSetInfo replaces any Info the dataset already held, so every
        // CreateColInfo call must come after this line or its entry would be lost with the old
        // object.
        AlfaDataSet.Info = new AlfaDataSetInfo();
        // JSType is added first, so its Index is expected to be 0 if positions and enum values
        // line up.
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_Job_ScheduleDataSetColumn.JSType.Header), (int)ADMIN_Job_ScheduleDataSetColumn.JSType.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_Job_ScheduleDataSetColumn.JSName.Header), (int)ADMIN_Job_ScheduleDataSetColumn.JSName.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_Job_ScheduleDataSetColumn.Stereotype.Header), (int)ADMIN_Job_ScheduleDataSetColumn.Stereotype.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_Job_ScheduleDataSetColumn.NextRunTime.Header), (int)ADMIN_Job_ScheduleDataSetColumn.NextRunTime.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_Job_ScheduleDataSetColumn.State.Header), (int)ADMIN_Job_ScheduleDataSetColumn.State.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_Job_ScheduleDataSetColumn.OccurenceTime.Header), (int)ADMIN_Job_ScheduleDataSetColumn.OccurenceTime.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_Job_ScheduleDataSetColumn.ExecutionTime.Header), (int)ADMIN_Job_ScheduleDataSetColumn.ExecutionTime.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_Job_ScheduleDataSetColumn.CompletionTime.Header), (int)ADMIN_Job_ScheduleDataSetColumn.CompletionTime.Index);
        AlfaDataSet.Info.TreeLevel = 6;


        return AlfaDataSet;


    }

    /// <summary>
    /// Flat layout, with no IsTree, of six AdministratorJSDataSetColumn columns. Each column passes
    /// true as the third AddColumn argument and gets a column-info entry in the same order it was
    /// added.
    /// </summary>
    public static AlfaDataSet CreateAdminJSPresentationDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet AlfaDataSet = aCntx.CreateDataSet();
        AlfaDataSet.AddColumn(AdministratorJSDataSetColumn.JSName.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(AdministratorJSDataSetColumn.Stereotype.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(AdministratorJSDataSetColumn.ExecutionTime.Name, AlfaValueType.DateTime, true);
        AlfaDataSet.AddColumn(AdministratorJSDataSetColumn.State.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(AdministratorJSDataSetColumn.CompletionTime.Name, AlfaValueType.DateTime, true);
        AlfaDataSet.AddColumn(AdministratorJSDataSetColumn.NextRunTime.Name, AlfaValueType.DateTime, true);
        AlfaDataSet.Info = new AlfaDataSetInfo();
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(AdministratorJSDataSetColumn.JSName.Header), (int)AdministratorJSDataSetColumn.JSName.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(AdministratorJSDataSetColumn.Stereotype.Header), (int)AdministratorJSDataSetColumn.Stereotype.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(AdministratorJSDataSetColumn.ExecutionTime.Header), (int)AdministratorJSDataSetColumn.ExecutionTime.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(AdministratorJSDataSetColumn.State.Header), (int)AdministratorJSDataSetColumn.State.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(AdministratorJSDataSetColumn.CompletionTime.Header), (int)AdministratorJSDataSetColumn.CompletionTime.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(AdministratorJSDataSetColumn.NextRunTime.Header), (int)AdministratorJSDataSetColumn.NextRunTime.Index);
        return AlfaDataSet;
    }

    /// <summary>
    /// Appends one column for each requested display property that exists among the global
    /// properties of the ALFA_JOB_SCHEDULE class. Requested names with no match are skipped without
    /// error. The header comes from the property's Caption rather than from ExtensionsTr.Tr.
    /// </summary>
    public static void ShowAdditionalProperties(IAlfaContext aCntx,AlfaDataSet ds, List<DisplayProperty>? properties)
    {
        // A null list returns before the class lookup. An empty list still performs the lookup but
        // adds nothing.
        if (properties == null)
            return;
        AlfaClass JobScheduleClass = aCntx.FindClassByName("ALFA_JOB_SCHEDULE");
        foreach (var item in properties)
        {
            // The lookup uses the DisplayProperty's Name, while the new column takes the Name of
            // the property that was found.
            AlfaProperty? property = JobScheduleClass.GlobalProperties.Find(item.Name);
            if (property != null)
            {
                // The third AddColumn argument is false here, whereas most fixed columns in this
                // class pass true.
                ds.AddColumn(property.Name, property.Type, false);
                // The position comes from GetColIndex instead of an enum because it depends on how
                // many columns ds already had, so this call must follow AddColumn. With the
                // nine-column job schedule layout and zero-based positions, as
                // CreateCalendarDataSet uses, the first added property would sit at index 9.
                ds.Info.CreateColInfo(property.Caption, ds.GetColIndex(property.Name));

            }
        }
    }

    /// <summary>
    /// Six-column report layout with no tree flag. Success, Failed and NoRun are typed as Text and
    /// AvgExecutionTime as TimeSpan, so the first three hold text values, not numbers.
    /// </summary>
    public static AlfaDataSet CreateJSReportPresentationDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet AlfaDataSet = aCntx.CreateDataSet();
        AlfaDataSet.AddColumn(ADMIN_JS_Report_DataSetColumn.JSName.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADMIN_JS_Report_DataSetColumn.Stereotype.Name, AlfaValueType.Text);
        AlfaDataSet.AddColumn(ADMIN_JS_Report_DataSetColumn.Success.Name, AlfaValueType.Text);
        AlfaDataSet.AddColumn(ADMIN_JS_Report_DataSetColumn.Failed.Name, AlfaValueType.Text);
        AlfaDataSet.AddColumn(ADMIN_JS_Report_DataSetColumn.NoRun.Name, AlfaValueType.Text);
        // TimeSpan is the only non-text, non-date type among the job schedule layouts here.
        AlfaDataSet.AddColumn(ADMIN_JS_Report_DataSetColumn.AvgExecutionTime.Name, AlfaValueType.TimeSpan);
        AlfaDataSet.Info = new AlfaDataSetInfo();
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_JS_Report_DataSetColumn.JSName.Header), (int)ADMIN_JS_Report_DataSetColumn.JSName.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_JS_Report_DataSetColumn.Stereotype.Header), (int)ADMIN_JS_Report_DataSetColumn.Stereotype.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_JS_Report_DataSetColumn.Success.Header), (int)ADMIN_JS_Report_DataSetColumn.Success.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_JS_Report_DataSetColumn.Failed.Header), (int)ADMIN_JS_Report_DataSetColumn.Failed.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_JS_Report_DataSetColumn.NoRun.Header), (int)ADMIN_JS_Report_DataSetColumn.NoRun.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADMIN_JS_Report_DataSetColumn.AvgExecutionTime.Header), (int)ADMIN_JS_Report_DataSetColumn.AvgExecutionTime.Index);

        return AlfaDataSet;
    }


    /// <summary>
    /// Tree-flagged layout of four text parameter columns. It shares ADIFImportDataSetColumn with
    /// the indicator and scheme-parameter layouts, so changing an Index in that enum moves headers
    /// in all three.
    /// </summary>
    public static AlfaDataSet CreateADIFImportPresentationDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet AlfaDataSet = aCntx.CreateDataSet();
        AlfaDataSet.IsTree = true;
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterName.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterType.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterDefaultValue.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterValue.Name, AlfaValueType.Text, true);
        AlfaDataSet.Info = new AlfaDataSetInfo();
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterName.Header), (int)ADIFImportDataSetColumn.ParameterName.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterType.Header), (int)ADIFImportDataSetColumn.ParameterType.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterDefaultValue.Header), (int)ADIFImportDataSetColumn.ParameterDefaultValue.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterValue.Header), (int)ADIFImportDataSetColumn.ParameterValue.Index);
        AlfaDataSet.Info.TreeLevel = 2;
        return AlfaDataSet;
    }

    /// <summary>
    /// Uses the same four ADIFImportDataSetColumn columns and headers as
    /// CreateADIFImportPresentationDataSet, but without IsTree or TreeLevel, so rows form a flat
    /// list.
    /// </summary>
    public static AlfaDataSet CreateIndicatorPresentationDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet AlfaDataSet = aCntx.CreateDataSet();
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterName.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterType.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterDefaultValue.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterValue.Name, AlfaValueType.Text, true);
        AlfaDataSet.Info = new AlfaDataSetInfo();
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterName.Header), (int)ADIFImportDataSetColumn.ParameterName.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterType.Header), (int)ADIFImportDataSetColumn.ParameterType.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterDefaultValue.Header), (int)ADIFImportDataSetColumn.ParameterDefaultValue.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterValue.Header), (int)ADIFImportDataSetColumn.ParameterValue.Index);

        return AlfaDataSet;
    }

    /// <summary>
    /// Scheme parameter layout with a Boolean Mandatory column placed third, so it relies on
    /// ADIFImportDataSetColumn.Mandatory.Index being 2 and the later indices being shifted to
    /// fit.
    /// </summary>
    public static AlfaDataSet CreateADIFImportSchemeParameterPresentationDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet AlfaDataSet = aCntx.CreateDataSet();
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterName.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterType.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.Mandatory.Name, AlfaValueType.Boolean, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterDefaultValue.Name, AlfaValueType.Text, true);
        AlfaDataSet.AddColumn(ADIFImportDataSetColumn.ParameterValue.Name, AlfaValueType.Text, true);
        AlfaDataSet.Info = new AlfaDataSetInfo();
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterName.Header), (int)ADIFImportDataSetColumn.ParameterName.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterType.Header), (int)ADIFImportDataSetColumn.ParameterType.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.Mandatory.Header), (int)ADIFImportDataSetColumn.Mandatory.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterDefaultValue.Header), (int)ADIFImportDataSetColumn.ParameterDefaultValue.Index);
        AlfaDataSet.Info.CreateColInfo(ExtensionsTr.Tr(ADIFImportDataSetColumn.ParameterValue.Header), (int)ADIFImportDataSetColumn.ParameterValue.Index);
        return AlfaDataSet;
    }

    /// <summary>
    /// Built with the AlfaDataSet constructor instead of aCntx.CreateDataSet. The result is
    /// tree-flagged, and IType passes false as the third AddColumn argument.
    /// </summary>
    public static AlfaDataSet CreateIDOCDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet idocDataSet = new AlfaDataSet();
        idocDataSet.IsTree = true;
        idocDataSet.AddColumn(IdocDataSetColumn.IType.Name, AlfaValueType.Text, false);
        idocDataSet.AddColumn(IdocDataSetColumn.IName.Name, AlfaValueType.Text);
        idocDataSet.Info = new AlfaDataSetInfo();
        idocDataSet.Info.CreateColInfo(ExtensionsTr.Tr(IdocDataSetColumn.IType.Header), (int)IdocDataSetColumn.IType.Index);
        idocDataSet.Info.CreateColInfo(ExtensionsTr.Tr(IdocDataSetColumn.IName.Header), (int)IdocDataSetColumn.IName.Index);
        // Single selection distinguishes this layout from the dependency and workflow layouts,
        // which set Multiple.
        idocDataSet.SelectionMode = DataSetSelMode.Single;
        return idocDataSet;
    }

    /// <summary>
    /// Two-column layout, built with the constructor rather than aCntx.CreateDataSet, that allows
    /// several rows to be selected at once.
    /// </summary>
    public static AlfaDataSet CreateJobDependencyDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet jobDependencyDataSet = new AlfaDataSet();
        jobDependencyDataSet.AddColumn(JobDependencyParamsColumn.JobScheduleName.Name, AlfaValueType.Text);
        jobDependencyDataSet.AddColumn(JobDependencyParamsColumn.Stereotype.Name, AlfaValueType.Text);
        jobDependencyDataSet.Info = new AlfaDataSetInfo();
        jobDependencyDataSet.Info.CreateColInfo(ExtensionsTr.Tr(JobDependencyParamsColumn.JobScheduleName.Header), (int)JobDependencyParamsColumn.JobScheduleName.Index);
        jobDependencyDataSet.Info.CreateColInfo(ExtensionsTr.Tr(JobDependencyParamsColumn.Stereotype.Header), (int)JobDependencyParamsColumn.Stereotype.Index);
        jobDependencyDataSet.SelectionMode = DataSetSelMode.Multiple;
        return jobDependencyDataSet;
    }

    /// <summary>
    /// Four text columns from IndicatorConfigDataSetColumn, built with the constructor and limited
    /// to a single selected row.
    /// </summary>
    public static AlfaDataSet CreateIndicatorConfigDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet indicatorConfigDataSet = new AlfaDataSet();
        indicatorConfigDataSet.AddColumn(IndicatorConfigDataSetColumn.ClassName.Name, AlfaValueType.Text);
        indicatorConfigDataSet.AddColumn(IndicatorConfigDataSetColumn.EvaluationType.Name, AlfaValueType.Text);
        indicatorConfigDataSet.AddColumn(IndicatorConfigDataSetColumn.Indicator.Name, AlfaValueType.Text);
        indicatorConfigDataSet.AddColumn(IndicatorConfigDataSetColumn.Report.Name, AlfaValueType.Text);
        indicatorConfigDataSet.Info = new AlfaDataSetInfo();
        indicatorConfigDataSet.Info.CreateColInfo(ExtensionsTr.Tr(IndicatorConfigDataSetColumn.ClassName.Header), (int)IndicatorConfigDataSetColumn.ClassName.Index);
        indicatorConfigDataSet.Info.CreateColInfo(ExtensionsTr.Tr(IndicatorConfigDataSetColumn.EvaluationType.Header), (int)IndicatorConfigDataSetColumn.EvaluationType.Index);
        indicatorConfigDataSet.Info.CreateColInfo(ExtensionsTr.Tr(IndicatorConfigDataSetColumn.Indicator.Header), (int)IndicatorConfigDataSetColumn.Indicator.Index);
        indicatorConfigDataSet.Info.CreateColInfo(ExtensionsTr.Tr(IndicatorConfigDataSetColumn.Report.Header), (int)IndicatorConfigDataSetColumn.Report.Index);
        indicatorConfigDataSet.SelectionMode = DataSetSelMode.Single;
        return indicatorConfigDataSet;
    }

    /// <summary>
    /// Three text columns from WorkflowConfigDataSetColumn, built with the constructor and allowing
    /// multiple selected rows.
    /// </summary>
    public static AlfaDataSet CreateWorkflowConfigDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet workflowConfigDataSet = new AlfaDataSet();
        workflowConfigDataSet.AddColumn(WorkflowConfigDataSetColumn.WorkflowName.Name, AlfaValueType.Text);
        workflowConfigDataSet.AddColumn(WorkflowConfigDataSetColumn.BatchJobType.Name, AlfaValueType.Text);
        workflowConfigDataSet.AddColumn(WorkflowConfigDataSetColumn.RescanMode.Name, AlfaValueType.Text);
        workflowConfigDataSet.Info = new AlfaDataSetInfo();
        workflowConfigDataSet.Info.CreateColInfo(ExtensionsTr.Tr(WorkflowConfigDataSetColumn.WorkflowName.Header), (int)WorkflowConfigDataSetColumn.WorkflowName.Index);
        workflowConfigDataSet.Info.CreateColInfo(ExtensionsTr.Tr(WorkflowConfigDataSetColumn.BatchJobType.Header), (int)WorkflowConfigDataSetColumn.BatchJobType.Index);
        workflowConfigDataSet.Info.CreateColInfo(ExtensionsTr.Tr(WorkflowConfigDataSetColumn.RescanMode.Header), (int)WorkflowConfigDataSetColumn.RescanMode.Index);
        workflowConfigDataSet.SelectionMode = DataSetSelMode.Multiple;
        return workflowConfigDataSet;
    }

    /// <summary>
    /// Week grid: a Time column followed by seven day columns starting at Sunday. Unlike the other
    /// layouts, its column names and headers are literal strings, not enum members passed through
    /// ExtensionsTr.Tr.
    /// </summary>
    public static AlfaDataSet CreateCalendarDataSet(IAlfaContext aCntx)
    {
        AlfaDataSet calendarDataSet = aCntx.CreateDataSet();
        calendarDataSet.AddColumn("Time", AlfaValueType.Text, true);
        calendarDataSet.AddColumn("Sunday", AlfaValueType.DataSet, true);
        calendarDataSet.AddColumn("Monday", AlfaValueType.Text, true);
        calendarDataSet.AddColumn("Tuesday", AlfaValueType.Text, true);
        calendarDataSet.AddColumn("Wednesday", AlfaValueType.Text, true);
        calendarDataSet.AddColumn("Thursday", AlfaValueType.Text, true);
        calendarDataSet.AddColumn("Friday", AlfaValueType.Text, true);
        calendarDataSet.AddColumn("Saturday", AlfaValueType.Text, true);
        calendarDataSet.Info = new AlfaDataSetInfo();
        // The literal positions 0 to 7 follow the AddColumn order above, so Time is 0, Sunday 1
        // and Saturday 7. Inserting a column means renumbering every later CreateColInfo call by
        // hand.
        calendarDataSet.Info.CreateColInfo("Time", 0);
        calendarDataSet.Info.CreateColInfo("Sunday", 1);
        calendarDataSet.Info.CreateColInfo("Monday", 2);
        calendarDataSet.Info.CreateColInfo("Tuesday", 3);
        calendarDataSet.Info.CreateColInfo("Wednesday", 4);
        calendarDataSet.Info.CreateColInfo("Thursday", 5);
        calendarDataSet.Info.CreateColInfo("Friday", 6);
        calendarDataSet.Info.CreateColInfo("Saturday", 7);

        return calendarDataSet;
    }
}
