/*
 * Edits a value as multi-line SQL text in a modal form. The EditValue setter turns a string or
 * AlfaStrArray into text. OnFormClosing turns the edited text back into the same type only when
 * the form closes with OK and the subclass hook did not cancel. Service, Descriptor and Property
 * are only stored and returned here. No AcceptButton is set, so Enter in the box adds a line
 * instead of closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace BellaTra
{
    /// <summary>
    /// Property grid dialog to edit an SQL text (EditorFormulaSql). The edited value is a string
    /// or an AlfaStrArray with one line per entry; on OK the text is written back in the same
    /// form. Subclasses check the text in ExecuteOnClosingActions and may keep the dialog open.
    /// </summary>
    public class SqlTextEditor : System.Windows.Forms.Form, AlfaIDEditor
    {
        private System.Windows.Forms.TextBox edtSql;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;

        private readonly AlfaModelSource ms;
        private IWindowsFormsEditorService service;
        private AlfaObjDescriptor descriptor;
        private AlfaObjPropDescriptor property;
        private object editValue;

        public SqlTextEditor(AlfaModelSource aMS)
        {
            ms = aMS;
            InitializeComponent();
            FormsTr.TranslateControl(this);
        }

        public IWindowsFormsEditorService Service
        {
            get { return service; }
            set { service = value; }
        }

        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }

        public AlfaObjDescriptor Descriptor
        {
            get { return descriptor; }
            set { descriptor = value; }
        }

        public AlfaObjPropDescriptor Property
        {
            get { return property; }
            set { property = value; }
        }

        /// <summary>The edited value (string or AlfaStrArray); setting it shows its text.</summary>
        public object EditValue
        {
            get { return editValue; }
            set
            {
                editValue = value;
                if (value is AlfaStrArray)
                {
                    edtSql.Text = ((AlfaStrArray)value).ToText();
                }
                else
                {
                    // A null value shows as empty text. Any other value that is not an
                    // AlfaStrArray shows its ToString text, and after OK it comes back as a plain
                    // string.
                    edtSql.Text = value == null ? "" : value.ToString();
                }
            }
        }

        public bool ReadOnly
        {
            get { return edtSql.ReadOnly; }
            set
            {
                edtSql.ReadOnly = value;
                // With OK disabled the user cannot close the form with OK.
                btnOk.Enabled = !value;
            }
        }

        /// <summary>The SQL text as it stands in the editor.</summary>
        protected string GetSqlText()
        {
            return edtSql.Text;
        }

        /// <summary>
        /// Runs while the form closes, before the text is taken into EditValue; setting e.Cancel
        /// keeps the dialog open.
        /// </summary>
        protected virtual void ExecuteOnClosingActions(FormClosingEventArgs e)
        {
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The hook runs first, so a subclass can cancel before the value is replaced. On
            // cancel, editValue stays as it was and the dialog stays open.
            ExecuteOnClosingActions(e);
            if (!e.Cancel && DialogResult == DialogResult.OK)
            {
                // The type of the value that was set picks the conversion: an AlfaStrArray in
                // gives an AlfaStrArray out, and anything else gives a string.
                if (editValue is AlfaStrArray)
                {
                    editValue = AlfaStrArray.FromText(edtSql.Text);
                }
                else
                {
                    editValue = edtSql.Text;
                }
            }
            // Called last so that FormClosing handlers see the e.Cancel set by the hook.
            base.OnFormClosing(e);
        }

        private void InitializeComponent()
        {
            this.edtSql = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // edtSql
            //
            this.edtSql.AcceptsReturn = true;
            this.edtSql.AcceptsTab = true;
            this.edtSql.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.edtSql.Font = new System.Drawing.Font("Courier New", 9F);
            this.edtSql.Location = new Point(8, 8);
            this.edtSql.Multiline = true;
            this.edtSql.Name = "edtSql";
            this.edtSql.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.edtSql.Size = new Size(576, 318);
            this.edtSql.TabIndex = 0;
            this.edtSql.WordWrap = false;
            //
            // btnOk
            //
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(428, 334);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            //
            // btnCancel
            //
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(509, 334);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            //
            // SqlTextEditor
            //
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(592, 365);
            this.Controls.Add(this.edtSql);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.MinimizeBox = false;
            this.Name = "SqlTextEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "SQL";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
