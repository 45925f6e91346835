using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Dialog that shows a plain text, read only or editable; on OK the edited text is in Content.
    /// </summary>
    public class AlfaTextDlg : System.Windows.Forms.Form
    {
        /// <summary>Box with the text.</summary>
        private System.Windows.Forms.TextBox edtContent;
        /// <summary>Button to take the edited text.</summary>
        private System.Windows.Forms.Button btnOk;
        /// <summary>Button to close without taking the text.</summary>
        private System.Windows.Forms.Button btnCancel;

        public AlfaTextDlg()
        {
            InitializeComponent();
            FormsTr.TranslateControl(this);
        }

        /// <summary>The text shown; after OK the text as the user left it.</summary>
        public string Content
        {
            get { return edtContent.Text; }
            set
            {
                edtContent.Text = value;
                edtContent.SelectionStart = 0;
                edtContent.SelectionLength = 0;
            }
        }

        /// <summary>True when the user may change the text.</summary>
        public bool IsEditable
        {
            get { return !edtContent.ReadOnly; }
            set { edtContent.ReadOnly = !value; }
        }

        /// <summary>Caption of the OK button.</summary>
        public string OKCaption
        {
            get { return btnOk.Text; }
            set { btnOk.Text = value; }
        }

        /// <summary>Caption of the Cancel button (the only button when OK is hidden).</summary>
        public string CancelCaption
        {
            get { return btnCancel.Text; }
            set { btnCancel.Text = value; }
        }

        /// <summary>
        /// Shows or hides the OK button; without it the dialog can only be closed, never return OK.
        /// </summary>
        public void ShowOKButton(bool bShow)
        {
            btnOk.Visible = bShow;
            AcceptButton = bShow ? btnOk : null;
        }

        private void InitializeComponent()
        {
            this.edtContent = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // edtContent
            //
            this.edtContent.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.edtContent.Location = new Point(8, 8);
            this.edtContent.Multiline = true;
            this.edtContent.Name = "edtContent";
            this.edtContent.ScrollBars = ScrollBars.Both;
            this.edtContent.Size = new Size(476, 310);
            this.edtContent.TabIndex = 0;
            this.edtContent.WordWrap = false;
            this.edtContent.AcceptsReturn = true;
            this.edtContent.AcceptsTab = true;
            //
            // btnOk
            //
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(328, 328);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            //
            // btnCancel
            //
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(409, 328);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            //
            // AlfaTextDlg
            //
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(492, 359);
            this.Controls.Add(this.edtContent);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.MinimizeBox = false;
            this.Name = "AlfaTextDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
