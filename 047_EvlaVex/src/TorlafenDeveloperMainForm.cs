/*
 * Handlers on the developer main form for bulk maintenance of the model held in MS: removing help
 * links, merging help entries from XML or JSON files, and moving automated assistants and control
 * hints in and out of Excel workbooks. Nearly every handler follows the same sequence: a file
 * dialog or confirmation, a wait cursor, the work against MS, then an info or error message.
 * Exports fill an AlfaDataSet and write it to the chosen workbook. The Excel imports apply changes
 * to MS and collect the differences into a second dataset. When that dataset has rows, it is
 * written as an HTML report beside the workbook and opened with the shell.
 */
#pragma warning disable format
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using QuanoLix;
using AlfaCore;
using AlfaDesign;
using ZendeLin;
using PrideRen;
using PrideRen.Excel;
using BellaTra;

namespace EvlaVex;

public partial class AlfaDeveloperMainForm : Form
{
	/// <summary>
	/// Removes help links from the categories the user ticks in HelpLInksRemoveDlg. The dialog's
	/// result and its four choices are read after the dialog has closed, and the removals run
	/// through an AlfaHelpFilesManager built from appTree and pmTree.
	/// </summary>
	private void OnRemoveHelpLinks(object sender, System.EventArgs ev)
	{
		try
		{
			var f = new HelpLInksRemoveDlg();
			f.ShowDialog(this);
			f.Dispose();

			// Only a Yes result continues. Cancelling or closing the dialog returns before
			// anything in MS is touched.
			if (f.DialogResult != DialogResult.Yes)
			{
				return;
			}

			Cursor.Current = Cursors.WaitCursor;

			var helpFilesManager = new AlfaHelpFilesManager(appTree, pmTree);

			// The four options are checked independently, so any combination can be applied in one
			// run. If none is ticked, no removal method is called, but the model is still flagged
			// as changed and the success message still appears.
			if (f.RemoveFromBFuns)
				helpFilesManager.RemoveHelpLinks_BFunctiona(MS);
			if (f.RemoveFromExplorers)
				helpFilesManager.RemoveHelpLinks_Explorers(MS);
			if (f.RemoveFromObjectViews)
				helpFilesManager.RemoveHelpLinks_ObjectViews(MS);
			if (f.RemoveFromViews)
				helpFilesManager.RemoveHelpLinks_Views(MS);

			// Flags the model as modified once after all selected removals, not once per category.
			MS.ExpandManager.Changed = true;

			Cursor.Current = Cursors.Default;
			AlfaGui.ShowInfo(Tr.Translate("The help links have been removed"));
		}
		catch (Exception e)
		{
			// The catch restores the default cursor before showing the message so the form does
			// not stay in the wait state after a failure.
			Cursor = Cursors.Default;
			AlfaGui.ShowError(e.Message);
		}
	}

    /// <summary>
    /// Exports the automated assistants that AssistantUtils collects from MS to the workbook the
    /// user names, using AlfaDataSetExcelWriter with the export type set to Export.
    /// </summary>
    private void OnExportAutomatedAssistants(object sender, System.EventArgs ev)
    {
        var saveDlg = new SaveFileDialog {
                                             Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx"
                                         };

        var result = saveDlg.ShowDialog();
        // Disposing the dialog does not lose the result: the result was saved in a local variable,
        // and FileName is read afterwards.
        saveDlg.Dispose();

        if (result != DialogResult.OK)
        {
            return;
        }
        // Repaints the form once the dialog has closed, before the wait cursor is set and the
        // blocking export begins.
        Refresh();

        string fileName = saveDlg.FileName;

        Cursor = Cursors.WaitCursor;

        try
        {
            var assistantsDS = AssistantUtils.AutomatedAssistantsDataSet(MS);

            // CreateDefaultInfo is called on the dataset before it goes to the writer, so the
            // writer receives the dataset only after that step.
            assistantsDS.CreateDefaultInfo();

            PORenderSettings ps = new PORenderSettings();
            ps.ExportType = AlfaExportType.Export;
            AlfaDataSetExcelWriter writer = new AlfaDataSetExcelWriter(MS, ps);
            writer.WriteXls(fileName, assistantsDS);

            Cursor = Cursors.Default;
            AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been created."), fileName));
        }
        catch (Exception e)
        {
            Cursor = Cursors.Default;
            // Export failures show the stack trace as well as the message, unlike the help-link
            // handlers, which show only the message.
            AlfaGui.ShowError(e.Message + "\r\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// Reads an assistants workbook, hands its rows to AssistantUtils.ImportAssistants, and reports
    /// what changed. The user must first pick an existing file and then confirm the update.
    /// </summary>
    private void OnImportAutomatedAssistants(object sender, System.EventArgs ev)
    {
        OpenFileDialog openDlg = new OpenFileDialog {
                                                        Filter = @"Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx",
                                                        CheckFileExists = true,
                                                        RestoreDirectory = true
                                                    };

        var result = openDlg.ShowDialog();
        openDlg.Dispose();

        if (result != DialogResult.OK)
        {
            return;
        }

        if (AlfaGui.ShowWarningYesNo("Would you like to update all automated assistant entries?") == false)
        {
            return;
        }

        string fileName = openDlg.FileName;

        // Starts empty and is passed by ref, so ImportAssistants can fill it or replace it. Its
        // row count afterwards decides between the "no differences" message and the HTML report.
        AlfaDataSet diffds = new AlfaDataSet();

        Cursor = Cursors.WaitCursor;

        try
        {
            var excelUtils = AlfaExcelImport.Instance;
            AlfaDataSet inpDS = excelUtils.ReadDataSet(fileName);            

            AssistantUtils.ImportAssistants(MS, inpDS, ref diffds);

            Cursor = Cursors.Default;

            // With zero difference rows, the message quotes how many input rows were read. For
            // example, 40 rows with no changes gives "40 records have been read. No differences
            // have been found."
            if (diffds.Count == 0)
                AlfaGui.ShowInfo(String.Format(Tr.Translate("{0} records have been read. No differences have been found."), inpDS.Count));
            else
            {
                // The report goes beside the chosen workbook under the same name, e.g.
                // "C:\Data\hints.xlsx" becomes "C:\Data\hints.html". Only the extension at the end
                // of the path is changed.
                fileName = Path.ChangeExtension(fileName, ".html");

                // This inner try covers only writing and opening the report. By this point the
                // import has already been applied to MS, so a failure here shows the message
                // without undoing anything.
                try
                {
                    PORenderSettings ps = new PORenderSettings();
                    AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(MS, ps);
                    writer.WriteHtml(fileName, diffds);

                    // UseShellExecute hands the .html path to the shell, which opens it in the
                    // program registered for that extension. Disposing the Process object
                    // afterwards releases only the local handle.
                    Process p = new Process {
                        StartInfo = { RedirectStandardOutput = false, FileName = fileName, UseShellExecute = true }
                    };
                    p.Start();
                    p.Dispose();
                }
                catch (Exception e)
                {
                    AlfaGui.ShowError(e.Message);
                }
            }
        }
        catch (Exception e)
        {
            Cursor = Cursors.Default;
            AlfaGui.ShowError(e.Message + "\r\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// Merges help entries from a chosen XML file into MS after the user confirms.
    /// MergeHelpEntriesFromFile returns true when it modified views. Only then is the model flagged
    /// as changed and "Update complete" shown; false produces the "No views to modify" warning.
    /// </summary>
    private void OnUpdateHelpFromViewModel(object sender, System.EventArgs ev)
    {
        OpenFileDialog openDlg = new OpenFileDialog {
                                                        Filter = @"xml files (*.xml)|*.xml",
                                                        CheckFileExists = true,
                                                        RestoreDirectory = true
                                                    };

        var result = openDlg.ShowDialog();
        openDlg.Dispose();

        if (result != DialogResult.OK)
        {
            return;
        }

        if (AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to update all Help links?")) == false)
        {
            return;
        }

        // This manager is created without the trees that OnRemoveHelpLinks passes in.
        AlfaHelpFilesManager hfm = new AlfaHelpFilesManager();
        try
        {
            if (hfm.MergeHelpEntriesFromFile(MS, openDlg.FileName))
            {
                MS.ExpandManager.Changed = true;
                AlfaGui.ShowInfo(Tr.Translate("Update complete"));
            }
            else
            {
                AlfaGui.ShowWarning(Tr.Translate("No views to modify"));
            }
        }
        catch (Exception ex)
        {
            AlfaGui.ShowError(ex.Message);
        }   
    }

	/// <summary>
	/// Lets the user pick one or more JSON files and passes all of them to AlfaHelpContentManager.
	/// The text returned by ProcessHelpContextContents is shown as-is in an info box. No wait
	/// cursor is set, and the change flag is not set here.
	/// </summary>
	private void onCreateUpdateHelpContext(object sender, EventArgs ev)
	{
		var openDlg = new OpenFileDialog
		{
			Filter = @"JSON files (*.json)|*.json",
			CheckFileExists = true,
			RestoreDirectory = true,
			Multiselect = true
		};

		var result = openDlg.ShowDialog();
		openDlg.Dispose();

		if (result != DialogResult.OK)
		{
			return;
		}

        // Copies the selected names into a list. When the dialog returns OK with no files, the
        // list is empty and the handler stops with an info message instead of calling the content
        // manager.
        var list = openDlg.FileNames.Any() ? openDlg.FileNames.ToList() : new List<string>();
        if (!list.Any())
        {
			AlfaGui.ShowInfo(Tr.Translate("No files found to process."));
			return;
		}

		AlfaGui.ShowInfo(new AlfaHelpContentManager(MS).ProcessHelpContextContents(openDlg.FileNames.ToList()));
	}

	/// <summary>
	/// Writes one row per hint-bearing control of every edit view and every graphic view to an
	/// Excel file. Each row carries the view type, the view and control names and captions, the
	/// hint and the placeholder.
	/// </summary>
	private void OnExportViewHints(object sender, EventArgs ev)
    {
        var saveDlg = new SaveFileDialog {
                                             Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx"
                                         };

        var result = saveDlg.ShowDialog();
        saveDlg.Dispose();

        if (result != DialogResult.OK)
        {
            return;
        }
        Refresh();

        string fileName = saveDlg.FileName;

        Cursor = Cursors.WaitCursor;

        try
        {
            AlfaDataSet hintsds = new AlfaDataSet();
            hintsds.ModelSource = MS;

            hintsds.AddColumn("ViewType", AlfaValueType.String, true);
            hintsds.AddColumn("View", AlfaValueType.String, true);
            hintsds.AddColumn("ViewCaption", AlfaValueType.String, false);
            hintsds.AddColumn("Control", AlfaValueType.String, true);
            hintsds.AddColumn("ControlCaption", AlfaValueType.String, false);
            hintsds.AddColumn("Hint", AlfaValueType.Memo, false);
            hintsds.AddColumn("Placeholder", AlfaValueType.Memo, false);

            // Controls with no SubType, or with a SubType that is not in this list, are exported.
            // Controls whose SubType appears in the list are skipped.
            AlfaStrArray sa = AlfaViewDef.PresentationSubTypes();

            for (int i = 0; i < MS.ViewManager.EditViews.Count; i++)
            {
                var evdef = MS.ViewManager.EditViews[i];
                var controlsList = evdef.GetAllControls();

                for (int j = 0; j < controlsList.Count; j++)
                {
                    if (String.IsNullOrEmpty(controlsList[j].SubType) || !sa.Contains(controlsList[j].SubType))
                    {
                        hintsds.AddEmptyRow();
                        // Count - 1 is the index of the row AddEmptyRow just appended. Each
                        // PutValue therefore fills that new row, and the empty row must be added
                        // before any PutValue.
                        hintsds.PutValue(hintsds.Count - 1, "ViewType", "InstanceEditor");
                        hintsds.PutValue(hintsds.Count - 1, "View", evdef.Name);
                        hintsds.PutValue(hintsds.Count - 1, "ViewCaption", evdef.Caption);
                        hintsds.PutValue(hintsds.Count - 1, "Control", controlsList[j].Name);
                        hintsds.PutValue(hintsds.Count - 1, "ControlCaption", controlsList[j].Caption);
                        hintsds.PutValue(hintsds.Count - 1, "Hint", controlsList[j].Hint);
                        hintsds.PutValue(hintsds.Count - 1, "Placeholder", controlsList[j].Placeholder);
                    }
                }

            }

            for (int i = 0; i < MS.ViewManager.Views.Count; i++)
            {
                var vdef = MS.ViewManager.Views[i];
                var controlsList = vdef.GetAllControls();

                for (int j = 0; j < controlsList.Count; j++)
                {
                    if (String.IsNullOrEmpty(controlsList[j].SubType) || !sa.Contains(controlsList[j].SubType))
                    {
                        hintsds.AddEmptyRow();
                        // The labels "InstanceEditor" and "GraphicView" are the exact strings
                        // OnImportViewHints compares to choose the collection. Renaming either one
                        // here makes re-imported rows report their views as missing.
                        hintsds.PutValue(hintsds.Count - 1, "ViewType", "GraphicView");
                        hintsds.PutValue(hintsds.Count - 1, "View", vdef.Name);
                        hintsds.PutValue(hintsds.Count - 1, "ViewCaption", vdef.Caption);
                        hintsds.PutValue(hintsds.Count - 1, "Control", controlsList[j].Name);
                        hintsds.PutValue(hintsds.Count - 1, "ControlCaption", controlsList[j].Caption);
                        hintsds.PutValue(hintsds.Count - 1, "Hint", controlsList[j].Hint);
                        hintsds.PutValue(hintsds.Count - 1, "Placeholder", controlsList[j].Placeholder);
                    }
                }

            }

            // Sorting happens before the header row is inserted, so the header stays at index 0
            // instead of being sorted among the data rows.
            hintsds.Sort();

            // The header row is an ordinary data row whose values are the column names. Those are
            // the same names OnImportViewHints reads with GetString, such as "Hint" and
            // "Placeholder".
            hintsds.InsertRow(0);
            hintsds.PutValue(0, "ViewType", "ViewType");
            hintsds.PutValue(0, "View", "View");
            hintsds.PutValue(0, "ViewCaption", "ViewCaption");
            hintsds.PutValue(0, "Control", "Control");
            hintsds.PutValue(0, "ControlCaption", "ControlCaption");
            hintsds.PutValue(0, "Hint", "Hint");
            hintsds.PutValue(0, "Placeholder", "Placeholder");

            new AlfaExcelExport().Export(fileName, hintsds, false);

            Cursor = Cursors.Default;
            AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been created."), fileName));
        }
        catch (Exception e)
        {
            Cursor = Cursors.Default;
            AlfaGui.ShowError(e.Message + "\r\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// Reads a hints workbook in the layout OnExportViewHints writes and applies the Hint and
    /// Placeholder columns to the matching controls in MS. Each outcome is recorded in diffds as a
    /// row of ViewType, View, Control and Action. Rows that cannot be matched are coloured salmon
    /// and skipped; the rows that are applied keep default formatting.
    /// </summary>
    private void OnImportViewHints(object sender, System.EventArgs ev)
    {
        var openDlg = new OpenFileDialog {
                                             Filter = @"Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx",
                                             CheckFileExists = true,
                                             RestoreDirectory = true
                                         };

        var result = openDlg.ShowDialog();
        openDlg.Dispose();

        if (result != DialogResult.OK)
        {
            return;
        }

        if (AlfaGui.ShowWarningYesNo("Would you like to update all hint entries?") == false)
        {
            return;
        }

        string fileName = openDlg.FileName;

        // The report dataset is built before the wait cursor and the try, so its columns exist
        // even when no input row produces a difference.
        AlfaDataSet diffds = new AlfaDataSet();
        diffds.ModelSource = MS;

        diffds.AddColumn("ViewType", AlfaValueType.String, false);
        diffds.AddColumn("View", AlfaValueType.String, false);
        diffds.AddColumn("Control", AlfaValueType.String, false);
        diffds.AddColumn("Action", AlfaValueType.String, false);

        Cursor = Cursors.WaitCursor;

        try
        {
            AlfaDataSet inpDS = new AlfaExcelImport().ReadDataSet(fileName);

            for (int i = 0; i < inpDS.Count; i++)
            {
                string evwt = inpDS.GetString(i, "ViewType");
                string evname = inpDS.GetString(i, "View");

                AlfaViewDef vdef = null;

                // Only these two exact strings select a collection. Any other ViewType, including
                // a different case, leaves vdef null, and the row is reported as a missing view.
                // For example, "GraphicView" with View "Orders" looks up
                // Views.FindByName("Orders").
                if (evwt == "InstanceEditor")
                    vdef = MS.ViewManager.EditViews.FindByName(evname);

                if (evwt == "GraphicView")
                    vdef = MS.ViewManager.Views.FindByName(evname);

                if (vdef == null)
                {
                    diffds.AddEmptyRow();
                    diffds.PutValue(diffds.Rows.Count - 1, "ViewType", evwt);
                    diffds.PutValue(diffds.Rows.Count - 1, "View", evname);
                    diffds.PutValue(diffds.Rows.Count - 1, "Action", "View does not exists in target model");
                    // The salmon background marks input rows that could not be applied. The loop
                    // then moves on to the next input row without touching MS.
                    diffds.Rows[diffds.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
                    continue;
                }

                string controlName = inpDS.GetString(i, "Control");
                AlfaControlDef cdef = vdef.FindControl(controlName);

                if (cdef == null)
                {
                    diffds.AddEmptyRow();
                    diffds.PutValue(diffds.Rows.Count - 1, "ViewType", evwt);
                    diffds.PutValue(diffds.Rows.Count - 1, "View", evname);
                    diffds.PutValue(diffds.Rows.Count - 1, "Control", controlName);
                    diffds.PutValue(diffds.Rows.Count - 1, "Action", "Control does not exists in target model");
                    diffds.Rows[diffds.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
                    continue;
                }

                // Strings are compared with plain inequality, so any difference in case or
                // whitespace counts as a change. For example, the stored "Name" against the
                // imported "name" rewrites the hint and adds a "Hint has been changed" row.
                string hint = inpDS.GetString(i, "Hint");

                if (hint != cdef.Hint)
                {
                    cdef.Hint = hint;
                    // The control is updated first, and then the whole owning view is passed to
                    // ChangeObject. A control whose hint and placeholder both differ produces two
                    // report rows and two ChangeObject calls for the same view.
                    MS.ViewManager.ChangeObject(vdef);
                    MS.ExpandManager.Changed = true;

                    diffds.AddEmptyRow();
                    diffds.PutValue(diffds.Rows.Count - 1, "ViewType", evwt);
                    diffds.PutValue(diffds.Rows.Count - 1, "View", evname);
                    diffds.PutValue(diffds.Rows.Count - 1, "Control", controlName);
                    diffds.PutValue(diffds.Rows.Count - 1, "Action", "Hint has been changed");
                }

                string placeholder = inpDS.GetString(i, "Placeholder");
                // The placeholder is checked independently of the hint, so a row can change one,
                // both or neither. When neither differs, the row adds nothing to diffds.
                if (placeholder != cdef.Placeholder)
                {
                    cdef.Placeholder = placeholder;
                    MS.ViewManager.ChangeObject(vdef);
                    MS.ExpandManager.Changed = true;

                    diffds.AddEmptyRow();
                    diffds.PutValue(diffds.Rows.Count - 1, "ViewType", evwt);
                    diffds.PutValue(diffds.Rows.Count - 1, "View", evname);
                    diffds.PutValue(diffds.Rows.Count - 1, "Control", controlName);
                    diffds.PutValue(diffds.Rows.Count - 1, "Action", "Placeholder has been changed");
                }
            }

            Cursor = Cursors.Default;

            if (diffds.Count == 0)
                AlfaGui.ShowInfo(String.Format(Tr.Translate("{0} records have been read. No differences have been found."), inpDS.Count));
            else
            {
                // As in the assistants import, the report goes beside the workbook under the same
                // name with the extension replaced by .html.
                fileName = Path.ChangeExtension(fileName, ".html");

                // Failures while writing or opening the report show only the message. The hint and
                // placeholder changes already made to MS stay in place.
                try
                {
                    PORenderSettings ps = new PORenderSettings();
                    AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(MS, ps);
                    writer.WriteHtml(fileName, diffds);

                    Process p = new Process {
                        StartInfo = { RedirectStandardOutput = false, FileName = fileName, UseShellExecute = true }
                    };
                    p.Start();
                    p.Dispose();
                }
                catch (Exception e)
                {
                    AlfaGui.ShowError(e.Message);
                }

            }
        }
        catch (Exception e)
        {
            Cursor = Cursors.Default;
            AlfaGui.ShowError(e.Message + "\r\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// Exports the controls of each report that has a view definition, one row per control. Each
    /// row repeats the report's name, caption, description and workspaces alongside the control's
    /// type, name, caption, hint and placeholder. Presentation subtypes are filtered out exactly as
    /// in OnExportViewHints.
    /// </summary>
    private void OnExportReportViewHints(object sender, EventArgs ev)
    {
        var saveDlg = new SaveFileDialog {
                                             Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx"
                                         };

        var result = saveDlg.ShowDialog();
        saveDlg.Dispose();

        if (result != DialogResult.OK)
        {
            return;
        }
        Refresh();

        string fileName = saveDlg.FileName;

        Cursor = Cursors.WaitCursor;

        try
        {
            AlfaDataSet hintsds = new AlfaDataSet();
            hintsds.ModelSource = MS;

            hintsds.AddColumn("Report Name", AlfaValueType.String, true);
            hintsds.AddColumn("Report Caption", AlfaValueType.String, true);
            hintsds.AddColumn("Report Description", AlfaValueType.String, false);
            hintsds.AddColumn("Report Workspaces", AlfaValueType.String, false);
            hintsds.AddColumn("Report View Name", AlfaValueType.String, false);
            hintsds.AddColumn("Control Type", AlfaValueType.String, true);
            hintsds.AddColumn("Control Name", AlfaValueType.String, true);
            hintsds.AddColumn("Control Caption", AlfaValueType.String, false);
            hintsds.AddColumn("Control Hint", AlfaValueType.Memo, false);
            hintsds.AddColumn("Control Placeholder", AlfaValueType.Memo, false);

            AlfaStrArray sa = AlfaViewDef.PresentationSubTypes();

            for (int i = 0; i < MS.ReportManager.Reports.Count; i++)
            {
                var report = MS.ReportManager.Reports[i];
                // Reports without a ViewDef contribute no rows, so a model with no such views
                // produces a file that holds only the header row.
                if (report.ViewDef != null)
                {
                    var veDef = report.ViewDef;
                    var controlsList = veDef.GetAllControls();

                    for (int j = 0; j < controlsList.Count; j++)
                    {
                        if (String.IsNullOrEmpty(controlsList[j].SubType) || !sa.Contains(controlsList[j].SubType))
                        {
                            hintsds.AddEmptyRow();
                            hintsds.PutValue(hintsds.Count - 1, "Report Name", report.Name);
                            hintsds.PutValue(hintsds.Count - 1, "Report Caption", report.Caption);
                            hintsds.PutValue(hintsds.Count - 1, "Report Description", report.Description);
                            // The report's workspaces are joined into one cell with ToCommaString,
                            // so a report in several workspaces still takes a single row per
                            // control.
                            hintsds.PutValue(hintsds.Count - 1, "Report Workspaces", report.TechInfo.Workspaces.ToCommaString());
                            hintsds.PutValue(hintsds.Count - 1, "Report View Name", veDef.Name);
                            hintsds.PutValue(hintsds.Count - 1, "Control Type", controlsList[j].Type);
                            hintsds.PutValue(hintsds.Count - 1, "Control Name", controlsList[j].Name);
                            hintsds.PutValue(hintsds.Count - 1, "Control Caption", controlsList[j].Caption);
                            hintsds.PutValue(hintsds.Count - 1, "Control Hint", controlsList[j].Hint);
                            hintsds.PutValue(hintsds.Count - 1, "Control Placeholder", controlsList[j].Placeholder);
                        }
                    }
                }

            }

            // As in the view-hint export, rows are sorted before the header row is inserted at
            // index 0, which keeps the column titles first in the sheet.
            hintsds.Sort();

            hintsds.InsertRow(0);
            hintsds.PutValue(0, "Report Name", "Report Name");
            hintsds.PutValue(0, "Report Caption", "Report Caption");
            hintsds.PutValue(0, "Report Description", "Report Description");
            hintsds.PutValue(0, "Report Workspaces", "Report Workspaces");
            hintsds.PutValue(0, "Report View Name", "Report View Name");
            hintsds.PutValue(0, "Control Type", "Control Type");
            hintsds.PutValue(0, "Control Name", "Control Name");
            hintsds.PutValue(0, "Control Caption", "Control Caption");
            hintsds.PutValue(0, "Control Hint", "Control Hint");
            hintsds.PutValue(0, "Control Placeholder", "Control Placeholder");

            // The same exporter and arguments as the view-hint export write the dataset, including
            // the header row, to the chosen file.
            new AlfaExcelExport().Export(fileName, hintsds, false);

            Cursor = Cursors.Default;
            AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been created."), fileName));
        }
        catch (Exception e)
        {
            Cursor = Cursors.Default;
            AlfaGui.ShowError(e.Message + "\r\n" + e.StackTrace);
        }
    }    
}
