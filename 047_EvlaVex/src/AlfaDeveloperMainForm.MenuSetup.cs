/*
 * Sets up help, hint, license and meta-model menu items, nesting drop-downs and attaching enabler
 * callbacks and click handlers.
 */
using System;
using System.Configuration;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using AlfaRest;
using Newtonsoft.Json;

namespace EvlaVex
{
    public partial class AlfaDeveloperMainForm : Form
    {
        #region InitializeComponent
        /// <summary>
        /// Every menu item field it uses must already be created before this runs.
        /// </summary>
        void InitializeComponentPart2()
        {
            this.miMergePropertyCommentsAndHint.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miMergePropertyCommentsAndHintPrivate,
            this.miMergePropertyCommentsAndHintProtected,
            this.miMergePropertyCommentsAndHintPublic});
            this.miMergePropertyCommentsAndHint.Name = "miMergePropertyCommentsAndHint";
            this.miMergePropertyCommentsAndHint.Size = new System.Drawing.Size(373, 22);
            this.miMergePropertyCommentsAndHint.Text = "Merge Property Comments and Hint...";
            this.miMergePropertyCommentsAndHint.UserTag = null;
            this.miMergePropertyCommentsAndHint.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            // 
            // miPrivateEditorHints
            // 
            this.miPrivateEditorHints.BriritorDevelopmentOnly = true;
            this.miPrivateEditorHints.DesignWindow = null;
            this.miPrivateEditorHints.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miPrivateEditorHintsExport,
            this.miPrivateEditorHintsClear});
            this.miPrivateEditorHints.Name = "miPrivateEditorHints";
            this.miPrivateEditorHints.Size = new System.Drawing.Size(373, 22);
            this.miPrivateEditorHints.Text = "Private Editor Control Hints...";
            this.miPrivateEditorHints.UserTag = null;
            this.miPrivateEditorHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            // 
            // miPrivateEditorHintsExport
            // 
            this.miPrivateEditorHintsExport.BriritorDevelopmentOnly = true;
            this.miPrivateEditorHintsExport.DesignWindow = null;
            this.miPrivateEditorHintsExport.Name = "miPrivateEditorHintsExport";
            this.miPrivateEditorHintsExport.Size = new System.Drawing.Size(373, 22);
            this.miPrivateEditorHintsExport.Text = "Export";
            this.miPrivateEditorHintsExport.UserTag = null;
            this.miPrivateEditorHintsExport.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            this.miPrivateEditorHintsExport.Click += new System.EventHandler(this.OnExportPrivateEditorHints);
            // 
            // miPrivateEditorHintsClear
            // 
            this.miPrivateEditorHintsClear.BriritorDevelopmentOnly = true;
            this.miPrivateEditorHintsClear.DesignWindow = null;
            this.miPrivateEditorHintsClear.Name = "miPrivateEditorHintsClear";
            this.miPrivateEditorHintsClear.Size = new System.Drawing.Size(373, 22);
            this.miPrivateEditorHintsClear.Text = "Clear";
            this.miPrivateEditorHintsClear.UserTag = null;
            this.miPrivateEditorHintsClear.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            this.miPrivateEditorHintsClear.Click += new System.EventHandler(this.OnOpenClearPrivateEditorHints);
            // 
            // miPublicEditorHints
            // 
            this.miPublicEditorHints.BriritorDevelopmentOnly = true;
            this.miPublicEditorHints.DesignWindow = null;
            this.miPublicEditorHints.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miPublicEditorHintsExport,
            this.miPublicEditorHintsClear});
            this.miPublicEditorHints.Name = "miPublicEditorHints";
            this.miPublicEditorHints.Size = new System.Drawing.Size(373, 22);
            this.miPublicEditorHints.Text = "Public Editor Control Hints...";
            this.miPublicEditorHints.UserTag = null;
            this.miPublicEditorHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            // 
            // miPublicEditorHintsExport
            // 
            this.miPublicEditorHintsExport.BriritorDevelopmentOnly = true;
            this.miPublicEditorHintsExport.DesignWindow = null;
            this.miPublicEditorHintsExport.Name = "miPublicEditorHintsExport";
            this.miPublicEditorHintsExport.Size = new System.Drawing.Size(373, 22);
            this.miPublicEditorHintsExport.Text = "Export";
            this.miPublicEditorHintsExport.UserTag = null;
            this.miPublicEditorHintsExport.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            this.miPublicEditorHintsExport.Click += new System.EventHandler(this.OnExportPublicEditorHints);
            // 
            // miPublicEditorHintsClear
            // 
            this.miPublicEditorHintsClear.BriritorDevelopmentOnly = true;
            this.miPublicEditorHintsClear.DesignWindow = null;
            this.miPublicEditorHintsClear.Name = "miPublicEditorHintsClear";
            this.miPublicEditorHintsClear.Size = new System.Drawing.Size(373, 22);
            this.miPublicEditorHintsClear.Text = "Clear";
            this.miPublicEditorHintsClear.UserTag = null;
            this.miPublicEditorHintsClear.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            this.miPublicEditorHintsClear.Click += new System.EventHandler(this.OnOpenClearPublicEditorHints);
            // 
            // miMergePropertyCommentsAndHintPrivate
            // 
            this.miMergePropertyCommentsAndHintPrivate.BriritorDevelopmentOnly = true;
            this.miMergePropertyCommentsAndHintPrivate.DesignWindow = null;
            this.miMergePropertyCommentsAndHintPrivate.Name = "miMergePropertyCommentsAndHintPrivate";
            this.miMergePropertyCommentsAndHintPrivate.Size = new System.Drawing.Size(373, 22);
            this.miMergePropertyCommentsAndHintPrivate.Text = "Private";
            this.miMergePropertyCommentsAndHintPrivate.UserTag = null;
            this.miMergePropertyCommentsAndHintPrivate.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            this.miMergePropertyCommentsAndHintPrivate.Click += new System.EventHandler(this.OnMergePropertyCommentsAndHintPrivate);
            // 
            // miMergePropertyCommentsAndHintProtected
            // 
            this.miMergePropertyCommentsAndHintProtected.BriritorDevelopmentOnly = true;
            this.miMergePropertyCommentsAndHintProtected.DesignWindow = null;
            this.miMergePropertyCommentsAndHintProtected.Name = "miMergePropertyCommentsAndHintProtected";
            this.miMergePropertyCommentsAndHintProtected.Size = new System.Drawing.Size(373, 22);
            this.miMergePropertyCommentsAndHintProtected.Text = "Protected";
            this.miMergePropertyCommentsAndHintProtected.UserTag = null;
            this.miMergePropertyCommentsAndHintProtected.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            this.miMergePropertyCommentsAndHintProtected.Click += new System.EventHandler(this.OnMergePropertyCommentsAndHintProtected);
            // 
            // miMergePropertyCommentsAndHintPublic
            // 
            this.miMergePropertyCommentsAndHintPublic.BriritorDevelopmentOnly = true;
            this.miMergePropertyCommentsAndHintPublic.DesignWindow = null;
            this.miMergePropertyCommentsAndHintPublic.Name = "miMergePropertyCommentsAndHintPublic";
            this.miMergePropertyCommentsAndHintPublic.Size = new System.Drawing.Size(373, 22);
            this.miMergePropertyCommentsAndHintPublic.Text = "Public";
            this.miMergePropertyCommentsAndHintPublic.UserTag = null;
            this.miMergePropertyCommentsAndHintPublic.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnGlobalMenu);
            this.miMergePropertyCommentsAndHintPublic.Click += new System.EventHandler(this.OnMergePropertyCommentsAndHintPublic);
            // 
            // miHelpCreateXMLDocument
            // 
            this.miHelpCreateXMLDocument.BriritorDevelopmentOnly = true;
            this.miHelpCreateXMLDocument.DesignWindow = null;
            this.miHelpCreateXMLDocument.Name = "miHelpCreateXMLDocument";
            this.miHelpCreateXMLDocument.Size = new System.Drawing.Size(373, 22);
            this.miHelpCreateXMLDocument.Text = "Create Help XML Document ...";
            this.miHelpCreateXMLDocument.UserTag = null;
            this.miHelpCreateXMLDocument.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpCreateXMLDocument.Click += new System.EventHandler(this.OnCreateHelpXmlDoc);
            // 
            // miHelpUpdateLinks
            // 
            this.miHelpUpdateLinks.BriritorDevelopmentOnly = true;
            this.miHelpUpdateLinks.DesignWindow = null;
            this.miHelpUpdateLinks.Name = "miHelpUpdateLinks";
            this.miHelpUpdateLinks.Size = new System.Drawing.Size(373, 22);
            this.miHelpUpdateLinks.Text = "Update Help Links from Help Content Path...";
            this.miHelpUpdateLinks.UserTag = null;
            this.miHelpUpdateLinks.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpUpdateLinks.Click += new System.EventHandler(this.OnUpdateHelpLinksFromHelpContentPath);
            // 
            // alfaDesignMenuItem21
            // 
            this.alfaDesignMenuItem21.BriritorDevelopmentOnly = true;
            this.alfaDesignMenuItem21.DesignWindow = null;
            this.alfaDesignMenuItem21.Name = "alfaDesignMenuItem21";
            this.alfaDesignMenuItem21.Size = new System.Drawing.Size(373, 22);
            this.alfaDesignMenuItem21.Text = "Remove Help Links from Meta-Model Objects...";
            this.alfaDesignMenuItem21.UserTag = null;
            this.alfaDesignMenuItem21.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.alfaDesignMenuItem21.Click += new System.EventHandler(this.OnRemoveHelpLinks);
            // 
            // miHelpUpdateFromViewModel
            // 
            this.miHelpUpdateFromViewModel.BriritorDevelopmentOnly = true;
            this.miHelpUpdateFromViewModel.DesignWindow = null;
            this.miHelpUpdateFromViewModel.Name = "miHelpUpdateFromViewModel";
            this.miHelpUpdateFromViewModel.Size = new System.Drawing.Size(373, 22);
            this.miHelpUpdateFromViewModel.Text = "Update Help from View Model...";
            this.miHelpUpdateFromViewModel.UserTag = null;
            this.miHelpUpdateFromViewModel.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpUpdateFromViewModel.Click += new System.EventHandler(this.OnUpdateHelpFromViewModel);
            // 
            // miHelpExportHints
            // 
            this.miHelpExportHints.BriritorDevelopmentOnly = true;
            this.miHelpExportHints.DesignWindow = null;
            this.miHelpExportHints.Name = "miHelpExportHints";
            this.miHelpExportHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportHints.Text = "Export View Hints...";
            this.miHelpExportHints.UserTag = null;
            this.miHelpExportHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportHints.Click += new System.EventHandler(this.OnExportViewHints);
            // 
            // miHelpImportHints
            // 
            this.miHelpImportHints.BriritorDevelopmentOnly = true;
            this.miHelpImportHints.DesignWindow = null;
            this.miHelpImportHints.Name = "miHelpImportHints";
            this.miHelpImportHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportHints.Text = "Import View Hints...";
            this.miHelpImportHints.UserTag = null;
            this.miHelpImportHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportHints.Click += new System.EventHandler(this.OnImportViewHints);
            // 
            // miHelpExportReportHints
            // 
            this.miHelpExportReportHints.BriritorDevelopmentOnly = true;
            this.miHelpExportReportHints.DesignWindow = null;
            this.miHelpExportReportHints.Name = "miHelpExportReportHints";
            this.miHelpExportReportHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportReportHints.Text = "Export Report Hints...";
            this.miHelpExportReportHints.UserTag = null;
            this.miHelpExportReportHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportReportHints.Click += new System.EventHandler(this.OnExportReportViewHints);
            // 
            // miHelpImportReportHints
            // 
            this.miHelpImportReportHints.BriritorDevelopmentOnly = true;
            this.miHelpImportReportHints.DesignWindow = null;
            this.miHelpImportReportHints.Name = "miHelpImportReportHints";
            this.miHelpImportReportHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportReportHints.Text = "Import Report Hints...";
            this.miHelpImportReportHints.UserTag = null;
            this.miHelpImportReportHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportReportHints.Click += new System.EventHandler(this.OnImportReportViewHints);
            // 
            // miHelpExportViews
            // 
            this.miHelpExportViews.BriritorDevelopmentOnly = true;
            this.miHelpExportViews.DesignWindow = null;
            this.miHelpExportViews.Name = "miHelpExportViews";
            this.miHelpExportViews.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportViews.Text = "Export View Attributes...";
            this.miHelpExportViews.UserTag = null;
            this.miHelpExportViews.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportViews.Click += new System.EventHandler(this.OnExportViewDescriptions);
            // 
            // miHelpImportViews
            // 
            this.miHelpImportViews.BriritorDevelopmentOnly = true;
            this.miHelpImportViews.DesignWindow = null;
            this.miHelpImportViews.Name = "miHelpImportViews";
            this.miHelpImportViews.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportViews.Text = "Import View Attributes...";
            this.miHelpImportViews.UserTag = null;
            this.miHelpImportViews.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportViews.Click += new System.EventHandler(this.OnImportViewDescriptions);
            // 
            // miHelpExportBFunAttrs
            // 
            this.miHelpExportBFunAttrs.BriritorDevelopmentOnly = true;
            this.miHelpExportBFunAttrs.DesignWindow = null;
            this.miHelpExportBFunAttrs.Name = "miHelpExportBFunAttrs";
            this.miHelpExportBFunAttrs.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportBFunAttrs.Text = "Export Business Functions Attributes...";
            this.miHelpExportBFunAttrs.UserTag = null;
            this.miHelpExportBFunAttrs.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportBFunAttrs.Click += new System.EventHandler(this.OnExportBFunAttrs);
            // 
            // miHelpImportBFunAttrs
            // 
            this.miHelpImportBFunAttrs.BriritorDevelopmentOnly = true;
            this.miHelpImportBFunAttrs.DesignWindow = null;
            this.miHelpImportBFunAttrs.Name = "miHelpImportBFunAttrs";
            this.miHelpImportBFunAttrs.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportBFunAttrs.Text = "Import Business Functions Attributes...";
            this.miHelpImportBFunAttrs.UserTag = null;
            this.miHelpImportBFunAttrs.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportBFunAttrs.Click += new System.EventHandler(this.OnImportBFunAttrs);
            // 
            // miExportClassesCaptionAndHint
            // 
            this.miExportClassesCaptionAndHint.BriritorDevelopmentOnly = true;
            this.miExportClassesCaptionAndHint.DesignWindow = null;
            this.miExportClassesCaptionAndHint.Name = "miExportClassesCaptionAndHint";
            this.miExportClassesCaptionAndHint.Size = new System.Drawing.Size(373, 22);
            this.miExportClassesCaptionAndHint.Text = "Export Class Attributes";
            this.miExportClassesCaptionAndHint.UserTag = null;
            this.miExportClassesCaptionAndHint.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miExportClassesCaptionAndHint.Click += new System.EventHandler(this.OnExportClassCaptionsAndHints);
            // 
            // miImportClassesCaptionAndHint
            // 
            this.miImportClassesCaptionAndHint.BriritorDevelopmentOnly = true;
            this.miImportClassesCaptionAndHint.DesignWindow = null;
            this.miImportClassesCaptionAndHint.Name = "miImportClassesCaptionAndHint";
            this.miImportClassesCaptionAndHint.Size = new System.Drawing.Size(373, 22);
            this.miImportClassesCaptionAndHint.Text = "Import Class Attributes";
            this.miImportClassesCaptionAndHint.UserTag = null;
            this.miImportClassesCaptionAndHint.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miImportClassesCaptionAndHint.Click += new System.EventHandler(this.OnImportClassCaptionAndHints);
            // 
            // miHelpExportClassPropertyHints
            // 
            this.miHelpExportClassPropertyHints.BriritorDevelopmentOnly = true;
            this.miHelpExportClassPropertyHints.DesignWindow = null;
            this.miHelpExportClassPropertyHints.Name = "miHelpExportClassPropertyHints";
            this.miHelpExportClassPropertyHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportClassPropertyHints.Text = "Export Class Property Hints...";
            this.miHelpExportClassPropertyHints.UserTag = null;
            this.miHelpExportClassPropertyHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportClassPropertyHints.Click += new System.EventHandler(this.OnExportClassPropertyHints);
            // 
            // miHelpImportClassPropertyHints
            // 
            this.miHelpImportClassPropertyHints.BriritorDevelopmentOnly = true;
            this.miHelpImportClassPropertyHints.DesignWindow = null;
            this.miHelpImportClassPropertyHints.Name = "miHelpImportClassPropertyHints";
            this.miHelpImportClassPropertyHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportClassPropertyHints.Text = "Import Class Property Hints...";
            this.miHelpImportClassPropertyHints.UserTag = null;
            this.miHelpImportClassPropertyHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportClassPropertyHints.Click += new System.EventHandler(this.OnImportClassPropertyHints);
            // 
            // miHelpExportLocalClassPropertyHints
            // 
            this.miHelpExportLocalClassPropertyHints.BriritorDevelopmentOnly = true;
            this.miHelpExportLocalClassPropertyHints.DesignWindow = null;
            this.miHelpExportLocalClassPropertyHints.Name = "miHelpExportLocalClassPropertyHints";
            this.miHelpExportLocalClassPropertyHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportLocalClassPropertyHints.Text = "Export Local Class Property Hints...";
            this.miHelpExportLocalClassPropertyHints.UserTag = null;
            this.miHelpExportLocalClassPropertyHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportLocalClassPropertyHints.Click += new System.EventHandler(this.OnExportLocalClassPropertyHints);
            // 
            // miHelpImportLocalClassPropertyHints
            // 
            this.miHelpImportLocalClassPropertyHints.BriritorDevelopmentOnly = true;
            this.miHelpImportLocalClassPropertyHints.DesignWindow = null;
            this.miHelpImportLocalClassPropertyHints.Name = "miHelpImportLocalClassPropertyHints";
            this.miHelpImportLocalClassPropertyHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportLocalClassPropertyHints.Text = "Import Local Class Property Hints...";
            this.miHelpImportLocalClassPropertyHints.UserTag = null;
            this.miHelpImportLocalClassPropertyHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportLocalClassPropertyHints.Click += new System.EventHandler(this.OnImportLocalClassPropertyHints);
            // 
            // miHelpExportClassSettingsPropertyHints
            // 
            this.miHelpExportClassSettingsPropertyHints.BriritorDevelopmentOnly = true;
            this.miHelpExportClassSettingsPropertyHints.DesignWindow = null;
            this.miHelpExportClassSettingsPropertyHints.Name = "miHelpExportClassSettingsPropertyHints";
            this.miHelpExportClassSettingsPropertyHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportClassSettingsPropertyHints.Text = "Export Class-Settings Property Hints and Caption...";
            this.miHelpExportClassSettingsPropertyHints.UserTag = null;
            this.miHelpExportClassSettingsPropertyHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportClassSettingsPropertyHints.Click += new System.EventHandler(this.OnExportClassSettingsPropertyHints);
            // 
            // miHelpImportClassSettingsPropertyHints
            // 
            this.miHelpImportClassSettingsPropertyHints.BriritorDevelopmentOnly = true;
            this.miHelpImportClassSettingsPropertyHints.DesignWindow = null;
            this.miHelpImportClassSettingsPropertyHints.Name = "miHelpImportClassSettingsPropertyHints";
            this.miHelpImportClassSettingsPropertyHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportClassSettingsPropertyHints.Text = "Import Class-Settings Property Hints and Caption...";
            this.miHelpImportClassSettingsPropertyHints.UserTag = null;
            this.miHelpImportClassSettingsPropertyHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportClassSettingsPropertyHints.Click += new System.EventHandler(this.OnImportClassSettingsPropertyHints);
            // 
            // miHelpExportEnumHints
            // 
            this.miHelpExportEnumHints.BriritorDevelopmentOnly = true;
            this.miHelpExportEnumHints.DesignWindow = null;
            this.miHelpExportEnumHints.Name = "miHelpExportEnumHints";
            this.miHelpExportEnumHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportEnumHints.Text = "Export Enumeration Hints...";
            this.miHelpExportEnumHints.UserTag = null;
            this.miHelpExportEnumHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportEnumHints.Click += new System.EventHandler(this.OnExportEnumerationHints);
            // 
            // miHelpImportEnumHints
            // 
            this.miHelpImportEnumHints.BriritorDevelopmentOnly = true;
            this.miHelpImportEnumHints.DesignWindow = null;
            this.miHelpImportEnumHints.Name = "miHelpImportEnumHints";
            this.miHelpImportEnumHints.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportEnumHints.Text = "Import Enumeration Hints...";
            this.miHelpImportEnumHints.UserTag = null;
            this.miHelpImportEnumHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportEnumHints.Click += new System.EventHandler(this.OnImportEnumerationHints);
            // 
            // miExportViewBaseClasses
            // 
            this.miExportViewBaseClasses.BriritorDevelopmentOnly = true;
            this.miExportViewBaseClasses.DesignWindow = null;
            this.miExportViewBaseClasses.Name = "miExportViewBaseClasses";
            this.miExportViewBaseClasses.Size = new System.Drawing.Size(373, 22);
            this.miExportViewBaseClasses.Text = "Export View Base Classes";
            this.miExportViewBaseClasses.UserTag = null;
            this.miExportViewBaseClasses.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miExportViewBaseClasses.Click += new System.EventHandler(this.OnExportViewBaseClasses);
            // 
            // miImportViewBaseClasses
            // 
            this.miImportViewBaseClasses.BriritorDevelopmentOnly = true;
            this.miImportViewBaseClasses.DesignWindow = null;
            this.miImportViewBaseClasses.Name = "miImportViewBaseClasses";
            this.miImportViewBaseClasses.Size = new System.Drawing.Size(373, 22);
            this.miImportViewBaseClasses.Text = "Import View Base Classes";
            this.miImportViewBaseClasses.UserTag = null;
            this.miImportViewBaseClasses.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miImportViewBaseClasses.Click += new System.EventHandler(this.OnImportViewBaseClasses);
            // 
            // miHelpExportAssistants
            // 
            this.miHelpExportAssistants.BriritorDevelopmentOnly = false;
            this.miHelpExportAssistants.DesignWindow = null;
            this.miHelpExportAssistants.Name = "miHelpExportAssistants";
            this.miHelpExportAssistants.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportAssistants.Text = "Export Automated Assistants...";
            this.miHelpExportAssistants.UserTag = null;
            this.miHelpExportAssistants.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportAssistants.Click += new System.EventHandler(this.OnExportAutomatedAssistants);
            // 
            // miHelpImportAssistants
            // 
            this.miHelpImportAssistants.BriritorDevelopmentOnly = false;
            this.miHelpImportAssistants.DesignWindow = null;
            this.miHelpImportAssistants.Name = "miHelpImportAssistants";
            this.miHelpImportAssistants.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportAssistants.Text = "Import Automated Assistants...";
            this.miHelpImportAssistants.UserTag = null;
            this.miHelpImportAssistants.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportAssistants.Click += new System.EventHandler(this.OnImportAutomatedAssistants);
            // 
            // miHelpExportTooltipButtons
            // 
            this.miHelpExportTooltipButtons.BriritorDevelopmentOnly = false;
            this.miHelpExportTooltipButtons.DesignWindow = null;
            this.miHelpExportTooltipButtons.Name = "miHelpExportTooltipButtons";
            this.miHelpExportTooltipButtons.Size = new System.Drawing.Size(373, 22);
            this.miHelpExportTooltipButtons.Text = "Export Presentation Objects Menu Bar Buttons Tooltips...";
            this.miHelpExportTooltipButtons.UserTag = null;
            this.miHelpExportTooltipButtons.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpExportTooltipButtons.Click += new System.EventHandler(this.OnExportTooltipButtons);
            // 
            // miHelpImportTooltipButtons
            // 
            this.miHelpImportTooltipButtons.BriritorDevelopmentOnly = false;
            this.miHelpImportTooltipButtons.DesignWindow = null;
            this.miHelpImportTooltipButtons.Name = "miHelpImportTooltipButtons";
            this.miHelpImportTooltipButtons.Size = new System.Drawing.Size(373, 22);
            this.miHelpImportTooltipButtons.Text = "Import Presentation Objects Menu Bar Buttons Tooltips...";
            this.miHelpImportTooltipButtons.UserTag = null;
            this.miHelpImportTooltipButtons.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpImportTooltipButtons.Click += new System.EventHandler(this.OnImportTooltipButtons);
            // 
            // miCreateExpandHelpTable
            // 
            this.miCreateExpandHelpTable.BriritorDevelopmentOnly = true;
            this.miCreateExpandHelpTable.DesignWindow = null;
            this.miCreateExpandHelpTable.Name = "miCreateExpandHelpTable";
            this.miCreateExpandHelpTable.Size = new System.Drawing.Size(373, 22);
            this.miCreateExpandHelpTable.Text = "Generate Expand Help Table...";
            this.miCreateExpandHelpTable.UserTag = null;
            this.miCreateExpandHelpTable.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCreateExpandHelpTable.Click += new System.EventHandler(this.OnCreateExpandHelpTable);
            // 
            // miCreateClassTemplateDocInfo
            // 
            this.miCreateClassTemplateDocInfo.BriritorDevelopmentOnly = true;
            this.miCreateClassTemplateDocInfo.DesignWindow = null;
            this.miCreateClassTemplateDocInfo.Name = "miCreateClassTemplateDocInfo";
            this.miCreateClassTemplateDocInfo.Size = new System.Drawing.Size(373, 22);
            this.miCreateClassTemplateDocInfo.Text = "Generate Class Template Document Information...";
            this.miCreateClassTemplateDocInfo.UserTag = null;
            this.miCreateClassTemplateDocInfo.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCreateClassTemplateDocInfo.Click += new System.EventHandler(this.OnCreateClassTemplateDocInfo);
            // 
            // miHelpCreateSearchIndex
            // 
            this.miHelpCreateSearchIndex.BriritorDevelopmentOnly = true;
            this.miHelpCreateSearchIndex.DesignWindow = null;
            this.miHelpCreateSearchIndex.Name = "miHelpCreateSearchIndex";
            this.miHelpCreateSearchIndex.Size = new System.Drawing.Size(373, 22);
            this.miHelpCreateSearchIndex.Text = "Create Full-Text Search Index...";
            this.miHelpCreateSearchIndex.UserTag = null;
            this.miHelpCreateSearchIndex.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miHelpCreateSearchIndex.Click += new System.EventHandler(this.OnCreateHelpSearchIndex);
            // 
            // miCreateUpdateHelpContext
            // 
            this.miCreateUpdateHelpContext.BriritorDevelopmentOnly = false;
            this.miCreateUpdateHelpContext.DesignWindow = null;
            this.miCreateUpdateHelpContext.Name = "miCreateUpdateHelpContext";
            this.miCreateUpdateHelpContext.Size = new System.Drawing.Size(373, 22);
            this.miCreateUpdateHelpContext.Text = "Create/Update Help Context Contents...";
            this.miCreateUpdateHelpContext.UserTag = null;
            this.miCreateUpdateHelpContext.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCreateUpdateHelpContext.Click += new System.EventHandler(this.onCreateUpdateHelpContext);
            // 
            // miCreateHelpIndexFromWebPage
            // 
            this.miCreateHelpIndexFromWebPage.BriritorDevelopmentOnly = false;
            this.miCreateHelpIndexFromWebPage.DesignWindow = null;
            this.miCreateHelpIndexFromWebPage.Name = "miCreateHelpIndexFromWebPage";
            this.miCreateHelpIndexFromWebPage.Size = new System.Drawing.Size(373, 22);
            this.miCreateHelpIndexFromWebPage.Text = "Create Help Index with Help web link";
            this.miCreateHelpIndexFromWebPage.UserTag = null;
            this.miCreateHelpIndexFromWebPage.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnOnlyInDevMode);
            this.miCreateHelpIndexFromWebPage.Click += new System.EventHandler(this.onCreateHelpIndexFromWebPage);
            // 
            // miRightsManager
            // 
            this.miRightsManager.BriritorDevelopmentOnly = true;
            this.miRightsManager.DesignWindow = null;
            this.miRightsManager.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miInitRightsManager});
            this.miRightsManager.Name = "miRightsManager";
            this.miRightsManager.Size = new System.Drawing.Size(236, 22);
            this.miRightsManager.Text = "Rights Manager";
            this.miRightsManager.UserTag = null;
            this.miRightsManager.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedOpen);
            // 
            // miInitRightsManager
            // 
            this.miInitRightsManager.BriritorDevelopmentOnly = true;
            this.miInitRightsManager.DesignWindow = null;
            this.miInitRightsManager.Name = "miInitRightsManager";
            this.miInitRightsManager.Size = new System.Drawing.Size(203, 22);
            this.miInitRightsManager.Text = "Initialize Rights Manager";
            this.miInitRightsManager.UserTag = null;
            this.miInitRightsManager.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnInitRightsManager);
            this.miInitRightsManager.Click += new System.EventHandler(this.CmInitRightsManager);
            //
            // alfaDesignMenuItem1
            //
            this.alfaDesignMenuItem1.BriritorDevelopmentOnly = true;
            this.alfaDesignMenuItem1.DesignWindow = null;
            this.alfaDesignMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSetClassCapability,
            this.toolStripSeparator13,
            this.toolStripSeparator9, this.getUniqueDBSystemIdentifierToolStripMenuItem});
            this.alfaDesignMenuItem1.Name = "alfaDesignMenuItem1";
            this.alfaDesignMenuItem1.Size = new System.Drawing.Size(236, 22);
            this.alfaDesignMenuItem1.Text = "License Manager";
            this.alfaDesignMenuItem1.UserTag = null;
            // 
            // miSetClassCapability
            // 
            this.miSetClassCapability.BriritorDevelopmentOnly = true;
            this.miSetClassCapability.DesignWindow = null;
            this.miSetClassCapability.Name = "miSetClassCapability";
            this.miSetClassCapability.Size = new System.Drawing.Size(254, 22);
            this.miSetClassCapability.Text = "Set Class Capability...";
            this.miSetClassCapability.UserTag = null;
            this.miSetClassCapability.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miSetClassCapability.Click += new System.EventHandler(this.OnSetClassCapability);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.BriritorDevelopmentOnly = false;
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(251, 6);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(251, 6);
            // 
            // getUniqueDBSystemIdentifierToolStripMenuItem
            // 
            this.getUniqueDBSystemIdentifierToolStripMenuItem.BriritorDevelopmentOnly = false;
            this.getUniqueDBSystemIdentifierToolStripMenuItem.DesignWindow = null;
            this.getUniqueDBSystemIdentifierToolStripMenuItem.Name = "getUniqueDBSystemIdentifierToolStripMenuItem";
            this.getUniqueDBSystemIdentifierToolStripMenuItem.Size = new System.Drawing.Size(254, 22);
            this.getUniqueDBSystemIdentifierToolStripMenuItem.Text = "Get Unique DB/System Identifier";
            this.getUniqueDBSystemIdentifierToolStripMenuItem.UserTag = null;
            this.getUniqueDBSystemIdentifierToolStripMenuItem.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.getUniqueDBSystemIdentifierToolStripMenuItem.Click += new System.EventHandler(this.OnGetUniqueDbSystemIdentifier);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(233, 6);
            // 
            // miUserAutentication
            // 
            this.miUserAutentication.BriritorDevelopmentOnly = false;
            this.miUserAutentication.DesignWindow = null;
            this.miUserAutentication.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miGenerateUserHash});
            this.miUserAutentication.Name = "miUserAutentication";
            this.miUserAutentication.Size = new System.Drawing.Size(236, 22);
            this.miUserAutentication.Text = "ARIS Interoperability";
            this.miUserAutentication.UserTag = null;
            this.miUserAutentication.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnManagerMenu);
            // 
            // miGenerateUserHash
            // 
            this.miGenerateUserHash.BriritorDevelopmentOnly = false;
            this.miGenerateUserHash.DesignWindow = null;
            this.miGenerateUserHash.Name = "miGenerateUserHash";
            this.miGenerateUserHash.Size = new System.Drawing.Size(181, 22);
            this.miGenerateUserHash.Text = "Generate User Token";
            this.miGenerateUserHash.UserTag = null;
            this.miGenerateUserHash.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedOpen);
            this.miGenerateUserHash.Click += new System.EventHandler(this.OnGenerateUserHash);
            // 
            // alfaDesignMenuSeparator12
            // 
            this.alfaDesignMenuSeparator12.BriritorDevelopmentOnly = false;
            this.alfaDesignMenuSeparator12.Name = "alfaDesignMenuSeparator12";
            this.alfaDesignMenuSeparator12.Size = new System.Drawing.Size(233, 6);
            // 
            // miMetaModel
            // 
            this.miMetaModel.BriritorDevelopmentOnly = false;
            this.miMetaModel.DesignWindow = null;
            this.miMetaModel.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alfaDesignMenuItem8,
            this.miUpdateConfigFromMaster,
            this.miUpdateStandardFromMasterDb,
            this.miUpdateStandardFromMasterRepo,
            this.miOPenConfigHistory,
            this.miRereadMM,
            this.alfaDesignMenuItem11,
            this.alfaDesignMenuSeparator6,
            this.miCreateMMStandardUpdateFile,
            this.alfaDesignMenuSeparator8,
            this.miCreateMMConfigUpdateFile,
            this.alfaDesignMenuItem13,
            this.alfaDesignMenuSeparator13,
            this.miSetConfigName,
            this.miSetCurrentTag,
            this.alfaDesignMenuItem20,
            this.miSetCurWorkspace,
            this.miClearAllWorkspaces,
            this.miAddCurWorkspace,
            this.miCreateExtensionUpdateFile,
            this.toolStripSeparator7,
            this.miUpdateMetaModel,
            this.miMergeDesignChanges,
            this.miCompareMetaModels,
            this.miSaveFullMetaModel,
            this.miSaveFullMetaModelInMultipleFiles,
            this.miReadFullMetaModelFromMultipleFiles,
            this.alfaDesignMenuSeparator14,
            this.alfaDesignMenuItem2,
            this.alfaDesignMenuItem9,
            this.alfaDesignMenuSeparator7,
            this.miSaveConfiguration,
            this.miMergeConfiguration,
            this.miReadConfiguration,
            this.alfaDesignMenuItem5,
            this.toolStripSeparator6,
            this.miClearMetaModel,
            this.miClearInstances,
            this.alfaDesignMenuSeparator3,
            this.checkMMDBConsistencyMI,
            this.toolStripSeparator11,
            this.checkAllQueriesToolStripMenuItem,
            this.alfaDesignMenuItem7,
            this.alfaDesignMenuItem12,
            this.toolStripSeparator8,
            this.miMetaModelAnalysis,
            this.miPublicateMMInfo,
            this.alfaDesignMenuSeparator15,
            this.miRedisService});
            this.miMetaModel.Name = "miMetaModel";
            this.miMetaModel.Size = new System.Drawing.Size(85, 20);
            this.miMetaModel.Text = "Meta Model";
            this.miMetaModel.UserTag = null;
            this.miMetaModel.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnMetaModelRootMenu);
            // 
            // alfaDesignMenuItem8
            // 
            this.alfaDesignMenuItem8.BriritorDevelopmentOnly = false;
            this.alfaDesignMenuItem8.DesignWindow = null;
            this.alfaDesignMenuItem8.Name = "alfaDesignMenuItem8";
            this.alfaDesignMenuItem8.Size = new System.Drawing.Size(390, 22);
            this.alfaDesignMenuItem8.Text = "Update Meta-Model...";
            this.alfaDesignMenuItem8.UserTag = null;
            this.alfaDesignMenuItem8.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUpdateMM);
            this.alfaDesignMenuItem8.Click += new System.EventHandler(this.OnUpdateMetaModel);
            // 
            // miUpdateConfigFromMaster
            // 
            this.miUpdateConfigFromMaster.BriritorDevelopmentOnly = false;
            this.miUpdateConfigFromMaster.DesignWindow = null;
            this.miUpdateConfigFromMaster.Name = "miUpdateConfigFromMaster";
            this.miUpdateConfigFromMaster.Size = new System.Drawing.Size(390, 22);
            this.miUpdateConfigFromMaster.Text = "Update Meta-Model Configuration from Master Database";
            this.miUpdateConfigFromMaster.UserTag = null;
            this.miUpdateConfigFromMaster.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUpdateMMConfigFromMaster);
            this.miUpdateConfigFromMaster.Click += new System.EventHandler(this.OnUpdateConfigFromMaster);
            // 
            // miUpdateStandardFromMasterDb
            // 
            this.miUpdateStandardFromMasterDb.BriritorDevelopmentOnly = true;
            this.miUpdateStandardFromMasterDb.DesignWindow = null;
            this.miUpdateStandardFromMasterDb.Name = "miUpdateStandardFromMasterDb";
            this.miUpdateStandardFromMasterDb.Size = new System.Drawing.Size(390, 22);
            this.miUpdateStandardFromMasterDb.Text = "Update Meta-Model Standard from Master Database";
            this.miUpdateStandardFromMasterDb.UserTag = null;
            this.miUpdateStandardFromMasterDb.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUpdateMMStandardFromMaster);
            this.miUpdateStandardFromMasterDb.Click += new System.EventHandler(this.OnUpdateStandardFromMasterDb);
            // 
            // miUpdateStandardFromMasterRepo
            // 
            this.miUpdateStandardFromMasterRepo.BriritorDevelopmentOnly = true;
            this.miUpdateStandardFromMasterRepo.DesignWindow = null;
            this.miUpdateStandardFromMasterRepo.Name = "miUpdateStandardFromMasterRepo";
            this.miUpdateStandardFromMasterRepo.Size = new System.Drawing.Size(390, 22);
            this.miUpdateStandardFromMasterRepo.Text = "Update Meta-Model Standard from Master Repository";
            this.miUpdateStandardFromMasterRepo.UserTag = null;
            this.miUpdateStandardFromMasterRepo.Visible = false;
            this.miUpdateStandardFromMasterRepo.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUpdateMMStandardFromMaster);
            this.miUpdateStandardFromMasterRepo.Click += new System.EventHandler(this.OnUpdateStandardFromMasterRepo);
            // 
            // miOPenConfigHistory
            // 
            this.miOPenConfigHistory.BriritorDevelopmentOnly = false;
            this.miOPenConfigHistory.DesignWindow = null;
            this.miOPenConfigHistory.Name = "miOPenConfigHistory";
            this.miOPenConfigHistory.Size = new System.Drawing.Size(390, 22);
            this.miOPenConfigHistory.Text = "Show Update Meta-Model Configuration History...";
            this.miOPenConfigHistory.UserTag = null;
            this.miOPenConfigHistory.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnMetaModelMenu);
            this.miOPenConfigHistory.Click += new System.EventHandler(this.OnOpenMMConfigHistory);
            // 
            // miRereadMM
            // 
            this.miRereadMM.BriritorDevelopmentOnly = false;
            this.miRereadMM.DesignWindow = null;
            this.miRereadMM.Name = "miRereadMM";
            this.miRereadMM.Size = new System.Drawing.Size(390, 22);
            this.miRereadMM.Text = "Reread Meta-Model...";
            this.miRereadMM.UserTag = null;
            this.miRereadMM.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnMetaModelMenu);
            this.miRereadMM.Click += new System.EventHandler(this.OnRereadMM);
            // 
            // alfaDesignMenuItem11
            // 
            this.alfaDesignMenuItem11.BriritorDevelopmentOnly = false;
            this.alfaDesignMenuItem11.DesignWindow = null;
            this.alfaDesignMenuItem11.Name = "alfaDesignMenuItem11";
            this.alfaDesignMenuItem11.Size = new System.Drawing.Size(390, 22);
            this.alfaDesignMenuItem11.Text = "Clear Meta-Model Changes...";
            this.alfaDesignMenuItem11.UserTag = null;
            this.alfaDesignMenuItem11.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnSaveChanges);
            this.alfaDesignMenuItem11.Click += new System.EventHandler(this.OnClearMMChanges);
            // 
            // alfaDesignMenuSeparator6
            // 
            this.alfaDesignMenuSeparator6.BriritorDevelopmentOnly = false;
            this.alfaDesignMenuSeparator6.Name = "alfaDesignMenuSeparator6";
            this.alfaDesignMenuSeparator6.Size = new System.Drawing.Size(387, 6);
            // 
            // miCreateMMStandardUpdateFile
            // 
            this.miCreateMMStandardUpdateFile.BriritorDevelopmentOnly = true;
            this.miCreateMMStandardUpdateFile.DesignWindow = null;
            this.miCreateMMStandardUpdateFile.Name = "miCreateMMStandardUpdateFile";
            this.miCreateMMStandardUpdateFile.Size = new System.Drawing.Size(390, 22);
            this.miCreateMMStandardUpdateFile.Text = "Create Standard Meta-Model Update File";
            this.miCreateMMStandardUpdateFile.UserTag = null;
            this.miCreateMMStandardUpdateFile.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCreateMMStandardUpdateFile.Click += new System.EventHandler(this.OnCreateStandardUpdateFile);
            // 
            // alfaDesignMenuSeparator8
            // 
            this.alfaDesignMenuSeparator8.BriritorDevelopmentOnly = true;
            this.alfaDesignMenuSeparator8.Name = "alfaDesignMenuSeparator8";
            this.alfaDesignMenuSeparator8.Size = new System.Drawing.Size(387, 6);
            // 
            // miCreateMMConfigUpdateFile
            // 
            this.miCreateMMConfigUpdateFile.BriritorDevelopmentOnly = false;
            this.miCreateMMConfigUpdateFile.DesignWindow = null;
            this.miCreateMMConfigUpdateFile.Name = "miCreateMMConfigUpdateFile";
            this.miCreateMMConfigUpdateFile.Size = new System.Drawing.Size(390, 22);
            this.miCreateMMConfigUpdateFile.Text = "Create Configuration Meta-Model Update File";
            this.miCreateMMConfigUpdateFile.UserTag = null;
            this.miCreateMMConfigUpdateFile.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnMetaModelMenu);
            this.miCreateMMConfigUpdateFile.Click += new System.EventHandler(this.OnCreateConfigUpdateFile);
            // 
            // alfaDesignMenuItem13
            // 
            this.alfaDesignMenuItem13.BriritorDevelopmentOnly = false;
            this.alfaDesignMenuItem13.DesignWindow = null;
            this.alfaDesignMenuItem13.Name = "alfaDesignMenuItem13";
            this.alfaDesignMenuItem13.Size = new System.Drawing.Size(390, 22);
            this.alfaDesignMenuItem13.Text = "Find Meta-Model Objects for Deployment";
            this.alfaDesignMenuItem13.UserTag = null;
            this.alfaDesignMenuItem13.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
            this.alfaDesignMenuItem13.Click += new System.EventHandler(this.OnOpenMMObjectsManager);
            // 
            // alfaDesignMenuSeparator13
            // 
            this.alfaDesignMenuSeparator13.BriritorDevelopmentOnly = false;
            this.alfaDesignMenuSeparator13.Name = "alfaDesignMenuSeparator13";
            this.alfaDesignMenuSeparator13.Size = new System.Drawing.Size(387, 6);
            // 
            // miSetConfigName
            // 
            this.miSetConfigName.BriritorDevelopmentOnly = true;
            this.miSetConfigName.DesignWindow = null;
            this.miSetConfigName.Name = "miSetConfigName";
            this.miSetConfigName.Size = new System.Drawing.Size(390, 22);
            this.miSetConfigName.Text = "Set Meta-Model Objects Marked by Current Configuration...";
            this.miSetConfigName.UserTag = null;
            this.miSetConfigName.Visible = false;
            this.miSetConfigName.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnSetConfigName);
            this.miSetConfigName.Click += new System.EventHandler(this.OnSetConfigName);
            // 
            // miSetCurrentTag
            // 
            this.miSetCurrentTag.BriritorDevelopmentOnly = false;
            this.miSetCurrentTag.DesignWindow = null;
            this.miSetCurrentTag.Name = "miSetCurrentTag";
            this.miSetCurrentTag.Size = new System.Drawing.Size(390, 22);
            this.miSetCurrentTag.Text = "Set Current Tag...";
            this.miSetCurrentTag.UserTag = null;
            this.miSetCurrentTag.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnMetaModelMenu);
            this.miSetCurrentTag.Click += new System.EventHandler(this.OnSetCurrentTag);
            // 
            // alfaDesignMenuItem20
            // 
            this.alfaDesignMenuItem20.BriritorDevelopmentOnly = false;
            this.alfaDesignMenuItem20.DesignWindow = null;
            this.alfaDesignMenuItem20.Name = "alfaDesignMenuItem20";
            this.alfaDesignMenuItem20.Size = new System.Drawing.Size(390, 22);
            this.alfaDesignMenuItem20.Text = "Save Meta-Model Objects Marked by Current Tag...";
            this.alfaDesignMenuItem20.UserTag = null;
            this.alfaDesignMenuItem20.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnCreateUpdateFileByTag);
            this.alfaDesignMenuItem20.Click += new System.EventHandler(this.OnCreateUpdateFileByTagOrExtension);
            // 
            // miSetCurWorkspace
            // 
            this.miSetCurWorkspace.BriritorDevelopmentOnly = false;
            this.miSetCurWorkspace.DesignWindow = null;
            this.miSetCurWorkspace.Name = "miSetCurWorkspace";
            this.miSetCurWorkspace.Size = new System.Drawing.Size(390, 22);
            this.miSetCurWorkspace.Text = "Set Current Workspaces...";
            this.miSetCurWorkspace.UserTag = null;
            this.miSetCurWorkspace.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnSelectWorkspace);
            this.miSetCurWorkspace.Click += new System.EventHandler(this.OnSetCurrentWorkspace);
            // 
            // miClearAllWorkspaces
            // 
            this.miClearAllWorkspaces.BriritorDevelopmentOnly = false;
            this.miClearAllWorkspaces.DesignWindow = null;
            this.miClearAllWorkspaces.Name = "miClearWorkspace";
            this.miClearAllWorkspaces.Size = new System.Drawing.Size(390, 22);
            this.miClearAllWorkspaces.Text = "Clear All Workspaces on All Objects...";
            this.miClearAllWorkspaces.UserTag = null;
            this.miClearAllWorkspaces.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnSelectWorkspace);
            this.miClearAllWorkspaces.Click += new System.EventHandler(this.OnClearAllWorkspaces);
            // 
            // miAddCurWorkspace
            // 
            this.miAddCurWorkspace.BriritorDevelopmentOnly = false;
            this.miAddCurWorkspace.DesignWindow = null;
            this.miAddCurWorkspace.Name = "miAddCurrentWorkspace";
            this.miAddCurWorkspace.Size = new System.Drawing.Size(390, 22);
            this.miAddCurWorkspace.Text = "Add Current Workspaces to All Objects...";
            this.miAddCurWorkspace.UserTag = null;
            this.miAddCurWorkspace.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnSelectWorkspace);
            this.miAddCurWorkspace.Click += new System.EventHandler(this.OnAddCurrentWorkspaces);
            // 
            // miCreateExtensionUpdateFile
            // 
            this.miCreateExtensionUpdateFile.BriritorDevelopmentOnly = true;
            this.miCreateExtensionUpdateFile.DesignWindow = null;
            this.miCreateExtensionUpdateFile.Name = "miCreateExtensionUpdateFile";
            this.miCreateExtensionUpdateFile.Size = new System.Drawing.Size(390, 22);
            this.miCreateExtensionUpdateFile.Text = "Save Meta-Model Objects Marked by Current Extension...";
            this.miCreateExtensionUpdateFile.UserTag = null;
            this.miCreateExtensionUpdateFile.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnCreateUpdateFileByExtension);
            this.miCreateExtensionUpdateFile.Click += new System.EventHandler(this.OnCreateUpdateFileByTagOrExtension);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.BriritorDevelopmentOnly = false;
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(387, 6);
            // 
            // miUpdateMetaModel
            // 
            this.miUpdateMetaModel.BriritorDevelopmentOnly = true;
            this.miUpdateMetaModel.DesignWindow = null;
            this.miUpdateMetaModel.Name = "miUpdateMetaModel";
            this.miUpdateMetaModel.Size = new System.Drawing.Size(390, 22);
            this.miUpdateMetaModel.Text = "Update Meta-Model (from XML-File)...";
            this.miUpdateMetaModel.UserTag = null;
            this.miUpdateMetaModel.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miUpdateMetaModel.Click += new System.EventHandler(this.OnUpdateMetaModelFromXml);
            // 
            // miMergeDesignChanges
            // 
            this.miMergeDesignChanges.BriritorDevelopmentOnly = true;
            this.miMergeDesignChanges.DesignWindow = null;
            this.miMergeDesignChanges.Name = "miMergeDesignChanges";
            this.miMergeDesignChanges.Size = new System.Drawing.Size(390, 22);
            this.miMergeDesignChanges.Text = "Merge Meta-Model Objects...";
            this.miMergeDesignChanges.UserTag = null;
            this.miMergeDesignChanges.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miMergeDesignChanges.Click += new System.EventHandler(this.OnMergeMMObjectsFromXML);
            // 
            // miCompareMetaModels
            // 
            this.miCompareMetaModels.BriritorDevelopmentOnly = true;
            this.miCompareMetaModels.DesignWindow = null;
            this.miCompareMetaModels.Name = "miCompareMetaModels";
            this.miCompareMetaModels.Size = new System.Drawing.Size(390, 22);
            this.miCompareMetaModels.Text = "Generate Meta-Model Differences Report...";
            this.miCompareMetaModels.UserTag = null;
            this.miCompareMetaModels.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCompareMetaModels.Click += new System.EventHandler(this.OnCompareMM);
            // 
            // miSaveFullMetaModel
            // 
            this.miSaveFullMetaModel.BriritorDevelopmentOnly = true;
            this.miSaveFullMetaModel.DesignWindow = null;
            this.miSaveFullMetaModel.Name = "miSaveFullMetaModel";
            this.miSaveFullMetaModel.Size = new System.Drawing.Size(390, 22);
            this.miSaveFullMetaModel.Text = "Save Full Meta-Model...";
            this.miSaveFullMetaModel.UserTag = null;
            this.miSaveFullMetaModel.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miSaveFullMetaModel.Click += new System.EventHandler(this.OnSaveMMStandard);
            // 
            // miSaveFullMetaModelInMultipleFiles
            // 
            this.miSaveFullMetaModelInMultipleFiles.BriritorDevelopmentOnly = true;
            this.miSaveFullMetaModelInMultipleFiles.DesignWindow = null;
            this.miSaveFullMetaModelInMultipleFiles.Name = "miSaveFullMetaModelInMultipleFiles";
        }
        #endregion
    }
}
