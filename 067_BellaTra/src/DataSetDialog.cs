/*
 * Builds a details list from a data set when the dialog is constructed. The constructor stores the
 * set, lays out the controls and fills the list. FillList adds a 120-pixel column for each column
 * name and one item for each row. The dialog's single button closes with Cancel and is both the
 * accept and the cancel button, so Enter and Escape both close it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;

namespace BellaTra
{
    /// <summary>
    /// Read-only view of a data set: one list column per data set column, one line per row
    /// (translated values).
    /// </summary>
    public class DataSetDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListView lvData;
        private System.Windows.Forms.Button btnClose;

        /// <summary>The data set shown.</summary>
        private readonly AlfaDataSet dataSet;

        public DataSetDialog(string aCaption, AlfaDataSet ds)
        {
            dataSet = ds;
            InitializeComponent();
            FormsTr.TranslateControl(this);
            Text = aCaption;
            // Runs after InitializeComponent because it needs lvData. Text is set on the line
            // before, after TranslateControl, so the given caption is the one that stays.
            FillList();
        }

        /// <summary>The data set the dialog shows.</summary>
        public AlfaDataSet DataSet
        {
            get { return dataSet; }
        }

        private void FillList()
        {
            // Repainting is held off until EndUpdate, so adding many rows does not redraw the list
            // for each item.
            lvData.BeginUpdate();
            lvData.Columns.Clear();
            lvData.Items.Clear();
            // A null data set leaves an empty list with no columns.
            if (dataSet != null)
            {
                foreach (string col in dataSet.Columns)
                    lvData.Columns.Add(col, 120);
                for (int iRow = 0; iRow < dataSet.Count; iRow++)
                {
                    ListViewItem item = null;
                    foreach (string col in dataSet.Columns)
                    {
                        string val = dataSet.GetString(iRow, col, true);
                        // The first column's value becomes the item text and the later ones become
                        // subitems. For example, with columns Name and Age and a row "A", "3", the
                        // item text is "A" and its subitem is "3".
                        if (item == null)
                            item = new ListViewItem(val);
                        else
                            item.SubItems.Add(val);
                    }
                    // With no columns the item stays null, so rows add nothing.
                    if (item != null)
                        lvData.Items.Add(item);
                }
            }
            lvData.EndUpdate();
        }

        private void InitializeComponent()
        {
            this.lvData = new System.Windows.Forms.ListView();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lvData
            //
            this.lvData.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvData.FullRowSelect = true;
            this.lvData.GridLines = true;
            this.lvData.Location = new Point(8, 8);
            this.lvData.Name = "lvData";
            this.lvData.Size = new Size(616, 380);
            this.lvData.TabIndex = 0;
            this.lvData.View = View.Details;
            //
            // btnClose
            //
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(549, 396);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            //
            // DataSetDialog
            //
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(632, 427);
            this.Controls.Add(this.lvData);
            this.Controls.Add(this.btnClose);
            this.MinimizeBox = false;
            this.Name = "DataSetDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
