/*
 * Builds a strip docked at the top with a class combo box, a search-pattern text box and an Update
 * button; clicking Update passes the pattern and the selected class to the UpdatePressed callback.
 * While either input has focus, the host form's accept button is switched to Update so Enter
 * starts the search. The previous accept button is saved on focus-in and put back on focus-out or
 * disposal.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;
using QuanoLix;
using BellaTra;

namespace ZalraNo
{
    /// <summary>
    /// Receives the raw pattern text and the selected class name.
    /// </summary>
    public delegate void AuditUpdateHook(string pattern, string className);

    public class AlfaAdminAuditManagementSearchPanel : AlfaDecorPanel30
    {
        private TextBox edtSearchPattern;
        private AlfaButtonControl btnUpdate;
        private Label labProfile;
        private Label labSearchPattern;
        private ComboBox cmbClassNames;
        private Form mainForm;
        /// <summary>
        /// Holds the form's accept button from before a focus-in, so it can be restored.
        /// </summary>
        private IButtonControl prevAcceptButton;

        /// <summary>
        /// A public delegate field, not an event; with no handler assigned, clicking Update does
        /// nothing.
        /// </summary>
        public AuditUpdateHook UpdatePressed;

        public AlfaAdminAuditManagementSearchPanel(AlfaStrArray classNames, Form mainForm)
        {
            this.mainForm = mainForm;

            InitControls();

            FillComboBox(classNames);

            edtSearchPattern.GotFocus += OnGotFocus;
            edtSearchPattern.LostFocus += OnLostFocus;
            cmbClassNames.GotFocus += OnGotFocus;
            cmbClassNames.LostFocus += OnLostFocus;
        }

        private void OnGotFocus(object sender, EventArgs e)
        {
            if (mainForm != null)
            {
                // When focus moves from one input to the other, the old control loses focus before
                // the new one gains it, so the value saved here is the original button and not
                // btnUpdate.
                prevAcceptButton = mainForm.AcceptButton;
                mainForm.AcceptButton = btnUpdate;
            }
        }

        private void OnLostFocus(object sender, EventArgs e)
        {
            if (mainForm != null)
            {
                mainForm.AcceptButton = prevAcceptButton;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Restores only if Update is still the accept button, so a button set elsewhere after
            // focus left is not overwritten.
            if (disposing && mainForm != null && mainForm.AcceptButton == btnUpdate)
            {
                mainForm.AcceptButton = prevAcceptButton;
            }
            base.Dispose(disposing);
        }

        private void InitControls()
        {
            SuspendLayout();
            //
            // cmbClassNames
            //
            cmbClassNames = new ComboBox();
            cmbClassNames.Location = new System.Drawing.Point(10, 30);
            cmbClassNames.Size = new System.Drawing.Size(150, 20);
            cmbClassNames.TabIndex = 0;
            // DropDownList allows only listed items, so SelectedItem always comes from Items.
            cmbClassNames.DropDownStyle = ComboBoxStyle.DropDownList;
            Controls.Add(cmbClassNames);
            labProfile = new Label();
            labProfile.AutoSize = true;
            labProfile.Location = new System.Drawing.Point(7, 14);
            labProfile.Size = new System.Drawing.Size(36, 13);
            labProfile.TabIndex = 4;
            labProfile.Text = "Class";
            Controls.Add(labProfile);
            //
            // edtSearchPattern
            //
            edtSearchPattern = new TextBox();
            edtSearchPattern.Location = new System.Drawing.Point(170, 30);
            edtSearchPattern.Size = new System.Drawing.Size(140, 20);
            edtSearchPattern.TabIndex = 1;
            Controls.Add(edtSearchPattern);
            //
            // labSearchPattern
            //
            labSearchPattern = new Label();
            labSearchPattern.AutoSize = true;
            labSearchPattern.Location = new System.Drawing.Point(167, 14);
            labSearchPattern.Size = new System.Drawing.Size(77, 13);
            labSearchPattern.TabIndex = 3;
            labSearchPattern.Text = "Search pattern";
            Controls.Add(labSearchPattern);

            // Update sits 16 pixels right of the text box: 170 + 140 + 16 = 326.
            int btnUpdateX = edtSearchPattern.Location.X + edtSearchPattern.Size.Width + 16;
            //
            // btnUpdate
            //
            btnUpdate = new AlfaButtonControl();
            btnUpdate.Location = new System.Drawing.Point(btnUpdateX, 28);
            btnUpdate.Size = new System.Drawing.Size(75, 22);
            btnUpdate.TabIndex = 2;
            btnUpdate.Text = "Update";
            btnUpdate.UseVisualStyleBackColor = true;
            btnUpdate.Click += new System.EventHandler(btnUpdate_Click);
            Controls.Add(btnUpdate);

            this.BackColor = ColorTranslator.FromHtml("#E7ECEE");
            this.Dock = System.Windows.Forms.DockStyle.Top;
            this.Height = 60;

            ResumeLayout(false);
        }

        private void btnUpdate_Click(object sender, System.EventArgs e)
        {
            if (UpdatePressed != null)
            {
                // Unless the user picks a class, SelectedItem is the blank first entry, giving an
                // empty class name.
                string className = cmbClassNames.SelectedItem.ToString();
                UpdatePressed(edtSearchPattern.Text, className);
            }
        }

        private void FillComboBox(AlfaStrArray classNames)
        {
            classNames.Sort();

            // A blank entry goes first and becomes the initial selection, ahead of the sorted
            // class names.
            cmbClassNames.Items.Add("");
            if (classNames != null)
            {
                for (int i = 0; i < classNames.Count; i++)
                {
                    cmbClassNames.Items.Add(classNames[i]);
                }

                if (cmbClassNames.Items.Count > 0)
                {
                    cmbClassNames.SelectedIndex = 0;
                }
            }
        }
    }
}
