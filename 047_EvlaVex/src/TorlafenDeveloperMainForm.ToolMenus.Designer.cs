namespace EvlaVex
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;

	/// <summary> 
	/// The main form of the application.
	/// </summary>
	partial class AlfaDeveloperMainForm
	{
		/// <summary>
		/// Sets up menu items; each AddRange array's order is the on-screen order.
		/// </summary>
		private void InitializeComponentPart3()
		{
			// 
			// miSaveFullMetaModelInMultipleFiles
			// 
			this.miSaveFullMetaModelInMultipleFiles.Size = new System.Drawing.Size( 390, 22 );
			this.miSaveFullMetaModelInMultipleFiles.Text = "Save Complete Meta-Model in Multiple Files...";
			this.miSaveFullMetaModelInMultipleFiles.UserTag = null;
			this.miSaveFullMetaModelInMultipleFiles.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miSaveFullMetaModelInMultipleFiles.Click += new System.EventHandler( this.OnSaveMMStandardInMultipleFiles );
			// 
			// miReadFullMetaModelFromMultipleFiles
			// 
			this.miReadFullMetaModelFromMultipleFiles.BriritorDevelopmentOnly = true;
			this.miReadFullMetaModelFromMultipleFiles.DesignWindow = null;
			this.miReadFullMetaModelFromMultipleFiles.Name = "miReadFullMetaModelFromMultipleFiles";
			this.miReadFullMetaModelFromMultipleFiles.Size = new System.Drawing.Size( 390, 22 );
			this.miReadFullMetaModelFromMultipleFiles.Text = "Read Meta-Model from Multiple Files...";
			this.miReadFullMetaModelFromMultipleFiles.UserTag = null;
			this.miReadFullMetaModelFromMultipleFiles.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miReadFullMetaModelFromMultipleFiles.Click += new System.EventHandler( this.OnReadMMFromMultipleFiles );
			// 
			// torlafenDesignMenuSeparator14
			// 
			this.alfaDesignMenuSeparator14.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuSeparator14.Name = "torlafenDesignMenuSeparator14";
			this.alfaDesignMenuSeparator14.Size = new System.Drawing.Size( 387, 6 );
			// 
			// torlafenDesignMenuItem2
			// 
			this.alfaDesignMenuItem2.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuItem2.DesignWindow = null;
			this.alfaDesignMenuItem2.Name = "torlafenDesignMenuItem2";
			this.alfaDesignMenuItem2.Size = new System.Drawing.Size( 390, 22 );
			this.alfaDesignMenuItem2.Text = "Save Full Meta-Model to JSON Files";
			this.alfaDesignMenuItem2.UserTag = null;
			this.alfaDesignMenuItem2.Click += new System.EventHandler( this.OnWriteJsonFiles );
			// 
			// torlafenDesignMenuItem9
			// 
			this.alfaDesignMenuItem9.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuItem9.DesignWindow = null;
			this.alfaDesignMenuItem9.Name = "torlafenDesignMenuItem9";
			this.alfaDesignMenuItem9.Size = new System.Drawing.Size( 390, 22 );
			this.alfaDesignMenuItem9.Text = "Read Full Meta-Model from JSON Files...";
			this.alfaDesignMenuItem9.UserTag = null;
			this.alfaDesignMenuItem9.Click += new System.EventHandler( this.OnReadJsonFiles );
			// 
			// torlafenDesignMenuSeparator7
			// 
			this.alfaDesignMenuSeparator7.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuSeparator7.Name = "torlafenDesignMenuSeparator7";
			this.alfaDesignMenuSeparator7.Size = new System.Drawing.Size( 387, 6 );
			// 
			// miSaveConfiguration
			// 
			this.miSaveConfiguration.BriritorDevelopmentOnly = false;
			this.miSaveConfiguration.DesignWindow = null;
			this.miSaveConfiguration.Name = "miSaveConfiguration";
			this.miSaveConfiguration.Size = new System.Drawing.Size( 390, 22 );
			this.miSaveConfiguration.Text = "Save Configuration...";
			this.miSaveConfiguration.UserTag = null;
			this.miSaveConfiguration.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnMetaModelMenu );
			this.miSaveConfiguration.Click += new System.EventHandler( this.OnSaveMMConfig );
			// 
			// miMergeConfiguration
			// 
			this.miMergeConfiguration.BriritorDevelopmentOnly = true;
			this.miMergeConfiguration.DesignWindow = null;
			this.miMergeConfiguration.Name = "miMergeConfiguration";
			this.miMergeConfiguration.Size = new System.Drawing.Size( 390, 22 );
			this.miMergeConfiguration.Text = "Merge Configuration...";
			this.miMergeConfiguration.UserTag = null;
			this.miMergeConfiguration.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miMergeConfiguration.Click += new System.EventHandler( this.OnMergeConfiguration );
			// 
			// miReadConfiguration
			// 
			this.miReadConfiguration.BriritorDevelopmentOnly = true;
			this.miReadConfiguration.DesignWindow = null;
			this.miReadConfiguration.Name = "miReadConfiguration";
			this.miReadConfiguration.Size = new System.Drawing.Size( 390, 22 );
			this.miReadConfiguration.Text = "Replace Configuration...";
			this.miReadConfiguration.UserTag = null;
			this.miReadConfiguration.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miReadConfiguration.Click += new System.EventHandler( this.OnReplaceConfiguration );
			// 
			// torlafenDesignMenuItem5
			// 
			this.alfaDesignMenuItem5.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem5.DesignWindow = null;
			this.alfaDesignMenuItem5.Name = "torlafenDesignMenuItem5";
			this.alfaDesignMenuItem5.Size = new System.Drawing.Size( 390, 22 );
			this.alfaDesignMenuItem5.Text = "Compare Configurations...";
			this.alfaDesignMenuItem5.UserTag = null;
			this.alfaDesignMenuItem5.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnMetaModelMenu );
			this.alfaDesignMenuItem5.Click += new System.EventHandler( this.OnCompareConfiguration );
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.BriritorDevelopmentOnly = true;
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size( 387, 6 );
			// 
			// miClearMetaModel
			// 
			this.miClearMetaModel.BriritorDevelopmentOnly = true;
			this.miClearMetaModel.DesignWindow = null;
			this.miClearMetaModel.Name = "miClearMetaModel";
			this.miClearMetaModel.Size = new System.Drawing.Size( 390, 22 );
			this.miClearMetaModel.Text = "Clear Meta-Model...";
			this.miClearMetaModel.UserTag = null;
			this.miClearMetaModel.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miClearMetaModel.Click += new System.EventHandler( this.OnClearMetaModel );
			// 
			// miClearInstances
			// 
			this.miClearInstances.BriritorDevelopmentOnly = true;
			this.miClearInstances.DesignWindow = null;
			this.miClearInstances.Name = "miClearInstances";
			this.miClearInstances.Size = new System.Drawing.Size( 390, 22 );
			this.miClearInstances.Text = "Clear Instances...";
			this.miClearInstances.UserTag = null;
			this.miClearInstances.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miClearInstances.Click += new System.EventHandler( this.OnClearInstances );
			// 
			// torlafenDesignMenuSeparator3
			// 
			this.alfaDesignMenuSeparator3.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuSeparator3.Name = "torlafenDesignMenuSeparator3";
			this.alfaDesignMenuSeparator3.Size = new System.Drawing.Size( 387, 6 );
			//
			// checkMMDBConsistencyMI
			//
			this.checkMMDBConsistencyMI.BriritorDevelopmentOnly = false;
			this.checkMMDBConsistencyMI.DesignWindow = null;
			this.checkMMDBConsistencyMI.Name = "checkMMDBConsistencyMI";
			this.checkMMDBConsistencyMI.Size = new System.Drawing.Size( 390, 22 );
			this.checkMMDBConsistencyMI.Text = "Check Meta-Model for Database Consistency";
			this.checkMMDBConsistencyMI.UserTag = null;
			this.checkMMDBConsistencyMI.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.checkMMDBConsistencyMI.Click += new System.EventHandler( this.OnCheckMMDBConsistency );
			//
			// toolStripSeparator11
			//
			this.toolStripSeparator11.Name = "toolStripSeparator11";
			this.toolStripSeparator11.Size = new System.Drawing.Size( 387, 6 );
			//
			// checkAllQueriesToolStripMenuItem
			//
			this.checkAllQueriesToolStripMenuItem.BriritorDevelopmentOnly = false;
			this.checkAllQueriesToolStripMenuItem.DesignWindow = null;
			this.checkAllQueriesToolStripMenuItem.Name = "checkAllQueriesToolStripMenuItem";
			this.checkAllQueriesToolStripMenuItem.Size = new System.Drawing.Size( 390, 22 );
			this.checkAllQueriesToolStripMenuItem.Text = "Check All Queries";
			this.checkAllQueriesToolStripMenuItem.UserTag = null;
			this.checkAllQueriesToolStripMenuItem.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnMetaModelMenu );
			this.checkAllQueriesToolStripMenuItem.Click += new System.EventHandler( this.OnCheckAllQueries );
			//
			// torlafenDesignMenuItem7
			//
			this.alfaDesignMenuItem7.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem7.DesignWindow = null;
			this.alfaDesignMenuItem7.Name = "torlafenDesignMenuItem7";
			this.alfaDesignMenuItem7.Size = new System.Drawing.Size( 390, 22 );
			this.alfaDesignMenuItem7.UserTag = null;
			this.alfaDesignMenuItem7.Visible = false;
			//
			// torlafenDesignMenuItem12
			//
			this.alfaDesignMenuItem12.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuItem12.DesignWindow = null;
			this.alfaDesignMenuItem12.Name = "torlafenDesignMenuItem12";
			this.alfaDesignMenuItem12.Size = new System.Drawing.Size( 390, 22 );
			this.alfaDesignMenuItem12.Text = "Show Dynamic Assemblies Debug Stack...";
			this.alfaDesignMenuItem12.UserTag = null;
			this.alfaDesignMenuItem12.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.alfaDesignMenuItem12.Click += new System.EventHandler( this.OnShowDynamicCodeDebugStack );
			//
			// toolStripSeparator8
			//
			this.toolStripSeparator8.BriritorDevelopmentOnly = false;
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size( 387, 6 );
			//
			// miMetaModelAnalysis
			//
			this.miMetaModelAnalysis.BriritorDevelopmentOnly = true;
			this.miMetaModelAnalysis.DesignWindow = null;
			this.miMetaModelAnalysis.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
			this.miModelReport,
			this.miClassModelReport,
			this.miClassRelationsInfoReport,
			this.miModelIntegrityReport,
			this.miTableNameCheck} );
			this.miMetaModelAnalysis.Name = "miMetaModelAnalysis";
			this.miMetaModelAnalysis.Size = new System.Drawing.Size( 390, 22 );
			this.miMetaModelAnalysis.Text = " Meta-Model Analysis";
			this.miMetaModelAnalysis.UserTag = null;
			this.miMetaModelAnalysis.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedOpen );
			//
			// miModelReport
			//
			this.miModelReport.BriritorDevelopmentOnly = true;
			this.miModelReport.DesignWindow = null;
			this.miModelReport.Name = "miModelReport";
			this.miModelReport.Size = new System.Drawing.Size( 214, 22 );
			this.miModelReport.Text = "Model Report...";
			this.miModelReport.UserTag = null;
			this.miModelReport.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miModelReport.Click += new System.EventHandler( this.OnModelReport );
			//
			// miClassModelReport
			//
			this.miClassModelReport.BriritorDevelopmentOnly = true;
			this.miClassModelReport.DesignWindow = null;
			this.miClassModelReport.Name = "miClassModelReport";
			this.miClassModelReport.Size = new System.Drawing.Size( 214, 22 );
			this.miClassModelReport.Text = "Class Model Report...";
			this.miClassModelReport.UserTag = null;
			this.miClassModelReport.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miClassModelReport.Click += new System.EventHandler( this.OnClassesReport );
			//
			// miClassRelationsInfoReport
			//
			this.miClassRelationsInfoReport.BriritorDevelopmentOnly = false;
			this.miClassRelationsInfoReport.DesignWindow = null;
			this.miClassRelationsInfoReport.Name = "miClassRelationsInfoReport";
			this.miClassRelationsInfoReport.Size = new System.Drawing.Size( 214, 22 );
			this.miClassRelationsInfoReport.Text = "Class Relations Info Report";
			this.miClassRelationsInfoReport.UserTag = null;
			this.miClassRelationsInfoReport.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miClassRelationsInfoReport.Click += new System.EventHandler( this.OnRelationsInfoReport );
			//
			// miModelIntegrityReport
			//
			this.miModelIntegrityReport.BriritorDevelopmentOnly = false;
			this.miModelIntegrityReport.DesignWindow = null;
			this.miModelIntegrityReport.Name = "miModelIntegrityReport";
			this.miModelIntegrityReport.Size = new System.Drawing.Size( 214, 22 );
			this.miModelIntegrityReport.Text = "Model Integrity Report";
			this.miModelIntegrityReport.UserTag = null;
			this.miModelIntegrityReport.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnLocalModelSource );
			this.miModelIntegrityReport.Click += new System.EventHandler( this.OnModelIntegrityReport );
			//
			// miTableNameCheck
			//
			this.miTableNameCheck.BriritorDevelopmentOnly = false;
			this.miTableNameCheck.DesignWindow = null;
			this.miTableNameCheck.Name = "miTableNameCheck";
			this.miTableNameCheck.Size = new System.Drawing.Size( 214, 22 );
			this.miTableNameCheck.Text = "Table Name Check...";
			this.miTableNameCheck.UserTag = null;
			this.miTableNameCheck.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnLocalModelSource );
			this.miTableNameCheck.Click += new System.EventHandler( this.OnCheckTableNames );
			// 
			// miPublicateMMInfo
			// 
			this.miPublicateMMInfo.BriritorDevelopmentOnly = false;
			this.miPublicateMMInfo.DesignWindow = null;
			this.miPublicateMMInfo.Name = "miPublicateMMInfo";
			this.miPublicateMMInfo.Size = new System.Drawing.Size( 390, 22 );
			this.miPublicateMMInfo.Text = "Generate Meta-Model Information";
			this.miPublicateMMInfo.UserTag = null;
			this.miPublicateMMInfo.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnMetaModelMenu );
			this.miPublicateMMInfo.Click += new System.EventHandler( this.CmGenerateMMInfo );
			// 
			// globalizationToolStripMenuItem
			// 
			this.globalizationToolStripMenuItem.BriritorDevelopmentOnly = false;
			this.globalizationToolStripMenuItem.DesignWindow = null;
			this.globalizationToolStripMenuItem.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
			this.miEditTranslation,
			this.alfaDesignMenuItem10,
			this.alfaDesignMenuItem10tr,
			this.alfaDesignMenuItem22,
			this.alfaDesignMenuSeparator10a,
			this.alfaDesignMenuItem10a,
			this.alfaDesignMenuItem10b,
			this.alfaDesignMenuItemValidatePropertiesFile,
			this.toolStripMenuItem1,
			this.miScanForTranslation,
			this.miScanForRuntimeTranslation,
			this.miExportTranslationTable,
			this.miImportTranslationTable,
			this.miExportDesignTemplate,
			this.miImportDesignTemplate,
			this.alfaDesignMenuItem19,
			this.alfaDesignMenuSeparatorMarkOriginals,
			this.alfaDesignMenuItemMarkOriginals,
			this.alfaDesignMenuSeparator4,
			this.miUploadFilesToBucket,
			this.alfaDesignMenuSeparatorUF,
			this.ArchiveVocs,
			this.RestoreVocs,
			this.alfaDesignMenuSeparator2,
			this.alfaDesignMenuItem15,
			this.alfaDesignMenuItem3,
			this.toolStripSeparator4a,
			this.miAlfaconfigCulture,
			this.toolStripSeparator4,
			this.miShowCurrentCulture,
			this.miChangeDataCulture,
			this.toolStripSeparator14,
			this.removeAutoTransFromVocs,
			this.removeInstAutoTrans} );
			this.globalizationToolStripMenuItem.Name = "globalizationToolStripMenuItem";
			this.globalizationToolStripMenuItem.Size = new System.Drawing.Size( 88, 20 );
			this.globalizationToolStripMenuItem.Text = "Globalization";
			this.globalizationToolStripMenuItem.UserTag = null;
			this.globalizationToolStripMenuItem.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalRootMenu );
			// 
			// miEditTranslation
			// 
			this.miEditTranslation.BriritorDevelopmentOnly = false;
			this.miEditTranslation.DesignWindow = null;
			this.miEditTranslation.Name = "miEditTranslation";
			this.miEditTranslation.Size = new System.Drawing.Size( 401, 22 );
			this.miEditTranslation.Text = "Edit Translation...";
			this.miEditTranslation.UserTag = null;
			this.miEditTranslation.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.miEditTranslation.Click += new System.EventHandler( this.OnEditTranslation );
			// 
			// torlafenDesignMenuItem10
			// 
			this.alfaDesignMenuItem10.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem10.DesignWindow = null;
			this.alfaDesignMenuItem10.Name = "torlafenDesignMenuItem10";
			this.alfaDesignMenuItem10.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItem10.Text = "Open Vocabulary Manager";
			this.alfaDesignMenuItem10.UserTag = null;
			this.alfaDesignMenuItem10.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItem10.Click += new System.EventHandler( this.OnOpenVocManager );
			//
			// torlafenDesignMenuItem10tr
			//
			this.alfaDesignMenuItem10tr.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuItem10tr.DesignWindow = null;
			this.alfaDesignMenuItem10tr.Name = "torlafenDesignMenuItem10tr";
			this.alfaDesignMenuItem10tr.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItem10tr.Text = "Open Vocabulary Manager (Unique Identifiers)";
			this.alfaDesignMenuItem10tr.UserTag = null;
			this.alfaDesignMenuItem10tr.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItem10tr.Click += new System.EventHandler( this.OnVocManagerUniqueIds );
			//
			// torlafenDesignMenuItem22
			//
			this.alfaDesignMenuItem22.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem22.DesignWindow = null;
			this.alfaDesignMenuItem22.Name = "torlafenDesignMenuItem22";
			this.alfaDesignMenuItem22.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItem22.Text = "Show Vocabulary Update History...";
			this.alfaDesignMenuItem22.UserTag = null;
			this.alfaDesignMenuItem22.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItem22.Click += new System.EventHandler( this.OnShowVocUpdateHistory );
			//
			// torlafenDesignMenuSeparator10a
			//
			this.alfaDesignMenuSeparator10a.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuSeparator10a.Name = "torlafenDesignMenuSeparator10a";
			this.alfaDesignMenuSeparator10a.Size = new System.Drawing.Size( 398, 6 );
			//
			// torlafenDesignMenuItem10a
			//
			this.alfaDesignMenuItem10a.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem10a.DesignWindow = null;
			this.alfaDesignMenuItem10a.Name = "torlafenDesignMenuItem10a";
			this.alfaDesignMenuItem10a.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItem10a.Text = "Export Vocabularies with Unique Identifiers";
			this.alfaDesignMenuItem10a.UserTag = null;
			this.alfaDesignMenuItem10a.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItem10a.Click += new System.EventHandler( this.OnExportVocManagerUniqueIds );
			//
			// torlafenDesignMenuItem10b
			//
			this.alfaDesignMenuItem10b.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem10b.DesignWindow = null;
			this.alfaDesignMenuItem10b.Name = "torlafenDesignMenuItem10b";
			this.alfaDesignMenuItem10b.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItem10b.Text = "Import Vocabularies with Unique Identifiers";
			this.alfaDesignMenuItem10b.UserTag = null;
			this.alfaDesignMenuItem10b.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItem10b.Click += new System.EventHandler( this.OnImportVocManagerUniqueIds );
			//
			// torlafenDesignMenuItemValidatePropertiesFile
			//
			this.alfaDesignMenuItemValidatePropertiesFile.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuItemValidatePropertiesFile.DesignWindow = null;
			this.alfaDesignMenuItemValidatePropertiesFile.Name = "torlafenDesignMenuItemValidatePropertiesFile";
			this.alfaDesignMenuItemValidatePropertiesFile.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItemValidatePropertiesFile.Text = "Translation Validation (.properties file)";
			this.alfaDesignMenuItemValidatePropertiesFile.UserTag = null;
			this.alfaDesignMenuItemValidatePropertiesFile.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItemValidatePropertiesFile.Click += new System.EventHandler( this.OnValidatePropertiesFileTranslations );
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size( 398, 6 );
			// 
			// miScanForTranslation
			// 
			this.miScanForTranslation.BriritorDevelopmentOnly = true;
			this.miScanForTranslation.DesignWindow = null;
			this.miScanForTranslation.Name = "miScanForTranslation";
			this.miScanForTranslation.Size = new System.Drawing.Size( 401, 22 );
			this.miScanForTranslation.Text = "Scan for Originals...";
			this.miScanForTranslation.UserTag = null;
			this.miScanForTranslation.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miScanForTranslation.Click += new System.EventHandler( this.OnScanForVocOriginals );
			// 
			// miScanForRuntimeTranslation
			// 
			this.miScanForRuntimeTranslation.BriritorDevelopmentOnly = true;
			this.miScanForRuntimeTranslation.DesignWindow = null;
			this.miScanForRuntimeTranslation.Name = "miScanForRuntimeTranslation";
			this.miScanForRuntimeTranslation.Size = new System.Drawing.Size( 401, 22 );
			this.miScanForRuntimeTranslation.Text = "Scan for Design Templates Originals...";
			this.miScanForRuntimeTranslation.UserTag = null;
			this.miScanForRuntimeTranslation.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miScanForRuntimeTranslation.Click += new System.EventHandler( this.OnScanForDesignTemplatesVocOriginals );
			// 
			// miExportTranslationTable
			// 
			this.miExportTranslationTable.BriritorDevelopmentOnly = true;
			this.miExportTranslationTable.DesignWindow = null;
			this.miExportTranslationTable.Name = "miExportTranslationTable";
			this.miExportTranslationTable.Size = new System.Drawing.Size( 401, 22 );
			this.miExportTranslationTable.Text = "Export Originals to XML...";
			this.miExportTranslationTable.UserTag = null;
			this.miExportTranslationTable.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miExportTranslationTable.Click += new System.EventHandler( this.OnExportVocOriginals );
			// 
			// miImportTranslationTable
			// 
			this.miImportTranslationTable.BriritorDevelopmentOnly = true;
			this.miImportTranslationTable.DesignWindow = null;
			this.miImportTranslationTable.Name = "miImportTranslationTable";
			this.miImportTranslationTable.Size = new System.Drawing.Size( 401, 22 );
			this.miImportTranslationTable.Text = "Import Originals from XML...";
			this.miImportTranslationTable.UserTag = null;
			this.miImportTranslationTable.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miImportTranslationTable.Click += new System.EventHandler( this.OnImportVocOriginals );
			// 
			// miExportDesignTemplate
			// 
			this.miExportDesignTemplate.BriritorDevelopmentOnly = true;
			this.miExportDesignTemplate.DesignWindow = null;
			this.miExportDesignTemplate.Name = "miExportDesignTemplate";
			this.miExportDesignTemplate.Size = new System.Drawing.Size( 401, 22 );
			this.miExportDesignTemplate.Text = "Export Design Template Originals to XML...";
			this.miExportDesignTemplate.UserTag = null;
			this.miExportDesignTemplate.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miExportDesignTemplate.Click += new System.EventHandler( this.OnExportDesignTemplateOriginals );
			// 
			// miImportDesignTemplate
			// 
			this.miImportDesignTemplate.BriritorDevelopmentOnly = true;
			this.miImportDesignTemplate.DesignWindow = null;
			this.miImportDesignTemplate.Name = "miImportDesignTemplate";
			this.miImportDesignTemplate.Size = new System.Drawing.Size( 401, 22 );
			this.miImportDesignTemplate.Text = "Import Design Template Originals from XML...";
			this.miImportDesignTemplate.UserTag = null;
			this.miImportDesignTemplate.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miImportDesignTemplate.Click += new System.EventHandler( this.OnImportDesignTemplateOriginals );
			// 
			// torlafenDesignMenuItem19
			// 
			this.alfaDesignMenuItem19.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem19.DesignWindow = null;
			this.alfaDesignMenuItem19.Name = "torlafenDesignMenuItem19";
			this.alfaDesignMenuItem19.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItem19.Text = "Transfer Translation to Briritor Administrator ";
			this.alfaDesignMenuItem19.UserTag = null;
			this.alfaDesignMenuItem19.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItem19.Click += new System.EventHandler( this.OnCreateLocalTrFile );
			// 
			// torlafenDesignMenuSeparatorMarkOriginals
			// 
			this.alfaDesignMenuSeparatorMarkOriginals.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuSeparatorMarkOriginals.Name = "torlafenDesignMenuSeparatorMarkOriginals";
			this.alfaDesignMenuSeparatorMarkOriginals.Size = new System.Drawing.Size( 398, 6 );
			// 
			// torlafenDesignMenuItemMarkOriginals
			// 
			this.alfaDesignMenuItemMarkOriginals.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuItemMarkOriginals.DesignWindow = null;
			this.alfaDesignMenuItemMarkOriginals.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
			this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs,
			this.alfaDesignMenuItemMarkOriginalsClearDummyVocs} );
			this.alfaDesignMenuItemMarkOriginals.Name = "torlafenDesignMenuItemMarkOriginals";
			this.alfaDesignMenuItemMarkOriginals.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItemMarkOriginals.Text = "Originals with no Translations...";
			this.alfaDesignMenuItemMarkOriginals.UserTag = null;
			this.alfaDesignMenuItemMarkOriginals.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			// 
			// torlafenDesignMenuItemMarkOriginalsGenerateDummyVocs
			// 
			this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs.DesignWindow = null;
			this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs.Name = "torlafenDesignMenuItemMarkOriginalsGenerateDummyVocs";
			this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs.Size = new System.Drawing.Size( 210, 22 );
			this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs.Text = "Generate XXX Translations";
			this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs.UserTag = null;
			this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs.Click += new System.EventHandler( this.OnGenerateDummyVocsForOriginalsWithNoTranslations );
			// 
			// torlafenDesignMenuItemMarkOriginalsClearDummyVocs
			// 
			this.alfaDesignMenuItemMarkOriginalsClearDummyVocs.BriritorDevelopmentOnly = true;
			this.alfaDesignMenuItemMarkOriginalsClearDummyVocs.DesignWindow = null;
			this.alfaDesignMenuItemMarkOriginalsClearDummyVocs.Name = "torlafenDesignMenuItemMarkOriginalsClearDummyVocs";
			this.alfaDesignMenuItemMarkOriginalsClearDummyVocs.Size = new System.Drawing.Size( 210, 22 );
			this.alfaDesignMenuItemMarkOriginalsClearDummyVocs.Text = "Clear XXX Translations";
			this.alfaDesignMenuItemMarkOriginalsClearDummyVocs.UserTag = null;
			this.alfaDesignMenuItemMarkOriginalsClearDummyVocs.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItemMarkOriginalsClearDummyVocs.Click += new System.EventHandler( this.OnClearDummyVocsForOriginalsWithNoTranslations );
			//
			// torlafenDesignMenuSeparator4
			//
			this.alfaDesignMenuSeparator4.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuSeparator4.Name = "torlafenDesignMenuSeparator4";
			this.alfaDesignMenuSeparator4.Size = new System.Drawing.Size( 398, 6 );
			//
			// miUploadFilesToBucket
			//
			this.miUploadFilesToBucket.BriritorDevelopmentOnly = false;
			this.miUploadFilesToBucket.DesignWindow = null;
			this.miUploadFilesToBucket.Name = "miUploadFilesToBucket";
			this.miUploadFilesToBucket.Size = new System.Drawing.Size( 401, 22 );
			this.miUploadFilesToBucket.Text = "Upload Files to Google Bucket (for Glossary/Model Creation)...";
			this.miUploadFilesToBucket.UserTag = null;
			this.miUploadFilesToBucket.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUploadToBucketConfigured );
			this.miUploadFilesToBucket.Click += new System.EventHandler( this.OnUploadToBucket );
			// 
			// torlafenDesignMenuSeparatorUF
			// 
			this.alfaDesignMenuSeparatorUF.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuSeparatorUF.Name = "torlafenDesignMenuSeparatorUF";
			this.alfaDesignMenuSeparatorUF.Size = new System.Drawing.Size( 398, 6 );
			// 
			// ArchiveVocs
			// 
			this.ArchiveVocs.BriritorDevelopmentOnly = true;
			this.ArchiveVocs.DesignWindow = null;
			this.ArchiveVocs.Name = "ArchiveVocs";
			this.ArchiveVocs.Size = new System.Drawing.Size( 401, 22 );
			this.ArchiveVocs.Text = "Archive All Vocabularies...";
			this.ArchiveVocs.UserTag = null;
			this.ArchiveVocs.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.ArchiveVocs.Click += new System.EventHandler( this.OnArchiveVocs );
			// 
			// RestoreVocs
			// 
			this.RestoreVocs.BriritorDevelopmentOnly = false;
			this.RestoreVocs.DesignWindow = null;
			this.RestoreVocs.Name = "RestoreVocs";
			this.RestoreVocs.Size = new System.Drawing.Size( 401, 22 );
			this.RestoreVocs.Text = "Restore All Vocabularies...";
			this.RestoreVocs.UserTag = null;
			this.RestoreVocs.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.RestoreVocs.Click += new System.EventHandler( this.OnRestoreVocs );
			// 
			// torlafenDesignMenuSeparator2
			// 
			this.alfaDesignMenuSeparator2.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuSeparator2.Name = "torlafenDesignMenuSeparator2";
			this.alfaDesignMenuSeparator2.Size = new System.Drawing.Size( 398, 6 );
			// 
			// torlafenDesignMenuItem15
			// 
			this.alfaDesignMenuItem15.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem15.DesignWindow = null;
			this.alfaDesignMenuItem15.Name = "torlafenDesignMenuItem15";
			this.alfaDesignMenuItem15.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItem15.Text = "Update Workflow Translation...";
			this.alfaDesignMenuItem15.UserTag = null;
			this.alfaDesignMenuItem15.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItem15.Click += new System.EventHandler( this.OnUpdateWorkflowtranslations );
			// 
			// torlafenDesignMenuItem3
			// 
			this.alfaDesignMenuItem3.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem3.DesignWindow = null;
			this.alfaDesignMenuItem3.Name = "torlafenDesignMenuItem3";
			this.alfaDesignMenuItem3.Size = new System.Drawing.Size( 401, 22 );
			this.alfaDesignMenuItem3.Text = "Delete Guide Pages Translation...";
			this.alfaDesignMenuItem3.UserTag = null;
			this.alfaDesignMenuItem3.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaDesignMenuItem3.Click += new System.EventHandler( this.OnDeleteGPTranslation );
			// 
			// toolStripSeparator4a
			// 
			this.toolStripSeparator4a.BriritorDevelopmentOnly = true;
			this.toolStripSeparator4a.Name = "toolStripSeparator4a";
			this.toolStripSeparator4a.Size = new System.Drawing.Size( 398, 6 );
			// 
			// miAlfaconfigCulture
			// 
			this.miAlfaconfigCulture.BriritorDevelopmentOnly = false;
			this.miAlfaconfigCulture.DesignWindow = null;
			this.miAlfaconfigCulture.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
			this.alfaupdatereportxmlconfigtexts,
			this.alfaupdatewfxmlconfigtexts,
			this.alfaupdatepublicationxmlconfigtexts,
			this.mialfainstandxmlconfigCulture} );
			this.miAlfaconfigCulture.Name = "miAlfaconfigCulture";
			this.miAlfaconfigCulture.Size = new System.Drawing.Size( 401, 22 );
			this.miAlfaconfigCulture.Text = "Configuration Culture Meta-Model Texts Migration";
			this.miAlfaconfigCulture.UserTag = null;
			//
			// alfaupdatereportxmlconfigtexts
			//
			this.alfaupdatereportxmlconfigtexts.BriritorDevelopmentOnly = false;
			this.alfaupdatereportxmlconfigtexts.DesignWindow = null;
			this.alfaupdatereportxmlconfigtexts.Name = "alfaupdatereportxmlconfigtexts";
			this.alfaupdatereportxmlconfigtexts.Size = new System.Drawing.Size( 398, 22 );
			this.alfaupdatereportxmlconfigtexts.Text = "Update Report XML Configuration Texts...";
			this.alfaupdatereportxmlconfigtexts.UserTag = null;
			this.alfaupdatereportxmlconfigtexts.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaupdatereportxmlconfigtexts.Click += new System.EventHandler( this.OnUpdateReportXmlConfigTexts );
			//
			// alfaupdatewfxmlconfigtexts
			//
			this.alfaupdatewfxmlconfigtexts.BriritorDevelopmentOnly = false;
			this.alfaupdatewfxmlconfigtexts.DesignWindow = null;
			this.alfaupdatewfxmlconfigtexts.Name = "alfaupdatewfxmlconfigtexts";
			this.alfaupdatewfxmlconfigtexts.Size = new System.Drawing.Size( 398, 22 );
			this.alfaupdatewfxmlconfigtexts.Text = "Update Workflow XML Configuration Texts...";
			this.alfaupdatewfxmlconfigtexts.UserTag = null;
			this.alfaupdatewfxmlconfigtexts.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaupdatewfxmlconfigtexts.Click += new System.EventHandler( this.OnUpdateWorkflowXmlConfigTexts );
			//
			// alfaupdatepublicationxmlconfigtexts
			//
			this.alfaupdatepublicationxmlconfigtexts.BriritorDevelopmentOnly = false;
			this.alfaupdatepublicationxmlconfigtexts.DesignWindow = null;
			this.alfaupdatepublicationxmlconfigtexts.Name = "alfaupdatepublicationxmlconfigtexts";
			this.alfaupdatepublicationxmlconfigtexts.Size = new System.Drawing.Size( 398, 22 );
			this.alfaupdatepublicationxmlconfigtexts.Text = "Update Publication XML Configuration Texts...";
			this.alfaupdatepublicationxmlconfigtexts.UserTag = null;
			this.alfaupdatepublicationxmlconfigtexts.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.alfaupdatepublicationxmlconfigtexts.Click += new System.EventHandler( this.OnUpdatePublicationXmlConfigTexts );
			// 
			// mialfainstandxmlconfigCulture
			// 
			this.mialfainstandxmlconfigCulture.BriritorDevelopmentOnly = true;
			this.mialfainstandxmlconfigCulture.DesignWindow = null;
			this.mialfainstandxmlconfigCulture.Name = "mialfainstandxmlconfigCulture";
			this.mialfainstandxmlconfigCulture.Size = new System.Drawing.Size( 398, 22 );
			this.mialfainstandxmlconfigCulture.Text = "Migrate Instance and XML Configuration Texts from Culture...";
			this.mialfainstandxmlconfigCulture.UserTag = null;
			this.mialfainstandxmlconfigCulture.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnConfigInstanceMigration );
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.BriritorDevelopmentOnly = true;
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size( 398, 6 );
			// 
			// miShowCurrentCulture
			// 
			this.miShowCurrentCulture.BriritorDevelopmentOnly = true;
			this.miShowCurrentCulture.DesignWindow = null;
			this.miShowCurrentCulture.Name = "miShowCurrentCulture";
			this.miShowCurrentCulture.Size = new System.Drawing.Size( 401, 22 );
			this.miShowCurrentCulture.Text = "Show Current Culture...";
			this.miShowCurrentCulture.UserTag = null;
			this.miShowCurrentCulture.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			this.miShowCurrentCulture.Click += new System.EventHandler( this.OnShowCurrentCulture );
			// 
			// miChangeDataCulture
			// 
			this.miChangeDataCulture.BriritorDevelopmentOnly = true;
			this.miChangeDataCulture.DesignWindow = null;
			this.miChangeDataCulture.Name = "miChangeDataCulture";
			this.miChangeDataCulture.Size = new System.Drawing.Size( 401, 22 );
			this.miChangeDataCulture.Text = "Change Data Culture...";
			this.miChangeDataCulture.UserTag = null;
			this.miChangeDataCulture.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			this.miChangeDataCulture.Click += new System.EventHandler( this.OnChangeDataCulture );
			// 
			// toolStripSeparator14
			// 
			this.toolStripSeparator14.BriritorDevelopmentOnly = false;
			this.toolStripSeparator14.Name = "toolStripSeparator14";
			this.toolStripSeparator14.Size = new System.Drawing.Size( 398, 6 );
			//
			// removeAutoTransFromVocs
			//
			this.removeAutoTransFromVocs.BriritorDevelopmentOnly = true;
			this.removeAutoTransFromVocs.DesignWindow = null;
			this.removeAutoTransFromVocs.Name = "removeAutoTransFromVocs";
			this.removeAutoTransFromVocs.Size = new System.Drawing.Size( 401, 22 );
			this.removeAutoTransFromVocs.Text = "Clear Low Confidence Translations from Vocabularies...";
			this.removeAutoTransFromVocs.UserTag = null;
			this.removeAutoTransFromVocs.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.removeAutoTransFromVocs.Click += new System.EventHandler( this.OnRemoveAutoTransFromVocs );
			//
			// removeInstAutoTrans
			//
			this.removeInstAutoTrans.BriritorDevelopmentOnly = true;
			this.removeInstAutoTrans.DesignWindow = null;
			this.removeInstAutoTrans.Name = "removeInstAutoTrans";
			this.removeInstAutoTrans.Size = new System.Drawing.Size( 401, 22 );
			this.removeInstAutoTrans.Text = "Clear Instance Low Confidence Translations...";
			this.removeInstAutoTrans.UserTag = null;
			this.removeInstAutoTrans.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnGlobalMenu );
			this.removeInstAutoTrans.Click += new System.EventHandler( this.OnRemoveInstanceAutoTrans );
			// 
			// miTest
			// 
			this.miTest.BriritorDevelopmentOnly = true;
			this.miTest.DesignWindow = null;
			this.miTest.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
			this.miGenerateDataSetObjects,
			this.miMigrateIndicatorTypeRanges,
			this.miTestBriritorQuery,
			this.miTestNativeQuery,
			this.alfaDesignMenuItem16,
			this.miExecuteScript,
			this.miColorConverter,
			this.miServerTest,
			this.miImportExport,
			this.miGoogleCloduToken,
			this.miTeamsIntegration,
			this.miTeamsMeInfo,
			this.miParseTmx,
			this.miTestVocs,
			this.miMigrateAcceleratorGroupsToMaster,
			this.miSetCurrentUser,
			this.miThirdPartyProducts,
			this.miImageBase64,
			this.miShiftObjectsDate,
			this.alfaDesignMenuItem14,
			this.miTestViewAnalyzer,
			this.miProductComments,
			this.alfaDesignMenuItem18,
			this.miTestLicense,
			this.alfaDesignMenuSeparator1,
			this.alfaDesignMenuItem4,
			this.readUAT,
			this.mergeUAT,
			this.toolStripSeparator2,
			this.miCreateConfigurationForPerformanceTests,
			this.miUpdateManager,
			this.toolStripSeparator5,
			this.GetOperatingSystemInfo,
			this.miTempMigrationScripts,
			this.diagramLayouterManager,
			this.toolStripSeparator10,
			this.miInitTranslatableValues,
			this.miClearTranslatableValues,
			this.miSetMultiSearchFlagOnAllCheckListBoxes,
			this.alfaDesignMenuSeparator10,
			this.miSetExclusiveLock,
			this.miReleaseExclusiveLock,
			this.alfaDesignMenuSeparator11} );
			this.miTest.Name = "miTest";
			this.miTest.Size = new System.Drawing.Size( 39, 20 );
			this.miTest.Text = "Test";
			this.miTest.UserTag = null;
			// 
			// miTestBriritorQuery
			// 
			this.miTestBriritorQuery.BriritorDevelopmentOnly = false;
			this.miTestBriritorQuery.DesignWindow = null;
			this.miTestBriritorQuery.Name = "miTestBriritorQuery";
			this.miTestBriritorQuery.Size = new System.Drawing.Size( 315, 22 );
			this.miTestBriritorQuery.Text = "Test Briritor Query...";
			this.miTestBriritorQuery.UserTag = null;
			this.miTestBriritorQuery.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			this.miTestBriritorQuery.Click += new System.EventHandler( this.OnTestBriritorQuery );
			// 
			// miTestNativeQuery
			// 
			this.miTestNativeQuery.BriritorDevelopmentOnly = false;
			this.miTestNativeQuery.DesignWindow = null;
			this.miTestNativeQuery.Name = "miTestNativeQuery";
			this.miTestNativeQuery.Size = new System.Drawing.Size( 315, 22 );
			this.miTestNativeQuery.Text = "Test Native SQL Query...";
			this.miTestNativeQuery.UserTag = null;
			this.miTestNativeQuery.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			this.miTestNativeQuery.Click += new System.EventHandler( this.OnTestNativeQuery );
			// 
			// torlafenDesignMenuItem16
			// 
			this.alfaDesignMenuItem16.BriritorDevelopmentOnly = false;
			this.alfaDesignMenuItem16.DesignWindow = null;
			this.alfaDesignMenuItem16.Name = "torlafenDesignMenuItem16";
			this.alfaDesignMenuItem16.Size = new System.Drawing.Size( 315, 22 );
			this.alfaDesignMenuItem16.Text = "Export Designer Tree Images...";
			this.alfaDesignMenuItem16.UserTag = null;
			this.alfaDesignMenuItem16.Click += new System.EventHandler( this.OnExportDesginerTreeImages );
			// 
			// miExecuteScript
			// 
			this.miExecuteScript.BriritorDevelopmentOnly = false;
			this.miExecuteScript.DesignWindow = null;
			this.miExecuteScript.Name = "miExecuteScript";
			this.miExecuteScript.Size = new System.Drawing.Size( 315, 22 );
			this.miExecuteScript.Text = "Execute Script...";
			this.miExecuteScript.UserTag = null;
			this.miExecuteScript.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miExecuteScript.Click += new System.EventHandler( this.OnExecuteScript );
			// 
			// miColorConverter
			// 
			this.miColorConverter.BriritorDevelopmentOnly = false;
			this.miColorConverter.DesignWindow = null;
			this.miColorConverter.Name = "miColorConverter";
			this.miColorConverter.Size = new System.Drawing.Size( 315, 22 );
			this.miColorConverter.Text = "Color Converter...";
			this.miColorConverter.UserTag = null;
			this.miColorConverter.Click += new System.EventHandler( this.OnColorConverter );
			// 
			// miServerTest
			// 
			this.miServerTest.BriritorDevelopmentOnly = false;
			this.miServerTest.DesignWindow = null;
			this.miServerTest.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
			this.miServerTestWebServices,
			this.miServerTestRemoteAdministration,
			this.miCreateBenchmarkTable,
			this.miTestRestService,
			this.miHttpClient,
			this.sepMonitoringEvent,
			this.miStartMonitoringEvent,
			this.miStopMonitoringEvent} );
			this.miServerTest.Name = "miServerTest";
			this.miServerTest.Size = new System.Drawing.Size( 315, 22 );
			this.miServerTest.Text = "Server Test";
			this.miServerTest.UserTag = null;
			this.miServerTest.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			// 
			// miServerTestWebServices
			// 
			this.miServerTestWebServices.BriritorDevelopmentOnly = false;
			this.miServerTestWebServices.DesignWindow = null;
			this.miServerTestWebServices.Name = "miServerTestWebServices";
			this.miServerTestWebServices.Size = new System.Drawing.Size( 272, 22 );
			this.miServerTestWebServices.Text = "Server Test (Web Services)...";
			this.miServerTestWebServices.UserTag = null;
			this.miServerTestWebServices.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			this.miServerTestWebServices.Click += new System.EventHandler( this.OnServerTestWebServices );
			// 
			// miServerTestRemoteAdministration
			// 
			this.miServerTestRemoteAdministration.BriritorDevelopmentOnly = false;
			this.miServerTestRemoteAdministration.DesignWindow = null;
			this.miServerTestRemoteAdministration.Name = "miServerTestRemoteAdministration";
			this.miServerTestRemoteAdministration.Size = new System.Drawing.Size( 272, 22 );
			this.miServerTestRemoteAdministration.Text = "Server Test (Remote Administration)...";
			this.miServerTestRemoteAdministration.UserTag = null;
			this.miServerTestRemoteAdministration.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			this.miServerTestRemoteAdministration.Click += new System.EventHandler( this.CmServerTestRemoteAdmin );
			//
			// miCreateBenchmarkTable
			//
			this.miCreateBenchmarkTable.BriritorDevelopmentOnly = false;
			this.miCreateBenchmarkTable.DesignWindow = null;
			this.miCreateBenchmarkTable.Name = "miCreateBenchmarkTable";
			this.miCreateBenchmarkTable.Size = new System.Drawing.Size( 272, 22 );
			this.miCreateBenchmarkTable.Text = "Create Benchmark Table";
			this.miCreateBenchmarkTable.UserTag = null;
			this.miCreateBenchmarkTable.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			this.miCreateBenchmarkTable.Click += new System.EventHandler( this.CmCreateBenchmarkTable );
			//
			// miTestRestService
			//
			this.miTestRestService.BriritorDevelopmentOnly = false;
			this.miTestRestService.DesignWindow = null;
			this.miTestRestService.Name = "miTestRestService";
			this.miTestRestService.Size = new System.Drawing.Size( 272, 22 );
			this.miTestRestService.Text = "Test REST Service";
			this.miTestRestService.UserTag = null;
			this.miTestRestService.Click += new System.EventHandler( this.OnTestRestService );
			//
			// miHttpClient
			//
			this.miHttpClient.Name = "miHttpClient";
			this.miHttpClient.Size = new System.Drawing.Size( 272, 22 );
			this.miHttpClient.Text = "Test HTTP Client";
			this.miHttpClient.Click += new System.EventHandler( this.OnTestHttpClient );
			//
			// sepMonitoringEvent
			//
			this.sepMonitoringEvent.Name = "sepMonitoringEvent";
			this.sepMonitoringEvent.Size = new System.Drawing.Size( 269, 6 );
			//
			// miStartMonitoringEvent
			//
			this.miStartMonitoringEvent.Name = "miStartMonitoringEvent";
			this.miStartMonitoringEvent.Size = new System.Drawing.Size( 272, 22 );
			this.miStartMonitoringEvent.Text = "Start Monitoring Event";
			this.miStartMonitoringEvent.Click += new System.EventHandler( this.OnStartMonitoringEventCyclic );
			//
			// miStopMonitoringEvent
			//
			this.miStopMonitoringEvent.Name = "miStopMonitoringEvent";
			this.miStopMonitoringEvent.Size = new System.Drawing.Size( 272, 22 );
			this.miStopMonitoringEvent.Text = "Stop Monitoring Event";
			this.miStopMonitoringEvent.Click += new System.EventHandler( this.OnStopMonitoringEventCyclic );
			// 
			// miImportExport
			// 
			this.miImportExport.BriritorDevelopmentOnly = false;
			this.miImportExport.DesignWindow = null;
			this.miImportExport.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
			this.miBindClasses,
			this.miArisImport} );
			this.miImportExport.Name = "miImportExport";
			this.miImportExport.Size = new System.Drawing.Size( 315, 22 );
			this.miImportExport.Text = "Import/Export";
			this.miImportExport.UserTag = null;
			// 
			// miBindClasses
			// 
			this.miBindClasses.BriritorDevelopmentOnly = false;
			this.miBindClasses.DesignWindow = null;
			this.miBindClasses.Name = "miBindClasses";
			this.miBindClasses.Size = new System.Drawing.Size( 149, 22 );
			this.miBindClasses.Text = "Bind Classes...";
			this.miBindClasses.UserTag = null;
			this.miBindClasses.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miBindClasses.Click += new System.EventHandler( this.OnBindClasses );
			// 
			// miArisImport
			// 
			this.miArisImport.BriritorDevelopmentOnly = false;
			this.miArisImport.DesignWindow = null;
			this.miArisImport.Name = "miArisImport";
			this.miArisImport.Size = new System.Drawing.Size( 149, 22 );
			this.miArisImport.Text = "ARIS Import ...";
			this.miArisImport.UserTag = null;
			this.miArisImport.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnUnchangedLocalModelSource );
			this.miArisImport.Click += new System.EventHandler( this.OnArisImport );
			//
			// miGoogleCloduToken
			//
			this.miGoogleCloduToken.BriritorDevelopmentOnly = true;
			this.miGoogleCloduToken.DesignWindow = null;
			this.miGoogleCloduToken.Name = "miGoogleCloduToken";
			this.miGoogleCloduToken.Size = new System.Drawing.Size( 315, 22 );
			this.miGoogleCloduToken.Text = "Get Google Cloud Translate Token...";
			this.miGoogleCloduToken.UserTag = null;
			this.miGoogleCloduToken.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			this.miGoogleCloduToken.Click += new System.EventHandler( this.OnGetGoogleCloudToken );
			// 
			// miGenerateDataSetObjects
			// 
			this.miGenerateDataSetObjects.BriritorDevelopmentOnly = true;
			this.miGenerateDataSetObjects.DesignWindow = null;
			this.miGenerateDataSetObjects.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
			this.miGenerateDataSetObjectFunctions,
			this.miGenerateDataSetObjectViews} );
			this.miGenerateDataSetObjects.Name = "miGenerateDataSetObjects";
			this.miGenerateDataSetObjects.Size = new System.Drawing.Size( 315, 22 );
			this.miGenerateDataSetObjects.Text = "Generate Data Set Objects...";
			this.miGenerateDataSetObjects.UserTag = null;
			this.miGenerateDataSetObjects.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			// 
			// miGenerateDataSetObjectFunctions
			// 
			this.miGenerateDataSetObjectFunctions.BriritorDevelopmentOnly = true;
			this.miGenerateDataSetObjectFunctions.DesignWindow = null;
			this.miGenerateDataSetObjectFunctions.Name = "miGenerateDataSetObjectFunctions";
			this.miGenerateDataSetObjectFunctions.Size = new System.Drawing.Size( 315, 22 );
			this.miGenerateDataSetObjectFunctions.Text = "As DB Functions...";
			this.miGenerateDataSetObjectFunctions.UserTag = null;
			this.miGenerateDataSetObjectFunctions.Enabler += new BellaTra.DesignToolStripItemEnabler( this.EnModelSourceOpen );
			this.miGenerateDataSetObjectFunctions.Click += new System.EventHandler( this.OnGenerateDataSetObjectFunctions );
			// 
			// miGenerateDataSetObjectViews
			// 
			this.miGenerateDataSetObjectViews.BriritorDevelopmentOnly = true;
			this.miGenerateDataSetObjectViews.DesignWindow = null;
			this.miGenerateDataSetObjectViews.Name = "miGenerateDataSetObjectViews";
		}
	}
}
