using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Dialog that asks for one line of text under a label; on OK the entered text is in InputText.
    /// </summary>
    public class AlfaInputDlg : System.Windows.Forms.Form
    {
        /// <summary>Text above the input box, saying what to enter.</summary>
        private System.Windows.Forms.Label lblInput;
        /// <summary>Box for the entered text.</summary>
        private System.Windows.Forms.TextBox edtInput;
        /// <summary>Button to take the entered text.</summary>
        private System.Windows.Forms.Button btnOk;
        /// <summary>Button to close without taking the text.</summary>
        private System.Windows.Forms.Button btnCancel;

        public AlfaInputDlg()
        {
            InitializeComponent();
            FormsTr.TranslateControl(this);
        }

        /// <summary>The text of the label above the input box.</summary>
        public string Label
        {
            get { return lblInput.Text; }
            set { lblInput.Text = value; }
        }

        /// <summary>The text shown in the box; after OK the text as the user left it.</summary>
        public string InputText
        {
            get { return edtInput.Text; }
            set { edtInput.Text = value; }
        }

        /// <summary>The most characters the user can enter.</summary>
        public int MaxLength
        {
            get { return edtInput.MaxLength; }
            set { edtInput.MaxLength = value; }
        }

        private void InitializeComponent()
        {
            this.lblInput = new System.Windows.Forms.Label();
            this.edtInput = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblInput
            //
            this.lblInput.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblInput.Location = new Point(13, 13);
            this.lblInput.Name = "lblInput";
            this.lblInput.Size = new Size(363, 20);
            this.lblInput.TabIndex = 0;
            //
            // edtInput
            //
            this.edtInput.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.edtInput.Location = new Point(13, 40);
            this.edtInput.Name = "edtInput";
            this.edtInput.Size = new Size(363, 20);
            this.edtInput.TabIndex = 1;
            //
            // btnOk
            //
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(220, 101);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            //
            // btnCancel
            //
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(301, 101);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            //
            // AlfaInputDlg
            //
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(389, 134);
            this.Controls.Add(this.lblInput);
            this.Controls.Add(this.edtInput);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AlfaInputDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
