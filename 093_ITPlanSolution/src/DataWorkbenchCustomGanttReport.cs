/*
 * Builds a Gantt diagram from a data workbench's current perspective. OnGetGanttData creates the
 * report definition from the perspective's stored XML on first use, sets up the diagram and calls
 * FillGantt. FillGantt runs each report item's query against the workbench's main references,
 * converts reference columns to ref images, hides columns the designer leaves out, and hands the
 * data set to the base class's tree or flat row builders. OnGetGanttData then rebuilds each row's
 * bars from start and end dates kept in ganttDataSet, which FillGantt assigns, so FillGantt must
 * run first. GetShowColumns and CreateExtensionDataSet decide which data set columns appear beside
 * the bars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.DataWorkbench;
using PrideRen.Model;

namespace ITPlanSolution
{
    /// <summary>
    /// Gantt report bound to a data workbench. The parameterless constructor leaves _workbench
    /// unset, and OnGetGanttData, GetShowColumns and FillGantt all read it, so those paths need the
    /// two-argument constructor.
    /// </summary>
    public class DataWorkbenchCustomGanttReport : CustomGanttReport
    {
        /// <summary>
        /// Category added to each row whose bars were rebuilt from lifecycle phases in
        /// OnGetGanttData.
        /// </summary>
        public static string HasLifecycleCateogry = "HasLifecycle";
        //#56189 - new color is chosen
        public static string DEFAULT_HTML_COLOR_DWGANTT = "#AB82D9";
        /// <summary>
        /// Supplies the current perspective, the workbench class, the visible column names, the
        /// main references, the refs key and the edit manager that this report relies on.
        /// </summary>
        AlfaDataWorkbench _workbench;
        /// <summary>
        /// Copy of the query result, taken in FillGantt before the start and end columns are
        /// hidden, so OnGetGanttData can still read both dates for each reference.
        /// </summary>
        AlfaDataSet ganttDataSet;

        public DataWorkbenchCustomGanttReport()
            : base() { }

        public DataWorkbenchCustomGanttReport(AlfaDataWorkbench wb, IAlfaContext cntx)
        {
            _workbench = wb;
            SetContext(cntx);
        }

        /// <summary>
        /// Always returns "FY". It also returns the report caption when the view has a graphic
        /// control definition with non-empty XML and that XML gives a caption with content.
        /// </summary>
        public override AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray aStrArray = new AlfaStrArray();
            //Add the keywords
            aStrArray.Add("FY");
            // If there is no control definition or its XML is empty, only the keyword is returned.
            AlfaControlDef localControlDef = GetGraphicControlDef(aReport.ViewDef);
            if (localControlDef == null || localControlDef.XmlDef.IsEmptyOrNull())
                return aStrArray;

            GanttReportDef localReportDef = new GanttReportDef();
            localReportDef.ReadXml(localControlDef.XmlDef);
            if (localReportDef.Caption.HasContent())
                aStrArray.Add(localReportDef.Caption);

            return aStrArray;
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                // When the base class's execute flag is off, the method returns before any diagram
                // is built.
                if (!bExecute)
                    return;
                // The base reference starts as the view's base artifact selector and is replaced
                // by the master reference whenever that one is non-empty.
                AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference masterReference = anObject.MasterReference;
                if (!masterReference.IsEmpty)
                    baseRef = masterReference;

                // Cast with "as", so a perspective of another definition type gives null here.
                DataWorkbenchGanttReportDef Perspective = _workbench.CurrentPerspective as DataWorkbenchGanttReportDef;
                // The definition is built only once per instance. Later calls reuse it, keep the
                // same calendar step and do not clear the runtime settings again.
                if (reportDef == null)
                {
                    GanttDataWorkbenchReportDef wfReport = new GanttDataWorkbenchReportDef(Cntx, _workbench, true);
                    if (!string.IsNullOrEmpty(Perspective.ReportDef))
                        wfReport.ReadXml(Perspective.ReportDef);
                    reportDef = wfReport;
                    // A calendar step in the view context takes precedence over the one stored in
                    // the report definition.
                    string step = anObject.View.GetCntxStrValue(":CALENDAR_STEP");
                    if (!string.IsNullOrEmpty(step))
                        calendarStep = step;
                    else
                        calendarStep = reportDef.CalendarStep;
                    IsDataWorkBench = true;

                    anObject.RunTimeSettings.Clear();
                }

                EnableButtons(anObject);
                // The diagram must exist before FillGantt, which sets GanttStyle on
                // anObject.GanttDiagram for flat data sets.
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, Tr.TranslateMM(reportDef.Caption), calendarStep, reportDef.GanttStyle);
                anObject.GanttDiagram.DW = _workbench;
                anObject.GanttDiagram.CaptionWidth = reportDef.CaptionWidth;
                FillGantt(anObject, baseRef);

                // A MaxDataSetWidth of -1 or below leaves the data set width unchanged.
                if (anObject.DataSet != null && reportDef.MaxDataSetWidth > -1)
                    anObject.ChangeDataSetWidth(reportDef.MaxDataSetWidth);

                ObjectClassColors ctcl = new ObjectClassColors(Cntx);
                AlfaRefArray refs = new AlfaRefArray();
                // Maps each reference to the first diagram row that shows it. With two rows for
                // the same reference, only the first row is rebuilt below.
                Dictionary<AlfaReference, AlfaGanttDiagramRow> Items = new Dictionary<AlfaReference, AlfaGanttDiagramRow>();
                foreach (AlfaGanttDiagramRow row in anObject.GanttDiagram.AllRows)
                {
                    AlfaRefImage img = row.RefImage;
                    if (img != null && !AlfaReference.IsNullOrEmpty(img.Reference) && !Items.ContainsKey(img.Reference))
                    {
                        Items.Add(img.Reference, row);
                        refs.Add(img.Reference);
                    }
                }
                anObject.GanttDiagram.HasLifeCycle = false;
                // One call fetches lifecycle data for every collected reference. HasLifeCycle is
                // true whenever a hash comes back, even if it is empty.
                Hashtable ht = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refs);
                anObject.GanttDiagram.HasLifeCycle = (ht != null);
                // The toolbar is shown only when the view's hosting content area item type has its
                // default value.
                anObject.GanttDiagram.bShowToolbar = anObject.View.HostingContentAreaItemType == default(AlfaView.HostingContentAreaItemTypes);
                // Each collected reference has its row's bar items replaced. The lifecycle
                // definition of the reference's class decides whether phase bars or a single
                // default bar are drawn.
                for (int i = 0; i < refs.Count; i++)
                {
                    AlfaReference reference = refs[i];
                    AlfaGanttDiagramRow row;
                    if (Items.TryGetValue(reference, out row))
                    {
                        ObjectLifeCycle lcycleDef = GetLifeCycleDef(reference.ClassId);
                        if (lcycleDef != null)
                        {
                            try
                            {
                                // The stereotype is taken from the first data set row for the
                                // reference, and -1 means no row was found.
                                int stereo = -1;
                                List<AlfaDataSetRow> rows = ganttDataSet.FindRowsByReference(reference);
                                if (rows != null && rows.Count > 0)
                                    stereo = rows[0].Stereotype;

                                if (stereo != -1)
                                    Cntx.ModelSource.GetClassAndStereotypeName(reference, stereo);
                                else
                                    Cntx.ModelSource.GetClassAndStereotypeName(reference);

                                string colName;
                                DateTime startDate = new DateTime();
                                DateTime endDate = new DateTime();
                                // Dates are read from the first data set row for the reference.
                                int dsRow = rows.Count > 0 ? ganttDataSet.Rows.IndexOf(reference) : i;
                                // Takes the first visible column of the configured start property.
                                // If there is none, it falls back to the "<Class>.StartDate"
                                // column of the workbench class.
                                colName = _workbench.GetFirstVisiblePropertyColName(((GanttDataWorkbenchReportDef)ReportDef).StartDateProperty);
                                if (colName != null)
                                    startDate = ganttDataSet.GetDate(dsRow, colName);
                                else
                                    startDate = ganttDataSet.GetDate(dsRow, _workbench.GetClass().Name + ".StartDate"); //it's the default name of the start date property
                                colName = _workbench.GetFirstVisiblePropertyColName(((GanttDataWorkbenchReportDef)ReportDef).EndDateProperty);
                                if (colName != null)
                                    endDate = ganttDataSet.GetDate(dsRow, colName);
                                else
                                    endDate = ganttDataSet.GetDate(dsRow, _workbench.GetClass().Name + ".EndDate"); //it's the default name of the end date property

                                // Items are cleared before the lifecycle helper refills the row,
                                // and the phase display follows the perspective's
                                // ShowPhaseLifeCycle setting.
                                row.Items.Clear();
                                ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, reference, startDate, endDate, ht, Perspective.ShowPhaseLifeCycle);
                                row.Categories.Add(HasLifecycleCateogry);
                            }
                            catch (Exception e_)
                            {
                                // A failure on one row is logged and the loop moves on. If
                                // FillGanttRow threw after the clear, that row is left with no
                                // items.
                                LogHelper.WriteDebug(LogSubjects.Application, e_.Message, e_);
                            }
                        }
                        else
                        {
                            // Rows without a lifecycle definition read dates only from the
                            // configured columns, with no default-name fallback. A missing column
                            // leaves the date at new DateTime().
                            int stereo = -1;
                            List<AlfaDataSetRow> rows = ganttDataSet.FindRowsByReference(reference);
                            if (rows != null && rows.Count > 0)
                                stereo = rows[0].Stereotype;

                            if (stereo != -1)
                                Cntx.ModelSource.GetClassAndStereotypeName(reference, stereo);
                            else
                                Cntx.ModelSource.GetClassAndStereotypeName(reference);

                            string colName;
                            DateTime startDate = new DateTime();
                            DateTime endDate = new DateTime();
                            int dsRow = rows.Count > 0 ? ganttDataSet.Rows.IndexOf(reference) : i;
                            colName = _workbench.GetFirstVisiblePropertyColName(((GanttDataWorkbenchReportDef)ReportDef).StartDateProperty);
                            if (!string.IsNullOrEmpty(colName))
                                startDate = ganttDataSet.GetDate(dsRow, colName);
                            colName = _workbench.GetFirstVisiblePropertyColName(((GanttDataWorkbenchReportDef)ReportDef).EndDateProperty);
                            if (!string.IsNullOrEmpty(colName))
                                endDate = ganttDataSet.GetDate(dsRow, colName);

                            // The color is chosen before the items are cleared. The row color is
                            // used if set, otherwise the first existing item's color, otherwise
                            // Transparent. Example: an empty row color with one red item gives
                            // red.
                            Color barColor = row.Color.IsEmpty ? (row.Items.Count > 0 ? row.Items.FirstOrDefault().Color : Color.Transparent) : row.Color;

                            row.Items.Clear();
                            // new DateTime() equals DateTime.MinValue, so a row with neither date
                            // found keeps no bars at all.
                            if (startDate != DateTime.MinValue || endDate != DateTime.MinValue)
                                ObjectLifeCycleManagerHelper.FillGanttDefaultRow(Cntx, row, startDate, endDate, barColor);
                        }
                    }
                }

                // Milestones, the begin and end adjustment and the legend are added only after
                // every row has been rebuilt, so they see the final bars.
                CreateCustomMilestones(anObject);
                AdjustDiagramBeginEnd(anObject);

                if (reportDef.ShowMilestones)
                    CreateEnterpriseMilestones(anObject);

                CreateGanttLegend(anObject);
                // The definition, including any changes made during this build, is serialized back
                // to the perspective. A new report instance reads it on its first build.
                Perspective.ReportDef = QuanoLix.XmlSerializableUtils.WriteXmlContent(reportDef);
            }
            catch (Exception e)
            {
                // Any failure disposes and drops the partly built diagram and hands the exception
                // to the caption bar instead of rethrowing it.
                if (anObject.GanttDiagram != null)
                {
                    anObject.GanttDiagram.Dispose();
                    anObject.GanttDiagram = null;
                }
                anObject.CaptionBarException = e;
            }
            finally
            {
                // The first item's query is always cleared, even after an error, when reportDef
                // was set.
                if (reportDef != null && reportDef.Items.Count > 0)
                {
                    // Cast with "as", so a first item of another type is left as it is.
                    GanttReportItem wfreitem = reportDef.Items[0] as GanttReportItem;
                    if (wfreitem != null)
                        wfreitem.Query = string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the data set columns to show beside the bars and reports the start and end date
        /// column names through the ref parameters. Date columns the designer leaves out, color
        /// columns and temporary helper columns are removed.
        /// </summary>
        protected override AlfaStrArray GetShowColumns(AlfaDataSet ds, ref string aStartProp, ref string anEndProp)
        {
            GanttDataWorkbenchReportDef reportDefDW = reportDef as GanttDataWorkbenchReportDef;

            string clsName = "";
            AlfaClass cls = _workbench.GetClass();
            if (cls != null)
                clsName = cls.Name;

            // An empty start property falls back to "<Class>.<default start name>". Otherwise the
            // workbench's first visible column for the property is used, which can be null.
            string startDate = reportDefDW.StartDateProperty;
            if (string.IsNullOrEmpty(startDate))
                startDate = clsName + "." + GanttDataWorkbenchReportDef.defaultStartDateProp;
            else
                startDate = _workbench.GetFirstVisiblePropertyColName(reportDefDW.StartDateProperty);

            string endDate = reportDefDW.EndDateProperty;
            if (string.IsNullOrEmpty(endDate))
                endDate = clsName + "." + GanttDataWorkbenchReportDef.defaultEndDateProp;
            else
                endDate = _workbench.GetFirstVisiblePropertyColName(reportDefDW.EndDateProperty);

            // Despite the names, true means the property is set but not listed in the designer's
            // properties, and the matching column is removed from the shown list.
            bool isStartDatePropertyVisible = (!string.IsNullOrEmpty(reportDefDW.StartDateProperty) && reportDefDW.DataSetPropertiesDesigner.Contains(reportDefDW.StartDateProperty) == false);
            bool isEndDatePropertyVisible = (!string.IsNullOrEmpty(reportDefDW.EndDateProperty) && (reportDefDW.DataSetPropertiesDesigner.Contains(reportDefDW.EndDateProperty) == false));

            AlfaStrArray aShowColumns = new AlfaStrArray(ds.Columns);
            // Walks backwards so that RemoveAt does not shift the indices still to be visited.
            for (int k = aShowColumns.Count - 1; k >= 0; k--)
            {
                string colName = aShowColumns[k];
                if (string.IsNullOrWhiteSpace(colName))
                    continue;

                string shortColName = colName;
                if (shortColName.Equals(startDate))
                {
                    aStartProp = colName;
                    if (isStartDatePropertyVisible)
                        aShowColumns.RemoveAt(k);
                    // When start and end resolve to the same column, both outputs get that column,
                    // and only the start rule decides whether it is removed.
                    if (shortColName.Equals(endDate))
                        anEndProp = colName;
                }
                else if (shortColName.Equals(endDate))
                {
                    anEndProp = colName;
                    if (isEndDatePropertyVisible)
                        aShowColumns.RemoveAt(k);
                }
                else if (IsColorColumn(colName, reportDef.HeaderBackColorColumn) || IsColorColumn(colName, reportDef.HeaderTextColorColumn) || IsColorColumn(colName, reportDef.BarBackColorColumn) || IsColorColumn(colName, reportDef.BarTextColorColumn))
                    aShowColumns.RemoveAt(k);
                else if (shortColName.StartsWith("TmpGA") && shortColName.EndsWith(".RefStr"))
                    aShowColumns.RemoveAt(k);  // Caso GANTT + TMAX
            }
            // Detailed style keeps only the first remaining column. Example: [Name, Owner, Status]
            // becomes [Name].
            if (this.GanttStyle == AlfaGanttStyle.DetailedGantt && aShowColumns.Count > 0)
            {
                AlfaStrArray xaColumns = new AlfaStrArray();
                xaColumns.Add(aShowColumns[0]);
                aShowColumns = xaColumns;
            }
            return aShowColumns;
        }

        /// <summary>
        /// Builds dsExtension from the shown columns, skipping the first shown column, and copies
        /// each column's info and applied filters. The result is assigned to the diagram through
        /// reportObject, so this must run after FillGantt has set reportObject.
        /// </summary>
        protected override void CreateExtensionDataSet(AlfaDataSet ds)
        {
            string startProperty = "";
            string endProperty = "";

            AlfaStrArray aShowColumns = GetShowColumns(ds, ref startProperty, ref endProperty);
            // With no shown columns, dsExtension keeps the value it had, which FillGantt resets to
            // null.
            if (aShowColumns.Count > 0)
            {
                dsExtension = Cntx.CreateDataSet();
                AlfaDataSetInfo colsInfo = new AlfaDataSetInfo();
                dsExtension.Info = colsInfo;

                for (int j = 1; j < aShowColumns.Count; j++)
                {
                    string colName = aShowColumns[j];
                    // The name comes from ds.Columns, so it is found in ds, and its value type is
                    // carried over to the new column.
                    int idx = ds.GetColIndex(colName);
                    AlfaValueType type = ds.ValueTypes[idx];
                    dsExtension.AddColumn(colName, type, false);
                    int colIdx = dsExtension.Columns.Count - 1;
                    // Default header and size 10 apply only when the source data set has no column
                    // info to copy.
                    int aSize = 10;
                    string aHeader = colName;

                    //saving the column information
                    AlfaDataSetColInfo resultColInfo = null;
                    if (ds.Info != null)
                        resultColInfo = ds.Info.GetColInfo(idx);
                    AlfaDataSetColInfo aColInfo = colsInfo.CreateColInfo(aHeader, colIdx, aSize);
                    if (resultColInfo != null)
                    {
                        aColInfo.Copy(resultColInfo, true);
                        // Copy brings the source column's index, so it is reset to the column's
                        // position in dsExtension.
                        aColInfo.ColIndex = colIdx; //so the correct type column is stored!!
                        //Set the filters for the appliedFilterHash
                        for (int i = 0; i < aColInfo.Filters.Count; i++)
                        {
                            AlfaDsFilter filter = aColInfo.Filters[i];
                            if (filter.IsApplied)
                            {
                                // Applied filters are keyed by their instruction text, so a later
                                // column with the same text overwrites the earlier entry.
                                string text = filter.GetInstructionText();
                                appliedFilterHash[text] = filter;
                            }
                        }
                    }
                }

                // Without a diagram the extension is built but not attached.
                if (reportObject.GanttDiagram != null)
                    reportObject.DataSet = dsExtension;
            }
        }

        /// <summary>
        /// Replaces reference values in calculated, reference-typed columns with ref images and
        /// marks those columns as RefImage. The first pass collects the matching visible properties
        /// whose "Class.Name" column exists, and the second pass converts them.
        /// </summary>
        public static void AdaptCalculatedPropsReferenceColumns(AlfaModelSource ms, AlfaDataWorkbench dwb, AlfaDataSet ds)
        {
            AlfaQueryPropArray Props = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(ms, dwb);
            AlfaQueryPropArray PropsToProc = new AlfaQueryPropArray();
            // With a null Props, "i < Props?.Count" compares against null, which is false, so the
            // loop is skipped.
            for (int i = 0; i < Props?.Count; i++)
            {
                AlfaQueryProperty prop = Props[i];
                if (prop.IsProperty)
                {
                    AlfaProperty ct = prop.GetProperty(ms);
                    if (ct != null && ct.IsCalculated && ct.Type == AlfaValueType.Reference && ds.Columns.Contains(prop.ClassName + "." + prop.Name))
                        PropsToProc.Add(prop);
                }
            }
            for (int i = 0; i < PropsToProc.Count; i++)
            {
                string svalue = PropsToProc[i].ClassName + "." + PropsToProc[i].Name;
                // Looks the property up again in the collected list, and that list's first match
                // for the class and name is used.
                AlfaQueryProperty prop = PropsToProc?.FindByClassAliasAndName(PropsToProc[i].ClassName, PropsToProc[i].Name);
                if (prop != null && prop.IsProperty)
                {
                    AlfaProperty ct = prop.GetProperty(ms);
                    if (ct != null && ct.IsCalculated)
                    {
                        int colIdx = ds.GetColIndex(svalue);
                        if (colIdx >= 0)
                        {
                            //To assure the instances are loaded
                            AlfaRefArray refs = ds.GetColumnRefArray(colIdx);
                            ms.GetInstances(new AlfaInstRefArray(refs));

                            for (int j = 0; j < ds.Count; j++)
                            {
                                // Cells that do not hold a reference value keep their existing
                                // value.
                                AlfaRefValue val = ds.GetValue(j, svalue) as AlfaRefValue;
                                if (val != null)
                                {
                                    AlfaRefImage Img = ms.GetRefImage(val.Datum);
                                    ds[j].Values[colIdx] = new AlfaRefImageValue(Img);
                                }
                            }
                            // The subtype is changed only after every row has been converted.
                            ds.SetColDateSubType(svalue, AlfaValueType.RefImage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns role-type and RefC columns into arrays of ref images. Any exception is logged and
        /// not rethrown, so a failure leaves the data set partly converted.
        /// </summary>
        private void AdaptRefArrayColums(AlfaDataSet ds)
        {
            try
            {
                // Called first, with an empty string argument.
                _workbench.GetRefArrayProps(ds, "");
                for (int j = 0; j < ds.Columns.Count; j++)
                {
                    string colName = ds.Columns[j];
                    // Only two-part column names are handled. Example: "Project.Owners" is split
                    // into alias and name, while "A.B.C" gives three parts and is skipped.
                    AlfaStrArray parts = new AlfaStrArray(colName, ".");
                    if (parts.Count == 2)
                    {
                        // The visible-property list is fetched again for each column before the
                        // alias and name lookup.
                        AlfaQueryProperty queryProp = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, _workbench)?.FindByClassAliasAndName(parts[0], parts[1]);
                        // Role-type columns keep their references in each cell's Tag as a list of
                        // ref images. Distinct references from every row are gathered so instances
                        // can be loaded in one call.
                        if (queryProp != null && queryProp.Type == "RoleType")
                        {
                            List<AlfaReference> refs = new List<AlfaReference>();
                            for (int i = 0; i < ds.Count; i++)
                            {
                                AlfaDataSetCellInfo dscCell = ds.GetCellInfo(i, j);
                                if (dscCell != null && dscCell.Tag != null)
                                {
                                    List<AlfaRefImage> refvals = dscCell.Tag as List<AlfaRefImage>;
                                    if (refvals != null)
                                    {
                                        for (int k = 0; k < refvals.Count; k++)
                                        {
                                            if (!refs.Contains(refvals[k]))
                                                refs.Add(refvals[k]);
                                        }
                                    }
                                }
                            }
                            // Columns whose cells carry no references keep their type and values.
                            if (refs.Count > 0)
                            {
                                //Include instances
                                ds.SetColRefImageArraySubType(colName);
                                AlfaRefArray Refs = new AlfaRefArray(refs);
                                Cntx.ModelSource.GetInstances(new AlfaInstRefArray(Refs));
                                for (int i = 0; i < ds.Count; i++)
                                {
                                    AlfaDataSetCellInfo dscCell = ds.GetCellInfo(i, j);
                                    if (dscCell != null && dscCell.Tag != null)
                                    {
                                        List<AlfaRefImage> refvals = dscCell.Tag as List<AlfaRefImage>;
                                        if (refvals != null)
                                        {
                                            // References whose ref image cannot be resolved are
                                            // dropped from the cell's array.
                                            AlfaRefImageArray imgarray = new AlfaRefImageArray();
                                            for (int k = 0; k < refvals.Count; k++)
                                            {
                                                AlfaRefImage p = Cntx.ModelSource.GetRefImage(refvals[k]);
                                                if (p != null)
                                                    imgarray.Add(p);
                                            }
                                            ds[i].Values[j] = new AlfaRefImageArrayValue(imgarray);
                                        }
                                    }
                                }
                            }
                        }
                        else if (queryProp != null && queryProp.IsProperty && ds.GetColumnType(j) == AlfaValueType.ReferenceArray)
                        {
                            ds.SetColRefImageArraySubType(colName);
                            AlfaRefArray Refs = ds.GetColumnRefArray(colName);
                            Refs = new AlfaRefArray(new List<AlfaReference>(Refs).Distinct().ToList());
                            Cntx.ModelSource.GetInstances(new AlfaInstRefArray(Refs));

                            //load model instances and model props for all classes of the instances
                            _workbench.EditManager.LoadClassFullnameHash(Refs);
                            //Load the image properties for the instances
                            _workbench.EditManager.LoadImagePropertiesHash(Refs, ds);

                            for (int rowIdx = 0; rowIdx < ds.Count; rowIdx++)
                            {
                                AlfaRefCValue val = ds[rowIdx].Values[j] as AlfaRefCValue;
                                // Undefined cells are left as they are.
                                if (val != null && val.Defined())
                                {
                                    AlfaRefImageArray refImgs = new AlfaRefImageArray();
                                    for (int i = 0; i < val.Datum.Count; i++)
                                    {
                                        // Could be refimagearray
                                        AlfaRefImage display = _workbench.EditManager.GetRefImageValueFromHash(val.Datum[i]);
                                        if (display != null)
                                            refImgs.Add(display);
                                    }
                                    ds[rowIdx].Values[j] = new AlfaRefImageArrayValue(refImgs);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }
        }

        /// <summary>
        /// Resets the per-run state (extension, milestone hashes, templates) and creates the
        /// executor. It then runs each item's query, converts and copies the result into
        /// ganttDataSet, and builds rows, connections and project milestones.
        /// </summary>
        protected override void FillGantt(AlfaPresentationGanttDiagram anObject, AlfaReference aBaseRef)
        {
            GanttDataWorkbenchReportDef reportDefDW = reportDef as GanttDataWorkbenchReportDef;

            dsExtension = null;
            reportObject = anObject;
            reportExecutor = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject));
            reportExecutor.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
            reportParams = new AlfaNameValueCollection();
            reportBaseRef = aBaseRef;
            customMilestoneHash.Clear();
            usedCustomMilestoneHash.Clear();
            msTemplates.Clear();
            ahmsTemplates.Clear();
            isdataworkbench = true;
            for (int calendarIdx = 0; calendarIdx < reportDef.Items.Count; calendarIdx++)
            {
                // In current version, we suppose we have only one item that contains the needed information
                GanttReportItem item = (GanttReportItem)reportDef.Items[calendarIdx];
                // Items with an empty query add no rows, but connections and project milestones
                // below are still processed for them.
                string sql = item.ItemsQuery.Trim();
                if (!string.IsNullOrEmpty(sql))
                {
                    // Fill Parameters
                    sql = SetQueryParams(sql, reportParams);
                    AlfaDataSet ds = null;

                    //Execute the query

                    // Ticket 76237 Aumentar el número maximo de elementos en la operador IN (operando1, operando2,...) si dwb.MainRefs > de MaxNumberElementsInInExpression
                    int MaxNumberElementsInInExpression = Cntx.ModelSource.DB.MaxNumberElementsInInExpression;
                    // Two query paths. Above the database's IN-list limit, with a refs key
                    // present, the main references are passed as a subquery over the stored refs
                    // table. Otherwise the query gets an IN expression listing the main references
                    // directly.
                    if (_workbench.MainRefs.Count > MaxNumberElementsInInExpression && !string.IsNullOrEmpty(_workbench.RefsKey))
                    {
                        //Include the key in the parameters, because _PARENT_BASE selector is needed to get the perform information for an event
                        NameValueCollection queryParams = new NameValueCollection();
                        // Single quotes in the key are doubled to fit inside the quoted literal.
                        // Example: a key O'X becomes 'O''X'.
                        string extraTokens = $"SELECT REFSTR FROM {DataWorkbenchDef.MAIN_TABLE_REFS} WHERE A_KEY = '{_workbench.RefsKey.Replace("'", "''")}'";
                        queryParams.Add(DataWorkbenchDef.PARAM_IN_DWB_REFS, extraTokens);
                        ds = reportExecutor.ExecuteQuery(sql, "", aBaseRef, AlfaReference.Empty, queryParams);
                    }
                    else
                    {
                        NameValueCollection queryParams = new NameValueCollection();
                        // The base reference is substituted into the SQL first. The parsed query
                        // then receives a fresh parameter collection that carries only the IN
                        // expression over the main references.
                        sql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sql, new AlfaRefArray() { aBaseRef }, AlfaReference.Empty, queryParams, false);
                        AlfaSqlQuery query = AlfaSqlParser.GetParser(sql, Cntx.ModelSource).CreateQuery(sql);
                        query.ShouldSplitInOperatorExpression = ExtendedDataSetHelper.ShouldConvertInExpression;

                        queryParams = new NameValueCollection();
                        ExtendedDataSetHelper.SetNonConvertableInExpressionParameter(queryParams, Cntx.ModelSource.DB.GetInExpressionForAlfaReferenceList(_workbench.MainRefs));
                        query.SetParameters(queryParams, false);

                        query.ForWorkBench = true;
                        query.ForWorkBenchKanban = true;

                        ds = Cntx.ModelSource.GetDataSet(query);
                    }
                    // Hides the column info of properties the designer does not list. The start
                    // and end properties are skipped here and handled after the copy below.
                    AlfaClass clWb = reportDefDW.DW.GetClass();
                    if (clWb != null)
                    {
                        try
                        {
                            for (int i = ds.Columns.Count - 1; i >= 0; i--)
                            {
                                // Strips the workbench class prefix. Example: "Project.Budget"
                                // becomes "Budget" when the class is named Project.
                                string propName = ds.Columns[i].Replace(clWb.Name + ".", "");
                                if (reportDefDW.DataSetPropertiesDesigner.Contains(propName) == false && propName != reportDefDW.StartDateProperty && propName != reportDefDW.EndDateProperty)
                                {
                                    string colName = _workbench.GetFirstVisiblePropertyColName(propName);
                                    if (!string.IsNullOrEmpty(colName) && ds.GetColInfo(colName) != null)
                                        ds.RemoveColInfo(colName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                        }
                    }

                    // Conversions run before the copy, so ganttDataSet holds the converted
                    // ref-image values.
                    AdaptRefArrayColums(ds);
                    AdaptCalculatedPropsReferenceColumns(Cntx.ModelSource, _workbench, ds);

                    ganttDataSet = new AlfaDataSet();
                    ganttDataSet.CopyFrom(ds);
                    //Workaround that hide the start & end dates according to the reportdef configuration
                    //If they has been already removed that previously code set all values to nulls, and the rectangles are drawn from 01/01/1900 to undefined (01/01/0001 -> .net time)
                    //This caused unexpected behaviour saving the ganttdataset
                    try
                    {
                        if (!string.IsNullOrEmpty(reportDefDW.StartDateProperty) && (reportDefDW.DataSetPropertiesDesigner.Contains(reportDefDW.StartDateProperty) == false))
                        {
                            string colName = _workbench.GetFirstVisiblePropertyColName(reportDefDW.StartDateProperty);
                            if (!string.IsNullOrEmpty(colName) && ds.GetColInfo(colName) != null)
                                ds.RemoveColInfo(colName);
                        }
                        if (!string.IsNullOrEmpty(reportDefDW.EndDateProperty) && (reportDefDW.DataSetPropertiesDesigner.Contains(reportDefDW.EndDateProperty) == false))
                        {
                            string colName = _workbench.GetFirstVisiblePropertyColName(reportDefDW.EndDateProperty);
                            if (!string.IsNullOrEmpty(colName) && ds.GetColInfo(colName) != null)
                                ds.RemoveColInfo(colName);
                        }
                    }
                    catch (Exception e)
                    {
                    }

                    // Row stereotypes are set only when the SQL needs them, and OnGetGanttData
                    // later reads them from ganttDataSet.
                    if (CommonUtil.RequireRowStereotypes(sql))
                        CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);

                    // Rows, milestones and filter info are produced only for a non-empty result.
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        if (ds.IsTree)
                            ds.ExpandAllRows();
                        // dsExtension is reset at the start of FillGantt, so only the first item
                        // with a non-empty result builds the extension.
                        if (reportDef.AllColumnsAsCaption == false && dsExtension == null)
                            CreateExtensionDataSet(ds);

                        //Workaround to load the information to propagate when editing a cell
                        try
                        {
                            // Cell info for editing and propagation is built here, and any failure
                            // is ignored so the diagram is still drawn.
                            _workbench.EditManager.CreateCellInfo(ds, false, "");
                            _workbench.EditManager.CreateCellInfoForEditing(ds, "", _workbench.GetClass());
                        }
                        catch (Exception e)
                        {

                        }

                        Hashtable htLC = null;
                        if (ds.IsTree)
                        {
                            // For tree data the lifecycle hash comes from the tree's default
                            // first. The item's lifecycle query is used only when that gives null
                            // and the query is not empty.
                            htLC = CreateLifeCycleHashForDefaultInTree(item, ds);
                            if (htLC == null)
                            {
                                sql = item.LCQuery.Trim();
                                if (sql != "")
                                    htLC = CreateLifeCycleHashFromQuery(sql, aBaseRef);
                            }
                            CreateGanttTree(null, ds, item, 0, 0, htLC);
                        }
                        else
                        {
                            // For flat data, lifecycle data is fetched only for the default
                            // lifecycle query, over the distinct row references, and the diagram
                            // is forced into the detailed style.
                            bool bLifeCycle = IsDefaultLifeCycleQuery(item);
                            if (bLifeCycle)
                            {
                                AlfaRefArray refs = ds.GetRowsReferences();
                                refs.RemoveDuplications();
                                htLC = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refs);
                            }
                            anObject.GanttDiagram.GanttStyle = AlfaGanttStyle.DetailedGantt;
                            ProcessGanttItem(null, ds, item, htLC);
                        }
                        AppendCustomMilestoneHash(item, aBaseRef);
                        UpdateAppliedFilterInfo(ds);
                        anObject.GanttDiagram.HasHierarchy = ds.IsTree ? true : false;
                    }
                }
                // Connections are created when the definition lists any or has a connection query.
                // This runs once per item, whether or not its query returned rows.
                if (reportDef.Connections.Count > 0 || reportDef.ConnectionQuery != null)
                    CreateConnections(anObject);

                if (reportDef.ShowProjectMilestones)
                    CreateProjectMilestones(anObject);
            }
            // With all columns used as captions, every column is removed from the diagram's data
            // set by deleting index 0 until none remain.
            if (reportDef.AllColumnsAsCaption && anObject.DataSet != null)
                while (anObject.DataSet.Columns.Count > 0)
                    anObject.DataSet.RemoveColumn(0);
        }
    }
}
