using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using AlfaCore;
using QuanoLix;
using BellaTra;

namespace AlfaDesign
{
    /// <summary>
    /// Find dialog of the design trees: searches the node texts of Tree, in tree order, for the
    /// text entered (optionally matching case and whole words only) and selects the next match.
    /// The last search is remembered, so Find Next (F3) works with a fresh dialog that is never
    /// shown.
    /// </summary>
    public class FindTreeNodeDlg : Form
    {
        // The last search, shared by every find dialog.
        private static string lastText = string.Empty;
        private static bool lastMatchCase;
        private static bool lastWholeWord;

        protected Label label1;
        protected TextBox textBox;
        protected Button btnFind;
        protected Button btnClose;
        protected CheckBox cbxMatchCase;
        protected CheckBox cbxWholeWord;

        private TreeView tree;
        private TreeNode startNode;

        public FindTreeNodeDlg()
        {
            InitializeComponent();
            this.textBox.Text = lastText;
            this.cbxMatchCase.Checked = lastMatchCase;
            this.cbxWholeWord.Checked = lastWholeWord;
        }
        //---------------------------------------------------------------------

        /// <summary>
        /// The tree searched.
        /// </summary>
        public TreeView Tree
        {
            get { return tree; }
            set { tree = value; }
        }

        /// <summary>
        /// The node after which the search goes on; with none, the tree's selected node, and with
        /// no selection the search starts at (and includes) the first node.
        /// </summary>
        public TreeNode StartNode
        {
            get { return startNode; }
            set { startNode = value; }
        }
        //---------------------------------------------------------------------

        /// <summary>
        /// Finds the next node matching the search and selects it; warns when there is none.
        /// </summary>
        public void OnFindNext(object sender, EventArgs e)
        {
            lastText = this.textBox.Text;
            lastMatchCase = this.cbxMatchCase.Checked;
            lastWholeWord = this.cbxWholeWord.Checked;

            if (tree == null || lastText.Length == 0)
                return;

            string pattern = Regex.Escape(lastText);
            if (lastWholeWord)
                pattern = @"\b" + pattern + @"\b";
            Regex regex = new Regex(pattern, lastMatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);

            TreeNode start = startNode ?? tree.SelectedNode;
            TreeNode found;
            if (start == null)
                found = tree.Nodes.Count > 0 ? FindNode(tree.Nodes[0], regex, true) : null;
            else
                found = FindNode(start, regex, false);

            if (found == null)
            {
                AlfaGui.ShowWarning(Tr.Translate("The text was not found."));
                return;
            }
            tree.SelectedNode = found;
            found.EnsureVisible();
            startNode = found;
        }
        //---------------------------------------------------------------------

        /// <summary>
        /// Returns the first node, in tree order from aStartNode (aStartNode itself only when
        /// bCheckSelf is set), whose text matches regex; null when none follows.
        /// </summary>
        protected virtual TreeNode FindNode(TreeNode aStartNode, Regex regex, bool bCheckSelf)
        {
            TreeNode node = bCheckSelf ? aStartNode : NextNode(aStartNode);
            while (node != null)
            {
                if (regex.IsMatch(node.Text))
                    return node;
                node = NextNode(node);
            }
            return null;
        }
        //---------------------------------------------------------------------

        // The node after aNode in tree order: its first child, else the next sibling of it or of
        // the nearest ancestor that has one.
        private static TreeNode NextNode(TreeNode aNode)
        {
            if (aNode.Nodes.Count > 0)
                return aNode.Nodes[0];
            while (aNode != null)
            {
                if (aNode.NextNode != null)
                    return aNode.NextNode;
                aNode = aNode.Parent;
            }
            return null;
        }
        //---------------------------------------------------------------------

        private void OnClose(object sender, EventArgs e)
        {
            Close();
        }
        //---------------------------------------------------------------------

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBox = new TextBox();
            this.btnFind = new Button();
            this.btnClose = new Button();
            this.cbxMatchCase = new CheckBox();
            this.cbxWholeWord = new CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new Point(6, 7);
            this.label1.Name = "label1";
            this.label1.Size = new Size(80, 20);
            this.label1.Text = "Find what:";
            // 
            // textBox
            // 
            this.textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox.Location = new Point(6, 28);
            this.textBox.Name = "textBox";
            this.textBox.Size = new Size(401, 20);
            this.textBox.TabIndex = 1;
            // 
            // btnFind
            // 
            this.btnFind.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnFind.Location = new Point(203, 110);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new Size(99, 20);
            this.btnFind.TabIndex = 4;
            this.btnFind.Text = "Find Next";
            this.btnFind.Click += new EventHandler(this.OnFindNext);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(308, 110);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(99, 20);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.OnClose);
            // 
            // cbxMatchCase
            // 
            this.cbxMatchCase.Location = new Point(6, 49);
            this.cbxMatchCase.Name = "cbxMatchCase";
            this.cbxMatchCase.Size = new Size(250, 21);
            this.cbxMatchCase.TabIndex = 2;
            this.cbxMatchCase.Text = "Match case";
            // 
            // cbxWholeWord
            // 
            this.cbxWholeWord.Location = new Point(6, 70);
            this.cbxWholeWord.Name = "cbxWholeWord";
            this.cbxWholeWord.Size = new Size(243, 20);
            this.cbxWholeWord.TabIndex = 3;
            this.cbxWholeWord.Text = "Match whole word only";
            // 
            // FindTreeNodeDlg
            // 
            this.AcceptButton = this.btnFind;
            this.CancelButton = this.btnClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(426, 141);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.cbxMatchCase);
            this.Controls.Add(this.cbxWholeWord);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "FindTreeNodeDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Find Node";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
