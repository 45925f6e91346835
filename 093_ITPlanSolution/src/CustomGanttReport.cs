using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// View handler of the Gantt report: runs the queries of the report definition (GanttReportDef,
    /// read from the view's Gantt control) and builds the diagram from them, one row per result row,
    /// with the items' nested queries as child rows, the objects' lifecycle phases, the milestones
    /// and connections of the definition, the colour rules and the legend.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class CustomGanttReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner, IReportContext
    {
        /// <summary>
        /// The report definition; read on the first call of OnGetGanttData and kept afterwards.
        /// </summary>
        protected GanttReportDef reportDef = null;
        protected string calendarStep = "Monthly";
        protected bool isdataworkbench = false;

        /// <summary>
        /// The side columns shown beside the row captions (null when all columns are the caption).
        /// </summary>
        protected AlfaDataSet dsExtension = null;
        protected AlfaPresentationGanttDiagram reportObject = null;
        protected CustomReportExecutor reportExecutor = null;

        /// <summary>
        /// "@ParamName" of an item = the reference of the row being processed, for the nested
        /// queries of that item.
        /// </summary>
        protected AlfaNameValueCollection reportParams = new AlfaNameValueCollection();
        protected AlfaReference reportBaseRef = AlfaReference.Empty;

        /// <summary>
        /// Object reference -> AlfaGanttItemArray of the custom milestones found for it by the
        /// milestone queries; usedCustomMilestoneHash holds those placed on a row.
        /// </summary>
        protected Hashtable customMilestoneHash = new Hashtable();
        protected Hashtable usedCustomMilestoneHash = new Hashtable();
        protected MilestoneTemplateArray msTemplates = new MilestoneTemplateArray();
        protected MilestoneTemplateArray ahmsTemplates = new MilestoneTemplateArray();

        /// <summary>
        /// Applied data set filters by instruction text; they are listed in the legend.
        /// </summary>
        protected Hashtable appliedFilterHash = new Hashtable();

        /// <summary>
        /// Class id -> lifecycle of the class, for the legend.
        /// </summary>
        protected Hashtable statusColorHash = new Hashtable();
        protected AlfaGanttItemArray milestoneIcons = new AlfaGanttItemArray();

        public CustomGanttReport() : base()
        {
        }

        public GanttReportDef ReportDef
        {
            get { return reportDef; }
        }

        public bool IsDataWorkBench
        {
            get { return isdataworkbench; }
            set { isdataworkbench = value; }
        }

        /// <summary>
        /// The style of the diagram being built, else the one of the definition.
        /// </summary>
        public AlfaGanttStyle GanttStyle
        {
            get
            {
                if (reportObject != null && reportObject.GanttDiagram != null)
                    return reportObject.GanttDiagram.GanttStyle;
                return reportDef != null ? reportDef.GanttStyle : AlfaGanttStyle.DetailedGantt;
            }
        }

        #region IReportContext
        public AlfaPresentationObject PresentationObject { get; set; }
        public AlfaReference BaseReference { get; set; } = AlfaReference.Empty;
        public AlfaReference ContextReference { get; set; } = AlfaReference.Empty;
        #endregion

        /// <summary>
        /// The Gantt control of the view; its XmlDef holds the report definition.
        /// </summary>
        public static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
                return null;

            return aViewDef.TraverseControlDefs().FirstOrDefault
            (
                c => c.Type == AlfaControlDef.PRESENTATION && c.SubType == PresentationSubTypes.GanttDiagram
            );
        }

        public virtual AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray aStrArray = new AlfaStrArray();
            aStrArray.Add("FY");
            AlfaControlDef localControlDef = GetGraphicControlDef(aReport.ViewDef);
            if (localControlDef == null || string.IsNullOrEmpty(localControlDef.XmlDef))
                return aStrArray;

            GanttReportDef localReportDef = new GanttReportDef();
            localReportDef.ReadXml(localControlDef.XmlDef);
            if (!string.IsNullOrEmpty(localReportDef.Caption))
                aStrArray.Add(localReportDef.Caption);

            for (int i = 0; i < localReportDef.Items.Count; i++)
                ScanItemStrings((GanttReportItem)localReportDef.Items[i], aStrArray);
            return aStrArray;
        }

        private void ScanItemStrings(GanttReportItem anItem, AlfaStrArray aStrArray)
        {
            ScanQuery(anItem.ItemsQuery, aStrArray);
            for (int i = 0; i < anItem.Milestones.Count; i++)
            {
                GanttReportMilestone ms = (GanttReportMilestone)anItem.Milestones[i];
                if (!string.IsNullOrEmpty(ms.Label))
                    aStrArray.Add(ms.Label);
                if (!string.IsNullOrEmpty(ms.Hint))
                    aStrArray.Add(ms.Hint);
                ScanQuery(ms.Query, aStrArray);
            }
            for (int i = 0; i < anItem.Items.Count; i++)
                ScanItemStrings((GanttReportItem)anItem.Items[i], aStrArray);
        }

        private void ScanQuery(string aQuery, AlfaStrArray aStrArray)
        {
            if (string.IsNullOrWhiteSpace(aQuery))
                return;
            try
            {
                AlfaTranslationScanner.ScanReportQuery(aQuery, aStrArray, Cntx.ModelSource);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }
        }

        /// <summary>
        /// Registers the queries of the items (with their nested items and milestones), the
        /// connections and the colour rules.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            AlfaReport report = aQueryInfoObj.Owner as AlfaReport;
            if (report == null)
                return;

            AlfaControlDef graphCtrlDef = GetGraphicControlDef(report.ViewDef);
            if (graphCtrlDef == null || string.IsNullOrEmpty(graphCtrlDef.XmlDef))
                return;

            GanttReportDef localReportDef = new GanttReportDef();
            localReportDef.ReadXml(graphCtrlDef.XmlDef);
            try
            {
                for (int i = 0; i < localReportDef.Items.Count; i++)
                    AddItemQueries(aQueryInfoObj, (GanttReportItem)localReportDef.Items[i]);
                for (int i = 0; i < localReportDef.Connections.Count; i++)
                    aQueryInfoObj.AddQuery((IReportQuery)localReportDef.Connections[i], SolTr.Translate("Connection Query"));
                if (localReportDef.ConnectionQuery != null)
                    aQueryInfoObj.AddQuery(localReportDef.ConnectionQuery, SolTr.Translate("Connection Query"));
                for (int i = 0; i < localReportDef.ColorRules.Count; i++)
                    aQueryInfoObj.AddQuery((IReportQuery)localReportDef.ColorRules[i], SolTr.Translate("Color Rule"));
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }
        }

        private void AddItemQueries(QueryInfoObject aQueryInfoObj, GanttReportItem anItem)
        {
            aQueryInfoObj.AddQuery(anItem, SolTr.Translate("Item Query"));
            for (int i = 0; i < anItem.Milestones.Count; i++)
                aQueryInfoObj.AddQuery((IReportQuery)anItem.Milestones[i], SolTr.Translate("Milestone Query"));
            for (int i = 0; i < anItem.Items.Count; i++)
                AddItemQueries(aQueryInfoObj, (GanttReportItem)anItem.Items[i]);
        }

        /// <summary>
        /// Builds the diagram from the report definition. Any error disposes the diagram and is
        /// shown in the caption bar instead.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                if (!bExecute)
                    return;
                AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference masterReference = anObject.MasterReference;
                if (!masterReference.IsEmpty)
                    baseRef = masterReference;

                if (reportDef == null)
                {
                    reportDef = new GanttReportDef(Cntx);
                    AlfaReport report = GetReport(anObject);
                    AlfaControlDef controlDef = GetGraphicControlDef(report != null ? report.ViewDef : null);
                    if (controlDef != null && !string.IsNullOrEmpty(controlDef.XmlDef))
                        reportDef.ReadXml(controlDef.XmlDef);

                    // A calendar step from the view context takes precedence over the one saved in
                    // the report.
                    string step = anObject.View.GetCntxStrValue(":CALENDAR_STEP");
                    calendarStep = !string.IsNullOrEmpty(step) ? step : reportDef.CalendarStep;
                }

                EnableButtons(anObject);
                anObject.GanttDiagram = null;
                anObject.DataSet = null;
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, Tr.TranslateMM(reportDef.Caption), calendarStep, reportDef.GanttStyle);
                anObject.GanttDiagram.CaptionWidth = reportDef.CaptionWidth;
                FillGantt(anObject, baseRef);

                if (anObject.DataSet != null && reportDef.MaxDataSetWidth > -1)
                    anObject.ChangeDataSetWidth(reportDef.MaxDataSetWidth);

                ApplyColorRules(anObject);
                CreateCustomMilestones(anObject);
                AdjustDiagramBeginEnd(anObject);

                if (reportDef.ShowMilestones)
                    CreateEnterpriseMilestones(anObject);

                if (reportDef.ShowLegend)
                    CreateGanttLegend(anObject);
            }
            catch (Exception e)
            {
                if (anObject.GanttDiagram != null)
                {
                    anObject.GanttDiagram.Dispose();
                    anObject.GanttDiagram = null;
                }
                anObject.CaptionBarException = e;
            }
        }

        /// <summary>
        /// Checks the button of the calendar step in use and the enterprise milestone button.
        /// Missing buttons are skipped.
        /// </summary>
        protected virtual void EnableButtons(AlfaPresentationObject anObject)
        {
            string[] steps = { "Weekly", "Monthly", "Quarterly", "Yearly" };
            for (int i = 0; i < steps.Length; i++)
            {
                if (anObject.FindButtonByName(steps[i]) != null)
                    anObject.SetButtonCheckState(steps[i], steps[i] == calendarStep);
            }
            if (reportDef != null && anObject.FindButtonByName("ShowEnterpriseMilestones") != null)
                anObject.SetButtonCheckState("ShowEnterpriseMilestones", reportDef.ShowMilestones);
        }

        /// <summary>
        /// Replaces the "@ParamName" parameters of the items already processed with their current
        /// row references; the longest names first, so that @P1 does not eat the start of @P10.
        /// </summary>
        protected string SetQueryParams(string aSql, NameValueCollection aParams)
        {
            if (string.IsNullOrEmpty(aSql) || aParams == null || aParams.Count == 0)
                return aSql;

            List<string> keys = aParams.AllKeys.Where(k => !string.IsNullOrEmpty(k)).OrderByDescending(k => k.Length).ToList();
            for (int i = 0; i < keys.Count; i++)
                aSql = aSql.Replace(keys[i], aParams[keys[i]]);
            return aSql;
        }

        /// <summary>
        /// Runs the query of an item, milestone or connection with the report parameters set and
        /// the row stereotypes when the query asks for them. An empty query gives null.
        /// </summary>
        protected AlfaDataSet ExecuteReportQuery(string aQuery, AlfaReference aBaseRef)
        {
            if (string.IsNullOrWhiteSpace(aQuery))
                return null;
            string sql = SetQueryParams(aQuery.Trim(), reportParams);
            AlfaDataSet ds = reportExecutor.ExecuteQuery(reportObject, sql, "", aBaseRef, AlfaReference.Empty);
            if (ds != null && CommonUtil.RequireRowStereotypes(sql))
                CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
            return ds;
        }

        /// <summary>
        /// Runs each report item's query and builds rows, milestones and connections. Shared state
        /// (extension data set, milestone hashes) is reset first, so a call starts clean.
        /// </summary>
        protected virtual void FillGantt(AlfaPresentationGanttDiagram anObject, AlfaReference aBaseRef)
        {
            dsExtension = null;
            reportObject = anObject;
            PresentationObject = anObject;
            BaseReference = aBaseRef;
            ContextReference = anObject.ContextReference;
            reportExecutor = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject));
            reportExecutor.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
            reportParams = new AlfaNameValueCollection();
            reportBaseRef = aBaseRef;
            customMilestoneHash.Clear();
            usedCustomMilestoneHash.Clear();
            msTemplates.Clear();
            ahmsTemplates.Clear();
            appliedFilterHash.Clear();
            statusColorHash.Clear();
            milestoneIcons = new AlfaGanttItemArray();

            for (int calendarIdx = 0; calendarIdx < reportDef.Items.Count; calendarIdx++)
            {
                GanttReportItem item = (GanttReportItem)reportDef.Items[calendarIdx];
                AlfaDataSet ds = ExecuteReportQuery(item.ItemsQuery, aBaseRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    if (ds.IsTree)
                        ds.ExpandAllRows();
                    // The extension data set is created once per fill, from the first item that
                    // returns rows.
                    if (reportDef.AllColumnsAsCaption == false && dsExtension == null)
                        CreateExtensionDataSet(ds);

                    Hashtable htLC = null;
                    if (ds.IsTree)
                    {
                        htLC = CreateLifeCycleHashForDefaultInTree(item, ds);
                        if (htLC == null && item.LCQuery.Trim() != "")
                            htLC = CreateLifeCycleHashFromQuery(item.LCQuery.Trim(), aBaseRef);
                        CreateGanttTree(null, ds, item, 0, 0, htLC);
                    }
                    else
                    {
                        if (IsDefaultLifeCycleQuery(item))
                        {
                            AlfaRefArray refs = ds.GetRowsReferences();
                            refs.RemoveDuplications();
                            htLC = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refs);
                        }
                        else
                            htLC = CreateLifeCycleHashFromQuery(item.LCQuery.Trim(), aBaseRef);
                        ProcessGanttItem(null, ds, item, htLC);
                    }
                    UpdateAppliedFilterInfo(ds);
                    anObject.GanttDiagram.HasHierarchy = anObject.GanttDiagram.HasHierarchy || ds.IsTree || item.Items.Count > 0;
                }
                AppendCustomMilestoneHash(item, aBaseRef);
            }

            if (reportDef.Connections.Count > 0 || reportDef.ConnectionQuery != null)
                CreateConnections(anObject);

            if (reportDef.ShowProjectMilestones)
                CreateProjectMilestones(anObject);
        }

        /// <summary>
        /// An item without a lifecycle query shows the lifecycle phases stored for its objects.
        /// </summary>
        protected bool IsDefaultLifeCycleQuery(GanttReportItem anItem)
        {
            return anItem != null && string.IsNullOrWhiteSpace(anItem.LCQuery);
        }

        /// <summary>
        /// The stored lifecycles of all objects of a tree result, or null when the item has a
        /// lifecycle query of its own.
        /// </summary>
        protected Hashtable CreateLifeCycleHashForDefaultInTree(GanttReportItem anItem, AlfaDataSet ds)
        {
            if (!IsDefaultLifeCycleQuery(anItem))
                return null;

            AlfaRefArray refs = new AlfaRefArray();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference r = ds[i].Reference;
                if (!AlfaReference.IsNullOrEmpty(r))
                    refs.Add(r);
            }
            refs.RemoveDuplications();
            return ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refs);
        }

        /// <summary>
        /// Lifecycle phases given by an item's lifecycle query, in the form the stored lifecycles
        /// have (owner reference -> ObjectPhaseArray). The query's rows are the phases: the owner
        /// in its Owner column (else the first reference column), the phase name in Status (else
        /// the first text column), start and end in StartDate and EndDate (else the first two date
        /// columns). Null when the query is empty or gives nothing.
        /// </summary>
        protected Hashtable CreateLifeCycleHashFromQuery(string aQuery, AlfaReference aBaseRef)
        {
            AlfaDataSet ds = ExecuteReportQuery(aQuery, aBaseRef);
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return null;

            int ownerCol = FindColumn(ds, "Owner", AlfaValueType.Reference, 0);
            int statusCol = FindColumn(ds, "Status", AlfaValueType.String, 0);
            int startCol = FindColumn(ds, "StartDate", AlfaValueType.Date, 0);
            int endCol = FindColumn(ds, "EndDate", AlfaValueType.Date, 1);
            if (ownerCol < 0 || startCol < 0 || endCol < 0)
                return null;

            Hashtable elements = new Hashtable();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference owner = ds[i].GetReference(ownerCol);
                if (AlfaReference.IsNullOrEmpty(owner))
                    continue;
                ObjectPhase p = new ObjectPhase();
                p.Reference = ds[i].Reference;
                p.Start = ds[i].GetDate(startCol);
                p.End = ds[i].GetDate(endCol);
                p.Name = statusCol >= 0 ? ds[i].GetString(statusCol) : "";
                p.NameTr = Tr.TranslateMM(p.Name);

                ObjectPhaseArray phases = (ObjectPhaseArray)elements[owner];
                if (phases == null)
                {
                    phases = new ObjectPhaseArray();
                    elements[owner] = phases;
                }
                phases.Add(p);
            }
            return elements;
        }

        /// <summary>
        /// The column of the given name (with or without a class prefix), else the n-th column of
        /// the given type (a date type matches Date and DateTime), else -1.
        /// </summary>
        private static int FindColumn(AlfaDataSet ds, string aName, AlfaValueType aType, int anOccurrence)
        {
            for (int j = 0; j < ds.Columns.Count; j++)
            {
                string col = ds.Columns[j];
                if (col.Equals(aName, StringComparison.OrdinalIgnoreCase) || col.EndsWith("." + aName, StringComparison.OrdinalIgnoreCase))
                    return j;
            }
            int found = 0;
            for (int j = 0; j < ds.Columns.Count; j++)
            {
                AlfaValueType type = ds.ValueTypes[j];
                bool match = aType == AlfaValueType.Date ? IsDateType(type) : type == aType;
                if (match)
                {
                    if (found == anOccurrence)
                        return j;
                    found++;
                }
            }
            return -1;
        }

        private static bool IsDateType(AlfaValueType aType)
        {
            return aType == AlfaValueType.Date || aType == AlfaValueType.DateTime;
        }

        /// <summary>
        /// Reads an expanded, pre-ordered tree data set from aStartPos: rows at aLevel become
        /// siblings under aParent, deeper rows the children of the last sibling. Returns the index
        /// of the first row above aLevel.
        /// </summary>
        protected int CreateGanttTree(AlfaGanttDiagramRow aParent, AlfaDataSet ds, GanttReportItem anItem, int aStartPos, int aLevel, Hashtable htLC)
        {
            string startCol = "";
            string endCol = "";
            AlfaStrArray showColumns = GetShowColumns(ds, ref startCol, ref endCol);

            AlfaGanttDiagramRow lastRow = aParent;
            int i = aStartPos;
            while (i < ds.Count)
            {
                AlfaDataSetRow row = ds[i];
                if (row.Level < aLevel)
                    break;

                if (row.Level == aLevel)
                {
                    lastRow = CreateGanttRow(aParent, ds, i, anItem, showColumns, startCol, endCol, htLC);
                    i++;
                }
                else
                    i = CreateGanttTree(lastRow, ds, anItem, i, row.Level, htLC);
            }
            return i;
        }

        /// <summary>
        /// One row per result row under aParent (or at top level). The nested items run once per
        /// row, with the row's reference as their base and as the item's "@ParamName"; their rows
        /// are the row's children. A hidden item adds no rows itself: its nested items' rows go to
        /// aParent.
        /// </summary>
        protected void ProcessGanttItem(AlfaGanttDiagramRow aParent, AlfaDataSet ds, GanttReportItem anItem, Hashtable htLC)
        {
            string startCol = "";
            string endCol = "";
            AlfaStrArray showColumns = GetShowColumns(ds, ref startCol, ref endCol);

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaGanttDiagramRow ganttRow = aParent;
                if (anItem.Visible)
                    ganttRow = CreateGanttRow(aParent, ds, i, anItem, showColumns, startCol, endCol, htLC);

                if (anItem.Items.Count == 0)
                    continue;

                AlfaReference rowRef = ds[i].Reference;
                string paramKey = string.IsNullOrEmpty(anItem.ParamName) ? null : "@" + anItem.ParamName;
                if (paramKey != null)
                    reportParams[paramKey] = rowRef.ToString();
                try
                {
                    for (int j = 0; j < anItem.Items.Count; j++)
                    {
                        GanttReportItem child = (GanttReportItem)anItem.Items[j];
                        AlfaDataSet dsChild = ExecuteReportQuery(child.ItemsQuery, rowRef);
                        if (AlfaDataSet.IsNullOrEmpty(dsChild))
                            continue;

                        Hashtable htChild = null;
                        if (IsDefaultLifeCycleQuery(child))
                        {
                            AlfaRefArray refs = dsChild.GetRowsReferences();
                            refs.RemoveDuplications();
                            htChild = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refs);
                        }
                        else
                            htChild = CreateLifeCycleHashFromQuery(child.LCQuery.Trim(), rowRef);

                        if (dsChild.IsTree)
                        {
                            dsChild.ExpandAllRows();
                            CreateGanttTree(ganttRow, dsChild, child, 0, 0, htChild);
                        }
                        else
                            ProcessGanttItem(ganttRow, dsChild, child, htChild);
                        UpdateAppliedFilterInfo(dsChild);
                        AppendCustomMilestoneHash(child, rowRef);
                    }
                }
                finally
                {
                    if (paramKey != null)
                        reportParams.Remove(paramKey);
                }
            }
        }

        /// <summary>
        /// Adds the diagram row of result row i: caption from the shown columns, the lifecycle
        /// phases and active period when lifecycles are known for the object, else one bar of the
        /// item's type and colour from the start and end columns; colours from the colour columns
        /// of the definition; the side columns into the extension data set.
        /// </summary>
        protected AlfaGanttDiagramRow CreateGanttRow(AlfaGanttDiagramRow aParent, AlfaDataSet ds, int i, GanttReportItem anItem,
            AlfaStrArray showColumns, string aStartCol, string anEndCol, Hashtable htLC)
        {
            AlfaDataSetRow dsRow = ds[i];
            string captionCols = showColumns.Count == 0 ? "" : (reportDef.AllColumnsAsCaption ? showColumns.ToCommaString() : showColumns[0]);
            AlfaRefImage refImage = captionCols == "" ? ds.GetRefImage(i, " ") : ds.GetRefImage(i, captionCols, " ");

            AlfaGanttDiagramRow row = aParent == null ? reportObject.GanttDiagram.CreateRow(refImage) : aParent.CreateRow(refImage);
            row.Stereotype = dsRow.Stereotype;
            row.TextOrientation = anItem.TextOrientation;

            DateTime start = aStartCol != "" ? ds.GetDate(i, aStartCol) : DateTime.MinValue;
            DateTime end = anEndCol != "" ? ds.GetDate(i, anEndCol) : DateTime.MinValue;
            AlfaReference objRef = dsRow.Reference;

            if (htLC != null && !AlfaReference.IsNullOrEmpty(objRef) && htLC[objRef] != null)
            {
                GetLifeCycleDef(objRef.ClassId);
                reportObject.GanttDiagram.HasLifeCycle = true;
                ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, objRef, start, end, htLC, true);
            }
            else if (start != DateTime.MinValue || end != DateTime.MinValue)
            {
                AlfaGanttItem bar = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, start, end);
                bar.ItemType = anItem.GanttItemType;
                bar.Color = anItem.Color;
                bar.Caption = refImage.Image;
                Color barBack = GetColumnColor(ds, i, reportDef.BarBackColorColumn);
                if (!barBack.IsEmpty)
                    bar.Color = barBack;
                Color barText = GetColumnColor(ds, i, reportDef.BarTextColorColumn);
                if (!barText.IsEmpty)
                    bar.TextColor = barText;
                SetLabel(bar, ds, i);
                row.Items.Add(bar);
            }

            Color headerBack = GetColumnColor(ds, i, reportDef.HeaderBackColorColumn);
            if (!headerBack.IsEmpty)
                row.Color = headerBack;
            Color headerText = GetColumnColor(ds, i, reportDef.HeaderTextColorColumn);
            if (!headerText.IsEmpty)
                row.TextColor = headerText;

            if (dsExtension != null)
            {
                dsExtension.AddEmptyRow();
                int extRow = dsExtension.Count - 1;
                for (int j = 0; j < dsExtension.Columns.Count; j++)
                {
                    int srcCol = ds.GetColIndex(dsExtension.Columns[j]);
                    if (srcCol >= 0)
                        dsExtension[extRow].Values[j] = dsRow.Values[srcCol];
                }
                row.DSRowIndex = extRow;
            }
            return row;
        }

        /// <summary>
        /// The bar label from the label columns of the definition, when they are set.
        /// </summary>
        private void SetLabel(AlfaGanttItem anItem, AlfaDataSet ds, int i)
        {
            if (!string.IsNullOrEmpty(reportDef.LabelTextColumn) && ds.GetColIndex(reportDef.LabelTextColumn) >= 0)
                anItem.LabelText = ds.GetString(i, reportDef.LabelTextColumn);
            if (!string.IsNullOrEmpty(reportDef.LabelForeColorColumn) && ds.GetColIndex(reportDef.LabelForeColorColumn) >= 0)
                anItem.LabelForeColor = ds.GetString(i, reportDef.LabelForeColorColumn);
            if (!string.IsNullOrEmpty(reportDef.LabelBackgroundColorColumn) && ds.GetColIndex(reportDef.LabelBackgroundColorColumn) >= 0)
                anItem.LabelBackgroundColor = ds.GetString(i, reportDef.LabelBackgroundColorColumn);
            if (!string.IsNullOrEmpty(reportDef.LabelBorderColorColumn) && ds.GetColIndex(reportDef.LabelBorderColorColumn) >= 0)
                anItem.LabelBorderColor = ds.GetString(i, reportDef.LabelBorderColorColumn);
            if (!string.IsNullOrEmpty(reportDef.LabelHeightColumn) && ds.GetColIndex(reportDef.LabelHeightColumn) >= 0)
                anItem.LabelHeight = ds.GetString(i, reportDef.LabelHeightColumn);
        }

        /// <summary>
        /// The HTML colour in the given column of row i; empty when the column is not set, not in
        /// the data set or its value is no colour.
        /// </summary>
        protected static Color GetColumnColor(AlfaDataSet ds, int i, string aColumn)
        {
            if (string.IsNullOrEmpty(aColumn) || ds.GetColIndex(aColumn) < 0)
                return Color.Empty;
            string value = ds.GetString(i, aColumn);
            if (string.IsNullOrWhiteSpace(value))
                return Color.Empty;
            try
            {
                return ColorTranslator.FromHtml(value.Trim());
            }
            catch
            {
                return Color.Empty;
            }
        }

        /// <summary>
        /// True when the column is the colour column given (by its full or its short name).
        /// </summary>
        protected bool IsColorColumn(string aColName, string aColorColumn)
        {
            if (string.IsNullOrEmpty(aColorColumn) || string.IsNullOrEmpty(aColName))
                return false;
            if (aColName.Equals(aColorColumn, StringComparison.OrdinalIgnoreCase))
                return true;
            int idx = aColName.LastIndexOf('.');
            return idx >= 0 && aColName.Substring(idx + 1).Equals(aColorColumn, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The columns shown as row caption and side columns. The first date column is the start
        /// and the second the end (a single date column is both); they are reported back through
        /// aStartProp and anEndProp and not shown, nor are the colour columns. The Planning style
        /// shows only one caption column.
        /// </summary>
        protected virtual AlfaStrArray GetShowColumns(AlfaDataSet ds, ref string aStartProp, ref string anEndProp)
        {
            AlfaStrArray aShowColumns = new AlfaStrArray();
            for (int k = 0; k < ds.Columns.Count; k++)
            {
                string colName = ds.Columns[k];
                if (string.IsNullOrWhiteSpace(colName))
                    continue;

                if (IsDateType(ds.ValueTypes[k]) && (aStartProp == "" || anEndProp == ""))
                {
                    if (aStartProp == "")
                        aStartProp = colName;
                    else
                        anEndProp = colName;
                }
                else if (IsColorColumn(colName, reportDef.HeaderBackColorColumn) || IsColorColumn(colName, reportDef.HeaderTextColorColumn) || IsColorColumn(colName, reportDef.BarBackColorColumn) || IsColorColumn(colName, reportDef.BarTextColorColumn))
                    continue;
                else if (colName.StartsWith("TmpGA") && colName.EndsWith(".RefStr"))
                    continue;
                else
                    aShowColumns.Add(colName);
            }
            if (aStartProp != "" && anEndProp == "")
                anEndProp = aStartProp;

            if (this.GanttStyle == AlfaGanttStyle.DetailedGantt && aShowColumns.Count > 1 && reportDef.AllColumnsAsCaption == false)
            {
                AlfaStrArray xaColumns = new AlfaStrArray();
                xaColumns.Add(aShowColumns[0]);
                aShowColumns = xaColumns;
            }
            return aShowColumns;
        }

        /// <summary>
        /// The side columns: every shown column but the first, which is the row caption. It becomes
        /// the diagram's data set.
        /// </summary>
        protected virtual void CreateExtensionDataSet(AlfaDataSet ds)
        {
            string startProperty = "";
            string endProperty = "";
            AlfaStrArray aShowColumns = GetShowColumns(ds, ref startProperty, ref endProperty);
            if (aShowColumns.Count < 2)
                return;

            dsExtension = Cntx.CreateDataSet();
            AlfaDataSetInfo colsInfo = new AlfaDataSetInfo();
            dsExtension.Info = colsInfo;
            for (int j = 1; j < aShowColumns.Count; j++)
            {
                string colName = aShowColumns[j];
                int idx = ds.GetColIndex(colName);
                dsExtension.AddColumn(colName, ds.ValueTypes[idx], false);
                int colIdx = dsExtension.Columns.Count - 1;
                AlfaDataSetColInfo aColInfo = colsInfo.CreateColInfo(colName, colIdx, 10);
                AlfaDataSetColInfo resultColInfo = ds.Info != null ? ds.Info.GetColInfo(idx) : null;
                if (resultColInfo != null)
                {
                    aColInfo.Copy(resultColInfo, true);
                    aColInfo.ColIndex = colIdx;
                }
            }
            if (reportObject.GanttDiagram != null)
                reportObject.DataSet = dsExtension;
        }

        /// <summary>
        /// Collects the filters applied to the columns of a result (colour and icon assignments),
        /// by instruction text, for the legend.
        /// </summary>
        protected void UpdateAppliedFilterInfo(AlfaDataSet ds)
        {
            if (ds == null || ds.Info == null)
                return;
            for (int j = 0; j < ds.Columns.Count; j++)
            {
                AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(j);
                if (colInfo == null)
                    continue;
                for (int i = 0; i < colInfo.Filters.Count; i++)
                {
                    AlfaDsFilter filter = colInfo.Filters[i];
                    if (filter.IsApplied)
                        appliedFilterHash[filter.GetInstructionText()] = filter;
                }
            }
        }

        /// <summary>
        /// Runs the milestone queries of an item and keeps their milestones by the object of the
        /// row they belong to (RowObjectCol, else the result row's object); CreateCustomMilestones
        /// puts them on the rows.
        /// </summary>
        protected void AppendCustomMilestoneHash(GanttReportItem anItem, AlfaReference aBaseRef)
        {
            for (int m = 0; m < anItem.Milestones.Count; m++)
            {
                GanttReportMilestone msDef = (GanttReportMilestone)anItem.Milestones[m];
                AlfaDataSet ds = ExecuteReportQuery(msDef.Query, aBaseRef);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    continue;

                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference rowRef = HasColumn(ds, msDef.RowObjectCol) ? ds.GetReference(i, msDef.RowObjectCol) : ds[i].Reference;
                    if (AlfaReference.IsNullOrEmpty(rowRef))
                        continue;
                    DateTime date = HasColumn(ds, msDef.DateCol) ? ds.GetDate(i, msDef.DateCol) : DateTime.MinValue;
                    if (date == DateTime.MinValue)
                        continue;

                    string label = HasColumn(ds, msDef.LabelCol) ? ds.GetString(i, msDef.LabelCol, true) : Tr.TranslateMM(msDef.Label);
                    AlfaGanttItem ms = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, new AlfaRefImage(ds[i].Reference, label), date, date);
                    ms.ItemType = AlfaGanttItemType.Milestone;
                    ms.Caption = label;
                    ms.Hint = HasColumn(ds, msDef.HintCol) ? ds.GetString(i, msDef.HintCol, true) : Tr.TranslateMM(msDef.Hint);
                    if (string.IsNullOrEmpty(ms.Hint))
                        ms.Hint = label + " : " + date.ToShortDateString();
                    ms.LegendText = HasColumn(ds, msDef.LegendCol) ? ds.GetString(i, msDef.LegendCol, true) : Tr.TranslateMM(msDef.Label);

                    Color c = GetColumnColor(ds, i, msDef.BackColorCol);
                    ms.BackColor = c.IsEmpty ? msDef.BackColor : c;
                    ms.Color = ms.BackColor;
                    c = GetColumnColor(ds, i, msDef.ForeColorCol);
                    ms.TextColor = c.IsEmpty ? msDef.ForeColor : c;
                    c = GetColumnColor(ds, i, msDef.BorderColorCol);
                    ms.ForeColor = c.IsEmpty ? msDef.BorderColor : c;

                    ms.Shape = msDef.Shape;
                    if (HasColumn(ds, msDef.ShapeCol) && Enum.TryParse(ds.GetString(i, msDef.ShapeCol), true, out AlfaMilestoneShape shape))
                        ms.Shape = shape;
                    ms.VAlignment = msDef.VAlignment;
                    if (HasColumn(ds, msDef.VAlignmentCol) && Enum.TryParse(ds.GetString(i, msDef.VAlignmentCol), true, out AlfaMilestoneVAlignment vAlign))
                        ms.VAlignment = vAlign;
                    ms.Group = msDef.Group;
                    if (HasColumn(ds, msDef.GroupCol) && Enum.TryParse(ds.GetString(i, msDef.GroupCol), true, out AlfaMilestoneGroup group))
                        ms.Group = group;
                    string icon = HasColumn(ds, msDef.IconNameCol) ? ds.GetString(i, msDef.IconNameCol) : msDef.IconName;
                    if (!string.IsNullOrEmpty(icon))
                        ms.Icon = icon;

                    AlfaGanttItemArray list = (AlfaGanttItemArray)customMilestoneHash[rowRef];
                    if (list == null)
                    {
                        list = new AlfaGanttItemArray();
                        customMilestoneHash[rowRef] = list;
                    }
                    list.Add(ms);
                }
            }
        }

        private static bool HasColumn(AlfaDataSet ds, string aColumn)
        {
            return !string.IsNullOrEmpty(aColumn) && ds.GetColIndex(aColumn) >= 0;
        }

        /// <summary>
        /// Puts the custom milestones on the first row that shows their object.
        /// </summary>
        protected void CreateCustomMilestones(AlfaPresentationGanttDiagram anObject)
        {
            if (anObject.GanttDiagram == null || customMilestoneHash.Count == 0)
                return;

            AlfaGanttDiagramRowArray rows = anObject.GanttDiagram.AllRows;
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaGanttDiagramRow row = rows[i];
                if (row.RefImage == null || AlfaReference.IsNullOrEmpty(row.RefImage.Reference))
                    continue;
                AlfaReference r = row.RefImage.Reference;
                AlfaGanttItemArray list = (AlfaGanttItemArray)customMilestoneHash[r];
                if (list == null || usedCustomMilestoneHash.ContainsKey(r))
                    continue;
                for (int j = 0; j < list.Count; j++)
                    row.Items.Add(list[j]);
                usedCustomMilestoneHash[r] = list;
            }
        }

        /// <summary>
        /// Connections of the definition: each query row links the bar of the object in its From
        /// column to the bar of the object in its To column. With the connection query, the
        /// colour, line style and legend come per row from its columns.
        /// </summary>
        protected void CreateConnections(AlfaPresentationGanttDiagram anObject)
        {
            if (anObject.GanttDiagram == null)
                return;

            Dictionary<AlfaReference, AlfaGanttItem> itemsByRef = new Dictionary<AlfaReference, AlfaGanttItem>();
            AlfaGanttDiagramRowArray rows = anObject.GanttDiagram.AllRows;
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaGanttDiagramRow row = rows[i];
                if (row.RefImage == null || AlfaReference.IsNullOrEmpty(row.RefImage.Reference) || itemsByRef.ContainsKey(row.RefImage.Reference))
                    continue;
                AlfaGanttItem bar = null;
                for (int j = 0; j < row.Items.Count && bar == null; j++)
                    if (row.Items[j].ItemType != AlfaGanttItemType.Milestone)
                        bar = row.Items[j];
                if (bar != null)
                    itemsByRef.Add(row.RefImage.Reference, bar);
            }

            for (int c = 0; c < reportDef.Connections.Count; c++)
            {
                GanttReportConnection conDef = (GanttReportConnection)reportDef.Connections[c];
                AlfaDataSet ds = ExecuteReportQuery(conDef.Query, reportBaseRef);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    continue;
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaGanttConnection con = CreateConnection(anObject, ds, i, conDef, itemsByRef);
                    if (con != null)
                        con.Color = conDef.Color;
                }
            }

            GanttReportConnectionQuery conQuery = reportDef.ConnectionQuery;
            if (conQuery != null)
            {
                AlfaDataSet ds = ExecuteReportQuery(conQuery.Query, reportBaseRef);
                for (int i = 0; ds != null && i < ds.Count; i++)
                {
                    AlfaGanttConnection con = CreateConnection(anObject, ds, i, conQuery, itemsByRef);
                    if (con == null)
                        continue;
                    Color color = GetColumnColor(ds, i, conQuery.ColorColumn);
                    if (!color.IsEmpty)
                        con.Color = color;
                    if (HasColumn(ds, conQuery.LineStyleColumn)
                        && Enum.TryParse(ds.GetString(i, conQuery.LineStyleColumn), true, out System.Drawing.Drawing2D.DashStyle lineStyle))
                        con.LineStyle = lineStyle;
                }
            }
        }

        private AlfaGanttConnection CreateConnection(AlfaPresentationGanttDiagram anObject, AlfaDataSet ds, int i, GanttReportConnectionBase aDef,
            Dictionary<AlfaReference, AlfaGanttItem> itemsByRef)
        {
            if (!HasColumn(ds, aDef.From) || !HasColumn(ds, aDef.To))
                return null;
            AlfaReference fromRef = ds.GetReference(i, aDef.From);
            AlfaReference toRef = ds.GetReference(i, aDef.To);
            if (AlfaReference.IsNullOrEmpty(fromRef) || AlfaReference.IsNullOrEmpty(toRef))
                return null;
            if (!itemsByRef.TryGetValue(fromRef, out AlfaGanttItem fromItem) || !itemsByRef.TryGetValue(toRef, out AlfaGanttItem toItem))
                return null;

            AlfaGanttConnection con = anObject.GanttDiagram.CreateConnection(fromItem, toItem);
            con.RefImage = ds.GetRefImage(i, " ");
            if (HasColumn(ds, aDef.Date))
            {
                DateTime date = ds.GetDate(i, aDef.Date);
                if (date != DateTime.MinValue)
                {
                    con.FromDate = date;
                    con.ToDate = date;
                }
            }
            return con;
        }

        /// <summary>
        /// The project milestones (of the milestone templates) on the rows that show a project.
        /// </summary>
        protected void CreateProjectMilestones(AlfaPresentationGanttDiagram anObject)
        {
            if (anObject.GanttDiagram == null)
                return;

            MilestoneManager msMngr = new MilestoneManager(Cntx);
            msMngr.ReadXml();
            AlfaGanttDiagramRowArray rows = anObject.GanttDiagram.AllRows;
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaGanttDiagramRow row = rows[i];
                if (row.RefImage == null || AlfaReference.IsNullOrEmpty(row.RefImage.Reference))
                    continue;
                if (Cntx.GetClassName(row.RefImage.Reference) == "Project")
                    msMngr.CreateAllMilestoneItemsForObject(row, row.RefImage.Reference, msTemplates, ahmsTemplates);
            }
        }

        /// <summary>
        /// Colours rows, bars and connections by the colour rules of the definition.
        /// </summary>
        protected void ApplyColorRules(AlfaPresentationGanttDiagram anObject)
        {
            if (anObject.GanttDiagram == null || reportDef.ColorRules.Count == 0)
                return;
            GanttReportColorRuleManager crm = new GanttReportColorRuleManager(Cntx, this, anObject.GanttDiagram);
            crm.InitRules(reportDef.ColorRules);
            crm.ApplyRules(null);
        }

        protected void CreateEnterpriseMilestones(AlfaPresentationGanttDiagram anObject)
        {
            milestoneIcons = MilestoneManager.CreateGanttEnterpriseMilestones(Cntx, anObject);
        }

        /// <summary>
        /// Fits the time range to the rows, then applies the start and end year of the definition
        /// (years from now when it is based on the current date; -1 leaves the side as it is). A
        /// range under 10 days is widened to 12 months.
        /// </summary>
        protected void AdjustDiagramBeginEnd(AlfaPresentationGanttDiagram anObject)
        {
            AlfaGanttDiagram diagram = anObject.GanttDiagram;
            if (diagram == null)
                return;

            AlfaGanttDiagramHelper.AdjustLayout(diagram);
            if (reportDef != null)
            {
                // Based on the current date, the years count back and forward from this year.
                int thisYear = DateTime.Today.Year;
                int startYear = reportDef.TodayBased ? thisYear - Math.Max(reportDef.StartYear, 0) : reportDef.StartYear;
                int endYear = reportDef.TodayBased ? thisYear + Math.Max(reportDef.EndYear, 0) : reportDef.EndYear;
                if ((reportDef.TodayBased || reportDef.StartYear > 0) && startYear > 0)
                    diagram.Begin = new DateTime(startYear, 1, 1);
                if ((reportDef.TodayBased || reportDef.EndYear > 0) && endYear > 0)
                    diagram.End = new DateTime(endYear, 12, 31);
            }

            if (diagram.End.Subtract(diagram.Begin).Days < 10)
                diagram.End = diagram.Begin.AddMonths(12);
        }

        /// <summary>
        /// The class lifecycle, cached per class id for the legend; null when the class has none.
        /// </summary>
        protected ObjectLifeCycle GetLifeCycleDef(int aClassID)
        {
            ObjectLifeCycle cycle = (ObjectLifeCycle)statusColorHash[aClassID];
            if (cycle != null)
                return cycle;
            string sClassName = Cntx.GetClassName(aClassID);
            if (string.IsNullOrEmpty(sClassName))
                return null;

            cycle = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, sClassName);
            if (cycle == null)
                return null;
            statusColorHash.Add(aClassID, cycle);
            return cycle;
        }

        /// <summary>
        /// The legend: the lifecycle phases of the classes shown, the connections, the custom
        /// milestones placed, the applied colour filters, the project and the enterprise
        /// milestones. None (null) when there is nothing to show.
        /// </summary>
        protected virtual AlfaPOLegend CreateGanttLegend(AlfaPresentationObject anObject)
        {
            // The legend is created with its first group.
            AlfaPOLegend aLegend = null;
            Func<AlfaPOLegend> legend = () => aLegend ??= anObject.CreateLegend();

            Hashtable shownCycles = new Hashtable();
            foreach (DictionaryEntry entry in statusColorHash)
            {
                ObjectLifeCycle cycle = (ObjectLifeCycle)entry.Value;
                string sClassName = Tr.TranslateMM(Cntx.GetClassCaption((int)entry.Key));
                AlfaStrArray names = (AlfaStrArray)shownCycles[cycle];
                if (names == null)
                {
                    names = new AlfaStrArray();
                    shownCycles[cycle] = names;
                }
                names.Add(sClassName);
            }
            foreach (DictionaryEntry entry in shownCycles)
            {
                ObjectLifeCycle cycle = (ObjectLifeCycle)entry.Key;
                AlfaPOLegendGroup g = legend().CreateGroup(((AlfaStrArray)entry.Value).ToString(", ") + " " + SolTr.Translate("Lifecycle"));
                g.Layout = AlfaPOLegendLayoutType.Vertical;
                g.ColumnCount = 6;
                for (int k = 0; k < cycle.Phases.Count; k++)
                {
                    AlfaPOLegendItem item = g.CreateRectangle(cycle.Phases[k].NameTr, cycle.Phases[k].Color);
                    if (!string.IsNullOrEmpty(cycle.Phases[k].Hint))
                        item.Hint = Tr.TranslateMM(cycle.Phases[k].Hint);
                }
            }

            if (reportDef != null && reportDef.Connections.Count > 0)
            {
                Dictionary<string, AlfaPOLegendGroup> groups = new Dictionary<string, AlfaPOLegendGroup>();
                for (int i = 0; i < reportDef.Connections.Count; i++)
                {
                    GanttReportConnection con = (GanttReportConnection)reportDef.Connections[i];
                    if (string.IsNullOrEmpty(con.LegendItemName))
                        continue;
                    string groupName = string.IsNullOrEmpty(con.LegendGroupName) ? SolTr.Translate("Connections") : Tr.TranslateMM(con.LegendGroupName);
                    if (!groups.TryGetValue(groupName, out AlfaPOLegendGroup g))
                    {
                        g = legend().CreateGroup(groupName);
                        g.Layout = AlfaPOLegendLayoutType.Vertical;
                        g.ColumnCount = 6;
                        groups.Add(groupName, g);
                    }
                    g.CreateRectangle(Tr.TranslateMM(con.LegendItemName), con.Color);
                }
            }

            if (usedCustomMilestoneHash.Count > 0)
            {
                Hashtable shown = new Hashtable();
                AlfaPOLegendGroup g = null;
                foreach (AlfaGanttItemArray list in usedCustomMilestoneHash.Values)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        AlfaGanttItem ms = list[i];
                        if (string.IsNullOrEmpty(ms.LegendText) || shown.ContainsKey(ms.LegendText))
                            continue;
                        shown[ms.LegendText] = ms;
                        if (g == null)
                        {
                            g = legend().CreateGroup(SolTr.Translate("Milestones"));
                            g.Layout = AlfaPOLegendLayoutType.Vertical;
                            g.ColumnCount = 6;
                        }
                        if (string.IsNullOrEmpty(ms.Icon))
                            g.CreateRectangleWithCaption(ms.LegendText, "", ms.BackColor, ms.ForeColor, ms.Shape);
                        else
                            g.CreateIcon(ms.Icon, AlfaIconType.Small, ms.LegendText);
                    }
                }
            }

            if (appliedFilterHash.Count > 0)
            {
                AlfaPOLegendGroup g = null;
                foreach (AlfaDsFilter filter in appliedFilterHash.Values)
                {
                    if (string.IsNullOrEmpty(filter.LegendText) || filter.BgColor.IsEmpty)
                        continue;
                    if (g == null)
                    {
                        g = legend().CreateGroup(SolTr.Translate("Color scheme"));
                        g.Layout = AlfaPOLegendLayoutType.Vertical;
                        g.ColumnCount = 6;
                    }
                    g.CreateRectangle(Tr.TranslateMM(filter.LegendText), filter.BgColor);
                }
            }

            if (msTemplates.Count > 0 || ahmsTemplates.Count > 0)
                MilestoneManager.CreateProjectMilestoneLegendGroups(legend(), msTemplates, ahmsTemplates);
            if (milestoneIcons.Count > 0)
                MilestoneManager.CreateGanttMilestoneLegendGroup(legend(), milestoneIcons);
            return aLegend;
        }
    }
}
