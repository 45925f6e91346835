/*
 * Shows a dialog where the user picks what goes into a meta-model update file, then builds an
 * AlfaMMUpdateInfo from the controls and either writes the update file through AlfaMMUpdateManager
 * or saves or loads the chosen settings as JSON. Each of the three constructors fixes a creation
 * type and mode, then calls Init, which sets up the reference data control, the two assembly
 * grids, the tag list and checkbox defaults for that creation type. The assembly, class and method
 * combo boxes cascade through RescanAssemblyList, RescanClassList and RescanMethodList, using
 * reflection on the chosen DLL. CreateMMInfo must run before UpdateInfo is read: it fills mmInfo,
 * obtains the meta model, and then appends reference data and assemblies.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

using QuanoLix;

using AlfaCore;
using AlfaCore.ReferenceData;

using BellaTra;
using PrideRen;

using ZendeLin;

namespace AlfaDesign
{
	public class MMUpdateFileCreator : System.Windows.Forms.Form
	{
		/// <summary>
		/// Placeholder items kept at index 0 of each combo box; the code treats SelectedIndex &gt;
		/// 0 as a real choice and maps combo index n to grid row n - 1.
		/// </summary>
		private const string AssemblyEmpty = "Choose Assembly";
		private const string ClassEmpty = "Choose Class";
		private const string MethodEmpty = "Choose Method";

		/// <summary>
		/// Meta model to be written; passed in by the export constructor, otherwise built by
		/// CreateMMInfo from GetFilteredMetaModel.
		/// </summary>
		private AlfaMetaModel mm;
		/// <summary>
		/// Content flags for the update; passed in for export, created here for the first
		/// constructor, replaced by OnImport, and created lazily in CreateMMInfo when still null.
		/// </summary>
		private AlfaMetaModelInfo mmInfo;
		private AlfaModelSource ms;
		/// <summary>
		/// Grid of assemblies picked from disk; each row's Tag holds the FileInfo that CreateMMInfo
		/// and RescanClassList read back.
		/// </summary>
		private AlfaGrid asmGrid;
		/// <summary>
		/// Grid of assemblies stored in the database; each row's Tag holds the buffer data, which
		/// CreateMMInfo only accepts when it is a byte array.
		/// </summary>
		private AlfaGrid dbAsmGrid;

		/// <summary>
		/// Chooses which branch Init and CreateMMInfo take; every constructor overwrites this
		/// default.
		/// </summary>
		private AlfaMMUpdateInfo.CreationTypes _createType = AlfaMMUpdateInfo.CreationTypes.Configuration;
        private AlfaMMUpdateInfo.Modes _mode;
        /// <summary>
        /// Only assigned by the master-update constructor; read by Init in the
        /// ConfigurationForMasterUpdates branch.
        /// </summary>
        private MasterUpdateModes _masterUpdateMode;

		private ReferenceDataManager refDataManager;
		private ReferenceDataControl refDataContainer;

        /// <summary>
        /// Result of the last CreateMMInfo call; the caller reads it after the dialog closes.
        /// </summary>
        public AlfaMMUpdateInfo UpdateInfo;

		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnCreate;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TabPage tabPage5;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.CheckBox cbxSaveIcons;
		private System.Windows.Forms.Label labelRemoveTags;
		private System.Windows.Forms.TextBox txtBoxRemoveTags;
		private System.Windows.Forms.CheckBox cbxSaveConfigBaseObjects;
		private System.Windows.Forms.CheckBox cbxSaveCultures;
		private System.Windows.Forms.CheckBox cbxReplaceMMConfig;
		private System.Windows.Forms.CheckBox cbxIncludeConfigNameAndVersion;
		private System.Windows.Forms.CheckBox cbxSaveTrans;
		private System.Windows.Forms.CheckBox cbxMigrateWorkflows;
		private System.Windows.Forms.CheckBox cbxSaveADIFSchemes;
		private System.Windows.Forms.CheckBox cbxSaveReports;
		private System.Windows.Forms.CheckBox cbxSaveWorkflows;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.TextBox textBoxUpdateInfo;
		private System.Windows.Forms.TextBox textBoxUpdateFile;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button btnSelectUpdatefile;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Panel dbAsmGridPanel;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox cmbMethod;
		private System.Windows.Forms.ComboBox cmbAssembly;
		private System.Windows.Forms.ComboBox cmbClass;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBoxRemoveAllAssemblies;
		private System.Windows.Forms.Panel gridPanel;
		private System.Windows.Forms.Button DeleteAssemblyBtn;
		private System.Windows.Forms.Button AddAssemblyBtn;
		private System.Windows.Forms.Panel refDataPanel;
		private System.Windows.Forms.CheckBox cbxSavePublications;
		private System.Windows.Forms.CheckBox cbxSaveDiagrams;
		private System.Windows.Forms.CheckBox cbxSaveDbExtensions;
		private System.Windows.Forms.Label labelListTags;
		/// <summary>
		/// Tags offered as a content filter; filled by Init from ms.ExpandManager.MetaModelTags and
		/// read by CreateMMInfo.
		/// </summary>
		private System.Windows.Forms.CheckedListBox chkListTags;
        private CheckBox cbxSaveEvents;
        private Button tagsToRemove;
		private System.Windows.Forms.Label labelConfig;
		private System.Windows.Forms.TextBox txtConfigName;
        private CheckBox cbxSaveDataWorkbenches;
        private CheckBox cbxResourceBundles;
        private Button btnExport;
        private Button btnImport;

		/// <summary>
		/// Erzeugt die Dialogbox für die update Datei anhand des angegebenen Metamodels
		/// </summary>
		/// <param name="aMS"></param>
		/// <param name="aMode"></param>
		public MMUpdateFileCreator (AlfaModelSource aMS, AlfaMMUpdateInfo.Modes aMode)
		{
			// Fields are set before InitializeComponent and Init because Init branches on _mode
			// and _createType and reads ms.
			ms = aMS;
			_createType = AlfaMMUpdateInfo.CreationTypes.Configuration;
			_mode = aMode;

			mmInfo = new AlfaMetaModelInfo();

			// Controls must exist before Init fills and locks them.
			InitializeComponent();

            Init();

			// Export and import are offered only when this constructor is used in Configuration
			// mode; the other two constructors hide both buttons.
			btnExport.Visible = aMode == AlfaMMUpdateInfo.Modes.Configuration;
			btnImport.Visible = aMode == AlfaMMUpdateInfo.Modes.Configuration;
			// Translation runs after Init so the controls it changed are covered as well.
			FormsTr.TranslateControl(this);

			AlfaResizeableForm.ForceResize(this);
		}

		/// <summary>
		/// Erzeugt die Dialogbox für die update Datei anhand des angegebenen Metamodels
		/// </summary>
		/// <param name="aMS"></param>
		/// <param name="aMM"></param>
		public MMUpdateFileCreator (AlfaModelSource aMS, AlfaMetaModel aMM, AlfaMetaModelInfo anInfo)
		{
			// mm and mmInfo must be assigned before Init, because the ConfigurationForExport
			// branch reads mmInfo flags and counts on mm's workflow, event, bundle and theme
			// managers.
			ms = aMS;
			_createType = AlfaMMUpdateInfo.CreationTypes.ConfigurationForExport;
			_mode = AlfaMMUpdateInfo.Modes.Configuration;

			mm = aMM;
			mmInfo = anInfo;

			InitializeComponent();

			Init();
			btnExport.Visible = false;
			btnImport.Visible = false;
			FormsTr.TranslateControl(this);

			AlfaResizeableForm.ForceResize(this);
		}

		public MMUpdateFileCreator (AlfaModelSource masterMS, MasterUpdateModes masterUpdateMode, string cnfgtFile)
		{
			// mmInfo is left null here; CreateMMInfo creates a fresh one on first use.
			ms = masterMS;
			_createType = AlfaMMUpdateInfo.CreationTypes.ConfigurationForMasterUpdates;
			_mode = AlfaMMUpdateInfo.Modes.Configuration;
			_masterUpdateMode = masterUpdateMode;

			InitializeComponent();

			Init();
			btnExport.Visible = false;
			btnImport.Visible = false;
			// The output file comes from the caller and is set after Init, which disables the file
			// box and its browse button for this creation type.
			textBoxUpdateFile.Text = cnfgtFile;
			FormsTr.TranslateControl(this);

			AlfaResizeableForm.ForceResize(this);
		}

		private void Init()
		{
			// The wait cursor is reset in the finally block even when a step below throws.
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// Configuration
				bool configInfoVisible = _mode == AlfaMMUpdateInfo.Modes.Configuration && ms.MultiConfigManager.Active && !string.IsNullOrWhiteSpace(ms.MultiConfigManager.CurrentConfig);
				labelConfig.Visible = !string.IsNullOrWhiteSpace(ms.MultiConfigManager.CurrentConfig);
				txtConfigName.Visible = !string.IsNullOrWhiteSpace(ms.MultiConfigManager.CurrentConfig);
				txtConfigName.Enabled = false;
				if (configInfoVisible)
				{
					txtConfigName.Text = ms.MultiConfigManager.CurrentConfig;
				}
								
                // reference data
                this.refDataManager = new ReferenceDataManager (ms);
                this.refDataManager.Rescan ();
                refDataContainer = new ReferenceDataControl (ms, refDataManager);
                refDataContainer.Dock = DockStyle.Fill;
                refDataPanel.Controls.Add (refDataContainer);

				// assemblies
				cmbAssembly.Items.Add (AssemblyEmpty);
				cmbAssembly.SelectedIndex = 0;
				cmbClass.Items.Add (ClassEmpty);
				cmbClass.SelectedIndex = 0;
				cmbMethod.Items.Add (MethodEmpty);
				cmbMethod.SelectedIndex = 0;
				// Users who are not developers get every assembly and update script control
				// disabled, so the grids stay empty and no script is chosen.
				if (!ms.ExpandManager.IsDeveloper)
				{
					cmbAssembly.Enabled = false;
					cmbClass.Enabled = false;
					cmbMethod.Enabled = false;
					AddAssemblyBtn.Enabled = false;
					DeleteAssemblyBtn.Enabled = false;
					checkBoxRemoveAllAssemblies.Enabled = false;
				}

				// file assemblies grid
				this.asmGrid = new BellaTra.AlfaGrid();
				this.asmGrid.Dock = DockStyle.Fill;
				gridPanel.Controls.Add(this.asmGrid);

				// Only Upload and Use for Update get writable column info; Name and Last Modified
				// are display columns.
				AlfaDataSet dsAsm = ms.Context.CreateDataSet("", "");
				dsAsm.AddColumn("Name", AlfaValueType.String, false);
				dsAsm.AddColumn("LastModified", AlfaValueType.DateTime, false);
				dsAsm.AddColumn("Upload", AlfaValueType.Boolean, false);
				dsAsm.AddColumn("Update", AlfaValueType.Boolean, false);

				dsAsm.Info = new AlfaDataSetInfo();
				dsAsm.Info.CreateColInfo(Tr.Translate("Name"), dsAsm.GetColIndex("Name"));
				dsAsm.Info.CreateColInfo(Tr.Translate("Last Modified"), dsAsm.GetColIndex("LastModified"));
				dsAsm.Info.CreateColInfo(Tr.Translate("Upload"), dsAsm.GetColIndex("Upload")).ReadOnly = false;
				dsAsm.Info.CreateColInfo(Tr.Translate("Use for Update"), dsAsm.GetColIndex("Update")).ReadOnly = false;

				this.asmGrid.SetDataSet(dsAsm);

				// db grid
				this.dbAsmGrid = new BellaTra.AlfaGrid();
				this.dbAsmGrid.Dock = DockStyle.Fill;
				dbAsmGridPanel.Controls.Add(this.dbAsmGrid);

				// The database grid reuses the same column set, but Update gets no column info
				// here, and CreateMMInfo always sets UseForUpdate to false for these rows.
				dsAsm = ms.Context.CreateDataSet("", "");
				dsAsm.AddColumn("Name", AlfaValueType.String, false);
				dsAsm.AddColumn("LastModified", AlfaValueType.DateTime, false);
				dsAsm.AddColumn("Upload", AlfaValueType.Boolean, false);
				dsAsm.AddColumn("Update", AlfaValueType.Boolean, false);

				dsAsm.Info = new AlfaDataSetInfo();
				dsAsm.Info.CreateColInfo(Tr.Translate("Name"), dsAsm.GetColIndex("Name"));
				dsAsm.Info.CreateColInfo(Tr.Translate("Last Modified"), dsAsm.GetColIndex("LastModified"));
				dsAsm.Info.CreateColInfo(Tr.Translate("Upload"), dsAsm.GetColIndex("Upload")).ReadOnly = false;

				// Reads the name, date and binary content of each stored assembly; rows whose
				// buffer is null or undefined are skipped and never shown.
				AlfaSql sql = new AlfaSql(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY, "NAME,DATE,BUFFER", "NAME,DATE");
				AlfaDataSet dsTmp = ms.GetDataSet(sql);
				for (int i = 0; i < dsTmp.Count; i++)
				{
					string name = dsTmp.GetString(i, "NAME");
					DateTime date = dsTmp.GetDate(i, "DATE");
					AlfaBufferValue buffer = (AlfaBufferValue)dsTmp.GetValue(i, "BUFFER");

					if (buffer != null && buffer.Defined())
					{
						AlfaDataSetRow newRow = dsAsm.AddEmptyRow();
						// The raw content is kept on the row so CreateMMInfo can embed it without
						// touching the disk.
						newRow.Tag = buffer.Datum;
						newRow.Values[dsAsm.GetColIndex("Name")].Set(name);
						newRow.Values[dsAsm.GetColIndex("LastModified")].Set(date);
					}
				}
				dbAsmGrid.SetDataSet(dsAsm);

				// Tags
				ms.ExpandManager.MetaModelTags.Clear();
				AlfaMMDesignManager.RescanTags(ms, ms.ExpandManager.MetaModelTags);

				for (int i = 0; i < ms.ExpandManager.MetaModelTags.Count; i++)
				{
					chkListTags.Items.Add(ms.ExpandManager.MetaModelTags[i]);
				}

				// Texts
				switch (_createType)
				{
					// In plain creation, Standard mode pre-checks every content box and
					// Configuration mode leaves them all unchecked; the config name and version
					// option is disabled in Standard mode.
					case AlfaMMUpdateInfo.CreationTypes.Configuration:
						if (_mode == AlfaMMUpdateInfo.Modes.Standard)
						{
							this.Text = Tr.Translate("Create Standard Meta-Model Update");
						}
						else
						{
							this.Text = Tr.Translate("Create Configuration Meta-Model Update");
						}
						cbxIncludeConfigNameAndVersion.Enabled = _mode != AlfaMMUpdateInfo.Modes.Standard;

						cbxSaveTrans.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxSaveIcons.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxSaveADIFSchemes.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxSaveDiagrams.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxSaveReports.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxSavePublications.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxSaveEvents.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxSaveDataWorkbenches.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxSaveWorkflows.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxSaveDbExtensions.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						cbxResourceBundles.Checked = _mode == AlfaMMUpdateInfo.Modes.Standard;
						break;

					// In export, the boxes mirror the given mmInfo and most are locked; workflows,
					// events and reusable elements stay editable only when mm actually holds such
					// items, for example zero design-time workflow templates disables that box.
					case AlfaMMUpdateInfo.CreationTypes.ConfigurationForExport:
						if (_mode == AlfaMMUpdateInfo.Modes.Standard)
						{
							this.Text = Tr.Translate("Create Standard Meta-Model Update");
						}
						else
						{
							this.Text = Tr.Translate("Create Configuration Meta-Model Update");
						}
						this.cbxReplaceMMConfig.Enabled = false;
						cbxIncludeConfigNameAndVersion.Enabled = _mode != AlfaMMUpdateInfo.Modes.Standard;

                        this.chkListTags.Enabled = false;


                        // Configuration is checked when the info holds any of the class model, the
                        // presentation model or multi-workspace configurations.
                        cbxSaveConfigBaseObjects.Checked = mmInfo.ContainsClassModel || mmInfo.ContainsPresentationModel || mmInfo.ContainsMultiWSConfigurations;
						cbxSaveConfigBaseObjects.Enabled = false;

                        // Icons are checked and locked only when the info contains them; otherwise
                        // the box keeps its default state and stays editable.
                        if (mmInfo.ContainsIcons)
                        {
                            this.cbxSaveIcons.Checked = mmInfo.ContainsIcons;
                            this.cbxSaveIcons.Enabled = false;
                        }

						// When the info holds culture settings, the box is checked and locked.
						if (mmInfo.ContainsAPICultures)
						{
							this.cbxSaveCultures.Checked = mmInfo.ContainsAPICultures;
							this.cbxSaveCultures.Enabled = false;
						}

                        this.cbxSaveReports.Checked = mmInfo.ContainsReports;
						this.cbxSaveReports.Enabled = false;

						this.cbxSavePublications.Checked = mmInfo.ContainsPublications;
						this.cbxSavePublications.Enabled = false;


                        cbxSaveWorkflows.Checked = mmInfo.ContainsWorkflows;
						cbxSaveWorkflows.Enabled = mm.WorkflowManager.DesignTimeTemplates.Count > 0;

						cbxSaveEvents.Checked = mmInfo.ContainsEventTemplates;
						cbxSaveEvents.Enabled = mm.EventManager.EventTemplates.Count > 0;

						cbxResourceBundles.Checked = mmInfo.ContainsResourceBundles || mmInfo.ContainsGlobalFilterParams || mmInfo.ContainsUIGroups || mmInfo.ContainsUIThemes;
						cbxResourceBundles.Enabled = mm.ModelSource.ResourceBundleManager.ResourceBundleSets.Count > 0 || mm.ModelSource.GlobalFilterManager_design.GlobalFilterParametersDef.Count > 0 || mm.ModelSource.ThemeManager.StyleGroups.Count > 0 || mm.ModelSource.ThemeManager.Themes.Count > 0;

						cbxSaveDataWorkbenches.Checked = mmInfo.ContainsDataWorkbenches;
						cbxSaveDataWorkbenches.Enabled = false;

						cbxSaveADIFSchemes.Checked = mmInfo.ContainsADIFSchemes;
						cbxSaveADIFSchemes.Enabled = false;

						cbxSaveDiagrams.Checked = mmInfo.ContainsDiagrams;
						cbxSaveDiagrams.Enabled = false;

                        cbxSaveDbExtensions.Checked = mmInfo.ContainsDbExtensions;
						cbxSaveDbExtensions.Enabled = false;
                        break;

					// A master update writes to the file given to the constructor, so the path
					// box, browse button and config name option are disabled.
					case AlfaMMUpdateInfo.CreationTypes.ConfigurationForMasterUpdates:
						Text = string.Format(Tr.Translate("Update from Master Database {0}"), ms.Alias.Name);
						this.textBoxUpdateFile.Enabled = false;
						this.btnSelectUpdatefile.Enabled = false;
						cbxIncludeConfigNameAndVersion.Enabled = false;

                        // A complete update checks and locks every content option and hides the
                        // tag filter; other master modes leave the boxes editable.
                        if (_masterUpdateMode == MasterUpdateModes.CompleteUpdates)
						{
							chkListTags.Visible = false;
							labelListTags.Visible = false;
							cbxReplaceMMConfig.Enabled = false;
							cbxSaveConfigBaseObjects.Checked = true;
							cbxSaveConfigBaseObjects.Enabled = false;

							cbxSaveReports.Checked = true;
							cbxSaveReports.Enabled = false;

							cbxSavePublications.Checked = true;
							cbxSavePublications.Enabled = false;

							cbxSaveWorkflows.Checked = true;
							cbxSaveWorkflows.Enabled = false;

							cbxSaveEvents.Checked = true;
							cbxSaveEvents.Enabled = false;

							cbxResourceBundles.Checked = true;
							cbxResourceBundles.Enabled = false;

							cbxSaveDataWorkbenches.Checked = true;
							cbxSaveDataWorkbenches.Enabled = false;

							cbxMigrateWorkflows.Checked = true;
							cbxMigrateWorkflows.Enabled = false;

							cbxSaveADIFSchemes.Checked = true;
							cbxSaveADIFSchemes.Enabled = false;

							cbxSaveDiagrams.Checked = true;
							cbxSaveDiagrams.Enabled = false;

							cbxSaveDbExtensions.Checked = true;
							cbxSaveDbExtensions.Enabled = false;

							cbxSaveIcons.Checked = true;
							cbxSaveIcons.Enabled = false;

							cbxSaveTrans.Checked = true;
							cbxSaveTrans.Enabled = false;

							cbxSaveCultures.Checked = true;
							cbxSaveCultures.Enabled = false;

							// remove tags
							txtBoxRemoveTags.Enabled = false;
							cbxReplaceMMConfig.Checked = true;
							cbxReplaceMMConfig.Enabled = false;
							cbxSaveDataWorkbenches.Checked = true;
							cbxSaveDataWorkbenches.Enabled = false;

						}
						break;
				}
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Wählt der Dateiname für die update Datei aus
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSelectUpdateFile (object sender, System.EventArgs e)
		{
			try
			{
				// Only stores the chosen path in the text box; nothing is written until Create or
				// Export.
				SaveFileDialog fileDlg = new SaveFileDialog();
				fileDlg.Filter = "briritor Update Files (*.amm)|*.amm";
				fileDlg.RestoreDirectory = true;

				DialogResult result = fileDlg.ShowDialog(this);
				fileDlg.Dispose();

				if (result != DialogResult.OK)
					return;

				textBoxUpdateFile.Text = fileDlg.FileName;
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Wählt neue Assemblies hinzu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAddAssemblies (object sender, System.EventArgs e)
		{
			try
			{
				// Multiselect lets several DLLs be added in one go; a cancel or an empty selection
				// leaves the grid unchanged.
				OpenFileDialog fileDlg = new OpenFileDialog();
				fileDlg.Filter = "Assembly (*.dll)|*.dll";
				fileDlg.Multiselect = true;
				fileDlg.RestoreDirectory = true;

				DialogResult result = fileDlg.ShowDialog(this);
				fileDlg.Dispose();

				if (result != DialogResult.OK || fileDlg.FileNames.Length == 0)
					return;

				AddAssemblies(fileDlg.FileNames);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Hinzufügen von Assemblies zum Grid
		/// </summary>
		/// <param name="files"></param>
		private void AddAssemblies (string[] files)
		{
			// Each file becomes a new row; picking the same file twice gives two rows.
			AlfaDataSet dsAsm = asmGrid.DataSet;
			for (int i = 0; i < files.Length; i++)
			{
				FileInfo info = new FileInfo(files[i]);

				AlfaDataSetRow newRow = dsAsm.AddEmptyRow();
				newRow.Tag = info;
				newRow.Values[dsAsm.GetColIndex("Name")].Set(info.Name);
				newRow.Values[dsAsm.GetColIndex("LastModified")].Set(info.LastWriteTime);
				// Use for Update starts true only for the two named DLLs, and Upload starts true
				// for every file except the migration DLL, so choosing that DLL yields Update true
				// and Upload false.
				bool update = info.Name.Equals("ITPlan.dll") || info.Name.Equals("ITPlanMigration.dll");
				newRow.Values[dsAsm.GetColIndex("Update")].Set(update);
				bool upload = !info.Name.Equals("ITPlanMigration.dll");
				newRow.Values[dsAsm.GetColIndex("Upload")].Set(upload);
				newRow.CreateCellInfo(dsAsm.GetColIndex("Upload"), false);
				newRow.CreateCellInfo(dsAsm.GetColIndex("Update"), false);
			}
			// The assembly combo box is rebuilt so it lists the new rows in grid order.
			RescanAssemblyList();

			AlfaResizeableForm.ForceResize(this);
		}

		/// <summary>
		/// Entferne Assemblies aus dem Grid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRemoveAssemblies (object sender, System.EventArgs e)
		{
			try
			{
				AlfaDataSet dsAsm = asmGrid.DataSet;
				AlfaIntArray selected = dsAsm.SelectedIndexes;

				// Indexes are sorted and removed from the highest down, so earlier removals do not
				// shift later ones; selecting rows 1 and 3 removes 3 first, then 1.
				selected.Sort();
				for (int i = selected.Count - 1; i >= 0; i--)
				{
					dsAsm.Rows.RemoveAt(selected[i]);
				}
				RescanAssemblyList();
				AlfaResizeableForm.ForceResize(this);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}




		/// <summary>
		/// Rebuilds the assembly combo box from the file grid, keeping the previous choice by name
		/// when it is still present, then cascades to the class list.
		/// </summary>
		private void RescanAssemblyList()
		{
			// Returns early while Init is still running, before asmGrid has been created.
			if (asmGrid == null) return;
			AlfaDataSet ds = asmGrid.DataSet;

			// The current text is saved before Clear so it can be selected again afterwards; if it
			// is gone, the placeholder stays selected.
			string match = cmbAssembly.SelectedItem.ToString();
			cmbAssembly.Items.Clear();
			cmbAssembly.Items.Add(AssemblyEmpty);
			cmbAssembly.SelectedIndex = 0;
			// Cached Assembly tags are dropped because the grid rows may have changed;
			// RescanClassList loads the assembly again.
			cmbAssembly.Tag = null;
			cmbClass.Tag = null;
			cmbMethod.Tag = null;

			for (int i = 0; i < ds.Count; i++)
			{
				string asmName = ds.GetString(i, "Name");
				cmbAssembly.Items.Add(asmName);

				if (asmName == match)
				{
					cmbAssembly.SelectedItem = asmName;
				}
			}

			RescanClassList();
		}

		/// <summary>
		/// Lists the exported types of the selected file-grid assembly that carry an
		/// AlfaClassAttribute with class type ScriptHandler, then cascades to the method list.
		/// </summary>
		private void RescanClassList()
		{
			if (asmGrid == null) return;
			AlfaDataSet ds = asmGrid.DataSet;

			// The previous class name is kept so it can be selected again if the rebuilt list
			// still contains it.
			string	match = "";
			if (cmbClass.SelectedItem != null)
			{
				match = cmbClass.SelectedItem.ToString();
			}

			cmbClass.Items.Clear();
			cmbClass.Items.Add(ClassEmpty);
			cmbClass.SelectedIndex = 0;
			cmbAssembly.Tag = null;
			cmbClass.Tag = null;
			cmbMethod.Tag = null;

			if (cmbAssembly.SelectedIndex > 0)
			{
				// Combo index minus one gives the grid row, because index 0 is the placeholder;
				// choosing the second assembly, index 2, reads row 1.
				FileInfo info = (FileInfo)ds[cmbAssembly.SelectedIndex - 1].Tag;
				// The loaded assembly is kept in the combo box's Tag so RescanMethodList can look
				// up the class without loading it again.
				Assembly asm = Assembly.LoadFile(info.FullName);
				cmbAssembly.Tag = asm;

				Type[] types = asm.GetExportedTypes();
				for (int i = 0; i < types.Length; i++)
				{
					// Inherited attributes count; types without any are skipped.
					object[] attribs = types[i].GetCustomAttributes(typeof(AlfaClassAttribute), true);
					if (attribs == null || attribs.Length == 0) continue;

					for (int j = 0; j < attribs.Length; j++)
					{
						AlfaClassAttribute attrib = (AlfaClassAttribute)attribs[j];
						if (attrib.ClassType != "ScriptHandler") continue;

						cmbClass.Items.Add(types[i].FullName);
						if (types[i].FullName == match)
						{
							cmbClass.SelectedItem = match;
						}
						// Stops after the first matching attribute so a type is listed once even
						// if it carries several.
						break;
					}
				}
			}
			RescanMethodList();
		}

		/// <summary>
		/// Lists the public methods of the selected class whose AlfaMethodAttribute has class type
		/// ScriptHandler and method type OnExecuteDesignScript.
		/// </summary>
		private void RescanMethodList()
		{
			if (asmGrid == null) return;
			AlfaDataSet ds = asmGrid.DataSet;

			cmbMethod.Items.Clear();
			cmbMethod.Items.Add(MethodEmpty);
			cmbMethod.SelectedIndex = 0;
			cmbMethod.Tag = null;

			// Needs both a loaded assembly in the Tag and a real class choice; otherwise only the
			// placeholder remains.
			if (cmbAssembly.Tag is Assembly && cmbClass.SelectedIndex > 0)
			{
				Assembly asm = (Assembly)cmbAssembly.Tag;
				string className = cmbClass.SelectedItem.ToString();
				Type type = asm.GetType(className);
				// A class name the assembly cannot resolve leaves just the placeholder.
				if (type == null) return;

				MethodInfo[] methods = type.GetMethods();
				for (int i = 0; i < methods.Length; i++)
				{
					object[] attribs = methods[i].GetCustomAttributes(typeof(AlfaMethodAttribute), true);
					if (attribs == null || attribs.Length == 0) continue;

					for (int j = 0; j < attribs.Length; j++)
					{
						AlfaMethodAttribute attrib = (AlfaMethodAttribute)attribs[j];
						if (attrib.ClassType != "ScriptHandler") continue;
						if (attrib.MethodType != "OnExecuteDesignScript") continue;

						cmbMethod.Items.Add(methods[i].Name);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Errors from loading or reflecting the chosen DLL are shown to the user instead of
		/// escaping the event.
		/// </summary>
		private void cmbAssembly_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				RescanClassList();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void cmbAssemblyClass_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				RescanMethodList();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Liest die Update-Informationen aus einer JSON-Datei
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnImport(object sender, EventArgs e)
		{
			try
			{
				OpenFileDialog fileDlg = new OpenFileDialog();
				fileDlg.Filter = "Briritor Update Info Files (*.json)|*.json";
				fileDlg.RestoreDirectory = true;

				DialogResult result = fileDlg.ShowDialog(this);
				fileDlg.Dispose();

				if (result != DialogResult.OK)
					return;

				// The JSON is deserialized into a full update info, and its meta-model info
				// replaces mmInfo so a later CreateMMInfo starts from the imported flags and tag
				// filter.
				string content = File.ReadAllText(fileDlg.FileName);
				this.UpdateInfo = JsonUtils.DeserializeObject<AlfaMMUpdateInfo>(content, false);
                this.mmInfo = this.UpdateInfo.MetaModelInfo;


				// Allgemeine Informationen
				textBoxUpdateFile.Text = this.UpdateInfo.FileName;
				textBoxName.Text = this.UpdateInfo.Name;
				textBoxUpdateInfo.Text = this.UpdateInfo.Description;

				// Tags listed in the file are checked; tags already checked stay checked, and file
				// tags missing from the list are ignored.
				for (int i = 0; i < chkListTags.Items.Count; i++)
				{
					if (this.mmInfo.Filter.Tags.Contains(chkListTags.Items[i].ToString()))
					{
						chkListTags.SetItemChecked(i, true);
					}
				}

				// Infos
				cbxSaveConfigBaseObjects.Checked = this.mmInfo.ContainsClassModel;
				cbxSaveConfigBaseObjects.Checked = this.mmInfo.ContainsClassModel || this.mmInfo.ContainsPresentationModel || this.mmInfo.ContainsMultiWSConfigurations;

                cbxSaveReports.Checked = this.mmInfo.ContainsReports;

                cbxSavePublications.Checked = this.mmInfo.ContainsPublications;

                cbxSaveWorkflows.Checked = this.mmInfo.ContainsWorkflows;

                cbxSaveEvents.Checked = this.mmInfo.ContainsEventTemplates;

				// Reusable elements cover four flags; any one of them checks the box.
				cbxResourceBundles.Checked = this.mmInfo.ContainsResourceBundles || this.mmInfo.ContainsGlobalFilterParams || this.mmInfo.ContainsUIGroups || this.mmInfo.ContainsUIThemes;

				cbxSaveDataWorkbenches.Checked = this.mmInfo.ContainsDataWorkbenches;
				cbxSaveADIFSchemes.Checked = this.mmInfo.ContainsADIFSchemes;
				cbxSaveDiagrams.Checked = this.mmInfo.ContainsDiagrams;
				cbxSaveDbExtensions.Checked = this.mmInfo.ContainsDbExtensions;

				cbxSaveIcons.Checked = this.mmInfo.ContainsIcons;
				cbxSaveCultures.Checked = this.mmInfo.ContainsMultiCultures;
				cbxSaveTrans.Checked = this.mmInfo.ContainsVocabularies;
				cbxMigrateWorkflows.Checked = this.UpdateInfo.MigrateWorkflows;

				txtBoxRemoveTags.Text = this.mmInfo.Tags.ToCommaString();
				cbxReplaceMMConfig.Checked = this.UpdateInfo.RemoveConfig;
                this.cbxIncludeConfigNameAndVersion.Checked = this.UpdateInfo.IncludeConfigurationNameAndVersion;

                // Removal tags are written back as one comma-separated string, the form
                // tagsToRemove_Click and CreateMMInfo parse.
                txtBoxRemoveTags.Text = this.UpdateInfo.RemoveTags.ToCommaString();
				// The imported object is not kept; the settings now live in the controls and
				// mmInfo, and CreateMMInfo builds a new UpdateInfo from them.
				UpdateInfo = null;
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Exportieren der Konfigurationsinfos in eine JSON-Datei
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnExport(object sender, EventArgs e)
		{
			try
			{
				// The JSON target is chosen here, yet an .amm output path must also be filled in
				// because it is stored in the exported info.
				SaveFileDialog fileDlg = new SaveFileDialog();
				fileDlg.Filter = "Briritor Update Info Files (*.json)|*.json";
				fileDlg.RestoreDirectory = true;

				DialogResult result = fileDlg.ShowDialog(this);
				fileDlg.Dispose();

				if (result != DialogResult.OK)
					return;

				string fileName = textBoxUpdateFile.Text;
				if (fileName == "")
				{
					AlfaGui.ShowWarning(Tr.Translate("Output file not defined"));
					return;
				}

				// Haben wir nicht einse mit der richtigen Endung?
				// Gegebenenfalls Endung anhängen
				if (!fileName.EndsWith(".amm"))
				{
					fileName += ".amm";
					textBoxUpdateFile.Text = fileName;
				}

                // CreateMMInfo adds the reference data and assemblies currently selected, so any
                // row in the file grid, any database assembly marked for upload or any selected
                // reference data makes the checks below fail.
                this.CreateMMInfo();
                UpdateInfo.FileName = fileName;

                // Prüfung, ob Referenzdaten oder eingebettete Assemblies vorhanden sind.
                // Beide können im Configuration- bzw. Updatefile nicht gespeichert werden
                if (this.UpdateInfo.MetaModel.ReferenceDataManager != null && !this.UpdateInfo.MetaModel.ReferenceDataManager.IsEmpty) {
                    throw new Exception(Tr.Translate("Reference Data cannot be stored into the configuration info file"));
                }
                    if (this.UpdateInfo.MetaModel.Assemblies.Count > 0) {
                        throw new Exception(Tr.Translate("Assemblies cannot be stored into the configuration info file"));
                    }

				// Only reached when neither check threw; failures go to the catch block and no
				// file is written.
				string content = JsonUtils.SerializeObject(this.UpdateInfo, false, false);
				File.WriteAllText(fileDlg.FileName, content);

				AlfaGui.ShowInfo(Tr.Translate("Briritor Update Info file successfully created"));
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Builds the update info from the dialog and writes the .amm file through
		/// AlfaMMUpdateManager.
		/// </summary>
		private void OnCreateFile(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			try
			{
				string fileName = textBoxUpdateFile.Text;
				// An empty path stops here with a warning, and no update info is built.
				if (fileName == "")
				{
					AlfaGui.ShowWarning(Tr.Translate("Output file not defined"));
					return;
				}

				// Haben wir nicht einse mit der richtigen Endung?
				// Gegebenenfalls Endung anhängen
				if (!fileName.EndsWith(".amm"))
				{
					fileName += ".amm";
					textBoxUpdateFile.Text = fileName;
				}

				// An existing file is replaced only after the user confirms; declining leaves the
				// dialog unchanged.
				if (File.Exists(fileName) && !AlfaGui.ShowWarningYesNo(Tr.Translate("Are you sure that you want to replace the output file?")))
				{
					return;
				}

				this.CreateMMInfo();
				UpdateInfo.FileName = fileName;
				// Records whether the current configuration is the primary one before the file is
				// written.
				UpdateInfo.IsPrimaryConfig = ms.MultiConfigManager.IsPrimary;
				AlfaMMUpdateManager.CreateUpdateFile(ms, UpdateInfo);

				if (_createType == AlfaMMUpdateInfo.CreationTypes.ConfigurationForMasterUpdates)
				{
					// We dont want to specify the extension oder show
					// a success message. The user should still have the focus on
					// this dialog and nothing else should happen automatically with
					// this update file.
					DialogResult = DialogResult.OK;
				}
				else
				{

					// Outside master updates the dialog stays open after success, so the user can
					// create further files.
					AlfaGui.ShowInfo(Tr.Translate("Update file successfully created"));
				}
			}
			catch (Exception ex)
			{
				this.Cursor = Cursors.Default;
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

        /// <summary>
        /// Füllt alle Informationen in die AlfaMetaModelInfo und in das AlfaMMUpdateInfo Objekt.
        /// </summary>
        private void CreateMMInfo() {
            if (this.mmInfo == null) {
                this.mmInfo = new AlfaMetaModelInfo();
            }

			// Export keeps the content flags and tag filter from the given info; only the resource
			// flags below are taken from the checkboxes.
			if (_createType != AlfaMMUpdateInfo.CreationTypes.ConfigurationForExport)
			{
				// Allgemeine Infos
				if (this._mode == AlfaMMUpdateInfo.Modes.Standard) {
					if (this.cbxSaveConfigBaseObjects.Checked) {
						this.mmInfo.Type = AlfaMetaModelInfo.Types.StandardAndConfig;
					} else {
						this.mmInfo.Type = AlfaMetaModelInfo.Types.StandardAndConfig;
					}

					this.mmInfo.ContainsClassModel = true;
					this.mmInfo.ContainsPresentationModel = true;
	
					this.mmInfo.ContainsEnvOptions = true;
				} else {
					this.mmInfo.Type = AlfaMetaModelInfo.Types.Config;

					// In Configuration mode one checkbox controls both the class model and the
					// presentation model.
					this.mmInfo.ContainsClassModel = this.cbxSaveConfigBaseObjects.Checked;
					this.mmInfo.ContainsPresentationModel = this.cbxSaveConfigBaseObjects.Checked;
				}

                // Presentation
                this.mmInfo.ContainsReports = this.cbxSaveReports.Checked;
                this.mmInfo.ContainsPublications = this.cbxSavePublications.Checked;
                this.mmInfo.ContainsWorkflows = this.cbxSaveWorkflows.Checked;
                this.mmInfo.ContainsEventTemplates = this.cbxSaveEvents.Checked;
                // Resource bundles and global filter parameters share the Reusable Elements
                // checkbox.
                this.mmInfo.ContainsResourceBundles = this.mmInfo.ContainsGlobalFilterParams = this.cbxResourceBundles.Checked;
				this.mmInfo.ContainsDataWorkbenches = this.cbxSaveDataWorkbenches.Checked;
                this.mmInfo.ContainsADIFSchemes = this.cbxSaveADIFSchemes.Checked;
				this.mmInfo.ContainsDiagrams = this.cbxSaveDiagrams.Checked;

                // Data
                this.mmInfo.ContainsDbExtensions = this.cbxSaveDbExtensions.Checked;

				// THEMES
				this.mmInfo.ContainsUIGroups = this.mmInfo.ContainsUIThemes = this.cbxResourceBundles.Checked;

				// multi-configs
				this.mmInfo.ContainsMultiWSConfigurations = this.mmInfo.ContainsClassAndPresentationModel;

				// tags
				if (chkListTags.CheckedItems.Count > 0)
				{
					this.mmInfo.Filter.Tags.Set(new AlfaStrArray(chkListTags.CheckedItems));
				}

			}
            // Ressourcen

            this.mmInfo.ContainsIcons = this.cbxSaveIcons.Checked;
			// Environment options are always included, whatever the mode.
			this.mmInfo.ContainsEnvOptions = true;
            this.mmInfo.ContainsMultiCultures = this.cbxSaveCultures.Checked;
            this.mmInfo.ContainsVocabularies = this.cbxSaveTrans.Checked;

            // Outside export a new filtered meta model is taken from ms using mmInfo; in export
            // the given mm is kept and only environment options, cultures and vocabularies are
            // copied into it from ms.
            if (_createType != AlfaMMUpdateInfo.CreationTypes.ConfigurationForExport) {
                this.mm = AlfaMMDesignManager.GetFilteredMetaModel(this.ms, this.mmInfo, true);
            } else {
                // Aktualisierung der mm Infos
                if (this.mmInfo.ContainsEnvOptions) {
                    this.mm.ModelSource.EnvOptions.Set(this.ms.EnvOptions);
                }

                if (this.mmInfo.ContainsMultiCultures) {
                    this.mm.ModelSource.MultiCultureManager.Set(this.ms.MultiCultureManager);
                }

                if (this.mmInfo.ContainsVocabularies) {
                    AlfaMMDesignManager.GetMMVocs(ms, this.mm, this.mmInfo);
                }
            }


            // MMInfo aktualisieren. Es ist einfacher diese später neu zu erzeugen
            this.UpdateInfo = new AlfaMMUpdateInfo(this._mode, this.mmInfo, null);
            this.UpdateInfo.MetaModel = this.mm;
            this.UpdateInfo.Description = this.textBoxUpdateInfo.Text;

            this.UpdateInfo.Name = this.textBoxName.Text;

			this.UpdateInfo.CreationType = _createType;
			this.UpdateInfo.RemoveConfig = this.cbxReplaceMMConfig.Checked;
            this.UpdateInfo.IncludeConfigurationNameAndVersion = this.cbxIncludeConfigNameAndVersion.Checked;
            this.UpdateInfo.RemoveAllAssemblies = this.checkBoxRemoveAllAssemblies.Checked;

            this.UpdateInfo.MigrateWorkflows = cbxMigrateWorkflows.Checked;

			// The removal tag text is split at commas into the list the update info carries.
			AlfaStrArray removeTags = new AlfaStrArray(this.txtBoxRemoveTags.Text, ',');
			this.UpdateInfo.RemoveTags = removeTags;
				{
					// Script assembly, class and method are stored only when a real entry is
					// chosen; the placeholders at index 0 leave the fields unset.
					if (cmbAssembly.SelectedIndex > 0)
					{
						this.UpdateInfo.AssemblyName = cmbAssembly.SelectedItem.ToString();
					}
					if (cmbClass.SelectedIndex > 0)
					{
						this.UpdateInfo.AssemblyClass = cmbClass.SelectedItem.ToString();
					}
					if (cmbMethod.SelectedIndex > 0)
					{
						this.UpdateInfo.MethodName = cmbMethod.SelectedItem.ToString();
					}
				}

            // Referenzdaten
            refDataContainer.ApplySelection();
            AlfaCore.ReferenceData.ReferenceDataObjectArray refDataObjs = this.refDataManager.GetAllObjects(null);
            for (int i = 0; i < refDataObjs.Count; i++) {
                this.mm.ReferenceDataManager.Add(refDataObjs[i]);
            }
            // The reference data flag is only ever set to true here, and only when at least one
            // object was added.
            if (refDataObjs.Count > 0) {
                this.mmInfo.ContainsReferenceData = true;
            }

			// Assemblies
			AlfaDataSet ds = asmGrid.DataSet;
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow row = ds[i];
				FileInfo info = (FileInfo)row.Tag;

				AlfaMetaModelAssemblyInfo asmInfo = new AlfaMetaModelAssemblyInfo();
				asmInfo.Name = info.Name;
				asmInfo.File = info;
				asmInfo.LastModified = info.LastWriteTime;
				asmInfo.Upload = row.GetBool(ds.GetColIndex("Upload"));
				asmInfo.UseForUpdate = row.GetBool(ds.GetColIndex("Update"));
				this.UpdateInfo.MetaModel.Assemblies.Add( asmInfo);
			}

			// Assemblies aus der Datenbank
			ds = dbAsmGrid.DataSet;
			// Database rows are taken only when Upload is checked and the stored content is a byte
			// array; their UseForUpdate is always false.
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow row = ds[i];
				bool upload = row.GetBool(ds.GetColIndex("Upload"));
				if (!upload)
					continue;

				if (!(row.Tag is byte[]))
					continue;

				bool update = false;
				string name = row.GetString(ds.GetColIndex("Name"), true);
				DateTime lastMod = row.GetDate(ds.GetColIndex("LastModified"));

				// A name that is already in the list, for example the same DLL also added from
				// disk, aborts the whole build with an error.
				if (this.UpdateInfo.MetaModel.Assemblies.Contains(name))
				{
					throw new Exception(string.Format(Tr.Translate("Assembly {0} already added"), name));
				}

				AlfaMetaModelAssemblyInfo asmInfo = new AlfaMetaModelAssemblyInfo();
				asmInfo.Name = name;
				asmInfo.File = null;
				asmInfo.Bytes = (byte[])row.Tag;
				asmInfo.LastModified = lastMod;
				asmInfo.Upload = upload;
				asmInfo.UseForUpdate = update;
				this.UpdateInfo.MetaModel.Assemblies.Add( asmInfo);
			}
		}

        private void OnSaveWorkflowChecked(object sender, EventArgs e) {
            // Migration follows the workflow box in both state and availability, so unchecking
            // Save Workflow Templates also clears and disables it; this also runs when Init sets
            // the box from code.
            this.cbxMigrateWorkflows.Enabled = this.cbxSaveWorkflows.Checked;
            this.cbxMigrateWorkflows.Checked = this.cbxSaveWorkflows.Checked;
        }

        /// <summary>
        /// Auswahl der Tags, an denen zu entfernende Objekte erkannt werden sollen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tagsToRemove_Click(object sender, EventArgs e)  {
            // The current text is split at commas into the editor's starting selection.
            string tags = this.txtBoxRemoveTags.Text.Trim();
			AlfaStrArray taglist = new AlfaStrArray(tags, ",");
			bool taglistChanged = true;

            MMTagEditor tagEditor = new MMTagEditor(ms, taglist);
			tagEditor.SetRefreshAndAddMenusNotVisible();
            tagEditor.ShowDialog(this);
            // The box is updated only when the editor closes with OK; any other result keeps the
            // old text.
            if (tagEditor.DialogResult != DialogResult.OK) { taglistChanged = false; }
            tagEditor.Dispose();

			// The editor's checked tags are joined into one comma-separated string for the text
			// box.
			taglist = tagEditor.Checked;
			if (taglistChanged == true)
			{
				tags = taglist.ToCommaString();
				this.txtBoxRemoveTags.Text = tags.Trim();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: creates the controls, places them on the General, Meta-Model Content
		/// and Reference Data tabs, and connects the button, checkbox and combo box events to the
		/// handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDesign.MMUpdateFileCreator));
			this.btnCreate = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnExport = new System.Windows.Forms.Button();
			this.btnImport = new System.Windows.Forms.Button();
			this.tabPage5 = new System.Windows.Forms.TabPage();
			this.refDataPanel = new System.Windows.Forms.Panel();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.cbxResourceBundles = new System.Windows.Forms.CheckBox();
			this.cbxSaveDataWorkbenches = new System.Windows.Forms.CheckBox();
			this.labelConfig = new System.Windows.Forms.Label();
			this.txtConfigName = new System.Windows.Forms.TextBox();
			this.tagsToRemove = new System.Windows.Forms.Button();
			this.cbxSaveEvents = new System.Windows.Forms.CheckBox();
			this.labelListTags = new System.Windows.Forms.Label();
			this.chkListTags = new System.Windows.Forms.CheckedListBox();
			this.cbxSaveDbExtensions = new System.Windows.Forms.CheckBox();
			this.cbxSaveDiagrams = new System.Windows.Forms.CheckBox();
			this.cbxSavePublications = new System.Windows.Forms.CheckBox();
			this.cbxSaveIcons = new System.Windows.Forms.CheckBox();
			this.labelRemoveTags = new System.Windows.Forms.Label();
			this.txtBoxRemoveTags = new System.Windows.Forms.TextBox();
			this.cbxSaveConfigBaseObjects = new System.Windows.Forms.CheckBox();
			this.cbxSaveCultures = new System.Windows.Forms.CheckBox();
			this.cbxReplaceMMConfig = new System.Windows.Forms.CheckBox();
			this.cbxIncludeConfigNameAndVersion = new System.Windows.Forms.CheckBox();
			this.cbxSaveTrans = new System.Windows.Forms.CheckBox();
			this.cbxMigrateWorkflows = new System.Windows.Forms.CheckBox();
			this.cbxSaveADIFSchemes = new System.Windows.Forms.CheckBox();
			this.cbxSaveReports = new System.Windows.Forms.CheckBox();
			this.cbxSaveWorkflows = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.textBoxUpdateInfo = new System.Windows.Forms.TextBox();
			this.textBoxUpdateFile = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.btnSelectUpdatefile = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.dbAsmGridPanel = new System.Windows.Forms.Panel();
			this.label7 = new System.Windows.Forms.Label();
			this.cmbMethod = new System.Windows.Forms.ComboBox();
			this.cmbAssembly = new System.Windows.Forms.ComboBox();
			this.cmbClass = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.checkBoxRemoveAllAssemblies = new System.Windows.Forms.CheckBox();
			this.gridPanel = new System.Windows.Forms.Panel();
			this.DeleteAssemblyBtn = new System.Windows.Forms.Button();
			this.AddAssemblyBtn = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.tabPage5.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCreate
			// 
			this.btnCreate.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
			this.btnCreate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCreate.Location = new System.Drawing.Point(370, 19);
			this.btnCreate.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.btnCreate.Name = "btnCreate";
			this.btnCreate.Size = new System.Drawing.Size(111, 35);
			this.btnCreate.TabIndex = 20;
			this.btnCreate.Text = "Create";
			this.btnCreate.UseVisualStyleBackColor = true;
			this.btnCreate.Click += new System.EventHandler(this.OnCreateFile);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnClose.Location = new System.Drawing.Point(489, 19);
			this.btnClose.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(111, 35);
			this.btnClose.TabIndex = 19;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnExport);
			this.panel1.Controls.Add(this.btnImport);
			this.panel1.Controls.Add(this.btnCreate);
			this.panel1.Controls.Add(this.btnClose);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 532);
			this.panel1.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(615, 72);
			this.panel1.TabIndex = 27;
            // 
            // btnExport
            // 
            this.btnExport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExport.Location = new System.Drawing.Point(21, 19);
            this.btnExport.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(111, 35);
            this.btnExport.TabIndex = 22;
            this.btnExport.Text = "Export...";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.OnExport);
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
            this.btnImport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnImport.Location = new System.Drawing.Point(138, 19);
            this.btnImport.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(111, 35);
            this.btnImport.TabIndex = 21;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.OnImport);
            // 
            // tabPage5
            // 
            this.tabPage5.BackColor = System.Drawing.Color.Gainsboro;
			this.tabPage5.Controls.Add(this.refDataPanel);
			this.tabPage5.Location = new System.Drawing.Point(4, 29);
			this.tabPage5.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.tabPage5.Name = "tabPage5";
			this.tabPage5.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.tabPage5.Size = new System.Drawing.Size(607, 484);
			this.tabPage5.TabIndex = 4;
			this.tabPage5.Text = "Reference Data";
			// 
			// refDataPanel
			// 
			this.refDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.refDataPanel.Location = new System.Drawing.Point(6, 5);
			this.refDataPanel.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.refDataPanel.Name = "refDataPanel";
			this.refDataPanel.Size = new System.Drawing.Size(595, 474);
			this.refDataPanel.TabIndex = 4;
			// 
			// tabPage3
			// 
			this.tabPage3.BackColor = System.Drawing.Color.Gainsboro;
			this.tabPage3.Controls.Add(this.cbxResourceBundles);
			this.tabPage3.Controls.Add(this.cbxSaveDataWorkbenches);
			this.tabPage3.Controls.Add(this.labelConfig);
			this.tabPage3.Controls.Add(this.txtConfigName);
			this.tabPage3.Controls.Add(this.tagsToRemove);
			this.tabPage3.Controls.Add(this.cbxSaveEvents);
			this.tabPage3.Controls.Add(this.labelListTags);
			this.tabPage3.Controls.Add(this.chkListTags);
			this.tabPage3.Controls.Add(this.cbxSaveDbExtensions);
			this.tabPage3.Controls.Add(this.cbxSaveDiagrams);
			this.tabPage3.Controls.Add(this.cbxSavePublications);
			this.tabPage3.Controls.Add(this.cbxSaveIcons);
			this.tabPage3.Controls.Add(this.labelRemoveTags);
			this.tabPage3.Controls.Add(this.txtBoxRemoveTags);
			this.tabPage3.Controls.Add(this.cbxSaveConfigBaseObjects);
			this.tabPage3.Controls.Add(this.cbxSaveCultures);
			this.tabPage3.Controls.Add(this.cbxReplaceMMConfig);
			this.tabPage3.Controls.Add(this.cbxIncludeConfigNameAndVersion);
			this.tabPage3.Controls.Add(this.cbxSaveTrans);
			this.tabPage3.Controls.Add(this.cbxMigrateWorkflows);
			this.tabPage3.Controls.Add(this.cbxSaveADIFSchemes);
			this.tabPage3.Controls.Add(this.cbxSaveReports);
			this.tabPage3.Controls.Add(this.cbxSaveWorkflows);
			this.tabPage3.Location = new System.Drawing.Point(4, 29);
			this.tabPage3.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.tabPage3.Size = new System.Drawing.Size(607, 499);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Meta-Model Content";
			// 
			// cbxResourceBundles
			// 
			this.cbxResourceBundles.AutoSize = true;
			this.cbxResourceBundles.Location = new System.Drawing.Point(24, 149);
			this.cbxResourceBundles.Margin = new System.Windows.Forms.Padding(5);
			this.cbxResourceBundles.Name = "cbxResourceBundles";
			this.cbxResourceBundles.Size = new System.Drawing.Size(190, 24);
			this.cbxResourceBundles.TabIndex = 72;
			this.cbxResourceBundles.Text = "Save Reusable Elements";
			this.cbxResourceBundles.UseVisualStyleBackColor = true;
			// 
			// cbxSaveDataWorkbenches
			// 
			this.cbxSaveDataWorkbenches.AutoSize = true;
			this.cbxSaveDataWorkbenches.Location = new System.Drawing.Point(25, 255);
			this.cbxSaveDataWorkbenches.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveDataWorkbenches.Name = "cbxSaveDataWorkbenches";
			this.cbxSaveDataWorkbenches.Size = new System.Drawing.Size(190, 24);
			this.cbxSaveDataWorkbenches.TabIndex = 71;
			this.cbxSaveDataWorkbenches.Text = "Save Data Workbenches";
			this.cbxSaveDataWorkbenches.UseVisualStyleBackColor = true;
			// 
			// labelConfig
			// 
			this.labelConfig.Location = new System.Drawing.Point(22, 285);
			this.labelConfig.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.labelConfig.Name = "labelConfig";
			this.labelConfig.Size = new System.Drawing.Size(529, 23);
			this.labelConfig.TabIndex = 69;
			this.labelConfig.Text = "Configuration Name";
			this.labelConfig.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// txtConfigName
			// 
			this.txtConfigName.Location = new System.Drawing.Point(23, 313);
			this.txtConfigName.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.txtConfigName.Name = "txtConfigName";
			this.txtConfigName.Size = new System.Drawing.Size(526, 27);
			this.txtConfigName.TabIndex = 70;
			// 
			// tagsToRemove
			// 
			this.tagsToRemove.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.tagsToRemove.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.tagsToRemove.Location = new System.Drawing.Point(550, 443);
			this.tagsToRemove.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.tagsToRemove.Name = "tagsToRemove";
			this.tagsToRemove.Size = new System.Drawing.Size(34, 35);
			this.tagsToRemove.TabIndex = 68;
			this.tagsToRemove.Text = "...";
			this.tagsToRemove.UseVisualStyleBackColor = true;
			this.tagsToRemove.Click += new System.EventHandler(this.tagsToRemove_Click);
			// 
			// cbxSaveEvents
			// 
			this.cbxSaveEvents.AutoSize = true;
			this.cbxSaveEvents.Location = new System.Drawing.Point(24, 123);
			this.cbxSaveEvents.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveEvents.Name = "cbxSaveEvents";
			this.cbxSaveEvents.Size = new System.Drawing.Size(174, 24);
			this.cbxSaveEvents.TabIndex = 66;
			this.cbxSaveEvents.Text = "Save Event Templates";
			this.cbxSaveEvents.UseVisualStyleBackColor = true;
			// 
			// labelListTags
			// 
			this.labelListTags.Location = new System.Drawing.Point(283, 131);
			this.labelListTags.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.labelListTags.Name = "labelListTags";
			this.labelListTags.Size = new System.Drawing.Size(304, 31);
			this.labelListTags.TabIndex = 65;
			this.labelListTags.Text = "Only Include Objects with the Following Tags:";
			this.labelListTags.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// chkListTags
			// 
			this.chkListTags.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.chkListTags.CheckOnClick = true;
			this.chkListTags.FormattingEnabled = true;
			this.chkListTags.Location = new System.Drawing.Point(287, 168);
			this.chkListTags.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.chkListTags.Name = "chkListTags";
			this.chkListTags.Size = new System.Drawing.Size(297, 90);
			this.chkListTags.TabIndex = 64;
			// 
			// cbxSaveDbExtensions
			// 
			this.cbxSaveDbExtensions.AutoSize = true;
			this.cbxSaveDbExtensions.Location = new System.Drawing.Point(286, 103);
			this.cbxSaveDbExtensions.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveDbExtensions.Name = "cbxSaveDbExtensions";
			this.cbxSaveDbExtensions.Size = new System.Drawing.Size(171, 24);
			this.cbxSaveDbExtensions.TabIndex = 63;
			this.cbxSaveDbExtensions.Text = "Save Database Views";
			this.cbxSaveDbExtensions.UseVisualStyleBackColor = true;
			// 
			// cbxSaveDiagrams
			// 
			this.cbxSaveDiagrams.AutoSize = true;
			this.cbxSaveDiagrams.Location = new System.Drawing.Point(286, 13);
			this.cbxSaveDiagrams.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveDiagrams.Name = "cbxSaveDiagrams";
			this.cbxSaveDiagrams.Size = new System.Drawing.Size(130, 24);
			this.cbxSaveDiagrams.TabIndex = 62;
			this.cbxSaveDiagrams.Text = "Save Diagrams";
			this.cbxSaveDiagrams.UseVisualStyleBackColor = true;
			// 
			// cbxSavePublications
			// 
			this.cbxSavePublications.AutoSize = true;
			this.cbxSavePublications.Location = new System.Drawing.Point(286, 41);
			this.cbxSavePublications.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSavePublications.Name = "cbxSavePublications";
			this.cbxSavePublications.Size = new System.Drawing.Size(146, 24);
			this.cbxSavePublications.TabIndex = 61;
			this.cbxSavePublications.Text = "Save Publications";
			this.cbxSavePublications.UseVisualStyleBackColor = true;
			// 
			// cbxSaveIcons
			// 
			this.cbxSaveIcons.AutoSize = true;
			this.cbxSaveIcons.Location = new System.Drawing.Point(24, 175);
			this.cbxSaveIcons.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveIcons.Name = "cbxSaveIcons";
			this.cbxSaveIcons.Size = new System.Drawing.Size(100, 24);
			this.cbxSaveIcons.TabIndex = 60;
			this.cbxSaveIcons.Text = "Save Icons";
			this.cbxSaveIcons.UseVisualStyleBackColor = true;
			// 
			// labelRemoveTags
			// 
			this.labelRemoveTags.Location = new System.Drawing.Point(22, 412);
			this.labelRemoveTags.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.labelRemoveTags.Name = "labelRemoveTags";
			this.labelRemoveTags.Size = new System.Drawing.Size(571, 23);
			this.labelRemoveTags.TabIndex = 56;
			this.labelRemoveTags.Text = "Provide comma-separated tags to find objects to be removed.";
			this.labelRemoveTags.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// txtBoxRemoveTags
			// 
			this.txtBoxRemoveTags.Location = new System.Drawing.Point(19, 447);
			this.txtBoxRemoveTags.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.txtBoxRemoveTags.Name = "txtBoxRemoveTags";
			this.txtBoxRemoveTags.Size = new System.Drawing.Size(518, 27);
			this.txtBoxRemoveTags.TabIndex = 57;
			// 
			// cbxSaveConfigBaseObjects
			// 
			this.cbxSaveConfigBaseObjects.AutoSize = true;
			this.cbxSaveConfigBaseObjects.Location = new System.Drawing.Point(24, 13);
			this.cbxSaveConfigBaseObjects.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveConfigBaseObjects.Name = "cbxSaveConfigBaseObjects";
			this.cbxSaveConfigBaseObjects.Size = new System.Drawing.Size(157, 24);
			this.cbxSaveConfigBaseObjects.TabIndex = 42;
			this.cbxSaveConfigBaseObjects.Text = "Save Configuration";
			this.cbxSaveConfigBaseObjects.UseVisualStyleBackColor = true;
			// 
			// cbxSaveCultures
			// 
			this.cbxSaveCultures.AutoSize = true;
			this.cbxSaveCultures.Location = new System.Drawing.Point(25, 200);
			this.cbxSaveCultures.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveCultures.Name = "cbxSaveCultures";
			this.cbxSaveCultures.Size = new System.Drawing.Size(170, 24);
			this.cbxSaveCultures.TabIndex = 59;
			this.cbxSaveCultures.Text = "Save Culture Settings";
			this.cbxSaveCultures.UseVisualStyleBackColor = true;
			// 
			// cbxReplaceMMConfig
			// 
			this.cbxReplaceMMConfig.AutoSize = true;
			this.cbxReplaceMMConfig.Location = new System.Drawing.Point(23, 382);
			this.cbxReplaceMMConfig.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxReplaceMMConfig.Name = "cbxReplaceMMConfig";
			this.cbxReplaceMMConfig.Size = new System.Drawing.Size(280, 24);
			this.cbxReplaceMMConfig.TabIndex = 52;
			this.cbxReplaceMMConfig.Text = "Replace Entire Existing Configuration ";
			this.cbxReplaceMMConfig.UseVisualStyleBackColor = true;
			// 
			// cbxIncludeConfigNameAndVersion
			// 
			this.cbxIncludeConfigNameAndVersion.AutoSize = true;
			this.cbxIncludeConfigNameAndVersion.Checked = false;
			this.cbxIncludeConfigNameAndVersion.Location = new System.Drawing.Point(24, 355);
			this.cbxIncludeConfigNameAndVersion.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxIncludeConfigNameAndVersion.Name = "cbxIncludeConfigNameAndVersion";
			this.cbxIncludeConfigNameAndVersion.Size = new System.Drawing.Size(299, 24);
			this.cbxIncludeConfigNameAndVersion.TabIndex = 51;
			this.cbxIncludeConfigNameAndVersion.Text = "Include Configuration Name and Version";
			this.cbxIncludeConfigNameAndVersion.UseVisualStyleBackColor = true;
			// 
			// cbxSaveTrans
			// 
			this.cbxSaveTrans.AutoSize = true;
			this.cbxSaveTrans.Location = new System.Drawing.Point(25, 225);
			this.cbxSaveTrans.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveTrans.Name = "cbxSaveTrans";
			this.cbxSaveTrans.Size = new System.Drawing.Size(138, 24);
			this.cbxSaveTrans.TabIndex = 57;
			this.cbxSaveTrans.Text = "Save Translation";
			this.cbxSaveTrans.UseVisualStyleBackColor = true;
			// 
			// cbxMigrateWorkflows
			// 
			this.cbxMigrateWorkflows.Enabled = false;
			this.cbxMigrateWorkflows.Location = new System.Drawing.Point(286, 56);
			this.cbxMigrateWorkflows.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxMigrateWorkflows.Name = "cbxMigrateWorkflows";
			this.cbxMigrateWorkflows.Size = new System.Drawing.Size(304, 53);
			this.cbxMigrateWorkflows.TabIndex = 51;
			this.cbxMigrateWorkflows.Text = "Automatically Migrate Affected Workflows";
			this.cbxMigrateWorkflows.UseVisualStyleBackColor = true;
			// 
			// cbxSaveADIFSchemes
			// 
			this.cbxSaveADIFSchemes.AutoSize = true;
			this.cbxSaveADIFSchemes.Location = new System.Drawing.Point(24, 96);
			this.cbxSaveADIFSchemes.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveADIFSchemes.Name = "cbxSaveADIFSchemes";
			this.cbxSaveADIFSchemes.Size = new System.Drawing.Size(160, 24);
			this.cbxSaveADIFSchemes.TabIndex = 53;
			this.cbxSaveADIFSchemes.Text = "Save ADIF Schemes";
			this.cbxSaveADIFSchemes.UseVisualStyleBackColor = true;
			// 
			// cbxSaveReports
			// 
			this.cbxSaveReports.AutoSize = true;
			this.cbxSaveReports.Location = new System.Drawing.Point(24, 41);
			this.cbxSaveReports.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveReports.Name = "cbxSaveReports";
			this.cbxSaveReports.Size = new System.Drawing.Size(117, 24);
			this.cbxSaveReports.TabIndex = 43;
			this.cbxSaveReports.Text = "Save Reports";
			this.cbxSaveReports.UseVisualStyleBackColor = true;
			// 
			// cbxSaveWorkflows
			// 
			this.cbxSaveWorkflows.AutoSize = true;
			this.cbxSaveWorkflows.Location = new System.Drawing.Point(24, 69);
			this.cbxSaveWorkflows.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.cbxSaveWorkflows.Name = "cbxSaveWorkflows";
			this.cbxSaveWorkflows.Size = new System.Drawing.Size(201, 24);
			this.cbxSaveWorkflows.TabIndex = 44;
			this.cbxSaveWorkflows.Text = "Save Workflow Templates";
			this.cbxSaveWorkflows.UseVisualStyleBackColor = true;
			this.cbxSaveWorkflows.CheckedChanged += new System.EventHandler(this.OnSaveWorkflowChecked);
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.Color.Gainsboro;
			this.tabPage1.Controls.Add(this.textBoxName);
			this.tabPage1.Controls.Add(this.textBoxUpdateInfo);
			this.tabPage1.Controls.Add(this.textBoxUpdateFile);
			this.tabPage1.Controls.Add(this.label2);
			this.tabPage1.Controls.Add(this.label5);
			this.tabPage1.Controls.Add(this.btnSelectUpdatefile);
			this.tabPage1.Controls.Add(this.label4);
			this.tabPage1.Location = new System.Drawing.Point(4, 29);
			this.tabPage1.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.tabPage1.Size = new System.Drawing.Size(607, 484);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "General";
			this.tabPage1.ToolTipText = "Define basic information about the meta-model update.";
			// 
			// textBoxName
			// 
			this.textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxName.Location = new System.Drawing.Point(17, 105);
			this.textBoxName.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(542, 27);
			this.textBoxName.TabIndex = 57;
			// 
			// textBoxUpdateInfo
			// 
			this.textBoxUpdateInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxUpdateInfo.BackColor = System.Drawing.Color.White;
			this.textBoxUpdateInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxUpdateInfo.Location = new System.Drawing.Point(17, 169);
			this.textBoxUpdateInfo.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.textBoxUpdateInfo.Multiline = true;
			this.textBoxUpdateInfo.Name = "textBoxUpdateInfo";
			this.textBoxUpdateInfo.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxUpdateInfo.Size = new System.Drawing.Size(544, 266);
			this.textBoxUpdateInfo.TabIndex = 25;
			// 
			// textBoxUpdateFile
			// 
			this.textBoxUpdateFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxUpdateFile.Location = new System.Drawing.Point(17, 41);
			this.textBoxUpdateFile.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.textBoxUpdateFile.Name = "textBoxUpdateFile";
			this.textBoxUpdateFile.Size = new System.Drawing.Size(500, 27);
			this.textBoxUpdateFile.TabIndex = 16;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(18, 81);
			this.label2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(49, 20);
			this.label2.TabIndex = 56;
			this.label2.Text = "Name";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(18, 145);
			this.label5.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(85, 20);
			this.label5.TabIndex = 20;
			this.label5.Text = "Description";
			// 
			// btnSelectUpdatefile
			// 
			this.btnSelectUpdatefile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSelectUpdatefile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSelectUpdatefile.Location = new System.Drawing.Point(527, 41);
			this.btnSelectUpdatefile.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.btnSelectUpdatefile.Name = "btnSelectUpdatefile";
			this.btnSelectUpdatefile.Size = new System.Drawing.Size(34, 35);
			this.btnSelectUpdatefile.TabIndex = 17;
			this.btnSelectUpdatefile.Text = "...";
			this.btnSelectUpdatefile.UseVisualStyleBackColor = true;
			this.btnSelectUpdatefile.Click += new System.EventHandler(this.OnSelectUpdateFile);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(18, 15);
			this.label4.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(126, 20);
			this.label4.TabIndex = 19;
			this.label4.Text = "Select Output File";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Controls.Add(this.tabPage5);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(615, 532);
			this.tabControl1.TabIndex = 26;
			// 
			// dbAsmGridPanel
			// 
			this.dbAsmGridPanel.Location = new System.Drawing.Point(36, 143);
			this.dbAsmGridPanel.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
			this.dbAsmGridPanel.Name = "dbAsmGridPanel";
			this.dbAsmGridPanel.Size = new System.Drawing.Size(818, 228);
			this.dbAsmGridPanel.TabIndex = 29;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(30, 780);
			this.label7.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(138, 30);
			this.label7.TabIndex = 28;
			this.label7.Text = "Update Script";
			// 
			// cmbMethod
			// 
			this.cmbMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMethod.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbMethod.FormattingEnabled = true;
			this.cmbMethod.Location = new System.Drawing.Point(36, 946);
			this.cmbMethod.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
			this.cmbMethod.Name = "cmbMethod";
			this.cmbMethod.Size = new System.Drawing.Size(810, 28);
			this.cmbMethod.TabIndex = 27;
			// 
			// cmbAssembly
			// 
			this.cmbAssembly.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbAssembly.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbAssembly.FormattingEnabled = true;
			this.cmbAssembly.Location = new System.Drawing.Point(36, 822);
			this.cmbAssembly.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
			this.cmbAssembly.Name = "cmbAssembly";
			this.cmbAssembly.Size = new System.Drawing.Size(810, 28);
			this.cmbAssembly.TabIndex = 25;
			this.cmbAssembly.SelectedIndexChanged += new System.EventHandler(this.cmbAssembly_SelectedIndexChanged);
			// 
			// cmbClass
			// 
			this.cmbClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbClass.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmbClass.FormattingEnabled = true;
			this.cmbClass.Location = new System.Drawing.Point(34, 884);
			this.cmbClass.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
			this.cmbClass.Name = "cmbClass";
			this.cmbClass.Size = new System.Drawing.Size(812, 28);
			this.cmbClass.TabIndex = 26;
			this.cmbClass.SelectedIndexChanged += new System.EventHandler(this.cmbAssemblyClass_SelectedIndexChanged);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(32, 106);
			this.label8.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(194, 30);
			this.label8.TabIndex = 24;
			this.label8.Text = "Add from Database";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(32, 459);
			this.label1.Margin = new System.Windows.Forms.Padding(8, 0, 8, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(138, 30);
			this.label1.TabIndex = 19;
			this.label1.Text = "Add from File";
			// 
			// checkBoxRemoveAllAssemblies
			// 
			this.checkBoxRemoveAllAssemblies.AutoSize = true;
			this.checkBoxRemoveAllAssemblies.Location = new System.Drawing.Point(36, 39);
			this.checkBoxRemoveAllAssemblies.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
			this.checkBoxRemoveAllAssemblies.Name = "checkBoxRemoveAllAssemblies";
			this.checkBoxRemoveAllAssemblies.Size = new System.Drawing.Size(615, 34);
			this.checkBoxRemoveAllAssemblies.TabIndex = 23;
			this.checkBoxRemoveAllAssemblies.Text = "Remove All Assemblies from Target Database Before Updating";
			this.checkBoxRemoveAllAssemblies.UseVisualStyleBackColor = true;
			// 
			// gridPanel
			// 
			this.gridPanel.Location = new System.Drawing.Point(36, 496);
			this.gridPanel.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
			this.gridPanel.Name = "gridPanel";
			this.gridPanel.Size = new System.Drawing.Size(760, 256);
			this.gridPanel.TabIndex = 22;
			// 
			// DeleteAssemblyBtn
			// 
			this.DeleteAssemblyBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.DeleteAssemblyBtn.Image = ((System.Drawing.Image)(resources.GetObject("DeleteAssemblyBtn.Image")));
			this.DeleteAssemblyBtn.Location = new System.Drawing.Point(802, 662);
			this.DeleteAssemblyBtn.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
			this.DeleteAssemblyBtn.Name = "DeleteAssemblyBtn";
			this.DeleteAssemblyBtn.Size = new System.Drawing.Size(52, 53);
			this.DeleteAssemblyBtn.TabIndex = 21;
			this.DeleteAssemblyBtn.UseVisualStyleBackColor = true;
			this.DeleteAssemblyBtn.Click += new System.EventHandler(this.OnRemoveAssemblies);
			// 
			// AddAssemblyBtn
			// 
			this.AddAssemblyBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.AddAssemblyBtn.Image = ((System.Drawing.Image)(resources.GetObject("AddAssemblyBtn.Image")));
			this.AddAssemblyBtn.Location = new System.Drawing.Point(802, 600);
			this.AddAssemblyBtn.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
			this.AddAssemblyBtn.Name = "AddAssemblyBtn";
			this.AddAssemblyBtn.Size = new System.Drawing.Size(52, 53);
			this.AddAssemblyBtn.TabIndex = 20;
			this.AddAssemblyBtn.UseVisualStyleBackColor = true;
			this.AddAssemblyBtn.Click += new System.EventHandler(this.OnAddAssemblies);
			// 
			// MMUpdateFileCreator
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Gainsboro;
			this.ClientSize = new System.Drawing.Size(615, 604);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Margin = new System.Windows.Forms.Padding(6, 5, 6, 5);
			this.Name = "MMUpdateFileCreator";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Update Creator";
			this.panel1.ResumeLayout(false);
			this.tabPage5.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
