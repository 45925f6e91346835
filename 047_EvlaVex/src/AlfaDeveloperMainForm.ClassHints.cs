/*
 * Lets a developer move model texts between the loaded model MS and Excel workbooks. The export
 * handlers write report rows to a workbook: business functions, classes, or each class property.
 * The import handlers read a workbook back and look up each named object in MS. Where a value
 * differs, they write it into the model and mark it changed, adding a row to a result data set.
 * Rows for objects that cannot be found are shaded salmon. The result is written to an HTML file
 * beside the workbook and opened with the shell, or an info box says nothing differed.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Excel;
using BellaTra;

namespace EvlaVex;

public partial class AlfaDeveloperMainForm : Form
{
	/// <summary>
	/// Reads report name, view name, control name, caption, hint and placeholder per row, and
	/// applies the three texts to the matching control of the report's view definition. Changes are
	/// applied row by row, so rows handled before an exception keep their new values even though
	/// the error box appears.
	/// </summary>
	private void OnImportReportViewHints(object sender, EventArgs ev)
	{
		OpenFileDialog openDialog = new OpenFileDialog();
		openDialog.Filter = "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";

		openDialog.CheckFileExists = true;
		openDialog.RestoreDirectory = true;
		DialogResult result = openDialog.ShowDialog();
		openDialog.Dispose();
		if (result != DialogResult.OK)
			return;
		// Asked only after a file was picked, so declining either question leaves the model
		// untouched.
		if (!AlfaGui.ShowWarningYesNo("Would you like to update all hint entries?"))
			return;
		string fname = openDialog.FileName;
		// Collects one result row per skipped or changed control; rows whose control already
		// matches add nothing, which is what makes an empty result mean "no differences".
		var toSave = new AlfaDataSet();
		toSave.ModelSource = MS;
		toSave.AddColumn("Report Name", AlfaValueType.String);
		toSave.AddColumn("Report View Name", AlfaValueType.String);
		toSave.AddColumn("Control Name", AlfaValueType.String);
		toSave.AddColumn("Action", AlfaValueType.String);
		// The wait cursor is reset on the success path before any message box and in the outer
		// catch.
		Cursor = Cursors.WaitCursor;
		try {
			var ds = new AlfaExcelImport().ReadDataSet(fname);
			for(int i = 0; i < ds.Count; i++) {
				string reportName = ds.GetString(i, "Report Name");
				string reportViewName = ds.GetString(i, "Report View Name");
				string controlName = ds.GetString(i, "Control Name");
				// A missing report, a missing view definition, a view with another name, and a
				// missing control each record a salmon row and skip the rest of the row.
				var report = MS.ReportManager.Reports.Find(reportName, false);
				if(report == null) {
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "Report Name", reportName);
					toSave.PutValue(toSave.Rows.Count - 1, "Report View Name", reportViewName);
					toSave.PutValue(toSave.Rows.Count - 1, "Control Name", controlName);
					toSave.PutValue(toSave.Rows.Count - 1, "Action", "Report does not exists in target model");
					toSave.Rows[toSave.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
					continue;
				}
				var viewDef = report.ViewDef;
				if(viewDef == null) {
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "Report Name", reportName);
					toSave.PutValue(toSave.Rows.Count - 1, "Report View Name", reportViewName);
					toSave.PutValue(toSave.Rows.Count - 1, "Control Name", controlName);
					toSave.PutValue(toSave.Rows.Count - 1, "Action", "Report does not include any view definition in target model");
					toSave.Rows[toSave.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
					continue;
				}
				// A report holds a single ViewDef here, so a spreadsheet row naming any other view
				// cannot be applied even if the report exists.
				if(viewDef.Name != reportViewName) {
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "Report Name", reportName);
					toSave.PutValue(toSave.Rows.Count - 1, "Report View Name", reportViewName);
					toSave.PutValue(toSave.Rows.Count - 1, "Control Name", controlName);
					toSave.PutValue(toSave.Rows.Count - 1, "Action", "Report does not include the view definition");
					toSave.Rows[toSave.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
					continue;
				}
				// Lookup is by control name within that single view definition.
				var controlDef = viewDef.FindControl(controlName);
				if(controlDef == null) {
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "Report Name", reportName);
					toSave.PutValue(toSave.Rows.Count - 1, "Report View Name", reportViewName);
					toSave.PutValue(toSave.Rows.Count - 1, "Control Name", controlName);
					toSave.PutValue(toSave.Rows.Count - 1, "Action", "Control does not exists in target model");
					toSave.Rows[toSave.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
					continue;
				}
				// Builds the list for the result row; for example, if caption and placeholder
				// differ but hint matches, it ends as "Caption, Placeholder".
				string affectedAttributes = "";
				string captionToWrite = ds.GetString(i, "Control Caption");
				// The comparison is plain string inequality, so a difference in case or in spaces
				// counts as a change and overwrites the model value.
				if(captionToWrite != controlDef.Caption) {
					affectedAttributes = "Caption";
					controlDef.Caption = captionToWrite;
					// Registers the report as changed and sets the global changed flag; this
					// repeats for each differing attribute, at most three times per row.
					MS.ReportManager.ChangeObject(report);
					MS.ExpandManager.Changed = true;
				}
				string hintToWrite = ds.GetString(i, "Control Hint");
				if(hintToWrite != controlDef.Hint) {
					if(!string.IsNullOrEmpty(affectedAttributes))
						affectedAttributes += ", ";
					affectedAttributes += "Hint";
					controlDef.Hint = hintToWrite;
					MS.ReportManager.ChangeObject(report);
					MS.ExpandManager.Changed = true;
				}
				string placeholderText = (ds.GetString(i, "Control Placeholder"));
				if(placeholderText != controlDef.Placeholder) {
					if(!string.IsNullOrEmpty(affectedAttributes))
						affectedAttributes += ", ";
					affectedAttributes += "Placeholder";
					controlDef.Placeholder = placeholderText;
					MS.ReportManager.ChangeObject(report);
					MS.ExpandManager.Changed = true;
				}
				// Only rows that changed something are reported; unchanged controls stay out of
				// the result.
				if (!string.IsNullOrEmpty(affectedAttributes))
				{
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "Report Name", reportName);
					toSave.PutValue(toSave.Rows.Count - 1, "Report View Name", reportViewName);
					toSave.PutValue(toSave.Rows.Count - 1, "Control Name", controlName);
					toSave.PutValue(toSave.Rows.Count - 1, "Action", $"The following control attributes have been changed: '{affectedAttributes}'");
				}
			}
			Cursor = Cursors.Default;
			// Zero here means every row matched; the count shown is of rows read, not rows
			// changed.
			if (toSave.Count == 0)
			{
				AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} records have been read. No differences have been found."), ds.Count));
				return;
			}
			// The report goes beside the imported workbook under the same base name, e.g.
			// "hints.xlsx" becomes "hints.html".
			fname = Path.ChangeExtension(fname, ".html");
			try
			{
				var settings = new PORenderSettings();
				AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(MS, settings);
				writer.WriteHtml(fname, toSave);
				// UseShellExecute opens the HTML file in whatever program the system associates
				// with it.
				var p = new Process() {
					StartInfo = {
						RedirectStandardOutput = false,
						FileName = fname,
						UseShellExecute = true,
					}
				};
				p.Start();
				// Disposing the Process object only releases the handle; the opened viewer keeps
				// running.
				p.Dispose();
			}
			catch(Exception ex)
			{
				// Failures in writing or opening the report show only the message; model changes
				// made in the loop remain.
				AlfaGui.ShowError(ex.Message);
			}
		}
		catch (Exception ex)
		{
			// Errors from reading the workbook or from the loop land here, with the stack trace
			// added.
			Cursor = Cursors.Default;
			AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
		}
    }

	/// <summary>
	/// Writes one row per business function with name, caption and comment, in the layout that
	/// OnImportBFunAttrs reads back.
	/// </summary>
	private void OnExportBFunAttrs(object sender, EventArgs ev)
	{
		SaveFileDialog saveDialog = new SaveFileDialog();
		saveDialog.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
		DialogResult result = saveDialog.ShowDialog();
		saveDialog.Dispose();
		if (result != DialogResult.OK)
			return;
		// Repaints the form so the closed dialog does not leave an unpainted area during the
		// export.
		Refresh();
		string fname = saveDialog.FileName;
		Cursor = Cursors.WaitCursor;
		try
		{
			var toSave = new AlfaDataSet();
			toSave.ModelSource = MS;
			toSave.AddColumn("Name", AlfaValueType.String, true);
			toSave.AddColumn("Caption", AlfaValueType.String, true);
			toSave.AddColumn("Comment", AlfaValueType.String, false);
			for (int i = 0; i < MS.ViewManager.BusinessFunctions.Count; i++)
			{
				var fun = MS.ViewManager.BusinessFunctions[i];
				toSave.AddEmptyRow();
				toSave.PutValue(toSave.Count - 1, "Name", fun.Name);
				toSave.PutValue(toSave.Count - 1, "Caption", fun.Caption);
				toSave.PutValue(toSave.Count - 1, "Comment", fun.Comment);
			}
			// Sorting happens before the header row is inserted, so the header stays first instead
			// of being sorted in with the data.
			toSave.Sort();
			// The header is an ordinary data row whose texts equal the column names the import
			// handler looks up.
			toSave.InsertRow(0);
			toSave.PutValue(0, "Name", "Name");
			toSave.PutValue(0, "Caption", "Caption");
			toSave.PutValue(0, "Comment", "Comment");
			AlfaExcelExport excelOut = new AlfaExcelExport();
			excelOut.Export(fname, toSave, false);
			Cursor = Cursors.Default;
			AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been created."), fname));
		}
		catch (Exception ex)
		{
			Cursor = Cursors.Default;
			AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
		}
    }

	/// <summary>
	/// Reads name, caption and comment per row and updates only the comment of the business
	/// function with that name; the caption is carried into the result but never written to the
	/// model.
	/// </summary>
	private void OnImportBFunAttrs(object sender, EventArgs ev)
	{
		OpenFileDialog openDialog = new OpenFileDialog();
		openDialog.Filter = "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";
		openDialog.CheckFileExists = true;
		openDialog.RestoreDirectory = true;
		DialogResult result = openDialog.ShowDialog();
		openDialog.Dispose();
		if (result != DialogResult.OK)
			return;
		// Declining here leaves the model untouched even though a file was chosen.
		if (!AlfaGui.ShowWarningYesNo("Would you like to update business functions?"))
			return;
		string fname = openDialog.FileName;
		var toSave = new AlfaDataSet();
		toSave.ModelSource = MS;
		toSave.AddColumn("Name", AlfaValueType.String);
		toSave.AddColumn("Caption", AlfaValueType.String);
		toSave.AddColumn("Comment", AlfaValueType.String);
		// Set to true only on rows whose comment was written; rows for unknown functions leave it
		// unset and are shaded salmon instead.
		toSave.AddColumn("Comment changed", AlfaValueType.Boolean);
		Cursor = Cursors.WaitCursor;
		try
		{
			var ds = new AlfaExcelImport().ReadDataSet(fname);
			for (int i = 0; i < ds.Count; i++)
			{
				string name = ds.GetString(i, "Name");
				string caption = ds.GetString(i, "Caption");
				string comment = ds.GetString(i, "Comment");
				// An unknown name records the spreadsheet values in a salmon row and continues
				// with the next row.
				var fun = MS.ViewManager.BusinessFunctions.FindByName(name);
				if (fun == null)
				{
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "Name", name);
					toSave.PutValue(toSave.Rows.Count - 1, "Caption", caption);
					toSave.PutValue(toSave.Rows.Count - 1, "Comment", comment);
					toSave.Rows[toSave.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
					continue;
				}
				// Plain string comparison, so changes in case or whitespace count as differences.
				if (comment != fun.Comment)
				{
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "Name", name);
					toSave.PutValue(toSave.Rows.Count - 1, "Caption", caption);
					toSave.PutValue(toSave.Rows.Count - 1, "Comment", comment);
					// The comment is written before the flag cell is set, then the function is
					// registered with the view manager as changed.
					fun.Comment = comment;
					toSave.PutValue(toSave.Rows.Count - 1, "Comment changed", true);
					MS.ViewManager.ChangeObject(fun);
					MS.ExpandManager.Changed = true;
				}
			}
			Cursor = Cursors.Default;
			// Empty means no unknown names and no differing comments among the rows read.
			if (toSave.Count == 0)
			{
				AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} records have been read. No differences have been found."), ds.Count));
				return;
			}
			toSave.CreateDefaultInfo();
			fname = Path.ChangeExtension(fname, ".html");
			try
			{
				var settings = new PORenderSettings();
				AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(MS, settings);
				writer.WriteHtml(fname, toSave);
				var p = new Process() {
					StartInfo = {
						RedirectStandardOutput = false,
						FileName = fname,
						UseShellExecute = true,
					}
				};
				p.Start();
				p.Dispose();
			}
			catch(Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
		catch (Exception ex)
		{
			Cursor = Cursors.Default;
			AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
		}
    }

	/// <summary>
	/// Writes class name, caption, hint and plural caption per class, sorted, with a header row
	/// matching the names OnImportClassCaptionAndHints reads.
	/// </summary>
	private void OnExportClassCaptionsAndHints(object sender, EventArgs ev)
	{
		SaveFileDialog saveDialog = new SaveFileDialog();
		saveDialog.Filter = "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";
		DialogResult result = saveDialog.ShowDialog();
		saveDialog.Dispose();
		if (result != DialogResult.OK)
			return;
		Refresh();
		string fname = saveDialog.FileName;
		Cursor = Cursors.WaitCursor;
		try
		{
			var toSave = new AlfaDataSet();
			toSave.ModelSource = MS;
			toSave.AddColumn("ClassName", AlfaValueType.String, true);
			toSave.AddColumn("ClassCaption", AlfaValueType.String, true);
			toSave.AddColumn("ClassHint", AlfaValueType.String, false);
			toSave.AddColumn("ClassCaptionPlural", AlfaValueType.String, false);
			for (int i = 0; i < MS.Classes.Count; i++)
			{
				var alfaClass = MS.Classes[i];
				toSave.AddEmptyRow();
				toSave.PutValue(toSave.Count - 1, "ClassName", alfaClass.Name);
				// Uses CaptionRealValue, the same property the import compares against and
				// overwrites.
				toSave.PutValue(toSave.Count - 1, "ClassCaption", alfaClass.CaptionRealValue);
				toSave.PutValue(toSave.Count - 1, "ClassHint", alfaClass.Hint);
				toSave.PutValue(toSave.Count - 1, "ClassCaptionPlural", alfaClass.CaptionPlural);
			}
			// Sort first, then insert the header at index 0 so it stays on top.
			toSave.Sort();
			toSave.InsertRow(0);
			toSave.PutValue(0, "ClassName", "ClassName");
			toSave.PutValue(0, "ClassCaption", "ClassCaption");
			toSave.PutValue(0, "ClassHint", "ClassHint");
			toSave.PutValue(0, "ClassCaptionPlural", "ClassCaptionPlural");
			AlfaExcelExport excelOut = new AlfaExcelExport();
			excelOut.Export(fname, toSave, false);
			Cursor = Cursors.Default;
			AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been created."), fname));
		}
		catch(Exception ex)
		{
			Cursor = Cursors.Default;
			AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
		}
    }

	/// <summary>
	/// Unlike the report hint import, each changed attribute gets its own result row whose Action
	/// names it, and only that attribute's column is filled, so one class can produce up to three
	/// rows.
	/// </summary>
	private void OnImportClassCaptionAndHints(object sender, EventArgs ev)
	{
		OpenFileDialog openDialog = new OpenFileDialog();
		openDialog.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";

		openDialog.CheckFileExists = true;
		openDialog.RestoreDirectory = true;
		DialogResult result = openDialog.ShowDialog();
		openDialog.Dispose();
		if (result != DialogResult.OK)
			return;
		if(!AlfaGui.ShowWarningYesNo("Would you like to update all class captions and hint entries?"))
			return;
		string fname = openDialog.FileName;
		var toSave = new AlfaDataSet();
		toSave.ModelSource = MS;
		toSave.AddColumn("ClassName", AlfaValueType.String);
		toSave.AddColumn("ClassCaption", AlfaValueType.String);
		toSave.AddColumn("ClassHint", AlfaValueType.String);
		toSave.AddColumn("Action", AlfaValueType.String);
		toSave.AddColumn("ClassCaptionPlural", AlfaValueType.String);
		Cursor = Cursors.WaitCursor;
		try {
			var ds = new AlfaExcelImport().ReadDataSet(fname);
			for(int i = 0; i < ds.Count; i++) {
				// All four texts are trimmed, so spaces around a cell value never count as a
				// difference.
				string className = ds.GetString(i, "ClassName").Trim();
				string captionToWrite = ds.GetString(i, "ClassCaption").Trim();
				string hintToWrite = ds.GetString(i, "ClassHint").Trim();
				string pluralCaptionToWrite = ds.GetString(i, "ClassCaptionPlural").Trim();
				var alfaClass = MS.FindClassByName(className);
				// A class not found in MS gets a salmon row with all spreadsheet values and is
				// otherwise skipped.
				if(alfaClass == null) {
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "ClassName", className);
					toSave.PutValue(toSave.Rows.Count - 1, "ClassCaption", captionToWrite);
					toSave.PutValue(toSave.Rows.Count - 1, "ClassHint", hintToWrite);
					toSave.PutValue(toSave.Rows.Count - 1, "ClassCaptionPlural", pluralCaptionToWrite);
					toSave.PutValue(toSave.Rows.Count - 1, "Action", "Class does not exists in target model");
					toSave.Rows[toSave.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
					continue;
				}
				captionToWrite = ds.GetString(i, "ClassCaption").Trim();
				// String.Equals is ordinal and case-sensitive; a null model value never equals the
				// trimmed text, so it is replaced.
				if(!captionToWrite.Equals(alfaClass.CaptionRealValue)) {
					alfaClass.CaptionRealValue = captionToWrite;
					MS.ExpandManager.ClassModelManager.SetClassChanged(alfaClass);
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "ClassName", className);
					toSave.PutValue(toSave.Rows.Count - 1, "ClassCaption", captionToWrite);
					toSave.PutValue(toSave.Rows.Count - 1, "Action", "Caption has been changed");
				}
				pluralCaptionToWrite = ds.GetString(i, "ClassCaptionPlural").Trim();
				// Same rule as the caption: any ordinal difference overwrites the plural caption
				// and marks the class changed.
				if(!pluralCaptionToWrite.Equals(alfaClass.CaptionPlural)) {
					alfaClass.CaptionPlural = pluralCaptionToWrite;
					MS.ExpandManager.ClassModelManager.SetClassChanged(alfaClass);
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "ClassName", className);
					toSave.PutValue(toSave.Rows.Count - 1, "ClassCaptionPlural", pluralCaptionToWrite);
					toSave.PutValue(toSave.Rows.Count - 1, "Action", "Plural Caption has been changed");
				}
				hintToWrite = ds.GetString(i, "ClassHint").Trim();
				// The hint follows the same rule; the order caption, plural, hint is also the
				// order of the result rows.
				if(!hintToWrite.Equals(alfaClass.Hint)) {
					alfaClass.Hint = hintToWrite;
					MS.ExpandManager.ClassModelManager.SetClassChanged(alfaClass);
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Rows.Count - 1, "ClassName", className);
					toSave.PutValue(toSave.Rows.Count - 1, "ClassHint", hintToWrite);
					toSave.PutValue(toSave.Rows.Count - 1, "Action", "Hint has been changed");
				}
			}
			Cursor = Cursors.Default;
			if(toSave.Count == 0) {
				AlfaGui.ShowInfo(string.Format(Tr.Translate("{0} records have been read. No differences have been found."), ds.Count));
				return;
			}
			// The global flag is set once here, after the loop, whenever the result has rows; the
			// individual classes were already flagged through SetClassChanged.
			MS.ExpandManager.Changed = true;
			// As in the other imports, the HTML report replaces only the extension of the chosen
			// workbook path.
			fname = Path.ChangeExtension(fname, ".html");
			try {
				var settings = new PORenderSettings();
				AlfaDataSetHtmlWriter writer = new AlfaDataSetHtmlWriter(MS, settings);
				writer.WriteHtml(fname, toSave);
				var p = new Process() {
					StartInfo = {
						RedirectStandardOutput = false,
						FileName = fname,
						UseShellExecute = true,
					}
				};
				p.Start();
				p.Dispose();
			}
			catch(Exception ex) {
				AlfaGui.ShowError(ex.Message);
			}
		}
		catch(Exception ex) {
			Cursor = Cursors.Default;
			AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
		}
    }

	/// <summary>
	/// Writes one row per property of every class, adding the class name and caption, the property
	/// caption and hint, accessibility and workspaces. No import handler reads this layout.
	/// </summary>
	private void OnExportClassPropertyHints(object sender, EventArgs ev)
	{
		SaveFileDialog saveDialog = new SaveFileDialog();
		saveDialog.Filter = "Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx";
		DialogResult result = saveDialog.ShowDialog();
		saveDialog.Dispose();
		if (result != DialogResult.OK)
			return;
		Refresh();
		string fname = saveDialog.FileName;
		Cursor = Cursors.WaitCursor;
		try
		{
			var toSave = new AlfaDataSet();
			toSave.ModelSource = MS;

			toSave.AddColumn("ClassName", AlfaValueType.String, true);
			toSave.AddColumn("ClassCaption", AlfaValueType.String, true);
			toSave.AddColumn("PropertyName", AlfaValueType.String, true);
			toSave.AddColumn("PropertyCaption", AlfaValueType.String, true);
			toSave.AddColumn("PropertyHint", AlfaValueType.String, false);
			toSave.AddColumn("Accessibility", AlfaValueType.String, true);
			toSave.AddColumn("Workspaces", AlfaValueType.String, true);

			// Rows are built class by class, then the final Sort reorders them before the header
			// is inserted.
			for (int i = 0; i < MS.Classes.Count; i++)
			{
				var alfaClass = MS.Classes[i];
				var props = alfaClass.Properties;
				for (int j = 0; j < props.Count; j++)
				{
					var prop = props[j];
					toSave.AddEmptyRow();
					toSave.PutValue(toSave.Count - 1, "ClassName", alfaClass.Name);
					// Takes Caption here, whereas the class export writes CaptionRealValue.
					toSave.PutValue(toSave.Count - 1, "ClassCaption", alfaClass.Caption);
					toSave.PutValue(toSave.Count - 1, "PropertyName", prop.Name);
					toSave.PutValue(toSave.Count - 1, "PropertyCaption", prop.Caption);
					toSave.PutValue(toSave.Count - 1, "PropertyHint", prop.Hint);
					// Accessibility and workspaces are turned into text, so each fits in a single
					// string cell.
					toSave.PutValue(toSave.Count - 1, "Accessibility", prop.Accessibility.ToString());
					toSave.PutValue(toSave.Count - 1, "Workspaces", prop.TechInfo.Workspaces.ToCommaString());
				}
			}
			// Sorting before InsertRow(0) keeps the header row first in the exported sheet.
			toSave.Sort();
			toSave.InsertRow(0);
			toSave.PutValue(0, "ClassName", "ClassName");
			toSave.PutValue(0, "ClassCaption", "ClassCaption");
			toSave.PutValue(0, "PropertyName", "PropertyName");
			toSave.PutValue(0, "PropertyCaption", "PropertyCaption");
			toSave.PutValue(0, "PropertyHint", "PropertyHint");
			toSave.PutValue(0, "Accessibility", "Accessibility");
			toSave.PutValue(0, "Workspaces", "Workspaces");
			var excelOut = new AlfaExcelExport();
			excelOut.Export(fname, toSave, false);
			Cursor = Cursors.Default;
			AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been created."), fname));
		}
		catch (Exception ex)
		{
			Cursor = Cursors.Default;
			AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
		}
    }
}
