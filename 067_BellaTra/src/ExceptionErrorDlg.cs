/*
 * Shows an exception in a form: the constructor puts its message in the label and its full
 * ToString text in the read-only box. With a null exception both stay empty. OK is both the accept
 * and the cancel button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Error dialog for an exception: its message on top, the full exception (inner exceptions and
    /// stack traces) in a read-only box below.
    /// </summary>
    public class ExceptionErrorDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.TextBox edtDetails;
        private System.Windows.Forms.Button btnOk;

        /// <summary>The exception shown.</summary>
        private readonly Exception exception;

        public ExceptionErrorDlg(Exception ex)
        {
            exception = ex;
            InitializeComponent();
            FormsTr.TranslateControl(this);
            if (ex != null)
            {
                lblMessage.Text = ex.Message;
                // Line breaks are folded to "\n" and then widened to Environment.NewLine, because
                // a multiline TextBox shows a lone "\n" as no break. For example, "a\r\nb\nc"
                // becomes "a\r\nb\r\nc" on Windows.
                edtDetails.Text = ex.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            }
        }

        /// <summary>The exception the dialog shows.</summary>
        public Exception Exception
        {
            get { return exception; }
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.edtDetails = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblMessage
            //
            this.lblMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblMessage.Location = new Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(520, 48);
            this.lblMessage.TabIndex = 0;
            //
            // edtDetails
            //
            this.edtDetails.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.edtDetails.Location = new Point(12, 66);
            this.edtDetails.Multiline = true;
            this.edtDetails.Name = "edtDetails";
            this.edtDetails.ReadOnly = true;
            this.edtDetails.ScrollBars = ScrollBars.Both;
            this.edtDetails.Size = new Size(520, 230);
            this.edtDetails.TabIndex = 1;
            this.edtDetails.WordWrap = false;
            //
            // btnOk
            //
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(457, 306);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            //
            // ExceptionErrorDlg
            //
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnOk;
            this.ClientSize = new Size(544, 341);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.edtDetails);
            this.Controls.Add(this.btnOk);
            this.MinimizeBox = false;
            this.Name = "ExceptionErrorDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
