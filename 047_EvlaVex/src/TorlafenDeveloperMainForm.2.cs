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
using TorlafenCore;
using TorlafenCore.Design;
using TorlafenCore.Mail.Design;
using TorlafenRest;
using TorlafenWin;
using TorlafenDesign;
using ZendeLin;
using TorlafenCore.Win;

namespace EvlaVex
{
	/// <summary>
	/// Summary description for TorlafenDeveoperMainForm.
	/// </summary>
	public partial class TorlafenDeveloperMainForm : Form


	{
		private void OnImportTorlafenIconInstances(object sender, EventArgs ev)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// The import needs TORLAFEN_ICON_TEST to exist. Checking first avoids asking for a
				// file that could not be imported.
				if (MS.Classes.Find(c => c.Name == "TORLAFEN_ICON_TEST") == null)
				{
					throw new Exception("Internal/temporary TORLAFEN_ICON_TEST class not found. Please create it as a copy of TORLAFEN_ICON");
				}

				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = "xml files (*.xml)|*.xml";
				openFileDialog.RestoreDirectory = true;
				if (openFileDialog.ShowDialog(this) != DialogResult.OK) return;
				openFileDialog.Dispose();

				// Before the import, the current private class settings are saved next to the
				// chosen XML as pipe-separated text with a header row. For icons.xml this gives
				// icons.xml_OLD_MASTER_DATA.txt.
				StringBuilder deleteTorlafenIconsInBinaryBeforeMigration = new StringBuilder();
				deleteTorlafenIconsInBinaryBeforeMigration.AppendLine("ClassNameAndStereotype|ClassSettingsName|Picture");
				foreach (TorlafenClassSettings cs in MS.ViewManager.ClassSettingsArray)
				{
					if (cs.IsPrivate)
					{
						deleteTorlafenIconsInBinaryBeforeMigration.AppendLine(cs.ClassNameAndStereotype + "|" + cs.Name + "|" + cs.Picture);
					}
				}
				string fileData = deleteTorlafenIconsInBinaryBeforeMigration.ToString();
				// Written before ImportAllPropertyValues, so the previous values are kept on disk
				// even if the import throws.
				File.WriteAllText(openFileDialog.FileName + "_OLD_MASTER_DATA.txt", fileData);

				new PropValueExportIcons().ImportAllPropertyValues(openFileDialog.FileName, TorlafenRunTimeEnv.ModelSource);

				TorlafenGui.ShowInfo("Finished. TODO: execute SQL migration to insert new icons in TORLAFEN_ICON.");
				return;
			}
			catch (Exception ex)
			{
				TorlafenGui.ShowError(ex.Message);
				return;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		private void OnGenerateDataSetObjectFunctions(object sender, EventArgs ev)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				DateTime ts = DateTime.Now;
				// An empty result means success. Each entry in the result is reported as one error
				// line. This handler has no catch, so exceptions leave the method after the cursor
				// is reset.
				TorlafenStrArray result = new TorlafenCore.TorlafenDataSetImplementation.DataTableObjects.DataTableObjects(this.MS, true).CreateDataSetObjects();
				double elapsed = (DateTime.Now - ts).TotalSeconds;

				if (result.Count == 0)
				{
					TorlafenGui.ShowInfo(string.Format("Operation finished: {0} seconds",elapsed));
					return;
				}
				TorlafenGui.ShowError(string.Format("Operation finished with errors: {0} seconds\r\n{1}",elapsed, result.ToString("\r\n")));
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		private void OnMigrateIndicatortTypeRanges(object sender, EventArgs ev)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				MigrateIndicatorTypeRanges();
				TorlafenGui.ShowInfo("Operation finished.");
				return;
			}
			catch (Exception ex)
			{
				TorlafenGui.ShowError(ex.Message);
				return;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		/// <summary>
		/// Rebuilds IndicatorTypeRange from the multi-line Range values of IndicatorType, one row
		/// per line. The table is emptied and its instance counter reset to 1 first, so each run
		/// regenerates all rows from scratch.
		/// </summary>
		private void MigrateIndicatorTypeRanges()
		{
			TorlafenModelSource ms = this.MS;

			TorlafenClass torlafenIndicatorTypeRange = ms.FindClassByName("IndicatorTypeRange");
			if (torlafenIndicatorTypeRange == null)
			{
				throw new Exception("IndicatorTypeRange class does not exist in the meta-model yet.");
			}

			//Delete existing migration if any
			string deleteSql = "DELETE FROM " + torlafenIndicatorTypeRange.TechName;
			ms.DB.ExecuteSql(deleteSql);
			string torlafenInstIDSql = "UPDATE ALFAINSTID SET INSTCOUNTER = 1 WHERE CLASSID = " + torlafenIndicatorTypeRange.Id;
			ms.DB.ExecuteSql(torlafenInstIDSql);

			TorlafenClass torlafenIndicatorType = ms.FindClassByName("IndicatorType");
			if (torlafenIndicatorType == null)
			{
				throw new Exception("IndicatorType class does not exist in the meta-model.");
			}

			//Check if we need to do the migration
			string checkDataSql = "SELECT COUNT(1) A_TOTAL FROM " + torlafenIndicatorTypeRange.TechName;
			TorlafenDataSet ds = ms.GetDataSetSql(checkDataSql);
			// An existing row count stops the migration, so rows already present are not inserted
			// twice.
			if (ds.GetInt(0, "A_TOTAL") > 0) return;

			TorlafenProperty torlafenIndicatorTypeRangeProperty = torlafenIndicatorType.GlobalProperties.Find("Range");
			// Without a Range property there is nothing to migrate, and the table is left empty.
			if (torlafenIndicatorTypeRangeProperty == null) return;


			string rangeSql = $"SELECT * FROM {torlafenIndicatorType.TechName} WHERE {torlafenIndicatorTypeRangeProperty.TechName} IS NOT NULL";

			ds = ms.GetDataSetSql(rangeSql);

			string file = "";
			int nextId = 1;
			//For each IndicatorType reference...
			for (int i = 0; i < ds.Count; i++)
			{
				TorlafenReference indicatorTypeRef = ds.GetReference(i, "REFSTR");
				Dictionary<int, TorlafenStrArray> translatedLineByCulture = new Dictionary<int, TorlafenStrArray>();

				TorlafenStrArray linesArray = new TorlafenStrArray();
				string torlafenRangeValue = ds.GetString(i, "A_RANGE");
				// CRLF is preferred when present; otherwise the value is split on LF.
				// "Low\r\nHigh" and "Low\nHigh" both give two lines.
				if (torlafenRangeValue.Contains("\r\n"))
				{
					linesArray = new TorlafenStrArray(torlafenRangeValue, "\r\n");
				}
				else
				{
					linesArray = new TorlafenStrArray(torlafenRangeValue, "\n");
				}

				// Translated values are only collected when both classes allow instance
				// translation and Range is translatable. The column for each culture is the Range
				// tech name plus "_" plus the base culture.
				if (torlafenIndicatorType.EnableInstanceTranslation && torlafenIndicatorTypeRange.EnableInstanceTranslation && torlafenIndicatorTypeRangeProperty.IsTranslatable)
				{
					foreach (TorlafenMMCulture cult in ms.MultiCultureManager.MMCultures)
					{
						if (cult.IsInstTrans)
						{
							string torlafenRangeValueTranslated = ds.GetString(i, torlafenIndicatorTypeRangeProperty.TechName + "_" + cult.BaseCulture);
							TorlafenStrArray linesArrayTranslated = new TorlafenStrArray();
							if (torlafenRangeValueTranslated.Contains("\r\n"))
							{
								linesArrayTranslated = new TorlafenStrArray(torlafenRangeValueTranslated, "\r\n");
							}
							else if (torlafenRangeValueTranslated.Contains("\n"))
							{
								linesArrayTranslated = new TorlafenStrArray(torlafenRangeValueTranslated, "\n");
							}
							translatedLineByCulture[cult.BaseCulture] = linesArrayTranslated;
						}
					}
				}

				// Throwing here aborts the whole migration before the batch runs. The lookups do
				// not depend on the row, so they fail on the first row or not at all.
				TorlafenProperty torlafenIndicatorTypeRangePropertyItem = torlafenIndicatorTypeRange.GlobalProperties.Find("RangeItem");
				if (torlafenIndicatorTypeRangePropertyItem == null)
				{
					throw new Exception("IndicatorTypeRange.RangeItem property does not exist");
				}
				TorlafenProperty torlafenIndicatorTypeRangePropertyItemWithoutNum = torlafenIndicatorTypeRange.GlobalProperties.Find("RangeItem_HideNumber");
				if (torlafenIndicatorTypeRangePropertyItemWithoutNum == null)
				{
					throw new Exception("IndicatorTypeRange.RangeItem_HideNumber property does not exist");
				}

				// Position index that pairs each original line with the translated line at the
				// same position in every culture.
				int nLine = 0;
				//For each line in the Range attribute (value of A_RANGE)...
				foreach (string line in linesArray)
				{
					string item = IndicatorVisualization.AdaptSemanticValueFromRange(line, true, true);

					// Ids run on across all indicator types, not per type. With three types
					// holding 2, 3 and 1 lines the rows get ids 1 to 6 and nextId ends at 7.
					TorlafenReference rangeId = new TorlafenReference(torlafenIndicatorTypeRange.Id, nextId++);

					// The column list and the VALUES list are built in step. Every column appended
					// below must get exactly one value in the same order, or the INSERT no longer
					// lines up.
					string insertRangeLine = $"INSERT INTO {torlafenIndicatorTypeRange.TechName} (REFSTR, INSTGUID, TORLAFEN_INSTID, MANDATEMASK, INDICATORTYPE,{torlafenIndicatorTypeRangePropertyItem.TechName},{torlafenIndicatorTypeRangePropertyItemWithoutNum.TechName}";
					// Single quotes are doubled so that text such as O'Neil stays inside its SQL
					// string literal.
					string insertRangeLineVals = $" VALUES ('{rangeId}','{TorlafenGuid.New()}',{rangeId.InstanceId},1,'{indicatorTypeRef}','{line.Replace("'","''")}','{item.Replace("'", "''")}' ";
					if (torlafenIndicatorTypeRangePropertyItem.IsTranslatable || torlafenIndicatorTypeRangePropertyItemWithoutNum.IsTranslatable)
					{
						foreach (TorlafenMMCulture cult in ms.MultiCultureManager.MMCultures)
						{
							if (cult.IsInstTrans && translatedLineByCulture.TryGetValue(cult.BaseCulture, out TorlafenStrArray linesTag))
							{
								string translatedLine = "";
								// A culture with fewer lines than the original gets an empty
								// string here, and the columns for that culture are left out of
								// this row.
								if (linesTag.Count > nLine)
								{
									translatedLine = linesTag[nLine];
								}
								if (!String.IsNullOrEmpty(translatedLine))
								{
									if (torlafenIndicatorTypeRangePropertyItem.IsTranslatable)
									{
										insertRangeLine += $",{torlafenIndicatorTypeRangePropertyItem.TechName}_{cult.BaseCulture}";
										insertRangeLineVals += ",'" + translatedLine.Replace("'", "''") + "'";
									}
									if (!String.IsNullOrEmpty(translatedLine) && torlafenIndicatorTypeRangePropertyItemWithoutNum.IsTranslatable)
									{
										string translatedItem = IndicatorVisualization.AdaptSemanticValueFromRange(translatedLine, true, true);
										insertRangeLine += $",{torlafenIndicatorTypeRangePropertyItemWithoutNum.TechName}_{cult.BaseCulture}";
										insertRangeLineVals += ",'" + translatedItem.Replace("'", "''") + "'";
									}
								}
							}
						}
					}
					insertRangeLine += ") \r\n";
					insertRangeLineVals += ")";
					file += insertRangeLine + insertRangeLineVals + "\r\n";
					nLine++;
				}
			}
			if (!String.IsNullOrEmpty(file))
			{
				// All inserts are sent as one BEGIN ... END batch. Nothing is inserted until the
				// loop has finished, so an exception inside the loop leaves the table empty, since
				// the DELETE above has already run.
				ms.DB.ExecuteSql("BEGIN \r\n" + file + " END\r\n");

				// INSTCOUNTER is set to nextId, one past the last id used (7 in the example
				// above). It is only updated when at least one row was generated; otherwise it
				// stays at the 1 set above.
				torlafenInstIDSql = "UPDATE ALFAINSTID SET INSTCOUNTER = " + nextId + " WHERE CLASSID = " + torlafenIndicatorTypeRange.Id;
				ms.DB.ExecuteSql(torlafenInstIDSql);
			}
		}



		private void OnGenerateDataSetObjectViews(object sender, EventArgs ev)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				DateTime ts = DateTime.Now;
				// Same flow as OnGenerateDataSetObjectFunctions, but passes false to
				// DataTableObjects.
				TorlafenStrArray result = new TorlafenCore.TorlafenDataSetImplementation.DataTableObjects.DataTableObjects(this.MS, false).CreateDataSetObjects();
				double elapsed = (DateTime.Now - ts).TotalSeconds;

				if (result.Count == 0)
				{
					TorlafenGui.ShowInfo(string.Format("Operation finished: {0} seconds", elapsed));
					return;
				}
				TorlafenGui.ShowError(string.Format("Operation finished with errors: {0} seconds\r\n{1}", elapsed, result.ToString("\r\n")));
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		private void OnGetGoogleCloudToken(object sender, EventArgs ev)
		{
			string result = "";
			try
			{
				if (TorlafenTranslationServicesManager.AutomatedTranslationsEnabled)
				{
					TorlafenTranslationServiceInfo serviceInfo = TorlafenTranslationServicesManager.ActiveTranslateService;
					// Tokens are only requested for the GOOGLE_ADVANCED service type. Other active
					// services fall through to the message below.
					if (serviceInfo!=null && serviceInfo.Type == AutoTranslator.GOOGLE_ADVANCED)
					{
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
				// Errors are shown in the same text window as a token would be, so the user always
				// gets a result.
				result = " Errors found: " + ex.Message;
			}
		
			TorlafenGui.ShowText("Generated Token", ref result);
		}

		private void OnTestAutoMLModelCreation(object sender, EventArgs ev)
		{
			string result = "Test Finished check torlafen_automl_operations data for details";
			try
			{
				if (TorlafenTranslationServicesManager.AutomatedTranslationsEnabled)
				{
					TorlafenTranslationServiceInfo serviceInfo = TorlafenTranslationServicesManager.ActiveTranslateService;
					if (serviceInfo != null && serviceInfo.Type == AutoTranslator.GOOGLE_ADVANCED)
					{
						try
						{
							//Test API train models
							GoogleAdvancedManager objectTranslator = new GoogleAdvancedManager(this.MS, serviceInfo);
							objectTranslator.Test();
						}
						catch (Exception ex)
						{
							// Errors from Test are not shown. The default message refers the user
							// to the operations data instead.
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
		
			TorlafenGui.ShowText("Test AutoML", ref result);
		}
		private void OnUploadToBucket(object sender, EventArgs ev)
		{
			string result = "";
			this.Cursor = Cursors.WaitCursor;
			try
			{
				List<TorlafenTranslationServiceInfo> serviceInfoList = TorlafenTranslationServicesManager.GoogleAdvancedServicesDefined;
				if (serviceInfoList != null)
				{
					// Results from every defined service are collected in one text. An exception
					// stops the loop but keeps the results gathered so far.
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

			TorlafenGui.ShowText(Tr.Translate("Upload glossary files to bucket"), ref result);
		}

		private void OnSetCurrentUser(object sender, EventArgs ev)
		{
			try
			{
				SetCurrentUserDlg dlg = new SetCurrentUserDlg(this.MS);
				dlg.ShowDialog();
				dlg.Dispose();
				// Temporary instances are flushed after the current user may have changed.
				MS.FlushAllTempInstances();
			}
			catch (Exception e)
			{
				TorlafenGui.ShowError(e.Message);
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

		private void OnShiftObjectDate(object sender, EventArgs ev)
		{
			ShiftModelDateDlg dlg = new ShiftModelDateDlg(this.MS);
			dlg.ShowDialog();
			dlg.Dispose();
		}

		private void OnTestViewAnalyzer(object sender, EventArgs ev)
		{
			try
			{
				TorlafenViewAnalyzerProcessorForm dlg = new TorlafenViewAnalyzerProcessorForm(this.MS);
				dlg.ShowDialog(this);
				dlg.Dispose();
				// The view manager is saved only when the dialog reports a change.
				if (dlg.ViewManagerChanged)
				{
					MS.ViewManager.EmptyBySave = false;
					MS.ViewManager.SaveIntoDatabase();
				}
			}
			catch (Exception ex)
			{
				TorlafenGui.ShowError(this, ex);
			}
		}

		private void OnProductComments(object sender, EventArgs ev)
		{
			try
			{
				DialogResult result = DialogResult.Cancel;
				string text = "";
				if (TorlafenRunTimeEnv.ModelSource!=null)
				{
					text = TorlafenRunTimeEnv.ModelSource.EnvOptions.ProductInfo.GetProductFullVersionText(TorlafenRunTimeEnv.ModelSource,true,true);
				}

				// The product version text is the default content. An existing comments file
				// replaces it.
				ProductCommentsCryptoText comments = new ProductCommentsCryptoText();
				if (comments.Exists())
				{
					text = comments.GetText();
				}

				TorlafenTextDlg dlg = new TorlafenTextDlg();
				dlg.Content = text;

				result = dlg.ShowDialog();
				dlg.Dispose();
				if (result != DialogResult.OK) return;
				text = dlg.Content;

				string filePath = typeof(ProductCommentsCryptoText).Assembly.Location;
				string fileName = "ProductComments.actxt";
				
				//Ask for location
				SaveFileDialog saveDialog = new SaveFileDialog();
				saveDialog.InitialDirectory = Path.GetDirectoryName(filePath);
				saveDialog.Filter = "Briritor Crypto Text File (*.actxt)|*.actxt";
				saveDialog.FileName = fileName;
				result = saveDialog.ShowDialog();
				saveDialog.Dispose();
				if (result != DialogResult.OK) return;

				//Encrypt
				comments.EncryptTextToFile(text, fileName);

				// Reads back the file just written and shows the decrypted text, so the stored
				// content can be checked.
				string txt = comments.DecryptTextFromFile(fileName);

				dlg = new TorlafenTextDlg();
				dlg.Content = txt;
				dlg.ShowDialog();
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				TorlafenGui.ShowError(this, ex);
			}
		}

		private void OnImageFromBase64(object sender, EventArgs ev)
		{
			try
			{
				DialogResult result = DialogResult.Cancel;

				TorlafenTextDlg dlg = new TorlafenTextDlg();
				result = dlg.ShowDialog();
				dlg.Dispose();
				if (result != DialogResult.OK) return;

				// Invalid Base64 throws FormatException, which is shown by the catch below. Every
				// 4 characters decode to 3 bytes.
				byte[] bytes = System.Convert.FromBase64String(dlg.Content);

				SaveFileDialog dlgFile = new SaveFileDialog();
				result = dlgFile.ShowDialog();
				if (result != DialogResult.OK) return;
				File.WriteAllBytes(dlgFile.FileName, bytes);
			}
			catch (Exception ex)
			{
				TorlafenGui.ShowError(this, ex);
			}
		}

		private void OnImageToBase64(object sender, EventArgs ev)
		{
			try
			{
				OpenFileDialog dlgFile = new OpenFileDialog();
				if (dlgFile.ShowDialog(this)!=DialogResult.OK) return;				

				// The file is read whole into memory; 3 bytes become 4 characters, so a 300 KB
				// file gives 400 KB of text.
				string text = System.Convert.ToBase64String(File.ReadAllBytes(dlgFile.FileName));

				TorlafenTextDlg dlg = new TorlafenTextDlg();
				dlg.Content = text;
				dlg.ShowDialog();
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				TorlafenGui.ShowError(this, ex);
			}
		}

		private void OnHelpAbout(object sender, EventArgs ev)
		{
			if (devMode == DeveloperMode.EXPANDED)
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

		private void OnClickContextHelp(object sender, System.EventArgs e)
		{
			// Checks run from the most specific target outwards: design explorer, then an
			// enclosing IDesignWindow, then an enclosing property grid. The first match wins, and
			// no help opens when nothing is focused.
			Control ctrl = GetControlInFocus(this);
			if (ctrl == null) return;
			if (ctrl is TorlafenDesignExplorer)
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
			ctrlDesignWindow = GetControlParentByType(ctrl, typeof(TorlafenPropertyGrid).Name);
			if (ctrlDesignWindow != null)
			{
				this.ShowPropertyGridHelp(ctrlDesignWindow, new HelpEventArgs(new Point(0, 0)));
				return;
			}

		}

		private void ShowDesignExplorerHelp(object sender, HelpEventArgs arg)
		{
			TorlafenDesignExplorer desEx = (TorlafenDesignExplorer)sender;
			if (desEx.SelectedNode == null) return;
			if (desEx.SelectedNode.Tag == null) return;

			string alias = "";
			if (desEx.SelectedNode.Tag is string)
			{
				alias = desEx.SelectedNode.Tag.ToString();
			}
			else if (desEx.SelectedNode.Tag is TorlafenViewDef && this.propertyGrid != null && this.propertyGrid.SelectedObject is TorlafenObjDescriptor)
			{
				TorlafenViewDef viewDef = (TorlafenViewDef)desEx.SelectedNode.Tag;
				if (viewDef.OwnerTag is TorlafenReport)
				{
					alias = "ReportView";
				}
				else if (viewDef.OwnerTag is TorlafenSelectorDef)
				{
					alias = "SelectorView";
				}
				else
				{
					alias = viewDef.Type.ToString();
				}
			}
			else if (desEx.SelectedNode.Tag is TorlafenViewEntry && this.propertyGrid != null && this.propertyGrid.SelectedObject is TorlafenObjDescriptor)
			{
				alias = ((TorlafenObjDescriptor)this.propertyGrid.SelectedObject).BaseObject.GetType().Name;
			}
			else
			{
				alias = desEx.SelectedNode.Tag.GetType().Name;
			}
			alias = TorlafenRunTimeEnv.NormalizeAliasName(alias);
			string pathTorlafenHelp = this.MS.GetExpandHelpFile();
			OpenDesignHelp(pathTorlafenHelp);
		}

		private void ShowDesignWindowHelp(object sender, HelpEventArgs arg)
		{
			string pathTorlafenHelp = this.MS.GetExpandHelpFile();
			OpenDesignHelp(pathTorlafenHelp);
		}

		private void ShowPropertyGridHelp(object sender, HelpEventArgs arg)
		{
			TorlafenPropertyGrid propGrid = (TorlafenPropertyGrid)sender;

			if (!(propGrid.SelectedObject is TorlafenObjDescriptor)) return;
			string alias = "";
			if (propGrid.SelectedObject is TorlafenObjDescriptor)
			{
				TorlafenObjDescriptor objDescr = (TorlafenObjDescriptor)propGrid.SelectedObject;
				if (objDescr.BaseObject is TorlafenViewDef)
				{
					TorlafenViewDef viewDef = (TorlafenViewDef)objDescr.BaseObject;
					if (viewDef.OwnerTag is TorlafenReport)
					{
						alias = "ReportView";
					}
					else if (viewDef.OwnerTag is TorlafenSelectorDef)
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

			string pathTorlafenHelp = this.MS.GetExpandHelpFile();
			OpenDesignHelp(pathTorlafenHelp);
		}

		private Control GetControlInFocus(Control aCtrl)
		{
			// Depth-first search in child order. It returns the first focused control found, or
			// null.
			if (aCtrl.Focused) return aCtrl;
			for (int i = 0; i < aCtrl.Controls.Count; i++)
			{
				Control c = GetControlInFocus(aCtrl.Controls[i]);
				if (c != null) return c;
			}
			return null;
		}

		private Control GetControlParentByType(Control aCtrl, string aType)
		{
			while (aCtrl != null)
			{
				// Matching uses the simple type name or an implemented interface name, ignoring
				// namespaces. The start control itself is tested before its parents.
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
			if (string.IsNullOrWhiteSpace(aLink)) return;
			if (designHelpManager == null) return;

			// The root and the link are joined with no separator, so one of them must supply it.
			string path = designHelpManager.GetHelpPath() + aLink;
			if (string.IsNullOrWhiteSpace(path)) return;
			try
			{
				TorlafenWin32.ShellExecute(0, "open", path, null, null, 0);
			}
			catch (Exception e)
			{
				// Shell failures are only logged as debug output; the user sees nothing.
				LogHelper.WriteDebug(LogSubjects.View, e.Message, e, false);
			}
		}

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

				TorlafenTranslationManager tranManager = new TorlafenTranslationManager(MS);
				tranManager.ArchiveVocabularyTables(bw, null, true);
				TorlafenGui.ShowInfo(Tr.Translate("All vocabularies including Originals have been saved."));
			}
			catch (Exception ex)
			{
				TorlafenGui.ShowError(this, ex);
			}
			finally
			{
				// Closing the writer also closes the file stream it wraps.
				if (bw != null) bw.Close();
			}
		}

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

				TorlafenTranslationManager tranManager = new TorlafenTranslationManager(MS);
				//Keep a copy of the configuration before the restore
				TorlafenVocCompilationArray oldVocArray = null;
				// In EXPANDED mode the current vocabularies are read before the restore, so they
				// can be merged back in afterwards.
				if (devMode == DeveloperMode.EXPANDED)
				{
					oldVocArray = tranManager.ReadTranslations(false);
				}
				tranManager.RestoreVocabularyTables(br,null,true);
				if (oldVocArray != null)
				{
					//Restore Original Configuration Vocabularies
					TorlafenMetaModel originals = tranManager.ReadOriginals(null, true, false, TorlafenTranslationManager.ScanExecutedBy.REGULAR, false);
					TorlafenVocCompilationArray configOriginals = originals.GetConfigCompilation();
					TorlafenMMDesignManager mmDesignMgr = new TorlafenMMDesignManager(TorlafenRunTimeEnv.ModelSource);
					mmDesignMgr.MergeConfigVocabularies(oldVocArray.GetAllVocabularies(), false, true, null, null, null);
					// After the merge, runtime translation, reports and workflows are refreshed so
					// that they use the merged vocabularies.
					Tr.InitRuntimeTranslation(this.MS);
					MS.ReportManager.UpdateTranslation();
					MS.WorkflowManager.UpdateTranslation();
				}

				TorlafenGui.ShowInfo(Tr.Translate("All vocabularies including the original vocabularies have been restored."));
			}
			catch (Exception ex)
			{
				TorlafenGui.ShowError(this, ex);
			}
			finally
			{
				if (br != null) br.Close();
			}
		}

		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Closing is cancelled whenever CanClose returns false.
			e.Cancel = !CanClose();
		}
	}
}
