/*
 * A Windows Forms dialog that collects a target folder, an export format and a checked set of
 * source vocabularies, then hands them to VocabularyUtils.Export. The constructor fills the format
 * list and lists every vocabulary of the original compilation that has entries, all checked by
 * default. On Save, each checked name is looked up in the translated compilation and exported
 * together with the original compilation. The number of files created, or any error, is then shown
 * to the user.
 */
using System;
using System.Windows.Forms;

using Microsoft.Extensions.DependencyInjection;

using ZendeLin;
using AlfaCore;
using AlfaWin;
using PrideRen;
using BellaTra;



namespace AlfaDesign
{
	public class AlfaTranslationExportDlg : Form
	{
		private AlfaModelSource ms;
		/// <summary>
		/// The original compilation supplies the list of sources and is passed to Export as is; the
		/// translated one supplies the vocabularies that are written.
		/// </summary>
		private AlfaVocCompilation origCompl;
		private AlfaVocCompilation tranCompl;

		private System.ComponentModel.IContainer components;
		private Panel panel1;
		private Button closeBtn;
		private Button saveBtn;
		private Panel panel2;
		private Label label1;
		private Button chooseBtn;
		private TextBox trgDirTextBox;
		private CheckedListBox checkedListBox;
		private Label label2;
		private ComboBox exportType;
		private CheckBox includeAutoTrans;

		public AlfaTranslationExportDlg(AlfaModelSource aMS,
			AlfaVocCompilation origCompl, AlfaVocCompilation tranCompl)
		{

			InitializeComponent();
			ms = aMS;
			this.origCompl = origCompl;
			this.tranCompl = tranCompl;

			//init types
			exportType.Items.Add(VocFiles.Voc);
			exportType.Items.Add(VocFiles.Properties);
			exportType.SelectedIndex = 0;

			//init source items
			checkedListBox.Items.Clear();
			var srcArr = origCompl.GetAllVocabularies();
			for (int i = 0; i < srcArr.Count; i++)
			{
				var src = srcArr[i];
				// Vocabularies with a Count of zero are not listed, so they can never be chosen
				// for export.
				if (src.Count > 0)
				{
					checkedListBox.Items.Add(src.Source, true);
				}
			}

			FormsTr.TranslateControl(this);
		}
		
		//===========================================================

		private void OnChooseTargetFolder(object sender, EventArgs e)
		{
			try
			{
				FolderBrowserDialog dlg = new FolderBrowserDialog();
				dlg.Description = Tr.Translate("Select Output Folder for Export");
				DialogResult res = dlg.ShowDialog();
				dlg.Dispose(); //Free FolderBrowserDialog resources

				if (res != DialogResult.OK)
				{
					return;
				}
				trgDirTextBox.Text = dlg.SelectedPath;
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}

		}

		//===========================================================

		private void OnExport(object sender, EventArgs e)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				string dir = trgDirTextBox.Text;
				// Only an empty path is rejected here; the folder is not otherwise checked before
				// export.
				if (dir == "")
				{
					throw new Exception(
					   Tr.Translate("Please define target folder"));
				}
				VocFiles expType;
				// The combo holds VocFiles values, so their ToString names parse back to the same
				// enum value.
				if (!Enum.TryParse(exportType.SelectedItem.ToString(), out expType))
				{
					throw new Exception(
						Tr.Translate("Export format not defined"));
				}

				//create VocabularyArray
				AlfaVocabularyArray vocArr = new AlfaVocabularyArray();
				var checkItems = checkedListBox.CheckedItems;
				for (int i = 0; i < checkItems.Count; i++)
				{
					string name = (string)(checkItems[i]);
					AlfaVocabulary vocab = tranCompl.GetVocabulary(name);
					// A checked source with no translation yet is exported as an empty vocabulary
					// in the translation's culture, so every checked item adds one entry.
					if (vocab == null)
					{
						vocab = new AlfaVocabulary(tranCompl.Culture, name);
					}
					vocArr.Add(vocab);
				}

				bool includeAuto = includeAutoTrans.Checked;

				int files = VocabularyUtils.Export(ms, 
					origCompl, vocArr, expType, (string)dir, includeAuto);
				Cursor = Cursors.Default;

				AlfaGui.ShowInfo(
					string.Format(Tr.Translate("{0} file(s) created."), files));
			}
			catch (Exception ex)
			{
				// The cursor reset in the try block is skipped when an exception is thrown, so it
				// is repeated here.
				Cursor = Cursors.Default;
				AlfaGui.ShowError(this, ex);
			}

		}

		//===========================================================

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//===========================================================

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaTranslationExportDlg));
			this.panel1 = new Panel();
			this.closeBtn = new Button();
			this.saveBtn = new Button();
			this.panel2 = new Panel();
			this.label2 = new Label();
			this.exportType = new ComboBox();
			this.label1 = new Label();
			this.chooseBtn = new Button();
			this.trgDirTextBox = new TextBox();
			this.checkedListBox = new CheckedListBox();
			this.includeAutoTrans = new CheckBox();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.closeBtn);
			this.panel1.Controls.Add(this.saveBtn);
			this.panel1.Dock = DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 338);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(398, 44);
			this.panel1.TabIndex = 1;
			// 
			// closeBtn
			// 
			this.closeBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.closeBtn.DialogResult = DialogResult.OK;
			this.closeBtn.FlatStyle = FlatStyle.Flat;
			this.closeBtn.Location = new System.Drawing.Point(320, 9);
			this.closeBtn.Name = "closeBtn";
			this.closeBtn.Size = new System.Drawing.Size(75, 23);
			this.closeBtn.TabIndex = 1;
			this.closeBtn.Text = "Close";
			this.closeBtn.UseVisualStyleBackColor = true;
			// 
			// saveBtn
			// 
			this.saveBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.saveBtn.FlatStyle = FlatStyle.Flat;
			this.saveBtn.Location = new System.Drawing.Point(239, 9);
			this.saveBtn.Name = "saveBtn";
			this.saveBtn.Size = new System.Drawing.Size(75, 23);
			this.saveBtn.TabIndex = 0;
			this.saveBtn.Text = "Save";
			this.saveBtn.UseVisualStyleBackColor = true;
			this.saveBtn.Click += new EventHandler(this.OnExport);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.includeAutoTrans);
			this.panel2.Controls.Add(this.label2);
			this.panel2.Controls.Add(this.exportType);
			this.panel2.Controls.Add(this.label1);
			this.panel2.Controls.Add(this.chooseBtn);
			this.panel2.Controls.Add(this.trgDirTextBox);
			this.panel2.Dock = DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(398, 110);
			this.panel2.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Export Type";
			// 
			// exportType
			// 
			this.exportType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.exportType.FormattingEnabled = true;
			this.exportType.Location = new System.Drawing.Point(6, 80);
			this.exportType.Name = "exportType";
			this.exportType.Size = new System.Drawing.Size(153, 21);
			this.exportType.TabIndex = 3;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(70, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Target Folder";
			// 
			// chooseBtn
			// 
			this.chooseBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.chooseBtn.Location = new System.Drawing.Point(360, 31);
			this.chooseBtn.Name = "chooseBtn";
			this.chooseBtn.Size = new System.Drawing.Size(26, 23);
			this.chooseBtn.TabIndex = 1;
			this.chooseBtn.Text = "...";
			this.chooseBtn.UseVisualStyleBackColor = true;
			this.chooseBtn.Click += new EventHandler(this.OnChooseTargetFolder);
			// 
			// trgDirTextBox
			// 
			this.trgDirTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.trgDirTextBox.Location = new System.Drawing.Point(6, 31);
			this.trgDirTextBox.Name = "trgDirTextBox";
			this.trgDirTextBox.Size = new System.Drawing.Size(348, 20);
			this.trgDirTextBox.TabIndex = 0;
			// 
			// checkedListBox
			// 
			this.checkedListBox.Dock = DockStyle.Fill;
			this.checkedListBox.FormattingEnabled = true;
			this.checkedListBox.Location = new System.Drawing.Point(0, 110);
			this.checkedListBox.Name = "checkedListBox";
			this.checkedListBox.Size = new System.Drawing.Size(398, 228);
			this.checkedListBox.TabIndex = 3;
			// 
			// includeAutoTrans
			// 
			this.includeAutoTrans.AutoSize = true;
			this.includeAutoTrans.Location = new System.Drawing.Point(221, 82);
			this.includeAutoTrans.Name = "includeAutoTrans";
			this.includeAutoTrans.Size = new System.Drawing.Size(165, 17);
			this.includeAutoTrans.TabIndex = 7;
			this.includeAutoTrans.Text = "Include automated translations";
			this.includeAutoTrans.UseVisualStyleBackColor = true;
			// 
			// TorlafenTranslationExportDlg
			// 
			this.AcceptButton = this.saveBtn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(398, 382);
			this.Controls.Add(this.checkedListBox);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.Name = "AlfaTranslationExportDlg";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Translation Export";
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);
		}

		//===========================================================
	}
}
