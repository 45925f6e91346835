using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlfaDesign
{
    partial class AlfaDesignWindowContainer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }  

        #region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AlfaDesignWindowContainer));
            this.topPanel = new System.Windows.Forms.Panel();
            this.tabPanel = new System.Windows.Forms.Panel();
            this.toolPanel = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.sbDocuments = new System.Windows.Forms.ToolStripDropDownButton();
            this.sbClose = new System.Windows.Forms.ToolStripButton();
            this.workPanel = new System.Windows.Forms.Panel();
            this.topPanel.SuspendLayout();
            this.toolPanel.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // topPanel
            // 
            this.topPanel.BackColor = System.Drawing.Color.Gainsboro;
            this.topPanel.Controls.Add(this.tabPanel);
            this.topPanel.Controls.Add(this.toolPanel);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Margin = new System.Windows.Forms.Padding(0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(768, 24);
            this.topPanel.TabIndex = 0;
            this.topPanel.Paint += this.OnPaintToolPanel;
            // 
            // tabPanel
            // 
            this.tabPanel.BackColor = System.Drawing.Color.Transparent;
            this.tabPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPanel.Location = new System.Drawing.Point(0, 0);
            this.tabPanel.Margin = new System.Windows.Forms.Padding(0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.Size = new System.Drawing.Size(730, 24);
            this.tabPanel.TabIndex = 0;
            this.tabPanel.MouseClick += this.OnPageClick;
            this.tabPanel.Paint += this.OnPaintTabs;
            // 
            // toolPanel
            // 
            this.toolPanel.Controls.Add(this.toolStrip1);
            this.toolPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.toolPanel.Location = new System.Drawing.Point(730, 0);
            this.toolPanel.Margin = new System.Windows.Forms.Padding(0);
            this.toolPanel.Name = "toolPanel";
            this.toolPanel.Size = new System.Drawing.Size(38, 24);
            this.toolPanel.TabIndex = 1;
            this.toolPanel.Paint += this.OnPaintToolPanel;
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sbDocuments,
            this.sbClose});
            this.toolStrip1.Location = new System.Drawing.Point(-6, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip1.Size = new System.Drawing.Size(46, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // sbDocuments
            // 
            this.sbDocuments.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.sbDocuments.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.sbDocuments.Name = "sbDocuments";
            this.sbDocuments.Size = new System.Drawing.Size(13, 22);
            this.sbDocuments.ToolTipText = "Open Documents";
            // 
            // sbClose
            // 
            this.sbClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.sbClose.Image = ((System.Drawing.Image)(resources.GetObject("sbClose.Image")));
            this.sbClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.sbClose.Name = "sbClose";
            this.sbClose.Size = new System.Drawing.Size(23, 22);
            this.sbClose.Text = "Close";
            this.sbClose.ToolTipText = "Close Document";
            this.sbClose.Click += this.OnCloseDocument;
            // 
            // workPanel
            // 
            this.workPanel.BackColor = System.Drawing.Color.White;
            this.workPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.workPanel.Location = new System.Drawing.Point(0, 24);
            this.workPanel.Name = "workPanel";
            this.workPanel.Padding = new System.Windows.Forms.Padding(10);
            this.workPanel.Size = new System.Drawing.Size(768, 610);
            this.workPanel.TabIndex = 1;
            // 
            // ZalsaLioWindowContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.workPanel);
            this.Controls.Add(this.topPanel);
            this.Name = "ZalsaLioWindowContainer";
            this.Size = new System.Drawing.Size(768, 634);
            this.topPanel.ResumeLayout(false);
            this.toolPanel.ResumeLayout(false);
            this.toolPanel.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
		#endregion
    }
}
