/*
 * Adds a drop-down to the tree find dialog that limits matches to nodes whose Tag is a class, a
 * property or an enumeration. The constructor fills the drop-down with translated captions, each
 * paired with an Order value. FindNode asks the base search for a regex match, then tests the
 * node's Tag against the selected Order. If the node is of the wrong kind, the base search runs
 * again from that node until a node of the right kind turns up or the search returns null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using AlfaCore;
using QuanoLix;
using BellaTra;

namespace AlfaDesign
{
    /// <summary>
    /// Find dialog that can limit matches to classes, properties or enumerations by the node's Tag
    /// type.
    /// </summary>
    public class MMFindTreeNodeDlg : FindTreeNodeDlg
    {
        /// <summary>
        /// Order is the value carried by each drop-down item: Any accepts every match, and the
        /// others name the Tag type a match must have.
        /// </summary>
        private enum Order
        {
            Any,
            Class,
            Property,
            Enum
        }

        private IContainer components;
        private ComboBox cmbObject;

        public MMFindTreeNodeDlg()
        {
            InitializeComponent();
            FormsTr.TranslateControl(this);
            // Items are added after TranslateControl; their captions are translated one by one.
            cmbObject.Items.Add(new NamedTObject<Order>(Tr.Translate("Any"), Order.Any));
            cmbObject.Items.Add(new NamedTObject<Order>(Tr.Translate("Class"), Order.Class));
            cmbObject.Items.Add(new NamedTObject<Order>(Tr.Translate("Property"), Order.Property));
            cmbObject.Items.Add(new NamedTObject<Order>(Tr.Translate("Enumeration"), Order.Enum));
            // Selecting "Any" at start keeps SelectedItem non-null, which FindNode depends on.
            cmbObject.SelectedIndex = 0;
        }
        //---------------------------------------------------------------------
        
        protected override TreeNode FindNode(TreeNode aStartNode, Regex regex, bool bCheckSelf)
        {
            // The caller's bCheckSelf applies only to this first search; each repeat at the loop's
            // end passes false.
            TreeNode foundNode = base.FindNode(aStartNode, regex, bCheckSelf);
            while (foundNode != null)
            {
            // A match of the wrong kind is skipped and the search goes on to a further match.
            switch ((cmbObject.SelectedItem as NamedTObject<Order>).Object)
            {
                case Order.Any:
                    return foundNode;
                case Order.Class:
                    if(foundNode.Tag is AlfaClass)
                    { return foundNode; }
                    break;
                case Order.Property:
                    if (foundNode.Tag is AlfaProperty)
                    { return foundNode; }
                    break;
                case Order.Enum:
                    if (foundNode.Tag is AlfaEnum)
                    { return foundNode; }
                    break;
            }
            // The next search starts from the rejected node, with false for bCheckSelf.
            foundNode = base.FindNode(foundNode, regex, false);
            }
            // Reached only when the base search returns null, that is, no further node of the
            // selected kind matches.
            return null;
        }
        //---------------------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        //---------------------------------------------------------------------

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MMFindTreeNodeDlg));
            this.cmbObject = new ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new Point(6, 7);
            this.label1.Margin = new Padding(2, 0, 2, 0);
            this.label1.Size = new Size(80, 20);
            // 
            // textBox
            // 
            this.textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox.Location = new Point(6, 28);
            this.textBox.Margin = new Padding(2);
            this.textBox.Size = new Size(401, 20);
            this.textBox.TabIndex = 1;
            // 
            // btnFind
            // 
            this.btnFind.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnFind.Location = new Point(203, 134);
            this.btnFind.Margin = new Padding(2);
            this.btnFind.Size = new Size(99, 20);
            this.btnFind.TabIndex = 5;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.Location = new Point(308, 134);
            this.btnClose.Margin = new Padding(2);
            this.btnClose.Size = new Size(99, 20);
            this.btnClose.TabIndex = 6;
            // 
            // cbxMatchCase
            // 
            this.cbxMatchCase.Location = new Point(6, 49);
            this.cbxMatchCase.Margin = new Padding(2);
            this.cbxMatchCase.Size = new Size(250, 21);
            this.cbxMatchCase.TabIndex = 2;
            // 
            // cbxWholeWord
            // 
            this.cbxWholeWord.Location = new Point(6, 70);
            this.cbxWholeWord.Margin = new Padding(2);
            this.cbxWholeWord.Size = new Size(243, 20);
            this.cbxWholeWord.TabIndex = 3;
            // 
            // cmbObject
            // 
            this.cmbObject.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbObject.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbObject.FormattingEnabled = true;
            this.cmbObject.Location = new Point(170, 69);
            this.cmbObject.Margin = new Padding(2);
            this.cmbObject.Name = "cmbObject";
            this.cmbObject.Size = new Size(237, 21);
            this.cmbObject.TabIndex = 4;
            // 
            // MMFindTreeNodeDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(426, 165);
            this.Controls.Add(this.cmbObject);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(2);
            this.Name = "MMFindTreeNodeDlg";
            this.Text = "Find Meta-Model Node";
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.textBox, 0);
            this.Controls.SetChildIndex(this.cbxMatchCase, 0);
            this.Controls.SetChildIndex(this.btnFind, 0);
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.Controls.SetChildIndex(this.cbxWholeWord, 0);
            this.Controls.SetChildIndex(this.cmbObject, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        //---------------------------------------------------------------------
    }
}
