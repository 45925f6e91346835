/*
 * A dialog that loads vocabulary files into a grid and, when closed with OK, imports them through
 * an AlfaTranslationManager. AddFiles or AddFilesWithUniqueIds, chosen by the UniqueIds mode fixed
 * in the constructor, parse the chosen files. They add grid rows whose Tag holds the parsed
 * AlfaVocabulary or AlfaVocabularyArray. The user can edit the Source and Culture cells, and some
 * rows offer drop-downs from sourcesDS and culturesDS. OnClosing reads those cells back, lets the
 * manager apply culture and update history per row, then imports everything in one batch and saves
 * the history. Import errors are collected in the errors object that the caller reads through
 * Errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.IO;

using QuanoLix;
using AlfaCore;
using System.Xml;
using BellaTra;
using PrideRen;
using ZendeLin;

namespace AlfaDesign
{
	public class VocabularyImportDlg : AlfaResizeableForm
	{
		/// <summary>
		/// Names offered in the Source drop-down: each source of originCompls, or only a translated
		/// "All" in unique-id mode.
		/// </summary>
		AlfaDataSet sourcesDS;
		/// <summary>
		/// Display names of the model's multi-culture cultures, offered in the Culture drop-down.
		/// </summary>
		AlfaDataSet culturesDS;
		AlfaTranslationManager manager;
        /// <summary>
        /// Supplies the known sources and is handed to the manager when unique-id files are
        /// converted to vocabulary arrays.
        /// </summary>
        AlfaVocCompilation originCompls;
		AlfaModelSource ms;
		AlfaGrid grid;

        /// <summary>
        /// The Source strings of these vocabularies are matched against Excel file names in
        /// AddFiles.
        /// </summary>
        AlfaVocabularyArray sources;
        AlfaMMCultureArray cultures;
        /// <summary>
        /// Created once in the constructor, filled by ImportVocabularies on OK and exposed through
        /// Errors.
        /// </summary>
        AlfaMMUpdateErrorInfo errors;

        private bool bUniqueIds;
        public bool UniqueIds
        {
            get { return bUniqueIds; }
            set { bUniqueIds = value; } 
        }

        // Required designer variable.
        private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.CheckBox clearCheckBox;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button closeBtn;
		private System.Windows.Forms.Button OkBtn;
		private System.Windows.Forms.Panel gridPanel;
		private ToolStrip toolStrip1;
		private ToolStripButton btnAddVoc;
		private ToolStripButton btnRemoveVoc;
		private AlfaDesignToolButton btnAddVocInternal;
		private AlfaDesignMenuSeparator sepDesignMenuSeparator1;

        public VocabularyImportDlg(AlfaVocCompilation originCompls, bool bUniqueIds)
		{
			InitializeComponent();

            // Stored before anything else, because the add handlers read the field and OnClosing
            // passes the property on to the import.
            this.UniqueIds = bUniqueIds;
            
			// Set members
			ms = AlfaRunTimeEnv.ModelSource;
            manager = new AlfaTranslationManager(ms);

            errors = new AlfaMMUpdateErrorInfo(ms);

            grid = new AlfaGrid();
			grid.Dock = DockStyle.Fill;
			gridPanel.Controls.Add( grid );

			//dataset shown in the grid: one row per imported file
			AlfaDataSet ds = ms.Context.CreateDataSet("","");
			ds.AddColumn("Source",AlfaValueType.String,true);
			ds.AddColumn("Culture",AlfaValueType.String,true);
			ds.AddColumn("File",AlfaValueType.String,true);

			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("File"),ds.GetColIndex("File"));
			ds.Info.CreateColInfo(Tr.Translate("Translation Source"),ds.GetColIndex("Source"));
			ds.Info.CreateColInfo(Tr.Translate("Culture"),ds.GetColIndex("Culture"));

            this.originCompls = originCompls;
			//all vocabularies of the compilation
			sources = this.originCompls.GetAllVocabularies();
            AlfaStrArray sourceNames = new AlfaStrArray();
            for (int i=0;i<sources.Count;i++)
            {
			    sourceNames.Add(sources[i].Source);
            }

            if (bUniqueIds)
            {
                // In unique-id mode each row covers all sources at once, so the per-source list is
                // replaced by a single entry.
                sourceNames.Clear();
                sourceNames.Add(Tr.Translate("All"));
            }
			sourcesDS = ms.Context.CreateStringDataSet(sourceNames,true,false,false);


			//cultures datasets
			cultures = ms.MultiCultureManager.MMCultures;
            // The variable is reused for culture display names; the source list was already turned
            // into sourcesDS.
            sourceNames = new AlfaStrArray();
            for ( int i=0; i<cultures.Count; i++ )
	            sourceNames.Add( cultures[i].DisplayName );
			culturesDS = ms.Context.CreateStringDataSet(sourceNames,true,false,false);

			grid.SetDataSet(ds);
			AlfaResizeableForm.ForceResize(this);

			FormsTr.TranslateControl(this);
			btnAddVocInternal.Visible = ms.ExpandManager.IsDeveloper;
			sepDesignMenuSeparator1.Visible = ms.ExpandManager.IsDeveloper;

			// Hiding the checkbox leaves it unchecked, so unique-id imports never ask to clear
			// existing translations.
			if (bUniqueIds)
            {
                clearCheckBox.Visible = false;
                btnAddVocInternal.Visible = false;
            }
		}


		public AlfaMMUpdateErrorInfo Errors
		{
			get { return errors;}
		}


		private void OnAddFiles(object sender, EventArgs e)
		{
			if (bUniqueIds)
			{
				AddFilesWithUniqueIds(false);
				return;
			}
			AddFiles(false);
		}

		
		/// <summary>
		/// Loads with bLoadAsCustom set; in AddFiles this copies .voc/.xml translations into the
		/// custom translation.
		/// </summary>
		private void OnAddFilesInternal(object sender, EventArgs e)
		{
			if (bUniqueIds)
			{
				AddFilesWithUniqueIds(true);
				return;
			}
			AddFiles(true);
		}

		/// <summary>
		/// Extensions are compared upper-cased. A file with any extension not handled by the switch
		/// is skipped silently.
		/// </summary>
		private void AddFiles(bool bLoadAsCustom)
		{
			AlfaDataSet ds = grid.DataSet;
			if (ds == null)
				return;

			try
			{
				OpenFileDialog of = new OpenFileDialog();
				of.Filter = Tr.Translate("Briritor Vocabulary Files") + " (*.xlsx)|*.xlsx|(*.xls)|*.xls|(*.bin)|*.bin|(*.voc)|*.voc";
				of.RestoreDirectory = true;
				of.Multiselect = true;
				DialogResult result = of.ShowDialog();
				of.Dispose();
				if (result != DialogResult.OK)
					return;

                AlfaVocabularyArray vocArray = new AlfaVocabularyArray();

				for (int i=0;i < of.FileNames.Length;i++)
				{
					FileInfo fi = new FileInfo(of.FileNames[i]);
					string ext = fi.Extension.ToUpper();
                    AlfaVocabulary voc;

					switch (ext)
					{
						case ".XLS":
						case ".XLSX":
							voc = new AlfaVocabulary();

							string fileName = fi.Name;
							
							//determine the culture from the file name
							voc.Culture = int.MinValue;
							for (int r=0;r<ms.MultiCultureManager.MMCultures.Count;r++)
							{
								if (fileName.Contains("_" + ms.MultiCultureManager.MMCultures[r].BaseCulture.ToString() + "_"))
								{
									voc.Culture = ms.MultiCultureManager.MMCultures[r].BaseCulture;
									break;
								}
							}
							//try to determine the source
							for (int s=0;s<sources.Count;s++)
							{
								if (fileName.Contains(sources[s].Source))
								{
									voc.Source = sources[s].Source;
									break;
								}
							}

							AlfaDataSetExcelReader excelReader = new AlfaDataSetExcelReader(
								AlfaRunTimeEnv.ModelSource, 
								fi.FullName
							);

							// Columns are then read by the header names "Original", "Translation"
							// and "CustomTranslation".
							excelReader.ColHeaderRow = 1;
							AlfaDataSet resVocExcel = excelReader.ReadXls();
							
							for ( int xx=0; xx<resVocExcel.Count; xx++ )
							{
								string orig = resVocExcel.GetString(xx, "Original");
								string trans = resVocExcel.GetString(xx, "Translation");

								AlfaVocEntry e = new AlfaVocEntry(orig);
								e.Translation = trans;
								// The custom-translation column is optional. A failed read is only
								// logged and the entry is still added.
								try
								{
									e.CustomerTranslation = resVocExcel.GetString(xx, "CustomTranslation");
								} catch ( Exception ex) 
								{ LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex ); }
								// The fallback id hashes the source guessed from the file name,
								// not the source the user may later pick in the grid.
								if (string.IsNullOrEmpty(e.HashedId))
									e.HashedId = AlfaDBTranslationManager.Sha1Hash(voc.Source + "_" + e.Original);
								
								voc.Entries.Add(e);
							}

							//Add the file content to the dataset.
							AlfaDataSetRow vocRow;
							vocRow = ds.AddEmptyRow();
							vocRow.Tag = voc;
							vocRow.Values[ds.GetColIndex("Source")].Set(voc.Source);
							// Only Excel rows and unique-id rows get drop-down cell info;
							// .voc/.xml and .bin rows keep plain cells.
							vocRow.CreateCellInfo(ds.GetColIndex("Source"), sourcesDS);
							if (voc.Culture == int.MinValue)
								vocRow.Values[ds.GetColIndex("Culture")].Set("");
							else
								vocRow.Values[ds.GetColIndex("Culture")].Set(new System.Globalization.CultureInfo(voc.Culture).DisplayName);
							vocRow.CreateCellInfo(ds.GetColIndex("Culture"), culturesDS);
							vocRow.Values[ds.GetColIndex("File")].Set(fi.Name);
							
							break;

					    case ".VOC":
				          case ".XML":
							XmlTextReader vocReader = null;
							try
							{
								vocReader = new XmlTextReader(fi.OpenRead());
								// A null resolver stops the reader from fetching external
								// resources the file refers to.
								vocReader.XmlResolver = null;
								// Every AlfaVocabulary element becomes its own row, so one file
								// can add several rows.
								while (vocReader.Read())
								{
									if (vocReader.NodeType == XmlNodeType.Element && vocReader.Name == "AlfaVocabulary")
									{
										 // reading TorlafenVocabulary element
										voc = new AlfaVocabulary();
										voc.ReadXml(vocReader);

										// Vocabularies with the invariant culture are not added to
										// the grid.
										if (voc.Culture != AlfaMultiCultureManager.Invariant)
										{
											if (bLoadAsCustom)
												voc.CopyToCustomTranslation();

											//Add the file content to the dataset.
											AlfaDataSetRow newVocRow = ds.AddEmptyRow();
											newVocRow.Tag = voc;
											newVocRow.Values[ds.GetColIndex("Source")].Set(voc.Source);
											if (voc.Culture == AlfaMultiCultureManager.Invariant)
												newVocRow.Values[ds.GetColIndex("Culture")].Set("Original");
											else
												newVocRow.Values[ds.GetColIndex("Culture")].Set(new System.Globalization.CultureInfo(voc.Culture).DisplayName);
											newVocRow.Values[ds.GetColIndex("File")].Set(fi.Name);
										}
									}
								}
							}
							finally
							{
								if (vocReader != null)
									vocReader.Close();
							}
						
							break;
					    case ".BIN":
						    System.IO.BinaryReader inp = null;
						    try
						    {
							    inp = new System.IO.BinaryReader(fi.OpenRead());
							    if (ms.ExpandManager.IsExpand)
								    manager.ReadTranslations(false);
				

							    // The stream starts with an Int32 count followed by that many
							    // serialized vocabularies. Invariant ones are kept here and
							    // labelled "Original".
							    int j = inp.ReadInt32();

							    for (int k=0;k < j;k++)
							    {
								    voc = new AlfaVocabulary();
								    voc.GetFromStream(inp);
								
								    //Add the file content to the dataset.
								    AlfaDataSetRow newVocRow = ds.AddEmptyRow();
								    newVocRow.Tag = voc;
								    newVocRow.Values[ds.GetColIndex("Source")].Set(voc.Source);
								    if (voc.Culture == AlfaMultiCultureManager.Invariant)
									    newVocRow.Values[ds.GetColIndex("Culture")].Set("Original");
								    else
									    newVocRow.Values[ds.GetColIndex("Culture")].Set(new System.Globalization.CultureInfo(voc.Culture).DisplayName);
								    newVocRow.Values[ds.GetColIndex("File")].Set(fi.Name);
								}
					    	}
						    finally
						    {
							    if (inp!=null)
								    inp.Close();
						    }
						    break;
					}
				}

				grid.SetDataSet(ds);
				AlfaResizeableForm.ForceResize(this);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this,ex);
			}
		}

		/// <summary>
		/// Adds one row per file whose Tag is the whole AlfaVocabularyArray from
		/// GenerateVocabularyArrayFromFile. The culture comes back through the out parameter, with
		/// int.MinValue meaning unknown.
		/// </summary>
		private void AddFilesWithUniqueIds(bool bLoadAsCustom)
		{
			AlfaDataSet ds = grid.DataSet;
			if (ds == null)
				return;

			try
			{
				OpenFileDialog of = new OpenFileDialog();

				// Non-developers can pick only .properties files.
				if (ms.ExpandManager.IsDeveloper)
				{
					of.Filter = Tr.Translate("Briritor Translation Files") + " (*.xlsx)|*.xlsx|(*.xls)|*.xls|(*.bin)|*.bin" +
						"|(*.properties)|*.properties";
				} else 
				{
					of.Filter = Tr.Translate("Briritor Properties Files") + "  (*.properties)|*.properties";
				}

				of.RestoreDirectory = true;
				of.Multiselect = true;
				DialogResult result = of.ShowDialog();
				of.Dispose();
				if (result != DialogResult.OK)
					return;

				AlfaVocabularyArray vocArray = new AlfaVocabularyArray();

				for (int i=0;i < of.FileNames.Length;i++)
				{
					FileInfo fi = new FileInfo(of.FileNames[i]);
					AlfaDataSet fileds = null;

					// Excel files are parsed here and passed in. For other types fileds stays null
					// and the manager gets only the FileInfo.
					if ((fi.Extension.ToUpper() == ".XLS") ||(fi.Extension.ToUpper() == ".XLSX"))
					{
						AlfaDataSetExcelReader excelReader = new AlfaDataSetExcelReader(
							AlfaRunTimeEnv.ModelSource, 
							fi.FullName
							);

						excelReader.ColHeaderRow = 1;
						fileds = excelReader.ReadXls();
					}


					int culture;

					AlfaVocabularyArray allvocs = manager.GenerateVocabularyArrayFromFile(fi, originCompls, out culture, fileds);

					AlfaDataSetRow newVocRow = ds.AddEmptyRow();
					newVocRow.Tag = allvocs;
					newVocRow.Values[ds.GetColIndex("Source")].Set("All");
					newVocRow.CreateCellInfo(ds.GetColIndex("Source"), sourcesDS);
					if (culture == int.MinValue)
						newVocRow.Values[ds.GetColIndex("Culture")].Set("");
					else
						newVocRow.Values[ds.GetColIndex("Culture")].Set(new System.Globalization.CultureInfo(culture).DisplayName);
					newVocRow.CreateCellInfo(ds.GetColIndex("Culture"), culturesDS);
					newVocRow.Values[ds.GetColIndex("File")].Set(fi.Name);

				}
				grid.SetDataSet(ds);
				AlfaResizeableForm.ForceResize(this);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}


		/// <summary>
		/// Walks backwards so RemoveAt does not shift rows not yet visited. With rows 1 and 2 of 3
		/// selected, index 2 goes first, then index 1.
		/// </summary>
		private void OnRemoveFiles(object sender, EventArgs e)
		{
			AlfaDataSet ds = grid.DataSet;
			if (ds == null)
				return;

			for (int i=ds.Count - 1;i >= 0;i--)
			{
				if (ds[i].IsSelected)
					ds.Rows.RemoveAt(i);
			}

			AlfaResizeableForm.ForceResize(this);
		}
 


		/// <summary>
		/// Runs on every close, but only an OK result imports. On any exception e.Cancel keeps the
		/// dialog open, so the user can correct a row and retry.
		/// </summary>
		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				if (DialogResult != DialogResult.OK)
					return;

				Cursor = Cursors.WaitCursor;

				AlfaDataSet ds = grid.DataSet;
				if (ds == null)
					return;

				DateTime imDatum = DateTime.Now;
                AlfaVocabularyArray allVocs = new AlfaVocabularyArray();
                AlfaVocUpdateHistoryInfoArray allHistory = new AlfaVocUpdateHistoryInfoArray();

				for (int i=0;i<ds.Count;i++)
				{
					AlfaDataSetRow r = ds[i];
                    AlfaVocabularyArray vocArray = new AlfaVocabularyArray();

					if (r.Tag is AlfaVocabulary)
					{
                        AlfaVocabulary voc = (AlfaVocabulary)r.Tag;
						// The Source cell as edited by the user overrides the vocabulary's own
						// source. A blank one aborts before anything is imported.
						voc.Source = ds.GetString(i, "Source");
						if (string.IsNullOrWhiteSpace(voc.Source))
							throw new Exception(Tr.Translate("The source of the vocabulary is not defined."));
						vocArray.Add(voc);
					}
					else
						vocArray = (AlfaVocabularyArray)r.Tag;

                    AlfaVocUpdateHistoryInfoArray historyArray = new AlfaVocUpdateHistoryInfoArray();
                    // The manager receives the Culture display text and the file name. It returns
                    // the vocabularies to import and their history entries, either of which may be
                    // null.
                    AlfaVocabularyArray allVocCultureVocs = manager.SetVocArrayCultureAndHistory(
						vocArray,
						ds.GetString(i, "Culture"),
						r.GetString(ds.GetColIndex("File"), true),
						out historyArray
					);
					if (allVocCultureVocs != null)
					for (int j=0;j<allVocCultureVocs.Count;j++)
					{
						allVocs.Add(allVocCultureVocs[j]);
					}
					if (historyArray != null)
					for (int j=0;j<historyArray.Count;j++)
					{
						allHistory.Add(historyArray[j]);
					}
				}
				// Import happens once, after every row has been processed, so an exception inside
				// the loop leaves the stored translations untouched.
				manager.ImportVocabularies(allVocs, clearCheckBox.Checked, errors,UniqueIds);

				manager.SaveUpdateHistory(allHistory);
				Cursor = Cursors.Default;
				AlfaGui.ShowInfo(Tr.Translate("The vocabulary file(s) have been imported."));
			}
			catch (Exception ex)
			{
				e.Cancel = true;
				Cursor = Cursors.Default;
				AlfaGui.ShowError(this,ex);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		
		/// <summary>
		/// OkBtn and closeBtn set DialogResult to OK and Cancel, which is what OnClosing checks.
		/// btnAddVocInternal and its separator start out development-only.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VocabularyImportDlg));
			this.panel2 = new System.Windows.Forms.Panel();
			this.clearCheckBox = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.closeBtn = new System.Windows.Forms.Button();
			this.OkBtn = new System.Windows.Forms.Button();
			this.gridPanel = new System.Windows.Forms.Panel();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnAddVocInternal = new BellaTra.AlfaDesignToolButton();
			this.sepDesignMenuSeparator1 = new BellaTra.AlfaDesignMenuSeparator();
			this.btnAddVoc = new System.Windows.Forms.ToolStripButton();
			this.btnRemoveVoc = new System.Windows.Forms.ToolStripButton();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.clearCheckBox);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(673, 38);
			this.panel2.TabIndex = 6;
			// 
			// clearCheckBox
			// 
			this.clearCheckBox.AutoSize = true;
			this.clearCheckBox.Location = new System.Drawing.Point(12, 12);
			this.clearCheckBox.Name = "clearCheckBox";
			this.clearCheckBox.Size = new System.Drawing.Size(124, 17);
			this.clearCheckBox.TabIndex = 0;
			this.clearCheckBox.Text = "Clear All Translations";
			this.clearCheckBox.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.closeBtn);
			this.panel1.Controls.Add(this.OkBtn);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 279);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(673, 44);
			this.panel1.TabIndex = 5;
			// 
			// closeBtn
			// 
			this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.closeBtn.Location = new System.Drawing.Point(595, 9);
			this.closeBtn.Name = "closeBtn";
			this.closeBtn.Size = new System.Drawing.Size(75, 23);
			this.closeBtn.TabIndex = 1;
			this.closeBtn.Text = "Cancel";
			this.closeBtn.UseVisualStyleBackColor = true;
			// 
			// OkBtn
			// 
			this.OkBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.OkBtn.Location = new System.Drawing.Point(514, 9);
			this.OkBtn.Name = "OkBtn";
			this.OkBtn.Size = new System.Drawing.Size(75, 23);
			this.OkBtn.TabIndex = 0;
			this.OkBtn.Text = "OK";
			this.OkBtn.UseVisualStyleBackColor = true;
			// 
			// gridPanel
			// 
			this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridPanel.Location = new System.Drawing.Point(0, 63);
			this.gridPanel.Name = "gridPanel";
			this.gridPanel.Size = new System.Drawing.Size(673, 216);
			this.gridPanel.TabIndex = 8;
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAddVocInternal,
            this.sepDesignMenuSeparator1,
            this.btnAddVoc,
            this.btnRemoveVoc});
			this.toolStrip1.Location = new System.Drawing.Point(0, 38);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(673, 25);
			this.toolStrip1.TabIndex = 7;
			// 
			// btnAddVocInternal
			// 
            this.btnAddVocInternal.BriritorDevelopmentOnly = true;
            this.btnAddVocInternal.DesignWindow = null;
            this.btnAddVocInternal.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnAddVocInternal.Image = ((System.Drawing.Image)(resources.GetObject("btnAddVocInternal.Image")));
			this.btnAddVocInternal.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnAddVocInternal.Name = "btnAddVocInternal";
			this.btnAddVocInternal.Size = new System.Drawing.Size(23, 22);
			this.btnAddVocInternal.Text = "Load Translation as Custom Translation";
			this.btnAddVocInternal.Click += new System.EventHandler(this.OnAddFilesInternal);
			// 
			// zalsaLioMenuSeparator1
			// 
            this.sepDesignMenuSeparator1.BriritorDevelopmentOnly = true;
            this.sepDesignMenuSeparator1.Name = "zalsaLioMenuSeparator1";
			this.sepDesignMenuSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// btnAddVoc
			// 
			this.btnAddVoc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnAddVoc.Image = ((System.Drawing.Image)(resources.GetObject("btnAddVoc.Image")));
			this.btnAddVoc.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnAddVoc.Name = "btnAddVoc";
			this.btnAddVoc.Size = new System.Drawing.Size(23, 22);
			this.btnAddVoc.Text = "Add Vocabulary";
			this.btnAddVoc.Click += new System.EventHandler(this.OnAddFiles);
			// 
			// btnRemoveVoc
			// 
			this.btnRemoveVoc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnRemoveVoc.Image = ((System.Drawing.Image)(resources.GetObject("btnRemoveVoc.Image")));
			this.btnRemoveVoc.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRemoveVoc.Name = "btnRemoveVoc";
			this.btnRemoveVoc.Size = new System.Drawing.Size(23, 22);
			this.btnRemoveVoc.Text = "Remove Selected Vocabularies";
			this.btnRemoveVoc.Click += new System.EventHandler(this.OnRemoveFiles);
			// 
			// VocabularyImportDlg
			// 
			this.AcceptButton = this.OkBtn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(673, 323);
			this.Controls.Add(this.gridPanel);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "VocabularyImportDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Translation Import";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
