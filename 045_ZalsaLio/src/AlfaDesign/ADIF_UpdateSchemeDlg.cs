/*
 * A form for editing an XML update scheme in an XML text box that checks it against an XSD read
 * from an embedded AlfaCore resource when the form loads. Editing the text raises OnXmlChanged,
 * which sets bChanged and enables Save. New, Open and closing the form ask whether to save while
 * bChanged is set, and answering Yes calls CmSave. CmSave writes to fileName, and CmSaveAs or
 * CmOpen point fileName at the chosen file and show it as the window title.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AlfaCore;
using BellaTra;
using BellaTra.SpecialControls;
using System.IO;

namespace AlfaDesign
{
	public partial class ADIF_UpdateSchemeDlg : System.Windows.Forms.Form
	{
		private AlfaCore.AlfaModelSource ms;
		/// <summary>
		/// Set by every text change and cleared only by a successful open or write; miSave.Enabled
		/// follows it.
		/// </summary>
		private bool bChanged = false;
		private string content = "";
		private string xsd = "";
		/// <summary>
		/// Target of Save and the window title; until Open or Save As replaces it, Save writes this
		/// relative name under the process's current directory.
		/// </summary>
		private string fileName = "NewFile.xls";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private BellaTra.SpecialControls.AlfaXMLTextBox textBox;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem miNew;
		private System.Windows.Forms.ToolStripMenuItem miOpen;
		private System.Windows.Forms.ToolStripMenuItem miSave;
		private System.Windows.Forms.ToolStripMenuItem miSaveAs;
		private System.Windows.Forms.Button btnTest;

		public ADIF_UpdateSchemeDlg(AlfaCore.AlfaModelSource aMS)
		{
			#region Windows Form Designer generated code
			InitializeComponent();
			#endregion

			ms = aMS;
		}

		#region ADescriptorable props
		/// <summary>
		/// Snapshot of the editor text taken on load, New, Open and closing; setting it does not
		/// update the text box.
		/// </summary>
		public string Content
		{
			get { return this.content; }
			set { this.content = value; }
		}
		public string Xsd
		{
			get { return this.xsd; }
			set { this.xsd = value; }
		}
		/// <summary>
		/// One switch drives both error display and line numbers, while the getter reads only
		/// ShowErrors.
		/// </summary>
		public bool ShowErrors
		{
			get { return textBox.ShowErrors; }
			set 
			{ 
				textBox.ShowErrors = value; 
				textBox.ShowLineNumber = value; 
			}
		}
		#endregion

		#region form event handlers
		private void OnLoad(object sender, System.EventArgs e)
		{
			Cursor oldCur = Cursor.Current;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				AlfaCore.AlfaClass ac = new AlfaCore.AlfaClass();
				// Schema resource comes from the assembly that holds AlfaClass, so that instance
				// serves only to reach the assembly.
				xsd = AlfaCore.AlfaEmbeddedResources.GetEmbeddedResourceAsText(
					ac.GetType().Assembly,
					"AlfaCore.CommonResources.xsd.ADIF_Update_Scheme.xsd");

				AlfaCore.ADIF_UpdateScheme us = AlfaCore.ADIF_UpdateScheme.CreateEmptyScheme();
				content = us.GetXml();
        				
				textBox.ShowErrors = true;
				textBox.ShowLineNumber = true;

				textBox.Xsd = this.xsd;
				textBox.Text = this.content;
				this.Text = this.fileName;

				// Assigning textBox.Text fires OnXmlChanged, so the flag and the Save item are
				// reset only after the text is in place.
				bChanged = false;
				miSave.Enabled = false;
			}
			finally
			{
				Cursor.Current = oldCur;
			}
		}

		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Capture the text before any prompt so Content holds the last edit even if closing is
			// cancelled.
			content = textBox.Text;

			// если документ изменен, то задать варианты: сохранить/не сохранять/отмена
			if(bChanged)
			{
				DialogResult res = BellaTra.AlfaGui.ShowWarningYesNoCancel(
					Tr.Translate("Document has been changed. Would you like to save changes?"));
				if(res == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}

				if(res == DialogResult.Yes)
				{
					CmSave(sender, e);
					// CmSave clears bChanged only when the write succeeds, so a flag still set
					// means it failed and the form stays open to keep the edits.
					if(bChanged)
						e.Cancel = true;
				}
			}
		}

		private void OnXmlChanged(object sender, System.EventArgs args)
		{
			bChanged = true;
			miSave.Enabled = true;
		}
		#endregion

		#region context menu handlers
		private void CmNew(object sender, System.EventArgs e)
		{
			// если документ изменен, то задать варианты: сохранить/не сохранять/отмена
			if(bChanged)
			{
				DialogResult res = BellaTra.AlfaGui.ShowWarningYesNoCancel(
					Tr.Translate("Document has been changed. Would you like to save changes?"));
				if(res == DialogResult.Cancel)
					return;

				if(res == DialogResult.Yes)
					CmSave(sender, e);
			}

			AlfaCore.ADIF_UpdateScheme us = AlfaCore.ADIF_UpdateScheme.CreateEmptyScheme();
			content = us.GetXml();
			textBox.Text = content;
			// A fresh empty scheme counts as unsaved, so Save stays enabled and the closing prompt
			// offers to write it.
			bChanged = true;
			miSave.Enabled = true;
		}
		private void CmOpen(object sender, System.EventArgs e)
		{
			// если документ изменен, то задать варианты: сохранить/не сохранять/отмена
			if(bChanged)
			{
				DialogResult res = BellaTra.AlfaGui.ShowWarningYesNoCancel(
					Tr.Translate("Document has been changed. Would you like to save changes?"));
				if(res == DialogResult.Cancel)
					return;

				if(res == DialogResult.Yes)
					CmSave(sender, e);
			}
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "xml files (*.xml)|*.xml";
			dlg.RestoreDirectory = true;
			DialogResult res2 = dlg.ShowDialog();
			dlg.Dispose();
			if(res2!=DialogResult.OK)
				return;
			bChanged = false;
			miSave.Enabled = false;
			miSaveAs.Enabled = true;

			FileInfo f = new FileInfo(dlg.FileName);
			StreamReader sr = null;
			try
			{
				sr = f.OpenText();
				content = sr.ReadToEnd();
				textBox.Text = content;
				fileName = dlg.FileName;
				this.Text = fileName;
				// The Text assignment above fired OnXmlChanged, so the flag and Save item are
				// cleared again here.
				miSave.Enabled = false;
				bChanged = false;
			}
			catch(Exception ex)
			{
				BellaTra.AlfaGui.ShowError(ex.Message);
			}
			finally
			{
				if(sr!=null)
					sr.Close();
			}
		}
		/// <summary>
		/// CreateText creates or truncates fileName; on an exception the error is shown and
		/// bChanged stays set, which the closing handler relies on.
		/// </summary>
		private void CmSave(object sender, System.EventArgs e)
		{
			FileInfo f	= new FileInfo(fileName);

			StreamWriter sw = null;
			try
			{
				sw = f.CreateText();
				sw.Write(textBox.Text);
				sw.Flush();
				bChanged = false;
				miSave.Enabled = false;
			}
			catch(Exception ex)
			{
				BellaTra.AlfaGui.ShowError(ex.Message);
			}
			finally
			{
				if(sw!=null)
					sw.Close();
			}
		}

		/// <summary>
		/// fileName and the title switch to the new path only after the write succeeds; a cancelled
		/// dialog or failed write leaves both unchanged.
		/// </summary>
		private void CmSaveAs(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "xml files (*.xml)|*.xml";
			dlg.OverwritePrompt = true;
			dlg.RestoreDirectory = true;
			DialogResult res2 = dlg.ShowDialog();
			dlg.Dispose();
			if(res2!=DialogResult.OK)
				return;

			FileInfo f	= new FileInfo(dlg.FileName);
			StreamWriter sw = null;
			try
			{
				sw = f.CreateText();
				sw.Write(textBox.Text);
				sw.Flush();
				fileName = dlg.FileName;
				this.Text = fileName;
				bChanged = false;
				miSave.Enabled = false;
			}
			catch(Exception ex)
			{
				BellaTra.AlfaGui.ShowError(ex.Message);
			}
			finally
			{
				if(sw!=null)
					sw.Close();
			}
		}
		#endregion


		#region Clean up any resources being used.

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADIF_UpdateSchemeDlg));
			panel1 = new System.Windows.Forms.Panel();
			btnTest = new System.Windows.Forms.Button();
			menuStrip1 = new System.Windows.Forms.MenuStrip();
			fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			miNew = new System.Windows.Forms.ToolStripMenuItem();
			miOpen = new System.Windows.Forms.ToolStripMenuItem();
			miSave = new System.Windows.Forms.ToolStripMenuItem();
			miSaveAs = new System.Windows.Forms.ToolStripMenuItem();
			panel2 = new System.Windows.Forms.Panel();
			textBox = new AlfaXMLTextBox();
			panel1.SuspendLayout();
			menuStrip1.SuspendLayout();
			panel2.SuspendLayout();
			SuspendLayout();
			// 
			// panel1
			// 
			panel1.BackColor = System.Drawing.SystemColors.ActiveCaption;
			panel1.Controls.Add(btnTest);
			panel1.Controls.Add(menuStrip1);
			panel1.Dock = System.Windows.Forms.DockStyle.Top;
			panel1.Location = new System.Drawing.Point(0, 0);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(1004, 56);
			panel1.TabIndex = 0;
			// 
			// btnTest
			// 
			btnTest.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			btnTest.Location = new System.Drawing.Point(917, 30);
			btnTest.Name = "btnTest";
			btnTest.Size = new System.Drawing.Size(75, 23);
			btnTest.TabIndex = 2;
			btnTest.Text = "Test";
			btnTest.UseVisualStyleBackColor = true;
			btnTest.Click += OnClickTest;
			// 
			// menuStrip1
			// 
			menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { fileToolStripMenuItem });
			menuStrip1.Location = new System.Drawing.Point(0, 0);
			menuStrip1.Name = "menuStrip1";
			menuStrip1.Size = new System.Drawing.Size(1004, 24);
			menuStrip1.TabIndex = 0;
			menuStrip1.Text = "";
			// 
			// fileToolStripMenuItem
			// 
			fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { miNew, miOpen, miSave, miSaveAs });
			fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			fileToolStripMenuItem.Text = "File";
			// 
			// miNew
			// 
			miNew.Name = "miNew";
			miNew.Size = new System.Drawing.Size(123, 22);
			miNew.Text = "New";
			miNew.Click += CmNew;
			// 
			// miOpen
			// 
			miOpen.Name = "miOpen";
			miOpen.Size = new System.Drawing.Size(123, 22);
			miOpen.Text = "Open...";
			miOpen.Click += CmOpen;
			// 
			// miSave
			// 
			miSave.Name = "miSave";
			miSave.Size = new System.Drawing.Size(123, 22);
			miSave.Text = "Save";
			miSave.Click += CmSave;
			// 
			// miSaveAs
			// 
			miSaveAs.Name = "miSaveAs";
			miSaveAs.Size = new System.Drawing.Size(123, 22);
			miSaveAs.Text = "Save As...";
			miSaveAs.Click += CmSaveAs;
			// 
			// panel2
			// 
			panel2.BackColor = System.Drawing.SystemColors.Info;
			panel2.Controls.Add(textBox);
			panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			panel2.Location = new System.Drawing.Point(0, 56);
			panel2.Name = "panel2";
			panel2.Size = new System.Drawing.Size(1004, 626);
			panel2.TabIndex = 1;
			// 
			// textBox
			// 
			textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			textBox.Location = new System.Drawing.Point(0, 0);
			textBox.Name = "textBox";
			textBox.ShowErrors = false;
			textBox.ShowLineNumber = true;
			textBox.Size = new System.Drawing.Size(1004, 626);
			textBox.TabIndex = 0;
			textBox.Xsd = "";
			textBox.TextChanged += OnXmlChanged;
			// 
			// ADIF_UpdateSchemeDlg
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(1004, 682);
			Controls.Add(panel2);
			Controls.Add(panel1);
			Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			MainMenuStrip = menuStrip1;
			Name = "ADIF_UpdateSchemeDlg";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "ADIF Update Scheme";
			FormClosing += OnFormClosing;
			Load += OnLoad;
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			menuStrip1.ResumeLayout(false);
			menuStrip1.PerformLayout();
			panel2.ResumeLayout(false);
			ResumeLayout(false);
		}
		#endregion
	}
}
