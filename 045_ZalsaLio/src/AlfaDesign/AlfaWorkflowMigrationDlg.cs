/*
 * Dialog that maps each step of a source workflow template onto a step of a target template picked
 * from a list, then either stores that mapping on the source template or runs the migration. The
 * grid edits ds, whose Source column lists the source steps and whose Target column
 * OnTargetSelected fills. dsBkp and updateInfoBkp get the same values once during construction and
 * are the baseline that DlgChanged compares against. Execute writes the mapping, saves and calls
 * UpdateTemplate; OK writes it back in OnClosing only if something differs from the baseline;
 * Cancel writes nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;
using BellaTra;
using AlfaCore;
using AlfaDesign;

namespace AlfaDesign
{
    public class AlfaWorkflowMigrationDlg : Form
    {
        private AlfaModelSource ms;

        private AlfaGrid grid;

        /// <summary>
        /// Rows shown and edited in the grid: column 0 holds a source step name, column 1 the
        /// chosen target step name or NONE.
        /// </summary>
        private AlfaDataSet ds;
        /// <summary>
        /// Snapshot of ds as first filled in the constructor; later target changes never touch it.
        /// </summary>
        private AlfaDataSet dsBkp;

        private AlfaWorkflowTemplate source;
        private AlfaWorkflowTemplateArray targets;

        /// <summary>
        /// Working mapping; it reaches source.UpdateInfo only through ActualizeUpdateInfo.
        /// </summary>
        private AlfaWorkflowTemplateUpdateInfo updateInfo;
        /// <summary>
        /// Baseline whose TargetTemplate DlgChanged compares with the current combo selection.
        /// </summary>
        private AlfaWorkflowTemplateUpdateInfo updateInfoBkp;

        /// <summary>
        /// Marker put in a Target cell when a source step has no counterpart; rows holding it are
        /// left out of the StepMap.
        /// </summary>
        private const string NONE = "<NONE>";

        /// <summary>
        /// Set once Execute has saved, so OnClosing does not write the mapping a second time.
        /// </summary>
        private bool bMigrated = false;

        /// <summary>
        /// False while the constructor runs; OnTargetSelected uses it to fill the backup only
        /// during construction.
        /// </summary>
        private bool bInitialized = false;

        private IContainer components = null;
        private Panel panel1;
        private Button btnCancel;
        private Button btnSave;
        private Button btnExecute;
        private Panel panel2;
        private Label label1;
        private ComboBox trgComboBox;
        private TextBox srcTextBox;
        private Label label2;
        private Panel gridPanel;

        public AlfaWorkflowMigrationDlg(AlfaModelSource aMS, AlfaWorkflowTemplate aSource, AlfaWorkflowTemplateArray aTargets)
        {
            InitializeComponent();

            grid = new AlfaGrid();
            grid.Dock = DockStyle.Fill;
            gridPanel.Controls.Add(grid);

            this.ms = aMS;

            this.source = aSource;
            this.srcTextBox.Text = source.Name;

            // Column 0 is Source and column 1 is Target; OnTargetSelected works by index and
            // ActualizeUpdateInfo and DlgChanged by name, so both must stay in step.
            this.ds = new AlfaDataSet("", "");
            this.ds.AddColumn("Source", AlfaValueType.String, false);
            this.ds.AddColumn("Target", AlfaValueType.String, false);

            this.ds.Info = new AlfaDataSetInfo();
            this.ds.Info.CreateColInfo(Tr.Translate("Source"), 0);
            this.ds.Info.CreateColInfo(Tr.Translate("Target"), 1);

            for (int i = 0; i < source.StepTemplates.Count; i++)
            {
                AlfaWorkflowStepTemplate t = source.StepTemplates[i];
                AlfaDataSetRow row =  ds.AddEmptyRow();

                row.Values[0].Set(t.Name);
            }

            grid.SetDataSet(ds);

            // Built exactly like ds so DlgChanged can compare the two row by row.
            this.dsBkp = new AlfaDataSet("", "");
            this.dsBkp.AddColumn("Source", AlfaValueType.String, false);
            this.dsBkp.AddColumn("Target", AlfaValueType.String, false);

            this.dsBkp.Info = new AlfaDataSetInfo();
            this.dsBkp.Info.CreateColInfo(Tr.Translate("Source"), 0);
            this.dsBkp.Info.CreateColInfo(Tr.Translate("Target"), 1);

            for (int i = 0; i < source.StepTemplates.Count; i++)
            {
                AlfaWorkflowStepTemplate t = source.StepTemplates[i];
                AlfaDataSetRow row = dsBkp.AddEmptyRow();

                row.Values[0].Set(t.Name);
            }

            AlfaResizeableForm.ForceResize(this);

            this.targets = aTargets;

            for (int i = 0; i < targets.Count; i++)
            {
                this.trgComboBox.Items.Add(targets[i].Name);
            }

            this.updateInfo = new AlfaWorkflowTemplateUpdateInfo();
            this.updateInfo.SourceTemplate = aSource.Name;

            this.updateInfoBkp = new AlfaWorkflowTemplateUpdateInfo();
            this.updateInfoBkp.SourceTemplate = aSource.Name;

            // A stored mapping preselects its target template; if that name is not in the list,
            // the first target is taken instead. Each change of SelectedIndex raises
            // OnTargetSelected, which fills the Target column while bInitialized is still false.
            if (aSource.UpdateInfo != null)
            {
               XmlSerializableUtils.Copy(source.UpdateInfo, AlfaWorkflowTemplateUpdateInfo.XMLTAG, this.updateInfo);
               XmlSerializableUtils.Copy(source.UpdateInfo, AlfaWorkflowTemplateUpdateInfo.XMLTAG, this.updateInfoBkp);

               if (trgComboBox.Items.Count > 0)
               {
                   this.trgComboBox.SelectedItem = updateInfo.TargetTemplate;
                   if (this.trgComboBox.SelectedIndex < 0)
                   {
                       this.trgComboBox.SelectedIndex = 0;
                   }
               }
            }
            else
            {
                // Without an earlier mapping the first target is selected; with an empty list
                // nothing is selected and the Target column stays empty.
                if (trgComboBox.Items.Count > 0)
                {
                    this.trgComboBox.SelectedIndex = 0;
                }
            }

            FormsTr.TranslateControl(this);
            
            // From here on, target changes no longer update the backup.
            this.bInitialized = true;
        }

        /// <summary>
        /// Fills the Target column for the selected template. A template name different from the
        /// one in updateInfo clears the StepMap, so mappings meant for the old target are not
        /// applied to the new one.
        /// </summary>
        private void OnTargetSelected(object sender, EventArgs e)
        {
            string sTargetTemplate = (string)trgComboBox.Items[trgComboBox.SelectedIndex];

            AlfaWorkflowTemplate t = targets.FindByName(sTargetTemplate);
            if (t == null)
            {
                return;
            }

            if (updateInfo.TargetTemplate != sTargetTemplate)
            {
                updateInfo.TargetTemplate = sTargetTemplate;
                updateInfo.StepMap.Clear();
            }

            AlfaStrArray names = t.StepTemplates.GetNames();

            // One value range shared by all Target cells: the target's step names plus a NONE
            // entry.
            AlfaDataSet range = ms.Context.CreateStringDataSet(names, false, false, false);
            range.AddEmptyRow().Values[0].Set(NONE);

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];

                string sourceStep = row.GetString(0, true);
                string targetStep = updateInfo.GetTargetStep(sourceStep);

                AlfaWorkflowStepTemplate targetTemplate = null;

                // Each row prefers its stored mapping, then a target step with the same name, then
                // NONE. Example: source steps A and B, target steps A and C, StepMap B to C: row A
                // gets A, row B gets C; without that map entry row B would get NONE.
                if (!string.IsNullOrEmpty(targetStep)) 
                { 
                    targetTemplate = t.StepTemplates.FindByName(targetStep); 
                }

                if (targetTemplate == null)
                {
                    targetTemplate = t.StepTemplates.FindByName(sourceStep);
                }

                if (targetTemplate != null)
                {
                    row.Values[1].Set(targetTemplate.Name);
                }
                else
                {
                    row.Values[1].Set(NONE);
                }

                // The cell info is created on first use and reused on later target changes; only
                // its Range is replaced.
                AlfaDataSetCellInfo cellInfo = row.GetCellInfo(1);
                if (cellInfo == null) 
                {
                    cellInfo = row.CreateCellInfo(1, false);
                }

                cellInfo.Range = range;
            }

            grid.SetDataSet(ds);

            // During construction the backup gets the same defaults, so pressing OK without edits
            // counts as no change.
            if (!bInitialized)
            {
                BkpDataSet();
            }
            
            AlfaResizeableForm.ForceResize(this);
        }

        /// <summary>
        /// Repeats OnTargetSelected's filling on dsBkp and updateInfoBkp without touching the grid,
        /// using the combo selection at the time of the call.
        /// </summary>
        private void BkpDataSet()
        {
            string sTargetTemplate = (string)trgComboBox.Items[trgComboBox.SelectedIndex];

            AlfaWorkflowTemplate t = targets.FindByName(sTargetTemplate);
            if (t == null)
            {
                return;
            }

            if (updateInfoBkp.TargetTemplate != sTargetTemplate)
            {
                updateInfoBkp.TargetTemplate = sTargetTemplate;
                updateInfoBkp.StepMap.Clear();
            }

            AlfaStrArray names = t.StepTemplates.GetNames();

            AlfaDataSet range = ms.Context.CreateStringDataSet(names, false, false, false);
            range.AddEmptyRow().Values[0].Set(NONE);

            for (int i = 0; i < dsBkp.Count; i++)
            {
                AlfaDataSetRow row = dsBkp[i];

                string sourceStep = row.GetString(0, true);
                string targetStep = updateInfoBkp.GetTargetStep(sourceStep);

                AlfaWorkflowStepTemplate targetTemplate = null;

                if (!string.IsNullOrEmpty(targetStep))
                {
                    targetTemplate = t.StepTemplates.FindByName(targetStep);
                }

                if (targetTemplate == null)
                {
                    targetTemplate = t.StepTemplates.FindByName(sourceStep);
                }

                if (targetTemplate != null)
                {
                    row.Values[1].Set(targetTemplate.Name);
                }
                else
                {
                    row.Values[1].Set(NONE);
                }

                AlfaDataSetCellInfo cellInfo = row.GetCellInfo(1);
                if (cellInfo == null)
                {
                    cellInfo = row.CreateCellInfo(1, false);
                }

                cellInfo.Range = range;
            }
        }

        /// <summary>
        /// Commits the mapping, then calls UpdateTemplate, which sorts workflows into migrated and
        /// not migrated; both counts and err.Message are shown together.
        /// </summary>
        private void OnExecute(object sender, EventArgs e)
        {
            try
            {
                ActualizeUpdateInfo();

                // Saving comes before UpdateTemplate, and bMigrated is set right after the save,
                // so OnClosing skips its own write-back even if UpdateTemplate then throws.
                ms.WorkflowManager.SaveIntoDatabase(true);
                this.bMigrated = true;

                AlfaRefArray migrated = new AlfaRefArray();
                AlfaRefArray notMigrated = new AlfaRefArray();

                ErrorState err = ms.WorkflowManager.UpdateTemplate(updateInfo, migrated, notMigrated);

                string sMessage = string.Format(Tr.Translate("{0} workflows have been successfully migrated to the new workflow template {1}. {2} workflows will continue with the old workflow template {3}."), migrated.Count, updateInfo.TargetTemplate, notMigrated.Count, updateInfo.SourceTemplate);
                sMessage += "\r\n" + err.Message;

                AlfaGui.ShowText(Tr.Translate("Workflow Template Migration"), ref sMessage, false);

                // Setting DialogResult closes the dialog; on any exception the error is shown and
                // the dialog stays open.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds updateInfo from the grid rows, copies it into source.UpdateInfo (creating that
        /// object first when missing) and flags the source as changed. Rows whose Target is NONE
        /// add no StepMap entry.
        /// </summary>
        private void ActualizeUpdateInfo()
        {
            updateInfo.TargetTemplate = (string)trgComboBox.Items[trgComboBox.SelectedIndex];
            updateInfo.StepMap.Clear();

            for (int i = 0; i < ds.Count; i++)
            {
                string sSource = ds.GetString(i, "Source");
                string sTarget = ds.GetString(i, "Target");

                if (sTarget != NONE)
                {
                    updateInfo.StepMap.Add(sSource, sTarget);
                }
            }

            if (source.UpdateInfo == null)
            {
                source.UpdateInfo = new AlfaWorkflowTemplateUpdateInfo();
            }

            XmlSerializableUtils.Copy(this.updateInfo, AlfaWorkflowTemplateUpdateInfo.XMLTAG, source.UpdateInfo);
            source.Changed = true;
        }

        /// <summary>
        /// Returns true at the first difference from the baseline: another target template, a
        /// dataset present on only one side, another row count, or a differing Source or Target
        /// cell.
        /// </summary>
        private bool DlgChanged()
        {
            if (updateInfoBkp.TargetTemplate != (string)trgComboBox.Items[trgComboBox.SelectedIndex])
            {
                return true;
            }

            if (ds == null && dsBkp != null)
            {
                return true;
            }

            if (ds != null && dsBkp == null)
            {
                return true;
            }

            if (ds.Count != dsBkp.Count)
            {
                return true;
            }

            for (int i = 0; i < ds.Count; i++)
            {
                string s1 = ds.GetString(i, "Source");
                string t1 = ds.GetString(i, "Target");

                string s2 = dsBkp.GetString(i, "Source");
                string t2 = dsBkp.GetString(i, "Target");

                if (s1 != s2 || t1 != t2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only when closing with OK; Cancel and other closes leave the source template
        /// untouched. After Execute, bMigrated skips this step; otherwise a changed mapping is
        /// written back and the source is passed to ms.ExpandManager.SetChanges. Errors are shown
        /// and the close still goes ahead.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult != DialogResult.OK)
            {
                return;
            }

            try
            {
                if (!bMigrated && DlgChanged())
                {
                    ActualizeUpdateInfo();
                    ms.ExpandManager.SetChanges(source);
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btnSave returns OK and btnCancel returns Cancel through their DialogResult, while
        /// btnExecute has none and runs OnExecute; combo changes call OnTargetSelected and closing
        /// calls OnClosing.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AlfaWorkflowMigrationDlg));
            this.panel1 = new Panel();
            this.btnCancel = new Button();
            this.btnSave = new Button();
            this.btnExecute = new Button();
            this.panel2 = new Panel();
            this.srcTextBox = new TextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.trgComboBox = new ComboBox();
            this.gridPanel = new Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            //
            // panel1
            //
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnSave);
            this.panel1.Controls.Add(this.btnExecute);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 401);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(371, 47);
            this.panel1.TabIndex = 0;
            //
            // btnCancel
            //
            this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(292, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // btnSave
            //
            this.btnSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSave.DialogResult = DialogResult.OK;
            this.btnSave.Location = new Point(211, 12);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(75, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "OK";
            this.btnSave.UseVisualStyleBackColor = true;
            //
            // btnExecute
            //
            this.btnExecute.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnExecute.Location = new Point(130, 12);
            this.btnExecute.Name = "btnExecute";
            this.btnExecute.Size = new Size(75, 23);
            this.btnExecute.TabIndex = 0;
            this.btnExecute.Text = "Execute";
            this.btnExecute.UseVisualStyleBackColor = true;
            this.btnExecute.Click += new EventHandler(this.OnExecute);
            //
            // panel2
            //
            this.panel2.Controls.Add(this.srcTextBox);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.trgComboBox);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(371, 92);
            this.panel2.TabIndex = 1;
            //
            // srcTextBox
            //
            this.srcTextBox.Location = new Point(3, 20);
            this.srcTextBox.Name = "srcTextBox";
            this.srcTextBox.ReadOnly = true;
            this.srcTextBox.Size = new Size(364, 20);
            this.srcTextBox.TabIndex = 3;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0, 4);
            this.label2.Name = "label2";
            this.label2.Size = new Size(88, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Source Workflow Template";
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0, 43);
            this.label1.Name = "label1";
            this.label1.Size = new Size(118, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Select Target Workflow Template";
            //
            // trgComboBox
            //
            this.trgComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.trgComboBox.FormattingEnabled = true;
            this.trgComboBox.Location = new Point(3, 59);
            this.trgComboBox.Name = "trgComboBox";
            this.trgComboBox.Size = new Size(364, 21);
            this.trgComboBox.TabIndex = 0;
            this.trgComboBox.SelectedIndexChanged += new EventHandler(this.OnTargetSelected);
            //
            // gridPanel
            //
            this.gridPanel.Dock = DockStyle.Fill;
            this.gridPanel.Location = new Point(0, 92);
            this.gridPanel.Name = "gridPanel";
            this.gridPanel.Size = new Size(371, 309);
            this.gridPanel.TabIndex = 2;
            //
            // AlfaWorkflowMigrationDlg
            //
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Gainsboro;
            this.ClientSize = new Size(371, 448);
            this.Controls.Add(this.gridPanel);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "AlfaWorkflowMigrationDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Workflow Template Migration";
            this.FormClosing += new FormClosingEventHandler(this.OnClosing);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
