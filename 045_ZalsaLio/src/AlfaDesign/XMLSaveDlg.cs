/*
 * Shows a form that collects a target path and a set of content options, then saves the current
 * model source's meta-model as XML when the form closes with any result other than Cancel. The
 * constructor picks single-file or folder mode and fills in a default path under the application's
 * base directory, and the "..." button lets the user replace it. On closing, the checkbox states
 * are copied into an AlfaMetaModelInfo that is passed with the path to
 * AlfaMMDesignManager.SaveMMStandard. If the save throws, the close is cancelled so the user can
 * retry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using System.IO;
using ZendeLin;
using BellaTra;

namespace AlfaDesign
{
    public class XMLSaveDlg : Form
    {
        /// <summary>
        /// Chooses a standard export (default name suffix "_FullMM", type Standard or
        /// StandardAndConfig, diagrams included) or a config-only export (suffix "_Config", type
        /// Config).
        /// </summary>
        private bool bStandard;

        /// <summary>
        /// When true, the text box holds a folder and the save uses FileModes.MultipleByTree;
        /// otherwise it holds a single XML file path.
        /// </summary>
        private bool bMultipleFiles;

        private System.ComponentModel.IContainer components = null;
        private Panel panel1;
        private Button button1;
        private Button button2;
        private CheckBox cbxSaveWorkflows;
        private CheckBox cbxSaveReports;
        private CheckBox cbxSaveMMConfig;
        private Label labelFile;
        private Button btnSelectUpdatefile;
        private TextBox textBoxUpdateFile;
        private CheckBox cbxSavePublications;
        private CheckBox cbxSaveEvents;
        private CheckBox cbxSaveDbViews;
        private CheckBox cbxDataWorkbenches;

        //-----------------------------------------------------------------------
        public XMLSaveDlg(bool bStandard, bool bMultipleFiles = false)
        {
            InitializeComponent();
            this.bStandard = bStandard;
            this.bMultipleFiles = bMultipleFiles;
            // The designer creates this checkbox disabled; it is enabled here so the user can
            // untick it.
            cbxSaveMMConfig.Checked = true;
            cbxSaveMMConfig.Enabled = true;
            if (bMultipleFiles)
            {
                labelFile.Text = Tr.Translate("Select target path");
                textBoxUpdateFile.Text = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                // The default file name starts from the base directory joined with the model alias
                // name; the suffix and the "xml" extension are passed to
                // Utils.CreateFileNameWithTime.
                string sPathFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AlfaRunTimeEnv.ModelSource.Alias.Name);
                if (bStandard)
                {
                    textBoxUpdateFile.Text = Utils.CreateFileNameWithTime(sPathFile + "_FullMM","xml");
                }
                else
                {
                    textBoxUpdateFile.Text = Utils.CreateFileNameWithTime(sPathFile + "_Config", "xml");
                }
            }
        }

        //-----------------------------------------------------------------------
        private void OnSelectFile(object sender, System.EventArgs e)
        {
            try
            {
                if (bMultipleFiles)
                {
                    FolderBrowserDialog dlg = new FolderBrowserDialog();
                    dlg.ShowNewFolderButton = true;
                    // The dialog result is not checked: any non-blank SelectedPath replaces the
                    // text box, and a blank one leaves the current path.
                    dlg.ShowDialog(this);
                    dlg.Dispose();
                    if (!string.IsNullOrWhiteSpace(dlg.SelectedPath))
                    {
                        textBoxUpdateFile.Text = dlg.SelectedPath;
                    }
                }
                else
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Filter = Tr.Translate(@"XML Files") + " (*.xml)|*.xml";
                    dlg.RestoreDirectory = true;
                    DialogResult dr = dlg.ShowDialog(this);
                    dlg.Dispose();
                    // Only OK replaces the path, so cancelling the picker keeps the previous text.
                    if (dr == DialogResult.OK)
                    {
                        textBoxUpdateFile.Text = dlg.FileName;
                    }
                }
            }
            catch (Exception E)
            {
                AlfaGui.ShowError(this, E);
            }
        }

        //-----------------------------------------------------------------------
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // The Cancel button sets DialogResult.Cancel, so nothing is saved; any other result,
            // including OK from Save, continues to the export.
            if (DialogResult == DialogResult.Cancel)
            {
                return;
            }
            try
            {               
                // Env options, cultures, class and presentation models, vocabularies and icons are
                // always included, and ADIF schemes never are; diagrams are reset here and turned
                // on only for standard exports.
                AlfaMetaModelInfo mm = new AlfaMetaModelInfo();
                mm.ContainsEnvOptions = true;
                mm.ContainsMultiCultures = true;
                mm.ContainsClassModel = true;
                mm.ContainsPresentationModel = true;
                mm.ContainsReports = cbxSaveReports.Checked;
                mm.ContainsPublications = cbxSavePublications.Checked;
                mm.ContainsWorkflows = cbxSaveWorkflows.Checked;
                mm.ContainsEventTemplates = cbxSaveEvents.Checked;
                mm.ContainsDataWorkbenches = cbxDataWorkbenches.Checked;
                mm.ContainsDbExtensions = cbxSaveDbViews.Checked;
                mm.ContainsVocabularies = true;
                mm.ContainsIcons = true;
                mm.ContainsADIFSchemes = false;
                mm.ContainsDiagrams = false;
                mm.FileMode = bMultipleFiles ? AlfaMetaModelInfo.FileModes.MultipleByTree : AlfaMetaModelInfo.FileModes.Single;
                if (bStandard)
                {
                    // A ticked configuration box gives type Standard and an unticked one gives
                    // StandardAndConfig; in config-only mode the box has no effect.
                    if (cbxSaveMMConfig.Checked)
                    {
                        mm.Type = AlfaMetaModelInfo.Types.Standard;
                    }
                    else
                    {
                        mm.Type = AlfaMetaModelInfo.Types.StandardAndConfig;
                    }
					mm.ContainsDiagrams = true;
                }
                else
                {
                    mm.Type = AlfaMetaModelInfo.Types.Config;
                }
                
                Cursor = Cursors.WaitCursor;
                string sFile = textBoxUpdateFile.Text;
                // The text box value is passed unchanged and is read as a file or a folder
                // according to FileMode.
                AlfaMMDesignManager.SaveMMStandard(AlfaRunTimeEnv.ModelSource, sFile, mm);              
                Cursor = Cursors.Default;
            }
            catch(Exception E)
            {
                Cursor = Cursors.Default;
                // Cancelling the close keeps the dialog open after a failed save, so the path or
                // options can be changed and Save pressed again.
                e.Cancel = true;
                AlfaGui.ShowError(this, E);
            }
        }

        //-----------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //-----------------------------------------------------------------------
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.button2 = new Button();
            this.button1 = new Button();
            this.cbxSaveWorkflows = new CheckBox();
            this.cbxSaveReports = new CheckBox();
            this.cbxSaveMMConfig = new CheckBox();
            this.labelFile = new Label();
            this.btnSelectUpdatefile = new Button();
            this.textBoxUpdateFile = new TextBox();
            this.cbxSavePublications = new CheckBox();
            this.cbxSaveEvents = new CheckBox();
            this.cbxSaveDbViews = new CheckBox();
            this.cbxDataWorkbenches = new CheckBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 285);
            this.panel1.Margin = new Padding(4, 3, 4, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(593, 53);
            this.panel1.TabIndex = 1;
            // 
            // button2
            // 
            this.button2.DialogResult = DialogResult.OK;
            this.button2.Location = new Point(397, 13);
            this.button2.Margin = new Padding(4, 3, 4, 3);
            this.button2.Name = "button2";
            this.button2.Size = new Size(88, 27);
            this.button2.TabIndex = 1;
            this.button2.Text = "Save";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new Point(491, 13);
            this.button1.Margin = new Padding(4, 3, 4, 3);
            this.button1.Name = "button1";
            this.button1.Size = new Size(88, 27);
            this.button1.TabIndex = 0;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // cbxSaveWorkflows
            // 
            this.cbxSaveWorkflows.AutoSize = true;
            this.cbxSaveWorkflows.Checked = true;
            this.cbxSaveWorkflows.CheckState = CheckState.Checked;
            this.cbxSaveWorkflows.Location = new Point(27, 163);
            this.cbxSaveWorkflows.Margin = new Padding(4, 3, 4, 3);
            this.cbxSaveWorkflows.Name = "cbxSaveWorkflows";
            this.cbxSaveWorkflows.Size = new Size(177, 19);
            this.cbxSaveWorkflows.TabIndex = 41;
            this.cbxSaveWorkflows.Text = "Save All Workflow Templates";
            this.cbxSaveWorkflows.UseVisualStyleBackColor = true;
            // 
            // cbxSaveReports
            // 
            this.cbxSaveReports.AutoSize = true;
            this.cbxSaveReports.Checked = true;
            this.cbxSaveReports.CheckState = CheckState.Checked;
            this.cbxSaveReports.Location = new Point(27, 126);
            this.cbxSaveReports.Margin = new Padding(4, 3, 4, 3);
            this.cbxSaveReports.Name = "cbxSaveReports";
            this.cbxSaveReports.Size = new Size(110, 19);
            this.cbxSaveReports.TabIndex = 40;
            this.cbxSaveReports.Text = "Save All Reports";
            this.cbxSaveReports.UseVisualStyleBackColor = true;
            // 
            // cbxSaveMMConfig
            // 
            this.cbxSaveMMConfig.AutoSize = true;
            this.cbxSaveMMConfig.Checked = true;
            this.cbxSaveMMConfig.CheckState = CheckState.Checked;
            this.cbxSaveMMConfig.Enabled = false;
            this.cbxSaveMMConfig.Location = new Point(27, 87);
            this.cbxSaveMMConfig.Margin = new Padding(4, 3, 4, 3);
            this.cbxSaveMMConfig.Name = "cbxSaveMMConfig";
            this.cbxSaveMMConfig.Size = new Size(416, 19);
            this.cbxSaveMMConfig.TabIndex = 38;
            this.cbxSaveMMConfig.Text = "Save Entire Configuration (for example, public classes, view schemes, etc.)";
            this.cbxSaveMMConfig.UseVisualStyleBackColor = true;
            // 
            // labelFile
            // 
            this.labelFile.AutoSize = true;
            this.labelFile.Location = new Point(23, 22);
            this.labelFile.Margin = new Padding(4, 0, 4, 0);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new Size(59, 15);
            this.labelFile.TabIndex = 37;
            this.labelFile.Text = "Select File";
            // 
            // btnSelectUpdatefile
            // 
            this.btnSelectUpdatefile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSelectUpdatefile.Location = new Point(548, 38);
            this.btnSelectUpdatefile.Margin = new Padding(4, 3, 4, 3);
            this.btnSelectUpdatefile.Name = "btnSelectUpdatefile";
            this.btnSelectUpdatefile.Size = new Size(30, 27);
            this.btnSelectUpdatefile.TabIndex = 36;
            this.btnSelectUpdatefile.Text = "...";
            this.btnSelectUpdatefile.UseVisualStyleBackColor = true;
            this.btnSelectUpdatefile.Click += new EventHandler(this.OnSelectFile);
            // 
            // textBoxUpdateFile
            // 
            this.textBoxUpdateFile.Location = new Point(27, 40);
            this.textBoxUpdateFile.Margin = new Padding(4, 3, 4, 3);
            this.textBoxUpdateFile.Name = "textBoxUpdateFile";
            this.textBoxUpdateFile.Size = new Size(515, 23);
            this.textBoxUpdateFile.TabIndex = 35;
            // 
            // cbxSavePublications
            // 
            this.cbxSavePublications.AutoSize = true;
            this.cbxSavePublications.Checked = true;
            this.cbxSavePublications.CheckState = CheckState.Checked;
            this.cbxSavePublications.Location = new Point(260, 126);
            this.cbxSavePublications.Margin = new Padding(4, 3, 4, 3);
            this.cbxSavePublications.Name = "cbxSavePublications";
            this.cbxSavePublications.Size = new Size(135, 19);
            this.cbxSavePublications.TabIndex = 42;
            this.cbxSavePublications.Text = "Save All Publications";
            this.cbxSavePublications.UseVisualStyleBackColor = true;
            // 
            // cbxSaveEvents
            // 
            this.cbxSaveEvents.AutoSize = true;
            this.cbxSaveEvents.Checked = true;
            this.cbxSaveEvents.CheckState = CheckState.Checked;
            this.cbxSaveEvents.Location = new Point(260, 163);
            this.cbxSaveEvents.Margin = new Padding(4, 3, 4, 3);
            this.cbxSaveEvents.Name = "cbxSaveEvents";
            this.cbxSaveEvents.Size = new Size(155, 19);
            this.cbxSaveEvents.TabIndex = 43;
            this.cbxSaveEvents.Text = "Save All Event Templates";
            this.cbxSaveEvents.UseVisualStyleBackColor = true;
            // 
            // cbxSaveDbViews
            // 
            this.cbxSaveDbViews.AutoSize = true;
            this.cbxSaveDbViews.Checked = true;
            this.cbxSaveDbViews.CheckState = CheckState.Checked;
            this.cbxSaveDbViews.Location = new Point(27, 202);
            this.cbxSaveDbViews.Margin = new Padding(4, 3, 4, 3);
            this.cbxSaveDbViews.Name = "cbxSaveDbViews";
            this.cbxSaveDbViews.Size = new Size(151, 19);
            this.cbxSaveDbViews.TabIndex = 44;
            this.cbxSaveDbViews.Text = "Save All Database Views";
            this.cbxSaveDbViews.UseVisualStyleBackColor = true;
            // 
            // cbxDataWorkbenches
            // 
            this.cbxDataWorkbenches.AutoSize = true;
            this.cbxDataWorkbenches.Checked = true;
            this.cbxDataWorkbenches.CheckState = CheckState.Checked;
            this.cbxDataWorkbenches.Location = new Point(260, 202);
            this.cbxDataWorkbenches.Margin = new Padding(4, 3, 4, 3);
            this.cbxDataWorkbenches.Name = "cbxDataWorkbenches";
            this.cbxDataWorkbenches.Size = new Size(169, 19);
            this.cbxDataWorkbenches.TabIndex = 45;
            this.cbxDataWorkbenches.Text = "Save All Data Workbenches";
            this.cbxDataWorkbenches.UseVisualStyleBackColor = true;
            // 
            // XMLSaveDlg
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Gainsboro;
            this.ClientSize = new Size(593, 338);
            this.Controls.Add(this.cbxDataWorkbenches);
            this.Controls.Add(this.cbxSaveDbViews);
            this.Controls.Add(this.cbxSaveEvents);
            this.Controls.Add(this.cbxSavePublications);
            this.Controls.Add(this.cbxSaveWorkflows);
            this.Controls.Add(this.cbxSaveReports);
            this.Controls.Add(this.cbxSaveMMConfig);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.btnSelectUpdatefile);
            this.Controls.Add(this.textBoxUpdateFile);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Margin = new Padding(4, 3, 4, 3);
            this.Name = "XMLSaveDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Save Meta-Model";
            this.FormClosing += new FormClosingEventHandler(this.OnClosing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
