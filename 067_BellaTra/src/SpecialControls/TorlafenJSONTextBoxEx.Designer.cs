namespace BellaTra.SpecialControls
{
    partial class AlfaJSONTextBoxEx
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaJSONTextBoxEx));
            this.xmlEditor = new QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // xmlEditor
            // 
            this.xmlEditor.AllowDrop = true;
            resources.ApplyResources(this.xmlEditor, "xmlEditor");
            this.xmlEditor.Name = "xmlEditor";
            this.xmlEditor.DocumentTextChanged += new System.EventHandler<QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.EditorSnapshotChangedEventArgs>(this.OnDocumentTextChanged);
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
            // TorlafenJSONTextBoxEx
            // 
            this.Controls.Add(this.splitContainer1);
            this.DoubleBuffered = true;
            this.Name = "AlfaJSONTextBoxEx";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.OnLoad);
            this.splitContainer1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor xmlEditor;
        private System.Windows.Forms.SplitContainer splitContainer1;
    }
}
