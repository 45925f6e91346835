/*
 * Hosts an editor where the user edits, per culture, the translations of scanned vocabulary
 * originals of the current model source. The constructor offers a rescan, then reads the originals
 * and all translation compilations through a translation manager. It adds one culture menu item
 * per non-invariant culture and opens the first one. The menu handlers push originals, a culture's
 * compilation and a system-or-customer flag into an embedded AlfaTranslationControl that does the
 * row editing. Saving and closing both go through SaveChanges, which writes or deletes each
 * changed vocabulary. Import and automated-translation handlers reread originals and translations
 * and then reapply the culture the control currently shows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Resources;
using QuanoLix;
using AlfaCore;
using BellaTra;
using ZendeLin;
using PrideRen;
using AlfaWin;
using ObdaLix;

namespace AlfaDesign
{
	/// <summary>
	/// Summary description for AlfaTranslationEditor.
	/// </summary>
	public class AlfaTranslationEditor: AlfaResizeableForm
	{
		/// <summary>
		/// Embedded editor. It is created in the constructor after InitializeComponent, so designer
		/// code must not touch it.
		/// </summary>
		private AlfaTranslationControl vocControl;
		private System.ComponentModel.IContainer components;
		private MenuStrip menuStrip;
		private ToolStripMenuItem vocMI;
		private ToolStripMenuItem culturesMI;
		private ToolStripMenuItem lowConfidenceTrans;
		private ToolStripSeparator toolStripMenuItem2;
		private ToolStripSeparator toolStripMenuItem5;
		private ToolStripMenuItem exportMI;
		private ToolStripMenuItem getAutoTransCur;
		private ToolStripMenuItem getAutoTransCustomerMMCur;
		protected AlfaTranslationManager trManager;
		protected AlfaModelSource ms;
		/// <summary>
		/// Every per-culture compilation read from the manager. SetTranslations appends an empty
		/// one for a culture that has none.
		/// </summary>
		protected AlfaVocCompilationArray translations;
		/// <summary>
		/// Scanned originals. For non-developers they are cut down to the configuration
		/// compilation.
		/// </summary>
		protected AlfaVocCompilation originals;
		protected bool bChanged; 
		/// <summary>
		/// Translated form title plus "-". SetTranslations appends the culture's display name in
		/// brackets to it.
		/// </summary>
		private string caption= "";
		private Panel vocPanel;
		private Panel panel1;
		private Button button2;
		private ToolStripMenuItem saveDatabaseMI;
		private ToolStripSeparator toolStripMenuItem3;
		/// <summary>
		/// Base culture of the checked culture item. It stays Int32.MinValue until
		/// OnChangeCompilation first runs, and it is the culture sent with automated-translation
		/// requests.
		/// </summary>
		private int selectedCulture = Int32.MinValue;
		private ToolStripMenuItem translationMI;
		private ToolStripMenuItem standardTranslationMI;
		private ToolStripMenuItem customerTranslationMI;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem removeVocabularyToolStripMenuItem;
		private AlfaDesignMenuItem toolStripMenuItem4;
		private AlfaDesignMenuSeparator alfaDesignMenuSeparator1;
		private AlfaDesignMenuSeparator alfaDesignMenuSeparator2;
		private Label label2;
		private Label label1;
		private AlfaDesignMenuItem selectConfigCultureMI;
		private AlfaDesignMenuItem configOriginalsEnuMI;
		private AlfaDesignMenuItem configOriginalsMI;
		private AlfaDesignMenuItem miShowOnlyStandardOriginals;

		public AlfaTranslationEditor()
		{
			try
			{
				// Must be set before InitializeComponent, which reads ms to label the
				// configuration-culture item and to decide whether that submenu is shown.
				ms = AlfaRunTimeEnv.ModelSource;
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				trManager = new AlfaTranslationManager(ms);
				DateTime lastScanDate = trManager.GetLastScanDate();
				bool bRet = true;
				// DateTime.MinValue means no scan was recorded, so the question omits a date. The
				// user's answer is passed as both scan flags to ReadOriginals.
				if (lastScanDate == DateTime.MinValue)
				{
					bRet = AlfaGui.ShowInfoYesNo(string.Format(Tr.Translate("Do you want to run a scan to update the vocabulary?"), lastScanDate.ToShortDateString()),
						Tr.Translate("Scan Originals"));
				}
				else
				{
					bRet = AlfaGui.ShowInfoYesNo(string.Format(Tr.Translate("The last vocabulary scan was performed on {0}. Do you want to run a new scan to update the vocabulary?"), lastScanDate.ToShortDateString()),
						Tr.Translate("Scan Originals"));
				}
				// The finally block restores the cursor even when reading originals or building
				// menus throws.
				this.Cursor = Cursors.WaitCursor;
				originals = trManager.ReadOriginals(null,bRet,bRet, AlfaTranslationManager.ScanExecutedBy.User, false);
				if (! AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
				{
					this.getAutoTransCur.Visible = false;
					this.getAutoTransCustomerMMCur.Visible = false;
					this.toolStripMenuItem5.Visible = false;
					this.lowConfidenceTrans.Visible = false;
				}
				// Developers get the standard-vocabulary item back, although the designer hides it
				// by default.
				if (ms.ExpandManager.IsDeveloper) this.getAutoTransCur.Visible = true; //the standard vocabularies automated translation is available

				// Non-developers always work on configuration originals in customer mode, and the
				// whole Translation menu is removed so the mode cannot change.
				if (!ms.ExpandManager.IsDeveloper)
				{
					originals = originals.GetConfigCompilation();
					this.standardTranslationMI.Checked = false;//Reset to first state.
					this.standardTranslationMI.Enabled = false;//Disable selecting standard translation.
					this.customerTranslationMI.Checked = true;//Set to second state.
					this.customerTranslationMI.Enabled = false;//Disable selecting second state which is the default state for non-developers.
					this.menuStrip.Items.Remove(this.translationMI);//Remove sub-menu translationMI from menuStrip;
				}
				caption = Tr.Translate(this.Text)+"-";
				vocControl = new AlfaTranslationControl();
				vocControl.Dock = DockStyle.Fill;
				vocPanel.Controls.Add(vocControl);
				// Pressing Enter anywhere on the form triggers the control's search.
				AcceptButton = vocControl.SearchButton;
				vocControl.SetOriginals(originals);

				translations = trManager.ReadTranslations(false);
				
				//VocCompilations:
				ToolStripMenuItem firstMI = null;
				AlfaMMCulture firstMMCul = null;
				// The invariant culture is skipped. Each item shows the native name in title case,
				// e.g. "Deutsch (Deutschland)", and its Tag carries the AlfaMMCulture that
				// OnChangeCompilation reads back.
				for (int i = 0; i<ms.MultiCultureManager.MMCultures.Count; i ++)
				{
					AlfaMMCulture mmCul = ms.MultiCultureManager.MMCultures[i];
					if (mmCul.BaseCulture != AlfaMultiCultureManager.Invariant)
					{
						CultureInfo ci = CultureInfo.GetCultureInfo(mmCul.BaseCulture);
						ToolStripMenuItem newMI = new ToolStripMenuItem(ci.TextInfo.ToTitleCase(ci.NativeName));
						newMI.Tag = mmCul;
						newMI.Click += new System.EventHandler(this.OnChangeCompilation);
						culturesMI.DropDownItems.Add(newMI);
						// Only index 0 is remembered, so if the first culture is the invariant
						// one, no culture is opened at start.
						if (i == 0) 
						{
							firstMI = newMI;
							firstMMCul = mmCul;
						}
					}
				}

				//Set Form's RightToLeft and TextAlignment affairs:
				FormsTr.TranslateControl(this);
				// Calls the click handler directly so the first culture is checked and loaded
				// exactly as if the user had picked it.
				if (firstMMCul != null)
				{
					OnChangeCompilation(firstMI, new EventArgs() );
				}

			}
			finally
			{
				this.Cursor = Cursors.Default;
			}


		}

		/// <summary>
		/// Makes the culture items behave like radio buttons. Every drop-down item is a
		/// ToolStripMenuItem, because only those are added to culturesMI.
		/// </summary>
		private void OnChangeCompilation(object sender, System.EventArgs e)
		{
			foreach (ToolStripMenuItem mi in culturesMI.DropDownItems)
			{
				mi.Checked = false;
			}
			ToolStripMenuItem clickedMI = ((ToolStripMenuItem)sender);
			clickedMI.Checked = true;
			AlfaMMCulture mmCul = (AlfaMMCulture) clickedMI.Tag;
			SetTranslations(mmCul);
			selectedCulture = mmCul.BaseCulture;

		}

		
		/// <summary>
		/// Looks the culture's compilation up by base culture, passes the current system/customer
		/// mode, and retitles the form, e.g. "Translation Editor- [French]".
		/// </summary>
		private void SetTranslations(AlfaMMCulture mmCul)
		{
			AlfaVocCompilation trans = translations.GetCompilation(mmCul.BaseCulture);
			if (trans == null)
			{
				// Adding the new compilation to translations lets later saves and exports see
				// edits made to a culture that had no translations yet.
				trans = new AlfaVocCompilation(mmCul.BaseCulture);
				this.translations.Add(trans);
			}
			vocControl.SetTranslations(trans, standardTranslationMI.Checked);
			this.Text = caption+ " ["+mmCul.DisplayName+"]";

		}

		/// <summary>
		/// The mode items are not check-on-click, so both check marks are set by hand. The same
		/// compilation is then re-shown in system mode.
		/// </summary>
		private void OnEditStandardTranslation(object sender, System.EventArgs e)
		{
			standardTranslationMI.Checked = true;
			customerTranslationMI.Checked = false; 
			vocControl.SetTranslations(vocControl.Translations, true);
		}

		private void OnEditEnUSTranslation(object sender, System.EventArgs e)
		{
			configOriginalsEnuMI.Checked = true;
			configOriginalsMI.Checked = false;
			// LCID of en-US is 1033. Reloading is skipped when the control already shows originals
			// in that culture.
			if (vocControl.SelectedOrigCulture != CultureInfo.GetCultureInfo("en-US").LCID)
			{
				vocControl.SelectedOrigCulture = CultureInfo.GetCultureInfo("en-US").LCID;
				try 
				{
					this.Cursor = Cursors.WaitCursor;
					if (originals == null)
					{
						//We expect this condition not to happen, but if happened, the scanning will be done as standard once,
						//and the on the vocControl will be for Config vocabularies only.
						originals = trManager.ReadOriginals(null,true,false, AlfaTranslationManager.ScanExecutedBy.Cmd, false);
						if (ms.ExpandManager.IsDeveloper && this.miShowOnlyStandardOriginals.Checked) originals = originals.GetStandardCompilation();
					}
					vocControl.SetOriginals(originals);
					// Passing false tells the control only to rescan, not to redo the translation
					// loop.
					vocControl.Rescan(false);//not need to redo the translate loop.
					this.Cursor = Cursors.Default;


				}
				catch  (Exception ex)
				{
					this.Cursor = Cursors.Default;
					AlfaGui.ShowError(this, ex);
				}
			}
		}

		/// <summary>
		/// Same flow as OnEditEnUSTranslation, but targets the default culture's configuration
		/// culture.
		/// </summary>
		private void OnEditConfigTranslation(object sender, System.EventArgs e)
		{
			configOriginalsEnuMI.Checked = false;
			configOriginalsMI.Checked = true;
			if (vocControl.SelectedOrigCulture != this.ms.MultiCultureManager.DefaultCulture.ConfigCulture)
			{
				vocControl.SelectedOrigCulture = this.ms.MultiCultureManager.DefaultCulture.ConfigCulture;
				try 
				{
					this.Cursor = Cursors.WaitCursor;
					if (originals == null)
					{
						//We expect this condition not to happen, but if happened, the scanning will be done as standard once,
						//and the on the vocControl will be for Config vocabularies only.
						originals = trManager.ReadOriginals(null,true,false, AlfaTranslationManager.ScanExecutedBy.Cmd, false);
						if (ms.ExpandManager.IsDeveloper && this.miShowOnlyStandardOriginals.Checked) originals = originals.GetStandardCompilation();

					}
					vocControl.SetOriginals(originals);
					vocControl.Rescan(false);//not need to redo the translate loop.
					this.Cursor = Cursors.Default;
				}
				catch  (Exception ex)
				{
					this.Cursor = Cursors.Default;
					AlfaGui.ShowError(this, ex);
				}
			}

		}

		/// <summary>
		/// Mirror of OnEditStandardTranslation, showing the same compilation in customer mode.
		/// </summary>
		private void OnEditCustomerTranslation(object sender, System.EventArgs e)
		{
			standardTranslationMI.Checked = false;
			customerTranslationMI.Checked = true;
			vocControl.SetTranslations(vocControl.Translations, false);
		}
		

		/// <summary>
		/// The reported count is the number of changed vocabularies processed, deleted ones
		/// included. The changed flag from SaveChanges decides whether the control redoes its
		/// translation pass.
		/// </summary>
		private void OnSaveIntoDatabase(object sender, System.EventArgs e)
		{
			try
			{
				AlfaMMUpdateErrorInfo errorInfo = new AlfaMMUpdateErrorInfo(this.ms);
				var res = SaveChanges(errorInfo);
				int slavedCount = res.Item1;
				vocControl.Rescan(res.Item2);
				string info = string.Format(Tr.Translate("{0} vocabularies have been updated."), slavedCount);
				if (errorInfo.IsEmpty)
				{
					AlfaGui.ShowInfo(info);
				}
				else
				{
					AlfaGui.ShowDataSet(this, info, errorInfo.TranslationErrors);
				}
			}
			catch  (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Runs on every close, including the Close button. Nothing is shown when nothing was saved
		/// and no errors occurred. An exception cancels the close so unsaved edits stay in the
		/// form.
		/// </summary>
		private void OnClose(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			try
			{
				AlfaMMUpdateErrorInfo errorInfo = new AlfaMMUpdateErrorInfo(this.ms);
				int slavedCount = SaveChanges(errorInfo).Item1;
				string info = string.Format(Tr.Translate("{0} vocabularies have been updated."), slavedCount);
				if (errorInfo.IsEmpty)
				{
					if (slavedCount > 0)
					{
						AlfaGui.ShowInfo(info);
					}
				}
				else
				{
					AlfaGui.ShowDataSet(this, info, errorInfo.TranslationErrors);
				}
			}
			catch  (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
				e.Cancel = true;
			}
		}

		/// <summary>
		/// A changed vocabulary that still has entries is first rescanned against the original with
		/// the same Source and then saved. One left with no entries is deleted from the store and
		/// from the control's compilation. The result pairs the vocabulary count with the control's
		/// changed flag.
		/// </summary>
		private (int,bool) SaveChanges(AlfaMMUpdateErrorInfo errors)
		{
			var processorRes = vocControl.GetChangedVocabularies();
			bool changed = processorRes.Item2;
			AlfaVocabularyArray vocs = processorRes.Item1;
			for (int i = 0; i < vocs.Count; i ++)
			{
				AlfaVocabulary voc = vocs[i];
				if (voc.Entries.Count > 0)
				{
					AlfaVocabulary origVoc = originals.GetVocabulary(voc.Source);
					if (origVoc != null)
					{
						vocs[i].Rescan(origVoc);
					}
					this.trManager.SaveVocabulary(vocs[i], errors, true);
				}
				else
				{
					this.trManager.DeleteFromVocabulary(voc.Culture, voc.Source);
					vocControl.Translations.DeleteVocabulary(voc);
				}
			}
			return (vocs.Count, changed);
		}

		/// <summary>
		/// The export dialog receives the originals and every vocabulary of the compilation now
		/// shown.
		/// </summary>
		private void OnExport(object sender, System.EventArgs e)
		{
			try
			{
				VocabularyExportDlg dlg = new VocabularyExportDlg(this.ms, originals, vocControl.Translations.GetAllVocabularies(), false, false);
				dlg.ShowDialog(this);
				dlg.Dispose();
			}
			catch  (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// After confirmation, requests automated translations of standard vocabularies for
		/// selectedCulture. Only when at least one arrives are originals and translations reread.
		/// translations is replaced, so SetTranslations must run afterwards to bind the control to
		/// the fresh compilation of its current culture.
		/// </summary>
		private void OnGetAlfaStandardVocAutoTrans(object sender, System.EventArgs e)
		{
			try
			{
				if (! AlfaGui.ShowInfoYesNo(Tr.Translate("Are you sure that you want to get low-confidence translations via the automated translation capability for Briritor standard vocabularies?"), "Briritor Translation"))
				{
					return;
				};
				this.Cursor = Cursors.WaitCursor;
				bool doParse = false;
				int slavedCount = trManager.GetAllVocsAutoTranslations(AlfaAccessibility.Standard, selectedCulture);
				AlfaGui.ShowInfo(slavedCount.ToString()+" "+Tr.Translate("automated translations have been loaded."));
				if (slavedCount > 0) doParse = true;
				this.Cursor = Cursors.Default;
				if (doParse)
				{
					this.Cursor = Cursors.WaitCursor;
					this.originals = trManager.ReadOriginals(null,true,false, AlfaTranslationManager.ScanExecutedBy.Cmd, false);
					if (ms.ExpandManager.IsExpand) this.originals = originals.GetConfigCompilation();
					vocControl.SetOriginals(originals);
					translations = trManager.ReadTranslations(false);
					AlfaMMCulture mmCul = ms.MultiCultureManager.MMCultures.Find(vocControl.Translations.Culture);
					SetTranslations(mmCul);
					this.Cursor = Cursors.Default;
				}

			}
			catch  (Exception ex)
			{
				this.Cursor = Cursors.Default;
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Same flow and the same manager call as OnGetAlfaStandardVocAutoTrans, started from the
		/// meta-model configuration item.
		/// </summary>
		private void OnGetCustomerMMConfigAutoTrans(object sender, System.EventArgs e)
		{
			try
			{
				if (! AlfaGui.ShowInfoYesNo(Tr.Translate("Are you sure that you want to get low-confidence translations via the automated translation capability for your enterprise's meta-model configuration?"), "Briritor Translation"))
				{
					return;
				};
				this.Cursor = Cursors.WaitCursor;
				bool doParse = false;
				int slavedCount = trManager.GetAllVocsAutoTranslations(AlfaAccessibility.Standard, selectedCulture);
				AlfaGui.ShowInfo(slavedCount.ToString()+" "+Tr.Translate("automated translations have been loaded."));
				if (slavedCount > 0) doParse = true;
				this.Cursor = Cursors.Default;
				if (doParse)
				{
					this.Cursor = Cursors.WaitCursor;
					this.originals = trManager.ReadOriginals(null,true,false, AlfaTranslationManager.ScanExecutedBy.Cmd, false);
					if (ms.ExpandManager.IsExpand) this.originals = originals.GetConfigCompilation();
					vocControl.SetOriginals(originals);
					translations = trManager.ReadTranslations(false);
					AlfaMMCulture mmCul = ms.MultiCultureManager.MMCultures.Find(vocControl.Translations.Culture);
					SetTranslations(mmCul);
					this.Cursor = Cursors.Default;
				}

			}
			catch  (Exception ex)
			{
				this.Cursor = Cursors.Default;
				AlfaGui.ShowError(this, ex);
			}
		}
		
		/// <summary>
		/// DialogResult stays readable after Dispose. Data is reloaded only when the import dialog
		/// ended with OK.
		/// </summary>
		private void OnImport(object sender, System.EventArgs e)
		{
			try
			{
				VocabularyImportDlg dlg = new VocabularyImportDlg(originals, false);
				dlg.ShowDialog(this);
				dlg.Dispose();
				if (dlg.DialogResult == DialogResult.OK)
				{
					this.Cursor = Cursors.WaitCursor;
					this.originals = trManager.ReadOriginals(null,true,false, AlfaTranslationManager.ScanExecutedBy.Cmd, false);
					if (ms.ExpandManager.IsExpand) this.originals = originals.GetConfigCompilation();
					vocControl.SetOriginals(originals);
					translations = trManager.ReadTranslations(false);
					AlfaMMCulture mmCul = ms.MultiCultureManager.MMCultures.Find(vocControl.Translations.Culture);
					SetTranslations(mmCul);
					this.Cursor = Cursors.Default;
				}
			}
			catch  (Exception ex)
			{
				this.Cursor = Cursors.Default;
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// The compilation is captured first, then removed from the store for its culture and
		/// cleared in memory. Rescan refreshes the grid.
		/// </summary>
		private void OnDeleteVocabulary(object sender, System.EventArgs e)
		{
			try
			{
				AlfaVocCompilation translationsVocs = vocControl.Translations;

				if (! AlfaGui.ShowInfoYesNo(Tr.Translate("Are you sure that you want to remove the vocabulary?"), "Briritor Translation"))
				{
					return;
				}

				this.trManager.DeleteFromCompilation(translationsVocs.Culture, true);
				translationsVocs.Clear();
				vocControl.Rescan(false);
			}
			catch  (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// The item is check-on-click, so Checked already holds the new state when Click fires.
		/// Originals are always rescanned from the store, and they are narrowed to standard ones
		/// only for developers with the item checked.
		/// </summary>
		private void OnShowOnlyStandardOriginals(object sender, EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				this.originals = trManager.ReadOriginals(null,true,false, AlfaTranslationManager.ScanExecutedBy.Cmd, false);
				if (ms.ExpandManager.IsDeveloper && this.miShowOnlyStandardOriginals.Checked) this.originals = originals.GetStandardCompilation();
				vocControl.SetOriginals(originals);
				vocControl.Rescan(false);
				this.Cursor = Cursors.Default;
			}
			catch  (Exception ex)
			{
				this.Cursor = Cursors.Default;
				AlfaGui.ShowError(this, ex);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			// Designer-created components are released only on explicit disposal.
			if (disposing && components != null) 
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#endregion

		/// <summary>
		/// Designer layout. It reads ms, so it runs after ms is assigned. The configuration-culture
		/// submenu stays hidden when ms is null or the configuration culture is 1033, since both
		/// items would then name en-US. The Close button's DialogResult closes the form when it is
		/// shown as a dialog, which raises FormClosing and so OnClose.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaTranslationEditor));
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.vocMI = new System.Windows.Forms.ToolStripMenuItem();
            this.culturesMI = new System.Windows.Forms.ToolStripMenuItem();
            this.lowConfidenceTrans = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.saveDatabaseMI = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.exportMI = new System.Windows.Forms.ToolStripMenuItem();
            this.getAutoTransCustomerMMCur = new System.Windows.Forms.ToolStripMenuItem();
            this.getAutoTransCur = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new BellaTra.AlfaDesignMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.removeVocabularyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.translationMI = new System.Windows.Forms.ToolStripMenuItem();
            this.standardTranslationMI = new System.Windows.Forms.ToolStripMenuItem();
            this.customerTranslationMI = new System.Windows.Forms.ToolStripMenuItem();
            this.selectConfigCultureMI = new BellaTra.AlfaDesignMenuItem();
            this.configOriginalsEnuMI = new BellaTra.AlfaDesignMenuItem();
            this.configOriginalsMI = new BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator1 = new BellaTra.AlfaDesignMenuSeparator();
            this.alfaDesignMenuSeparator2 = new BellaTra.AlfaDesignMenuSeparator();
            this.miShowOnlyStandardOriginals = new BellaTra.AlfaDesignMenuItem();
            this.vocPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.menuStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.vocMI,
            new System.Windows.Forms.ToolStripSeparator(),
            this.translationMI,
            new System.Windows.Forms.ToolStripSeparator()});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.menuStrip.Size = new System.Drawing.Size(821, 24);
            this.menuStrip.TabIndex = 4;
            this.menuStrip.Text = "";
            // 
            // vocMI
            // 
            this.vocMI.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.culturesMI,
            this.toolStripMenuItem2,
            this.selectConfigCultureMI,
            this.alfaDesignMenuSeparator2,
            this.saveDatabaseMI,
            this.toolStripMenuItem3,
            this.lowConfidenceTrans,
            this.toolStripMenuItem5,
            this.exportMI,
            this.toolStripMenuItem4,
            this.toolStripMenuItem1,
            this.removeVocabularyToolStripMenuItem});
            this.vocMI.Name = "vocMI";
            this.vocMI.Size = new System.Drawing.Size(78, 20);
            this.vocMI.Text = "Manage Vocabulary";
            // 
            // culturesMI
            // 
            this.culturesMI.Name = "culturesMI";
            this.culturesMI.Size = new System.Drawing.Size(179, 22);
            this.culturesMI.Text = "Open";
            // 
            // selectConfigCultureMI
            // 
            this.selectConfigCultureMI.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.configOriginalsEnuMI,
            this.configOriginalsMI});
            this.selectConfigCultureMI.Name = "selectConfigCultureMI";
            this.selectConfigCultureMI.Size = new System.Drawing.Size(231, 22);
            this.selectConfigCultureMI.Text = "Show Originals of Configuration Culture...";
            // 
            // configOriginalsEnuMI
            // 
            CultureInfo ci9 = CultureInfo.GetCultureInfo(1033);
            this.configOriginalsEnuMI.Checked = true;
            this.configOriginalsEnuMI.CheckState = System.Windows.Forms.CheckState.Checked;
            this.configOriginalsEnuMI.Name = "configOriginalsEnuMI";
            this.configOriginalsEnuMI.Size = new System.Drawing.Size(231, 22);
            this.configOriginalsEnuMI.Text = ci9.DisplayName;
            this.configOriginalsEnuMI.Click += new System.EventHandler(this.OnEditEnUSTranslation);
            // 
            // configOriginalsMI
            // 
            if(ms != null)
            {
                CultureInfo ci10 = CultureInfo.GetCultureInfo(ms.MultiCultureManager.DefaultCulture.ConfigCulture);
                this.configOriginalsMI.Name = "configOriginalsMI";
                this.configOriginalsMI.Size = new System.Drawing.Size(231, 22);
                this.configOriginalsMI.Text = ci10.DisplayName;
                this.configOriginalsMI.Click += new System.EventHandler(this.OnEditConfigTranslation);
            }
            // 
            // alfaDesignMenuSeparator2
            // 
            this.alfaDesignMenuSeparator2.BriritorDevelopmentOnly = false;
            this.alfaDesignMenuSeparator2.Name = "alfaDesignMenuSeparator2";
            this.alfaDesignMenuSeparator2.Size = new System.Drawing.Size(228, 6);
            if (ms == null || ms.MultiCultureManager.DefaultCulture.ConfigCulture == 1033)
            {
                this.selectConfigCultureMI.Visible = false;
                this.alfaDesignMenuSeparator2.Visible = false;
            }
            else
            {
                this.selectConfigCultureMI.Visible = true;
                this.alfaDesignMenuSeparator2.Visible = true;
            }
            // 
            // lowConfidenceTrans
            // 
            this.lowConfidenceTrans.Name = "lowConfidenceTrans";
            this.lowConfidenceTrans.Size = new System.Drawing.Size(179, 22);
            this.lowConfidenceTrans.Text = "Get Low-Confidence Translations...";
            this.lowConfidenceTrans.DropDownItems.AddRange(new ToolStripItem[] {
            this.getAutoTransCur,
            this.getAutoTransCustomerMMCur
             });
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(176, 6);
            // 
            // saveDatabaseMI
            // 
            this.saveDatabaseMI.Name = "saveDatabaseMI";
            this.saveDatabaseMI.Size = new System.Drawing.Size(179, 22);
            this.saveDatabaseMI.Text = "Save to Database...";
            this.saveDatabaseMI.Click += new System.EventHandler(this.OnSaveIntoDatabase);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(176, 6);
            // 
            // getAutoTransCur
            // 
            this.getAutoTransCur.Name = "getAutoTransCur";
            this.getAutoTransCur.Size = new System.Drawing.Size(179, 22);
            this.getAutoTransCur.Text = "Briritor Standard Vocabularies";
            this.getAutoTransCur.Click += new System.EventHandler(this.OnGetAlfaStandardVocAutoTrans);
            this.getAutoTransCur.Visible = false;
            // 
            // getAutoTransCustomerMMCur
            // 
            this.getAutoTransCustomerMMCur.Name = "getAutoTransCustomerMMCur";
            this.getAutoTransCustomerMMCur.Size = new System.Drawing.Size(23, 22);
            this.getAutoTransCustomerMMCur.Text = "Meta-Model Configuration";
            this.getAutoTransCustomerMMCur.Click += new System.EventHandler(this.OnGetCustomerMMConfigAutoTrans);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(176, 6);
            // 
            // exportMI
            // 
            this.exportMI.Name = "exportMI";
            this.exportMI.Size = new System.Drawing.Size(179, 22);
            this.exportMI.Text = "Export...";
            this.exportMI.Click += new System.EventHandler(this.OnExport);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.BriritorDevelopmentOnly = false;
            this.toolStripMenuItem4.DesignWindow = null;
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(179, 22);
            this.toolStripMenuItem4.Text = "Import";
            this.toolStripMenuItem4.UserTag = null;
            this.toolStripMenuItem4.Click += new System.EventHandler(this.OnImport);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(176, 6);
            // 
            // removeVocabularyToolStripMenuItem
            // 
            this.removeVocabularyToolStripMenuItem.Name = "removeVocabularyToolStripMenuItem";
            this.removeVocabularyToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.removeVocabularyToolStripMenuItem.Text = "Remove Vocabulary";
            this.removeVocabularyToolStripMenuItem.Click += new System.EventHandler(this.OnDeleteVocabulary);
            // 
            // translationMI
            // 
            this.translationMI.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.standardTranslationMI,
            this.customerTranslationMI,
            this.alfaDesignMenuSeparator1,
            this.miShowOnlyStandardOriginals});
            this.translationMI.Name = "translationMI";
            this.translationMI.Size = new System.Drawing.Size(78, 20);
            this.translationMI.Text = "Translation";
            // 
            // standardTranslationMI
            // 
            this.standardTranslationMI.Checked = true;
            this.standardTranslationMI.CheckState = System.Windows.Forms.CheckState.Checked;
            this.standardTranslationMI.Name = "standardTranslationMI";
            this.standardTranslationMI.Size = new System.Drawing.Size(231, 22);
            this.standardTranslationMI.Text = "Edit System Translation";
            this.standardTranslationMI.Click += new System.EventHandler(this.OnEditStandardTranslation);
            // 
            // customerTranslationMI
            // 
            this.customerTranslationMI.Name = "customerTranslationMI";
            this.customerTranslationMI.Size = new System.Drawing.Size(231, 22);
            this.customerTranslationMI.Text = "Edit Customer Translation";
            this.customerTranslationMI.Click += new System.EventHandler(this.OnEditCustomerTranslation);
            // 
            // alfaDesignMenuSeparator1
            // 
            this.alfaDesignMenuSeparator1.BriritorDevelopmentOnly = true;
            this.alfaDesignMenuSeparator1.Name = "alfaDesignMenuSeparator1";
            this.alfaDesignMenuSeparator1.Size = new System.Drawing.Size(228, 6);
            // 
            // miShowOnlyStandardOriginals
            // 
            this.miShowOnlyStandardOriginals.BriritorDevelopmentOnly = true;
            this.miShowOnlyStandardOriginals.CheckOnClick = true;
            this.miShowOnlyStandardOriginals.DesignWindow = null;
            this.miShowOnlyStandardOriginals.Name = "miShowOnlyStandardOriginals";
            this.miShowOnlyStandardOriginals.Size = new System.Drawing.Size(231, 22);
            this.miShowOnlyStandardOriginals.Text = "Show Standard Vocabularies Only";
            this.miShowOnlyStandardOriginals.UserTag = null;
            this.miShowOnlyStandardOriginals.Click += new System.EventHandler(this.OnShowOnlyStandardOriginals);
            // 
            // vocPanel
            // 
            this.vocPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vocPanel.Location = new System.Drawing.Point(0, 24);
            this.vocPanel.Name = "vocPanel";
            this.vocPanel.Size = new System.Drawing.Size(821, 525);
            this.vocPanel.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 549);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(821, 45);
            this.panel1.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(3, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(108, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Standard Translation ";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.LightYellow;
            this.label2.ForeColor = System.Drawing.Color.DarkGreen;
            this.label2.Location = new System.Drawing.Point(131, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Custom Translation ";
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button2.Location = new System.Drawing.Point(734, 10);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "Close";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // AlfaTranslationEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(821, 594);
            this.Controls.Add(this.vocPanel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.menuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AlfaTranslationEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Translation Editor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClose);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

	}
}
