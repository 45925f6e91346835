/*
 * Moves hint and caption text between the loaded model (MS) and Excel spreadsheets, as menu
 * handlers of the main developer form. The export handlers flatten enumeration items or views into
 * an AlfaDataSet, sort it, put a header row first and write it with AlfaExcelExport. The import
 * handlers ask for a file and a confirmation, then read the file with AlfaExcelImport. For each
 * row they look up the target objects in the model, overwrite hints and captions that differ, and
 * record every change or failed lookup in a separate diff data set. When that diff set has rows,
 * it is written as an HTML file beside the spreadsheet and opened through the shell; otherwise a
 * message reports how many rows were read. Every handler shows a wait cursor while it works and
 * reports exceptions in a message box instead of rethrowing them.
 */
using System;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Excel;
using BellaTra;
using System.Diagnostics;

namespace EvlaVex
{
    public partial class AlfaDeveloperMainForm : Form
    {

        #region ExportImport

        /// <summary>
        /// Imports per-property hints and captions for class settings. Each spreadsheet row names a
        /// class setting, a class and a property, and the row is applied only when all three exist
        /// in the model. The lookups run in that order, so the first missing one decides the Action
        /// text. Changes are written straight into the model as rows are read, so a failure part
        /// way through leaves earlier rows applied.
        /// </summary>
        private void OnImportClassSettingsPropertyHints(
            object? sender,
            EventArgs ev)
        {
            OpenFileDialog ofdlg = new OpenFileDialog();
            // Filter index 1 selects .xls and index 2 selects .xlsx; only the labels are
            // translated, and the patterns stay fixed.
            ofdlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
            ofdlg.CheckFileExists = true;
            ofdlg.RestoreDirectory = true;

            DialogResult dlgResult = ofdlg.ShowDialog();
            ofdlg.Dispose();
            if (dlgResult != DialogResult.OK)
            { return; }

            // The confirmation comes after the file is chosen and before anything is read, because
            // the import edits the model in place with no undo.
            if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.OperCanNotBeUndone)))
            { return; }

            string fileName = ofdlg.FileName;

            // Collects one row for each spreadsheet row that either changed the model or could not
            // be matched; it becomes the HTML report. Its columns mirror the spreadsheet columns,
            // plus an Action column that says what happened.
            AlfaDataSet diffAlfaSet = new AlfaDataSet();
            diffAlfaSet.ModelSource = MS;

            diffAlfaSet.AddColumn("Class Name", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("Class Caption", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("Class Setting", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("Property Name", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("Property Caption", AlfaValueType.String, false);

            diffAlfaSet.AddColumn("Property Hint", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("Property Accessibility", AlfaValueType.String, false);

            diffAlfaSet.AddColumn("Action", AlfaValueType.String, false);

            // The cursor is reset on the success path before any message, and in the outer catch
            // on failure.
            Cursor = Cursors.WaitCursor;
            try
            {
                // ** Creates Alfa recordset from Excel file
                AlfaExcelImport exImport = new AlfaExcelImport();
                // Columns are fetched by name below, so the data set read from the file must
                // contain columns with exactly these names.
                AlfaDataSet? xlsAlfaSet = exImport.ReadDataSet(fileName);

                // ** Processes every row
                for (int i = 0; i < xlsAlfaSet.Count; i++)
                {
                    // Every value is read as a string, so the comparisons further down are exact,
                    // case-sensitive text comparisons.
                    string className = xlsAlfaSet.GetString(i, "Class Name");
                    string classCaption = xlsAlfaSet.GetString(i, "Class Caption");
                    string classSettingName = xlsAlfaSet.GetString(i, "Class Setting");
                    string propName = xlsAlfaSet.GetString(i, "Property Name");
                    string propCaption = xlsAlfaSet.GetString(i, "Property Caption");

                    string propHint = xlsAlfaSet.GetString(i, "Property Hint");
                    // Accessibility is only copied into the report; it is never written to the
                    // model.
                    string accessibility = xlsAlfaSet.GetString(i, "Property Accessibility");

                    // ** Finds necessary objects in target model
                    AlfaClassSettings? targetClassSettings = MS.ViewManager.ClassSettingsArray.FindByName(classSettingName);
                    // A missing class setting is logged with a salmon background and the row is
                    // skipped. The same pattern repeats below for a missing class and for a
                    // missing property.
                    if (targetClassSettings == null)
                    {
                        diffAlfaSet.AddEmptyRow();
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Name", className);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Caption", classCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Setting", classSettingName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Name", propName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Caption", propCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Hint", propHint);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Accessibility", accessibility);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Action", "Class setting does not exist in target model");
                        diffAlfaSet.Rows[diffAlfaSet.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);

                        continue;
                    }

                    // The class is looked up across the whole model, independently of the class
                    // setting found above.
                    AlfaClass? clsTar = MS.FindClassByName(className);
                    if (clsTar == null)
                    {
                        diffAlfaSet.AddEmptyRow();
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Name", className);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Caption", classCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Setting", classSettingName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Name", propName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Caption", propCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Hint", propHint);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Accessibility", accessibility);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Action", "Class does not exist in target model");
                        diffAlfaSet.Rows[diffAlfaSet.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);

                        continue;
                    }

                    // This only confirms that the property exists on the class; the hint itself is
                    // stored in the class setting, not on the property.
                    AlfaClassProp? targetProp = clsTar.GlobalProperties.Find(propName);
                    if (targetProp == null)
                    {
                        diffAlfaSet.AddEmptyRow();
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Name", className);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Caption", classCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Setting", classSettingName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Name", propName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Caption", propCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Hint", propHint);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Accessibility", accessibility);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Action", "Class Property does not exist in target model");
                        diffAlfaSet.Rows[diffAlfaSet.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);

                        continue;
                    }

                    // ** Compares values of hints

                    string oldHint = "";
                    // With no stored settings both old values stay empty. Any non-empty hint or
                    // caption in the sheet then counts as a difference and creates a settings
                    // entry, while a sheet row with both cells blank changes nothing.
                    string oldCaption = "";
                    // Entries are keyed by the pair of class name and property name inside one
                    // class setting; the first match is used.
                    AlfaClassPropSettings? settings = targetClassSettings.Properties.Find(p => p.ClassName == className && p.PropName == propName);
                    if (settings != null)
                    {
                        oldHint = settings.Hint;
                        oldCaption = settings.Caption;
                    }

                    bool hintIsDifferent = propHint != oldHint;
                    bool captionIsDifferent = propCaption != oldCaption;
                    // Example: the stored hint is "Total" and the stored caption is "Sum". A sheet
                    // hint of "Total amount" with caption "Sum" gives hintIsDifferent true and
                    // captionIsDifferent false, so only Hint is replaced and Action reads "Hint
                    // has been changed".
                    if (hintIsDifferent || captionIsDifferent)
                    {
                        if (settings == null)
                        {
                            // The new entry is added to the list before its keys are filled in. It
                            // takes its access right from the class, not from the spreadsheet's
                            // accessibility column.
                            settings = new AlfaClassPropSettings();
                            targetClassSettings.Properties.Add(settings);
                            settings.ClassName = className;
                            settings.PropName = propName;

                            PropAccessRight accessRight = clsTar.GetPropAccessRight(propName);
                            settings.AccessRight = accessRight;
                        }

                        string actionMessage = "";

                        // Exactly one branch runs, because the enclosing if guarantees that at
                        // least one flag is true.
                        if (hintIsDifferent && (captionIsDifferent))
                        {
                            settings.Hint = propHint;
                            settings.Caption = propCaption;
                            actionMessage = "Hint and Caption changed";
                        }
                        else if (hintIsDifferent)
                        {
                            settings.Hint = propHint;
                            actionMessage = "Hint has been changed";
                        }
                        else if (captionIsDifferent)
                        {
                            settings.Caption = propCaption;
                            actionMessage = "Caption has been changed";
                        }
                        // Marks the class setting dirty and hands it to the view manager.
                        // ChangeObject runs once per changed row, so a setting touched by several
                        // rows is passed several times.
                        targetClassSettings.Changed = true;

                        MS.ViewManager.ChangeObject(targetClassSettings);
                        MS.ExpandManager.Changed = true;

                        // Changed rows get no RowInfo, so they keep the default colours and stand
                        // apart from the salmon lookup failures.
                        diffAlfaSet.AddEmptyRow();
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Name", className);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Caption", classCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Class Setting", classSettingName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Name", propName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Caption", propCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Hint", propHint);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Property Accessibility", accessibility);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Action", actionMessage);
                    }
                }

                // Reset here because both the info message and the report path that follow return
                // without passing through the catch.
                Cursor = Cursors.Default;

                // An empty report means every row matched and already held the same text; the
                // number shown is the count of rows read from the file.
                if (diffAlfaSet.Count == 0)
                {
                    AlfaGui.ShowInfo(String.Format(Tr.Translate("{0} records have been read. No differences have been found."), xlsAlfaSet.Count));
                    return;
                }

                // ** Shows differences
                FileInfo fInfo = new FileInfo(fileName);
                // The report is named after the spreadsheet with its extension swapped, so
                // hints.xlsx becomes hints.html in the same folder.
                fileName = fileName.Replace(fInfo.Extension, ".html");

                // A failure while writing or opening the report shows only the message; model
                // changes already made stay in place.
                try
                {
                    PORenderSettings settingPO = new PORenderSettings();
                    AlfaDataSetHtmlWriter htmlWriter = new AlfaDataSetHtmlWriter(MS, settingPO);
                    htmlWriter.WriteHtml(fileName, diffAlfaSet);

                    // UseShellExecute opens the HTML file with the program the system associates
                    // with it. Dispose releases only this Process object, not the viewer that was
                    // opened.
                    Process proc = new Process();
                    proc.StartInfo.RedirectStandardOutput = false;
                    proc.StartInfo.FileName = fileName;
                    proc.StartInfo.UseShellExecute = true;
                    proc.Start();

                    proc.Dispose();
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(ex.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or applying rows ends the import here, and the rows
                // processed before it have already been applied.
                Cursor = Cursors.Default;

                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
                return;
            }
        }

        /// <summary>
        /// Writes one spreadsheet row per enumeration item, repeating the enumeration's name,
        /// accessibility and workspace list on each row. The column names match those
        /// OnImportEnumerationHints reads, so an exported file can be edited and imported back.
        /// </summary>
        private void OnExportEnumerationHints(
            object? sender,
            EventArgs ev)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";

            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();
            if (result != DialogResult.OK)
            {
                return;
            }
            // Repaints the form after the dialog closes, before the export blocks the UI thread.
            Refresh();

            string fileName = dlg.FileName;

            Cursor = Cursors.WaitCursor;
            try
            {
                AlfaDataSet expAlfaSet = new AlfaDataSet();
                expAlfaSet.ModelSource = MS;
                expAlfaSet.AddColumn("EnumName", AlfaValueType.String, true);
                expAlfaSet.AddColumn("Accessibility", AlfaValueType.String, true);
                expAlfaSet.AddColumn("Workspaces", AlfaValueType.String, true);
                expAlfaSet.AddColumn("ItemValue", AlfaValueType.String, true);
                expAlfaSet.AddColumn("ItemCaption", AlfaValueType.String, true);
                expAlfaSet.AddColumn("ItemHint", AlfaValueType.String, true);

                // Enumerations are walked in manager order and items in item order; the later Sort
                // decides the final row order.
                for (int i = 0; i < MS.EnumManager.Enums.Count; i++)
                {
                    AlfaEnum aEnum = MS.EnumManager.Enums[i];
                    AlfaEnumItemArray items = aEnum.Items;

                    for (int j = 0; j < items.Count; j++)
                    {
                        AlfaEnumItem item = items[j];

                        expAlfaSet.AddEmptyRow();
                        expAlfaSet.PutValue(expAlfaSet.Count - 1, "EnumName", aEnum.Name);
                        expAlfaSet.PutValue(expAlfaSet.Count - 1, "Accessibility", aEnum.Accessibility.ToString());
                        // The workspace list is written as one comma-separated string.
                        expAlfaSet.PutValue(expAlfaSet.Count - 1, "Workspaces", aEnum.TechInfo.Workspaces.ToCommaString());
                        // NativeValue is the key that the import later passes to FindByNative to
                        // find this item again.
                        expAlfaSet.PutValue(expAlfaSet.Count - 1, "ItemValue", item.NativeValue);
                        expAlfaSet.PutValue(expAlfaSet.Count - 1, "ItemCaption", item.Caption);
                        expAlfaSet.PutValue(expAlfaSet.Count - 1, "ItemHint", item.Hint);
                    }
                }
                // Sorting happens before the header row is inserted, so the header stays at index
                // 0 instead of being sorted in among the data.
                expAlfaSet.Sort();
                // The header is an ordinary data row holding the column names; after this insert,
                // the first data row moves to index 1.
                expAlfaSet.InsertRow(0);
                expAlfaSet.PutValue(0, "EnumName", "EnumName");
                expAlfaSet.PutValue(0, "Accessibility", "Accessibility");
                expAlfaSet.PutValue(0, "Workspaces", "Workspaces");
                expAlfaSet.PutValue(0, "ItemValue", "ItemValue");
                expAlfaSet.PutValue(0, "ItemCaption", "ItemCaption");
                expAlfaSet.PutValue(0, "ItemHint", "ItemHint");

                AlfaExcelExport alfaExcelExport = new AlfaExcelExport();
                alfaExcelExport.Export(fileName, expAlfaSet, false);

                Cursor = Cursors.Default;

                AlfaGui.ShowInfo(String.Format(Tr.Translate("File {0} has been created."), fileName));
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;

                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
                return;
            }
        }


        /// <summary>
        /// Imports enumeration item hints and captions. Each row is matched first by enumeration
        /// name, then by item native value. Unmatched rows are logged in salmon and skipped, and
        /// matched rows with differing text are updated in place and logged with their Action.
        /// </summary>
        private void OnImportEnumerationHints(
            object? sender,
            EventArgs ev)
        {
            OpenFileDialog ofdlg = new OpenFileDialog();
            ofdlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
            ofdlg.CheckFileExists = true;
            ofdlg.RestoreDirectory = true;

            DialogResult dlgResult = ofdlg.ShowDialog();
            ofdlg.Dispose();
            if (dlgResult != DialogResult.OK)
            { return; }

            if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.OperCanNotBeUndone)))
            { return; }

            string fileName = ofdlg.FileName;

            AlfaDataSet diffAlfaSet = new AlfaDataSet();
            diffAlfaSet.ModelSource = MS;

            diffAlfaSet.AddColumn("EnumName", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("Accessibility", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("Workspaces", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("ItemValue", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("ItemCaption", AlfaValueType.String, false);
            diffAlfaSet.AddColumn("ItemHint", AlfaValueType.String, false);

            diffAlfaSet.AddColumn("Action", AlfaValueType.String, false);

            Cursor = Cursors.WaitCursor;
            try
            {

                AlfaExcelImport exImport = new AlfaExcelImport();
                // Columns are fetched by the same names that OnExportEnumerationHints writes.
                AlfaDataSet? tmpAlfaSet = exImport.ReadDataSet(fileName);

                // ** Processes every row
                for (int i = 0; i < tmpAlfaSet.Count; i++)
                {
                    string enumName = tmpAlfaSet.GetString(i, "EnumName");
                    string accessibility = tmpAlfaSet.GetString(i, "Accessibility");
                    // Accessibility and workspaces are only echoed into the report.
                    string workspaces = tmpAlfaSet.GetString(i, "Workspaces");

                    string itemValue = tmpAlfaSet.GetString(i, "ItemValue");
                    string itemCaption = tmpAlfaSet.GetString(i, "ItemCaption");
                    string itemHint = tmpAlfaSet.GetString(i, "ItemHint");

                    // ** Finds necessary objects in target model

                    AlfaEnum? enumTar = MS.EnumManager.FindEnum(enumName);
                    // An unknown enumeration skips the row, and its items are not searched.
                    if (enumTar == null)
                    {
                        diffAlfaSet.AddEmptyRow();
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "EnumName", enumName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Accessibility", accessibility);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Workspaces", workspaces);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "ItemValue", itemValue);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "ItemCaption", itemCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "ItemHint", itemHint);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Action", "Enumeration does not exist in target model");
                        diffAlfaSet.Rows[diffAlfaSet.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);

                        continue;
                    }

                    // Items are matched by their native value as text, the same string the export
                    // writes to ItemValue.
                    AlfaEnumItem? itemTar = enumTar.Items.FindByNative(itemValue);
                    if (itemTar == null)
                    {
                        diffAlfaSet.AddEmptyRow();
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "EnumName", enumName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Accessibility", accessibility);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Workspaces", workspaces);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "ItemValue", itemValue);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "ItemCaption", itemCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "ItemHint", itemHint);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Action", "Enumeration Item does not exists in target model");
                        diffAlfaSet.Rows[diffAlfaSet.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);

                        continue;
                    }

                    // ** Compares values of hints

                    string propHint = tmpAlfaSet.GetString(i, "ItemHint");
                    // These read the same cells as itemHint and itemCaption, so the values
                    // compared are the spreadsheet's own text.
                    string propCaption = tmpAlfaSet.GetString(i, "ItemCaption");

                    // Unlike the class-setting import there is nothing to create: the item exists,
                    // so its own Hint and Caption are compared and overwritten directly. Example:
                    // item caption "Open", sheet caption "Opened" and equal hints mean only
                    // Caption is set, and Action reads "Caption has been changed".
                    bool hintIsDifferent = propHint != itemTar.Hint;
                    bool captionIsDifferent = propCaption != itemTar.Caption;
                    if (hintIsDifferent || captionIsDifferent)
                    {
                        string actionMessage = "";
                        if (hintIsDifferent && (captionIsDifferent))
                        {
                            itemTar.Hint = propHint;
                            itemTar.Caption = propCaption;
                            actionMessage = "Hint and Caption changed";
                        }
                        else if (hintIsDifferent)
                        {
                            itemTar.Hint = propHint;
                            actionMessage = "Hint has been changed";
                        }
                        else if (captionIsDifferent)
                        {
                            itemTar.Caption = propCaption;
                            actionMessage = "Caption has been changed";
                        }
                        // Only the enumeration is flagged per row; the model-wide flags are set
                        // once after the loop.
                        enumTar.Changed = true;

                        diffAlfaSet.AddEmptyRow();
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "EnumName", enumName);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Accessibility", accessibility);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Workspaces", workspaces);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "ItemValue", itemValue);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "ItemCaption", itemCaption);
                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "ItemHint", itemHint);

                        diffAlfaSet.PutValue(diffAlfaSet.Rows.Count - 1, "Action", actionMessage);
                    }
                }

                Cursor = Cursors.Default;

                if (diffAlfaSet.Count == 0)
                {
                    AlfaGui.ShowInfo(String.Format(Tr.Translate("{0} records have been read. No differences have been found."), tmpAlfaSet.Count));
                    return;
                }

                // Set whenever the report has any row, including rows that only record a missing
                // enumeration or item.
                MS.ExpandManager.Changed = true;
                MS.ExpandManager.ClassModelManager.EnumChanged = true;

                // ** Shows differences
                FileInfo fInfo = new FileInfo(fileName);
                // Same naming as in the class-setting import: the report sits beside the
                // spreadsheet with an .html extension.
                fileName = fileName.Replace(fInfo.Extension, ".html");
                try
                {
                    PORenderSettings settingPO = new PORenderSettings();
                    AlfaDataSetHtmlWriter htmlWriter = new AlfaDataSetHtmlWriter(MS, settingPO);
                    htmlWriter.WriteHtml(fileName, diffAlfaSet);

                    Process proc = new Process();
                    proc.StartInfo.RedirectStandardOutput = false;
                    proc.StartInfo.FileName = fileName;
                    proc.StartInfo.UseShellExecute = true;
                    proc.Start();

                    proc.Dispose();
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(ex.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;

                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
                return;
            }
        }

        /// <summary>
        /// Exports each view's type, name, caption, comment and usage type to a spreadsheet, one
        /// row per view. The rows are sorted and headed the same way as in the enumeration export.
        /// </summary>
        private void OnExportViewDescriptions(
            object? sender,
            EventArgs ev)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";

            DialogResult result = dlg.ShowDialog();
            dlg.Dispose();
            if (result != DialogResult.OK)
            {
                return;
            }
            Refresh();

            string fileName = dlg.FileName;

            Cursor = Cursors.WaitCursor;
            try
            {
                AlfaDataSet expAlfaSet = new AlfaDataSet();
                expAlfaSet.ModelSource = MS;

                expAlfaSet.AddColumn("ViewType", AlfaValueType.String, true);
                expAlfaSet.AddColumn("View", AlfaValueType.String, true);
                expAlfaSet.AddColumn("ViewCaption", AlfaValueType.String, false);
                // Description is the only Text column, and it is filled from the view's Comment.
                expAlfaSet.AddColumn("Description", AlfaValueType.Text, false);
                expAlfaSet.AddColumn("UsageType", AlfaValueType.String, false);

                // Every view in the view manager gets exactly one row, whatever its type.
                for (int i = 0; i < MS.ViewManager.Views.Count; i++)
                {
                    AlfaViewDef view = MS.ViewManager.Views[i];

                    expAlfaSet.AddEmptyRow();
                    expAlfaSet.PutValue(expAlfaSet.Count - 1, "ViewType", view.Type.ToString());
                    expAlfaSet.PutValue(expAlfaSet.Count - 1, "View", view.Name);
                    expAlfaSet.PutValue(expAlfaSet.Count - 1, "ViewCaption", view.Caption);
                    expAlfaSet.PutValue(expAlfaSet.Count - 1, "Description", view.Comment);
                    expAlfaSet.PutValue(expAlfaSet.Count - 1, "UsageType", view.UsageType.ToString());
                }
                // Inserting the header after the sort keeps it first, as in the enumeration
                // export.
                expAlfaSet.Sort();
                expAlfaSet.InsertRow(0);
                expAlfaSet.PutValue(0, "ViewType", "ViewType");
                expAlfaSet.PutValue(0, "View", "View");
                expAlfaSet.PutValue(0, "ViewCaption", "ViewCaption");
                expAlfaSet.PutValue(0, "Description", "Description");
                expAlfaSet.PutValue(0, "UsageType", "UsageType");

                AlfaExcelExport alfaExcelExport = new AlfaExcelExport();
                alfaExcelExport.Export(fileName, expAlfaSet, false);

                Cursor = Cursors.Default;

                AlfaGui.ShowInfo(String.Format(Tr.Translate("File {0} has been created."), fileName));
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;

                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
                return;
            }
        }
        #endregion

    }
}
