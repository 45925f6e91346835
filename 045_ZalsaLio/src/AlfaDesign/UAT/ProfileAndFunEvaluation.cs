/*
 * Counts users per license category from monthly binary track-usage files and shows the totals in
 * the panel's grid. When the search panel raises its update event, the handler reads the selected
 * alias, license model and date range, opens each existing monthly file and removes duplicate
 * entries. Report entries and function entries are collected separately. Each kind keeps a
 * per-user highest entry and a per-user count of active days in the twelve months before the end
 * date. The chosen model then decides which rows are built and which collection feeds them,
 * missing monthly files become red rows, and decompressed temporary copies are deleted afterwards.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UAT;
using BellaTra;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
    
namespace AlfaDesign.UAT
{
    /// <summary>
    /// Data-set panel whose grid is rebuilt from scratch by OnUpdate on every search; nothing from
    /// an earlier run is reused except through the data set assigned to ds.
    /// </summary>
    public class ProfileAndFunEvaluation : AlfaDataSetPanel
    {
        #region Generated

        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Supplies the alias, license model and date range that OnUpdate reads; created once in
        /// the constructor.
        /// </summary>
        private ProfileAndFunEvalSearchPanel searchPanel = null;

        #endregion

        #region Construction

        public ProfileAndFunEvaluation(AlfaMSAliasManager aManager)
            : base(true)
        {

            // The shared model source is created only if none exists yet, so later panels reuse
            // the existing one.
            if (AlfaRunTimeEnv.ModelSource == null)
                AlfaRunTimeEnv.ModelSource = new AlfaModelSource(true);

            searchPanel = new ProfileAndFunEvalSearchPanel(aManager);
            // Every search-panel update triggers a full rebuild of the grid.
            searchPanel.OnUpdate += new EventHandler(OnUpdate);
            Controls.Add(searchPanel);

            FormsTr.TranslateControl(this);
        }

        #endregion

        #region Overrides

        protected override void AddActionBarButtons()
        {
            // Only the report drop-down is added to the action bar.
            AddReportDropDown();
        }

        #endregion

        #region Event Handlers

        void OnUpdate(object sender, EventArgs args)
        {
            // Declared outside the try so the outer finally can delete decompressed copies even
            // when reading fails part way.
            AlfaStrArray tmpFiles = new AlfaStrArray();

            try
            {
                AlfaMSAlias alias = searchPanel.SelectedAlias;

                // Without an alias, or with model None below, the handler returns before touching
                // the grid; the finally still runs with an empty temp list.
                if (alias == null)
                    return;

                LicenseModels model = searchPanel.SelectedModel;

                if (model == LicenseModels.None)
                    return;

                DateTime dateFrom = searchPanel.FromDate;
                DateTime dateTo = searchPanel.ToDate;

                // Start of the recent-day window, exactly twelve months before ToDate; days are
                // counted only from here on, and only within FromDate to ToDate.
                DateTime dateLast12 = dateTo.AddMonths(-12);

                // A new data set is built on each run; the column info gives each column its
                // translated header.
                ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);
                ds.AddColumn("UsageCount", AlfaValueType.Integer, true);
                ds.AddColumn("OccasionalCount", AlfaValueType.Integer, true);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(Tr.Translate("Usage Type"), ds.GetColIndex("Name"));
                ds.Info.CreateColInfo(Tr.Translate("Usage Count"), ds.GetColIndex("UsageCount"));
                ds.Info.CreateColInfo(Tr.Translate("Occasional Usage Count (last 12 months max)"), ds.GetColIndex("OccasionalCount"));

                // Per user, the highest-ranked report entry (usage) and function entry
                // (functional) seen so far.
                Dictionary<string, Entry> usageDataEntriesByUser = new Dictionary<string, Entry>();
                Dictionary<string, Entry> functionalDataEntriesByUser = new Dictionary<string, Entry>();

                // usageDistinctEntries drops repeated entries of any object type;
                // allDistinctEntries and functionalDistinctEntries hold user-day keys for reports
                // and functions, so each day adds to a user's count only once per kind.
                Dictionary<string, Entry> usageDistinctEntries = new Dictionary<string, Entry>();
                Dictionary<string, Entry> functionalDistinctEntries = new Dictionary<string, Entry>();
                Dictionary<string, Entry> allDistinctEntries = new Dictionary<string, Entry>();

                // Recent active days per user, compared later with the threshold of 25 for the
                // occasional column.
                Dictionary<string, int> numDaysUsage = new Dictionary<string, int>();
                Dictionary<string, int> numDaysFunctional = new Dictionary<string, int>();

                int colName = ds.GetColIndex("Name");
                int colUsageType = ds.GetColIndex("UsageType");
                int colUsageCount = ds.GetColIndex("UsageCount");
                int colFactCount = ds.GetColIndex("OccasionalCount");

                // Widened to whole months: the first day of FromDate's month to the last day of
                // ToDate's month, so a range from mid March to early May visits March, April and
                // May; exact dates are filtered per entry.
                DateTime from = new DateTime(dateFrom.Year, dateFrom.Month, 1);
                DateTime to = new DateTime(dateTo.Year, dateTo.Month, DateTime.DaysInMonth(dateTo.Year, dateTo.Month));

                // Paths of monthly files that do not exist, listed as red rows at the end.
                AlfaStrArray files = new AlfaStrArray();
                AlfaStrArray missingProfiles = new AlfaStrArray();
                // One iteration per month; the month is advanced in the finally below.
                while (from <= to)
                {
                    BinaryReader br = null;

                    try
                    {
                        // The month is not zero-padded, so month 3 gives the name
                        // TrackUsage_<year>_3.dat.
                        string trackUsageFilePath = Path.Combine(
                               alias.ApplyServerVarsTo(alias.TrackUsageDir, false), "TrackUsage_" + from.Year.ToString() + "_" + from.Month.ToString() + ".dat");

                        if (!File.Exists(trackUsageFilePath))
                        {
                            files.Add(trackUsageFilePath);
                            // This continue passes through the finally, which advances to the next
                            // month; without that advance the loop would never end.
                            continue;
                        }

                        string decompressedFilePath = "";

                        // When GetDecompressedFile returns true, the path it fills is a temporary
                        // copy to delete later; otherwise the original file is read directly.
                        if (Manager.GetDecompressedFile(trackUsageFilePath, ref decompressedFilePath))
                            tmpFiles.Add(decompressedFilePath);
                        else
                            decompressedFilePath = trackUsageFilePath;

                        FileInfo fi = new FileInfo(decompressedFilePath);
                        br = new BinaryReader(fi.OpenRead());

                        FileHeader fileHeader = new FileHeader();
                        // The header is read first so the stream is positioned at the first entry;
                        // its values are not used here.
                        fileHeader.ReadFromStream(br);

                        // Each ReadFromStream consumes one record until the end of the stream.
                        while (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            Entry entry = new Entry();
                            entry.ReadFromStream(br);

                            // Uses the exact FromDate and ToDate, not the widened month bounds.
                            if (entry.Date < dateFrom || entry.Date > dateTo)
                                continue;

                            // Joins user, object type, name, type and date; an identical entry
                            // appearing again is skipped.
                            string distinctKey = entry.UserID + "_" + entry.ObjectType.ToString() + "_" + entry.ObjectName + "_" + entry.Type.ToString() + "_" + entry.Date.ToString();

                            if (usageDistinctEntries.ContainsKey(distinctKey))
                                continue;

                            usageDistinctEntries.Add(distinctKey, entry);

                            FunctionUsageType type = entry.Type;

                            // Object types other than Report and Function stay recorded as seen
                            // but add nothing.
                            switch (entry.ObjectType)
                            {
                                //Report and Pivot
                                case ObjectTypes.Report:
                                {
                                    // Combined flags reduce to one value by precedence DataEntry,
                                    // then Viewer, then Analysis, so Viewer plus Analysis becomes
                                    // Viewer; with none of these the entry is skipped, though its
                                    // distinct key stays stored.
                                    if (type.HasFlag(FunctionUsageType.DataEntry))
                                        type = FunctionUsageType.DataEntry;
                                    else if (type.HasFlag(FunctionUsageType.Viewer))
                                        type = FunctionUsageType.Viewer;
                                    else if (type.HasFlag(FunctionUsageType.Analysis))
                                        type = FunctionUsageType.Analysis;
                                    else
                                        continue;

                                    // One key per user and Date value, so several report entries
                                    // with the same Date count as one day.
                                    string keyForDays = entry.UserID + "_" + entry.Date.ToString();

                                    if (!allDistinctEntries.ContainsKey(keyForDays))
                                    {
                                        allDistinctEntries.Add(keyForDays, entry);

                                        // Only days at or after dateLast12 add to the user's day
                                        // count.
                                        if (entry.Date >= dateLast12)
                                        {
                                            int days;
                                            if (numDaysUsage.TryGetValue(entry.UserID, out days))
                                            {
                                                ++days;
                                                numDaysUsage[entry.UserID] = days;
                                            }
                                            else
                                                numDaysUsage.Add(entry.UserID, 1);
                                        }
                                    }

                                    // The first report entry for a user is stored as is; a later
                                    // one replaces it only when its reduced type compares greater,
                                    // as an enum value, than the stored entry's Type.
                                    if (!usageDataEntriesByUser.ContainsKey(entry.UserID))
                                        usageDataEntriesByUser.Add(entry.UserID, entry);
                                    else
                                    {
                                        Entry userEntry = usageDataEntriesByUser[entry.UserID];

                                        if (type > userEntry.Type)
                                            usageDataEntriesByUser[entry.UserID] = entry;
                                    }
                                    break;
                                }

                                // Functions are tracked apart from reports, with
                                // their own day counts and highest entry. Their flags are not
                                // reduced first.
                                case ObjectTypes.Function:
                                {
                                    // Same user-day scheme in its own dictionary, so a day with
                                    // both report and function use counts once in each kind.
                                    string keyForDays = entry.UserID + "_" + entry.Date.ToString();

                                    if (!functionalDistinctEntries.ContainsKey(keyForDays))
                                    {
                                        functionalDistinctEntries.Add(keyForDays, entry);

                                        if (entry.Date >= dateLast12)
                                        {
                                            int days;
                                            if (numDaysFunctional.TryGetValue(entry.UserID, out days))
                                            {
                                                ++days;
                                                numDaysFunctional[entry.UserID] = days;
                                            }
                                            else
                                                numDaysFunctional.Add(entry.UserID, 1);
                                        }
                                    }

                                    if (!functionalDataEntriesByUser.ContainsKey(entry.UserID))
                                        functionalDataEntriesByUser.Add(entry.UserID, entry);
                                    else
                                    {
                                        Entry userEntry = functionalDataEntriesByUser[entry.UserID];

                                        // Here the unreduced flags are compared as enum values,
                                        // and the greater one is kept.
                                        if (type > userEntry.Type)
                                            functionalDataEntriesByUser[entry.UserID] = entry;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Closes the month's file before the next one is opened, also when reading
                        // throws.
                        if (br != null)
                            br.Close();

                        from = from.AddMonths(1);
                    }
                }

                DateTime now = DateTime.Now;

                // The usage model builds three fixed rows and counts each user's stored report
                // entry in at most one of them.
                if (model == LicenseModels.LicenseModelUsage)
                {
                    AlfaDataSetRow viewerRow = ds.AddEmptyRow();
                    viewerRow.Values[colName].Set("Viewer");
                    viewerRow.Values[colUsageCount].Set(0);
                    viewerRow.Values[colFactCount].Set(0);

                    AlfaDataSetRow dataEntryRow = ds.AddEmptyRow();
                    dataEntryRow.Values[colName].Set("Data Entry User");
                    dataEntryRow.Values[colUsageCount].Set(0);
                    dataEntryRow.Values[colFactCount].Set(0);

                    AlfaDataSetRow functionalRow = ds.AddEmptyRow();
                    functionalRow.Values[colName].Set("Functional User");
                    functionalRow.Values[colUsageCount].Set(0);
                    functionalRow.Values[colFactCount].Set(0);

                    foreach (var pair in usageDataEntriesByUser)
                    {
                        Entry entry = pair.Value;

                        AlfaDataSetRow row = null;

                        // The stored Type is matched exactly; a value matching no case, or
                        // Functional, leaves row null and the user is not counted.
                        switch (entry.Type)
                        {
                            case FunctionUsageType.Analysis:
                                row = viewerRow;
                                break;
                            case FunctionUsageType.Viewer:
                                row = dataEntryRow;
                                break;
                            case FunctionUsageType.DataEntry:
                            case FunctionUsageType.Expert:
                                row = functionalRow;
                                break;
                            case FunctionUsageType.Functional:
                                break;
                        }

                        if (row != null)
                        {
                            // Each counted user adds one to the row; Math.Max keeps the stored
                            // value non-negative.
                            int count = row.GetInt(colUsageCount);
                            ++count;
                            row.Values[colUsageCount].Set(Math.Max(0, count));

                            int days;
                            // Users with fewer than 25 recent days also count as occasional: 10
                            // days adds to both columns, 30 adds to usage only, and a user with no
                            // recent days has no entry here and is not counted.
                            if (numDaysUsage.TryGetValue(entry.UserID, out days) && days < 25)
                            {
                                count = row.GetInt(colFactCount);
                                ++count;
                                row.Values[colFactCount].Set(Math.Max(0, count));
                            }
                        }
                    }
                }
                else if (model == LicenseModels.LicenseModelEnvironment_Combined)
                {
                    // The combined model builds two rows and is fed only from the function
                    // entries.
                    AlfaDataSetRow functionalRow = ds.AddEmptyRow();
                    functionalRow.Values[colName].Set("Business Users");
                    functionalRow.Values[colUsageCount].Set(0);
                    functionalRow.Values[colFactCount].Set(0);

                    AlfaDataSetRow usageRow = ds.AddEmptyRow();
                    usageRow.Values[colName].Set("Analysis Users");
                    usageRow.Values[colUsageCount].Set(0);
                    usageRow.Values[colFactCount].Set(0);

                    foreach (var pair in functionalDataEntriesByUser)
                    {
                        Entry entry = pair.Value;

                        if (entry.ObjectType != ObjectTypes.Function)
                            continue;

                        AlfaDataSetRow row = null;

                        // Analysis goes to Analysis Users; Viewer, DataEntry and Expert go to
                        // Business Users.
                        switch (entry.Type)
                        {
                            case FunctionUsageType.Analysis:
                                row = usageRow;
                                break;
                            case FunctionUsageType.Viewer:
                            case FunctionUsageType.DataEntry:
                            case FunctionUsageType.Expert:
                                row = functionalRow;
                                break;
                            case FunctionUsageType.Functional:
                                break;
                        }

                        if (row != null)
                        {
                            int count = row.GetInt(colUsageCount);
                            ++count;
                            row.Values[colUsageCount].Set(Math.Max(0, count));

                            int days;
                            // Same 25-day threshold, using the function day counts.
                            if (numDaysFunctional.TryGetValue(entry.UserID, out days) && days < 25)
                            {
                                count = row.GetInt(colFactCount);
                                ++count;
                                row.Values[colFactCount].Set(Math.Max(0, count));
                            }
                        }
                    }
                }

                // Each missing monthly file adds a red row with the message in the first column
                // and the other columns unset.
                for (int i = 0; i < files.Count; ++i)
                {
                    string text = "File " + files[i] + " not found";
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row[0].Set(text);
                    row.RowInfo = new AlfaDataSetRowInfo(Color.Red);
                }

                for (int i = 0; i < missingProfiles.Count; ++i)
                {
                    string text = "User Profile " + missingProfiles[i] + " not found";
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row[0].Set(text);
                    row.RowInfo = new AlfaDataSetRowInfo(Color.Red);
                }

                // Rows are expanded before the data set is handed to the grid, then the panel is
                // resized to fit the new content.
                ds.ExpandAllRows();
                grid.SetDataSet(ds);

                AlfaResizeableForm.ForceResize(this);
            }
            catch (Exception e)
            {
                // Any failure while reading or building is shown as an error, and the grid does
                // not receive the new data set.
                AlfaGui.ShowError(this, e);
            }
            finally
            {
                // Temporary copies are deleted whether or not an error occurred; a failed delete
                // is ignored so the remaining files are still tried.
                foreach (var tmpFile in tmpFiles)
                    try
                    {
                        File.Delete(tmpFile);
                    }
                    catch (Exception)
                    {
                    }
            }
        }

        #endregion

        #region Component Designer Generated Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only for explicit disposal; the base class is disposed in
            // both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // UATReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "UATReport";
            this.Size = new System.Drawing.Size(415, 229);
            this.ResumeLayout(false);

        }

        #endregion

     }
}
