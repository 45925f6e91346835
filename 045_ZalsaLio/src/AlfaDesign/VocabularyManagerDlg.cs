/*
 * Shows the original and translated vocabularies in a grid and lets the user import, export or
 * delete them, or load automated low-confidence translations. The constructor builds one menu
 * entry per culture and stores the translation manager. OnLoad asks whether to scan, then Rescan
 * rebuilds origCompl, tranComps and the grid rows. Each row's Tag holds the vocabulary, or the
 * array of vocabularies it stands for, and the handlers read those Tags back. Operations that
 * change the vocabularies call Rescan again, so the grid matches the manager. UniqueIds and
 * LoadEmptyTranslations are read on every Rescan.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using QuanoLix;
using BellaTra;
using AlfaCore;
using System.ComponentModel;

namespace AlfaDesign {
	/// <summary>
	/// Modal manager dialog whose grid is created in OnLoad, not by the designer code, so the grid
	/// exists only after the form has loaded.
	/// </summary>
	public class VocabularyManagerDlg : AlfaResizeableForm {
		protected AlfaTranslationManager trMan;
		protected AlfaGrid grid;
		/// <summary>
		/// Originals compilation from the last Rescan; both the export and the import dialog
		/// receive it.
		/// </summary>
		protected AlfaVocCompilation origCompl;
		protected AlfaVocCompilationArray tranComps;

		/// <summary>
		/// When true, Rescan adds a single "All" row for the originals and one "All" row per
		/// culture, instead of one row per vocabulary source.
		/// </summary>
		private bool bUniqueIds = false;		
		public bool UniqueIds { get { return bUniqueIds; } set { bUniqueIds = value; } }

		/// <summary>
		/// Passed straight to ReadTranslations on each Rescan.
		/// </summary>
		private bool bLoadEmptyTranslations = false;		
		public bool LoadEmptyTranslations { get { return bLoadEmptyTranslations; } set { bLoadEmptyTranslations = value; } }
		private System.ComponentModel.IContainer components;
		private ToolStrip toolStrip1;
		private ToolStripButton miDelete;
		private ToolStripMenuItem lowConfidenceTrans;
		private ToolStripMenuItem autoTransCur;
		private ToolStripMenuItem autoTransCustomerMMCur;
		private Panel panel1;
		private Button button1;
		private Panel gridPanel;
		private ToolStripButton toolStripDropDownButton2;
		private AlfaDesignToolButton toolStripDropDownButton1;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSeparator toolStripSeparator2;

		/// <summary>
		/// Written by the Selected getter with the culture of the last vocabulary it visits; stays
		/// int.MinValue until Selected is read.
		/// </summary>
		private int selectedCul = int.MinValue;

		/// <summary>
		/// The menus are filled before trMan is assigned, so nothing here may use trMan.
		/// </summary>
		public VocabularyManagerDlg(AlfaTranslationManager aTrMan) : base() {
			InitializeComponent();
			
			AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;
			if (ms.ExpandManager.IsDeveloper)
				autoTransCur.Visible = true;

			// Each non-invariant culture gets two menu items, one under each auto-translation
			// submenu, and both carry BaseCulture in Tag; the click handlers cast that Tag back to
			// int.
			for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++) {
				AlfaMMCulture mmCur = ms.MultiCultureManager.MMCultures[i];
				if (mmCur.BaseCulture != AlfaMultiCultureManager.Invariant) {
					System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo(mmCur.BaseCulture);
					string name = ci.TextInfo.ToTitleCase(ci.NativeName);
					ToolStripMenuItem tsmi = new ToolStripMenuItem(name);
					tsmi.Tag = mmCur.BaseCulture;
					tsmi.CheckOnClick = false;
					autoTransCur.DropDownItems.Add(tsmi);
					tsmi.Click += new EventHandler(this.OnGetAlfaStandardVocAutoTrans);


					ToolStripMenuItem tsmi2 = new ToolStripMenuItem(name);
					tsmi2.Tag = mmCur.BaseCulture;
					tsmi2.CheckOnClick = false;
					autoTransCustomerMMCur.DropDownItems.Add(tsmi2);
					tsmi2.Click += new EventHandler(this.OnGetCustomerMMConfigAutoTrans);
				}
			}

			// This runs after the developer check, so disabled automated translations hide the
			// standard-vocabulary menu even for developers.
			if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled) {
				autoTransCur.Visible = false;
				autoTransCustomerMMCur.Visible = false;
				lowConfidenceTrans.Visible = false;
				toolStripSeparator2.Visible = false;
			}
			
			trMan = aTrMan;
			FormsTr.TranslateControl(this);
		}
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			grid = new AlfaGrid();
			grid.Dock = DockStyle.Fill;
			gridPanel.Controls.Add(grid);

			DateTime lastScanDate = trMan.GetLastScanDate();
			bool scan = true;
			// DateTime.MinValue from GetLastScanDate is treated as no earlier scan, so the prompt
			// omits a date.
			if (lastScanDate == DateTime.MinValue) {
				if (!AlfaGui.ShowInfoYesNo(String.Format(Tr.Translate("Do you want to run a scan to update the vocabulary?" ), 
					  lastScanDate.ToShortDateString()), Tr.Translate("Scan Originals"))) scan = false;
			}
			else {
				if (!AlfaGui.ShowInfoYesNo(String.Format(Tr.Translate("The last vocabulary scan was performed on {0}. Do you want to run a new scan to update the vocabulary?"), 
					  lastScanDate.ToShortDateString()), Tr.Translate("Scan Originals"))) scan = false;
			}

			this.Rescan(scan);
		}
		/// <summary>
		/// Rebuilds the grid from scratch. bScan defaults to false, so reloads after import or
		/// auto-translation read without rescanning the originals.
		/// </summary>
		private void Rescan(bool bScan = false) {
			this.Cursor = Cursors.WaitCursor;
			AlfaDataSet dsMap = new AlfaDataSet();
			dsMap.AddColumn("Name", AlfaValueType.String, true);
			dsMap.AddColumn("Source", AlfaValueType.String, true);

			dsMap.Info = new AlfaDataSetInfo();
			dsMap.Info.CreateColInfo(Tr.Translate("Vocabulary"), dsMap.GetColIndex("Name"));
			dsMap.Info.CreateColInfo(Tr.Translate("Source"), dsMap.GetColIndex("Source"));

			// The scan flag is passed in two argument positions. Only a load-time scan that the
			// user confirmed runs with true.
			origCompl = trMan.ReadOriginals(null, bScan, bScan, AlfaTranslationManager.ScanExecutedBy.Designer, false);
			AlfaVocabularyArray aVocs = new AlfaVocabularyArray();
			origCompl.GetAllVocabularies(aVocs);
			AlfaStrArray uniqueIds = new AlfaStrArray();
			for (int i = 0; i < aVocs.Count; i++) {
				AlfaVocabulary voc = aVocs[i];
				// Non-developers only see vocabularies whose config vocabulary has entries.
				if (trMan.MS.ExpandManager.IsDeveloper || voc.GetConfigVocabulary().Count > 0) {
					// The "Original_All" marker lets only the first matching vocabulary add a row
					// in unique mode, and that row's Tag is the whole aVocs array. Example: three
					// original vocabularies give one "Original / All" row with UniqueIds set, and
					// three rows with their own Source without it.
					if (!bUniqueIds || !uniqueIds.Contains("Original_All")) {
						AlfaDataSetRow row = dsMap.AddEmptyRow();
						if (!bUniqueIds) row.Tag = voc;
						else row.Tag = aVocs;
	   
						row.RowInfo = new AlfaDataSetRowInfo();
						row.RowInfo.BgColor = System.Drawing.Color.Gainsboro;

						row.Values[dsMap.GetColIndex("Name")].Set("Original");
						if (!bUniqueIds) row.Values[dsMap.GetColIndex("Source")].Set(voc.Source);
						else {
							row.Values[dsMap.GetColIndex("Source")].Set(Tr.Translate("All"));
							uniqueIds.Add("Original_All");
						}
					}
				}
			}
	   
			tranComps = trMan.ReadTranslations(bLoadEmptyTranslations);
			aVocs = tranComps.GetAllVocabularies();
			Dictionary<string, AlfaVocabularyArray> tranVocs = new Dictionary<string, AlfaVocabularyArray>();
			// Groups translation vocabularies by culture display name. An existing array is
			// removed and re-added under the same key after the vocabulary is appended.
			if (bUniqueIds) {
				for (int i = 0; i < aVocs.Count; i++) {
					AlfaVocabulary voc = aVocs[i];
					if (trMan.MS.ExpandManager.IsDeveloper || voc.GetConfigVocabulary().Count > 0) {
						System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(voc.Culture);
						AlfaVocabularyArray vocArray = null;
						if (!tranVocs.TryGetValue(ci.DisplayName, out vocArray)) vocArray = new AlfaVocabularyArray();
						else tranVocs.Remove(ci.DisplayName);

						vocArray.Add(voc);

						tranVocs.Add(ci.DisplayName, vocArray);
					}
				}
			}

			// Same filter as the grouping pass above, so each per-culture row's Tag array holds
			// exactly the vocabularies that pass it.
			for (int i = 0; i < aVocs.Count; i++) {
				AlfaVocabulary voc = aVocs[i];
				if (trMan.MS.ExpandManager.IsDeveloper || voc.GetConfigVocabulary().Count > 0) {
					System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(voc.Culture);
					// Marker keys such as "<DisplayName>_All" keep one row per culture in unique
					// mode.
					if (!bUniqueIds || !uniqueIds.Contains(ci.DisplayName + "_All")) {
						AlfaDataSetRow row = dsMap.AddEmptyRow();
						if (!bUniqueIds) row.Tag = voc;
						else {
							AlfaVocabularyArray vocs = null;
							tranVocs.TryGetValue(ci.DisplayName, out vocs);
							row.Tag = vocs;
						}

						string strCul = ci.TextInfo.ToTitleCase(ci.NativeName);
						row.Values[dsMap.GetColIndex("Name")].Set(ci.DisplayName + " " + Tr.Translate("Translation"));
						if (!bUniqueIds) row.Values[dsMap.GetColIndex("Source")].Set(voc.Source);
						else {
							row.Values[dsMap.GetColIndex("Source")].Set(Tr.Translate("All"));
							uniqueIds.Add(ci.DisplayName + "_All");
						}

						int countEmpty = 0, countEmptyCust = 0;
						foreach(KeyValuePair<string, AlfaVocEntry> entryPair in voc.Entries) {
							AlfaVocEntry entry = entryPair.Value;
							if (entry.Translation != "") countEmpty++;
							if (entry.CustomerTranslation != "") countEmptyCust++;
						}
					}
				}
			}
			this.Cursor = Cursors.Default;
			// The dataset is attached only after both passes, so the grid is populated in a single
			// step.
			grid.SetDataSet(dsMap);
			AlfaResizeableForm.ForceResize(this);
		}
		#region Properties
		/// <summary>
		/// Walks rows from last to first and flattens array Tags into one list, so a unique-mode
		/// row contributes every vocabulary of its culture.
		/// </summary>
		private AlfaVocabularyArray Selected {
			get {
				AlfaVocabularyArray selArray = new AlfaVocabularyArray();
				AlfaDataSet ds = this.grid.DataSet;
				for (int i = ds.Count - 1; i >= 0; i--) {
					if (ds[i].IsSelected) {
						if (ds[i].Tag is AlfaVocabulary) {
							AlfaVocabulary voc = (AlfaVocabulary)ds[i].Tag;
							selArray.Add(voc);
							selectedCul = voc.Culture;
						}
						else if (ds[i].Tag is AlfaVocabularyArray) {
							AlfaVocabularyArray vocs = (AlfaVocabularyArray)ds[i].Tag;
							for (int j = 0; j < vocs.Count; j++) {
								AlfaVocabulary voc = vocs[j];
								selArray.Add(voc);
								selectedCul = voc.Culture;
							}
						}
					}
				}
				return selArray;
			}
		}
		#endregion

		#region Event Handlers
		private void OnGetAlfaStandardVocAutoTrans(object sender, EventArgs e) {
			try {
				// 127 is the default when the sender is not a ToolStripItem; it is replaced with
				// 1033 before the manager call.
				int anCulture = 127;
				if (sender is ToolStripItem) anCulture = (int)((ToolStripItem)sender).Tag;

				// se confirma de las traducciones
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to get low-confidence translations via the automated translation capability for Briritor standard vocabularies?")))
					return;

				if (anCulture == 127) anCulture = 1033;
				this.Cursor = Cursors.WaitCursor;

				bool recharge = false;
				// Requests translations for Standard accessibility vocabularies; the returned
				// count drives both the message and the reload.
				int numResultados = trMan.GetAllVocsAutoTranslations(AlfaAccessibility.Standard, anCulture);
				AlfaGui.ShowInfo(numResultados.ToString() + " " + Tr.Translate("automated translations have been loaded."));
				if (numResultados > 0) recharge = true;

				// The grid is rebuilt only when at least one translation arrived.
				if (recharge) this.Rescan();
			}
			catch (Exception err) {
				AlfaGui.ShowError(this, err);
			}
			finally {
				this.Cursor = Cursors.Default;
			}
		}
		/// <summary>
		/// Mirrors the standard handler but uses Public accessibility, and passes the culture
		/// through with no 127 replacement.
		/// </summary>
		private void OnGetCustomerMMConfigAutoTrans(object sender, EventArgs e) {
			try {
				int anCulture = 127;
				if (sender is ToolStripItem) anCulture = (int)((ToolStripItem)sender).Tag;

				// se confirma de las traducciones
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to get low-confidence translations via the automated translation capability for your enterprise's meta-model configuration?")))
					return;

				this.Cursor = Cursors.WaitCursor;

				bool recharge = false;
				int numResultados = trMan.GetAllVocsAutoTranslations(AlfaAccessibility.Public, anCulture);
				AlfaGui.ShowInfo(numResultados.ToString() + " " + Tr.Translate("automated translations have been loaded."));
				if (numResultados > 0) recharge = true;

				if (recharge) this.Rescan();
			}
			catch (Exception err) {
				AlfaGui.ShowError(this, err);
			}
			finally {
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Deletes the vocabularies behind every selected row and removes the rows locally without
		/// a Rescan.
		/// </summary>
		private void OnDeleteVocs(object sender, EventArgs e) {
			try {
				if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to delete the selected vocabularies?"))) return;

				AlfaDataSet ds = this.grid.DataSet;
				this.Cursor = Cursors.WaitCursor;
				// va borrarlos del final de la lista al inicio
				for (int i = ds.Count - 1; i >= 0; i--) {
					if (ds[i].IsSelected) {
						if (ds[i].Tag is AlfaVocabulary) {
							AlfaVocabulary voc = (AlfaVocabulary)ds[i].Tag;
							// Originals are removed by source only. Translations need both culture
							// and source.
							if (voc.IsOriginal) {
								trMan.DeleteContentsFromOriginals(voc.Source);
							}
							else {
								trMan.DeleteFromVocabulary(voc.Culture, voc.Source);
							}
						}
						else if (ds[i].Tag is AlfaVocabularyArray) {
							AlfaVocabularyArray vocs = (AlfaVocabularyArray)ds[i].Tag;
							for (int j = 0; j < vocs.Count; j++) {
								AlfaVocabulary voc = vocs[j];
								if (voc.IsOriginal) {
									trMan.DeleteContentsFromOriginals(voc.Source);
								}
								else {
									trMan.DeleteFromVocabulary(voc.Culture, voc.Source);
								}
							}
						}
						ds.Rows.RemoveAt(i);
					}
				}

				// The same dataset is reassigned so the grid redraws without the removed rows.
				grid.SetDataSet(ds);
				AlfaResizeableForm.ForceResize(this);
				this.Cursor = Cursors.Default;
			}
			catch(Exception err) {
				AlfaGui.ShowError(this, err);
			}
			finally {
				this.Cursor = Cursors.Default;
			}
		}

		private void OnExport(object sender, EventArgs e) {
			try {
				AlfaVocabularyArray selected = this.Selected;
				// Throwing here routes the empty-selection message through the same ShowError path
				// as other failures.
				if (selected.Count == 0) throw new Exception(Tr.Translate("No vocabularies selected"));
				VocabularyExportDlg dlg = new VocabularyExportDlg(trMan.MS, origCompl, selected, UniqueIds, false);
				dlg.ShowDialog(this);
				dlg.Dispose();
			}
			catch(Exception err) {
				AlfaGui.ShowError(this, err);
			}
		}

		private void OnImport(object sender, EventArgs e) {
			try {
				VocabularyImportDlg dlg = new VocabularyImportDlg(this.origCompl, this.UniqueIds);
				dlg.ShowDialog(this);
				dlg.Dispose();

				// DialogResult is still readable after Dispose. Only an OK result triggers a
				// reload, which runs without a scan.
				if (dlg.DialogResult == DialogResult.OK) this.Rescan();
			}
			catch(Exception err) {
				AlfaGui.ShowError(this, err);
			}
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Releases designer components; the base class handles the rest, including child
			// controls such as the grid.
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VocabularyManagerDlg));
			toolStrip1 = new ToolStrip();
			toolStripDropDownButton2 = new ToolStripButton();
			toolStripDropDownButton1 = new AlfaDesignToolButton();
			toolStripSeparator1 = new ToolStripSeparator();
			miDelete = new ToolStripButton();
			lowConfidenceTrans = new ToolStripMenuItem();
			toolStripSeparator2 = new ToolStripSeparator();
			autoTransCur = new ToolStripMenuItem();
			autoTransCustomerMMCur = new ToolStripMenuItem();
			panel1 = new Panel();
			button1 = new Button();
			gridPanel = new Panel();
			toolStrip1.SuspendLayout();
			panel1.SuspendLayout();
			SuspendLayout();
			// 
			// toolStrip1
			// 
			toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripDropDownButton2, toolStripDropDownButton1, toolStripSeparator1, miDelete, toolStripSeparator2, lowConfidenceTrans });
			toolStrip1.Location = new System.Drawing.Point(0, 0);
			toolStrip1.Name = "toolStrip1";
			toolStrip1.Size = new System.Drawing.Size(799, 25);
			toolStrip1.TabIndex = 0;
			toolStrip1.Text = "toolStrip1";
			
			
			toolStripDropDownButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripDropDownButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton2.Image")));
			toolStripDropDownButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
			toolStripDropDownButton2.Name = "toolStripDropDownButton2";
			toolStripDropDownButton2.Size = new System.Drawing.Size(23, 22);
			toolStripDropDownButton2.Text = "Import Vocabularies";
			toolStripDropDownButton2.Click += new System.EventHandler(this.OnImport);
			
			
			toolStripDropDownButton1.BriritorDevelopmentOnly = false;
			toolStripDropDownButton1.DesignWindow = null;
			toolStripDropDownButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
			toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			toolStripDropDownButton1.Name = "toolStripDropDownButton1";
			toolStripDropDownButton1.Size = new System.Drawing.Size(23, 22);
			toolStripDropDownButton1.Text = "Export Vocabularies";
			toolStripDropDownButton1.Click += new System.EventHandler(this.OnExport);
			
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// miDelete
			// 
			
			miDelete.DisplayStyle = ToolStripItemDisplayStyle.Image;
			miDelete.Image = ((System.Drawing.Image)(resources.GetObject("miDelete.Image")));
			miDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
			miDelete.Name = "miDelete";
			miDelete.Size = new System.Drawing.Size(23, 22);
			miDelete.Text = "Delete Selected Vocabularies";
			miDelete.Click += new System.EventHandler(this.OnDeleteVocs);
			// 
			// lowConfidenceTrans
			// 
			lowConfidenceTrans.DropDownItems.AddRange(new ToolStripItem[] { autoTransCur, autoTransCustomerMMCur });
			lowConfidenceTrans.Name = "lowConfidenceTrans";
			lowConfidenceTrans.Size = new System.Drawing.Size(179, 22);
			lowConfidenceTrans.Text = "Get Low-Confidence Translations...";
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// autoTransCur
			// 
			autoTransCur.DisplayStyle = ToolStripItemDisplayStyle.Text;
			autoTransCur.Name = "autoTransCur";
			autoTransCur.Size = new System.Drawing.Size(23, 22);
			autoTransCur.Text = "Briritor Standard Vocabularies";
			autoTransCur.Visible = false;
			// 
			// autoTransCustomerMMCur
			// 
			autoTransCustomerMMCur.DisplayStyle = ToolStripItemDisplayStyle.Text;
			autoTransCustomerMMCur.Name = "autoTransCustomerMMCur";
			autoTransCustomerMMCur.Size = new System.Drawing.Size(23, 22);
			autoTransCustomerMMCur.Text = "Meta-Model Configuration";
			// 
			// panel1
			// 
			panel1.Controls.Add(button1);
			panel1.Dock = DockStyle.Bottom;
			panel1.Location = new System.Drawing.Point(0, 439);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(799, 48);
			panel1.TabIndex = 1;
			// 
			// button1
			// 
			button1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			button1.DialogResult = DialogResult.OK;
			button1.FlatStyle = FlatStyle.Flat;
			button1.Location = new System.Drawing.Point(712, 13);
			button1.Name = "button1";
			button1.Size = new System.Drawing.Size(75, 23);
			button1.TabIndex = 0;
			button1.Text = "Close";
			button1.UseVisualStyleBackColor = true;
			// 
			// gridPanel
			// 
			gridPanel.Dock = DockStyle.Fill;
			gridPanel.Location = new System.Drawing.Point(0, 25);
			gridPanel.Name = "gridPanel";
			gridPanel.Size = new System.Drawing.Size(799, 414);
			gridPanel.TabIndex = 2;
			// 
			// VocabularyManagerDlg
			// 
			AcceptButton = button1;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(799, 487);
			Controls.Add(gridPanel);
			Controls.Add(panel1);
			Controls.Add(toolStrip1);
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			Name = "VocabularyManagerDlg";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Vocabulary Manager";
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			panel1.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
