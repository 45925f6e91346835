/*
 * Collects problems found during a meta model update and a translation scan into three
 * fixed-column data sets: meta model errors, translation errors and report issues. The constructor
 * requires a model source and builds the three sets with their display headers and captions,
 * keeping them in one list. The plain Add methods append a row directly. The AddTr variants first
 * filter on the OnlyCustom flag, the entry's accessibility and developer mode, then delegate to
 * AddTrError. IsEmpty, Errors and ToText work across that list, including any set appended later
 * through Add.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ZendeLin
{
    public class AlfaMMUpdateErrorInfo: ITranslationErrorInfo
    {
        protected AlfaModelSource ms;
        protected bool bOnlyCustom = false;

        protected AlfaDataSet mmDS;
        protected AlfaDataSet transDS;
        protected AlfaDataSet reportIssuesDS;
        protected List<AlfaDataSet> allDS;
        protected AlfaCore.Design.DeveloperMode? devMode = null;

        public AlfaMMUpdateErrorInfo(AlfaModelSource aMS)
        {
            if (aMS == null)
            {
                // The caller's stack trace is put into the exception message to show where the
                // null source came from.
                StackTrace st = new StackTrace();
                throw new AlfaModelSourceException(AlfaError.MS_NOT_OPENED, $"ms is null, StackTrace : {st}");
            }
            ms = aMS;

            mmDS = new AlfaDataSet();
            mmDS.AddColumn("Error", AlfaValueType.String, true);
            mmDS.AddColumn("ObjectType", AlfaValueType.String, true);
            mmDS.AddColumn("ObjectName", AlfaValueType.String, true);
            mmDS.AddColumn("Details", AlfaValueType.String, true);
            mmDS.Info = new AlfaDataSetInfo();
            // Info maps display headers to column indices; here the "Error" column is shown under
            // the header "Subject".
            mmDS.Info.CreateColInfo("Subject", mmDS.GetColIndex("Error"));
            mmDS.Info.CreateColInfo("Object Type", mmDS.GetColIndex("ObjectType"));
            mmDS.Info.CreateColInfo("Object Name", mmDS.GetColIndex("ObjectName"));
            mmDS.Info.CreateColInfo("Details", mmDS.GetColIndex("Details"));
            mmDS.Name = "MetaModelErrors";
            mmDS.Caption = "Meta Model Errors";

            transDS = new AlfaDataSet();
            transDS.AddColumn("Error", AlfaValueType.String, true);
            transDS.AddColumn("Source", AlfaValueType.String, true);
            transDS.AddColumn("Original", AlfaValueType.String, true);
            transDS.AddColumn("Standard", AlfaValueType.String, true);
            transDS.AddColumn("Custom", AlfaValueType.String, true);
            transDS.AddColumn("Accessibility", AlfaValueType.String, true);
            transDS.Info = new AlfaDataSetInfo();
            transDS.Info.CreateColInfo("Error", transDS.GetColIndex("Error"));
            transDS.Info.CreateColInfo("Source", transDS.GetColIndex("Source"));
            transDS.Info.CreateColInfo("Original", transDS.GetColIndex("Original"));
            transDS.Info.CreateColInfo("Standard", transDS.GetColIndex("Standard"));
            transDS.Info.CreateColInfo("Custom", transDS.GetColIndex("Custom"));
            transDS.Info.CreateColInfo("Accessibility", transDS.GetColIndex("Accessibility"));
            transDS.Name = "TranslationErrors";
            transDS.Caption = "Translation Errors";

            reportIssuesDS = new AlfaDataSet();
            reportIssuesDS.AddColumn("IssueType", AlfaValueType.String, true);
            reportIssuesDS.AddColumn("ReportName", AlfaValueType.String, true);
            reportIssuesDS.AddColumn("Details", AlfaValueType.String, true);
            reportIssuesDS.Info = new AlfaDataSetInfo();
            reportIssuesDS.Info.CreateColInfo("Issue Type", reportIssuesDS.GetColIndex("IssueType"));
            reportIssuesDS.Info.CreateColInfo("Report Name", reportIssuesDS.GetColIndex("ReportName"));
            reportIssuesDS.Info.CreateColInfo("Details", reportIssuesDS.GetColIndex("Details"));
            reportIssuesDS.Name = "ReportIssues";
            reportIssuesDS.Caption = "Report Issues";

            // The order of this list sets the order of the sections in ToText and in Errors.
            allDS = new List<AlfaDataSet>();
            allDS.Add(mmDS);
            allDS.Add(transDS);
            allDS.Add(reportIssuesDS);

        }

        public bool OnlyCustom
        {
            get { return bOnlyCustom; }
            set { bOnlyCustom = value; }
        }


        /// <summary>
        /// Assigning a new set here changes only the set that AddTrError writes to; allDS keeps the
        /// set created in the constructor.
        /// </summary>
        public AlfaDataSet TranslationErrors { get => transDS; set => transDS = value; }

        public bool IsEmpty
        {
            get
            {
                // A missing or empty list counts as empty; otherwise the result is true only when
                // every set has zero rows.
                if (allDS == null || allDS.Count == 0) return true;
                for (int i = 0; i < allDS.Count; i++)
                {
                    if (allDS[i].Count > 0) return false;
                }
                return true;
            }
        }

        public void AddMMError(string error, string objType, string objName, string details)
        {
            AlfaDataSetRow row = mmDS.AddEmptyRow();
            // Column indices are looked up by name for each row, so the column names here must
            // match those created in the constructor.
            row.Values[mmDS.GetColIndex("Error")].Set(error);
            row.Values[mmDS.GetColIndex("ObjectType")].Set(objType);
            row.Values[mmDS.GetColIndex("ObjectName")].Set(objName);
            row.Values[mmDS.GetColIndex("Details")].Set(details);
        }
        public void AddTrError(string error, string source, AlfaVocEntry entry)
        {
            AlfaDataSetRow row = transDS.AddEmptyRow();
            row.Values[transDS.GetColIndex("Error")].Set(error);
            row.Values[transDS.GetColIndex("Source")].Set(source);
            string original = entry.Original;
            // Each of the three texts is cut to MAX_EXCEL_CELL_LEN characters, and null or empty
            // values pass through unchanged; a text ten characters over the limit keeps only its
            // first MAX_EXCEL_CELL_LEN characters.
            if(!String.IsNullOrEmpty(original) && original.Length > AlfaTranslationScanner.MAX_EXCEL_CELL_LEN)
            {
                original = original.Substring(0, AlfaTranslationScanner.MAX_EXCEL_CELL_LEN);
            }
            string translation = entry.Translation;
            if (!String.IsNullOrEmpty(translation) && translation.Length > AlfaTranslationScanner.MAX_EXCEL_CELL_LEN)
            {
                translation = translation.Substring(0, AlfaTranslationScanner.MAX_EXCEL_CELL_LEN);
            }
            string customerTranslation = entry.CustomerTranslation;
            if (!String.IsNullOrEmpty(customerTranslation) && customerTranslation.Length > AlfaTranslationScanner.MAX_EXCEL_CELL_LEN)
            {
                customerTranslation = customerTranslation.Substring(0, AlfaTranslationScanner.MAX_EXCEL_CELL_LEN);
            }
            row.Values[transDS.GetColIndex("Original")].Set(original);
            row.Values[transDS.GetColIndex("Standard")].Set(translation);
            row.Values[transDS.GetColIndex("Custom")].Set(customerTranslation);
            row.Values[transDS.GetColIndex("Accessibility")].Set((object)entry.Accessibility);
        }
        public void AddReportIssue(string issueType, string reportName, string details)
        {
            AlfaDataSetRow row = reportIssuesDS.AddEmptyRow();
            row.Values[reportIssuesDS.GetColIndex("IssueType")].Set(issueType);
            row.Values[reportIssuesDS.GetColIndex("ReportName")].Set(reportName);
            row.Values[reportIssuesDS.GetColIndex("Details")].Set(details);
        }

        public void AddTrNotFoundOriginal(string source, AlfaVocEntry anEntry)
        {
            // A null entry is ignored, and a blank source is stored as an empty string.
            if (anEntry == null) return;
            if (String.IsNullOrWhiteSpace(source))
            {
                source = "";
            }
            // With OnlyCustom set, entries without a customer translation are dropped before any
            // other check.
            if (bOnlyCustom && String.IsNullOrWhiteSpace(anEntry.CustomerTranslation))
            {
                return;
            }
            if (ms == null)
            {
                StackTrace st = new StackTrace();
                throw new AlfaModelSourceException(AlfaError.MS_NOT_OPENED, $"ms is null, StackTrace : {st}");
            }
            // In developer mode every remaining entry is reported. Otherwise non-standard entries
            // are always reported, and standard ones only when they carry a customer translation.
            // For example, with OnlyCustom off and no developer mode, a Standard entry with an
            // empty CustomerTranslation adds no row.
            if ((ms.ExpandManager != null) && ms.ExpandManager.IsDeveloper)
            {
                AddTrError("Original not found", source, anEntry);
                return;
            }
            if(anEntry.Accessibility != AlfaAccessibility.Standard)
            {
                AddTrError("Original not found", source, anEntry);
                return;
            }
            // anEntry is standard
            if (!String.IsNullOrEmpty(anEntry.CustomerTranslation))
            {
                AddTrError("Original not found", source, anEntry);
            }
        }
        public void AddTrNotSavedOriginal(string source, AlfaVocEntry anEntry)
        {
            // With OnlyCustom set, an overlong original is reported only for non-standard entries.
            if (bOnlyCustom && anEntry.Accessibility == AlfaAccessibility.Standard) return;
            AddTrError("Original exceeds the maximal length of 600 characters", source, anEntry);
        }
        public void AddTrNotSavedStandardTranslation(int iLocale, string source, AlfaVocEntry anEntry)
        {
            // Standard translation overruns are never reported when OnlyCustom is set.
            if (bOnlyCustom) return;
            AddTrError("Standard Translation exceeds the maximal length of 600 characters", source, anEntry);
        }
        public void AddTrNotSavedCustomTranslation(int iLocale, string source, AlfaVocEntry anEntry)
        {
            // Custom overruns are skipped only when OnlyCustom is set and the entry has no
            // customer translation.
            if (bOnlyCustom && String.IsNullOrWhiteSpace(anEntry.CustomerTranslation)) return;
            AddTrError("Customer Translation exceeds the maximal length of 600 characters", source, anEntry);
        }
        public List<AlfaDataSet> Errors { get { return allDS; } }
        /// <summary>
        /// Each set becomes its caption line, then one line per row built by GetImage with a space
        /// separator, then two empty lines; a set with two rows yields five lines.
        /// </summary>
        public string ToText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (AlfaDataSet ds in allDS)
            {
                sb.AppendLine(ds.Caption);
                for (int i = 0; i < ds.Count; i++)
                {
                    string lineEntry = ds[i].GetImage(" ");
                    sb.AppendLine(lineEntry);
                }
                sb.AppendLine("");
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appended sets come after the three built-in ones; IsEmpty counts them and ToText writes
        /// them.
        /// </summary>
        public void Add(AlfaDataSet ds)
        {
            allDS.Add(ds);
        }
    }
}
