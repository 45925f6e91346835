/*
 * Menu command handlers of the developer main form, covering translation vocabularies, model
 * maintenance and update files. Most handlers build a dialog or manager over the shared model
 * source MS, show it modally, dispose it and report any exception through AlfaGui. The longer
 * handlers do batch work: checking properties files against reserved strings and writing per-file
 * .error files, checking translation lengths, exporting view base classes to Excel, and importing
 * button texts from a spreadsheet into presentation objects with an HTML report opened by the
 * shell. Handlers that edit the model pass the edited objects to ViewManager.ChangeObject or
 * ExpandManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;
using AlfaCore;
using ZendeLin;
using BellaTra;
using QuanoLix;
using AlfaDesign;
using PrideRen;
using PrideRen.Excel;
using AlfaWin;

namespace EvlaVex
{
	public partial class AlfaDeveloperMainForm : Form
	{
		/// <summary>
		/// Reads the original vocabularies, with the scan marked as run by Developer Studio, and
		/// opens the export dialog on all of them.
		/// </summary>
		private void OnExportVocManagerUniqueIds(object sender, EventArgs e)
		{
			try
			{
				// Cursor //
				this.Cursor = Cursors.WaitCursor;
				AlfaVocCompilation compilation = new AlfaTranslationManager(MS).ReadOriginals(null, true, true, AlfaTranslationManager.ScanExecutedBy.DeveloperStudio, false);
				AlfaVocabularyArray selectedVocs = compilation.GetAllVocabularies();
				// An empty compilation is thrown as an exception, so the catch shows the
				// translated message instead of opening an empty dialog.
				if (selectedVocs.Count == 0)
					throw new Exception(Tr.Translate("No vocabularies selected"));
				VocabularyExportDlg dlg = new VocabularyExportDlg(MS, compilation, selectedVocs, true, true);
				// Cursor //
				this.Cursor = Cursors.Default;
				// The cursor is already back to default here, so the user never sees the wait
				// cursor over the modal dialog. The finally block covers exceptions thrown before
				// this point.
				dlg.ShowDialog(this);
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				// Cursor //
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Opens the vocabulary manager with UniqueIds and LoadEmptyTranslations set before
		/// ShowDialog, so the dialog starts with both options on.
		/// </summary>
		private void OnVocManagerUniqueIds(object sender, EventArgs e)
		{
			try
			{
				// Cursor //
				this.Cursor = Cursors.WaitCursor;
				VocabularyManagerDlg formVocManager = new VocabularyManagerDlg(new AlfaTranslationManager(MS));
				formVocManager.UniqueIds = true;
				formVocManager.LoadEmptyTranslations = true;
				// Cursor //
				this.Cursor = Cursors.Default;
				formVocManager.ShowDialog(this);
				formVocManager.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				// Cursor //
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Checks selected .properties files for reserved strings. Each property value is tested
		/// against every reserved string. Matches are written to a .error file next to the source
		/// file, and one summary covering all files is shown at the end.
		/// </summary>
		private void OnValidatePropertiesFileTranslations(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Properties files (*.properties)|*.properties";
			dlg.CheckFileExists = true;
			dlg.RestoreDirectory = true;
			dlg.Multiselect = true;
			DialogResult result = dlg.ShowDialog();
			List<String> fileNames = new List<string>();

			// File names are copied out before the dialog is disposed.
			foreach (String fileName in dlg.FileNames)
			{
				fileNames.Add(fileName);
			}

			dlg.Dispose();

			// A cancel or an empty selection returns before the try block, so the cursor is never
			// changed.
			if ((result != DialogResult.OK) || fileNames.Count == 0)
				return;
			try
			{
				// Cursor //
				this.Cursor = Cursors.WaitCursor;

				// The reserved strings are read once and reused for every file.
				List<ReservedString> reservedStrings = ReservedTranslationStringsManager.ReadReserverdStrings(MS);

				// This return is inside the try block, so the finally block still resets the
				// cursor.
				if (reservedStrings == null || reservedStrings.Count == 0)
				{
					AlfaGui.ShowInfo("No strings defined for validation. Please, configure ReservedTranslationStrings xml object.");
					return;
				}

				StringBuilder sb = new StringBuilder();

				for (int j = 0; j < fileNames.Count; j++)
				{
					string fileName = fileNames[j];

					// Each file has its own try block. An unreadable file adds an error line to
					// the summary, and the remaining files are still checked.
					try
					{
						StringBuilder stringBuilderError = new StringBuilder();
						int errorCount = 0;

						FileInfo fi = new FileInfo(fileName);

						System.Collections.IDictionaryEnumerator etr = AlfaCore.PropertiesUtility.LoadProperties(fi.FullName).GetEnumerator();
						while (etr.MoveNext())
						{
							foreach (ReservedString rs in reservedStrings)
							{
								string str = rs.Name;
								// Empty names are skipped, because Contains with an empty string
								// matches every value.
								if (string.IsNullOrEmpty(str)) continue;
								
								// With ValidateEncoded, the search uses the form produced by
								// PropertiesUtility.EscapeString, not the raw name.
								if (rs.ValidateEncoded)
								{
									str = AlfaCore.PropertiesUtility.EscapeString(str);
								}

								// The value is cast to string. A non-string value throws
								// InvalidCastException, and that file ends in the per-file catch.
								if (((string)etr.Value).Contains(str))
								{
									stringBuilderError.AppendLine((string)etr.Key + "=" + (string)etr.Value);
									errorCount++;
									// The break counts a property once even when it holds several
									// reserved strings. A value containing two of them adds one
									// line and raises errorCount by one.
									break;
								}
							}
						}

						if (errorCount > 0)
						{
							#region Create & Save error file

							try
							{
								// AppendText adds to any existing error file instead of replacing
								// it. Results from earlier runs stay in it, for example in
								// app.properties.error.
								StreamWriter sw = File.AppendText(fi.FullName + ".error");
								sw.WriteLine(stringBuilderError.ToString());
								sw.Flush();
								sw.Close();
							}
							catch (Exception ex)
							{
								// A failure to write is only logged. The summary line below still
								// points to the .error file.
								QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, ex.Message);
							}

							#endregion

							sb.AppendLine(string.Format("- {0}: {1} texts contain invalid characters. See {2} for details.", fi.Name, errorCount, fi.Name + ".error"));
						}
						else
						{
							sb.AppendLine(string.Format("- {0}: no invalid texts found.", fi.Name));
						}
					}
					catch (Exception ex)
					{
						// Uses the name as selected, since the FileInfo may not have been created
						// when the exception was thrown.
						sb.AppendLine(string.Format("- {0}: Error proccessing file:{1}", fileName, ex.Message));
					}
				}

				String msg = "Validations finished.\r\nResults using current ReservedTranslationStrings xml object contents:\r\n" + sb.ToString();

				AlfaGui.ShowText("Validations finished", ref msg);
			}
			catch (Exception ex)
			{
				// This outer catch handles failures outside the per-file loop, such as reading the
				// reserved strings or showing the summary.
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, ex.Message);
				AlfaGui.ShowError("Errors found during the execution:" + ex.Message);
			}
			finally
			{
				// Cursor //
				this.Cursor = Cursors.Default;
			}
			
		}

		/// <summary>
		/// Reads the originals with ScanExecutedBy.None and hands the resulting compilation to the
		/// import dialog.
		/// </summary>
		private void OnImportVocManagerUniqueIds(object sender, EventArgs e)
		{
			try
			{
				// Cursor //
				this.Cursor = Cursors.WaitCursor;
				VocabularyImportDlg dlg = new VocabularyImportDlg(new AlfaTranslationManager(MS).ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.None, false), true);
				// Cursor //
				this.Cursor = Cursors.Default;
				dlg.ShowDialog(this);
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				// Cursor //
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Unlike the unique-ids variant, this handler changes no cursor and no options, and it has
		/// no finally block.
		/// </summary>
		private void OnOpenVocManager(object sender, EventArgs e)
		{
			try
			{
				VocabularyManagerDlg formVocManager = new VocabularyManagerDlg(new AlfaTranslationManager(MS));
				formVocManager.ShowDialog(this);
				formVocManager.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Uses AlfaRunTimeEnv.ModelSource, not MS. It gathers the vocabularies of the
		/// translations, then passes that same array to GetAllVocabularies of the originals. Each
		/// vocabulary's CheckStringLength adds its messages to errors.
		/// </summary>
		private void OnCheckTranslationsLength(object sender, EventArgs e)
		{
			try
			{
				AlfaTranslationManager translationManager = new AlfaTranslationManager(AlfaRunTimeEnv.ModelSource);
				AlfaVocabularyArray readVocArray = translationManager.ReadTranslations(false).GetAllVocabularies();
				translationManager.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.None, false).GetAllVocabularies(readVocArray);

				AlfaDBTranslationManager translationManagerDB = new AlfaDBTranslationManager(AlfaRunTimeEnv.ModelSource);
				AlfaStrArray errors = new AlfaStrArray();
				// Walks from the last vocabulary to the first, so messages are collected in that
				// order.
				for (int i = readVocArray.Count - 1; i >= 0; i--)
				{
					translationManagerDB.CheckStringLength(readVocArray[i], errors);
				}
				if (errors.Count == 0)
					AlfaGui.ShowInfo(Tr.Translate("No errors found"));
				else
				{
					// All messages are joined into one comma-separated text for the text window.
					String t = errors.ToCommaString();
					AlfaGui.ShowText(Tr.Translate("Check Translations Length"), ref t);
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}			
		}

		private void OnShowDynamicCodeDebugStack(object sender, EventArgs e)
		{
			try
			{
				// Shows the dynamic code debug stack of AlfaDebugContainer as text.
				string t = AlfaDebugContainer.DynamicCodeDebugStack.ToText();
				AlfaGui.ShowText(Tr.Translate("Dynamic Assemblies"), ref t);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnCreateStandardUpdateFile(object sender, EventArgs e)
		{
			try
			{
				// Standard mode. The next handler differs only in using Configuration mode.
				MMUpdateFileCreator dlg = new MMUpdateFileCreator(MS, AlfaMMUpdateInfo.Modes.Standard);
				dlg.ShowDialog(this);
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnCreateConfigUpdateFile(object sender, EventArgs e)
		{
			try
			{
				MMUpdateFileCreator dlg = new MMUpdateFileCreator(MS, AlfaMMUpdateInfo.Modes.Configuration);
				dlg.ShowDialog(this);
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// No try block here, so exceptions from the dialog reach the caller.
		/// </summary>
		private void OnStartUpdateManager(object sender, EventArgs e)
		{
			ADIF_UpdateSchemeDlg dlg = new ADIF_UpdateSchemeDlg(MS);
			dlg.ShowDialog(this);
			dlg.Dispose();
		}

		private void GetOperatingSystemInfo_Click(object sender, EventArgs e)
		{
		}

		private void CmCreateBenchmarkTable(object sender, EventArgs e)
		{
			// A new PerformanceObject is passed by reference to the database's
			// CreateBenchmarkTable.
			AlfaCore.SystemDiagnostic.PerformanceObject po = new AlfaCore.SystemDiagnostic.PerformanceObject();
			this.MS.DB.CreateBenchmarkTable(ref po);
		}

		private void CmDiagramLayouterManager(object sender, EventArgs e)
		{
			// Opens the diagram layouter definition explorer modally.
			DiagramLayouterDefExplorer dlg = new DiagramLayouterDefExplorer(this.MS);
			var result = dlg.ShowDialog(this);
			dlg.Dispose();
		}

		/// <summary>
		/// For every presentation, copies each menu item's Hint into its Caption and clears the
		/// Hint. Only the direct menu items of top-level buttons are touched. Every presentation is
		/// passed to ChangeObject, even one without menu items. A second run copies the now empty
		/// hints, which leaves the captions blank.
		/// </summary>
		private void CmMigrateButtonHints(object sender, EventArgs e)
		{
			for (int i = 0; i < MS.ViewManager.Presentations.Count; i++)
			{
				AlfaPresentationDef po = MS.ViewManager.Presentations[i];
				for (int j = 0; j < po.Buttons.Count; j++)
				{
					AlfaButton button = po.Buttons[j];
					for (int k = 0; k < button.MenuItems.Count; k++)
					{
						AlfaButton menuItem = button.MenuItems[k];
						menuItem.Caption = menuItem.Hint;
						menuItem.Hint = "";
					}
				}
				MS.ViewManager.ChangeObject(po);
			}
		}

		/// <summary>
		/// After a yes/no confirmation, turns on UseMultiEditSearch for every CheckedListBox
		/// control in all edit views.
		/// </summary>
		private void CmSetMultiSearchFlagOnAllCheckListBoxes(object sender, EventArgs e)
		{
			if (AlfaGui.ShowInfoYesNo("Are you sure you want to proceed with setting the flag?", "Set Multi-Search Flag"))
			{
				Cursor.Current = Cursors.WaitCursor;

				for (int i = 0; i < MS.ViewManager.EditViews.Count; i++)
				{
					AlfaViewDef viewDef = MS.ViewManager.EditViews[i];
					bool viewChanged = false;
					AlfaControlDefArray controls = viewDef.GetAllControls();
					for (int j = 0; j < controls.Count; j++)
					{
						AlfaControlDef control = controls[j];
						// The type is matched by exact, case-sensitive string comparison.
						if (control.Type == "CheckedListBox")
						{
							control.UseMultiEditSearch = true;
							viewChanged = true;
						}
					}
					// Only views that held at least one such control are passed to
					// ExpandManager.SetChanges.
					if (viewChanged)
					{
						MS.ExpandManager.SetChanges(viewDef);
					}
				}

				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// The item is always enabled when there is no database. Otherwise it needs an unchanged
		/// state and meta model menu access, plus either Developer mode or Expand mode with master
		/// update file based updates permitted. Example: Expand mode with
		/// MasterUpdateFileBasedPermitted false leaves the item disabled.
		/// </summary>
		private void EnUpdateMM(ToolStripItem anItem)
		{
			anItem.Enabled = (MS.DB == null) || (_isUnchanged && _hasMetaModelMenuAccess && ((devMode == AlfaCore.Design.DeveloperMode.Developer) || ((devMode == AlfaCore.Design.DeveloperMode.Expand) && (MS.Alias.MasterUpdateFileBasedPermitted))));
		}

		private void OnExportViewBaseClasses(object sender, EventArgs e)
		{
			SaveFileDialog dlgSaveAs = new SaveFileDialog();
			dlgSaveAs.Filter = "Excel files (*.xls)|*.xls|" + "Excel files from version 2007 (*.xlsx)|*.xlsx";
			DialogResult resDlg = dlgSaveAs.ShowDialog();
			dlgSaveAs.Dispose();
			if (resDlg != DialogResult.OK) return;
			// Repaints the form after the save dialog closes and before the export work starts.
			this.Refresh();
			String fileName = dlgSaveAs.FileName;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				// Builds one row per view with its name, caption and base classes joined by
				// commas, then writes the table to the chosen Excel file.
				AlfaDataSet data = new AlfaDataSet();
				data.ModelSource = MS;
				data.AddColumn("View", AlfaValueType.String, true);
				data.AddColumn("ViewCaption", AlfaValueType.String, false);
				data.AddColumn("BaseClasses", AlfaValueType.String, false);
				for (int i = 0; i < MS.ViewManager.Views.Count; i++)
				{
					AlfaViewDef viewDef = MS.ViewManager.Views[i];
					// AddEmptyRow appends a row, so Count - 1 is the index of the row just added.
					data.AddEmptyRow();
					data.PutValue(data.Count - 1, "View", viewDef.Name);
					data.PutValue(data.Count - 1, "ViewCaption", viewDef.Caption);
					data.PutValue(data.Count - 1, "BaseClasses", viewDef.BaseClasses.ToCommaString());
				}
				new AlfaExcelExport().Export(fileName, data, false);
				this.Cursor = Cursors.Default;
				AlfaGui.ShowInfo(String.Format("File {0} has been created.", fileName));
			}
			catch (Exception ex)
			{
				// There is no finally block, so the cursor is reset here on the error path.
				this.Cursor = Cursors.Default;
				AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Imports button and sub-button texts from a spreadsheet into presentation objects. Each
		/// row is located by presentation name, an optional parent view and a button name. Missing
		/// targets and applied changes are both collected into the failed data set, which becomes
		/// an HTML report.
		/// </summary>
		private void OnImportTooltipButtons(object sender, EventArgs e)
		{
			OpenFileDialog dlgOpen = new OpenFileDialog();
			dlgOpen.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls|" + Tr.Translate("Excel files from version 2007") + " (*.xlsx)|*.xlsx";
			dlgOpen.CheckFileExists = true;
			dlgOpen.RestoreDirectory = true;
			DialogResult resDlg = dlgOpen.ShowDialog();
			dlgOpen.Dispose();
			if (resDlg != DialogResult.OK) return;
			if (!AlfaGui.ShowWarningYesNo("Would you like to update tooltips for all presentation objects menu bar buttons?")) return;
			String fileName = dlgOpen.FileName;

			this.Cursor = Cursors.WaitCursor;

			try
			{
				AlfaDataSet data = new AlfaExcelImport().ReadDataSet(fileName);
				AlfaDataSet failed = new AlfaDataSet();
				failed.ModelSource = MS;
				failed.AddColumn("Presentation Object Name", AlfaValueType.String, false);
				failed.AddColumn("Parent View Name", AlfaValueType.String, false);
				failed.AddColumn("Action", AlfaValueType.String, false);
				for (int noRow = 0; noRow < data.Count; noRow++)
				{
					String pName = data.GetString(noRow, "Presentation Object Name");

					String viewName = "";
					// When the column is absent or the cell is empty, the presentation is looked
					// up among all presentations. Otherwise it is looked up only among that view's
					// presentation objects.
					if (data.Columns.Contains("Parent View Name")) viewName = data.GetString(noRow, "Parent View Name");

					AlfaViewDef viewDef = null;
					AlfaPresentationDef poDef = null;
					if (String.IsNullOrEmpty(viewName))
						poDef = MS.ViewManager.Presentations.FindByName(pName);
					else
					{
						viewDef = MS.ViewManager.Views.FindByName(viewName);
						if (viewDef != null) poDef = viewDef.PresentationObjects.FindByName(pName);
					}
					if (poDef == null)
					{
						failed.AddEmptyRow();
						failed.PutValue(failed.Rows.Count - 1, "Presentation Object Name", pName);
						failed.PutValue(failed.Rows.Count - 1, "Parent View Name", viewName);
						failed.PutValue(failed.Rows.Count - 1, "Action", "Presentation Object does not exist in target model");
						// Salmon rows mark targets that were not found. Rows for applied changes
						// keep the default colours.
						failed.Rows[failed.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
					}
					else
					{
						String buttonName = data.GetString(noRow, "Button Name");
						String subbuttonName = data.GetString(noRow, "Sub-Button Name");
						if (poDef != null)
						{
							String buttonCaption = data.GetString(noRow, "Sub-Button Caption");
							String buttonHint = data.GetString(noRow, "Sub-Button Hint");
							String buttonConfirmMessage = data.GetString(noRow, "Sub-Button Confirmation Message");
							String buttonOperationCaption = data.GetString(noRow, "Sub-Button Operation Caption");

							String buttonCaption2 = data.GetString(noRow, "Button Caption");
							String buttonHint2 = data.GetString(noRow, "Button Hint");
							String buttonConfirmMessage2 = data.GetString(noRow, "Button Confirmation Message");
							String buttonOperationCaption2 = data.GetString(noRow, "Button Operation Caption");

							// changes counts only the fields that actually differ. A text from the
							// row, including a blank cell, replaces the current text whenever the
							// two are not equal. Example: only the Hint differs, so changes is 1
							// and one change row is added.
							int changes = 0;

							AlfaButton button = poDef.Buttons.FindByName(buttonName);
							if (button == null)
							{
								failed.AddEmptyRow();
								failed.PutValue(failed.Rows.Count - 1, "Presentation Object Name", pName);
								failed.PutValue(failed.Rows.Count - 1, "Parent View Name", viewName);
								failed.PutValue(failed.Rows.Count - 1, "Action", "Button not found " + buttonName);
								failed.Rows[failed.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
							}
							else
							{
								if (!String.IsNullOrEmpty(subbuttonName))
								{
									AlfaButton subButton = button.MenuItems.FindByName(subbuttonName);
									if (subButton == null)
									{
										failed.AddEmptyRow();
										failed.PutValue(failed.Rows.Count - 1, "Presentation Object Name", pName);
										failed.PutValue(failed.Rows.Count - 1, "Parent View Name", viewName);
										failed.PutValue(failed.Rows.Count - 1, "Action", "Sub-Button not found " + subbuttonName + " for Button " + buttonName);
										failed.Rows[failed.Rows.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.Salmon);
									}
									else
									{
										// With a sub-button named, the sub-button columns go to
										// the sub-button and the button columns of the same row
										// also go to the parent button.
										if (buttonCaption != subButton.Caption)
										{
											subButton.Caption = buttonCaption;
											changes++;
										}
										if (buttonHint != subButton.Hint)
										{
											subButton.Hint = buttonHint;
											changes++;
										}
										if (buttonConfirmMessage != subButton.ConfirmMessage)
										{
											subButton.ConfirmMessage = buttonConfirmMessage;
											changes++;
										}
										if (buttonOperationCaption != subButton.OperationCaption)
										{
											subButton.OperationCaption = buttonOperationCaption;
											changes++;
										}
										if (buttonCaption2 != button.Caption)
										{
											button.Caption = buttonCaption2;
											changes++;
										}
										if (buttonHint2 != button.Hint)
										{
											button.Hint = buttonHint2;
											changes++;
										}
										if (buttonConfirmMessage2 != button.ConfirmMessage)
										{
											button.ConfirmMessage = buttonConfirmMessage2;
											changes++;
										}
										if (buttonOperationCaption2 != button.OperationCaption)
										{
											button.OperationCaption = buttonOperationCaption2;
											changes++;
										}
										if (changes > 0)
										{
											failed.AddEmptyRow();
											failed.PutValue(failed.Rows.Count - 1, "Presentation Object Name", pName);
											failed.PutValue(failed.Rows.Count - 1, "Parent View Name", viewName);
											failed.PutValue(failed.Rows.Count - 1, "Action", "Button " + buttonName + " and Sub-button " + subbuttonName + " have been changed");
											// The presentation is marked as changed, and so is the
											// view when the row was resolved through one.
											MS.ViewManager.ChangeObject(poDef);
											if (viewDef != null)
												MS.ViewManager.ChangeObject(viewDef);
											MS.ExpandManager.Changed = true;
										}
									}
								}
								else
								{
									if (buttonCaption2 != button.Caption)
									{
										button.Caption = buttonCaption2;
										changes++;
									}
									if (buttonHint2 != button.Hint)
									{
										button.Hint = buttonHint2;
										changes++;
									}
									if (buttonConfirmMessage2 != button.ConfirmMessage)
									{
										button.ConfirmMessage = buttonConfirmMessage2;
										changes++;
									}
									if (buttonOperationCaption2 != button.OperationCaption)
									{
										button.OperationCaption = buttonOperationCaption2;
										changes++;
									}
									if (changes > 0)
									{
										MS.ViewManager.ChangeObject(poDef);
										MS.ExpandManager.Changed = true;
										if (viewDef != null)
											MS.ViewManager.ChangeObject(viewDef);
										failed.AddEmptyRow();
										failed.PutValue(failed.Rows.Count - 1, "Presentation Object Name", pName);
										failed.PutValue(failed.Rows.Count - 1, "Parent View Name", viewName);
										failed.PutValue(failed.Rows.Count - 1, "Action", "Button " + buttonName + " has been changed");
									}
								}
							}
						}
					}
				}
				this.Cursor = Cursors.Default;
				// The report also holds change rows, so "no differences" appears only when nothing
				// was missing and nothing changed.
				if (failed.Count == 0)
				{
					AlfaGui.ShowInfo(String.Format(Tr.Translate("{0} records have been read. No differences have been found."), data.Count));
				}
				else
				{
					// The report is saved beside the spreadsheet with an .html extension; for
					// example buttons.xlsx gives buttons.html.
					fileName = Path.ChangeExtension(fileName, ".html");
					try
					{
						PORenderSettings settings = new PORenderSettings();
						AlfaDataSetHtmlWriter extention = new AlfaDataSetHtmlWriter(MS, settings);
						AlfaDataSetHtmlWriter writer = extention as AlfaDataSetHtmlWriter;
						writer.WriteHtml(fileName, failed);

						// UseShellExecute lets the HTML file open in the program registered for
						// it.
						var process = new Process
						{
							StartInfo =
							{
								RedirectStandardOutput = false,
								FileName = fileName,
								UseShellExecute = true
							}
						};

						process.Start();
						process.Dispose();
					}
					catch (Exception exBrowser)
					{
						AlfaGui.ShowError(exBrowser.Message);
					}
				}
			}
			catch (Exception ex)
			{
				this.Cursor = Cursors.Default;
				AlfaGui.ShowError(ex.Message + "\r\n" + ex.StackTrace);
			}

		}
	}
}
