/*
 * Lets a developer move property hints and captions of the loaded model (MS) out to Excel
 * workbooks and back in. The two export handlers build an AlfaDataSet from the model, sort it, put
 * a header row at the top and write it with AlfaExcelExport. The two import handlers read a
 * workbook with AlfaExcelImport and match each row to a class and a property by name. They write
 * back hint and caption values that differ, and they collect one report row for each change and
 * for each row that could not be matched. A non-empty report flags MS.ExpandManager as changed,
 * and the report is saved as HTML beside the workbook and opened through the shell. Every handler
 * sets the wait cursor while it works and resets it on both its success and its failure paths.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Excel;
using BellaTra;
using AlfaWin;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;


namespace EvlaVex
{
	/// <summary>
	/// Main form of developer studio
	/// </summary>
	public partial class AlfaDeveloperMainForm : Form
	{
        #region EVENT HANDLERS

        /// <summary>
        /// Imports global hints and captions. Each workbook row is matched to a class by ClassName
        /// and to a property in cls.Properties by PropertyName; differing PropertyHint and
        /// PropertyCaption values are written into the model and listed in an HTML report. Rows
        /// that match and whose values are equal produce no report row at all.
        /// </summary>
        private void OnImportClassPropertyHints(object sender, EventArgs ev)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // The filter offers .xls and .xlsx as two separate choices; only the labels go through
            // Tr.Translate, the file patterns stay literal.
            dlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
            dlg.CheckFileExists = true;
            dlg.RestoreDirectory = true;

            DialogResult res = dlg.ShowDialog();
            // The dialog is disposed right after it closes; afterwards only the returned
            // DialogResult and FileName are used.
            dlg.Dispose();

            if (res != DialogResult.OK)
                return;

            // The user must confirm the restart warning; answering no cancels before the workbook
            // is read, so the model is left untouched.
            if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.RestartAfterPropertyHintsLoaded)))
                return;

            string fileName = dlg.FileName;

            // Report table: each row copies the sheet values and adds an Action text. It stays
            // empty when nothing differs and nothing fails, which the Count check after the loop
            // relies on.
            AlfaDataSet output = new AlfaDataSet();
            output.ModelSource = MS;

            output.AddColumn("ClassName", AlfaValueType.String, false);
            output.AddColumn("ClassCaption", AlfaValueType.String, false);
            output.AddColumn("PropertyName", AlfaValueType.String, false);
            output.AddColumn("PropertyCaption", AlfaValueType.String, false);
            output.AddColumn("PropertyHint", AlfaValueType.String, false);
            output.AddColumn("Accessibility", AlfaValueType.String, false);
            output.AddColumn("Workspaces", AlfaValueType.String, false);
            output.AddColumn("Action", AlfaValueType.String, false);

            // Every path after this point restores the default cursor: the success path after the
            // loop, and the outer catch for any exception.
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // The loop below reads cells by column name, so the workbook must contain
                // ClassName, ClassCaption, PropertyName, PropertyCaption, PropertyHint,
                // Accessibility and Workspaces columns.
                AlfaDataSet ds = new AlfaExcelImport().ReadDataSet(fileName);

                // Rows are handled one by one; a row that fails to match only adds a report row
                // and does not stop the rows after it.
                for (int row = 0; row < ds.Count; row++)
                {
                    // These seven values go into the report unchanged, so the report shows what
                    // the sheet contained, not the model's values before the import.
                    string className = ds.GetString(row, "ClassName");
                    string classCaption = ds.GetString(row, "ClassCaption");
                    string propName = ds.GetString(row, "PropertyName");
                    string propCaption = ds.GetString(row, "PropertyCaption");
                    string propHint = ds.GetString(row, "PropertyHint");
                    string accessibility = ds.GetString(row, "Accessibility");
                    string strWorkspaces = ds.GetString(row, "Workspaces");



                    // First, lookading for class
                    AlfaClass cls = MS.FindClassByName(className);
                    
                    // Unknown class: the row is reported with a failure Action and the loop moves
                    // on without touching the model.
                    if(cls == null)
                    {
                        // Each report row is appended first and then filled through index
                        // output.Rows.Count - 1, which is the row just added.
                        output.AddEmptyRow();
                        output.PutValue( output.Rows.Count-1, "ClassName", className);
                        output.PutValue(output.Rows.Count - 1, "ClassCaption", classCaption);
                        output.PutValue(output.Rows.Count - 1, "PropertyName", propName);
                        output.PutValue(output.Rows.Count - 1, "PropertyCaption", propCaption);
                        output.PutValue(output.Rows.Count - 1, "PropertyHint", propHint);
                        output.PutValue(output.Rows.Count - 1, "Accessibility", accessibility);
                        output.PutValue(output.Rows.Count - 1, "Workspaces", strWorkspaces);
                        output.PutValue(output.Rows.Count - 1, "Action", "Class does not exists in target model");
                        // Only failure rows get a RowInfo (Black, Salmon); change rows keep the
                        // default look, which is how the HTML report sets failures apart.
                        output.Rows[output.Rows.Count-1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
                    }
                    else
                    {
                        // Second, looking for class property
                        AlfaProperty prop = cls.Properties.Find(propName);

                        // The property lookup here uses cls.Properties, whereas the local import
                        // searches cls.GlobalProperties.
                        if(prop == null)
                        {
                            output.AddEmptyRow();
                            output.PutValue(output.Rows.Count - 1, "ClassName", className);
                            output.PutValue(output.Rows.Count - 1, "ClassCaption", classCaption);
                            output.PutValue(output.Rows.Count - 1, "PropertyName", propName);
                            output.PutValue(output.Rows.Count - 1, "PropertyCaption", propCaption);
                            output.PutValue(output.Rows.Count - 1, "PropertyHint", propHint);
                            output.PutValue(output.Rows.Count - 1, "Accessibility", accessibility);
                            output.PutValue(output.Rows.Count - 1, "Workspaces", strWorkspaces);
                            output.PutValue(output.Rows.Count - 1, "Action", "Class Property does not exists in target model");
                            output.Rows[output.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
                        }
                        else
                        {
                            // Third, check changes
                            string newHint = ds.GetString(row, "PropertyHint");
                            // newHint and newCaption read the same cells as propHint and
                            // propCaption above.
                            string newCaption = ds.GetString(row, "PropertyCaption");

                            // The comparison is string inequality, so a difference only in letter
                            // case or in trailing spaces also counts as a change.
                            bool hintChanged = newHint != prop.Hint;
                            bool captionChnaged = newCaption != prop.Caption;

                            if(hintChanged || captionChnaged)
                            {
                                string strAction = "";
                                // Example: the sheet hint is "Net price", the model hint is
                                // "Price" and the captions are equal. Only hintChanged is true, so
                                // only prop.Hint is assigned and Action becomes "Hint has been
                                // changed".
                                if (hintChanged && captionChnaged)
                                {
                                    prop.Hint = newHint;
                                    prop.Caption = newCaption;
                                    strAction = "Hint and Caption changed";
                                }
                                else if (hintChanged)
                                {
                                    prop.Hint = newHint;
                                    strAction = "Hint has been changed";
                                }
                                else if (captionChnaged)
                                {
                                    prop.Caption = newCaption;
                                    strAction = "Caption has been changed";
                                }

                                // The class is marked changed once for each modified row, so a
                                // class with several changed properties is marked several times.
                                MS.ExpandManager.ClassModelManager.SetClassChanged(cls);

                                output.AddEmptyRow();
                                output.PutValue(output.Rows.Count - 1, "ClassName", className);
                                output.PutValue(output.Rows.Count - 1, "ClassCaption", classCaption);
                                output.PutValue(output.Rows.Count - 1, "PropertyName", propName);
                                output.PutValue(output.Rows.Count - 1, "PropertyCaption", propCaption);
                                output.PutValue(output.Rows.Count - 1, "PropertyHint", propHint);
                                output.PutValue(output.Rows.Count - 1, "Accessibility", accessibility);
                                output.PutValue(output.Rows.Count - 1, "Workspaces", strWorkspaces);
                                output.PutValue(output.Rows.Count - 1, "Action", strAction);
                            }
                        }
                    }
                }

                // The cursor is reset before reporting, so it is normal while the message boxes
                // and the opened report appear.
                this.Cursor = System.Windows.Forms.Cursors.Default;



                // Report

                if (output.Count == 0)
                {
                    // An empty report means every row matched and equaled the model; ds.Count is
                    // the number of sheet rows read, e.g. 40 such rows give "40 records have been
                    // read...". Returning here skips the Changed flag and the HTML file.
                    AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} records have been read. No differences have been found."), ds.Count));
                    return;
                }



                // This line runs whenever the report has any row, including rows that only report
                // a missing class or property.
                MS.ExpandManager.Changed = true;


                // write worksheet
                // The report is written next to the imported workbook, e.g. "D:\hints\global.xls"
                // gives "D:\hints\global.html".
                fileName = Path.ChangeExtension(fileName, ".html");

                // This inner try covers only writing and opening the HTML. Model changes made
                // above stay applied when it fails, and the error is shown without a stack trace.
                try
                {
                    PORenderSettings settings = new PORenderSettings();
                    (new AlfaDataSetHtmlWriter(MS, settings)).WriteHtml(fileName, output);

                    // UseShellExecute = true makes the system open the .html file with its
                    // associated application instead of trying to run it as a program.
                    ProcessStartInfo info = new ProcessStartInfo()
                    {
                        RedirectStandardOutput = false,
                        FileName = fileName,
                        UseShellExecute = true
                    };

                    Process process = new Process() { StartInfo = info };
                    process.Start();
                    // Disposing the Process object only releases what this code holds; the viewer
                    // that was opened keeps running.
                    process.Dispose();
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(ex.Message);
                }
            }
            catch (Exception ex)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                // Errors while reading or applying the workbook show the message and the stack
                // trace; changes already applied to earlier rows are not undone.
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Exports local settings. For each class in MS.Classes it lists the properties of
        /// cls.GlobalProperties for which IsOwnProperty is false, with their global caption, hint
        /// and accessibility. When the class holds local settings for that property name, the row
        /// also carries the local caption, hint and group. The resulting layout is the one
        /// OnImportLocalClassPropertyHints reads back.
        /// </summary>
        private void OnExportLocalClassPropertyHints(object sender, EventArgs ev)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // Unlike the import dialogs, this filter text is not translated.
            dlg.Filter = "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";

            DialogResult res = dlg.ShowDialog();
            dlg.Dispose();

            if (res != DialogResult.OK)
                return;

            // Repaints the form so the area under the closed dialog is redrawn before the export
            // blocks the UI thread.
            this.Refresh();
            string fileName = dlg.FileName;

            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AlfaDataSet ds = new AlfaDataSet();
                ds.ModelSource = MS;

                // These column names are also written as the header labels in row 0 and read by
                // name in the local import, so a rename has to be made in all three places.
                ds.AddColumn("ClassName", AlfaValueType.String, true);
                ds.AddColumn("ClassCaption", AlfaValueType.String, true);
                ds.AddColumn("PropertyName", AlfaValueType.String, true);
                ds.AddColumn("PropertyCaption", AlfaValueType.String, true);
                ds.AddColumn("PropertyHint", AlfaValueType.String, true);
                ds.AddColumn("Accessibility", AlfaValueType.String, true);

                ds.AddColumn("LocalCaption", AlfaValueType.String, true);
                ds.AddColumn("LocalHint", AlfaValueType.String, true);
                ds.AddColumn("LocalGroup", AlfaValueType.String, true);


                for (int clsIdx = 0; clsIdx < MS.Classes.Count; clsIdx ++)
                {
                    AlfaClass cls = MS.Classes[clsIdx];
                    AlfaPropertyArray props = cls.GlobalProperties;

                    for (int propIdx = 0; propIdx < props.Count; propIdx++)
                    {
                        AlfaProperty aProp = props[propIdx];
                        // Own properties are skipped here; the local import rejects them with
                        // "Local Settings cannot be configured...", so every exported row can be
                        // imported back.
                        if (!cls.IsOwnProperty(aProp.Name))
                        {
                            ds.AddEmptyRow();
                            ds.PutValue(ds.Count - 1, "ClassName", cls.Name);
                            ds.PutValue(ds.Count - 1, "ClassCaption", cls.Caption);

                            ds.PutValue(ds.Count - 1, "PropertyName", aProp.Name);
                            ds.PutValue(ds.Count - 1, "PropertyCaption", aProp.Caption);
                            ds.PutValue(ds.Count - 1, "PropertyHint", aProp.Hint);
                            // Accessibility is written as the enum's ToString text; the imports
                            // only copy it into the report and never parse it.
                            ds.PutValue(ds.Count - 1, "Accessibility", aProp.Accessibility.ToString());

                            // Local settings are matched by property name; without a match, the
                            // three Local columns of this row are not written.
                            AlfaPropertyLocalSettings settings = cls.PropertyLocalSettings.Find(i => i.Name == aProp.Name);
                            if (settings != null)
                            {
                                ds.PutValue(ds.Count - 1, "LocalCaption", settings.Caption);
                                ds.PutValue(ds.Count - 1, "LocalHint", settings.Hint);
                                // The group is stored in its ToCommaString form, in one cell.
                                ds.PutValue(ds.Count - 1, "LocalGroup", settings.Group.ToCommaString());
                            }
                        }
                    }
                }


                // Sorting happens before the header row is inserted, so the header stays at index
                // 0 instead of being sorted in among the data rows.
                ds.Sort();
                // InsertRow(0) shifts every data row down by one; the header labels are then put
                // into that row like ordinary values.
                ds.InsertRow(0);

                ds.PutValue(0, "ClassName", "ClassName");
                ds.PutValue(0, "ClassCaption", "ClassCaption");
                ds.PutValue(0, "PropertyName", "PropertyName");
                ds.PutValue(0, "PropertyCaption", "PropertyCaption");
                ds.PutValue(0, "PropertyHint", "PropertyHint");
                ds.PutValue(0, "Accessibility", "Accessibility");

                ds.PutValue(0, "LocalCaption", "LocalCaption");
                ds.PutValue(0, "LocalHint", "LocalHint");
                ds.PutValue(0, "LocalGroup", "LocalGroup");


                new AlfaExcelExport().Export(fileName, ds, false);

                this.Cursor = System.Windows.Forms.Cursors.Default;



                // This message is reached only after Export returns; any failure of the export
                // goes to the catch below instead.
                AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been created."), fileName));
            }
            catch (Exception ex)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Imports local hints and captions. Rows are matched to a class by name and to a property
        /// in cls.GlobalProperties, and rows for own properties are rejected. For the remaining
        /// rows, the sheet's LocalHint and LocalCaption are compared with the class's local
        /// settings for that property and written where they differ. Confirmation, reporting, the
        /// Changed flag and the HTML output follow the same path as the global import.
        /// </summary>
        private void OnImportLocalClassPropertyHints(object sender, EventArgs ev)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
            dlg.CheckFileExists = true;
            dlg.RestoreDirectory = true;

            DialogResult res = dlg.ShowDialog();
            dlg.Dispose();

            if (res != DialogResult.OK)
                return;

            // As in the global import, declining here leaves the model untouched.
            if (!AlfaGui.ShowWarningYesNo(Tr.Translate(AlfaInfo.RestartAfterPropertyHintsLoaded)))
                return;

            string fileName = dlg.FileName;


            // The report columns match the local export layout plus Action; rows are added only
            // for failures and for changes.
            AlfaDataSet output = new AlfaDataSet();
            output.ModelSource = MS;

            output.AddColumn("ClassName", AlfaValueType.String, false);
            output.AddColumn("ClassCaption", AlfaValueType.String, false);
            output.AddColumn("PropertyName", AlfaValueType.String, false);
            output.AddColumn("PropertyCaption", AlfaValueType.String, false);
            output.AddColumn("PropertyHint", AlfaValueType.String, false);
            output.AddColumn("Accessibility", AlfaValueType.String, false);
            output.AddColumn("LocalCaption", AlfaValueType.String, false);
            output.AddColumn("LocalHint", AlfaValueType.String, false);
            output.AddColumn("LocalGroup", AlfaValueType.String, false);
            output.AddColumn("Action", AlfaValueType.String, false);




            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AlfaDataSet ds = new AlfaExcelImport().ReadDataSet(fileName);

                for (int row = 0; row < ds.Count; row++)
                {
                    string className = ds.GetString(row, "ClassName");
                    string classCaption = ds.GetString(row, "ClassCaption");
                    string propName = ds.GetString(row, "PropertyName");
                    string propCaption = ds.GetString(row, "PropertyCaption");
                    string propHint = ds.GetString(row, "PropertyHint");
                    string accessibility = ds.GetString(row, "Accessibility");
                    string localCaption = ds.GetString(row, "LocalCaption");
                    string localHint = ds.GetString(row, "LocalHint");
                    string localGroup = ds.GetString(row, "LocalGroup");


                    // First, lookading for class
                    AlfaClass cls = MS.FindClassByName(className);

                    // Unknown class: the row is reported as a failure and no local settings are
                    // created.
                    if (cls == null)
                    {
                        output.AddEmptyRow();
                        output.PutValue(output.Rows.Count - 1, "ClassName", className);
                        output.PutValue(output.Rows.Count - 1, "ClassCaption", classCaption);
                        output.PutValue(output.Rows.Count - 1, "PropertyName", propName);
                        output.PutValue(output.Rows.Count - 1, "PropertyCaption", propCaption);
                        output.PutValue(output.Rows.Count - 1, "PropertyHint", propHint);
                        output.PutValue(output.Rows.Count - 1, "Accessibility", accessibility);
                        output.PutValue(output.Rows.Count - 1, "LocalCaption", localCaption);
                        output.PutValue(output.Rows.Count - 1, "LocalHint", localHint);
                        output.PutValue(output.Rows.Count - 1, "LocalGroup", localGroup);
                        output.PutValue(output.Rows.Count - 1, "Action", "Class does not exist in target model");
                        output.Rows[output.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
                    }
                    else
                    {
                        // Second, looking for class property
                        AlfaProperty prop = cls.GlobalProperties.Find(propName);

                        // The property is searched in GlobalProperties, so a property listed by
                        // the local export can be found here even though IsOwnProperty is false
                        // for it.
                        if (prop == null)
                        {
                            output.AddEmptyRow();
                            output.PutValue(output.Rows.Count - 1, "ClassName", className);
                            output.PutValue(output.Rows.Count - 1, "ClassCaption", classCaption);
                            output.PutValue(output.Rows.Count - 1, "PropertyName", propName);
                            output.PutValue(output.Rows.Count - 1, "PropertyCaption", propCaption);
                            output.PutValue(output.Rows.Count - 1, "PropertyHint", propHint);
                            output.PutValue(output.Rows.Count - 1, "Accessibility", accessibility);
                            output.PutValue(output.Rows.Count - 1, "LocalCaption", localCaption);
                            output.PutValue(output.Rows.Count - 1, "LocalHint", localHint);
                            output.PutValue(output.Rows.Count - 1, "LocalGroup", localGroup);
                            output.PutValue(output.Rows.Count - 1, "Action", "Class Property does not exist in target model");
                            output.Rows[output.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
                        }
                        else if (cls.IsOwnProperty(prop.Name))
                        {
                            // Own properties cannot carry local settings; such rows are reported
                            // as failures and never reach GetCreatePropertyLocalSettings.
                            output.AddEmptyRow();
                            output.PutValue(output.Rows.Count - 1, "ClassName", className);
                            output.PutValue(output.Rows.Count - 1, "ClassCaption", classCaption);
                            output.PutValue(output.Rows.Count - 1, "PropertyName", propName);
                            output.PutValue(output.Rows.Count - 1, "PropertyCaption", propCaption);
                            output.PutValue(output.Rows.Count - 1, "PropertyHint", propHint);
                            output.PutValue(output.Rows.Count - 1, "Accessibility", accessibility);
                            output.PutValue(output.Rows.Count - 1, "LocalCaption", localCaption);
                            output.PutValue(output.Rows.Count - 1, "LocalHint", localHint);
                            output.PutValue(output.Rows.Count - 1, "LocalGroup", localGroup);
                            output.PutValue(output.Rows.Count - 1, "Action", "Local Settings cannot be configured for this class property");
                            output.Rows[output.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
                        }
                        else
                        {
                            // Third, check changes
                            AlfaPropertyLocalSettings settings =  cls.PropertyLocalSettings.Find(i => i.Name == propName);
                            // When no entry exists, a new AlfaPropertyLocalSettings is used only
                            // for the comparison below. It is not attached to the class, so an
                            // unchanged row creates nothing.
                            if(settings == null)
                            {
                                settings = new AlfaPropertyLocalSettings();
                            }

                            // Only LocalHint and LocalCaption are compared and applied in this
                            // branch.
                            string newHint = ds.GetString(row, "LocalHint");
                            string newCaption = ds.GetString(row, "LocalCaption");

                            // Against a fresh settings object, the sheet values are compared with
                            // its initial Hint and Caption, so a property without local settings
                            // counts as changed whenever the sheet differs from those initial
                            // values.
                            bool hintChanged = newHint != settings.Hint;
                            bool captionChnaged = newCaption != settings.Caption;

                            if (hintChanged || captionChnaged)
                            {
                                // The settings object that gets modified is fetched or created on
                                // the class only now, once a difference is known; the temporary
                                // object from above is not reused.
                                AlfaPropertyLocalSettings s = cls.GetCreatePropertyLocalSettings(prop.Name);

                                string strAction = "";
                                // Example: the existing local caption is "Qty", the sheet
                                // LocalCaption is "Quantity" and the hints are equal. Only
                                // s.Caption is set, and Action reads "Caption has been changed".
                                if (hintChanged && captionChnaged)
                                {
                                    s.Hint = newHint;
                                    s.Caption = newCaption;
                                    strAction = "Hint and Caption changed";
                                }
                                else if (hintChanged)
                                {
                                    s.Hint = newHint;
                                    strAction = "Hint has been changed";
                                }
                                else if (captionChnaged)
                                {
                                    s.Caption = newCaption;
                                    strAction = "Caption has been changed";
                                }

                                MS.ExpandManager.ClassModelManager.SetClassChanged(cls);

                                output.AddEmptyRow();
                                output.PutValue(output.Rows.Count - 1, "ClassName", className);
                                output.PutValue(output.Rows.Count - 1, "ClassCaption", classCaption);
                                output.PutValue(output.Rows.Count - 1, "PropertyName", propName);
                                output.PutValue(output.Rows.Count - 1, "PropertyCaption", propCaption);
                                output.PutValue(output.Rows.Count - 1, "PropertyHint", propHint);
                                output.PutValue(output.Rows.Count - 1, "Accessibility", accessibility);
                                output.PutValue(output.Rows.Count - 1, "LocalCaption", localCaption);
                                output.PutValue(output.Rows.Count - 1, "LocalHint", localHint);
                                output.PutValue(output.Rows.Count - 1, "LocalGroup", localGroup);
                                output.PutValue(output.Rows.Count - 1, "Action", strAction);
                            }
                        }
                    }
                }

                this.Cursor = System.Windows.Forms.Cursors.Default;



                // Report

                if (output.Count == 0)
                {
                    // The same empty-report rule as in the global import applies: return without
                    // setting Changed and without writing HTML.
                    AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} records have been read. No differences have been found."), ds.Count));
                    return;
                }



                MS.ExpandManager.Changed = true;


                // write worksheet
                // The report is written next to the imported workbook, e.g. "D:\hints\local.xlsx"
                // gives "D:\hints\local.html".
                fileName = Path.ChangeExtension(fileName, ".html");

                // A failure here leaves the applied local settings in place and reports only the
                // exception message.
                try
                {
                    PORenderSettings settings = new PORenderSettings();
                    (new AlfaDataSetHtmlWriter(MS, settings)).WriteHtml(fileName, output);

                    ProcessStartInfo info = new ProcessStartInfo()
                    {
                        RedirectStandardOutput = false,
                        FileName = fileName,
                        UseShellExecute = true
                    };

                    Process process = new Process() { StartInfo = info };
                    process.Start();
                    process.Dispose();
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(ex.Message);
                }
                
            }
            catch (Exception ex)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Exports class-setting overrides. For each entry in MS.ViewManager.ClassSettingsArray it
        /// writes one row per property setting whose class and property can be resolved in the
        /// model. Each row combines the setting's own hint and caption with the model property's
        /// accessibility.
        /// </summary>
        private void OnExportClassSettingsPropertyHints(object sender, EventArgs ev)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";

            DialogResult res = dlg.ShowDialog();
            dlg.Dispose();

            if (res != DialogResult.OK)
                return;

            this.Refresh();
            string fileName = dlg.FileName;

            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                AlfaDataSet ds = new AlfaDataSet();
                ds.ModelSource = MS;

                ds.AddColumn("ClassName", AlfaValueType.String, true);
                ds.AddColumn("ClassCaption", AlfaValueType.String, true);
                ds.AddColumn("ClassSetting", AlfaValueType.String, true);
                ds.AddColumn("PropertyName", AlfaValueType.String, true);
                ds.AddColumn("ClassSettingPropertyHint", AlfaValueType.String, true);
                ds.AddColumn("ClassSettingPropertyCaption", AlfaValueType.String, true);
                ds.AddColumn("Accessibility", AlfaValueType.String, true);


                foreach (AlfaClassSettings cs in MS.ViewManager.ClassSettingsArray)
                {
                    // The class is resolved by exact Name equality; settings whose class name
                    // matches no class add no rows.
                    AlfaClass cls = MS.Classes.Find(c => { return c.Name == cs.ClassName; });

                    if (cls is null)
                        continue;

                    // Settings without a property list add no rows.
                    if (cs.Properties is null)
                        continue;

                    foreach (AlfaClassPropSettings csp in cs.Properties)
                    {
                        // Property settings naming a property absent from GlobalProperties are
                        // skipped, so the workbook can hold fewer rows than there are stored
                        // settings.
                        AlfaProperty prop = cls.GlobalProperties.Find(csp.PropName);

                        if (prop is null)
                            continue;

                        ds.AddEmptyRow();
                        ds.PutValue(ds.Count - 1, "ClassName", cls.Name);
                        ds.PutValue(ds.Count - 1, "ClassCaption", cls.Caption);


                        ds.PutValue(ds.Count - 1, "ClassSetting", cs.Name);
                        ds.PutValue(ds.Count - 1, "PropertyName", csp.PropName);
                        ds.PutValue(ds.Count - 1, "ClassSettingPropertyHint", csp.Hint);
                        ds.PutValue(ds.Count - 1, "ClassSettingPropertyCaption", csp.Caption);
                        // Accessibility comes from the model property, while hint and caption come
                        // from the class-setting entry csp.
                        ds.PutValue(ds.Count - 1, "Accessibility", prop.Accessibility.ToString());
                    }
                }
               

                ds.Sort();
                ds.InsertRow(0);

                // These header labels are display text with spaces and differ from the column
                // names, unlike the local export, whose header row repeats the column names.
                ds.PutValue(0, "ClassName", "Class Name");
                ds.PutValue(0, "ClassCaption", "Class Caption");
                ds.PutValue(0, "ClassSetting", "Class Setting");
                ds.PutValue(0, "PropertyName", "Property Name");
                // Values are put by column name, so writing the caption label before the hint
                // label does not matter: each label lands in its named column.
                ds.PutValue(0, "ClassSettingPropertyCaption", "Property Caption");
                ds.PutValue(0, "ClassSettingPropertyHint", "Property Hint");
                ds.PutValue(0, "Accessibility", "Property Accessibility");


                new AlfaExcelExport().Export(fileName, ds, false);

                this.Cursor = System.Windows.Forms.Cursors.Default;



                AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been created."), fileName));
            }
            catch (Exception ex)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        #endregion
    }
}
