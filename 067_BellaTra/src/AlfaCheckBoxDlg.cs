/*
 * Shows a fixed-size dialog with a message label, a check box and OK and Cancel buttons. The
 * caller sets the message and check box text through the properties, shows the dialog, and then
 * reads CheckBoxChecked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Message box with a check box under the message (e.g. "do not ask again").
    /// </summary>
    public class AlfaCheckBoxDlg : System.Windows.Forms.Form
    {
        /// <summary>The message.</summary>
        private System.Windows.Forms.Label lblMessage;
        /// <summary>The check box the caller reads after the dialog closed.</summary>
        private System.Windows.Forms.CheckBox chkBox;
        /// <summary>
        /// Each button sets DialogResult, so clicking it closes a modal dialog with OK or Cancel;
        /// AcceptButton and CancelButton also bind them to Enter and Escape.
        /// </summary>
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;

        public AlfaCheckBoxDlg()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the controls already exist when the form is
            // passed to FormsTr.
            FormsTr.TranslateControl(this);
        }

        /// <summary>The message shown above the check box.</summary>
        public string StaticTextContent
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        /// <summary>The text of the check box.</summary>
        public string CheckBoxText
        {
            get { return chkBox.Text; }
            set { chkBox.Text = value; }
        }

        /// <summary>True when the check box is checked.</summary>
        public bool CheckBoxChecked
        {
            get { return chkBox.Checked; }
            set { chkBox.Checked = value; }
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.chkBox = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblMessage
            //
            this.lblMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblMessage.Location = new Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(360, 80);
            this.lblMessage.TabIndex = 0;
            //
            // chkBox
            //
            this.chkBox.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.chkBox.Location = new Point(12, 98);
            this.chkBox.Name = "chkBox";
            this.chkBox.Size = new Size(360, 20);
            this.chkBox.TabIndex = 1;
            //
            // btnOk
            //
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(216, 128);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            //
            // btnCancel
            //
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(297, 128);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            //
            // AlfaCheckBoxDlg
            //
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 163);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.chkBox);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AlfaCheckBoxDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
