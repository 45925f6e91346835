/*
 * Shows a list of items as checkboxes so the user can pick several of them. The constructor loads
 * every item, pre-checks those also found in the second list, and seeds the selection with them.
 * Closing with OK replaces the selection with the checked items in their displayed order, which
 * follows the sort checkbox. Any other close leaves the seeded selection as it was.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace BellaTra {
    /// <summary>
    /// Dialog to select one or multiple entries from a list.
    /// </summary>
    public class AlfaSelectObjectsExDlg : System.Windows.Forms.Form {
        /// <summary>Listbox with checkable items, containing the given list.</summary>
        private System.Windows.Forms.CheckedListBox lbxObjects;
        /// <summary>Button to confirm the selection.</summary>
        private System.Windows.Forms.Button btnOk;
        /// <summary>Button to close without confirming the selection.</summary>
        private System.Windows.Forms.Button btnCancel;
        /// <summary>Checkbox to turn Sorted on and off.</summary>
        private System.Windows.Forms.CheckBox cbxSorted;

        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.Container components = null;

        /// <summary>The selected items, if the user didn't cancel the dialog.</summary>
        private System.Collections.ArrayList selection = new System.Collections.ArrayList();

        public AlfaSelectObjectsExDlg(System.Collections.IList anOrgArray, System.Collections.IList checkedArray)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            for (int i = 0; i < anOrgArray.Count; i++){
                lbxObjects.Items.Add(anOrgArray[i]);
                // Membership is tested with IndexOf, so for items {"a","b","c"} and checked
                // {"c","x"} only "c" starts checked and the selection starts as {"c"}; a null
                // checkedArray checks nothing.
                if(checkedArray != null && checkedArray.IndexOf(anOrgArray[i]) != -1){
                    // Index i still matches the item just added because the list is not sorted yet
                    // during construction.
                    lbxObjects.SetItemChecked(i, true);
                    selection.Add(anOrgArray[i]);
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing) {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>The selected items in the dialog if closed by hitting [OK]. Otherwise undefined.</summary>
        public System.Collections.ArrayList Selection {
            get {
                // Returns the dialog's own list rather than a copy, so it should be read after the
                // dialog has closed.
                return selection;
            }
        }

    #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaSelectObjectsExDlg));
            lbxObjects = new System.Windows.Forms.CheckedListBox();
            btnOk = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            cbxSorted = new System.Windows.Forms.CheckBox();
            SuspendLayout();
            // 
            // lbxObjects
            // 
            lbxObjects.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            lbxObjects.CheckOnClick = true;
            lbxObjects.Location = new System.Drawing.Point(0, 9);
            lbxObjects.Name = "lbxObjects";
            lbxObjects.Size = new System.Drawing.Size(542, 424);
            lbxObjects.TabIndex = 0;
            // 
            // btnOk
            // 
            btnOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOk.Location = new System.Drawing.Point(337, 488);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(80, 25);
            btnOk.TabIndex = 1;
            btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(432, 488);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(80, 25);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel";
            // 
            // cbxSorted
            // 
            cbxSorted.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            cbxSorted.Location = new System.Drawing.Point(0, 488);
            cbxSorted.Name = "cbxSorted";
            cbxSorted.Size = new System.Drawing.Size(111, 26);
            cbxSorted.TabIndex = 3;
            cbxSorted.Text = "Sorted";
            cbxSorted.CheckedChanged += new System.EventHandler(OnSort);
            // 
            // TorlafenSelectObjectsExDlg
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(542, 519);
            Controls.Add(cbxSorted);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            Controls.Add(lbxObjects);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "AlfaSelectObjectsExDlg";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Select Objects";
            Closed += new System.EventHandler(OnClose);
            ResumeLayout(false);

        }
    #endregion

        private void OnClose(object sender, EventArgs e)
        {
            // Cancel or any other close skips the rebuild, so the selection keeps its initial
            // items.
            if(DialogResult != DialogResult.OK)
                return;

            selection.Clear();
            for(int i = 0; i < lbxObjects.CheckedItems.Count; i++ ){
                selection.Add(lbxObjects.CheckedItems[i]);
            }
        }

        private void OnSort(object sender, EventArgs e)
        {
            // Sorting reorders the displayed items, and OnClose then collects the checked items in
            // that order.
            lbxObjects.Sorted = cbxSorted.Checked;
        }
    }
}
