namespace EvlaVex {
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;
  using QuanoLix;
  using AlfaCore;
  using BellaTra;

  partial class AlfaDeveloperMainForm {
    private void InitializeComponentPart4() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDeveloperMainForm));
      // 
      // miGenerateDataSetObjectViews
      // 
      this.miGenerateDataSetObjectViews.Size = new System.Drawing.Size(315, 22);
      this.miGenerateDataSetObjectViews.Text = "As DB Views...";
      this.miGenerateDataSetObjectViews.UserTag = null;
      this.miGenerateDataSetObjectViews.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.miGenerateDataSetObjectViews.Click += new System.EventHandler(this.OnGenerateDataSetObjectViews);
      // 
      // miMigrateIndicatorTypeRanges
      // 
      this.miMigrateIndicatorTypeRanges.BriritorDevelopmentOnly = true;
      this.miMigrateIndicatorTypeRanges.DesignWindow = null;
      this.miMigrateIndicatorTypeRanges.Name = "miMigrateIndicatorTypeRanges";
      this.miMigrateIndicatorTypeRanges.Size = new System.Drawing.Size(315, 22);
      this.miMigrateIndicatorTypeRanges.Text = "Migrate Indicator Type Ranges...";
      this.miMigrateIndicatorTypeRanges.UserTag = null;
      this.miMigrateIndicatorTypeRanges.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.miMigrateIndicatorTypeRanges.Click += new System.EventHandler(this.OnMigrateIndicatortTypeRanges);
      // 
      // miTeamsIntegration
      // 
      this.miTeamsIntegration.BriritorDevelopmentOnly = true;
      this.miTeamsIntegration.DesignWindow = null;
      this.miTeamsIntegration.Name = "miTeamsIntegration";
      this.miTeamsIntegration.Size = new System.Drawing.Size(315, 22);
      this.miTeamsIntegration.Text = "Test Teams Integration";
      this.miTeamsIntegration.UserTag = null;
      this.miTeamsIntegration.Visible = false;
      this.miTeamsIntegration.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.miTeamsIntegration.Click += new System.EventHandler(this.OnTestTeamsIntegration);
      // 
      // miTeamsMeInfo
      // 
      this.miTeamsMeInfo.BriritorDevelopmentOnly = true;
      this.miTeamsMeInfo.DesignWindow = null;
      this.miTeamsMeInfo.Name = "miTeamsMeInfo";
      this.miTeamsMeInfo.Size = new System.Drawing.Size(315, 22);
      this.miTeamsMeInfo.Text = "Get MS Teams Current User Info...";
      this.miTeamsMeInfo.UserTag = null;
      this.miTeamsMeInfo.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.miTeamsMeInfo.Click += new System.EventHandler(this.OnGetTeamsMeInfo);
      // 
      // miMigrateAcceleratorGroupsToMaster
      // 
      this.miMigrateAcceleratorGroupsToMaster.BriritorDevelopmentOnly = true;
      this.miMigrateAcceleratorGroupsToMaster.DesignWindow = null;
      this.miMigrateAcceleratorGroupsToMaster.Name = "miMigrateAcceleratorGroupsToMaster";
      this.miMigrateAcceleratorGroupsToMaster.Size = new System.Drawing.Size(315, 22);
      this.miMigrateAcceleratorGroupsToMaster.Text = "Migrate Property Group Settings...";
      this.miMigrateAcceleratorGroupsToMaster.UserTag = null;
      this.miMigrateAcceleratorGroupsToMaster.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.miMigrateAcceleratorGroupsToMaster.Click += new System.EventHandler(this.OnMigrateAcceleratorGroupsToMaster);
      // 
      // miParseTmx
      // 
      this.miParseTmx.BriritorDevelopmentOnly = true;
      this.miParseTmx.DesignWindow = null;
      this.miParseTmx.Name = "miParseTmx";
      this.miParseTmx.Size = new System.Drawing.Size(315, 22);
      this.miParseTmx.Text = "Parse tmx File...";
      this.miParseTmx.UserTag = null;
      this.miParseTmx.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.miParseTmx.Click += new System.EventHandler(this.OnParseTmxFile);
      // 
      // miTestVocs
      // 
      this.miTestVocs.BriritorDevelopmentOnly = true;
      this.miTestVocs.DesignWindow = null;
      this.miTestVocs.Name = "miTestVocs";
      this.miTestVocs.Size = new System.Drawing.Size(315, 22);
      this.miTestVocs.Text = "Test Vocs Generation...";
      this.miTestVocs.UserTag = null;
      this.miTestVocs.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.miTestVocs.Click += new System.EventHandler(this.OnTestVocs);
      // 
      // miSetCurrentUser
      // 
      this.miSetCurrentUser.BriritorDevelopmentOnly = false;
      this.miSetCurrentUser.DesignWindow = null;
      this.miSetCurrentUser.Name = "miSetCurrentUser";
      this.miSetCurrentUser.Size = new System.Drawing.Size(315, 22);
      this.miSetCurrentUser.Text = "Define Current User ...";
      this.miSetCurrentUser.UserTag = null;
      this.miSetCurrentUser.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.miSetCurrentUser.Click += new System.EventHandler(this.OnSetCurrentUser);
      // 
      // miThirdPartyProducts
      // 
      this.miThirdPartyProducts.BriritorDevelopmentOnly = false;
      this.miThirdPartyProducts.DesignWindow = null;
      this.miThirdPartyProducts.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.miXSLTransformer,
      this.miWSDLReader,
      this.miTestDialog});
      this.miThirdPartyProducts.Name = "miThirdPartyProducts";
      this.miThirdPartyProducts.Size = new System.Drawing.Size(315, 22);
      this.miThirdPartyProducts.Text = "Third-Party Products";
      this.miThirdPartyProducts.UserTag = null;
      // 
      // miXSLTransformer
      // 
      this.miXSLTransformer.BriritorDevelopmentOnly = false;
      this.miXSLTransformer.DesignWindow = null;
      this.miXSLTransformer.Name = "miXSLTransformer";
      this.miXSLTransformer.Size = new System.Drawing.Size(168, 22);
      this.miXSLTransformer.Text = "XSL Transformer...";
      this.miXSLTransformer.UserTag = null;
      this.miXSLTransformer.Click += new System.EventHandler(this.OnXSLTransformer);
      // 
      // miWSDLReader
      // 
      this.miWSDLReader.BriritorDevelopmentOnly = false;
      this.miWSDLReader.DesignWindow = null;
      this.miWSDLReader.Name = "miWSDLReader";
      this.miWSDLReader.Size = new System.Drawing.Size(168, 22);
      this.miWSDLReader.Text = "WSDL Reader...";
      this.miWSDLReader.UserTag = null;
      this.miWSDLReader.Click += new System.EventHandler(this.OnWSDLReader);
      // 
      // miTestDialog
      // 
      this.miTestDialog.BriritorDevelopmentOnly = false;
      this.miTestDialog.DesignWindow = null;
      this.miTestDialog.Name = "miTestDialog";
      this.miTestDialog.Size = new System.Drawing.Size(168, 22);
      this.miTestDialog.Text = "Test Dialog...";
      this.miTestDialog.UserTag = null;
      this.miTestDialog.Click += new System.EventHandler(this.OnTestDialog);
      // 
      // miImageBase64
      // 
      this.miImageBase64.BriritorDevelopmentOnly = false;
      this.miImageBase64.DesignWindow = null;
      this.miImageBase64.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.miImageFromBase64,
      this.miImageToBase64});
      this.miImageBase64.Name = "miImageBase64";
      this.miImageBase64.Size = new System.Drawing.Size(315, 22);
      this.miImageBase64.Text = "Image Base64 Conversion";
      this.miImageBase64.UserTag = null;
      // 
      // miImageFromBase64
      // 
      this.miImageFromBase64.BriritorDevelopmentOnly = false;
      this.miImageFromBase64.DesignWindow = null;
      this.miImageFromBase64.Name = "miImageFromBase64";
      this.miImageFromBase64.Size = new System.Drawing.Size(187, 22);
      this.miImageFromBase64.Text = "Image from Base 64...";
      this.miImageFromBase64.UserTag = null;
      this.miImageFromBase64.Click += new System.EventHandler(this.OnImageFromBase64);
      // 
      // miImageToBase64
      // 
      this.miImageToBase64.BriritorDevelopmentOnly = false;
      this.miImageToBase64.DesignWindow = null;
      this.miImageToBase64.Name = "miImageToBase64";
      this.miImageToBase64.Size = new System.Drawing.Size(187, 22);
      this.miImageToBase64.Text = "Image to Base 64...";
      this.miImageToBase64.UserTag = null;
      this.miImageToBase64.Click += new System.EventHandler(this.OnImageToBase64);
      // 
      // miShiftObjectsDate
      // 
      this.miShiftObjectsDate.BriritorDevelopmentOnly = false;
      this.miShiftObjectsDate.DesignWindow = null;
      this.miShiftObjectsDate.Name = "miShiftObjectsDate";
      this.miShiftObjectsDate.Size = new System.Drawing.Size(315, 22);
      this.miShiftObjectsDate.Text = "Shift Objects Date ...";
      this.miShiftObjectsDate.UserTag = null;
      this.miShiftObjectsDate.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
      this.miShiftObjectsDate.Click += new System.EventHandler(this.OnShiftObjectDate);
      // 
      // alfaDesignMenuItem14
      // 
      this.alfaDesignMenuItem14.BriritorDevelopmentOnly = false;
      this.alfaDesignMenuItem14.DesignWindow = null;
      this.alfaDesignMenuItem14.Name = "alfaDesignMenuItem14";
      this.alfaDesignMenuItem14.Size = new System.Drawing.Size(315, 22);
      this.alfaDesignMenuItem14.Text = "Test Rest";
      this.alfaDesignMenuItem14.UserTag = null;
      this.alfaDesignMenuItem14.Click += new System.EventHandler(this.OnTestRest);
      // 
      // miTestViewAnalyzer
      // 
      this.miTestViewAnalyzer.BriritorDevelopmentOnly = false;
      this.miTestViewAnalyzer.DesignWindow = null;
      this.miTestViewAnalyzer.Name = "miTestViewAnalyzer";
      this.miTestViewAnalyzer.Size = new System.Drawing.Size(315, 22);
      this.miTestViewAnalyzer.Text = "Test View Analyzer";
      this.miTestViewAnalyzer.UserTag = null;
      this.miTestViewAnalyzer.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
      this.miTestViewAnalyzer.Click += new System.EventHandler(this.OnTestViewAnalyzer);
      // 
      // miProductComments
      // 
      this.miProductComments.BriritorDevelopmentOnly = false;
      this.miProductComments.DesignWindow = null;
      this.miProductComments.Name = "miProductComments";
      this.miProductComments.Size = new System.Drawing.Size(315, 22);
      this.miProductComments.Text = "Crypto-Product Comments";
      this.miProductComments.UserTag = null;
      this.miProductComments.Click += new System.EventHandler(this.OnProductComments);
      // 
      // alfaDesignMenuItem18
      // 
      this.alfaDesignMenuItem18.BriritorDevelopmentOnly = false;
      this.alfaDesignMenuItem18.DesignWindow = null;
      this.alfaDesignMenuItem18.Name = "alfaDesignMenuItem18";
      this.alfaDesignMenuItem18.Size = new System.Drawing.Size(315, 22);
      this.alfaDesignMenuItem18.Text = "Test...";
      this.alfaDesignMenuItem18.UserTag = null;
      this.alfaDesignMenuItem18.Click += new System.EventHandler(this.OnTest);
      // 
      // miTestLicense
      // 
      this.miTestLicense.BriritorDevelopmentOnly = false;
      this.miTestLicense.DesignWindow = null;
      this.miTestLicense.Name = "miTestLicense";
      this.miTestLicense.Size = new System.Drawing.Size(315, 22);
      this.miTestLicense.Text = "Test Licensing...";
      this.miTestLicense.UserTag = null;
      this.miTestLicense.Click += new System.EventHandler(this.OnTestLicensing);
      // 
      // alfaDesignMenuSeparator1
      // 
      this.alfaDesignMenuSeparator1.BriritorDevelopmentOnly = true;
      this.alfaDesignMenuSeparator1.Name = "alfaDesignMenuSeparator1";
      this.alfaDesignMenuSeparator1.Size = new System.Drawing.Size(312, 6);
      // 
      // alfaDesignMenuItem4
      // 
      this.alfaDesignMenuItem4.BriritorDevelopmentOnly = true;
      this.alfaDesignMenuItem4.DesignWindow = null;
      this.alfaDesignMenuItem4.Name = "alfaDesignMenuItem4";
      this.alfaDesignMenuItem4.Size = new System.Drawing.Size(315, 22);
      this.alfaDesignMenuItem4.Text = "Set Same Email to All Persons";
      this.alfaDesignMenuItem4.UserTag = null;
      this.alfaDesignMenuItem4.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
      this.alfaDesignMenuItem4.Click += new System.EventHandler(this.OnSetSameEMailToAllPersons);
      // 
      // readUAT
      // 
      this.readUAT.BriritorDevelopmentOnly = true;
      this.readUAT.DesignWindow = null;
      this.readUAT.Name = "readUAT";
      this.readUAT.Size = new System.Drawing.Size(315, 22);
      this.readUAT.Text = "Read Usage Tracking...";
      this.readUAT.UserTag = null;
      this.readUAT.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.readUAT.Click += new System.EventHandler(this.OnReadUsageTracking);
      // 
      // mergeUAT
      // 
      this.mergeUAT.BriritorDevelopmentOnly = true;
      this.mergeUAT.DesignWindow = null;
      this.mergeUAT.Name = "mergeUAT";
      this.mergeUAT.Size = new System.Drawing.Size(315, 22);
      this.mergeUAT.Text = "Merge Usage Tracking...";
      this.mergeUAT.UserTag = null;
      this.mergeUAT.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.mergeUAT.Click += new System.EventHandler(this.OnMergeUsageTracking);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(312, 6);
      // 
      // miCreateConfigurationForPerformanceTests
      // 
      this.miCreateConfigurationForPerformanceTests.BriritorDevelopmentOnly = false;
      this.miCreateConfigurationForPerformanceTests.DesignWindow = null;
      this.miCreateConfigurationForPerformanceTests.Name = "miCreateConfigurationForPerformanceTests";
      this.miCreateConfigurationForPerformanceTests.Size = new System.Drawing.Size(315, 22);
      this.miCreateConfigurationForPerformanceTests.Text = "Create Configuration for Performance Tests";
      this.miCreateConfigurationForPerformanceTests.UserTag = null;
      this.miCreateConfigurationForPerformanceTests.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
      this.miCreateConfigurationForPerformanceTests.Click += new System.EventHandler(this.OnCreateConfigurationForPerformanceTests);
      // 
      // miUpdateManager
      // 
      this.miUpdateManager.BriritorDevelopmentOnly = false;
      this.miUpdateManager.DesignWindow = null;
      this.miUpdateManager.Name = "miUpdateManager";
      this.miUpdateManager.Size = new System.Drawing.Size(315, 22);
      this.miUpdateManager.Text = "ADIF Update Manager";
      this.miUpdateManager.UserTag = null;
      this.miUpdateManager.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
      this.miUpdateManager.Click += new System.EventHandler(this.OnStartUpdateManager);
      // 
      // toolStripSeparator5
      // 
      this.toolStripSeparator5.Name = "toolStripSeparator5";
      this.toolStripSeparator5.Size = new System.Drawing.Size(312, 6);
      // 
      // GetOperatingSystemInfo
      // 
      this.GetOperatingSystemInfo.BriritorDevelopmentOnly = false;
      this.GetOperatingSystemInfo.DesignWindow = null;
      this.GetOperatingSystemInfo.Name = "GetOperatingSystemInfo";
      this.GetOperatingSystemInfo.Size = new System.Drawing.Size(315, 22);
      this.GetOperatingSystemInfo.Text = "Get Operating Systems Info (Benchmark)";
      this.GetOperatingSystemInfo.UserTag = null;
      this.GetOperatingSystemInfo.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
      this.GetOperatingSystemInfo.Click += new EventHandler(this.GetOperatingSystemInfo_Click);
      // 
      // miTempMigrationScripts
      // 
      this.miTempMigrationScripts.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.miMigrateButtonHints,
      this.miArisIntegration});
      this.miTempMigrationScripts.Name = "miTempMigrationScripts";
      this.miTempMigrationScripts.Size = new System.Drawing.Size(315, 22);
      this.miTempMigrationScripts.Text = "Temporary Migration Scripts 7.0";
      // 
      // miMigrateButtonHints
      // 
      this.miMigrateButtonHints.BriritorDevelopmentOnly = false;
      this.miMigrateButtonHints.DesignWindow = null;
      this.miMigrateButtonHints.Name = "miMigrateButtonHints";
      this.miMigrateButtonHints.Size = new System.Drawing.Size(338, 22);
      this.miMigrateButtonHints.Text = "Migrate Presentation Object Button Hints 6.1->7.0";
      this.miMigrateButtonHints.UserTag = null;
      this.miMigrateButtonHints.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
      this.miMigrateButtonHints.Click += new System.EventHandler(this.CmMigrateButtonHints);
      // 
      // miArisIntegration
      // 
      this.miArisIntegration.BriritorDevelopmentOnly = false;
      this.miArisIntegration.DesignWindow = null;
      this.miArisIntegration.Name = "miArisIntegration";
      this.miArisIntegration.Size = new System.Drawing.Size(338, 22);
      this.miArisIntegration.Text = "ARIS Integration";
      this.miArisIntegration.UserTag = null;
      this.miArisIntegration.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
      this.miArisIntegration.Click += new System.EventHandler(this.CmArisIntegration);
      // 
      // diagramLayouterManager
      // 
      this.diagramLayouterManager.BriritorDevelopmentOnly = false;
      this.diagramLayouterManager.DesignWindow = null;
      this.diagramLayouterManager.Name = "diagramLayouterManager";
      this.diagramLayouterManager.Size = new System.Drawing.Size(315, 22);
      this.diagramLayouterManager.Text = "Diagram Layout Manager...";
      this.diagramLayouterManager.UserTag = null;
      this.diagramLayouterManager.Click += new System.EventHandler(this.CmDiagramLayouterManager);
      // 
      // toolStripSeparator10
      // 
      this.toolStripSeparator10.BriritorDevelopmentOnly = true;
      this.toolStripSeparator10.Name = "toolStripSeparator10";
      this.toolStripSeparator10.Size = new System.Drawing.Size(312, 6);
      // 
      // miInitTranslatableValues
      // 
      this.miInitTranslatableValues.BriritorDevelopmentOnly = true;
      this.miInitTranslatableValues.DesignWindow = null;
      this.miInitTranslatableValues.Name = "miInitTranslatableValues";
      this.miInitTranslatableValues.Size = new System.Drawing.Size(315, 22);
      this.miInitTranslatableValues.Text = "Initialize Translatable Values...";
      this.miInitTranslatableValues.UserTag = null;
      // 
      // miClearTranslatableValues
      // 
      this.miClearTranslatableValues.BriritorDevelopmentOnly = true;
      this.miClearTranslatableValues.DesignWindow = null;
      this.miClearTranslatableValues.Name = "miClearTranslatableValues";
      this.miClearTranslatableValues.Size = new System.Drawing.Size(315, 22);
      this.miClearTranslatableValues.Text = "Clear Translatable Values...";
      this.miClearTranslatableValues.UserTag = null;
      // 
      // miSetMultiSearchFlagOnAllCheckListBoxes
      // 
      this.miSetMultiSearchFlagOnAllCheckListBoxes.BriritorDevelopmentOnly = false;
      this.miSetMultiSearchFlagOnAllCheckListBoxes.DesignWindow = null;
      this.miSetMultiSearchFlagOnAllCheckListBoxes.Name = "miSetMultiSearchFlagOnAllCheckListBoxes";
      this.miSetMultiSearchFlagOnAllCheckListBoxes.Size = new System.Drawing.Size(315, 22);
      this.miSetMultiSearchFlagOnAllCheckListBoxes.Text = "Set Multi-Search Flag On All Check List-Boxes";
      this.miSetMultiSearchFlagOnAllCheckListBoxes.UserTag = null;
      this.miSetMultiSearchFlagOnAllCheckListBoxes.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
      this.miSetMultiSearchFlagOnAllCheckListBoxes.Click += new System.EventHandler(this.CmSetMultiSearchFlagOnAllCheckListBoxes);
      // 
      // alfaDesignMenuSeparator10
      // 
      this.alfaDesignMenuSeparator10.BriritorDevelopmentOnly = false;
      this.alfaDesignMenuSeparator10.Name = "alfaDesignMenuSeparator10";
      this.alfaDesignMenuSeparator10.Size = new System.Drawing.Size(312, 6);
      // 
      // miSetExclusiveLock
      // 
      this.miSetExclusiveLock.BriritorDevelopmentOnly = false;
      this.miSetExclusiveLock.DesignWindow = null;
      this.miSetExclusiveLock.Name = "miSetExclusiveLock";
      this.miSetExclusiveLock.Size = new System.Drawing.Size(315, 22);
      this.miSetExclusiveLock.Text = "Set Exclusive Lock";
      this.miSetExclusiveLock.UserTag = null;
      this.miSetExclusiveLock.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnSetExclusiveLock);
      this.miSetExclusiveLock.Click += new System.EventHandler(this.OnTestSetExclusiveLock);
      // 
      // miReleaseExclusiveLock
      // 
      this.miReleaseExclusiveLock.BriritorDevelopmentOnly = false;
      this.miReleaseExclusiveLock.DesignWindow = null;
      this.miReleaseExclusiveLock.Name = "miReleaseExclusiveLock";
      this.miReleaseExclusiveLock.Size = new System.Drawing.Size(315, 22);
      this.miReleaseExclusiveLock.Text = "Release Exclusive Lock";
      this.miReleaseExclusiveLock.UserTag = null;
      this.miReleaseExclusiveLock.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnReleaseExclusiveLock);
      this.miReleaseExclusiveLock.Click += new System.EventHandler(this.OnTestReleaseExclusiveLock);
      // 
      // alfaDesignMenuSeparator11
      // 
      this.alfaDesignMenuSeparator11.BriritorDevelopmentOnly = true;
      this.alfaDesignMenuSeparator11.Name = "alfaDesignMenuSeparator11";
      this.alfaDesignMenuSeparator11.Size = new System.Drawing.Size(312, 6);
      // 
      // miQA
      // 
      this.miQA.BriritorDevelopmentOnly = true;
      this.miQA.DesignWindow = null;
      this.miQA.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.miADIFPersonImport,
      this.miQA_WriteCursorTest});
      this.miQA.Name = "miQA";
      this.miQA.Size = new System.Drawing.Size(36, 20);
      this.miQA.Text = "QA";
      this.miQA.UserTag = null;
      // 
      // miADIFPersonImport
      // 
      this.miADIFPersonImport.BriritorDevelopmentOnly = false;
      this.miADIFPersonImport.DesignWindow = null;
      this.miADIFPersonImport.Name = "miADIFPersonImport";
      this.miADIFPersonImport.Size = new System.Drawing.Size(220, 22);
      this.miADIFPersonImport.Text = "Prepare ADIF Person Import";
      this.miADIFPersonImport.UserTag = null;
      this.miADIFPersonImport.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
      this.miADIFPersonImport.Click += new System.EventHandler(this.CmQA_PersonImport);
      // 
      // miQA_WriteCursorTest
      // 
      this.miQA_WriteCursorTest.BriritorDevelopmentOnly = false;
      this.miQA_WriteCursorTest.DesignWindow = null;
      this.miQA_WriteCursorTest.Name = "miQA_WriteCursorTest";
      this.miQA_WriteCursorTest.Size = new System.Drawing.Size(220, 22);
      this.miQA_WriteCursorTest.Text = "Write Cursor Test";
      this.miQA_WriteCursorTest.UserTag = null;
      this.miQA_WriteCursorTest.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
      this.miQA_WriteCursorTest.Click += new System.EventHandler(this.CmAQ_WriteCursorTest);
      // 
      // miHelp
      // 
      this.miHelp.BriritorDevelopmentOnly = false;
      this.miHelp.DesignWindow = null;
      this.miHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.miContextHelp,
      this.miHelpAbout});
      this.miHelp.Name = "miHelp";
      this.miHelp.Size = new System.Drawing.Size(44, 20);
      this.miHelp.Text = "Help";
      this.miHelp.UserTag = null;
      // 
      // miContextHelp
      // 
      this.miContextHelp.BriritorDevelopmentOnly = false;
      this.miContextHelp.DesignWindow = null;
      this.miContextHelp.Image = ((System.Drawing.Image)(resources.GetObject("miContextHelp.Image")));
      this.miContextHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.miContextHelp.Name = "miContextHelp";
      this.miContextHelp.Size = new System.Drawing.Size(116, 22);
      this.miContextHelp.Text = "F1 Help";
      this.miContextHelp.UserTag = null;
      this.miContextHelp.Click += new System.EventHandler(this.OnClickContextHelp);
      // 
      // miHelpAbout
      // 
      this.miHelpAbout.BriritorDevelopmentOnly = false;
      this.miHelpAbout.DesignWindow = null;
      this.miHelpAbout.Name = "miHelpAbout";
      this.miHelpAbout.Size = new System.Drawing.Size(116, 22);
      this.miHelpAbout.Text = "About...";
      this.miHelpAbout.UserTag = null;
      this.miHelpAbout.Click += new System.EventHandler(this.OnHelpAbout);
      // 
      // mainToolStripContainer
      // 
      // 
      // mainToolStripContainer.BottomToolStripPanel
      // 
      this.mainToolStripContainer.BottomToolStripPanelVisible = false;
      // 
      // mainToolStripContainer.ContentPanel
      // 
      this.mainToolStripContainer.ContentPanel.Controls.Add(this.mainPanel);
      this.mainToolStripContainer.ContentPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.mainToolStripContainer.ContentPanel.Size = new System.Drawing.Size(1050, 713);
      this.mainToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
      this.mainToolStripContainer.LeftToolStripPanelVisible = false;
      this.mainToolStripContainer.Location = new System.Drawing.Point(0, 24);
      this.mainToolStripContainer.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.mainToolStripContainer.Name = "mainToolStripContainer";
      this.mainToolStripContainer.RightToolStripPanelVisible = false;
      this.mainToolStripContainer.Size = new System.Drawing.Size(1050, 741);
      this.mainToolStripContainer.TabIndex = 15;
      this.mainToolStripContainer.Text = "mainToolStripContainer";
      // 
      // mainToolStripContainer.TopToolStripPanel
      // 
      this.mainToolStripContainer.TopToolStripPanel.Controls.Add(this.standardToolBar);
      this.mainToolStripContainer.TopToolStripPanel.Controls.Add(this.designToolBar1);
      this.mainToolStripContainer.TopToolStripPanel.Controls.Add(this.toolStripParserTest);
      this.mainToolStripContainer.TopToolStripPanel.Controls.Add(this.designToolBar2);
      this.mainToolStripContainer.TopToolStripPanel.Margin = new System.Windows.Forms.Padding(0, 29, 0, 0);
      this.mainToolStripContainer.TopToolStripPanel.MaximumSize = new System.Drawing.Size(0, 28);
      this.mainToolStripContainer.TopToolStripPanel.MinimumSize = new System.Drawing.Size(0, 28);
      // 
      // mainPanel
      // 
      this.mainPanel.Controls.Add(this.rightPanel);
      this.mainPanel.Controls.Add(this.splitter1);
      this.mainPanel.Controls.Add(this.designTreeContainer);
      this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.mainPanel.Location = new System.Drawing.Point(0, 0);
      this.mainPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.mainPanel.Name = "mainPanel";
      this.mainPanel.Size = new System.Drawing.Size(1050, 713);
      this.mainPanel.TabIndex = 6;
      // 
      // rightPanel
      // 
      this.rightPanel.BackColor = System.Drawing.Color.WhiteSmoke;
      this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.rightPanel.Location = new System.Drawing.Point(471, 0);
      this.rightPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.rightPanel.Name = "rightPanel";
      // 
      // rightPanel.Panel1
      // 
      this.rightPanel.Panel1.Controls.Add(this.designContainer);
      // 
      // rightPanel.Panel2
      // 
      this.rightPanel.Panel2.Controls.Add(this.gridPanel);
      this.rightPanel.Size = new System.Drawing.Size(579, 713);
      this.rightPanel.SplitterDistance = 356;
      this.rightPanel.SplitterWidth = 5;
      this.rightPanel.TabIndex = 4;
      // 
      // designContainer
      // 
      this.designContainer.BackColor = System.Drawing.Color.White;
      this.designContainer.DesignManager = null;
      this.designContainer.Dock = System.Windows.Forms.DockStyle.Fill;
      this.designContainer.Location = new System.Drawing.Point(0, 0);
      this.designContainer.Margin = new System.Windows.Forms.Padding(5);
      this.designContainer.Name = "designContainer";
      this.designContainer.Size = new System.Drawing.Size(356, 713);
      this.designContainer.TabIndex = 2;
      // 
      // gridPanel
      // 
      this.gridPanel.BackColor = System.Drawing.Color.WhiteSmoke;
      this.gridPanel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(112)))), ((int)(((byte)(136)))), ((int)(((byte)(151)))));
      this.gridPanel.Controls.Add(this.gridCaptionPanel);
      this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gridPanel.GradientStrip = null;
      this.gridPanel.Image = null;
      this.gridPanel.ImageOffset = new System.Drawing.Point(0, 0);
      this.gridPanel.Location = new System.Drawing.Point(0, 0);
      this.gridPanel.Margin = new System.Windows.Forms.Padding(0);
      this.gridPanel.Name = "gridPanel";
      this.gridPanel.Size = new System.Drawing.Size(218, 713);
      this.gridPanel.TabIndex = 3;
      // 
      // gridCaptionPanel
      // 
      this.gridCaptionPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
      this.gridCaptionPanel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(112)))), ((int)(((byte)(136)))), ((int)(((byte)(151)))));
      this.gridCaptionPanel.Controls.Add(this.gridCaption);
      this.gridCaptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.gridCaptionPanel.GradientStrip = null;
      this.gridCaptionPanel.Image = null;
      this.gridCaptionPanel.ImageOffset = new System.Drawing.Point(0, 0);
      this.gridCaptionPanel.Location = new System.Drawing.Point(0, 0);
      this.gridCaptionPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.gridCaptionPanel.Name = "gridCaptionPanel";
      this.gridCaptionPanel.Size = new System.Drawing.Size(218, 28);
      this.gridCaptionPanel.TabIndex = 0;
      // 
      // gridCaption
      // 
      this.gridCaption.AutoSize = true;
      this.gridCaption.BackColor = System.Drawing.Color.Transparent;
      this.gridCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
      this.gridCaption.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
      this.gridCaption.Location = new System.Drawing.Point(5, 5);
      this.gridCaption.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.gridCaption.Name = "gridCaption";
      this.gridCaption.Size = new System.Drawing.Size(0, 13);
      this.gridCaption.TabIndex = 0;
      this.gridCaption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // splitter1
      // 
      this.splitter1.Location = new System.Drawing.Point(467, 0);
      this.splitter1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(4, 713);
      this.splitter1.TabIndex = 3;
      this.splitter1.TabStop = false;
      // 
      // designTreeContainer
      // 
      this.designTreeContainer.BackColor = System.Drawing.Color.White;
      this.designTreeContainer.Dock = System.Windows.Forms.DockStyle.Left;
      this.designTreeContainer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
      this.designTreeContainer.Location = new System.Drawing.Point(0, 0);
      this.designTreeContainer.Margin = new System.Windows.Forms.Padding(0);
      this.designTreeContainer.Name = "designTreeContainer";
      this.designTreeContainer.Size = new System.Drawing.Size(467, 713);
      this.designTreeContainer.TabIndex = 2;
      // 
      // standardToolBar
      // 
      this.standardToolBar.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.standardToolBar.Dock = System.Windows.Forms.DockStyle.None;
      this.standardToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
      this.tbOpenDB,
      this.tbOpenDBEx,
      this.tbCloseDB,
      this.tbReloadAssemblies,
      this.tbSave,
      this.miCultures,
      this.btnContextHelp,
      this.btnOpenTransaction});
      this.standardToolBar.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
      this.standardToolBar.Location = new System.Drawing.Point(3, 0);
      this.standardToolBar.MaximumSize = new System.Drawing.Size(0, 24);
      this.standardToolBar.MinimumSize = new System.Drawing.Size(0, 24);
      this.standardToolBar.Name = "standardToolBar";
      this.standardToolBar.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
      this.standardToolBar.Size = new System.Drawing.Size(289, 24);
      this.standardToolBar.TabIndex = 12;
      this.standardToolBar.Text = "Standard Toolbar";
      // 
      // tbOpenDB
      // 
      this.tbOpenDB.BriritorDevelopmentOnly = false;
      this.tbOpenDB.DesignWindow = null;
      this.tbOpenDB.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbOpenDB.Image = ((System.Drawing.Image)(resources.GetObject("tbOpenDB.Image")));
      this.tbOpenDB.ImageTransparentColor = System.Drawing.Color.White;
      this.tbOpenDB.Name = "tbOpenDB";
      this.tbOpenDB.Size = new System.Drawing.Size(23, 21);
      this.tbOpenDB.Text = "Open Database";
      this.tbOpenDB.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnOpenDB);
      this.tbOpenDB.Click += new System.EventHandler(this.OnOpenDB);
      // 
      // tbOpenDBEx
      // 
      this.tbOpenDBEx.BriritorDevelopmentOnly = true;
      this.tbOpenDBEx.DesignWindow = null;
      this.tbOpenDBEx.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbOpenDBEx.Image = ((System.Drawing.Image)(resources.GetObject("tbOpenDBEx.Image")));
      this.tbOpenDBEx.ImageTransparentColor = System.Drawing.Color.White;
      this.tbOpenDBEx.Name = "tbOpenDBEx";
      this.tbOpenDBEx.Size = new System.Drawing.Size(23, 21);
      this.tbOpenDBEx.Text = "Open Default Database / Start Application";
      this.tbOpenDBEx.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnStart);
      this.tbOpenDBEx.Click += new System.EventHandler(this.OnStart);
      // 
      // tbCloseDB
      // 
      this.tbCloseDB.BriritorDevelopmentOnly = false;
      this.tbCloseDB.DesignWindow = null;
      this.tbCloseDB.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbCloseDB.Image = ((System.Drawing.Image)(resources.GetObject("tbCloseDB.Image")));
      this.tbCloseDB.ImageTransparentColor = System.Drawing.Color.White;
      this.tbCloseDB.Name = "tbCloseDB";
      this.tbCloseDB.Size = new System.Drawing.Size(23, 21);
      this.tbCloseDB.Text = "Close Database";
      this.tbCloseDB.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnCloseDB);
      this.tbCloseDB.Click += new System.EventHandler(this.OnCloseDB);
      // 
      // tbReloadAssemblies
      // 
      this.tbReloadAssemblies.BriritorDevelopmentOnly = true;
      this.tbReloadAssemblies.DesignWindow = null;
      this.tbReloadAssemblies.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbReloadAssemblies.Image = ((System.Drawing.Image)(resources.GetObject("tbReloadAssemblies.Image")));
      this.tbReloadAssemblies.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbReloadAssemblies.Name = "tbReloadAssemblies";
      this.tbReloadAssemblies.Size = new System.Drawing.Size(23, 21);
      this.tbReloadAssemblies.Text = "Reload Assemblies";
      this.tbReloadAssemblies.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnReloadAssembly);
      this.tbReloadAssemblies.Click += new System.EventHandler(this.OnReloadAssemblies);
      // 
      // tbSave
      // 
      this.tbSave.BriritorDevelopmentOnly = false;
      this.tbSave.DesignWindow = null;
      this.tbSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbSave.Image = ((System.Drawing.Image)(resources.GetObject("tbSave.Image")));
      this.tbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.tbSave.Name = "tbSave";
      this.tbSave.Size = new System.Drawing.Size(23, 21);
      this.tbSave.Text = "Save Changes";
      this.tbSave.Enabler += new BellaTra.DesignToolStripItemEnabler(this.EnSaveChanges);
      this.tbSave.Click += new System.EventHandler(this.OnSaveChanges);
      // 
      // miCultures
      // 
      this.miCultures.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.miCultures.Image = ((System.Drawing.Image)(resources.GetObject("miCultures.Image")));
      this.miCultures.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.miCultures.Name = "miCultures";
      this.miCultures.Size = new System.Drawing.Size(116, 21);
      this.miCultures.Text = "Change Language";
      // 
      // btnContextHelp
      // 
      this.btnContextHelp.BriritorDevelopmentOnly = false;
      this.btnContextHelp.DesignWindow = null;
      this.btnContextHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btnContextHelp.Image = ((System.Drawing.Image)(resources.GetObject("btnContextHelp.Image")));
      this.btnContextHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnContextHelp.Name = "btnContextHelp";
      this.btnContextHelp.Size = new System.Drawing.Size(23, 21);
      this.btnContextHelp.Text = "Context Help";
      this.btnContextHelp.ToolTipText = "F1 Help";
      this.btnContextHelp.Click += new System.EventHandler(this.OnClickContextHelp);
      // 
      // btnOpenTransaction
      // 
      this.btnOpenTransaction.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btnOpenTransaction.Enabled = false;
      this.btnOpenTransaction.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenTransaction.Image")));
      this.btnOpenTransaction.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnOpenTransaction.Name = "btnOpenTransaction";
      this.btnOpenTransaction.Size = new System.Drawing.Size(23, 21);
      this.btnOpenTransaction.Text = "Transaction is Open";
      // 
      // designToolBar1
      // 
      this.designToolBar1.Anchor = System.Windows.Forms.AnchorStyles.Left;
    }
  }
}
