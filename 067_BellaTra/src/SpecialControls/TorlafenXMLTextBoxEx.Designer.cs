namespace BellaTra.SpecialControls
{
    partial class AlfaXMLTextBox
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaXMLTextBox));
            this.xmlEditor = new QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor();
            this.errListView = new System.Windows.Forms.ListView();
            this.lineColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.columnColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.messageColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // xmlEditor
            // 
            resources.ApplyResources(this.xmlEditor, "xmlEditor");
            this.xmlEditor.Name = "xmlEditor";
            this.xmlEditor.DocumentTextChanged += new System.EventHandler<QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.EditorSnapshotChangedEventArgs>(this.OnDocumentTextChanged);
            // 
            // errListView
            // 
            this.errListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.lineColumnHeader,
            this.columnColumnHeader,
            this.messageColumnHeader});
            resources.ApplyResources(this.errListView, "errListView");
            this.errListView.FullRowSelect = true;
            this.errListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.errListView.MultiSelect = false;
            this.errListView.Name = "errListView";
            this.errListView.UseCompatibleStateImageBehavior = false;
            this.errListView.View = System.Windows.Forms.View.Details;
            this.errListView.DoubleClick += new System.EventHandler(this.ErrListView_DoubleClick);
            // 
            // lineColumnHeader
            // 
            resources.ApplyResources(this.lineColumnHeader, "lineColumnHeader");
            // 
            // columnColumnHeader
            // 
            resources.ApplyResources(this.columnColumnHeader, "columnColumnHeader");
            // 
            // messageColumnHeader
            // 
            resources.ApplyResources(this.messageColumnHeader, "messageColumnHeader");
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.SystemColors.ScrollBar;
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.xmlEditor);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.errListView);
            // 
            // TorlafenXMLTextBox
            // 
            this.Controls.Add(this.splitContainer1);
            this.DoubleBuffered = true;
            this.Name = "AlfaXMLTextBox";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.OnLoad);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor xmlEditor;
        private System.Windows.Forms.ListView errListView;
        private System.Windows.Forms.ColumnHeader lineColumnHeader;
        private System.Windows.Forms.ColumnHeader columnColumnHeader;
        private System.Windows.Forms.ColumnHeader messageColumnHeader;
        private System.Windows.Forms.SplitContainer splitContainer1;
    }
}
