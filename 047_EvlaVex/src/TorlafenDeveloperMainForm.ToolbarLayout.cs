/*
 * Configures the edit and parser-test toolbars, the status bar, the Redis test menu item and the
 * form's own properties, then resumes layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaDesign;
using ZendeLin;
using FenriDor;
using PrideRen;
using BellaTra;
using AlfaWin;
using Microsoft.Win32;
using DiffMatchPatch;
using Microsoft.Extensions.Options;


#pragma warning disable CS8767
#pragma warning disable CS8994
#pragma warning disable IDE1006

namespace EvlaVex
{
	public partial class AlfaDeveloperMainForm : Form
	{
		/// <summary>
		/// Layout is resumed only after all properties are set, so the controls lay out once with
		/// their final sizes.
		/// </summary>
		private void InitializeComponentPart5()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDeveloperMainForm));
            this.designToolBar1.Dock = System.Windows.Forms.DockStyle.None;
            this.designToolBar1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton,
            this.cutToolStripButton,
            this.copyToolStripButton,
            this.pasteToolStripButton,
            this.toolStripSeparator3});
            this.designToolBar1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.designToolBar1.Location = new System.Drawing.Point(323, 0);
            this.designToolBar1.MaximumSize = new System.Drawing.Size(0, 24);
            this.designToolBar1.MinimumSize = new System.Drawing.Size(0, 24);
            this.designToolBar1.Name = "designToolBar1";
            this.designToolBar1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.designToolBar1.Size = new System.Drawing.Size(110, 24);
            this.designToolBar1.TabIndex = 13;
            // 
            // newToolStripButton
            // 
            this.newToolStripButton.BriritorDevelopmentOnly = false;
            this.newToolStripButton.DesignWindow = null;
            this.newToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("newToolStripButton.Image")));
            this.newToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.newToolStripButton.Name = "newToolStripButton";
            this.newToolStripButton.Size = new System.Drawing.Size(23, 21);
            this.newToolStripButton.Text = "&New";
            // 
            // cutToolStripButton
            // 
            this.cutToolStripButton.BriritorDevelopmentOnly = false;
            this.cutToolStripButton.DesignWindow = null;
            this.cutToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cutToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("cutToolStripButton.Image")));
            this.cutToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cutToolStripButton.Name = "cutToolStripButton";
            this.cutToolStripButton.Size = new System.Drawing.Size(23, 21);
            this.cutToolStripButton.Text = "&Cut";
            // 
            // copyToolStripButton
            // 
            this.copyToolStripButton.BriritorDevelopmentOnly = false;
            this.copyToolStripButton.DesignWindow = null;
            this.copyToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.copyToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("copyToolStripButton.Image")));
            this.copyToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.copyToolStripButton.Name = "copyToolStripButton";
            this.copyToolStripButton.Size = new System.Drawing.Size(23, 21);
            this.copyToolStripButton.Text = "&Copy";
            // 
            // pasteToolStripButton
            // 
            this.pasteToolStripButton.BriritorDevelopmentOnly = false;
            this.pasteToolStripButton.DesignWindow = null;
            this.pasteToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pasteToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("pasteToolStripButton.Image")));
            this.pasteToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pasteToolStripButton.Name = "pasteToolStripButton";
            this.pasteToolStripButton.Size = new System.Drawing.Size(23, 21);
            this.pasteToolStripButton.Text = "&Paste";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.BriritorDevelopmentOnly = false;
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 24);
            // 
            // toolStripParserTest
            // 
            this.toolStripParserTest.Anchor = AnchorStyles.Left;
            this.toolStripParserTest.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripParserTest.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsBtnOldParser,
            this.tsBtnNewParser,
            this.tsBtnParserCompare});
            this.toolStripParserTest.Location = new System.Drawing.Point(444, 0);
            this.toolStripParserTest.MaximumSize = new System.Drawing.Size(0, 24);
            this.toolStripParserTest.MinimumSize = new System.Drawing.Size(0, 24);
            this.toolStripParserTest.Name = "toolStripParserTest";
            this.toolStripParserTest.Size = new System.Drawing.Size(81, 24);
            this.toolStripParserTest.TabIndex = 16;
            // 
            // tsBtnOldParser
            // 
            this.tsBtnOldParser.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsBtnOldParser.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnOldParser.Image")));
            this.tsBtnOldParser.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnOldParser.Name = "tsBtnOldParser";
            this.tsBtnOldParser.Size = new System.Drawing.Size(23, 21);
            this.tsBtnOldParser.Text = "Run Old Parser Tests";
            this.tsBtnOldParser.Click += new System.EventHandler(this.TsBtnOldParser_Click);
            // 
            // tsBtnNewParser
            // 
            this.tsBtnNewParser.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsBtnNewParser.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnNewParser.Image")));
            this.tsBtnNewParser.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnNewParser.Name = "tsBtnNewParser";
            this.tsBtnNewParser.Size = new System.Drawing.Size(23, 21);
            this.tsBtnNewParser.Text = "Run NEW Parser Tests";
            this.tsBtnNewParser.Click += new System.EventHandler(this.TsBtnNewParser_Click);
            // 
            // tsBtnParserCompare
            // 
            this.tsBtnParserCompare.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsBtnParserCompare.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnParserCompare.Image")));
            this.tsBtnParserCompare.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnParserCompare.Name = "tsBtnParserCompare";
            this.tsBtnParserCompare.Size = new System.Drawing.Size(23, 21);
            this.tsBtnParserCompare.Text = "Compare Parser Tests";
            this.tsBtnParserCompare.Click += new System.EventHandler(this.TsBtnParserCompare_Click);
            // 
            // designToolBar2
            // 
            this.designToolBar2.Dock = System.Windows.Forms.DockStyle.None;
            this.designToolBar2.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.designToolBar2.Location = new System.Drawing.Point(651, 0);
            this.designToolBar2.MaximumSize = new System.Drawing.Size(0, 24);
            this.designToolBar2.MinimumSize = new System.Drawing.Size(0, 24);
            this.designToolBar2.Name = "designToolBar2";
            this.designToolBar2.Padding = new System.Windows.Forms.Padding(0);
            this.designToolBar2.Size = new System.Drawing.Size(111, 24);
            this.designToolBar2.TabIndex = 14;
            // 
            // statusBar
            // 
            this.statusBar.AutoSize = false;
            this.statusBar.BackColor = System.Drawing.Color.Transparent;
            this.statusBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sbWebserver});
            this.statusBar.Location = new System.Drawing.Point(0, 765);
            this.statusBar.Name = "statusBar";
            this.statusBar.Padding = new System.Windows.Forms.Padding(1, 0, 16, 0);
            this.statusBar.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.statusBar.Size = new System.Drawing.Size(1050, 28);
            this.statusBar.TabIndex = 5;
            // 
            // sbWebserver
            // 
            this.sbWebserver.AutoSize = false;
            this.sbWebserver.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.sbWebserver.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.sbWebserver.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.sbWebserver.Name = "sbWebserver";
            this.sbWebserver.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.sbWebserver.Size = new System.Drawing.Size(122, 23);
            // 
            // miReadFAQ
            // 
            this.miReadFAQ.BriritorDevelopmentOnly = false;
            this.miReadFAQ.DesignWindow = null;
            this.miReadFAQ.Name = "miReadFAQ";
            this.miReadFAQ.Size = new System.Drawing.Size(32, 19);
            this.miReadFAQ.UserTag = null;
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.BriritorDevelopmentOnly = false;
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            this.toolStripSeparator15.Size = new System.Drawing.Size(6, 6);
            // 
            // torlafenDesignMenuSeparator15
            // 
            this.alfaDesignMenuSeparator15.BriritorDevelopmentOnly = false;
            this.alfaDesignMenuSeparator15.Name = "torlafenDesignMenuSeparator15";
            this.alfaDesignMenuSeparator15.Size = new System.Drawing.Size(387, 6);
            // 
            // miRedisService
            // 
            this.miRedisService.BriritorDevelopmentOnly = false;
            this.miRedisService.DesignWindow = null;
            this.miRedisService.Name = "miRedisService";
            this.miRedisService.Size = new System.Drawing.Size(390, 22);
            this.miRedisService.Text = "Test Redis Service";
            this.miRedisService.UserTag = null;
            this.miRedisService.Enabler += new DesignToolStripItemEnabler(this.EnMetaModelMenu);
            this.miRedisService.Click += new System.EventHandler(this.OnTestRedisService);
            // 
            // TorlafenDeveloperMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(222, 222, 222);
            this.ClientSize = new System.Drawing.Size(1050, 793);
            this.Controls.Add(this.mainToolStripContainer);
            this.Controls.Add(this.mainMenu);
            this.Controls.Add(this.statusBar);
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "AlfaDeveloperMainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Briritor Developer Studio";
            this.FormClosing += OnFormClosing;
            this.FormClosed += OnFormClosed;
            this.Load += new System.EventHandler(this.OnLoad);
            this.Resize += new System.EventHandler(this.OnResize);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.mainToolStripContainer.ContentPanel.ResumeLayout(false);
            this.mainToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.mainToolStripContainer.TopToolStripPanel.PerformLayout();
            this.mainToolStripContainer.ResumeLayout(false);
            this.mainToolStripContainer.PerformLayout();
            this.mainPanel.ResumeLayout(false);
            this.rightPanel.Panel1.ResumeLayout(false);
            this.rightPanel.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rightPanel)).EndInit();
            this.rightPanel.ResumeLayout(false);
            this.gridPanel.ResumeLayout(false);
            this.gridCaptionPanel.ResumeLayout(false);
            this.gridCaptionPanel.PerformLayout();
            this.standardToolBar.ResumeLayout(false);
            this.standardToolBar.PerformLayout();
            this.designToolBar1.ResumeLayout(false);
            this.designToolBar1.PerformLayout();
            this.toolStripParserTest.ResumeLayout(false);
            this.toolStripParserTest.PerformLayout();
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
