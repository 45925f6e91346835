using System;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
	/// <summary>
	/// Writes the given vocabularies into files of a chosen format and folder, the counterpart of
	/// VocabularyImportDlg. Without unique ids each vocabulary goes out by its originals
	/// (VocabularyUtils.Export: vocabulary XML, Excel or one binary file, automated translations
	/// only when asked for); with unique ids the texts go out under their hashed ids
	/// (VocabularyUtils.ExportWithUniqueIds: Excel or properties files named
	/// AlfaVoc_&lt;content&gt;_&lt;culture&gt;, which the unique-id import reads back). With the content
	/// choice the export narrows the originals to the standard, configuration or public texts and
	/// writes them for 1033 and for the configuration culture, as the console export
	/// (AlfaBuildHandler.ExportVocManagerUniqueIds) does; without it the unique-id files name
	/// their content "All", as the unique-id import names its rows.
	/// </summary>
	public class VocabularyExportDlg : AlfaResizeableForm
	{
		public const string ALL_CONTENT = "All";

		AlfaModelSource ms;
		AlfaVocCompilation originals;
		AlfaVocabularyArray vocs;
		bool bUniqueIds;
		bool bChooseContent;

		private System.ComponentModel.Container components = null;
		private Label formatLabel;
		private ComboBox formatComboBox;
		private Label contentLabel;
		private ComboBox contentComboBox;
		private Label folderLabel;
		private TextBox folderTextBox;
		private Button browseBtn;
		private CheckBox autoCheckBox;
		private Button OkBtn;
		private Button closeBtn;

		public VocabularyExportDlg(AlfaModelSource aMS, AlfaVocCompilation anOriginals, AlfaVocabularyArray aVocs, bool bUniqueIds, bool bChooseContent)
		{
			InitializeComponent();

			this.ms = aMS;
			this.originals = anOriginals;
			this.vocs = aVocs;
			this.bUniqueIds = bUniqueIds;
			this.bChooseContent = bChooseContent && bUniqueIds;

			foreach (VocFiles format in Formats(bUniqueIds, ms.ExpandManager.IsDeveloper))
				formatComboBox.Items.Add(format);
			formatComboBox.SelectedIndex = 0;

			contentComboBox.Items.AddRange(new object[] { "Standard", "Config", "Public" });
			contentComboBox.SelectedIndex = 0;
			contentLabel.Visible = contentComboBox.Visible = this.bChooseContent;
			// Automated translations are a choice of the export by originals only.
			autoCheckBox.Visible = !bUniqueIds;

			FormsTr.TranslateControl(this);
		}

		/// <summary>
		/// The formats offered: by originals vocabulary XML, Excel and binary; with unique ids the
		/// files the unique-id import takes (properties; developers also Excel).
		/// </summary>
		public static VocFiles[] Formats(bool bUniqueIds, bool bIsDeveloper)
		{
			if (!bUniqueIds)
				return new VocFiles[] { VocFiles.Voc, VocFiles.Excel, VocFiles.Bin };
			if (bIsDeveloper)
				return new VocFiles[] { VocFiles.Properties, VocFiles.Excel };
			return new VocFiles[] { VocFiles.Properties };
		}

		/// <summary>
		/// Exports <paramref name="aVocs"/> to <paramref name="aTargetDir"/>; returns the number of
		/// vocabularies (by originals) or files (unique ids) written. A content type other than
		/// "All" narrows the originals and the language-neutral vocabularies to that content and
		/// writes the unique-id files for 1033 and the configuration culture.
		/// </summary>
		public static int Export(AlfaModelSource aMS, AlfaVocCompilation anOriginals, AlfaVocabularyArray aVocs, bool bUniqueIds, VocFiles aFormat, string aTargetDir, bool bWithAutomated, string aContentType)
		{
			if (!bUniqueIds)
				return VocabularyUtils.Export(aMS, anOriginals, aVocs, aFormat, aTargetDir, bWithAutomated);

			if (string.IsNullOrEmpty(aContentType) || aContentType == ALL_CONTENT)
				return VocabularyUtils.ExportWithUniqueIds(aMS, anOriginals, aVocs, aFormat, aTargetDir, ALL_CONTENT);

			AlfaVocCompilation compilation;
			AlfaVocabularyArray exported = new AlfaVocabularyArray();
			if (aContentType == "Config")
				compilation = anOriginals.GetConfigCompilation();
			else if (aContentType == "Public")
				compilation = anOriginals.GetPublicCompilation();
			else
				compilation = anOriginals.GetStandardCompilation();
			for (int i = 0; i < aVocs.Count; i++)
			{
				AlfaVocabulary voc = aVocs[i];
				if (voc.Culture == AlfaMultiCultureManager.Invariant)
				{
					if (aContentType == "Config")
						voc = voc.GetConfigVocabulary();
					else if (aContentType == "Public")
						voc = voc.GetPublicVocabulary();
					else
						voc = voc.GetStandardVocabulary();
				}
				exported.Add(voc);
			}

			int result = VocabularyUtils.ExportWithUniqueIds(aMS, compilation, exported, aFormat, aTargetDir, aContentType, 1033);
			int configCulture = aMS.MultiCultureManager.DefaultCulture.ConfigCulture;
			if (configCulture != 1033)
				result += VocabularyUtils.ExportWithUniqueIds(aMS, compilation, exported, aFormat, aTargetDir, aContentType, configCulture);
			return result;
		}

		private void OnBrowse(object sender, EventArgs e)
		{
			using (AlfaFolderBrowser browser = new AlfaFolderBrowser())
			{
				if (browser.ShowDialog() == DialogResult.OK)
					folderTextBox.Text = browser.DirectoryPath;
			}
		}

		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				// Cancel or any other result closes without exporting.
				if (DialogResult != DialogResult.OK)
					return;

				string targetDir = folderTextBox.Text.Trim();
				if (targetDir.Length == 0 || !System.IO.Directory.Exists(targetDir))
					throw new Exception(Tr.Translate("Please select an existing target folder."));

				Cursor = Cursors.WaitCursor;
				string contentType = bChooseContent ? (string)contentComboBox.SelectedItem : ALL_CONTENT;
				int count = Export(ms, originals, vocs, bUniqueIds, (VocFiles)formatComboBox.SelectedItem, targetDir, autoCheckBox.Checked, contentType);
				Cursor = Cursors.Default;
				AlfaGui.ShowInfo(count.ToString() + " " + Tr.Translate("file(s) exported."));
			}
			catch (Exception ex)
			{
				// The dialog stays open so the user can correct the folder and retry.
				e.Cancel = true;
				Cursor = Cursors.Default;
				AlfaGui.ShowError(this, ex);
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

		private void InitializeComponent()
		{
			this.formatLabel = new System.Windows.Forms.Label();
			this.formatComboBox = new System.Windows.Forms.ComboBox();
			this.contentLabel = new System.Windows.Forms.Label();
			this.contentComboBox = new System.Windows.Forms.ComboBox();
			this.folderLabel = new System.Windows.Forms.Label();
			this.folderTextBox = new System.Windows.Forms.TextBox();
			this.browseBtn = new System.Windows.Forms.Button();
			this.autoCheckBox = new System.Windows.Forms.CheckBox();
			this.OkBtn = new System.Windows.Forms.Button();
			this.closeBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// formatLabel
			// 
			this.formatLabel.AutoSize = true;
			this.formatLabel.Location = new System.Drawing.Point(12, 15);
			this.formatLabel.Name = "formatLabel";
			this.formatLabel.Text = "Format";
			// 
			// formatComboBox
			// 
			this.formatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.formatComboBox.Location = new System.Drawing.Point(110, 12);
			this.formatComboBox.Name = "formatComboBox";
			this.formatComboBox.Size = new System.Drawing.Size(200, 21);
			this.formatComboBox.TabIndex = 0;
			// 
			// contentLabel
			// 
			this.contentLabel.AutoSize = true;
			this.contentLabel.Location = new System.Drawing.Point(12, 42);
			this.contentLabel.Name = "contentLabel";
			this.contentLabel.Text = "Content";
			// 
			// contentComboBox
			// 
			this.contentComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.contentComboBox.Location = new System.Drawing.Point(110, 39);
			this.contentComboBox.Name = "contentComboBox";
			this.contentComboBox.Size = new System.Drawing.Size(200, 21);
			this.contentComboBox.TabIndex = 1;
			// 
			// folderLabel
			// 
			this.folderLabel.AutoSize = true;
			this.folderLabel.Location = new System.Drawing.Point(12, 69);
			this.folderLabel.Name = "folderLabel";
			this.folderLabel.Text = "Target Folder";
			// 
			// folderTextBox
			// 
			this.folderTextBox.Location = new System.Drawing.Point(110, 66);
			this.folderTextBox.Name = "folderTextBox";
			this.folderTextBox.Size = new System.Drawing.Size(300, 20);
			this.folderTextBox.TabIndex = 2;
			// 
			// browseBtn
			// 
			this.browseBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.browseBtn.Location = new System.Drawing.Point(416, 64);
			this.browseBtn.Name = "browseBtn";
			this.browseBtn.Size = new System.Drawing.Size(30, 23);
			this.browseBtn.TabIndex = 3;
			this.browseBtn.Text = "...";
			this.browseBtn.Click += new System.EventHandler(this.OnBrowse);
			// 
			// autoCheckBox
			// 
			this.autoCheckBox.AutoSize = true;
			this.autoCheckBox.Location = new System.Drawing.Point(110, 95);
			this.autoCheckBox.Name = "autoCheckBox";
			this.autoCheckBox.TabIndex = 4;
			this.autoCheckBox.Text = "Export Automated Translations";
			// 
			// OkBtn
			// 
			this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.OkBtn.Location = new System.Drawing.Point(290, 128);
			this.OkBtn.Name = "OkBtn";
			this.OkBtn.Size = new System.Drawing.Size(75, 23);
			this.OkBtn.TabIndex = 5;
			this.OkBtn.Text = "OK";
			// 
			// closeBtn
			// 
			this.closeBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.closeBtn.Location = new System.Drawing.Point(371, 128);
			this.closeBtn.Name = "closeBtn";
			this.closeBtn.Size = new System.Drawing.Size(75, 23);
			this.closeBtn.TabIndex = 6;
			this.closeBtn.Text = "Cancel";
			// 
			// VocabularyExportDlg
			// 
			this.AcceptButton = this.OkBtn;
			this.CancelButton = this.closeBtn;
			this.ClientSize = new System.Drawing.Size(460, 163);
			this.Controls.Add(this.formatLabel);
			this.Controls.Add(this.formatComboBox);
			this.Controls.Add(this.contentLabel);
			this.Controls.Add(this.contentComboBox);
			this.Controls.Add(this.folderLabel);
			this.Controls.Add(this.folderTextBox);
			this.Controls.Add(this.browseBtn);
			this.Controls.Add(this.autoCheckBox);
			this.Controls.Add(this.OkBtn);
			this.Controls.Add(this.closeBtn);
			this.Name = "VocabularyExportDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Translation Export";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
