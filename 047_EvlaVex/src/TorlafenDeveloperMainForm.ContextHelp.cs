/*
 * Handles the developer menu commands of the main designer form: model maintenance and migration
 * tools, tests of the automated translation service, small file and text utilities, context help,
 * vocabulary archiving and the check made on closing. Most handlers set the wait cursor, do their
 * work inside try, report through AlfaGui, and restore the cursor in finally. Context help first
 * finds the focused control and then walks up its parent chain to choose a handler, and every
 * handler ends in OpenDesignHelp. MigrateIndicatorTypeRanges empties a table, builds a single
 * batch of INSERT statements from the source text, runs it, and then moves the instance counter
 * past the ids it used.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PrideRen;
using BellaTra;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaRest;
using AlfaWin;
using AlfaDesign;
using ZendeLin;

namespace EvlaVex
{
	/// <summary>
	/// Summary description for TorlafenDeveoperMainForm.
	/// </summary>
	public partial class AlfaDeveloperMainForm : Form


	{
		/// <summary>
		/// Imports icon property values from a chosen XML file, after first writing a snapshot of
		/// the private class settings' pictures next to that file. Every exception, including the
		/// one from the class check, is shown as an error message. The finally block also restores
		/// the cursor when the dialog is cancelled.
		/// </summary>
		private void OnImportAlfaIconInstances(object sender, EventArgs ev)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// The import needs TORLAFEN_ICON_TEST to exist. Checking first avoids asking for a
				// file that could not be imported.
				if (MS.Classes.Find(c => c.Name == "ALFA_ICON_TEST") == null)
				{
					throw new Exception("Internal/temporary ALFA_ICON_TEST class not found. Please create it as a copy of ALFA_ICON");
				}

				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = "xml files (*.xml)|*.xml";
				openFileDialog.RestoreDirectory = true;
				if (openFileDialog.ShowDialog(this) != DialogResult.OK) return;
				openFileDialog.Dispose();

				// Produces pipe-separated text with one header row and one row per private class
				// setting, e.g. "Order|OrderSettings|<picture>".
				StringBuilder deleteAlfaIconsInBinaryBeforeMigration = new StringBuilder();
				deleteAlfaIconsInBinaryBeforeMigration.AppendLine("ClassNameAndStereotype|ClassSettingsName|Picture");
				foreach (AlfaClassSettings cs in MS.ViewManager.ClassSettingsArray)
				{
					if (cs.IsPrivate)
					{
						deleteAlfaIconsInBinaryBeforeMigration.AppendLine(cs.ClassNameAndStereotype + "|" + cs.Name + "|" + cs.Picture);
					}
				}
				string fileData = deleteAlfaIconsInBinaryBeforeMigration.ToString();
				// The snapshot name is the XML path with a suffix appended, so picking "icons.xml"
				// writes "icons.xml_OLD_MASTER_DATA.txt" in the same folder and replaces any
				// earlier snapshot there.
				File.WriteAllText(openFileDialog.FileName + "_OLD_MASTER_DATA.txt", fileData);

				// The import targets AlfaRunTimeEnv.ModelSource rather than this.MS.
				new PropValueExportIcons().ImportAllPropertyValues(openFileDialog.FileName, AlfaRunTimeEnv.ModelSource);

				AlfaGui.ShowInfo("Finished. TODO: execute SQL migration to insert new icons in ALFA_ICON.");
				return;
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
				return;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Creates the dataset objects with the flag set to true; OnGenerateDataSetObjectViews does
		/// the same with false. The returned array holds error texts, and an empty array means
		/// success. There is no catch block, so an exception leaves this handler only after the
		/// cursor has been reset.
		/// </summary>
		private void OnGenerateDataSetObjectFunctions(object sender, EventArgs ev)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				// Elapsed time is wall-clock time from DateTime.Now and includes the whole
				// generation call.
				DateTime ts = DateTime.Now;
				AlfaStrArray result = new AlfaCore.AlfaDataSetImplementation.DataTableObjects.DataTableObjects(this.MS, true).CreateDataSetObjects();
				double elapsed = (DateTime.Now - ts).TotalSeconds;

				if (result.Count == 0)
				{
					AlfaGui.ShowInfo(string.Format("Operation finished: {0} seconds",elapsed));
					return;
				}
				// Lists each error text on its own line below the timing.
				AlfaGui.ShowError(string.Format("Operation finished with errors: {0} seconds\r\n{1}",elapsed, result.ToString("\r\n")));
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		/// <summary>
		/// Runs the range migration and reports either success or the message of any exception it
		/// throws.
		/// </summary>
		private void OnMigrateIndicatortTypeRanges(object sender, EventArgs ev)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				MigrateIndicatorTypeRanges();
				AlfaGui.ShowInfo("Operation finished.");
				return;
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
				return;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		/// <summary>
		/// Rebuilds the IndicatorTypeRange rows from the multi-line Range text of each
		/// IndicatorType. Each text line becomes one row that stores the line itself and its
		/// adapted item text, plus translated columns where they apply. The order matters: first
		/// the table is emptied and the class instance counter is reset to 1, then the insert batch
		/// is built, and finally the batch runs and the counter is set to the next free id.
		/// </summary>
		private void MigrateIndicatorTypeRanges()
		{
			AlfaModelSource ms = this.MS;

			AlfaClass alfaIndicatorTypeRange = ms.FindClassByName("IndicatorTypeRange");
			if (alfaIndicatorTypeRange == null)
			{
				throw new Exception("IndicatorTypeRange class does not exist in the meta-model yet.");
			}

			//Delete existing migration if any
			string deleteSql = "DELETE FROM " + alfaIndicatorTypeRange.TechName;
			// The delete and the counter reset run before the IndicatorType check, so they take
			// effect even if that check throws.
			ms.DB.ExecuteSql(deleteSql);
			string alfaInstIDSql = "UPDATE ALFAINSTID SET INSTCOUNTER = 1 WHERE CLASSID = " + alfaIndicatorTypeRange.Id;
			ms.DB.ExecuteSql(alfaInstIDSql);

			AlfaClass alfaIndicatorType = ms.FindClassByName("IndicatorType");
			if (alfaIndicatorType == null)
			{
				throw new Exception("IndicatorType class does not exist in the meta-model.");
			}

			//Check if we need to do the migration
			string checkDataSql = "SELECT COUNT(1) A_TOTAL FROM " + alfaIndicatorTypeRange.TechName;
			AlfaDataSet ds = ms.GetDataSetSql(checkDataSql);
			// When rows are present, the method returns without inserting anything.
			if (ds.GetInt(0, "A_TOTAL") > 0) return;

			AlfaProperty alfaIndicatorTypeRangeProperty = alfaIndicatorType.GlobalProperties.Find("Range");
			// If IndicatorType has no Range property, the method returns, and the table stays
			// empty with the counter at 1.
			if (alfaIndicatorTypeRangeProperty == null) return;


			// Reads only IndicatorType rows whose range column is not null.
			string rangeSql = $"SELECT * FROM {alfaIndicatorType.TechName} WHERE {alfaIndicatorTypeRangeProperty.TechName} IS NOT NULL";

			ds = ms.GetDataSetSql(rangeSql);

			string file = "";
			// nextId is shared by all IndicatorType rows, so ids run on without gaps. Two types
			// with 3 and 2 lines get instance ids 1 to 5, and the counter is then set to 6.
			int nextId = 1;
			//For each IndicatorType reference...
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference indicatorTypeRef = ds.GetReference(i, "REFSTR");
				Dictionary<int, AlfaStrArray> translatedLineByCulture = new Dictionary<int, AlfaStrArray>();

				AlfaStrArray linesArray = new AlfaStrArray();
				string alfaRangeValue = ds.GetString(i, "A_RANGE");
				// A value containing CRLF is split on CRLF, and any other value is split on LF.
				if (alfaRangeValue.Contains("\r\n"))
				{
					linesArray = new AlfaStrArray(alfaRangeValue, "\r\n");
				}
				else
				{
					linesArray = new AlfaStrArray(alfaRangeValue, "\n");
				}

				// Translated lines are collected only when both classes allow instance translation
				// and Range is translatable. They are keyed by the culture's BaseCulture and read
				// from the column named by the Range tech name, "_" and that number, e.g.
				// "<tech>_1036".
				if (alfaIndicatorType.EnableInstanceTranslation && alfaIndicatorTypeRange.EnableInstanceTranslation && alfaIndicatorTypeRangeProperty.IsTranslatable)
				{
					foreach (AlfaMMCulture cult in ms.MultiCultureManager.MMCultures)
					{
						if (cult.IsInstTrans)
						{
							string alfaRangeValueTranslated = ds.GetString(i, alfaIndicatorTypeRangeProperty.TechName + "_" + cult.BaseCulture);
							AlfaStrArray linesArrayTranslated = new AlfaStrArray();
							// A translated value with no line break keeps the empty array, so that
							// culture adds no translated columns for this row.
							if (alfaRangeValueTranslated.Contains("\r\n"))
							{
								linesArrayTranslated = new AlfaStrArray(alfaRangeValueTranslated, "\r\n");
							}
							else if (alfaRangeValueTranslated.Contains("\n"))
							{
								linesArrayTranslated = new AlfaStrArray(alfaRangeValueTranslated, "\n");
							}
							translatedLineByCulture[cult.BaseCulture] = linesArrayTranslated;
						}
					}
				}

				// Both range properties are looked up for each source row. They are only checked
				// once there is at least one row, and a missing property throws before any insert
				// has run.
				AlfaProperty alfaIndicatorTypeRangePropertyItem = alfaIndicatorTypeRange.GlobalProperties.Find("RangeItem");
				if (alfaIndicatorTypeRangePropertyItem == null)
				{
					throw new Exception("IndicatorTypeRange.RangeItem property does not exist");
				}
				AlfaProperty alfaIndicatorTypeRangePropertyItemWithoutNum = alfaIndicatorTypeRange.GlobalProperties.Find("RangeItem_HideNumber");
				if (alfaIndicatorTypeRangePropertyItemWithoutNum == null)
				{
					throw new Exception("IndicatorTypeRange.RangeItem_HideNumber property does not exist");
				}

				// nLine is the position of the line within this IndicatorType's text and pairs it
				// with the translated line at the same position.
				int nLine = 0;
				//For each line in the Range attribute (value of A_RANGE)...
				foreach (string line in linesArray)
				{
					// The raw line goes into the RangeItem column and this adapted text goes into
					// the RangeItem_HideNumber column.
					string item = IndicatorVisualization.AdaptSemanticValueFromRange(line, true, true);

					// The reference combines the class id with the next instance id. Its string
					// form fills REFSTR and its InstanceId fills ALFA_INSTID.
					AlfaReference rangeId = new AlfaReference(alfaIndicatorTypeRange.Id, nextId++);

					string insertRangeLine = $"INSERT INTO {alfaIndicatorTypeRange.TechName} (REFSTR, INSTGUID, ALFA_INSTID, MANDATEMASK, INDICATORTYPE,{alfaIndicatorTypeRangePropertyItem.TechName},{alfaIndicatorTypeRangePropertyItemWithoutNum.TechName}";
					// Single quotes are doubled to form SQL literals, so Don't becomes 'Don''t'.
					// MANDATEMASK is fixed at 1 and INDICATORTYPE holds the parent row's
					// reference.
					string insertRangeLineVals = $" VALUES ('{rangeId}','{AlfaGuid.New()}',{rangeId.InstanceId},1,'{indicatorTypeRef}','{line.Replace("'","''")}','{item.Replace("'", "''")}' ";
					if (alfaIndicatorTypeRangePropertyItem.IsTranslatable || alfaIndicatorTypeRangePropertyItemWithoutNum.IsTranslatable)
					{
						foreach (AlfaMMCulture cult in ms.MultiCultureManager.MMCultures)
						{
							// A culture adds columns only if it translates instances and lines
							// were collected for it. A missing or empty translated line at this
							// position leaves that culture's columns out of the statement.
							if (cult.IsInstTrans && translatedLineByCulture.TryGetValue(cult.BaseCulture, out AlfaStrArray linesTag))
							{
								string translatedLine = "";
								if (linesTag.Count > nLine)
								{
									translatedLine = linesTag[nLine];
								}
								if (!String.IsNullOrEmpty(translatedLine))
								{
									if (alfaIndicatorTypeRangePropertyItem.IsTranslatable)
									{
										insertRangeLine += $",{alfaIndicatorTypeRangePropertyItem.TechName}_{cult.BaseCulture}";
										insertRangeLineVals += ",'" + translatedLine.Replace("'", "''") + "'";
									}
									if (!String.IsNullOrEmpty(translatedLine) && alfaIndicatorTypeRangePropertyItemWithoutNum.IsTranslatable)
									{
										// The translated item is adapted the same way as the
										// original line, so both columns stay consistent within
										// each culture.
										string translatedItem = IndicatorVisualization.AdaptSemanticValueFromRange(translatedLine, true, true);
										insertRangeLine += $",{alfaIndicatorTypeRangePropertyItemWithoutNum.TechName}_{cult.BaseCulture}";
										insertRangeLineVals += ",'" + translatedItem.Replace("'", "''") + "'";
									}
								}
							}
						}
					}
					// Closes the column list and the value list. Each statement is then added to
					// the batch on its own lines.
					insertRangeLine += ") \r\n";
					insertRangeLineVals += ")";
					file += insertRangeLine + insertRangeLineVals + "\r\n";
					nLine++;
				}
			}
			if (!String.IsNullOrEmpty(file))
			{
				// The whole batch goes to the database in one call, wrapped in BEGIN and END. When
				// no line produced a statement, nothing runs and the counter stays at 1.
				ms.DB.ExecuteSql("BEGIN \r\n" + file + " END\r\n");

				// nextId is already one past the last id used, so the counter points at the next
				// free instance.
				alfaInstIDSql = "UPDATE ALFAINSTID SET INSTCOUNTER = " + nextId + " WHERE CLASSID = " + alfaIndicatorTypeRange.Id;
				ms.DB.ExecuteSql(alfaInstIDSql);
			}
		}



		/// <summary>
		/// Same as OnGenerateDataSetObjectFunctions but passes false to DataTableObjects.
		/// </summary>
		private void OnGenerateDataSetObjectViews(object sender, EventArgs ev)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				DateTime ts = DateTime.Now;
				AlfaStrArray result = new AlfaCore.AlfaDataSetImplementation.DataTableObjects.DataTableObjects(this.MS, false).CreateDataSetObjects();
				double elapsed = (DateTime.Now - ts).TotalSeconds;

				if (result.Count == 0)
				{
					AlfaGui.ShowInfo(string.Format("Operation finished: {0} seconds", elapsed));
					return;
				}
				AlfaGui.ShowError(string.Format("Operation finished with errors: {0} seconds\r\n{1}", elapsed, result.ToString("\r\n")));
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		/// <summary>
		/// Requests a new access token from the active GoogleAdvanced translation service and shows
		/// "type token", or the reason no token was fetched. Errors are shown in the same text
		/// window instead of an error box.
		/// </summary>
		private void OnGetGoogleCloudToken(object sender, EventArgs ev)
		{
			string result = "";
			try
			{
				if (AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
				{
					AlfaTranslationServiceInfo serviceInfo = AlfaTranslationServicesManager.ActiveTranslateService;
					if (serviceInfo!=null && serviceInfo.Type == AutoTranslator.GoogleAdvanced)
					{
						// The provider is built from the service's account id, certificate file
						// and secret, with null as the last argument. The token request uses the
						// service's own timeout.
						GoogleCloudTokenProvider provider = new GoogleCloudTokenProvider(serviceInfo.AccountId, serviceInfo.CertFileName, serviceInfo.CertSecret, null);
						GoogleAccessToken token = provider.GetNewAccessToken(serviceInfo.Timeout);
						result = token.TokenType + " " + token.Token;

						GoogleTranslatorAdvanced objectTranslator = new GoogleTranslatorAdvanced(serviceInfo);
					}
					else
					{
						result = "No Active GoogleAdvanced service found";
					}
				}
				else
				{
					result = "Automated Translations not enabled";
				}
			}
			catch (Exception ex)
			{
				result = " Errors found: " + ex.Message;
			}
		
			AlfaGui.ShowText("Generated Token", ref result);
		}

		/// <summary>
		/// Runs the manager's Test against the active GoogleAdvanced service. Exceptions thrown
		/// inside Test are caught locally and not shown, so the default message stays, and it
		/// points the user to the operations data for the outcome.
		/// </summary>
		private void OnTestAutoMLModelCreation(object sender, EventArgs ev)
		{
			string result = "Test Finished check torlafen_automl_operations data for details";
			try
			{
				if (AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
				{
					AlfaTranslationServiceInfo serviceInfo = AlfaTranslationServicesManager.ActiveTranslateService;
					if (serviceInfo != null && serviceInfo.Type == AutoTranslator.GoogleAdvanced)
					{
						try
						{
							//Test API train models
							GoogleAdvancedManager objectTranslator = new GoogleAdvancedManager(this.MS, serviceInfo);
							objectTranslator.Test();
						}
						catch (Exception ex)
						{
							string err = ex.Message;
						}
					}
					else
					{
						result = "No Active GoogleAdvanced service found";
					}
				}
				else
				{
					result = "Automated Translations not enabled";
				}
			}
			catch (Exception ex)
			{
				result = " Errors found: " + ex.Message;
			}
		
			AlfaGui.ShowText("Test AutoML", ref result);
		}
		/// <summary>
		/// For each defined GoogleAdvanced service, uploads glossary files and then AutoML files,
		/// adding each returned text as its own line. An exception stops the loop, and its message
		/// is added after the output gathered so far. When nothing is gathered, a translated "No
		/// files to upload" is shown.
		/// </summary>
		private void OnUploadToBucket(object sender, EventArgs ev)
		{
			string result = "";
			this.Cursor = Cursors.WaitCursor;
			try
			{
				List<AlfaTranslationServiceInfo> serviceInfoList = AlfaTranslationServicesManager.GoogleAdvancedServicesDefined;
				if (serviceInfoList != null)
				{
					for(int i=0; i<serviceInfoList.Count;i++)
					{
						GoogleTranslatorAdvanced objectTranslator = new GoogleTranslatorAdvanced(serviceInfoList[i]);
						result = result + objectTranslator.UploadGlossaryFilesToBucket(this.MS) + "\r\n";
						result = result + objectTranslator.UploadAutoMLFilesToBucket(this.MS) + "\r\n";
					}
				}
			}
			catch (Exception ex)
			{
				result = result + ex.Message + "\r\n";
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}

			if (String.IsNullOrEmpty(result))
			{
				result = Tr.Translate("No files to upload");
			}

			AlfaGui.ShowText(Tr.Translate("Upload glossary files to bucket"), ref result);
		}

		/// <summary>
		/// Shows the set-user dialog and then flushes the model's temporary instances whatever the
		/// dialog result. Errors are shown as messages.
		/// </summary>
		private void OnSetCurrentUser(object sender, EventArgs ev)
		{
			try
			{
				SetCurrentUserDlg dlg = new SetCurrentUserDlg(this.MS);
				dlg.ShowDialog();
				dlg.Dispose();
				MS.FlushAllTempInstances();
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(e.Message);
			}
		}

		private void OnXSLTransformer(object sender, EventArgs ev)
		{
			XslTransformTestForm form = new XslTransformTestForm();
			form.ShowDialog();
		}

		private void OnWSDLReader(object sender, EventArgs ev)
		{
			WSDLTestForm form = new WSDLTestForm();
			form.ShowDialog();
		}

		private void OnTestDialog(object sender, EventArgs ev)
		{
		}

		/// <summary>
		/// Opens the date-shift dialog for the current model without any error handling of its own.
		/// </summary>
		private void OnShiftObjectDate(object sender, EventArgs ev)
		{
			ShiftModelDateDlg dlg = new ShiftModelDateDlg(this.MS);
			dlg.ShowDialog();
			dlg.Dispose();
		}

		/// <summary>
		/// After the analyzer dialog, when it reports that the view manager changed, EmptyBySave is
		/// cleared and the view manager is saved to the database.
		/// </summary>
		private void OnTestViewAnalyzer(object sender, EventArgs ev)
		{
			try
			{
				AlfaViewAnalyzerProcessorForm dlg = new AlfaViewAnalyzerProcessorForm(this.MS);
				dlg.ShowDialog(this);
				dlg.Dispose();
				if (dlg.ViewManagerChanged)
				{
					MS.ViewManager.EmptyBySave = false;
					MS.ViewManager.SaveIntoDatabase();
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Edits the product comments text. It starts from the product version text, or from the
		/// decrypted comments when that file exists. After OK and a save location, the text is
		/// encrypted to the default file name, read back from that name, and the decrypted result
		/// is shown.
		/// </summary>
		private void OnProductComments(object sender, EventArgs ev)
		{
			try
			{
				DialogResult result = DialogResult.Cancel;
				string text = "";
				if (AlfaRunTimeEnv.ModelSource!=null)
				{
					text = AlfaRunTimeEnv.ModelSource.EnvOptions.ProductInfo.GetProductFullVersionText(AlfaRunTimeEnv.ModelSource,true,true);
				}

				ProductCommentsCryptoText comments = new ProductCommentsCryptoText();
				if (comments.Exists())
				{
					text = comments.GetText();
				}

				AlfaTextDlg dlg = new AlfaTextDlg();
				dlg.Content = text;

				result = dlg.ShowDialog();
				dlg.Dispose();
				if (result != DialogResult.OK) return;
				text = dlg.Content;

				string filePath = typeof(ProductCommentsCryptoText).Assembly.Location;
				string fileName = "ProductComments.actxt";
				
				//Ask for location
				SaveFileDialog saveDialog = new SaveFileDialog();
				// The save dialog opens in the folder of the assembly that defines
				// ProductCommentsCryptoText.
				saveDialog.InitialDirectory = Path.GetDirectoryName(filePath);
				saveDialog.Filter = "Briritor Crypto Text File (*.actxt)|*.actxt";
				saveDialog.FileName = fileName;
				result = saveDialog.ShowDialog();
				saveDialog.Dispose();
				if (result != DialogResult.OK) return;

				//Encrypt
				comments.EncryptTextToFile(text, fileName);

				string txt = comments.DecryptTextFromFile(fileName);

				dlg = new AlfaTextDlg();
				dlg.Content = txt;
				dlg.ShowDialog();
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Decodes base64 text entered in a dialog and writes the raw bytes to a chosen file. Text
		/// that is not valid base64 throws a FormatException, which the error handler shows.
		/// </summary>
		private void OnImageFromBase64(object sender, EventArgs ev)
		{
			try
			{
				DialogResult result = DialogResult.Cancel;

				AlfaTextDlg dlg = new AlfaTextDlg();
				result = dlg.ShowDialog();
				dlg.Dispose();
				if (result != DialogResult.OK) return;

				byte[] bytes = System.Convert.FromBase64String(dlg.Content);

				SaveFileDialog dlgFile = new SaveFileDialog();
				result = dlgFile.ShowDialog();
				if (result != DialogResult.OK) return;
				File.WriteAllBytes(dlgFile.FileName, bytes);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Reads a chosen file and shows its bytes as base64 text. Cancelling the file dialog ends
		/// the handler quietly.
		/// </summary>
		private void OnImageToBase64(object sender, EventArgs ev)
		{
			try
			{
				OpenFileDialog dlgFile = new OpenFileDialog();
				if (dlgFile.ShowDialog(this)!=DialogResult.OK) return;				

				string text = System.Convert.ToBase64String(File.ReadAllBytes(dlgFile.FileName));

				AlfaTextDlg dlg = new AlfaTextDlg();
				dlg.Content = text;
				dlg.ShowDialog();
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// In Expand developer mode this shows the about dialog, and otherwise a message box with
		/// fixed text.
		/// </summary>
		private void OnHelpAbout(object sender, EventArgs ev)
		{
			if (devMode == DeveloperMode.Expand)
			{
				ExpandAboutDialog dlg = new ExpandAboutDialog();
				dlg.ShowDialog(this);
				dlg.Dispose();
			}
			else
			{
				MessageBox.Show("Briritor Developer Studio 11.9.2");
			}
		}

		/// <summary>
		/// Finds the focused control with a depth-first search from the form, then picks help in
		/// priority order: the design explorer itself, an ancestor implementing IDesignWindow, then
		/// an ancestor AlfaPropertyGrid. If none matches, nothing happens. The help arguments use
		/// the origin point because the request does not come from a mouse position.
		/// </summary>
		private void OnClickContextHelp(object sender, System.EventArgs e)
		{
			Control ctrl = GetControlInFocus(this);
			if (ctrl == null) return;
			if (ctrl is AlfaDesignExplorer)
			{
				this.ShowDesignExplorerHelp(ctrl, new HelpEventArgs(new Point(0, 0)));
				return;
			}
			//Get DockWindow in focus
			Control ctrlDesignWindow = GetControlParentByType(ctrl, typeof(IDesignWindow).Name);
			if (ctrlDesignWindow is IDesignWindow)
			{
				this.ShowDesignWindowHelp(ctrlDesignWindow, new HelpEventArgs(new Point(0, 0)));
				return;
			}
			ctrlDesignWindow = GetControlParentByType(ctrl, typeof(AlfaPropertyGrid).Name);
			if (ctrlDesignWindow != null)
			{
				this.ShowPropertyGridHelp(ctrlDesignWindow, new HelpEventArgs(new Point(0, 0)));
				return;
			}

		}

		/// <summary>
		/// Picks an alias from the selected node's tag. A string tag is used as it is, view
		/// definitions map to ReportView, SelectorView or their type, view entries use the type of
		/// the property grid's base object, and any other tag uses its own type name. The alias is
		/// then normalized, and the model's expand help file is opened.
		/// </summary>
		private void ShowDesignExplorerHelp(object sender, HelpEventArgs arg)
		{
			AlfaDesignExplorer desEx = (AlfaDesignExplorer)sender;
			if (desEx.SelectedNode == null) return;
			if (desEx.SelectedNode.Tag == null) return;

			string alias = "";
			if (desEx.SelectedNode.Tag is string)
			{
				alias = desEx.SelectedNode.Tag.ToString();
			}
			else if (desEx.SelectedNode.Tag is AlfaViewDef && this.propertyGrid != null && this.propertyGrid.SelectedObject is AlfaObjDescriptor)
			{
				AlfaViewDef viewDef = (AlfaViewDef)desEx.SelectedNode.Tag;
				if (viewDef.OwnerTag is AlfaReport)
				{
					alias = "ReportView";
				}
				else if (viewDef.OwnerTag is AlfaSelectorDef)
				{
					alias = "SelectorView";
				}
				else
				{
					alias = viewDef.Type.ToString();
				}
			}
			else if (desEx.SelectedNode.Tag is AlfaViewEntry && this.propertyGrid != null && this.propertyGrid.SelectedObject is AlfaObjDescriptor)
			{
				alias = ((AlfaObjDescriptor)this.propertyGrid.SelectedObject).BaseObject.GetType().Name;
			}
			else
			{
				alias = desEx.SelectedNode.Tag.GetType().Name;
			}
			alias = AlfaRunTimeEnv.NormalizeAliasName(alias);
			string pathAlfaHelp = this.MS.GetExpandHelpFile();
			OpenDesignHelp(pathAlfaHelp);
		}

		/// <summary>
		/// Opens the model's expand help file for any design window.
		/// </summary>
		private void ShowDesignWindowHelp(object sender, HelpEventArgs arg)
		{
			string pathAlfaHelp = this.MS.GetExpandHelpFile();
			OpenDesignHelp(pathAlfaHelp);
		}

		/// <summary>
		/// Returns unless the grid shows an AlfaObjDescriptor. View definitions get the same
		/// aliases as in the explorer, and other objects fall back to the descriptor's template
		/// class name.
		/// </summary>
		private void ShowPropertyGridHelp(object sender, HelpEventArgs arg)
		{
			AlfaPropertyGrid propGrid = (AlfaPropertyGrid)sender;

			if (!(propGrid.SelectedObject is AlfaObjDescriptor)) return;
			string alias = "";
			if (propGrid.SelectedObject is AlfaObjDescriptor)
			{
				AlfaObjDescriptor objDescr = (AlfaObjDescriptor)propGrid.SelectedObject;
				if (objDescr.BaseObject is AlfaViewDef)
				{
					AlfaViewDef viewDef = (AlfaViewDef)objDescr.BaseObject;
					if (viewDef.OwnerTag is AlfaReport)
					{
						alias = "ReportView";
					}
					else if (viewDef.OwnerTag is AlfaSelectorDef)
					{
						alias = "SelectorView";
					}
					else
					{
						alias = viewDef.Type.ToString();
					}
				}
			}
			if (alias == "") alias = propGrid.ObjectDescriptor.TemplateClassName;

			string pathAlfaHelp = this.MS.GetExpandHelpFile();
			OpenDesignHelp(pathAlfaHelp);
		}

		/// <summary>
		/// Depth-first search that returns the first focused control in child order, or null if no
		/// control in the tree has focus.
		/// </summary>
		private Control GetControlInFocus(Control aCtrl)
		{
			if (aCtrl.Focused) return aCtrl;
			for (int i = 0; i < aCtrl.Controls.Count; i++)
			{
				Control c = GetControlInFocus(aCtrl.Controls[i]);
				if (c != null) return c;
			}
			return null;
		}

		/// <summary>
		/// Walks up through Parent from the given control and matches either the simple type name
		/// or an implemented interface name. Returns null when it reaches the top.
		/// </summary>
		private Control GetControlParentByType(Control aCtrl, string aType)
		{
			while (aCtrl != null)
			{
				if (aCtrl.GetType().Name == aType || aCtrl.GetType().GetInterface(aType) != null) 
					return aCtrl;
				aCtrl = aCtrl.Parent;
			}
			return null;
		}
		/// <summary>
		/// Builds the complete help path by prepending the help root path to the given link
		/// and opens it with the shell.
		/// </summary>
		/// <param name="aLink">Help file of the designer</param>
		protected void OpenDesignHelp(string aLink)
		{
			// An empty link or a missing help manager ends the call quietly. The root and the link
			// are joined by plain string concatenation, so any separator must already be part of
			// one of them.
			if (string.IsNullOrWhiteSpace(aLink)) return;
			if (designHelpManager == null) return;

			string path = designHelpManager.GetHelpPath() + aLink;
			if (string.IsNullOrWhiteSpace(path)) return;
			try
			{
				// Opens the path with its registered shell handler, using show command 1 for a
				// normal window. Failures are only written to the debug log.
				AlfaWin32.ShellExecute(0, "open", path, null, null, 1);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e, false);
			}
		}

		/// <summary>
		/// Writes all vocabulary tables, including the originals, to a chosen binary file. The
		/// writer is closed in finally, also after an exception.
		/// </summary>
		private void OnArchiveVocs(object sender, EventArgs e)
		{
			BinaryWriter bw = null;
			try
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = Tr.Translate("Binary files") + " (*.bin)|*.bin";
				saveFileDialog.RestoreDirectory = true;

				DialogResult dialogResult = saveFileDialog.ShowDialog();
				saveFileDialog.Dispose();
				if (dialogResult != DialogResult.OK) return;

				FileInfo fi = new FileInfo(saveFileDialog.FileName);
				bw = new BinaryWriter(fi.OpenWrite());

				AlfaTranslationManager tranManager = new AlfaTranslationManager(MS);
				tranManager.ArchiveVocabularyTables(bw, null, true);
				AlfaGui.ShowInfo(Tr.Translate("All vocabularies including Originals have been saved."));
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				if (bw != null) bw.Close();
			}
		}

		/// <summary>
		/// Restores the vocabulary tables from a chosen binary file. In Expand mode the current
		/// translations are read first, and after the restore their configuration vocabularies are
		/// merged back; then runtime translation is re-initialised and reports and workflows are
		/// refreshed. In other modes the restored tables stand without a merge or refresh.
		/// </summary>
		private void OnRestoreVocs(object sender, EventArgs e)
		{
			BinaryReader br = null;
			try
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = "Binary files (*.bin)|*.bin";
				openFileDialog.RestoreDirectory = true;

				DialogResult dialogResult = openFileDialog.ShowDialog();
				openFileDialog.Dispose();
				if (dialogResult != DialogResult.OK) return;

				FileInfo fi = new FileInfo(openFileDialog.FileName);
				br = new BinaryReader(fi.OpenRead());

				AlfaTranslationManager tranManager = new AlfaTranslationManager(MS);
				//Keep a copy of the configuration before the restore
				AlfaVocCompilationArray oldVocArray = null;
				if (devMode == DeveloperMode.Expand)
				{
					// This read must come before RestoreVocabularyTables, because the restore
					// replaces the tables it reads from.
					oldVocArray = tranManager.ReadTranslations(false);
				}
				tranManager.RestoreVocabularyTables(br,null,true);
				if (oldVocArray != null)
				{
					//Restore Original Configuration Vocabularies
					AlfaMetaModel originals = tranManager.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.REGULAR, false);
					AlfaVocCompilationArray configOriginals = originals.GetConfigCompilation();
					AlfaMMDesignManager mmDesignMgr = new AlfaMMDesignManager(AlfaRunTimeEnv.ModelSource);
					mmDesignMgr.MergeConfigVocabularies(oldVocArray.GetAllVocabularies(), false, true, null, null, null);
					Tr.InitRuntimeTranslation(this.MS);
					MS.ReportManager.UpdateTranslation();
					MS.WorkflowManager.UpdateTranslation();
				}

				AlfaGui.ShowInfo(Tr.Translate("All vocabularies including the original vocabularies have been restored."));
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				if (br != null) br.Close();
			}
		}

		/// <summary>
		/// Cancels closing whenever CanClose returns false.
		/// </summary>
		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			e.Cancel = !CanClose();
		}
	}
}
