/*
 * Lets a modal caller pick entries from a list that a search box narrows as the user types.
 * Setting Items and every change of the search text both run FillList, which rebuilds the list and
 * preselects one entry. On OK, whether by button or by double-click, the list's current selection
 * is copied into a field that Selection and SelectionCount expose after the dialog closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Dialog to select one or more entries of a list; a search box above the list narrows it to
    /// the entries that contain the typed text. On OK the selected entries are in Selection.
    /// </summary>
    public class AlfaObjSelectComboDlg : System.Windows.Forms.Form
    {
        /// <summary>Box for the text the list is narrowed to.</summary>
        private System.Windows.Forms.TextBox edtSearch;
        private System.Windows.Forms.ListBox lbxItems;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>All entries to select from.</summary>
        private IList items;
        /// <summary>The selected entries when closed by OK.</summary>
        private readonly ArrayList selection = new ArrayList();

        public AlfaObjSelectComboDlg()
        {
            InitializeComponent();
            FormsTr.TranslateControl(this);
        }

        /// <summary>The entries to select from; filled into the list when set.</summary>
        public IList Items
        {
            get { return items; }
            set
            {
                items = value;
                // Refills at once with the current search text, so SearchString may be set before
                // or after Items. A null value leaves the list empty.
                FillList();
            }
        }

        /// <summary>Whether one or several entries may be selected.</summary>
        public SelectionMode SelectionMode
        {
            get { return lbxItems.SelectionMode; }
            set { lbxItems.SelectionMode = value; }
        }

        /// <summary>The text the list is narrowed to; the first matching entry is selected.</summary>
        public string SearchString
        {
            get { return edtSearch.Text; }
            // Setting the text raises TextChanged, which refills the list through FillList.
            set { edtSearch.Text = value; }
        }

        /// <summary>The entries selected when the dialog was closed by OK.</summary>
        public IList Selection
        {
            // The same list instance for the dialog's lifetime. Each OK clears and refills it;
            // Cancel leaves its earlier content.
            get { return selection; }
        }

        /// <summary>Number of entries in Selection.</summary>
        public int SelectionCount
        {
            get { return selection.Count; }
        }

        /// <summary>Fills the list with the entries that contain the search text (case-insensitive).</summary>
        private void FillList()
        {
            string search = edtSearch.Text.Trim();
            lbxItems.BeginUpdate();
            lbxItems.Items.Clear();
            if (items != null)
            {
                foreach (object item in items)
                {
                    // Null entries are never shown, since ToString could not be called on them.
                    if (item == null)
                        continue;
                    if (search.Length == 0 || item.ToString().IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                        lbxItems.Items.Add(item);
                }
            }
            lbxItems.EndUpdate();
            if (lbxItems.Items.Count > 0 && lbxItems.SelectionMode != SelectionMode.None)
            {
                // FindStringExact ignores case, so an exact match wins over the first entry. With
                // entries "Alt Bern" and "Bern" and search "bern", both pass the filter and index
                // 1 is selected; with no exact match, index 0 is.
                int idx = search.Length == 0 ? -1 : lbxItems.FindStringExact(search);
                lbxItems.SetSelected(idx >= 0 ? idx : 0, true);
            }
        }

        private void edtSearch_TextChanged(object sender, EventArgs e)
        {
            FillList();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Clearing first keeps entries from an earlier OK out of the result.
            selection.Clear();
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
            this.edtSearch = new System.Windows.Forms.TextBox();
            this.lbxItems = new System.Windows.Forms.ListBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // edtSearch
            //
            this.edtSearch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.edtSearch.Location = new Point(8, 8);
            this.edtSearch.Name = "edtSearch";
            this.edtSearch.Size = new Size(296, 20);
            this.edtSearch.TabIndex = 0;
            this.edtSearch.TextChanged += new System.EventHandler(this.edtSearch_TextChanged);
            //
            // lbxItems
            //
            this.lbxItems.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lbxItems.IntegralHeight = false;
            this.lbxItems.Location = new Point(8, 34);
            this.lbxItems.Name = "lbxItems";
            this.lbxItems.Size = new Size(296, 268);
            this.lbxItems.TabIndex = 1;
            this.lbxItems.DoubleClick += new System.EventHandler(this.lbxItems_DoubleClick);
            //
            // btnOk
            //
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(148, 312);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 2;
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
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            //
            // AlfaObjSelectComboDlg
            //
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(312, 343);
            this.Controls.Add(this.edtSearch);
            this.Controls.Add(this.lbxItems);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AlfaObjSelectComboDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
