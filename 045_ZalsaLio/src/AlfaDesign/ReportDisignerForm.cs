/*
 * Shows a dialog that edits an AlfaReportDesignerOptions object in place. A checkbox switches
 * between Report and Publication, three combo boxes pick filter type, page layout and result
 * presentation type, and a list box holds the control group names. Each handler writes its change
 * straight into the designer object, so the object already holds the edits when the dialog closes,
 * whichever button ends it. Report type and filter type changes both run AdjustComboContents,
 * which rebuilds the page-layout and result lists to the choices allowed for that combination.
 * Every add, edit and remove keeps the list box items and designer.ControlGroupsNames
 * index-aligned.
 */
using AlfaCore;
namespace AlfaDesign
{
    using AlfaDesign;
    using BellaTra;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class ReportDisignerForm : Form
    {
        /// <summary>
        /// Options object passed in by the caller and edited directly; it is not replaced after the
        /// constructor.
        /// </summary>
        private AlfaReportDesignerOptions designer;
        private Label labelFilterType;
        private ComboBox cmbFilterType;
        private Label labelPageLayout;
        private ComboBox cmbPageLayout;
        private Label labelResultPOType;
        private ComboBox cmbResultPOType;
        private Label labelControlGroupsNames;
        private Button buttonAddGroup;
        private Button buttonRemoveGroup;
        private Button buttonOk;
        private Button buttonCancel;
        private CheckBox chkReportType;
        private ListBox listControlGroups;
        private Container components = null;
        private Button buttonEditGroup;

        public ReportDisignerForm(AlfaReportDesignerOptions aDesigner)
        {
            // InitializeComponent wires the event handlers. The designer field must be set before
            // the Checked and SelectedIndex assignments below, because those raise handlers that
            // read and write it.
            this.InitializeComponent();
            this.designer = aDesigner;
            chkReportType.Text = AlfaCore.Tr.Translate("Report generates documents");
            this.labelFilterType.Text = AlfaCore.Tr.Translate("Search filter type:");
            this.labelPageLayout.Text = AlfaCore.Tr.Translate("Page layout:");
            this.labelResultPOType.Text = AlfaCore.Tr.Translate("Result presentation object type:");
            this.labelControlGroupsNames.Text = AlfaCore.Tr.Translate("Control groups:");
            this.buttonAddGroup.Text = AlfaCore.Tr.Translate("Add");
            this.buttonRemoveGroup.Text = AlfaCore.Tr.Translate("Remove");
            this.buttonEditGroup.Text = AlfaCore.Tr.Translate("Edit");
            this.buttonOk.Text = AlfaCore.Tr.Translate("OK");
            this.buttonCancel.Text = AlfaCore.Tr.Translate("Cancel");
            // Going from the initial false to true raises ReportTypeChanged, which stores
            // Publication back and fills the combos; if the value stays false, no event fires
            // here.
            chkReportType.Checked = designer.ReportType == AlfaReportDesignerOptions.Type.Publication;
            this.cmbFilterType.Items.Add(new CmbItem(AlfaCore.Tr.Translate("Simple Filter"), AlfaReportDesignerOptions.FilterType.Simple));
            this.cmbFilterType.Items.Add(new CmbItem(AlfaCore.Tr.Translate("Complex Filter"), AlfaReportDesignerOptions.FilterType.Complex));
            // Selecting index 0 raises FilterTypeChanged, which writes Simple into designer.Filter
            // and fills the page-layout and result combos through AdjustComboContents.
            this.cmbFilterType.SelectedIndex = 0;
            // Names are copied in order, so list index i matches ControlGroupsNames[i], which the
            // remove and edit handlers rely on.
            foreach (var groupName in designer.ControlGroupsNames)
                this.listControlGroups.Items.Add(groupName);
            this.EnableControls();
        }
        private void EnableControls()
        {
            // Remove works on any number of selected groups, Edit only on exactly one.
            this.buttonRemoveGroup.Enabled = listControlGroups.SelectedIndices.Count > 0;
            this.buttonEditGroup.Enabled = listControlGroups.SelectedIndices.Count == 1;
        }
        private void AdjustComboContents()
        {
            int ind = Math.Max(0, this.cmbPageLayout.SelectedIndex);
            this.cmbPageLayout.Items.Clear();
            // Single Page is offered unless the type is Report with a Complex filter. In that case
            // only Two Pages remains, and the clamp below selects it at index 0.
            if (designer.ReportType != AlfaReportDesignerOptions.Type.Report || designer.Filter != AlfaReportDesignerOptions.FilterType.Complex)
            {
                this.cmbPageLayout.Items.Add(new CmbItem(AlfaCore.Tr.Translate("Single Page"), AlfaReportDesignerOptions.PageLayoutType.Single));
                // When Single Page is present, the index comes from designer.PageLayout (Single
                // gives 0, anything else 1) instead of the previous selection.
                ind = designer.PageLayout != AlfaReportDesignerOptions.PageLayoutType.Single ? 1 : 0;
            }
            this.cmbPageLayout.Items.Add(new CmbItem(AlfaCore.Tr.Translate("Two Pages"), AlfaReportDesignerOptions.PageLayoutType.Double));
            // Setting the index after Clear raises PageLayoutChanged, so the shown layout is
            // stored in the designer.
            this.cmbPageLayout.SelectedIndex = Math.Min(ind, this.cmbPageLayout.Items.Count - 1);

            ind = Math.Max(0, this.cmbResultPOType.SelectedIndex);
            this.cmbResultPOType.Items.Clear();
            this.cmbResultPOType.Items.Add(new CmbItem(AlfaCore.Tr.Translate("Dataset"), AlfaReportDesignerOptions.ResultPOType.Dataset));
            // Publication offers only Dataset. For example, with Matrix at index 1 under Report,
            // switching to Publication gives Min(1, 0) = 0, so Dataset is selected.
            if (designer.ReportType == AlfaReportDesignerOptions.Type.Report)
            {
                this.cmbResultPOType.Items.Add(new CmbItem(AlfaCore.Tr.Translate("Matrix"), AlfaReportDesignerOptions.ResultPOType.Matrix));
                this.cmbResultPOType.Items.Add(new CmbItem(AlfaCore.Tr.Translate("Gantt"), AlfaReportDesignerOptions.ResultPOType.Gantt));
                this.cmbResultPOType.Items.Add(new CmbItem(AlfaCore.Tr.Translate("Diagram"), AlfaReportDesignerOptions.ResultPOType.Diagram));
                this.cmbResultPOType.Items.Add(new CmbItem(AlfaCore.Tr.Translate("Business Graphic"), AlfaReportDesignerOptions.ResultPOType.BusinessGraphic));
            }
            this.cmbResultPOType.SelectedIndex = Math.Min(ind, this.cmbResultPOType.Items.Count - 1);
        }
        private void ReportTypeChanged(object sender, System.EventArgs e)
        {
            // Checked means Publication; unchecked means Report.
            designer.ReportType = chkReportType.Checked ? AlfaReportDesignerOptions.Type.Publication : AlfaReportDesignerOptions.Type.Report;
            this.EnableControls();
            this.AdjustComboContents();
        }
        private void FilterTypeChanged(object sender, System.EventArgs e)
        {
            // The cast holds because every item added to cmbFilterType is a CmbItem carrying a
            // FilterType.
            designer.Filter = (AlfaReportDesignerOptions.FilterType)((CmbItem)this.cmbFilterType.SelectedItem).Value;
            this.AdjustComboContents();
            this.EnableControls();
        }
        private void PageLayoutChanged(object sender, System.EventArgs e)
        {
            designer.PageLayout = (AlfaReportDesignerOptions.PageLayoutType)((CmbItem)this.cmbPageLayout.SelectedItem).Value;
            this.EnableControls();
        }
        private void ResultPOTypeChanged(object sender, System.EventArgs e)
        {
            designer.ResultPresentationType = (AlfaReportDesignerOptions.ResultPOType)((CmbItem)this.cmbResultPOType.SelectedItem).Value;
            this.EnableControls();
        }
        private void AddGroupClicked(object sender, System.EventArgs e)
        {
            using (AlfaInputDlg dlg = new AlfaInputDlg())
            {
                dlg.Label = AlfaCore.Tr.Translate("Control Group Name");
                // Blank or whitespace-only input is ignored. The trimmed text is stored, and
                // duplicate names are accepted as they are.
                if (dlg.ShowDialog(this) == DialogResult.OK && dlg.InputText.Trim() != "")
                {
                    var newGroupName = dlg.InputText.Trim();
                    this.listControlGroups.Items.Add(newGroupName);
                    // Clearing first leaves only the new group selected, which enables Edit and
                    // Remove for it.
                    this.listControlGroups.SelectedIndices.Clear();
                    this.listControlGroups.SelectedIndices.Add(this.listControlGroups.Items.Count - 1);
                    designer.ControlGroupsNames.Add(newGroupName);
                }
            }
            this.EnableControls();
        }
        private void RemoveGroupClicked(object sender, System.EventArgs e)
        {
            if (listControlGroups.SelectedIndices.Count > 0)
            {
                // Going from the highest selected index down keeps the lower indices valid for
                // both the list box and the parallel designer list.
                for (int i = listControlGroups.SelectedIndices.Count - 1; i >= 0; i--)
                {
                    var index = listControlGroups.SelectedIndices[i];
                    this.listControlGroups.Items.RemoveAt(index);
                    designer.ControlGroupsNames.RemoveAt(index);
                }
                this.listControlGroups.SelectedIndices.Clear();
            }
            this.EnableControls();
        }

        private void ControlGroupsSelectionChanged(object sender, System.EventArgs e)
        {
            this.EnableControls();
        }

        private void EditGroupName(object sender, System.EventArgs e)
        {
            using (AlfaInputDlg dlg = new AlfaInputDlg())
            {
                dlg.Label = AlfaCore.Tr.Translate("Edit Group Name");
                if (dlg.ShowDialog(this) == DialogResult.OK && dlg.InputText.Trim() != "")
                {

                    var newGroupName = dlg.InputText.Trim();

                    // The Edit button and the double-click path both require exactly one
                    // selection, so index 0 is the only selected group.
                    var indexGropand = this.listControlGroups.SelectedIndices[0];
                    this.listControlGroups.Items[indexGropand] = newGroupName;
                    designer.ControlGroupsNames[indexGropand] = newGroupName;

                }
            }
            this.EnableControls();
        }

        private void GroupDblClicked(object sender, MouseEventArgs e)
        {
            // Only a left double-click with a single selection opens the editor; nulls are passed
            // because EditGroupName does not use its arguments.
            if (e.Button == MouseButtons.Left)
            {
                if (listControlGroups.SelectedIndices.Count == 1)
                {
                    this.EditGroupName(null, null);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; the child controls are left to
            // base.Dispose.
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// All texts are left empty and are filled with translations by the constructor. OK and
        /// Cancel carry DialogResult values, so they close the form when it is shown modally, and
        /// CancelButton maps Escape to Cancel. MultiSimple lets each click toggle one item, which
        /// is why Remove loops over several indices.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelFilterType = new Label();
            this.cmbFilterType = new ComboBox();
            this.labelPageLayout = new Label();
            this.cmbPageLayout = new ComboBox();
            this.labelResultPOType = new Label();
            this.cmbResultPOType = new ComboBox();
            this.labelControlGroupsNames = new Label();
            this.buttonAddGroup = new Button();
            this.buttonRemoveGroup = new Button();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.chkReportType = new CheckBox();
            this.listControlGroups = new ListBox();
            this.buttonEditGroup = new Button();
            this.SuspendLayout();
            this.labelFilterType.AutoSize = true;
            this.labelFilterType.Location = new Point(252, 13);
            this.labelFilterType.Name = "labelFilterType";
            this.labelFilterType.Size = new Size(35, 13);
            this.labelFilterType.TabIndex = 3;
            this.labelFilterType.Text = "";
            this.cmbFilterType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbFilterType.FormattingEnabled = true;
            this.cmbFilterType.Location = new Point(255, 36);
            this.cmbFilterType.Name = "cmbFilterType";
            this.cmbFilterType.Size = new Size(185, 21);
            this.cmbFilterType.TabIndex = 2;
            this.cmbFilterType.SelectedIndexChanged += new System.EventHandler(this.FilterTypeChanged);
            this.labelPageLayout.AutoSize = true;
            this.labelPageLayout.Location = new Point(18, 69);
            this.labelPageLayout.Name = "labelPageLayout";
            this.labelPageLayout.Size = new Size(35, 13);
            this.labelPageLayout.TabIndex = 5;
            this.labelPageLayout.Text = "";
            this.cmbPageLayout.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbPageLayout.FormattingEnabled = true;
            this.cmbPageLayout.Location = new Point(21, 92);
            this.cmbPageLayout.Name = "cmbPageLayout";
            this.cmbPageLayout.Size = new Size(185, 21);
            this.cmbPageLayout.TabIndex = 4;
            this.cmbPageLayout.SelectedIndexChanged += new System.EventHandler(this.PageLayoutChanged);
            this.labelResultPOType.AutoSize = true;
            this.labelResultPOType.Location = new Point(252, 69);
            this.labelResultPOType.Name = "labelResultPOType";
            this.labelResultPOType.Size = new Size(35, 13);
            this.labelResultPOType.TabIndex = 7;
            this.labelResultPOType.Text = "";
            this.cmbResultPOType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbResultPOType.FormattingEnabled = true;
            this.cmbResultPOType.Location = new Point(255, 92);
            this.cmbResultPOType.Name = "cmbResultPOType";
            this.cmbResultPOType.Size = new Size(185, 21);
            this.cmbResultPOType.TabIndex = 6;
            this.cmbResultPOType.SelectedIndexChanged += new System.EventHandler(this.ResultPOTypeChanged);
            this.labelControlGroupsNames.AutoSize = true;
            this.labelControlGroupsNames.Location = new Point(18, 119);
            this.labelControlGroupsNames.Name = "labelControlGroupsNames";
            this.labelControlGroupsNames.Size = new Size(35, 13);
            this.labelControlGroupsNames.TabIndex = 8;
            this.labelControlGroupsNames.Text = "";
            this.buttonAddGroup.Location = new Point(356, 142);
            this.buttonAddGroup.Name = "buttonAddGroup";
            this.buttonAddGroup.Size = new Size(84, 23);
            this.buttonAddGroup.TabIndex = 10;
            this.buttonAddGroup.Text = "";
            this.buttonAddGroup.UseVisualStyleBackColor = true;
            this.buttonAddGroup.Click += new System.EventHandler(this.AddGroupClicked);
            this.buttonRemoveGroup.Location = new Point(356, 188);
            this.buttonRemoveGroup.Name = "buttonRemoveGroup";
            this.buttonRemoveGroup.Size = new Size(84, 23);
            this.buttonRemoveGroup.TabIndex = 11;
            this.buttonRemoveGroup.Text = "";
            this.buttonRemoveGroup.UseVisualStyleBackColor = true;
            this.buttonRemoveGroup.Click += new System.EventHandler(this.RemoveGroupClicked);
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(255, 338);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new Size(84, 23);
            this.buttonOk.TabIndex = 12;
            this.buttonOk.Text = "";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonCancel.AccessibleDescription = "button";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(356, 338);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(84, 23);
            this.buttonCancel.TabIndex = 13;
            this.buttonCancel.Text = "";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.chkReportType.AutoSize = true;
            this.chkReportType.Location = new Point(21, 36);
            this.chkReportType.Name = "chkReportType";
            this.chkReportType.Size = new Size(80, 17);
            this.chkReportType.TabIndex = 14;
            this.chkReportType.Text = "";
            this.chkReportType.UseVisualStyleBackColor = true;
            this.chkReportType.CheckedChanged += new System.EventHandler(this.ReportTypeChanged);
            this.listControlGroups.FormattingEnabled = true;
            this.listControlGroups.HorizontalScrollbar = true;
            this.listControlGroups.Location = new Point(21, 142);
            this.listControlGroups.Name = "listControlGroups";
            this.listControlGroups.SelectionMode = SelectionMode.MultiSimple;
            this.listControlGroups.Size = new Size(318, 173);
            this.listControlGroups.TabIndex = 15;
            listControlGroups.MouseDoubleClick += GroupDblClicked;
            this.listControlGroups.SelectedIndexChanged += new System.EventHandler(this.ControlGroupsSelectionChanged);


            // buttonEditGroup
            this.buttonEditGroup.Location = new Point(356, 235);
            this.buttonEditGroup.Name = "buttonEditGroup";
            this.buttonEditGroup.Size = new Size(84, 23);
            this.buttonEditGroup.TabIndex = 16;
            this.buttonEditGroup.Text = "";
            this.buttonEditGroup.UseVisualStyleBackColor = true;
            this.buttonEditGroup.Click += new System.EventHandler(this.EditGroupName);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(457, 370);
            this.Controls.Add(this.buttonEditGroup);
            this.Controls.Add(this.listControlGroups);
            this.Controls.Add(this.chkReportType);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonRemoveGroup);
            this.Controls.Add(this.buttonAddGroup);
            this.Controls.Add(this.labelControlGroupsNames);
            this.Controls.Add(this.labelResultPOType);
            this.Controls.Add(this.cmbResultPOType);
            this.Controls.Add(this.labelPageLayout);
            this.Controls.Add(this.cmbPageLayout);
            this.Controls.Add(this.labelFilterType);
            this.Controls.Add(this.cmbFilterType);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(100, 100);
            this.Name = "ReportDisignerForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Report Designer";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
