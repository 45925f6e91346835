using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using ZendeLin.PropGridDescriptors;
using AlfaCore;
using ZendeLin;
using BellaTra;
using ZendeLin.PropGridDescriptors.UIThemes;

namespace AlfaDesign
{
    partial class MMObjectsCapabilityDlg
    {
        private System.ComponentModel.IContainer components = null;


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDesign.MMObjectsCapabilityDlg));
            this.tabControl             = new System.Windows.Forms.TabControl();
            this.prodCatTabPage         = new System.Windows.Forms.TabPage();
            this.classTabPage           = new System.Windows.Forms.TabPage();
            this.toolStrip2             = new System.Windows.Forms.ToolStrip();
            this.miSetTags              = new System.Windows.Forms.ToolStripButton();
            this.miRemoveTags           = new System.Windows.Forms.ToolStripButton();
            this.miClearTags            = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2    = new System.Windows.Forms.ToolStripSeparator();
            this.miShowResultUsage      = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3    = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSplitBtnView  = new System.Windows.Forms.ToolStripSplitButton();
            this.updateConfigurationOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateConfigSeparator  = new System.Windows.Forms.ToolStripSeparator();
            this.baseObjectsToolStripMenuItem     = new System.Windows.Forms.ToolStripMenuItem();
            this.workflowsToolStripMenuItem       = new System.Windows.Forms.ToolStripMenuItem();
            this.reportsToolStripMenuItem         = new System.Windows.Forms.ToolStripMenuItem();
            this.publicationsToolStripMenuItem    = new System.Windows.Forms.ToolStripMenuItem();
            this.aDIFSchemesToolStripMenuItem         = new System.Windows.Forms.ToolStripMenuItem();
            this.dbExtToolStripMenuItem = new BellaTra.AlfaDesignMenuItem();
            this.toolStripButton6       = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5    = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton2       = new System.Windows.Forms.ToolStripButton();
            this.prodCutPanel           = new System.Windows.Forms.Panel();
            this.tabControl.SuspendLayout();
            this.prodCatTabPage.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.prodCatTabPage);
            this.tabControl.Controls.Add(this.classTabPage);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(1220, 740);
            this.tabControl.TabIndex = 0;
            // 
            // prodCatTabPage
            // 
            this.prodCatTabPage.Controls.Add(this.prodCutPanel);
            this.prodCatTabPage.Controls.Add(this.toolStrip2);
            this.prodCatTabPage.Location = new System.Drawing.Point(4, 22);
            this.prodCatTabPage.Name = "prodCatTabPage";
            this.prodCatTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.prodCatTabPage.Size = new System.Drawing.Size(1212, 714);
            this.prodCatTabPage.TabIndex = 0;
            this.prodCatTabPage.Text = "Product Catalog";
            this.prodCatTabPage.UseVisualStyleBackColor = true;
            // 
            // classTabPage
            // 
            this.classTabPage.Location = new System.Drawing.Point(4, 22);
            this.classTabPage.Name = "classTabPage";
            this.classTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.classTabPage.Size = new System.Drawing.Size(1212, 714);
            this.classTabPage.TabIndex = 1;
            this.classTabPage.Text = "Classes";
            this.classTabPage.UseVisualStyleBackColor = true;

            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSetTags,
            this.miRemoveTags,
            this.miClearTags,
            this.toolStripSeparator2,
            this.miShowResultUsage,
            this.toolStripSeparator3,
            this.toolStripSplitBtnView,
            this.toolStripButton6,
            this.toolStripSeparator5,
            this.toolStripButton2,
            });
            this.toolStrip2.Location = new System.Drawing.Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1206, 25);
            this.toolStrip2.TabIndex = 1;
            // 
            // miSetTags
            // 
            this.miSetTags.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miSetTags.Image = ((System.Drawing.Image)(resources.GetObject("miSetTags.Image")));
            this.miSetTags.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miSetTags.Name = "miSetTags";
            this.miSetTags.Size = new System.Drawing.Size(23, 22);
            this.miSetTags.Text = "Set Tag(s) for Selected Objects";
            this.miSetTags.ToolTipText = "Set tag(s) for selected objects";
            // 
            // miRemoveTags
            // 
            this.miRemoveTags.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miRemoveTags.Image = ((System.Drawing.Image)(resources.GetObject("miRemoveTags.Image")));
            this.miRemoveTags.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miRemoveTags.Name = "miRemoveTags";
            this.miRemoveTags.Size = new System.Drawing.Size(23, 22);
            this.miRemoveTags.Text = "Remove Tags from Selected Objects";
            this.miRemoveTags.ToolTipText = "Select tags to be removed from selected objects";
            // 
            // miClearTags
            // 
            this.miClearTags.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miClearTags.Image = ((System.Drawing.Image)(resources.GetObject("miClearTags.Image")));
            this.miClearTags.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miClearTags.Name = "miClearTags";
            this.miClearTags.Size = new System.Drawing.Size(23, 22);
            this.miClearTags.Text = "Clear All Tags from Selected Objects";
            this.miClearTags.ToolTipText = "Remove all tags from selected objects";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // miShowResultUsage
            // 
            this.miShowResultUsage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.miShowResultUsage.Image = ((System.Drawing.Image)(resources.GetObject("miShowResultUsage.Image")));
            this.miShowResultUsage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.miShowResultUsage.Name = "miShowResultUsage";
            this.miShowResultUsage.Size = new System.Drawing.Size(23, 22);
            this.miShowResultUsage.Text = "Show Selected Objects Usage...";
            this.miShowResultUsage.ToolTipText = "Show usage for selected objects";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSplitBtnView
            // 
            this.toolStripSplitBtnView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripSplitBtnView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateConfigurationOnlyToolStripMenuItem,
            this.updateConfigSeparator,
            this.baseObjectsToolStripMenuItem,
            this.workflowsToolStripMenuItem,
            this.reportsToolStripMenuItem,
            this.publicationsToolStripMenuItem,
            this.aDIFSchemesToolStripMenuItem,
            this.dbExtToolStripMenuItem});
            this.toolStripSplitBtnView.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitBtnView.Image")));
            this.toolStripSplitBtnView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitBtnView.Name = "toolStripSplitBtnView";
            this.toolStripSplitBtnView.Size = new System.Drawing.Size(32, 22);
            this.toolStripSplitBtnView.Text = "Find In";
            this.toolStripSplitBtnView.ToolTipText = "Restrict configuration object types to be searched for";
            // 
            // updateConfigurationOnlyToolStripMenuItem
            // 
            this.updateConfigurationOnlyToolStripMenuItem.CheckOnClick = true;
            this.updateConfigurationOnlyToolStripMenuItem.Name = "updateConfigurationOnlyToolStripMenuItem";
            this.updateConfigurationOnlyToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.updateConfigurationOnlyToolStripMenuItem.Text = "Update Configuration Only";
            // 
            // updateConfigSeparator
            // 
            this.updateConfigSeparator.Name = "updateConfigSeparator";
            this.updateConfigSeparator.Size = new System.Drawing.Size(214, 6);
            // 
            // baseObjectsToolStripMenuItem
            // 
            this.baseObjectsToolStripMenuItem.Checked = true;
            this.baseObjectsToolStripMenuItem.CheckOnClick = true;
            this.baseObjectsToolStripMenuItem.CheckState = CheckState.Checked;
            this.baseObjectsToolStripMenuItem.Name = "baseObjectsToolStripMenuItem";
            this.baseObjectsToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.baseObjectsToolStripMenuItem.Text = "Base Objects";
            // 
            // workflowsToolStripMenuItem
            // 
            this.workflowsToolStripMenuItem.Checked = true;
            this.workflowsToolStripMenuItem.CheckOnClick = true;
            this.workflowsToolStripMenuItem.CheckState = CheckState.Checked;
            this.workflowsToolStripMenuItem.Name = "workflowsToolStripMenuItem";
            this.workflowsToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.workflowsToolStripMenuItem.Text = "Workflows";
            // 
            // reportsToolStripMenuItem
            // 
            this.reportsToolStripMenuItem.Checked = true;
            this.reportsToolStripMenuItem.CheckOnClick = true;
            this.reportsToolStripMenuItem.CheckState = CheckState.Checked;
            this.reportsToolStripMenuItem.Name = "reportsToolStripMenuItem";
            this.reportsToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.reportsToolStripMenuItem.Text = "Reports";
            // 
            // publicationsToolStripMenuItem
            // 
            this.publicationsToolStripMenuItem.Checked = true;
            this.publicationsToolStripMenuItem.CheckOnClick = true;
            this.publicationsToolStripMenuItem.CheckState = CheckState.Checked;
            this.publicationsToolStripMenuItem.Name = "publicationsToolStripMenuItem";
            this.publicationsToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.publicationsToolStripMenuItem.Text = "Publications";
            // 
            // aDIFSchemesToolStripMenuItem
            // 
            this.aDIFSchemesToolStripMenuItem.Checked = true;
            this.aDIFSchemesToolStripMenuItem.CheckOnClick = true;
            this.aDIFSchemesToolStripMenuItem.CheckState = CheckState.Checked;
            this.aDIFSchemesToolStripMenuItem.Name = "aDIFSchemesToolStripMenuItem";
            this.aDIFSchemesToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.aDIFSchemesToolStripMenuItem.Text = "ADIF Schemes";
            // 
            // dbExtToolStripMenuItem
            // 
            this.dbExtToolStripMenuItem.BriritorDevelopmentOnly = false;
            this.dbExtToolStripMenuItem.Checked = true;
            this.dbExtToolStripMenuItem.CheckOnClick = true;
            this.dbExtToolStripMenuItem.CheckState = CheckState.Checked;
            this.dbExtToolStripMenuItem.DesignWindow = null;
            this.dbExtToolStripMenuItem.Name = "dbExtToolStripMenuItem";
            this.dbExtToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.dbExtToolStripMenuItem.Text = "Database Views";
            this.dbExtToolStripMenuItem.UserTag = null;
            // 
            // toolStripButton6
            // 
            this.toolStripButton6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton6.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton6.Image")));
            this.toolStripButton6.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton6.Name = "toolStripButton6";
            this.toolStripButton6.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton6.Text = "Refresh Find Results using defined search criteria.";
            this.toolStripButton6.ToolTipText = "Refresh Find Results using defined search criteria.";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton2.ToolTipText = "Export to Excel";
            // 
            // prodCutPanel
            // 
            this.prodCutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.prodCutPanel.Location = new System.Drawing.Point(3, 28);
            this.prodCutPanel.Name = "prodCutPanel";
            this.prodCutPanel.Size = new System.Drawing.Size(1206, 683);
            this.prodCutPanel.TabIndex = 2;
            // 
            // MMObjectsCapabilityDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "MMObjectsCapabilityDlg";
            this.Size = new System.Drawing.Size(1220, 740);
            this.tabControl.ResumeLayout(false);
            this.prodCatTabPage.ResumeLayout(false);
            this.prodCatTabPage.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage prodCatTabPage;
        private System.Windows.Forms.TabPage classTabPage;
        private System.Windows.Forms.Panel prodCutPanel;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton miSetTags;
        private System.Windows.Forms.ToolStripButton miRemoveTags;
        private System.Windows.Forms.ToolStripButton miClearTags;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton miShowResultUsage;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitBtnView;
        private System.Windows.Forms.ToolStripMenuItem updateConfigurationOnlyToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator updateConfigSeparator;
        private System.Windows.Forms.ToolStripMenuItem baseObjectsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem workflowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem reportsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem publicationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aDIFSchemesToolStripMenuItem;
        private BellaTra.AlfaDesignMenuItem dbExtToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButton6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
    }
}
