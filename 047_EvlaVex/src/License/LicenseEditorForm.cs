/*
 * Builds the License Editor window: a menu strip with Product Catalog, License and Save to File
 * entries sits above a tab control holding Common Data, Applications and Extensions pages. The
 * constructor runs InitializeComponent, which creates every control, subscribes the Create
 * Manually and Save to File Click events to their handlers and adds the controls to the form.
 */
using System;
using System.Windows.Forms;

namespace EvlaVex.License
{
    /// <summary>
    /// Provides a window for editing and managing license information within a Windows Forms
    /// application.
    /// </summary>
    /// <remarks>LicenseEditorForm offers a menu for the product catalog, license templates, license creation
    /// and saving to file, and organizes license information into tabbed sections for common data,
    /// applications and extensions.</remarks>
    public class LicenseEditorForm : Form
    {

        #region Form Layout
        private MenuStrip menuStrip1;
        private ToolStripMenuItem productCatalogToolStripMenuItem;
        private ToolStripMenuItem editCatalogToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem editLicenseTemplatesToolStripMenuItem;
        private ToolStripMenuItem licenceToolStripMenuItem;
        private ToolStripMenuItem createFromProductCatalogToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem createManuallyToolStripMenuItem;
        private TabControl tabControl1;
        private TabPage tabCommonData;
        private TabPage tabApplications;
        private TabPage tabExtensions;
        private ToolStripMenuItem saveToFileToolStripMenuItem;
        /// <summary>
        /// Nothing in this class assigns this, so it stays null and Dispose checks for null before
        /// using it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the LicenseEditorForm class, setting up the user interface
        /// components for license editing.
        /// </summary>
        public LicenseEditorForm()
        {
            // This must run first, because every control field is null until it returns.
            InitializeComponent();
        }

        private void createManuallyToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void saveToFileToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Releases the unmanaged resources used by the Form and optionally releases the managed
        /// resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Layout stays suspended until all properties are set, so each control lays out once. The
        /// tab control is added before the menu strip, so the menu strip, which docks to the top by
        /// default, is docked first and the Fill-docked tabs take only the space below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new MenuStrip();
            this.productCatalogToolStripMenuItem = new ToolStripMenuItem();
            this.editCatalogToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.editLicenseTemplatesToolStripMenuItem = new ToolStripMenuItem();
            this.licenceToolStripMenuItem = new ToolStripMenuItem();
            this.createFromProductCatalogToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.createManuallyToolStripMenuItem = new ToolStripMenuItem();
            this.tabControl1 = new TabControl();
            this.tabCommonData = new TabPage();
            this.tabApplications = new TabPage();
            this.tabExtensions = new TabPage();
            this.saveToFileToolStripMenuItem = new ToolStripMenuItem();
            menuStrip1.SuspendLayout();
            tabControl1.SuspendLayout();
            SuspendLayout();
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new ToolStripItem[] { productCatalogToolStripMenuItem, licenceToolStripMenuItem, saveToFileToolStripMenuItem });
            menuStrip1.Location = new System.Drawing.Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new System.Drawing.Size(833, 24);
            menuStrip1.TabIndex = 0;
            menuStrip1.Text = "";
            // 
            // productCatalogToolStripMenuItem
            // 
            productCatalogToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { editCatalogToolStripMenuItem, toolStripSeparator1, editLicenseTemplatesToolStripMenuItem });
            productCatalogToolStripMenuItem.Name = "productCatalogToolStripMenuItem";
            productCatalogToolStripMenuItem.Size = new System.Drawing.Size(105, 20);
            productCatalogToolStripMenuItem.Text = "Product Catalog";
            // 
            // editCatalogToolStripMenuItem
            // 
            editCatalogToolStripMenuItem.Name = "editCatalogToolStripMenuItem";
            editCatalogToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            editCatalogToolStripMenuItem.Text = "Edit Catalog";
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(190, 6);
            // 
            // editLicenseTemplatesToolStripMenuItem
            // 
            editLicenseTemplatesToolStripMenuItem.Name = "editLicenseTemplatesToolStripMenuItem";
            editLicenseTemplatesToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            editLicenseTemplatesToolStripMenuItem.Text = "Edit License Templates";
            // 
            // licenceToolStripMenuItem
            // 
            licenceToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { createFromProductCatalogToolStripMenuItem, toolStripSeparator2, createManuallyToolStripMenuItem });
            licenceToolStripMenuItem.Name = "licenceToolStripMenuItem";
            licenceToolStripMenuItem.Size = new System.Drawing.Size(59, 20);
            licenceToolStripMenuItem.Text = "License";
            // 
            // createFromProductCatalogToolStripMenuItem
            // 
            createFromProductCatalogToolStripMenuItem.Name = "createFromProductCatalogToolStripMenuItem";
            createFromProductCatalogToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            createFromProductCatalogToolStripMenuItem.Text = "Create from Product Catalog";
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(223, 6);
            // 
            // createManuallyToolStripMenuItem
            // 
            createManuallyToolStripMenuItem.Name = "createManuallyToolStripMenuItem";
            createManuallyToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            createManuallyToolStripMenuItem.Text = "Create Manually";
            createManuallyToolStripMenuItem.Click += createManuallyToolStripMenuItem_Click;
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabCommonData);
            tabControl1.Controls.Add(tabApplications);
            tabControl1.Controls.Add(tabExtensions);
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 24);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(833, 743);
            tabControl1.TabIndex = 1;
            // 
            // tabCommonData
            // 
            tabCommonData.Location = new System.Drawing.Point(4, 22);
            tabCommonData.Name = "tabCommonData";
            tabCommonData.Padding = new System.Windows.Forms.Padding(3);
            tabCommonData.Size = new System.Drawing.Size(825, 717);
            tabCommonData.TabIndex = 0;
            tabCommonData.Text = "Common Data";
            tabCommonData.UseVisualStyleBackColor = true;
            // 
            // tabApplications
            // 
            tabApplications.Location = new System.Drawing.Point(4, 22);
            tabApplications.Name = "tabApplications";
            tabApplications.Padding = new System.Windows.Forms.Padding(3);
            tabApplications.Size = new System.Drawing.Size(825, 717);
            tabApplications.TabIndex = 1;
            tabApplications.Text = "Applications";
            tabApplications.UseVisualStyleBackColor = true;
            // 
            // tabExtensions
            // 
            tabExtensions.Location = new System.Drawing.Point(4, 22);
            tabExtensions.Name = "tabExtensions";
            tabExtensions.Size = new System.Drawing.Size(825, 717);
            tabExtensions.TabIndex = 2;
            tabExtensions.Text = "Extensions";
            tabExtensions.UseVisualStyleBackColor = true;
            // 
            // saveToFileToolStripMenuItem
            // 
            saveToFileToolStripMenuItem.Name = "saveToFileToolStripMenuItem";
            saveToFileToolStripMenuItem.Size = new System.Drawing.Size(80, 20);
            saveToFileToolStripMenuItem.Text = "Save to File";
            saveToFileToolStripMenuItem.Click += saveToFileToolStripMenuItem_Click;
            // 
            // LicenseEditorForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(833, 767);
            Controls.Add(tabControl1);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;
            Name = "LicenseEditorForm";
            Text = "License Editor";
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            tabControl1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
        #endregion
    }
}
