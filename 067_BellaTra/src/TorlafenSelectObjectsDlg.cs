using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace BellaTra {
    /// <summary>
    /// Dialog to select one or multiple entries from a list.
    /// </summary>
    public class AlfaSelectObjectsDlg : System.Windows.Forms.Form {
        /// <summary>Listbox with checkable items, containing the given list.</summary>
        private System.Windows.Forms.CheckedListBox lbxObjects;
        /// <summary>Button to confirm the selection.</summary>
        private System.Windows.Forms.Button btnOk;
        /// <summary>Button to close without confirming the selection.</summary>
        private System.Windows.Forms.Button btnCancel;
        /// <summary>Checkbox to turn Sorted on and off.</summary>
        private System.Windows.Forms.CheckBox cbxSorted;

        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.Container components;

        /// <summary>The selected items, if the user didn't cancel the dialog.</summary>
        private System.Collections.ArrayList selection = new System.Collections.ArrayList();

        /// <summary>
        ///  Initialize the dialog.
        /// </summary>
        /// <param name="anOrgArray">List of items that may be selected from.</param>
        /// <param name="checkedArray">Currently selected items - values that should be initially checked in the listbox.</param>
        /// <remarks>
        /// The initial selection is the intersection between the <paramref name="anOrgArray"/> and the <paramref name="checkedArray"/>.
        /// If the user closes the dialog by hitting [OK] it contains the values that were checked when the dialog were closed.
        /// </remarks>
        public AlfaSelectObjectsDlg(System.Collections.IList anOrgArray, System.Collections.IList checkedArray)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Items go in unsorted, so index i in the box still matches index i in anOrgArray when
            // SetItemChecked runs. A null checkedArray leaves every item unchecked.
            for (int i = 0; i < anOrgArray.Count; i++){
                lbxObjects.Items.Add(anOrgArray[i]);
                // Each occurrence is tested, so an item listed twice in anOrgArray is checked
                // twice and appears twice in selection.
                if(checkedArray != null && checkedArray.IndexOf(anOrgArray[i]) != -1){
                    lbxObjects.SetItemChecked(i, true);
                    selection.Add(anOrgArray[i]);
                }
            }

            // Runs after InitializeComponent and the item loop, so every control it translates
            // already exists.
            FormsTr.TranslateControl(this);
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
                // Returns the live list, not a copy; changes made by callers show up in the
                // dialog's result.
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
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaSelectObjectsDlg));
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
            lbxObjects.Location = new System.Drawing.Point(15, 12);
            lbxObjects.Name = "lbxObjects";
            lbxObjects.Size = new System.Drawing.Size(557, 394);
            lbxObjects.TabIndex = 0;
            // 
            // btnOk
            // 
            btnOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOk.Location = new System.Drawing.Point(406, 425);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(80, 25);
            btnOk.TabIndex = 1;
            btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(492, 425);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(80, 25);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel";
            // 
            // cbxSorted
            // 
            cbxSorted.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            cbxSorted.Location = new System.Drawing.Point(15, 423);
            cbxSorted.Name = "cbxSorted";
            cbxSorted.Size = new System.Drawing.Size(225, 26);
            cbxSorted.TabIndex = 3;
            cbxSorted.Text = "Sort Lexicographically";
            cbxSorted.CheckedChanged += new System.EventHandler(OnSort);
            // 
            // TorlafenSelectObjectsDlg
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(584, 462);
            Controls.Add(cbxSorted);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            Controls.Add(lbxObjects);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MinimumSize = new System.Drawing.Size(600, 500);
            Name = "AlfaSelectObjectsDlg";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Select Entries";
            Closed += new System.EventHandler(OnClose);
            ResumeLayout(false);

        }
    #endregion

        private void OnClose(object sender, EventArgs e)
        {
            // Cancel, the close box or any other result keep the selection built in the
            // constructor.
            if(DialogResult != DialogResult.OK)
                return;

            // Rebuilt in display order, which depends on whether sorting was on at close.
            selection.Clear();
            for(int i = 0; i < lbxObjects.CheckedItems.Count; i++ ){
                selection.Add(lbxObjects.CheckedItems[i]);
            }
        }

        private void OnSort(object sender, EventArgs e)
        {
            // Unchecking stops further sorting but does not restore the original order.
            lbxObjects.Sorted = cbxSorted.Checked;
        }
    }
}
