/*
 * Lets a modal caller pick one entry, or several when MultiSelect is on, and optionally type new
 * text entries. The constructor fixes whether creating is allowed, an outside list that receives
 * created entries, and an entry to preselect. The Items setter fills the list and applies that
 * preselection, so Items must be set after construction for anything to show. btnAdd_Click puts
 * new text into the shown list, NewItems and the outside list. OK, by button or double-click,
 * copies the list's selection into Selection.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Dialog to select one entry (or several with MultiSelect) from a list. With bCanCreateItems
    /// the user may type new entries; they are added to the list shown, to the list to append and
    /// to NewItems.
    /// </summary>
    public class AlfaObjectSelectDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListBox lbxItems;
        private System.Windows.Forms.TextBox edtNewItem;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>The list shown.</summary>
        private IList items;
        /// <summary>Where created entries are appended too (may be null).</summary>
        private readonly IList listToAppend;
        /// <summary>The entry selected when the dialog opens (may be null).</summary>
        private readonly object itemToSelect;
        /// <summary>The entries the user created in this dialog.</summary>
        private readonly ArrayList newItems = new ArrayList();
        /// <summary>The selected entries when closed by OK.</summary>
        private readonly ArrayList selection = new ArrayList();

        /// <summary>
        /// Defaults: no creating, no list to append to, nothing preselected.
        /// </summary>
        public AlfaObjectSelectDlg() : this(false, null, null)
        {
        }

        public AlfaObjectSelectDlg(bool bCanCreateItems, IList listToAppend, object itemToSelect)
        {
            this.listToAppend = listToAppend;
            this.itemToSelect = itemToSelect;
            InitializeComponent();
            edtNewItem.Visible = bCanCreateItems;
            btnAdd.Visible = bCanCreateItems;
            // With the new-entry row hidden, the list grows into its space: the text box height
            // plus the 6-pixel gap between them (the list ends at 8+268=276, the box starts at
            // 282).
            if (!bCanCreateItems)
                lbxItems.Height += edtNewItem.Height + 6;
            FormsTr.TranslateControl(this);
        }

        /// <summary>The entries to select from; filled into the list when set.</summary>
        public IList Items
        {
            get { return items; }
            set
            {
                items = value;
                lbxItems.BeginUpdate();
                lbxItems.Items.Clear();
                if (items != null)
                {
                    foreach (object item in items)
                        lbxItems.Items.Add(item);
                }
                lbxItems.EndUpdate();
                // The preselection is applied on every assignment of Items. If the entry is not
                // found in the new list, nothing is selected.
                if (itemToSelect != null)
                {
                    int idx = lbxItems.Items.IndexOf(itemToSelect);
                    if (idx >= 0)
                        lbxItems.SelectedIndex = idx;
                }
            }
        }

        /// <summary>True when several entries may be selected.</summary>
        public bool MultiSelect
        {
            get { return lbxItems.SelectionMode == SelectionMode.MultiExtended; }
            // MultiExtended allows selecting ranges and extra entries with Shift and Ctrl; turning
            // it off falls back to a single selection.
            set { lbxItems.SelectionMode = value ? SelectionMode.MultiExtended : SelectionMode.One; }
        }

        /// <summary>The entries selected when the dialog was closed by OK.</summary>
        public IList Selection
        {
            get { return selection; }
        }

        /// <summary>Number of entries in Selection.</summary>
        public int SelectionCount
        {
            get { return selection.Count; }
        }

        /// <summary>The entries the user created in this dialog, whether it was closed by OK or not.</summary>
        public IList NewItems
        {
            get { return newItems; }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            string text = edtNewItem.Text.Trim();
            // Blank text is ignored, and so is text already present. Contains compares entries by
            // equality, not by displayed text, so "bern" is still accepted when "Bern" is shown.
            if (text.Length == 0 || lbxItems.Items.Contains(text))
                return;
            newItems.Add(text);
            // The text is added even when the dialog is later cancelled, like NewItems.
            if (listToAppend != null)
                listToAppend.Add(text);
            int idx = lbxItems.Items.Add(text);
            // The new entry becomes the selection. In multi-select mode it is added to the entries
            // already selected instead of replacing them.
            if (!MultiSelect)
                lbxItems.ClearSelected();
            lbxItems.SetSelected(idx, true);
            edtNewItem.Clear();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            selection.Clear();
            // Clearing first keeps entries from an earlier OK out of the result.
            foreach (object item in lbxItems.SelectedItems)
                selection.Add(item);
        }

        private void lbxItems_DoubleClick(object sender, EventArgs e)
        {
            if (lbxItems.SelectedItem == null)
                return;
            // Copies the selection as the OK button would. Setting DialogResult then closes the
            // modal dialog, since the button's own Click is not raised here.
            btnOk_Click(sender, e);
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lbxItems = new System.Windows.Forms.ListBox();
            this.edtNewItem = new System.Windows.Forms.TextBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lbxItems
            //
            this.lbxItems.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lbxItems.IntegralHeight = false;
            this.lbxItems.Location = new Point(8, 8);
            this.lbxItems.Name = "lbxItems";
            this.lbxItems.Size = new Size(296, 268);
            this.lbxItems.TabIndex = 0;
            this.lbxItems.DoubleClick += new System.EventHandler(this.lbxItems_DoubleClick);
            //
            // edtNewItem
            //
            this.edtNewItem.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.edtNewItem.Location = new Point(8, 282);
            this.edtNewItem.Name = "edtNewItem";
            this.edtNewItem.Size = new Size(215, 20);
            this.edtNewItem.TabIndex = 1;
            //
            // btnAdd
            //
            this.btnAdd.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnAdd.Location = new Point(229, 281);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new Size(75, 23);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            //
            // btnOk
            //
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(148, 312);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            //
            // btnCancel
            //
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(229, 312);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            //
            // AlfaObjectSelectDlg
            //
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(312, 343);
            this.Controls.Add(this.lbxItems);
            this.Controls.Add(this.edtNewItem);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AlfaObjectSelectDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
