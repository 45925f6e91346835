/*
 * Drives a drill-down report view. On entry it records which column and value the user clicked,
 * replays every selection so far against a display dataset and a parallel numeric dataset, and
 * writes the numeric rows to a pipe-separated temp file. It then runs ML.NET mutual-information
 * feature selection, with the clicked column as the label, to decide which columns get a chart
 * panel. State passes between calls through the view's Activator.Globals (selection trail,
 * filtered tables, sorted column list) and through instance fields set by OnEnterView and
 * GetDataSet, so OnEnterView must run before the presentation and control-data handlers. Every bar
 * or slice carries a link with a column index and value that opens the next drill-down step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections;
using System.IO;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;
using Briritor.Extensions.Helpers;
using System.Globalization;
using Microsoft.ML.Data;
using Microsoft.ML;

namespace Briritor.Extensions.Core
{
    /// <summary>
    /// The presentation and control-data handlers read fields such as fillterTableDS,
    /// filterTableNumericDS and Translateds that only OnEnterView (through GetDataSet) fills, so
    /// they depend on an entry having been handled first.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class AugmentedReportsDetailsView : AlfaExecutable
    {
        /// <summary>
        /// Column index and value of the current drill-down step, taken from the navigation
        /// parameters or restored from Globals.
        /// </summary>
        private ColumnSelection colSelect;
        private string AugmentedAIDatasetClassName;
        /// <summary>
        /// Only CreatePiechart reads this field; the other methods load the list from Globals into
        /// a local variable of the same name.
        /// </summary>
        private List<ApplicationColumn> SortedList;
        /// <summary>
        /// Rows of the caption (display) dataset left after applying every selection in the trail;
        /// rebuilt on each GetDataSet pass and read by all chart builders through GetColIndex.
        /// </summary>
        private AlfaDataSet fillterTableDS;
        /// <summary>
        /// Rows of the numeric dataset whose key in column 0 appears among the filtered display
        /// rows; CreateCategoricalchart pairs its row r with row r of fillterTableDS, so both must
        /// list the same records in the same order.
        /// </summary>
        private AlfaDataSet filterTableNumericDS;
        /// <summary>
        /// Kept as strings from Globals and parsed with the invariant culture only when a chart is
        /// built; Convert.ToInt32 turns a null string into 0.
        /// </summary>
        protected string NumberOfBuckets;
        /// <summary>
        /// Pixel size given to every cloned chart panel.
        /// </summary>
        protected string chartHeight;
        protected string chartWidth;
        /// <summary>
        /// Number of chart panels to create, and also the number of feature slots the
        /// mutual-information selection keeps; stays 0 when Globals has no int for it.
        /// </summary>
        private int NumberofFactorAnalysis;
        /// <summary>
        /// Lookup table with a "Property" column; its column 1 holds the variance kind passed to
        /// CreateBarChart, where "Reference" turns on the top-records cap.
        /// </summary>
        private AlfaDataSet variancePropertiesDS;
        /// <summary>
        /// Field metadata rows: column 0 is the field name without its class prefix, column 1 its
        /// kind, and column 3 an optional caption; used to build chart headers and the selection
        /// text.
        /// </summary>
        protected AlfaDataSet Translateds;
        /// <summary>
        /// Optional limit on the number of bars for "Reference" columns; null means no cap.
        /// </summary>
        private string topRecords;
        /// <summary>
        /// GUID-based name of the temp CSV that GetDataSet writes and RunAugmentedReports reads
        /// back; a new name on each pass keeps passes from sharing a file.
        /// </summary>
        private string FileName;

        /// <summary>
        /// Runs on each visit to the view. It clears the stored filter so replay starts from the
        /// full data, loads settings from Globals, builds the panels, updates the selection trail
        /// and runs the analysis. Any failure from the analysis is logged and replaced by one
        /// translated user-facing error.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Reset so that the first selection in the trail filters the full caption dataset;
            // later selections in the same pass then narrow the result stored here.
            aView.Activator.Globals["filterTableDS"] = null;
            // Stops when the culture recorded in Globals as AIARCulture differs from the model's
            // culture; a missing entry also throws, since null never equals the culture text.
            string archarmachineslanguage = aView.Activator.Globals["AIARCulture"] as string;
            if (archarmachineslanguage != Cntx.ModelSource.MMCulture.ToString())
            {
                throw new AlfaException(ExtensionsTr.Translate("Please don't change the language culture."));
            }
            // Read before PopulatePresentations, which sizes every copy from these two values.
            chartHeight = aView.Activator.Globals["chartHeight"] as string;
            chartWidth = aView.Activator.Globals["chartWidth"] as string;
            // The pattern test is false when the entry is missing or is not an int; in that case
            // no panels are cloned and the field keeps its previous value.
            if ((aView.Activator.Globals["NumberOfDetailsViews"] as int?) is int NumberofFactorAnalysis)
            {
                this.NumberofFactorAnalysis = NumberofFactorAnalysis;
                PopulatePresentations((AlfaView)aView, NumberofFactorAnalysis);
            }

            string caption = aView.Activator.Globals["ARDetailViewCaption"] as string;
            string desc = aView.Activator.Globals["ARDetailViewDesc"] as string;
            // Bucket count for the numeric histograms built in CreateLinechart.
            NumberOfBuckets = aView.Activator.Globals["NumberOfBuckets"] as string;
            if (!string.IsNullOrEmpty(caption))
            {
                ((AlfaPresentationObject)aView).Caption = Tr.TranslateMM(caption);
            }
            if (!string.IsNullOrEmpty(desc))
            {
                ((AlfaView)aView).SubCaption = Tr.TranslateMM(desc);
            }
            AugmentedAIDatasetClassName = aView.Activator.Globals["AugmentedAIDatasetClassName"] as string;
            variancePropertiesDS = aView.Activator.Globals["variancePropertiesDS"] as AlfaDataSet;
            Translateds = aView.Activator.Globals["AITranslateds"] as AlfaDataSet;
            topRecords = aView.Activator.Globals["topRecords"] as string;
            // A fresh selection object on each visit; it is appended to the trail and passed to
            // RunAugmentedReports, whose GetDataSet call fills in its ColumnName and ColumnType.
            colSelect = new ColumnSelection();
            // A non-null ExternalValueHash means the view was opened with @ColumnIndex and
            // @ColumnValue parameters; otherwise the step saved in Globals on an earlier entry is
            // reused.
            if (((AlfaView)aView).ExternalValueHash != null)
            {
                colSelect.ColumnIndex = ((Hashtable)((AlfaView)aView).ExternalValueHash)["@ColumnIndex"]?.ToString();
                colSelect.ColumnValue = ((Hashtable)((AlfaView)aView).ExternalValueHash)["@ColumnValue"]?.ToString();
                // Saved so that a later entry without navigation parameters can restore the same
                // step.
                aView.Activator.Globals["SelectedColumnIndex"] = colSelect.ColumnIndex;
                aView.Activator.Globals["SelectedColumnValue"] = colSelect.ColumnValue;
                if (aView.Activator.Globals["colSelectList"] != null)
                {
                    List<ColumnSelection> columnSelections = aView.Activator.Globals["colSelectList"] as List<ColumnSelection>;
                    int i = 0;
                    // Appends the new step unless the last entry is already on this column, then
                    // cuts the trail after the first entry on this column. Example: with trail
                    // [A,B,C], a click on column B appends B, finds the first B at position 1 and
                    // removes positions 2 and 3, leaving [A,B] with the earlier B entry and its
                    // value.
                    if (columnSelections.LastOrDefault().ColumnIndex != colSelect.ColumnIndex)
                    {
                        columnSelections.Add(colSelect);
                    }
                    for (int col = 0; col < columnSelections.Count; col++)
                    {
                        if (columnSelections[col].ColumnIndex == colSelect.ColumnIndex)
                        {
                            i = col;
                            break;
                        }
                    }
                    // The count is zero when the matching entry is already the last one, so
                    // nothing is removed.
                    columnSelections.RemoveRange(i + 1, columnSelections.Count - (i + 1));
                    aView.Activator.Globals["colSelectList"] = columnSelections;
                }
                else
                {
                    // First drill-down: the trail starts with this single selection.
                    List<ColumnSelection> columnSelections = new List<ColumnSelection>();
                    columnSelections.Add(colSelect);
                    aView.Activator.Globals["colSelectList"] = columnSelections;
                }
            }
            else
            {
                // No navigation parameters: reuse the step stored on the previous entry; both
                // parts become null if none was stored.
                colSelect.ColumnIndex = aView.Activator.Globals["SelectedColumnIndex"]?.ToString();
                colSelect.ColumnValue = aView.Activator.Globals["SelectedColumnValue"]?.ToString();
            }
            // The whole analysis is wrapped so that any failure reaches the user as one translated
            // message; the full exception text goes to the log first.
            try
            {
                RunAugmentedReports(colSelect, aView);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
                throw new AlfaException(ExtensionsTr.Translate("Phase 2 and 3 of the Portfolio Diagnostics Report are no longer available. Please start over again."));
            }
        }

        /// <summary>
        /// Replaces the template panel with aNumberOfControls copies at the same position in its
        /// parent's control list. Each copy is tagged with its position so that
        /// OnGetPresentationData can map a chart to an entry of the sorted column list. Returns
        /// without change when the panel or its parent's control list cannot be found.
        /// </summary>
        private void PopulatePresentations(AlfaView aView, int aNumberOfControls)
        {
            AlfaControl detailsPanel = aView.FindControlByName("AugmentedAIReportsPanel");
            if (detailsPanel == null)
            {
                return;
            }

            IPresentationObject container = detailsPanel.Parent;
            // The parent may be a control or the view itself; either one exposes a control list.
            AlfaControlArray alfaControlArray = (container as AlfaControl)?.Controls ?? (container as AlfaView)?.Controls;
            if (alfaControlArray == null)
            {
                return;
            }

            int detailsPanelIndex = alfaControlArray.IndexOf(detailsPanel);
            // The template is removed so that only the copies render; its ControlDef still serves
            // as the template below.
            alfaControlArray.RemoveAt(detailsPanelIndex);

            AlfaControlDef templateDef = detailsPanel.ControlDef;
            AlfaControl[] alfaControls =
                Enumerable.Range(0, aNumberOfControls)
                .Select((anIndex) =>
                {
                    AlfaControlDef ctrlDef = new AlfaControlDef();
                    // Copies the template's settings; TabIndex starts at 1 for the first copy.
                    ctrlDef.Set(templateDef);
                    ctrlDef.TabIndex = anIndex + 1;
                    // Ids are the container id followed by _0, _1 and so on, one per copy.
                    return new AlfaControl(aView, ctrlDef, container.Id + "_" + anIndex.ToString(CultureInfo.InvariantCulture))
                    {
                        Width = Convert.ToInt32(chartWidth, CultureInfo.InvariantCulture),
                        Height = Convert.ToInt32(chartHeight, CultureInfo.InvariantCulture),
                        Parent = container,
                        Tag = new ControlIndex() { index = anIndex },
                    };
                })
                .ToArray();

            // Inserting at the removed panel's index keeps the copies where the template was, in
            // index order.
            alfaControlArray.InsertRange(detailsPanelIndex, alfaControls);
            FileHelper.WriteLogs($"PopulatePresentations - Count {aNumberOfControls.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
        }

        /// <summary>
        /// Walks from the chart's control up through its parent controls and returns the first
        /// ControlIndex tag found. Returns null when none carries one; the walk also stops at the
        /// first parent that is not an AlfaControl.
        /// </summary>
        private int? GetControlIndex(AlfaPresentationBusinessGraphics anObject)
        {
            for (AlfaControl parentCtrl = anObject.Control; parentCtrl != null; parentCtrl = parentCtrl.Parent as AlfaControl)
            {
                if (parentCtrl.Tag is ControlIndex controlIndexObj)
                {
                    return controlIndexObj.index;
                }
            }

            return null;
        }
        /// <summary>
        /// Tag payload holding a panel copy's zero-based position.
        /// </summary>
        class ControlIndex
        {
            internal int index;
        }

        /// <summary>
        /// Fills one cloned panel: its position selects a column from AugmentedAISortedList, and
        /// the column's type in the filtered table chooses the chart. A panel with no matching
        /// entry, because there are more panels than selected columns or no list exists, is left
        /// without a graphic.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationBusinessGraphics anObject)
        {

            // .Value requires the graphic to sit inside a panel created by PopulatePresentations;
            // otherwise GetControlIndex returns null and this line throws.
            int controlindex = GetControlIndex(anObject).Value;
            // Read from Globals, not from the field of the same name.
            List<ApplicationColumn> SortedList = ((AlfaPresentationObject)anObject.View).Activator.Globals["AugmentedAISortedList"] as List<ApplicationColumn>;

            if (SortedList != null && controlindex >= 0 && controlindex < SortedList.Count)
            {
                string columnName = SortedList[controlindex].ColumnName;
                int index = fillterTableDS.GetColIndex(columnName);
                // Current text of the action combo; the chart builders compare it with the
                // translated action names to choose the link target.
                string action = ((AlfaPresentationObject)anObject).View.GetControlValue("cmbAction", true);
                AlfaValueType columnValueType = (AlfaValueType)fillterTableDS.ValueTypes.GetValue(index);

                // Types come from fillterTableDS, whose schema copies the caption dataset, so the
                // choice follows the display types rather than those of the numeric dataset.
                if (columnValueType == AlfaValueType.Real || columnValueType == AlfaValueType.Numeric)
                {
                    // If the column has numeric values, it's a linechart
                    anObject.GraphicObject = (AlfaSvgChartBusinessGraphics)CreateLinechart(controlindex, action, ((AlfaPresentationObject)anObject).View);

                }
                else
                {
                    anObject.GraphicObject = CreateCategoricalchart(controlindex, action, ((AlfaPresentationObject)anObject).View);
                }
            }
        }

        /// <summary>
        /// Feeds the action combo a one-column list of two translated entries, with the first
        /// preselected. The chart builders compare against the same translated strings, so these
        /// texts and the ones in the builders must stay identical.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void SetActionType(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet filterTable = new AlfaDataSet();
            filterTable.AddColumn(ExtensionsTr.Translate("Name"), AlfaValueType.String, false);
            filterTable.AddRow(ExtensionsTr.Translate("Factor Analysis")).IsSelected = true;
            filterTable.AddRow(ExtensionsTr.Translate("Object List"));
            aCtrl.DataSet = filterTable;
        }

        /// <summary>
        /// Builds the breadcrumb text for the trail, one "caption=value; " part per selection; for
        /// example two steps give "Region=North; Size=&lt;prefix&gt;:0~10; ". It reads
        /// fillterTableDS, so it depends on OnEnterView having run GetDataSet. Errors are logged
        /// and the control's data is left as it was.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetAnalysisSelection(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AugmentedReportsXMLDef reportDefxml;
                string analysisData;
                // A missing list gives null here and makes ForEach throw, which ends in the catch
                // below.
                List<ColumnSelection> colListData = (List<ColumnSelection>)aView.Activator.Globals["colSelectList"];
                reportDefxml = aView.Activator.Globals["AugmentedAIReportDefXml"] as AugmentedReportsXMLDef;
                analysisData = "";
                colListData.ForEach((ColumnSelection columnvalue) =>
                {
                    string columnNameInTransalated = string.Empty;
                    string xmlname = string.Empty;
                    bool isEditedCaption = false;
                    // An edited caption from the report definition takes priority over
                    // Translateds. The match compares the class-qualified field name with the
                    // selected column's name, and when several definitions match, the last one
                    // wins.
                    reportDefxml?.augmentedReportsFields?.augmentedReportsFieldDef?.ForEach((row) =>
                    {
                        int selectedColumnIndex = Convert.ToInt32(columnvalue.ColumnIndex, CultureInfo.InvariantCulture);
                        if (reportDefxml.ClassName + "." + row.Name == fillterTableDS.Columns[selectedColumnIndex] && row.EditableCaption != row.Caption)
                        {
                            isEditedCaption = true;
                            xmlname = row.EditableCaption;
                        }
                    });
                    // Caption lookup rule, shared with the chart builders: the edited caption
                    // first, then column 3 (as stored for Indicator and RoleType, translated
                    // otherwise), then the bare name in column 0. With no matching row the caption
                    // stays empty.
                    foreach (AlfaDataSetRow row in Translateds.Rows)
                    {
                        int selectedColumnIndex = Convert.ToInt32(columnvalue.ColumnIndex, CultureInfo.InvariantCulture);
                        if (reportDefxml.ClassName + "." + row[0].Datum.ToString() == fillterTableDS.Columns[selectedColumnIndex])
                        {
                            if (isEditedCaption)
                            {
                                columnNameInTransalated = Tr.TranslateMM(xmlname);
                            }
                            else if (row[1].Datum.ToString() == "Indicator" || row[1].Datum.ToString() == "RoleType")
                            {
                                if (row[3].Datum != null)
                                {
                                    columnNameInTransalated = row[3].Datum.ToString();
                                }
                                else
                                {
                                    columnNameInTransalated = row[0].Datum.ToString();
                                }
                            }
                            else
                            {
                                if (row[3].Datum != null)
                                {
                                    columnNameInTransalated = Tr.TranslateMM(row[3].Datum.ToString());
                                }
                                else
                                {
                                    columnNameInTransalated = row[0].Datum.ToString();
                                }
                            }

                        }
                    }

                    // Caption and value both pass through ExtensionsTr.Translate again before they
                    // are joined.
                    analysisData = analysisData + ExtensionsTr.Translate(columnNameInTransalated) + "=" + ExtensionsTr.Translate(columnvalue.ColumnValue) + "; ";
                });
                aCtrl.Data = analysisData;
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR, null);
            }
        }

        /// <summary>
        /// Replays the selection trail against the caption dataset to fill fillterTableDS, derives
        /// the matching numeric rows into filterTableNumericDS, and writes the training CSV. As a
        /// side effect it sets Column.ColumnName and ColumnType from the last trail entry and
        /// stores both filtered tables in Globals.
        /// </summary>
        private void GetDataSet(ColumnSelection Column, IAlfaView aView)
        {
            AlfaDataSet sentDataset = null;
            sentDataset = aView.Activator.Globals["AugmentedAIDatasetCaption"] as AlfaDataSet;

            List<ColumnSelection> colListData = (List<ColumnSelection>)aView.Activator.Globals["colSelectList"];
            ColumnSelection columns;
            AlfaDataSet lastdataset = new AlfaDataSet();
            // Counts down before each step and equals 1 after the decrement on the next-to-last
            // step, so lastdataset receives the filter result as it stood before the last
            // selection. With 3 steps it is copied after step 2; with 1 step it stays empty.
            int iterationcount = colListData.Count();
            foreach (var column in colListData)
            {
                if (iterationcount > 0)
                {
                    iterationcount = iterationcount - 1;
                }
                columns = column;
                int columnDSindex = Convert.ToInt32(columns.ColumnIndex, CultureInfo.InvariantCulture);
                // The index from the link maps to a caption-dataset column name.
                // RunAugmentedReports looks this name up in the numeric CSV header, so the numeric
                // dataset must use the same column names.
                columns.ColumnName = sentDataset.Columns[columnDSindex];
                // Overwritten on each step, so after the loop the passed selection carries the
                // last entry's name and type.
                Column.ColumnName = columns.ColumnName;
                FileHelper.WriteLogs($"Augmented Reports Details Column Name {columns.ColumnName} Value {columns.ColumnValue}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                FileHelper.WriteLogs($"AugmentedAIDatasetCaption Count {sentDataset.Columns.Count.ToString()},{sentDataset.Rows.Count.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
                AlfaValueType columnValueType = (AlfaValueType)sentDataset.ValueTypes.GetValue(columnDSindex);
                if (columnValueType == AlfaValueType.Real || columnValueType == AlfaValueType.Numeric)
                {
                    columns.ColumnType = "numeric";
                }
                else
                {
                    columns.ColumnType = "string";
                }
                Column.ColumnType = columns.ColumnType;


                // A fresh, empty table with the caption dataset's schema is built for every step.
                fillterTableDS = new AlfaDataSet();
                for (int col = 0; col < sentDataset.Columns.Count(); col++)
                {
                    fillterTableDS.AddColumn(sentDataset.Columns[col], (AlfaValueType)sentDataset.ValueTypes.GetValue(col), false);
                }
                List<string> numberRange = new List<string>();
                bool isnumericrange = false;
                // Values of the form RangeVariance.Range, a colon, then low~high come from
                // histogram bars and select a half-open numeric interval; for example
                // <prefix>:10~15 keeps 10 and 14.9 but not 15.
                if (columns.ColumnValue.StartsWith($"{RangeVariance.Range}:"))
                {
                    isnumericrange = true;
                    numberRange = columns.ColumnValue.Replace($"{RangeVariance.Range}:", string.Empty).Split('~').ToList();
                }
                // Later steps narrow the table stored by the previous step. The first step
                // (Globals was reset in OnEnterView), or any step with an empty value, starts
                // again from the full caption dataset.
                if (aView.Activator.Globals["filterTableDS"] != null && !string.IsNullOrEmpty(columns.ColumnValue))
                {
                    foreach (AlfaDataSetRow row in ((aView.Activator.Globals["filterTableDS"] as AlfaDataSet)).Rows)
                    {
                        if (isnumericrange)
                        {
                            if (Convert.ToDouble(row[columnDSindex].Datum, CultureInfo.InvariantCulture) >= Convert.ToDouble(numberRange[0], CultureInfo.InvariantCulture) && Convert.ToDouble(row[columnDSindex].Datum, CultureInfo.InvariantCulture) < Convert.ToDouble(numberRange[1], CultureInfo.InvariantCulture))
                            {
                                fillterTableDS.AddRow(row, false);
                            }
                        }
                        else if (row[columnDSindex].Datum.ToString().Trim() == columns.ColumnValue)
                        {
                            fillterTableDS.AddRow(row, false);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(columns.ColumnValue))
                    {
                        foreach (AlfaDataSetRow row in sentDataset.Rows)
                        {
                            if (isnumericrange)
                            {
                                if (Convert.ToDouble(row[columnDSindex].Datum, CultureInfo.InvariantCulture) >= Convert.ToDouble(numberRange[0], CultureInfo.InvariantCulture) && Convert.ToDouble(row[columnDSindex].Datum, CultureInfo.InvariantCulture) < Convert.ToDouble(numberRange[1], CultureInfo.InvariantCulture))
                                {
                                    fillterTableDS.AddRow(row, false);
                                }
                            }
                            else if (row[columnDSindex].Datum.ToString().Trim() == columns.ColumnValue)
                            {
                                fillterTableDS.AddRow(row, false);
                            }
                        }
                    }
                    else
                    {
                        // An empty value means no filter at this step, so every caption row is
                        // kept.
                        fillterTableDS.CopyFrom(sentDataset);
                    }
                }
                // Stored so that the next step filters this result.
                aView.Activator.Globals["filterTableDS"] = fillterTableDS;
                if (iterationcount == 1)
                {
                    lastdataset.CopyFrom(fillterTableDS);
                }
            }
            FileHelper.WriteLogs($"filterTableDS Count {fillterTableDS.Columns.Count.ToString()},{fillterTableDS.Rows.Count.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);

            AlfaDataSet numericDS = null;
            numericDS = aView.Activator.Globals["AugmentedAIDataset"] as AlfaDataSet;
            FileHelper.WriteLogs($"AugmentedAIDataset Count {numericDS.Columns.Count.ToString()},{numericDS.Rows.Count.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            StringBuilder sb = new StringBuilder();
            filterTableNumericDS = new AlfaDataSet();
            for (int col = 0; col < numericDS.Columns.Count(); col++)
            {
                filterTableNumericDS.AddColumn(numericDS.Columns[col], (AlfaValueType)numericDS.ValueTypes.GetValue(col), false);
            }

            // The key in column 0 links caption rows to numeric rows: a numeric row is kept when
            // its key appears among the filtered caption rows. Contains is a linear search, so the
            // work grows with the product of the two row counts.
            if (!string.IsNullOrEmpty(Column.ColumnValue))
            {
                List<string> PrimaryKeyList = new List<string>();
                for (int pksize = 0; pksize < fillterTableDS.Rows.Count; pksize++)
                {
                    PrimaryKeyList.Add(fillterTableDS.Rows[pksize][0].Datum.ToString());
                }
                for (int val = 0; val < numericDS.Rows.Count; val++)
                {
                    if (PrimaryKeyList.Contains(numericDS.Rows[val][0].Datum.ToString()))
                    {
                        filterTableNumericDS.Rows.Add(numericDS.Rows[val]);
                    }
                }
            }
            else
            {
                // No value on the current selection: the whole numeric dataset is used.
                filterTableNumericDS.CopyFrom(numericDS);
            }

            aView.Activator.Globals["filterTableNumericDS"] = filterTableNumericDS;

            // A new file name for every pass.
            FileName = Guid.NewGuid().ToString();
            // The training data is the numeric rows as they stood before the last selection when
            // there was one, otherwise the whole numeric dataset. After a last categorical filter,
            // the clicked column would hold only one value.
            if (lastdataset.Rows.Count > 0)
            {
                AlfaDataSet dataSet = new AlfaDataSet();
                for (int col = 0; col < numericDS.Columns.Count(); col++)
                {
                    dataSet.AddColumn(numericDS.Columns[col], (AlfaValueType)numericDS.ValueTypes.GetValue(col), false);
                }
                if (!string.IsNullOrEmpty(Column.ColumnValue))
                {
                    List<string> PrimaryKeyList = new List<string>();
                    for (int pksize = 0; pksize < lastdataset.Rows.Count; pksize++)
                    {
                        PrimaryKeyList.Add(lastdataset.Rows[pksize][0].Datum.ToString());
                    }
                    for (int val = 0; val < numericDS.Rows.Count; val++)
                    {
                        if (PrimaryKeyList.Contains(numericDS.Rows[val][0].Datum.ToString()))
                        {
                            dataSet.Rows.Add(numericDS.Rows[val]);
                        }
                    }
                }
                else
                {
                    dataSet.CopyFrom(numericDS);
                }
                AlfaDataSet reportResultNumeric = dataSet;
                var headers = reportResultNumeric.Columns.ToList();
                // The header row holds the numeric dataset's column names joined by '|', the
                // separator TextLoader is given later.
                sb.AppendLine(string.Join("|", headers));
                // CSVOutputDataset keeps the written values; RunAugmentedReports compares the
                // feature-selection output with its columns.
                CSVOutputDataset.CopyFrom(reportResultNumeric);

                for (int col = 0; col < reportResultNumeric.Columns.Count; col++)
                {
                    for (int val = 0; val < reportResultNumeric.Rows.Count; val++)
                    {
                        double doubleValue;
                        // Cells that parse as numbers under the model's culture are rewritten in
                        // invariant form; for example "1,5" under a comma-decimal culture becomes
                        // "1.5". TextLoader reads this form, and the string comparison in
                        // RunAugmentedReports expects it.
                        if (double.TryParse(reportResultNumeric.Rows[val][col].ToString(), NumberStyles.Float, Cntx.ModelSource.CurrentCulture.NumberFormat, out doubleValue))
                        {
                            CSVOutputDataset.Rows[val][col].Set(doubleValue.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
                foreach (AlfaDataSetRow row in CSVOutputDataset.Rows)
                {
                    // Booleans are written as 1 and 0 so that TextLoader can read them as doubles;
                    // GetListfromDataset applies the same replacement when comparing.
                    var rowFormatted = row.Values.GetStrings().Select(s => s.Replace("True", "1").Replace("False", "0")).ToList();
                    sb.AppendLine(string.Join("|", rowFormatted));
                }
                // TmpPhysicalPath is joined to the name by plain concatenation, so it must end
                // with a path separator.
                File.WriteAllText(AlfaRunTimeEnv.TmpPhysicalPath + FileName + ".csv", sb.ToString());
                FileHelper.WriteLogs($"Output.csv write Completed filtertablenumerictemp Count{reportResultNumeric.Columns.Count.ToString()},{reportResultNumeric.Rows.Count.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            }
            else
            {
                // Same CSV output built from the full numeric dataset; this branch parses numbers
                // with CultureInfo.CurrentCulture rather than the model culture.
                var headers = numericDS.Columns.ToList();
                sb.AppendLine(string.Join("|", headers));
                CSVOutputDataset.CopyFrom(numericDS);
                for (int col = 0; col < numericDS.Columns.Count; col++)
                {
                    for (int val = 0; val < numericDS.Rows.Count; val++)
                    {
                        double doubleValue;
                        if (double.TryParse(numericDS.Rows[val][col].ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out doubleValue))
                        {
                            CSVOutputDataset.Rows[val][col].Set(doubleValue.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
                foreach (AlfaDataSetRow row in CSVOutputDataset.Rows)
                {
                    var rowFormatted = row.Values.GetStrings().Select(s => s.Replace("True", "1").Replace("False", "0")).ToList();
                    sb.AppendLine(string.Join("|", rowFormatted));
                }
                File.WriteAllText(AlfaRunTimeEnv.TmpPhysicalPath + FileName + ".csv", sb.ToString());
                FileHelper.WriteLogs($"Output.csv write Completed aReportResultNumeric Count {numericDS.Columns.Count.ToString()},{numericDS.Rows.Count.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);

            }
            FileHelper.WriteLogs($"filterTableNumericDS Count {filterTableNumericDS.Columns.Count.ToString()},{filterTableNumericDS.Rows.Count.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);

        }


        /// <summary>
        /// Last CSV contents with numbers in invariant form; GetDataSet fills it and
        /// RunAugmentedReports reads it within the same pass.
        /// </summary>
        private AlfaDataSet CSVOutputDataset = new AlfaDataSet();
        /// <summary>
        /// Refreshes the data, then trains a mutual-information feature selection with the clicked
        /// column as label and the other numeric columns as features. The names of the chosen
        /// columns are stored, sorted, in Globals as AugmentedAISortedList for the chart panels. ML
        /// errors are logged and swallowed, so any list from an earlier pass stays in place.
        /// </summary>
        public void RunAugmentedReports(ColumnSelection columns, IAlfaView aView)
        {
            GetDataSet(columns, aView);

            string currentcolumn = columns.ColumnName;
            string filepath = AlfaRunTimeEnv.TmpPhysicalPath + FileName + ".csv";
            // Reads back the file GetDataSet just wrote; only the header row is used here, to
            // locate columns by name.
            List<string[]> trainingFile = File.ReadAllLines(filepath).Select(a => a.Split('|')).ToList();
            FileHelper.WriteLogs("RunAugmentedReports column " + currentcolumn + " File Rows " + trainingFile.Count, Cntx.LogWriter, AlfaLogEntryType.NONE, null);

            string[] headers = trainingFile[0];
            // The label is the last trail entry's column; IndexOf gives -1 when that name is not
            // in the header.
            int labelIndex = Array.IndexOf(headers, currentcolumn);

            // Create ML Context
            MLContext mlContext = new MLContext();
            // Column 0 is the row key and is never a feature.
            int minIndex = 1;
            int maxIndex = headers.Count() - 1;
            bool isLabelPresent = false;
            // When the label is the first or last feature column, the features form one contiguous
            // range with that end trimmed. Example: with 6 columns, a label at 1 gives features
            // 2..5, and a label at 5 gives features 1..4.
            if (labelIndex == minIndex)
            {
                minIndex++;
                isLabelPresent = true;
            }
            if (labelIndex == maxIndex)
            {
                maxIndex--;
                isLabelPresent = true;
            }
            // Load CSV data
            TextLoader loader = null;
            try
            {
                if (isLabelPresent)
                {
                    loader = mlContext.Data.CreateTextLoader(new[] {
                                    new TextLoader.Column("Label", DataKind.Double, labelIndex),
                                    new TextLoader.Column("InputFeatures", DataKind.Double, minIndex, maxIndex)
                                }, separatorChar: '|', hasHeader: true);
                }
                else
                {
                    // When the label is in the middle, the features are two ranges around it; for
                    // example, 6 columns with the label at 3 give 1..2 and 4..5.
                    loader = mlContext.Data.CreateTextLoader(new[] {
                                    new TextLoader.Column("Label", DataKind.Double, labelIndex),
                                    new TextLoader.Column("InputFeatures", DataKind.Double, new []{ new TextLoader.Range(1, labelIndex - 1), new TextLoader.Range(labelIndex + 1, headers.Count() - 1)})
                                }, separatorChar: '|', hasHeader: true);
                }

                IDataView data = loader.Load(filepath);

                // Seeded context, so repeated runs on the same data pick the same features.
                MLContext mlContextFAVariance = new MLContext(1);
                List<ApplicationColumn> selectedcolumn = new List<ApplicationColumn>();

                // Keeps NumberofFactorAnalysis feature slots ranked by mutual information with the
                // label, with values binned into 4 bins. The output column holds each row's values
                // for the kept slots.
                var featureSelectionFA = mlContextFAVariance.Transforms.FeatureSelection.SelectFeaturesBasedOnMutualInformation(outputColumnName: "output", inputColumnName: "InputFeatures", labelColumnName: "Label", slotsInOutput: NumberofFactorAnalysis, numberOfBins: 4);
                var modelFA = featureSelectionFA.Fit(data);
                var transformedData = modelFA.Transform(data);
                var selectedFeatureScores = mlContextFAVariance.Data.CreateEnumerable<FeatureImportance>(transformedData, reuseRowObject: false).ToArray();

                AlfaDataSet FAdataset = new AlfaDataSet();
                // Indexing element 0 throws when the data has no rows; the catch below logs it.
                int outputColumnsSize = selectedFeatureScores[0].output.Count();
                for (int faresult = 0; faresult < outputColumnsSize; faresult++)
                {
                    // Turns the output vectors into a table with one column per kept slot; values
                    // are stored as invariant text to match CSVOutputDataset.
                    FAdataset.AddColumn("Column" + faresult.ToString(), AlfaValueType.String, false);
                }
                foreach (var featureNumericDS in selectedFeatureScores)
                {
                    AlfaDataSetRow row = FAdataset.AddEmptyRow();
                    for (int j = 0; j < featureNumericDS.output.Count(); j++)
                    {
                        row[j].Set(featureNumericDS.output[j].ToString(CultureInfo.InvariantCulture));
                    }
                }
                // Finds which CSV column each kept slot came from by matching its full sequence of
                // values against each CSV column in turn. Identical columns therefore map to the
                // leftmost one, and output columns with no match are dropped.
                var index = new List<int>();
                int matchingIndex = -1;
                for (int col = 0; col < FAdataset.Columns.Count; col++)
                {
                    var categoryFA = GetListfromDataset(FAdataset, col);
                    for (int datacol = 0; datacol < CSVOutputDataset.Columns.Count; datacol++)
                    {
                        var modelData = GetListfromDataset(CSVOutputDataset, datacol);
                        if (categoryFA.SequenceEqual(modelData))
                        {
                            matchingIndex = datacol;
                            break;
                        }
                    }
                    if (matchingIndex != -1)
                    {
                        index.Add(matchingIndex);
                        matchingIndex = -1;
                    }
                }
                for (int idx = 0; idx < index.Count(); idx++)
                {
                    ApplicationColumn app = new ApplicationColumn();
                    // Match indexes refer to CSV columns, which line up with the header positions.
                    app.ColumnName = headers[index[idx]];
                    selectedcolumn.Add(app);

                }

                // Sorted by name, so panel positions follow alphabetical order rather than the
                // selection ranking.
                aView.Activator.Globals["AugmentedAISortedList"] = selectedcolumn.OrderBy(o => o.ColumnName).ToList();
                FileHelper.WriteLogs($"Augmented AI Sorted List Count {selectedcolumn.Count.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs("Run ML Engine Error " + ex.GetCombinedMessageFromAllExceptions(), Cntx.LogWriter, AlfaLogEntryType.ERROR, ex);
            }


        }

        /// <summary>
        /// Returns column values as text with True and False mapped to 1 and 0, the same
        /// replacement used when writing the CSV, so boolean columns compare equal to their numeric
        /// output.
        /// </summary>
        private List<string> GetListfromDataset(AlfaDataSet alfaDataSet, int column)
        {
            List<string> categoryFA = new List<string>();
            foreach (AlfaDataSetRow row in alfaDataSet.Rows)
            {
                categoryFA.Add(row.Values[column].ToString().Replace("True", "1").Replace("False", "0"));
            }
            return categoryFA;
        }


        /// <summary>
        /// Builds a chart for a non-numeric column. It counts rows per display value of the
        /// filtered table and chooses a pie, bar, doughnut or histogram by the number of distinct
        /// values.
        /// </summary>
        private PrideRen.AlfaSvgChartBusinessGraphics CreateCategoricalchart(int columnindex, string actiontype, IAlfaView alfaView)
        {
            AugmentedReportsXMLDef reportDefxml = alfaView.Activator.Globals["AugmentedAIReportDefXml"] as AugmentedReportsXMLDef;

            List<ApplicationColumn> SortedList = alfaView.Activator.Globals["AugmentedAISortedList"] as List<ApplicationColumn>;
            string ColumnName = SortedList[columnindex].ColumnName;
            // The column name is class-qualified; the text after the first dot, for example
            // "Region" from "Account.Region", selects the variance row.
            string variances = variancePropertiesDS.FindRowByValue("Property", ColumnName.Substring(ColumnName.IndexOf(".") + 1))[1].Datum.ToString();
            FileHelper.WriteLogs($"CreateBarchart {ColumnName} SortedList Count {SortedList.Count.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            int index = fillterTableDS.GetColIndex(ColumnName);
            List<string> ColumnList = new List<string>();
            List<string> numericColumnList = new List<string>();
            List<ColumnRangeValueString> columnRangeValueStrings = new List<ColumnRangeValueString>();
            // Pairs row r of the display table with row r of the numeric table, so the numeric
            // table needs at least as many rows, in the same order.
            for (int row = 0; row < fillterTableDS.Rows.Count; row++)
            {
                ColumnList.Add(fillterTableDS.Rows[row][index].Datum.ToString());
                numericColumnList.Add(filterTableNumericDS.Rows[row][index].Datum.ToString());
                columnRangeValueStrings.Add(new ColumnRangeValueString() { RangeString = fillterTableDS.Rows[row][index].Datum.ToString(), RangeValue = filterTableNumericDS.Rows[row][index].Datum.ToString() });

            }
            // Groups are ordered by count, largest first. Each carries its count and, as Range,
            // the numeric value of the first row showing that display value; the pie charts order
            // slices by it.
            IEnumerable<ColumnValues> dataSets =
                ColumnList
                   .GroupBy(a => a)
                   .OrderByDescending(b => b.Count()).Select(b => new ColumnValues()
                   {
                       Tag = b.Key,
                       Count = b.Count(),
                       Range = columnRangeValueStrings.FirstOrDefault(i => i.RangeString == b.Key).RangeValue,
                   });
            string columnNameInTransalated = string.Empty;
            string xmlname = string.Empty;
            bool isEditedCaption = false;
            // Same caption lookup as in GetAnalysisSelection.
            reportDefxml?.augmentedReportsFields?.augmentedReportsFieldDef?.ForEach((row) =>
            {
                if (reportDefxml.ClassName + "." + row.Name == fillterTableDS.Columns[index] && row.EditableCaption != row.Caption)
                {
                    isEditedCaption = true;
                    xmlname = row.EditableCaption;
                }
            });

            foreach (AlfaDataSetRow row in Translateds.Rows)
            {
                if (reportDefxml.ClassName + "." + row[0].Datum.ToString() == fillterTableDS.Columns[index])
                {
                    if (isEditedCaption)
                    {
                        columnNameInTransalated = Tr.TranslateMM(xmlname);
                    }
                    else if (row[1].Datum.ToString() == "Indicator" || row[1].Datum.ToString() == "RoleType")
                    {
                        if (row[3].Datum != null)
                        {
                            columnNameInTransalated = row[3].Datum.ToString();
                        }
                        else
                        {
                            columnNameInTransalated = row[0].Datum.ToString();
                        }
                    }
                    else
                    {
                        if (row[3].Datum != null)
                        {
                            columnNameInTransalated = Tr.TranslateMM(row[3].Datum.ToString());
                        }
                        else
                        {
                            columnNameInTransalated = row[0].Datum.ToString();
                        }
                    }

                }
            }

            var list = dataSets.ToList<ColumnValues>();
            // With 1 to 4 values, a pie is drawn unless the smallest group is at most 1% of all
            // rows, in which case a horizontal bar is used. Example: for counts 300, 150 and 2, 1%
            // of 452 is 4.52, and 2 is below that, so a bar.
            if (list.Count > 0 && list.Count <= 4)
            {
                if (list.Min(item => item.Count) <= list.Sum(item => item.Count) * 0.01)
                {
                    return CreateBarChart(list, columnNameInTransalated, index, actiontype, true, variances);
                }
                else
                {
                    return CreatePieChart(list, columnNameInTransalated, index, actiontype);
                }
            }
            else if (list.Count >= 5 && list.Count <= 9)
            {
                // 5 to 9 values: horizontal bar ordered by count.
                return CreateBarChart(list, columnNameInTransalated, index, actiontype, true, variances);
            }
            else if (list.Count >= 10 && list.Count <= 14)
            {
                // 10 to 14 values: doughnut.
                return CreateDoughnutChart(list, columnNameInTransalated, index, actiontype);
            }
            else if (list.Count >= 15 && list.Count <= 19)
            {
                // 15 to 19 values: vertical bar; passing false orders the bars by value instead of
                // by count.
                return CreateBarChart(list, columnNameInTransalated, index, actiontype, false, variances);
            }
            else if (list.Count >= 20)
            {
                // 20 or more values: when every value parses as a number under the current
                // culture, the column is drawn as a bucketed histogram, otherwise as a horizontal
                // bar.
                bool isNumericBar = true;
                ColumnList.ForEach((value) =>
                {
                    double result;
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
                    {
                        isNumericBar = false;
                    }
                });
                if (isNumericBar)
                {
                    return CreateLinechart(columnindex, actiontype, alfaView);
                }
                else
                {
                    return CreateBarChart(list, columnNameInTransalated, index, actiontype, true, variances);
                }
            }
            else
            {
                // Reached only when there are no rows, giving zero groups and an empty horizontal
                // bar.
                return CreateBarChart(list, columnNameInTransalated, index, actiontype, true, variances);
            }
        }

        /// <summary>
        /// Builds one bar series from the groups; valueType is the variance kind looked up in
        /// CreateCategoricalchart.
        /// </summary>
        private PrideRen.AlfaBarchartGraphics CreateBarChart(List<ColumnValues> ColumnValuelist, string name, int index, String actiontype, bool isHorizontal, string valueType)
        {
            var aGraphicObject = new AlfaBarchartGraphics();
            aGraphicObject.EnableNavigation = true;
            aGraphicObject.ShowLegend = true;
            aGraphicObject.ShowTooltip = true;
            aGraphicObject.SelectionEnabled = true;
            aGraphicObject.Header = name;
            var aSerie = new AlfaBarchartSerie("");
            List<ColumnValues> orderedlist;
            // Vertical bars are ordered by value, numerically when every tag parses as a number
            // and alphabetically otherwise; horizontal bars are ordered by count, largest first.
            if (!isHorizontal)
            {
                bool isNumericBar = true;
                ColumnValuelist.ForEach((value) =>
                {
                    double result;
                    if (!double.TryParse(value.Tag, out result))
                    {
                        isNumericBar = false;
                    }
                });
                if (isNumericBar)
                {
                    orderedlist = ColumnValuelist.OrderBy(o => double.Parse(o.Tag)).ToList();
                }
                else
                {
                    orderedlist = ColumnValuelist.OrderBy(o => o.Tag).ToList();
                }

            }
            else
            {
                orderedlist = ColumnValuelist.OrderByDescending(o => o.Count).ToList();
            }

            // -1 stands for no cap.
            int topRecordscount = -1;
            if (topRecords != null)
            {
                topRecordscount = Convert.ToInt32(topRecords, CultureInfo.InvariantCulture);
            }

            // Only "Reference" columns are capped, keeping the first topRecords entries of the
            // ordered list; for example, the 10 largest of 25 groups when the bars are horizontal.
            if (valueType == "Reference" && topRecordscount != -1 && orderedlist.Count > topRecordscount)
            {
                orderedlist = orderedlist.GetRange(0, topRecordscount);
            }

            orderedlist.ForEach((columnvalue) =>
            {
                aGraphicObject.BarchartData.Labels.Add(columnvalue.Tag);
                var anItem = new AlfaBarchartItem(columnvalue.Count);
                // The link opens this view or the object list, carrying the column index and the
                // bar's value as the next drill-down step; any other action falls back to this
                // view.
                if (actiontype == ExtensionsTr.Translate("Factor Analysis"))
                {
                    anItem.View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                }
                else if (actiontype == ExtensionsTr.Translate("Object List"))
                {
                    anItem.View = "View=GraphicView:AugmentedAIObjectList&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                }
                else
                {
                    anItem.View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                }
                aSerie.Items.Add(anItem);

            });
            aGraphicObject.Horizontal = isHorizontal;
            aGraphicObject.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
            aGraphicObject.WriteValues = true;
            aGraphicObject.CumulativeValues = true;
            aGraphicObject.ValueTagFormat = "#0";
            var style = (TextAttributes)aGraphicObject.Style.ValueTagsTextAttributes.Clone();
            aGraphicObject.Style.ValueTagsTextAttributes = style;

            aGraphicObject.GetColorMap();
            aGraphicObject.BarchartData.Series.Add(aSerie);
            return aGraphicObject;

        }
        /// <summary>
        /// Pie chart for 1 to 4 values. Slices are ordered by the Range text as strings, so "10"
        /// sorts before "2"; links work as in CreateBarChart.
        /// </summary>
        private PrideRen.AlfaPiechartGraphics CreatePieChart(List<ColumnValues> ColumnValuelist, string name, int index, String actiontype)
        {
            var aGraphicObject = new PrideRen.AlfaPiechartGraphics();

            aGraphicObject.WriteValues = true;
            aGraphicObject.GetColorMap();
            aGraphicObject.EnableNavigation = true;
            aGraphicObject.ShowLegend = true;
            aGraphicObject.ShowTooltip = true;
            aGraphicObject.SelectionEnabled = true;
            aGraphicObject.Header = name;

            ColumnValuelist.OrderBy(o => o.Range).ToList().ForEach((columnvalue) =>
            {
                var anItem = new PrideRen.AlfaPiechartItem(columnvalue.Count);
                anItem.Text = columnvalue.Tag;
                if (actiontype == ExtensionsTr.Translate("Factor Analysis"))
                {
                    anItem.View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                }
                else if (actiontype == ExtensionsTr.Translate("Object List"))
                {
                    anItem.View = "View=GraphicView:AugmentedAIObjectList&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                }
                else
                {
                    anItem.View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                }
                aGraphicObject.PiechartData.Add(anItem);

            });
            return aGraphicObject;
        }
        /// <summary>
        /// Same as CreatePieChart but drawn as a doughnut; used for 10 to 14 values.
        /// </summary>
        private PrideRen.AlfaPiechartGraphics CreateDoughnutChart(List<ColumnValues> ColumnValuelist, string name, int index, String actiontype)
        {
            var aGraphicObject = new PrideRen.AlfaPiechartGraphics();

            aGraphicObject.WriteValues = true;
            aGraphicObject.GetColorMap();
            aGraphicObject.EnableNavigation = true;
            aGraphicObject.ShowLegend = true;
            aGraphicObject.ShowTooltip = true;
            aGraphicObject.SelectionEnabled = true;
            aGraphicObject.Header = name;
            aGraphicObject.SubType = AlfaPiechartGraphics.ChartSubType.Doughnut;
            ColumnValuelist.OrderBy(o => o.Range).ToList().ForEach((columnvalue) =>
             {
                 var anItem = new PrideRen.AlfaPiechartItem(columnvalue.Count);
                 anItem.Text = columnvalue.Tag;
                 if (actiontype == ExtensionsTr.Translate("Factor Analysis"))
                 {
                     anItem.View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                 }
                 else if (actiontype == ExtensionsTr.Translate("Object List"))
                 {
                     anItem.View = "View=GraphicView:AugmentedAIObjectList&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                 }
                 else
                 {
                     anItem.View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                 }
                 aGraphicObject.PiechartData.Add(anItem);

             });
            return aGraphicObject;
        }
        /// <summary>
        /// Draws a numeric column as a vertical histogram of NumberOfBuckets bars, each labelled
        /// with its bucket's upper bound and linked to a drill-down step on its interval.
        /// </summary>
        private PrideRen.AlfaBarchartGraphics CreateLinechart(int columnindex, String actiontype, IAlfaView alfaView)
        {
            var aGraphicObject = new PrideRen.AlfaBarchartGraphics();
            aGraphicObject.EnableNavigation = true;
            aGraphicObject.ShowLegend = true;
            aGraphicObject.ShowTooltip = true;
            aGraphicObject.SelectionEnabled = true;
            aGraphicObject.Horizontal = false;
            List<ApplicationColumn> SortedList = alfaView.Activator.Globals["AugmentedAISortedList"] as List<ApplicationColumn>;
            string ColumnName = SortedList[columnindex].ColumnName;
            FileHelper.WriteLogs($"CreateLinechart {ColumnName} SortedList Count {SortedList.Count.ToString()}", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
            int index = fillterTableDS.GetColIndex(ColumnName);
            List<double> datalist = new List<double>();
            for (int row = 0; row < fillterTableDS.Rows.Count; row++)
            {
                // Values are read from the display table with the invariant culture.
                datalist.Add(Convert.ToDouble(fillterTableDS.Rows[row][index].Datum, CultureInfo.InvariantCulture));
            }
            RangeVarianceList rangeVarianceDataset = new RangeVarianceList();
            rangeVarianceDataset.RangeVariance = new List<RangeVariance>();
            int numberOfBuckets = Convert.ToInt32(NumberOfBuckets, CultureInfo.InvariantCulture);

            if (datalist.Count > 0)
            {
                // Ceiling makes the buckets together reach the maximum. Bounds are exclusive,
                // except that the last bucket also takes the maximum.
                var interval = Math.Ceiling((datalist.Max() - datalist.Min()) / numberOfBuckets);
                // Example: values from 3.2 to 27.9 with 5 buckets give interval ceil(24.7/5)=5 and
                // start 3. The buckets are [3,8), [8,13), [13,18), [18,23) and a last one taking
                // everything from 23, labelled 8, 13, 18, 23 and 28.
                var min = Math.Floor(datalist.Min()) + interval;
                var minrange = Math.Floor(datalist.Min());
                for (var col = 0; col <= numberOfBuckets - 1; col++)
                {
                    rangeVarianceDataset.RangeVariance.Add(new RangeVariance()
                    {
                        rangeCount = datalist.Where(c => c >= minrange && (c < min || col == numberOfBuckets - 1)).Count(),
                        rangeValue = min,
                    });
                    minrange = min;
                    min = min + interval;

                }
            }
            // Same caption lookup as in GetAnalysisSelection.
            AugmentedReportsXMLDef reportDefxml = alfaView.Activator.Globals["AugmentedAIReportDefXml"] as AugmentedReportsXMLDef;
            string columnNameInTransalated = string.Empty;
            string xmlname = string.Empty;
            bool isEditedCaption = false;
            reportDefxml?.augmentedReportsFields?.augmentedReportsFieldDef?.ForEach((row) =>
            {
                if (reportDefxml.ClassName + "." + row.Name == fillterTableDS.Columns[index] && row.EditableCaption != row.Caption)
                {
                    isEditedCaption = true;
                    xmlname = row.EditableCaption;
                }
            });
            foreach (AlfaDataSetRow row in Translateds.Rows)
            {
                if (reportDefxml.ClassName + "." + row[0].Datum.ToString() == fillterTableDS.Columns[index])
                {
                    if (isEditedCaption)
                    {
                        columnNameInTransalated = Tr.TranslateMM(xmlname);
                    }
                    else if (row[1].Datum.ToString() == "Indicator" || row[1].Datum.ToString() == "RoleType")
                    {
                        if (row[3].Datum != null)
                        {
                            columnNameInTransalated = row[3].Datum.ToString();
                        }
                        else
                        {
                            columnNameInTransalated = row[0].Datum.ToString();
                        }
                    }
                    else
                    {
                        if (row[3].Datum != null)
                        {
                            columnNameInTransalated = Tr.TranslateMM(row[3].Datum.ToString());
                        }
                        else
                        {
                            columnNameInTransalated = row[0].Datum.ToString();
                        }
                    }

                }
            }

            aGraphicObject.Header = columnNameInTransalated;
            var aSerie = new AlfaBarchartSerie("");
            // Link intervals start at the data minimum, not the floored start, and each later one
            // starts at the previous bucket's label; in the example above the first link covers
            // 3.2~8.
            string oldvalue = datalist.Min().ToString();
            // All values equal: the interval would be 0, so a single bar with the total count is
            // shown, linked to that exact value.
            if (datalist.Min() == datalist.Max())
            {
                aGraphicObject.BarchartData.Labels.Add(datalist.Min().ToString());
                var anItem = new AlfaBarchartItem(datalist.Count());
                if (actiontype == ExtensionsTr.Translate("Factor Analysis")) { anItem.View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + datalist.Min().ToString(); }
                if (actiontype == ExtensionsTr.Translate("Object List")) { anItem.View = "View=GraphicView:AugmentedAIObjectList&ColumnIndex=" + index + "&ColumnValue=" + datalist.Min().ToString(); }
                aSerie.Items.Add(anItem);
            }
            else
            {
                // One bar per bucket, each linked to a prefixed low~high value that GetDataSet
                // parses as a half-open interval.
                rangeVarianceDataset.RangeVariance.ForEach((range) =>
                {
                    aGraphicObject.BarchartData.Labels.Add(range.rangeValue.ToString());
                    var anItem = new AlfaBarchartItem(range.rangeCount);
                    if (actiontype == ExtensionsTr.Translate("Factor Analysis")) { anItem.View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + RangeVariance.Range + ":" + oldvalue + "~" + range.rangeValue.ToString(); }
                    else if (actiontype == ExtensionsTr.Translate("Object List")) { anItem.View = "View=GraphicView:AugmentedAIObjectList&ColumnIndex=" + index + "&ColumnValue=" + RangeVariance.Range + ":" + oldvalue + "~" + range.rangeValue.ToString(); }
                    else { anItem.View = "View=GraphicView:AugmentedAIDetailsView&ColumnIndex=" + index + "&ColumnValue=" + RangeVariance.Range + ":" + oldvalue + "~" + range.rangeValue.ToString(); }
                    aSerie.Items.Add(anItem);
                    oldvalue = range.rangeValue.ToString();
                });
            }
            aGraphicObject.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
            aGraphicObject.WriteValues = true;
            var style = (TextAttributes)aGraphicObject.Style.ValueTagsTextAttributes.Clone();
            aGraphicObject.Style.ValueTagsTextAttributes = style;
            aGraphicObject.GetColorMap();
            aGraphicObject.BarchartData.Series.Add(aSerie);
            return aGraphicObject;
        }

        /// <summary>
        /// Builds a pie from a comma-separated file at a fixed path, grouping its rows by the
        /// column named in the SortedList field at columnindex.
        /// </summary>
        private PrideRen.AlfaPiechartGraphics CreatePiechart(int columnindex)
        {
            string path = @"C:\Machine Learning\Application_1.csv";
            var aGraphicObject = new PrideRen.AlfaPiechartGraphics();
            DataTable dtCSV = new DataTable("App");
            string[] headers;
            using (StreamReader sr = new StreamReader(path))
            {
                // The first line gives the column names; every line is split on commas with no
                // handling of quotes.
                headers = sr.ReadLine().Split(',');
                for (int i = 0; i < headers.Count(); i++)
                {
                    dtCSV.Columns.Add(headers[i]);
                }
                while (!sr.EndOfStream)
                {
                    string[] rows = sr.ReadLine().Split(',');
                    DataRow dr = dtCSV.NewRow();
                    for (int i = 0; i < rows.Count(); i++)
                    {
                        dr[i] = rows[i];
                    }
                    dtCSV.Rows.Add(dr);
                }
            }
            string s = SortedList[columnindex].ColumnName;
            int intColumnIndex = Array.IndexOf(headers, s);

            // Groups rows by the text of the chosen column, largest group first.
            IEnumerable<ColumnValues> dataSets =
                 dtCSV
                    .AsEnumerable()
                    .GroupBy(b => b.Field<string>(dtCSV.Columns[intColumnIndex]))
                    .OrderByDescending(g => g.Count()).Select(g => new ColumnValues()
                    {
                        Tag = g.Key,
                        Count = g.Count(),
                    });

            string name = dtCSV.Columns[intColumnIndex].ColumnName;
            aGraphicObject.Header = name;
            var list = dataSets.ToList<ColumnValues>();
            aGraphicObject.EnableNavigation = true;
            aGraphicObject.ShowLegend = true;
            aGraphicObject.ShowTooltip = true;
            aGraphicObject.ShowPersents = true;
            aGraphicObject.SelectionEnabled = true;
            list.ForEach((columnvalue) =>
            {
                var anItem = new PrideRen.AlfaPiechartItem(columnvalue.Count);
                anItem.Text = columnvalue.Tag;
                // These links name the column by name rather than by index and open a different
                // view.
                anItem.View = "View=GraphicView:APPG_AugmentedReportDetails&ColumnName=" + name + "&ColumnValue=" + columnvalue.Tag;
                aGraphicObject.PiechartData.Add(anItem);

            });
            aGraphicObject.WriteValues = true;
            aGraphicObject.GetColorMap();
            return aGraphicObject;
        }
    }
}
