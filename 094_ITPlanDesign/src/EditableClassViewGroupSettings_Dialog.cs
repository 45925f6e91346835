/*
 * Edits an EditableClassView_GroupSettingsData object in place through a form. On load, it clears
 * the include-all choice and copies the attribute-type and role flags into six checkboxes. When
 * the form closes with a non-Cancel result and a radio choice, it stores that choice and rebuilds
 * both flag sets from the checkboxes. Nothing is written back on Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PrideRen;

namespace ITPlanDesign
{
    public class EditableClassViewGroupSettings_Dialog : Form
    {
        /// <summary>
        /// Shared with the caller, so the dialog writes its results straight into this object
        /// rather than returning a new one.
        /// </summary>
        private readonly EditableClassView_GroupSettingsData _data;

        private IContainer components;
        private Panel panel2;
        private Panel panel1;
        private GroupBox groupBox2;
        private CheckBox ckbShowInEditor;
        private CheckBox ckbViewOnly;
        private CheckBox ckbExclude;
        private GroupBox groupBox1;
        private CheckBox ckbIndicatorTypes;
        private CheckBox ckbRoleTypes;
        private CheckBox ckbProperties;
        private Button btnOK;
        private Button btnCancel;
        private GroupBox groupBox3;
        private RadioButton rbUnsetAll;
        private RadioButton rbSetAll;

        public EditableClassViewGroupSettings_Dialog(EditableClassView_GroupSettingsData aData)
        {
            InitializeComponent();

            // Runs after InitializeComponent so the controls and their texts exist when they are
            // translated.
            SolFormsTr.TranslateControl(this);

            _data = aData;
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // Each opening starts with no include-all choice, and the radio buttons are not set
            // from the data, so both start unchecked.
            _data.IsIncludeAll = null;

            ckbProperties.Checked = _data.AttrType.HasFlag(EditableClassView_GroupSettingsData.AttributeType.ClassProperty);
            ckbRoleTypes.Checked = _data.AttrType.HasFlag(EditableClassView_GroupSettingsData.AttributeType.RoleType);
            ckbIndicatorTypes.Checked = _data.AttrType.HasFlag(EditableClassView_GroupSettingsData.AttributeType.Indicator);

            ckbExclude.Checked = _data.Role.HasFlag(EditableClassView_GroupSettingsData.RoleInEditableView.Exclude);
            ckbViewOnly.Checked = _data.Role.HasFlag(EditableClassView_GroupSettingsData.RoleInEditableView.ViewOnly);
            ckbShowInEditor.Checked = _data.Role.HasFlag(EditableClassView_GroupSettingsData.RoleInEditableView.ShowInEditor);
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // A Cancel result leaves the data as it was, apart from IsIncludeAll, which OnLoad
            // already cleared.
            if (DialogResult == DialogResult.Cancel)
            {
                return;
            }

            // Include All gives true, Exclude All gives false, and neither gives null.
            bool? parent = rbSetAll.Checked ? true : rbUnsetAll.Checked ? false : null;

            // With no radio choice, the checkbox states are not written back either.
            if (parent == null)
            {
                return;
            }

            _data.IsIncludeAll = parent;

            // Rebuilt from zero so an unchecked box clears its flag; for example, checking only
            // Class Properties and Indicator Types yields ClassProperty | Indicator.
            _data.AttrType = 0;

            if (ckbProperties.Checked)
            {
                _data.AttrType |= EditableClassView_GroupSettingsData.AttributeType.ClassProperty;
            }

            if (ckbRoleTypes.Checked)
            {
                _data.AttrType |= EditableClassView_GroupSettingsData.AttributeType.RoleType;
            }

            if (ckbIndicatorTypes.Checked)
            {
                _data.AttrType |= EditableClassView_GroupSettingsData.AttributeType.Indicator;
            }

            _data.Role = 0;

            if (ckbExclude.Checked)
            {
                _data.Role |= EditableClassView_GroupSettingsData.RoleInEditableView.Exclude;
            }

            if (ckbViewOnly.Checked)
            {
                _data.Role |= EditableClassView_GroupSettingsData.RoleInEditableView.ViewOnly;
            }

            if (ckbShowInEditor.Checked)
            {
                _data.Role |= EditableClassView_GroupSettingsData.RoleInEditableView.ShowInEditor;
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
        /// Builds the layout and hooks Load and FormClosing to the handlers above; the OK and
        /// Cancel buttons close the form by setting DialogResult.
        /// </summary>
        private void InitializeComponent()
        {
            panel2 = new Panel();
            btnOK = new Button();
            btnCancel = new Button();
            panel1 = new Panel();
            groupBox3 = new GroupBox();
            rbUnsetAll = new RadioButton();
            rbSetAll = new RadioButton();
            groupBox2 = new GroupBox();
            ckbShowInEditor = new CheckBox();
            ckbViewOnly = new CheckBox();
            ckbExclude = new CheckBox();
            groupBox1 = new GroupBox();
            ckbIndicatorTypes = new CheckBox();
            ckbRoleTypes = new CheckBox();
            ckbProperties = new CheckBox();
            panel2.SuspendLayout();
            panel1.SuspendLayout();
            groupBox3.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // panel2
            // 
            panel2.Controls.Add(btnOK);
            panel2.Controls.Add(btnCancel);
            panel2.Dock = DockStyle.Bottom;
            panel2.Location = new Point(0, 260);
            panel2.Name = "panel2";
            panel2.Size = new Size(437, 54);
            panel2.TabIndex = 8;
            // 
            // btnOK
            // 
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(242, 19);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 7;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(343, 19);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 8;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            panel1.Controls.Add(groupBox3);
            panel1.Controls.Add(groupBox2);
            panel1.Controls.Add(groupBox1);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(437, 260);
            panel1.TabIndex = 9;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(rbUnsetAll);
            groupBox3.Controls.Add(rbSetAll);
            groupBox3.Location = new Point(25, 193);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(369, 64);
            groupBox3.TabIndex = 2;
            groupBox3.TabStop = false;
            // 
            // rbUnsetAll
            // 
            rbUnsetAll.AutoSize = true;
            rbUnsetAll.Location = new Point(234, 19);
            rbUnsetAll.Name = "rbUnsetAll";
            rbUnsetAll.Size = new Size(77, 17);
            rbUnsetAll.TabIndex = 1;
            rbUnsetAll.TabStop = true;
            rbUnsetAll.Text = "Exclude All";
            rbUnsetAll.UseVisualStyleBackColor = true;
            // 
            // rbSetAll
            // 
            rbSetAll.AutoSize = true;
            rbSetAll.Location = new Point(6, 19);
            rbSetAll.Name = "rbSetAll";
            rbSetAll.Size = new Size(74, 17);
            rbSetAll.TabIndex = 0;
            rbSetAll.TabStop = true;
            rbSetAll.Text = "Include All";
            rbSetAll.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(ckbShowInEditor);
            groupBox2.Controls.Add(ckbViewOnly);
            groupBox2.Controls.Add(ckbExclude);
            groupBox2.Location = new Point(25, 120);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(369, 56);
            groupBox2.TabIndex = 1;
            groupBox2.TabStop = false;
            groupBox2.Text = "Role in Editable View:";
            // 
            // ckbShowInEditor
            // 
            ckbShowInEditor.AutoSize = true;
            ckbShowInEditor.Location = new Point(234, 19);
            ckbShowInEditor.Name = "ckbShowInEditor";
            ckbShowInEditor.Size = new Size(94, 17);
            ckbShowInEditor.TabIndex = 60;
            ckbShowInEditor.Text = "Show in Editor";
            ckbShowInEditor.UseVisualStyleBackColor = true;
            // 
            // ckbViewOnly
            // 
            ckbViewOnly.AutoSize = true;
            ckbViewOnly.Location = new Point(120, 19);
            ckbViewOnly.Name = "ckbViewOnly";
            ckbViewOnly.Size = new Size(73, 17);
            ckbViewOnly.TabIndex = 50;
            ckbViewOnly.Text = "View Only";
            ckbViewOnly.UseVisualStyleBackColor = true;
            // 
            // ckbExclude
            // 
            ckbExclude.AutoSize = true;
            ckbExclude.Location = new Point(6, 19);
            ckbExclude.Name = "ckbExclude";
            ckbExclude.Size = new Size(64, 17);
            ckbExclude.TabIndex = 40;
            ckbExclude.Text = "Exclude";
            ckbExclude.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(ckbIndicatorTypes);
            groupBox1.Controls.Add(ckbRoleTypes);
            groupBox1.Controls.Add(ckbProperties);
            groupBox1.Location = new Point(25, 30);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(369, 56);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Attribute Types:";
            // 
            // ckbIndicatorTypes
            // 
            ckbIndicatorTypes.AutoSize = true;
            ckbIndicatorTypes.Location = new Point(234, 21);
            ckbIndicatorTypes.Name = "ckbIndicatorTypes";
            ckbIndicatorTypes.Size = new Size(99, 17);
            ckbIndicatorTypes.TabIndex = 30;
            ckbIndicatorTypes.Text = "Indicator Types";
            ckbIndicatorTypes.UseVisualStyleBackColor = true;
            // 
            // ckbRoleTypes
            // 
            ckbRoleTypes.AutoSize = true;
            ckbRoleTypes.Location = new Point(120, 21);
            ckbRoleTypes.Name = "ckbRoleTypes";
            ckbRoleTypes.Size = new Size(80, 17);
            ckbRoleTypes.TabIndex = 20;
            ckbRoleTypes.Text = "Role Types";
            ckbRoleTypes.UseVisualStyleBackColor = true;
            // 
            // ckbProperties
            // 
            ckbProperties.AutoSize = true;
            ckbProperties.Location = new Point(6, 21);
            ckbProperties.Name = "ckbProperties";
            ckbProperties.Size = new Size(101, 17);
            ckbProperties.TabIndex = 10;
            ckbProperties.Text = "Class Properties";
            ckbProperties.UseVisualStyleBackColor = true;
            // 
            // EditableClassViewGroupSettings_Dialog
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            ClientSize = new Size(437, 314);
            Controls.Add(panel1);
            Controls.Add(panel2);
            Name = "EditableClassViewGroupSettings_Dialog";
            Text = "Group Settings";
            FormClosing += new FormClosingEventHandler(OnClosing);
            Load += new EventHandler(OnLoad);
            panel2.ResumeLayout(false);
            panel1.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
