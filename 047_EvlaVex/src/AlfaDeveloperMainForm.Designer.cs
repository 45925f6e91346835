namespace EvlaVex
{
    partial class AlfaDeveloperMainForm
    {
        /// <summary>
        /// Метод необходим для поддержки конструктора; не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            components                                      = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                      new System.ComponentModel.ComponentResourceManager(typeof(AlfaDeveloperMainForm));
            this.imageList                                  = new System.Windows.Forms.ImageList(this.components);
            this.ioPage                                     = new System.Windows.Forms.TabPage();
            this.envImageList                               = new System.Windows.Forms.ImageList(this.components);
            this.classTreeImageList                         = new System.Windows.Forms.ImageList(this.components);
            this.notifyIcon                                 = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyIconCntxMenu                         = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mainMenu                                   = new System.Windows.Forms.MenuStrip();
            this.miFile                                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miOpenDB                                   = new global::BellaTra.AlfaDesignMenuItem();
            this.miOpenDbEx                                 = new global::BellaTra.AlfaDesignMenuItem();
            this.miCloseDB                                  = new global::BellaTra.AlfaDesignMenuItem();
            this.miSave                                     = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem6                        = new global::BellaTra.AlfaDesignMenuItem();
            this.fileSeparator1                             = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miOpenXMLModelSource                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miSaveXMLModelSource                       = new global::BellaTra.AlfaDesignMenuItem();
            this.fileSeparator2                             = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miAdvancedMode                             = new global::BellaTra.AlfaDesignMenuItem();
            this.miManagers                                 = new global::BellaTra.AlfaDesignMenuItem();
            this.miAuditManager                             = new global::BellaTra.AlfaDesignMenuItem();
            this.miSearchManager                            = new global::BellaTra.AlfaDesignMenuItem();
            this.miBackUpManager                            = new global::BellaTra.AlfaDesignMenuItem();
            this.miBackup                                   = new global::BellaTra.AlfaDesignMenuItem();
            this.miRestore                                  = new global::BellaTra.AlfaDesignMenuItem();
            this.miRescanRelationsTable                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miRescanIDocuments                         = new global::BellaTra.AlfaDesignMenuItem();
            this.miCheckDBScheme40FromXML                   = new global::BellaTra.AlfaDesignMenuItem();
            this.rescanAuditTablesToolStripMenuItem         = new global::BellaTra.AlfaDesignMenuItem();
            this.miOpenDBLockFile                           = new System.Windows.Forms.ToolStripMenuItem();
            this.alfaDesignMenuSeparatorAn                  = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miBackupAnonymized                         = new global::BellaTra.AlfaDesignMenuItem();
            this.miAnonymizeData                            = new global::BellaTra.AlfaDesignMenuItem();
            this.miAnonymizeUserData                        = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator5                   = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miActivateDBTriggers                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miDeactivateDBTriggers                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miCreateRelationsAudit                     = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator9                   = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miUpdateDBScheme                           = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator12                       = new System.Windows.Forms.ToolStripSeparator();
            this.miDBUserRightsManager                      = new global::BellaTra.AlfaDesignMenuItem();
            this.miObjCnf                                   = new global::BellaTra.AlfaDesignMenuItem();
            this.miObjCnfCreate                             = new global::BellaTra.AlfaDesignMenuItem();
            this.miObjCnfRescan                             = new global::BellaTra.AlfaDesignMenuItem();
            this.miObjCnfArchive                            = new global::BellaTra.AlfaDesignMenuItem();
            this.miObjCnfRestore                            = new global::BellaTra.AlfaDesignMenuItem();
            this.miCntxSettings                             = new global::BellaTra.AlfaDesignMenuItem();
            this.miCntxSettingsCreate                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miCntxSettingsRescan                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miCntxSettingsArchive                      = new global::BellaTra.AlfaDesignMenuItem();
            this.miCntxSettingsRestore                      = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpManager                              = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpCreateXMLDocument                    = new global::BellaTra.AlfaDesignMenuItem();
            this.miMergePropertyCommentsAndHint             = new global::BellaTra.AlfaDesignMenuItem();
            this.miMergePropertyCommentsAndHintPrivate      = new global::BellaTra.AlfaDesignMenuItem();
            this.miMergePropertyCommentsAndHintProtected    = new global::BellaTra.AlfaDesignMenuItem();
            this.miMergePropertyCommentsAndHintPublic       = new global::BellaTra.AlfaDesignMenuItem();
            this.miPrivateEditorHints                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miPrivateEditorHintsExport                 = new global::BellaTra.AlfaDesignMenuItem();
            this.miPrivateEditorHintsClear                  = new global::BellaTra.AlfaDesignMenuItem();
            this.miPublicEditorHints                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miPublicEditorHintsExport                  = new global::BellaTra.AlfaDesignMenuItem();
            this.miPublicEditorHintsClear                   = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpUpdateLinks                          = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem21                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpUpdateFromViewModel                  = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportHints                          = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportHints                          = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportReportHints                    = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportReportHints                    = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportViews                          = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportViews                          = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportBFunAttrs                      = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportBFunAttrs                      = new global::BellaTra.AlfaDesignMenuItem();
            this.miExportClassesCaptionAndHint              = new global::BellaTra.AlfaDesignMenuItem();
            this.miImportClassesCaptionAndHint              = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportClassPropertyHints             = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportClassPropertyHints             = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportEnumHints                      = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportEnumHints                      = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportLocalClassPropertyHints        = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportLocalClassPropertyHints        = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportClassSettingsPropertyHints     = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportClassSettingsPropertyHints     = new global::BellaTra.AlfaDesignMenuItem();
            this.miExportViewBaseClasses                    = new global::BellaTra.AlfaDesignMenuItem();
            this.miImportViewBaseClasses                    = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportAssistants                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportAssistants                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpExportTooltipButtons                 = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpImportTooltipButtons                 = new global::BellaTra.AlfaDesignMenuItem();
            this.miCreateExpandHelpTable                    = new global::BellaTra.AlfaDesignMenuItem();
            this.miCreateClassTemplateDocInfo               = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpCreateSearchIndex                    = new global::BellaTra.AlfaDesignMenuItem();
            this.miRightsManager                            = new global::BellaTra.AlfaDesignMenuItem();
            this.miInitRightsManager                        = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem1                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miSetClassCapability                       = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator13                       = new global::BellaTra.AlfaDesignMenuSeparator();
            this.toolStripSeparator9                        = new System.Windows.Forms.ToolStripSeparator();
            this.getUniqueDBSystemIdentifierToolStripMenuItem
                                                            = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator1                        = new System.Windows.Forms.ToolStripSeparator();
            this.miUserAutentication                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miGenerateUserHash                         = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator12                  = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miMetaModel                                = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem8                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miUpdateConfigFromMaster                   = new global::BellaTra.AlfaDesignMenuItem();
            this.miUpdateStandardFromMasterDb               = new global::BellaTra.AlfaDesignMenuItem();
            this.miUpdateStandardFromMasterRepo             = new global::BellaTra.AlfaDesignMenuItem();
            this.miOPenConfigHistory                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miRereadMM                                 = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem11                       = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator6                   = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miCreateMMStandardUpdateFile               = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator8                   = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miCreateMMConfigUpdateFile                 = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem13                       = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator13                  = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miSetConfigName                            = new global::BellaTra.AlfaDesignMenuItem();
            this.miSetCurrentTag                            = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem20                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miSetCurWorkspace                          = new global::BellaTra.AlfaDesignMenuItem();
            this.miClearAllWorkspaces                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miAddCurWorkspace                          = new global::BellaTra.AlfaDesignMenuItem();
            this.miCreateExtensionUpdateFile                = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator7                        = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miUpdateMetaModel                          = new global::BellaTra.AlfaDesignMenuItem();
            this.miMergeDesignChanges                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miCompareMetaModels                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miSaveFullMetaModel                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miSaveFullMetaModelInMultipleFiles         = new global::BellaTra.AlfaDesignMenuItem();
            this.miReadFullMetaModelFromMultipleFiles       = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator14                  = new global::BellaTra.AlfaDesignMenuSeparator();
            this.alfaDesignMenuItem2                        = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem9                        = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator7                   = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miSaveConfiguration                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miMergeConfiguration                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miReadConfiguration                        = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem5                        = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator6                        = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miClearMetaModel                           = new global::BellaTra.AlfaDesignMenuItem();
            this.miClearInstances                           = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator3                   = new global::BellaTra.AlfaDesignMenuSeparator();
            this.checkMMDBConsistencyMI                     = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator11                       = new System.Windows.Forms.ToolStripSeparator();
            this.checkAllQueriesToolStripMenuItem           = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem7                        = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem12                       = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator8                        = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miMetaModelAnalysis                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miModelReport                              = new global::BellaTra.AlfaDesignMenuItem();
            this.miClassModelReport                         = new global::BellaTra.AlfaDesignMenuItem();
            this.miClassRelationsInfoReport                 = new global::BellaTra.AlfaDesignMenuItem();
            this.miModelIntegrityReport                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miTableNameCheck                           = new global::BellaTra.AlfaDesignMenuItem();
            this.miPublicateMMInfo                          = new global::BellaTra.AlfaDesignMenuItem();
            this.globalizationToolStripMenuItem             = new global::BellaTra.AlfaDesignMenuItem();
            this.miEditTranslation                          = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem10                       = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem10tr                     = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem22                       = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator10a                 = new global::BellaTra.AlfaDesignMenuSeparator();
            this.alfaDesignMenuItem10a                      = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem10b                      = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItemValidatePropertiesFile   = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripMenuItem1                         = new System.Windows.Forms.ToolStripSeparator();
            this.miScanForTranslation                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miScanForRuntimeTranslation                = new global::BellaTra.AlfaDesignMenuItem();
            this.miExportTranslationTable                   = new global::BellaTra.AlfaDesignMenuItem();
            this.miImportTranslationTable                   = new global::BellaTra.AlfaDesignMenuItem();
            this.miExportDesignTemplate                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miImportDesignTemplate                     = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem19                       = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparatorMarkOriginals       = new global::BellaTra.AlfaDesignMenuSeparator();
            this.alfaDesignMenuItemMarkOriginals            = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItemMarkOriginalsGenerateDummyVocs
                                                            = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItemMarkOriginalsClearDummyVocs
                                                            = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator4                   = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miUploadFilesToBucket                      = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparatorUF                  = new global::BellaTra.AlfaDesignMenuSeparator();
            this.ArchiveVocs                                = new global::BellaTra.AlfaDesignMenuItem();
            this.RestoreVocs                                = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator2                   = new global::BellaTra.AlfaDesignMenuSeparator();
            this.alfaDesignMenuItem15                       = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem3                        = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator4a                       = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miAlfaconfigCulture                        = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaupdatereportxmlconfigtexts             = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaupdatewfxmlconfigtexts                 = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaupdatepublicationxmlconfigtexts        = new global::BellaTra.AlfaDesignMenuItem();
            this.mialfainstandxmlconfigCulture              = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator4                        = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miShowCurrentCulture                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miChangeDataCulture                        = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator14                       = new global::BellaTra.AlfaDesignMenuSeparator();
            this.removeAutoTransFromVocs                    = new global::BellaTra.AlfaDesignMenuItem();
            this.removeInstAutoTrans                        = new global::BellaTra.AlfaDesignMenuItem();
            this.miTest                                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miTestBriritorQuery                         = new global::BellaTra.AlfaDesignMenuItem();
            this.miTestNativeQuery                          = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem16                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miExecuteScript                            = new global::BellaTra.AlfaDesignMenuItem();
            this.miColorConverter                           = new global::BellaTra.AlfaDesignMenuItem();
            this.miServerTest                               = new global::BellaTra.AlfaDesignMenuItem();
            this.miServerTestWebServices                    = new global::BellaTra.AlfaDesignMenuItem();
            this.miServerTestRemoteAdministration           = new global::BellaTra.AlfaDesignMenuItem();
            this.miCreateBenchmarkTable                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miTestRestService                          = new global::BellaTra.AlfaDesignMenuItem();
            this.miHttpClient                               = new System.Windows.Forms.ToolStripMenuItem();
            this.sepMonitoringEvent                         = new System.Windows.Forms.ToolStripSeparator();
            this.miStartMonitoringEvent                     = new System.Windows.Forms.ToolStripMenuItem();
            this.miStopMonitoringEvent                      = new System.Windows.Forms.ToolStripMenuItem();
            this.miImportExport                             = new global::BellaTra.AlfaDesignMenuItem();
            this.miBindClasses                              = new global::BellaTra.AlfaDesignMenuItem();
            this.miArisImport                               = new global::BellaTra.AlfaDesignMenuItem();
            this.miGoogleCloduToken                         = new global::BellaTra.AlfaDesignMenuItem();
            this.miGenerateDataSetObjects                   = new global::BellaTra.AlfaDesignMenuItem();
            this.miGenerateDataSetObjectFunctions           = new global::BellaTra.AlfaDesignMenuItem();
            this.miGenerateDataSetObjectViews               = new global::BellaTra.AlfaDesignMenuItem();
            this.miMigrateIndicatorTypeRanges               = new global::BellaTra.AlfaDesignMenuItem();
            this.miTeamsIntegration                         = new global::BellaTra.AlfaDesignMenuItem();
            this.miTeamsMeInfo                              = new global::BellaTra.AlfaDesignMenuItem();
            this.miMigrateAcceleratorGroupsToMaster         = new global::BellaTra.AlfaDesignMenuItem();
            this.miParseTmx                                 = new global::BellaTra.AlfaDesignMenuItem();
            this.miTestVocs                                 = new global::BellaTra.AlfaDesignMenuItem();
            this.miSetCurrentUser                           = new global::BellaTra.AlfaDesignMenuItem();
            this.miThirdPartyProducts                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miXSLTransformer                           = new global::BellaTra.AlfaDesignMenuItem();
            this.miWSDLReader                               = new global::BellaTra.AlfaDesignMenuItem();
            this.miTestDialog                               = new global::BellaTra.AlfaDesignMenuItem();
            this.miImageBase64                              = new global::BellaTra.AlfaDesignMenuItem();
            this.miImageFromBase64                          = new global::BellaTra.AlfaDesignMenuItem();
            this.miImageToBase64                            = new global::BellaTra.AlfaDesignMenuItem();
            this.miShiftObjectsDate                         = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem14                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miTestViewAnalyzer                         = new global::BellaTra.AlfaDesignMenuItem();
            this.miProductComments                          = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuItem18                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miTestLicense                              = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator1                   = new global::BellaTra.AlfaDesignMenuSeparator();
            this.alfaDesignMenuItem4                        = new global::BellaTra.AlfaDesignMenuItem();
            this.readUAT                                    = new global::BellaTra.AlfaDesignMenuItem();
            this.mergeUAT                                   = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator2                        = new System.Windows.Forms.ToolStripSeparator();
            this.miCreateConfigurationForPerformanceTests   = new global::BellaTra.AlfaDesignMenuItem();
            this.miUpdateManager                            = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator5                        = new System.Windows.Forms.ToolStripSeparator();
            this.GetOperatingSystemInfo                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miTempMigrationScripts                     = new System.Windows.Forms.ToolStripMenuItem();
            this.miMigrateButtonHints                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miArisIntegration                          = new global::BellaTra.AlfaDesignMenuItem();
            this.diagramLayouterManager                     = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator10                       = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miInitTranslatableValues                   = new global::BellaTra.AlfaDesignMenuItem();
            this.miClearTranslatableValues                  = new global::BellaTra.AlfaDesignMenuItem();
            this.miSetMultiSearchFlagOnAllCheckListBoxes    = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator10                  = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miSetExclusiveLock                         = new global::BellaTra.AlfaDesignMenuItem();
            this.miReleaseExclusiveLock                     = new global::BellaTra.AlfaDesignMenuItem();
            this.alfaDesignMenuSeparator11                  = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miQA                                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miADIFPersonImport                         = new global::BellaTra.AlfaDesignMenuItem();
            this.miQA_WriteCursorTest                       = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelp                                     = new global::BellaTra.AlfaDesignMenuItem();
            this.miContextHelp                              = new global::BellaTra.AlfaDesignMenuItem();
            this.miHelpAbout                                = new global::BellaTra.AlfaDesignMenuItem();
            this.mainToolStripContainer                     = new System.Windows.Forms.ToolStripContainer();
            this.mainPanel                                  = new System.Windows.Forms.Panel();
            this.rightPanel                                 = new System.Windows.Forms.SplitContainer();
            this.designContainer                            = new AlfaDesign.AlfaDesignWindowContainer();
            this.gridPanel                                  = new global::BellaTra.AlfaDecorPanel30();
            this.gridCaptionPanel                           = new global::BellaTra.AlfaDecorPanel30();
            this.gridCaption                                = new System.Windows.Forms.Label();
            this.splitter1                                  = new System.Windows.Forms.Splitter();
            this.designTreeContainer                        = new AlfaDesign.AlfaDesignTreeContainer();
            this.standardToolBar                            = new System.Windows.Forms.ToolStrip();
            this.tbOpenDB                                   = new global::BellaTra.AlfaDesignToolButton();
            this.tbOpenDBEx                                 = new global::BellaTra.AlfaDesignToolButton();
            this.tbCloseDB                                  = new global::BellaTra.AlfaDesignToolButton();
            this.tbReloadAssemblies                         = new global::BellaTra.AlfaDesignToolButton();
            this.tbSave                                     = new global::BellaTra.AlfaDesignToolButton();
            this.miCultures                                 = new System.Windows.Forms.ToolStripDropDownButton();
            this.btnContextHelp                             = new global::BellaTra.AlfaDesignToolButton();
            this.btnOpenTransaction                         = new System.Windows.Forms.ToolStripButton();
            this.miCreateUpdateHelpContext                  = new global::BellaTra.AlfaDesignMenuItem();
            this.miCreateHelpIndexFromWebPage               = new global::BellaTra.AlfaDesignMenuItem();
            this.designToolBar1                             = new System.Windows.Forms.ToolStrip();
            this.newToolStripButton                         = new global::BellaTra.AlfaDesignToolButton();
            this.cutToolStripButton                         = new global::BellaTra.AlfaDesignToolButton();
            this.copyToolStripButton                        = new global::BellaTra.AlfaDesignToolButton();
            this.pasteToolStripButton                       = new global::BellaTra.AlfaDesignToolButton();
            this.toolStripSeparator3                        = new global::BellaTra.AlfaDesignMenuSeparator();
            this.toolStripParserTest                        = new System.Windows.Forms.ToolStrip();
            this.tsBtnOldParser                             = new System.Windows.Forms.ToolStripButton();
            this.tsBtnNewParser                             = new System.Windows.Forms.ToolStripButton();
            this.tsBtnParserCompare                         = new System.Windows.Forms.ToolStripButton();
            this.designToolBar2                             = new System.Windows.Forms.ToolStrip();
            this.statusBar                                  = new global::BellaTra.AlfaStatusBar();
            this.sbWebserver                                = new System.Windows.Forms.ToolStripStatusLabel();
            this.miReadFAQ                                  = new global::BellaTra.AlfaDesignMenuItem();
            this.toolStripSeparator15                       = new global::BellaTra.AlfaDesignMenuSeparator();
            this.alfaDesignMenuSeparator15                  = new global::BellaTra.AlfaDesignMenuSeparator();
            this.miRedisService                             = new global::BellaTra.AlfaDesignMenuItem();

            this.mainMenu.SuspendLayout();
            this.mainToolStripContainer.ContentPanel.SuspendLayout();
            this.mainToolStripContainer.TopToolStripPanel.SuspendLayout();
            this.mainToolStripContainer.SuspendLayout();
            this.mainPanel.SuspendLayout();
            ( ( System.ComponentModel.ISupportInitialize ) ( this.rightPanel ) ).BeginInit();
            this.rightPanel.Panel1.SuspendLayout();
            this.rightPanel.Panel2.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.gridPanel.SuspendLayout();
            this.gridCaptionPanel.SuspendLayout();
            this.standardToolBar.SuspendLayout();
            this.designToolBar1.SuspendLayout();
            this.toolStripParserTest.SuspendLayout();
            this.statusBar.SuspendLayout();
            this.SuspendLayout();
            
            // 
            // imageList
            // 
            this.imageList.ColorDepth                       = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList.ImageStream                      = ( ( System.Windows.Forms.ImageListStreamer ) ( resources.GetObject("imageList.ImageStream") ) );
            this.imageList.TransparentColor                 = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName                ( 0, "Activity.gif" );
            this.imageList.Images.SetKeyName                ( 1,"ActivityMonitor.gif" );
            this.imageList.Images.SetKeyName                ( 2, "calculate.gif" );

            // 
            // ioPage
            // 
            this.ioPage.Location                            = new System.Drawing.Point(0, 0);
            this.ioPage.Name                                = "ioPage";
            this.ioPage.Size                                = new System.Drawing.Size(200, 100);
            this.ioPage.TabIndex                            = 0;

            // 
            // envImageList
            // 
            this.envImageList.ColorDepth                    = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.envImageList.ImageStream                   = ( ( System.Windows.Forms.ImageListStreamer ) ( resources.GetObject("envImageList.ImageStream") ) );
            this.envImageList.TransparentColor              = System.Drawing.Color.Transparent;
            this.envImageList.Images.SetKeyName             ( 0, "" );
            this.envImageList.Images.SetKeyName             ( 1, "" );
            this.envImageList.Images.SetKeyName             ( 2, "" );
            this.envImageList.Images.SetKeyName             ( 3, "" );
            this.envImageList.Images.SetKeyName             ( 4, "" );
            this.envImageList.Images.SetKeyName             ( 5, "" );
            
            // 
            // classTreeImageList
            // 
            this.classTreeImageList.ColorDepth              = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.classTreeImageList.ImageStream             = ( ( System.Windows.Forms.ImageListStreamer ) ( resources.GetObject("classTreeImageList.ImageStream") ) );
            this.classTreeImageList.TransparentColor        = System.Drawing.Color.Transparent;
            this.classTreeImageList.Images.SetKeyName       ( 0, "" );
            this.classTreeImageList.Images.SetKeyName       ( 1, "" );
            this.classTreeImageList.Images.SetKeyName       ( 2, "" );
            this.classTreeImageList.Images.SetKeyName       ( 3, "" );
            this.classTreeImageList.Images.SetKeyName       ( 4, "" );
            this.classTreeImageList.Images.SetKeyName       ( 5, "" );
            this.classTreeImageList.Images.SetKeyName       ( 6, "" );
            this.classTreeImageList.Images.SetKeyName       ( 7, "" );
            this.classTreeImageList.Images.SetKeyName       ( 8, "" );
            this.classTreeImageList.Images.SetKeyName       ( 9, "" );
            this.classTreeImageList.Images.SetKeyName       ( 10, "" );
            this.classTreeImageList.Images.SetKeyName       ( 11, "" );
            this.classTreeImageList.Images.SetKeyName       ( 12, "" );
            this.classTreeImageList.Images.SetKeyName       ( 13, "" );
            // 
            // notifyIcon
            //
            
            this.notifyIcon.BalloonTipClicked               += new System.EventHandler ( this.OnNotifyIcon_BalloonTipClicked );            
            this.notifyIcon.ContextMenuStrip                = this.notifyIconCntxMenu;
            this.notifyIcon.Icon                            = ( ( System.Drawing.Icon ) ( resources.GetObject("notifyIcon.Icon")  ) );
            this.notifyIcon.Text                            = "Notify Icon";
            this.notifyIcon.DoubleClick                     += new System.EventHandler ( this.OnNotifyIconDoubleClick );            

            // 
            // notifyIconCntxMenu
            //
            this.notifyIconCntxMenu.Name                    = "notifyIconCntxMenu";
            this.notifyIconCntxMenu.Size                    = new System.Drawing.Size(61, 4);
            this.notifyIconCntxMenu.Opening                 += new System.ComponentModel.CancelEventHandler ( this.OnNotifyIcon_ContextMenuOpening );
            
            
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange                    ( new System.Windows.Forms.ToolStripItem[] {
                                                                    this.miFile,
                                                                    this.miManagers,
                                                                    this.miMetaModel,
                                                                    this.globalizationToolStripMenuItem,
                                                                    this.miTest,
                                                                    this.miQA,
                                                                    this.miHelp
                                                                } );
            this.mainMenu.Location                          = new System.Drawing.Point(0, 0);
            this.mainMenu.Name                              = "mainMenu";
            this.mainMenu.Padding                           = new System.Windows.Forms.Padding(5, 2, 0, 2);
            this.mainMenu.RenderMode                        = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.mainMenu.ShowItemToolTips                  = true;
            this.mainMenu.Size                              = new System.Drawing.Size(1050, 24);
            this.mainMenu.TabIndex                          = 11;
            // 
            // miFile
            // 
            this.miFile.BriritorDevelopmentOnly              = false;
            this.miFile.BackColor                           = System.Drawing.Color.Transparent;
            this.miFile.DesignWindow                        = null;
            this.miFile.DropDownItems.AddRange              ( new System.Windows.Forms.ToolStripItem[] {
                                                                    this.miOpenDB,
                                                                    this.miOpenDbEx,
                                                                    this.miCloseDB,
                                                                    this.miSave,
                                                                    this.alfaDesignMenuItem6,
                                                                    this.fileSeparator1,
                                                                    this.miOpenXMLModelSource,
                                                                    this.miSaveXMLModelSource,
                                                                    this.fileSeparator2,
                                                                    this.miAdvancedMode
                                                                } );
            this.miFile.Name                                = "miFile";
            this.miFile.Size                                = new System.Drawing.Size(37, 20);
            this.miFile.Text                                = "File";
            this.miFile.UserTag                             = null;
            // 
            // miOpenDB
            // 
            this.miOpenDB.BriritorDevelopmentOnly            = false;
            this.miOpenDB.BackColor                         = System.Drawing.SystemColors.Control;
            this.miOpenDB.DesignWindow                      = null;
            this.miOpenDB.Image                             = ( ( System.Drawing.Image ) ( resources.GetObject("miOpenDB.Image") ) );
            this.miOpenDB.ImageTransparentColor             = System.Drawing.Color.White;
            this.miOpenDB.Name                              = "miOpenDB";
            this.miOpenDB.Size                              = new System.Drawing.Size(286, 22);
            this.miOpenDB.Text                              = "Open Database...";
            this.miOpenDB.UserTag                           = null;
            this.miOpenDB.Enabler                           += new global::BellaTra.DesignToolStripItemEnabler(this.EnOpenDB);
            this.miOpenDB.Click                             += new System.EventHandler(this.OnOpenDB);
            // 
            // miOpenDbEx
            // 
            this.miOpenDbEx.BriritorDevelopmentOnly          = true;
            this.miOpenDbEx.BackColor                       = System.Drawing.SystemColors.Control;
            this.miOpenDbEx.DesignWindow                    = null;
            this.miOpenDbEx.Image                           = ( ( System.Drawing.Image ) ( resources.GetObject("miOpenDbEx.Image") ) );
            this.miOpenDbEx.ImageTransparentColor           = System.Drawing.Color.White;
            this.miOpenDbEx.Name                            = "miOpenDbEx";
            this.miOpenDbEx.Size                            = new System.Drawing.Size(286, 22);
            this.miOpenDbEx.Text                            = "Open Database / Run Application";
            this.miOpenDbEx.UserTag                         = null;
            this.miOpenDbEx.Enabler                         += new global::BellaTra.DesignToolStripItemEnabler(this.EnStart);
            this.miOpenDbEx.Click                           += new System.EventHandler(this.OnStart);
            // 
            // miCloseDB
            // 
            this.miCloseDB.BriritorDevelopmentOnly           = false;
            this.miCloseDB.BackColor                        = System.Drawing.SystemColors.Control;
            this.miCloseDB.DesignWindow                     = null;
            this.miCloseDB.ImageTransparentColor            = System.Drawing.Color.White;
            this.miCloseDB.Name                             = "miCloseDB";
            this.miCloseDB.Size                             = new System.Drawing.Size(286, 22);
            this.miCloseDB.Text                             = "Close Database";
            this.miCloseDB.UserTag                          = null;
            this.miCloseDB.Enabler                          += new global::BellaTra.DesignToolStripItemEnabler(this.EnCloseDB);
            this.miCloseDB.Click                            += new System.EventHandler(this.OnCloseDB);
            // 
            // miSave
            // 
            this.miSave.BriritorDevelopmentOnly              = false;
            this.miSave.BackColor                           = System.Drawing.SystemColors.Control;
            this.miSave.DesignWindow                        = null;
            this.miSave.Image                               = ( ( System.Drawing.Image ) ( resources.GetObject("miSave.Image") ) );
            this.miSave.ImageTransparentColor               = System.Drawing.Color.White;
            this.miSave.Name                                = "miSave";
            this.miSave.Size                                = new System.Drawing.Size(286, 22);
            this.miSave.Text                                = "Save Changes to Database";
            this.miSave.UserTag                             = null;
            this.miSave.Enabler                             += new global::BellaTra.DesignToolStripItemEnabler(this.EnSaveChanges);
            this.miSave.Click                               += new System.EventHandler(this.OnSaveChanges);

            // 
            // alfaDesignMenuItem6
            // 
            this.alfaDesignMenuItem6.BriritorDevelopmentOnly = true;
            this.alfaDesignMenuItem6.DesignWindow           = null;
            this.alfaDesignMenuItem6.Name                   = "alfaDesignMenuItem6";
            this.alfaDesignMenuItem6.Size                   = new System.Drawing.Size(286, 22);
            this.alfaDesignMenuItem6.Text                   = "Reread from Database";
            this.alfaDesignMenuItem6.UserTag                = null;
            this.alfaDesignMenuItem6.Enabler                += new global::BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);

            // 
            // fileSeparator1
            // 
            this.fileSeparator1.BriritorDevelopmentOnly      = false;
            this.fileSeparator1.BackColor                   = System.Drawing.SystemColors.Control;
            this.fileSeparator1.ForeColor                   = System.Drawing.SystemColors.ControlDarkDark;
            this.fileSeparator1.Name                        = "fileSeparator1";
            this.fileSeparator1.Size                        = new System.Drawing.Size(283, 6);
            // 
            // miOpenXMLModelSource
            // 
            this.miOpenXMLModelSource.BriritorDevelopmentOnly  = true;
            this.miOpenXMLModelSource.BackColor               = System.Drawing.SystemColors.Control;
            this.miOpenXMLModelSource.DesignWindow            = null;
            this.miOpenXMLModelSource.Name                    = "miOpenXMLModelSource";
            this.miOpenXMLModelSource.Size                    = new System.Drawing.Size(286, 22);
            this.miOpenXMLModelSource.Text                    = "Open XML Model Source...";
            this.miOpenXMLModelSource.UserTag                 = null;
            this.miOpenXMLModelSource.Enabler                 += new global::BellaTra.DesignToolStripItemEnabler(this.EnOpenXmlSource);
            this.miOpenXMLModelSource.Click                   += new System.EventHandler(this.OnOpenXmlSource);
            // 
            // miSaveXMLModelSource
            // 
            this.miSaveXMLModelSource.BriritorDevelopmentOnly  = true;
            this.miSaveXMLModelSource.BackColor               = System.Drawing.SystemColors.Control;
            this.miSaveXMLModelSource.DesignWindow            = null;
            this.miSaveXMLModelSource.Name                    = "miSaveXMLModelSource";
            this.miSaveXMLModelSource.Size                    = new System.Drawing.Size(286, 22);
            this.miSaveXMLModelSource.Text                    = "Save XML Model Source to the Database";
            this.miSaveXMLModelSource.UserTag                 = null;
            this.miSaveXMLModelSource.Enabler                 += new global::BellaTra.DesignToolStripItemEnabler(this.EnSaveXMLSource);
            // 
            // fileSeparator2
            // 
            this.fileSeparator2.BriritorDevelopmentOnly      = true;
            this.fileSeparator2.BackColor                   = System.Drawing.SystemColors.Control;
            this.fileSeparator2.ForeColor                   = System.Drawing.SystemColors.ControlDarkDark;
            this.fileSeparator2.Name                        = "fileSeparator2";
            this.fileSeparator2.Size                        = new System.Drawing.Size(283, 6);
            // 
            // miAdvancedMode
            // 
            this.miAdvancedMode.BriritorDevelopmentOnly      = false;
            this.miAdvancedMode.BackColor                   = System.Drawing.SystemColors.Control;
            this.miAdvancedMode.DesignWindow                = null;
            this.miAdvancedMode.Name                        = "miAdvancedMode";
            this.miAdvancedMode.Size                        = new System.Drawing.Size(286, 22);
            this.miAdvancedMode.Text                        = "Activate Advanced Mode";
            this.miAdvancedMode.UserTag                     = null;
            this.miAdvancedMode.Enabler                     += new global::BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
            this.miAdvancedMode.Click                       += new System.EventHandler(this.OnActivateAdvancedMode);
            // 
            // miManagers
            // 
            this.miManagers.BriritorDevelopmentOnly          = false;
            this.miManagers.DesignWindow                    = null;
            this.miManagers.DropDownItems.AddRange          ( new System.Windows.Forms.ToolStripItem[] {
                                                                    this.miAuditManager,
                                                                    this.miSearchManager,
                                                                    this.miBackUpManager,
                                                                    this.miObjCnf,
                                                                    this.miCntxSettings,
                                                                    this.miHelpManager,
                                                                    this.miRightsManager,
                                                                    this.alfaDesignMenuItem1,
                                                                    this.toolStripSeparator1,
                                                                    this.miUserAutentication
                                                                } );
            this.miManagers.Name                            = "miManagers";
            this.miManagers.Size                            = new System.Drawing.Size(71, 20);
            this.miManagers.Text                            = "Managers";
            this.miManagers.UserTag                         = null;
            this.miManagers.Enabler                         += new global::BellaTra.DesignToolStripItemEnabler(this.EnManagerRootMenu);
            // 
            // miAuditManager
            // 
            this.miAuditManager.BriritorDevelopmentOnly      = false;
            this.miAuditManager.DesignWindow                = null;
            this.miAuditManager.Name                        = "miAuditManager";
            this.miAuditManager.Size                        = new System.Drawing.Size(236, 22);
            this.miAuditManager.Text                        = "Audit Manager...";
            this.miAuditManager.UserTag                     = null;
            this.miAuditManager.Visible                     = false;
            this.miAuditManager.Enabler                     += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedOpen);
            this.miAuditManager.Click                       += new System.EventHandler(this.OnAuditManager);
            // 
            // miSearchManager
            // 
            this.miSearchManager.BriritorDevelopmentOnly     = false;
            this.miSearchManager.DesignWindow               = null;
            this.miSearchManager.Name                       = "miSearchManager";
            this.miSearchManager.Size                       = new System.Drawing.Size(236, 22);
            this.miSearchManager.Text                       = "Search Manager...";
            this.miSearchManager.UserTag                    = null;
            this.miSearchManager.Enabler                    += new global::BellaTra.DesignToolStripItemEnabler(this.EnManagerMenu);
            this.miSearchManager.Click                      += new System.EventHandler(this.OnSearchManager);
            // 
            // miBackUpManager
            // 
            this.miBackUpManager.BriritorDevelopmentOnly     = false;
            this.miBackUpManager.DesignWindow               = null;
            this.miBackUpManager.DropDownItems.AddRange     ( new System.Windows.Forms.ToolStripItem[] {
                                                                    this.miBackup,
                                                                    this.miRestore,
                                                                    this.miRescanRelationsTable,
                                                                    this.miRescanIDocuments,
                                                                    this.miCheckDBScheme40FromXML,
                                                                    this.rescanAuditTablesToolStripMenuItem,
                                                                    this.miOpenDBLockFile,
                                                                    this.alfaDesignMenuSeparatorAn,
                                                                    this.miBackupAnonymized,
                                                                    this.miAnonymizeData,
                                                                    this.miAnonymizeUserData,
                                                                    this.alfaDesignMenuSeparator5,
                                                                    this.miActivateDBTriggers,
                                                                    this.miDeactivateDBTriggers,
                                                                    this.miCreateRelationsAudit,
                                                                    this.alfaDesignMenuSeparator9,
                                                                    this.miUpdateDBScheme,
                                                                    this.toolStripSeparator12,
                                                                    this.miDBUserRightsManager

                                                                } );
            this.miBackUpManager.Name                       = "miBackUpManager";
            this.miBackUpManager.Size                       = new System.Drawing.Size(236, 22);
            this.miBackUpManager.Text                       = "Database Manager";
            this.miBackUpManager.UserTag                    = null;
            // 
            // miBackup
            // 
            this.miBackup.BriritorDevelopmentOnly            = false;
            this.miBackup.DesignWindow                      = null;
            this.miBackup.Name                              = "miBackup";
            this.miBackup.Size                              = new System.Drawing.Size(331, 22);
            this.miBackup.Text                              = "Archive Current Database";
            this.miBackup.UserTag                           = null;
            this.miBackup.Enabler                           += new global::BellaTra.DesignToolStripItemEnabler(this.EnManagerMenu);
            this.miBackup.Click                             += new System.EventHandler(this.OnBackupDB);
            // 
            // miRestore
            // 
            this.miRestore.BriritorDevelopmentOnly           = false;
            this.miRestore.DesignWindow                     = null;
            this.miRestore.Name                             = "miRestore";
            this.miRestore.Size                             = new System.Drawing.Size(331, 22);
            this.miRestore.Text                             = "Restore Database Archive";
            this.miRestore.UserTag                          = null;
            this.miRestore.Enabler                          += new global::BellaTra.DesignToolStripItemEnabler(this.EnRestoreDB);
            this.miRestore.Click                            += new System.EventHandler(this.OnRestoreDB);
            // 
            // miRescanRelationsTable
            // 
            this.miRescanRelationsTable.BriritorDevelopmentOnly  = true;
            this.miRescanRelationsTable.DesignWindow        = null;
            this.miRescanRelationsTable.Name                = "miRescanRelationsTable";
            this.miRescanRelationsTable.Size                = new System.Drawing.Size(331, 22);
            this.miRescanRelationsTable.Text                = "Rescan Relations Table";
            this.miRescanRelationsTable.UserTag             = null;
            this.miRescanRelationsTable.Enabler             += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miRescanRelationsTable.Click               += new System.EventHandler(this.OnRescanRelationTable);
            // 
            // miRescanIDocuments
            // 
            this.miRescanIDocuments.BriritorDevelopmentOnly  = true;
            this.miRescanIDocuments.DesignWindow            = null;
            this.miRescanIDocuments.Name                    = "miRescanIDocuments";
            this.miRescanIDocuments.Size                    = new System.Drawing.Size(331, 22);
            this.miRescanIDocuments.Text                    = "Rescan Documents";
            this.miRescanIDocuments.UserTag                 = null;
            this.miRescanIDocuments.Enabler                 += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miRescanIDocuments.Click                   += new System.EventHandler(this.OnRescanIDocuments);
            // 
            // miCheckDBScheme40FromXML
            // 
            this.miCheckDBScheme40FromXML.BriritorDevelopmentOnly = true;
            this.miCheckDBScheme40FromXML.DesignWindow      = null;
            this.miCheckDBScheme40FromXML.Name              = "miCheckDBScheme40FromXML";
            this.miCheckDBScheme40FromXML.Size              = new System.Drawing.Size(331, 22);
            this.miCheckDBScheme40FromXML.Text              = "Check Database Scheme 4.0 from XML";
            this.miCheckDBScheme40FromXML.UserTag           = null;
            this.miCheckDBScheme40FromXML.Enabler           += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCheckDBScheme40FromXML.Click             += new System.EventHandler(this.OnCheckSchemeFromXml);
            // 
            // rescanAuditTablesToolStripMenuItem
            // 
            this.rescanAuditTablesToolStripMenuItem.BriritorDevelopmentOnly = true;
            this.rescanAuditTablesToolStripMenuItem.DesignWindow = null;
            this.rescanAuditTablesToolStripMenuItem.Name = "rescanAuditTablesToolStripMenuItem";
            this.rescanAuditTablesToolStripMenuItem.Size = new System.Drawing.Size(331, 22);
            this.rescanAuditTablesToolStripMenuItem.Text = "Consolidate Audit Tables";
            this.rescanAuditTablesToolStripMenuItem.UserTag = null;
            this.rescanAuditTablesToolStripMenuItem.Enabler += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.rescanAuditTablesToolStripMenuItem.Click += new System.EventHandler(this.OnConsolidateAuditTables);
            // 
            // miOpenDBLockFile
            // 
            this.miOpenDBLockFile.Name = "miOpenDBLockFile";
            this.miOpenDBLockFile.Size = new System.Drawing.Size(331, 22);
            this.miOpenDBLockFile.Text = "Open Database Log File";
            this.miOpenDBLockFile.Click += new System.EventHandler(this.OnOpenDbLogFile);

            // 
            // alfaDesignMenuSeparatorAn
            // 
            this.alfaDesignMenuSeparatorAn.BriritorDevelopmentOnly = true;
            this.alfaDesignMenuSeparatorAn.Name         = "alfaDesignMenuSeparatorAn";
            this.alfaDesignMenuSeparatorAn.Size         = new System.Drawing.Size(328, 6);
            // 
            // miBackupAnonymized
            // 
            this.miBackupAnonymized.BriritorDevelopmentOnly  = false;
            this.miBackupAnonymized.DesignWindow          = null;
            this.miBackupAnonymized.Name                  = "miBackupAnonymized";
            this.miBackupAnonymized.Size                  = new System.Drawing.Size(331, 22);
            this.miBackupAnonymized.Text                  = "Archive Current Database with Anonymized Data";
            this.miBackupAnonymized.UserTag               = null;
            this.miBackupAnonymized.Enabler               += new global::BellaTra.DesignToolStripItemEnabler(this.EnManagerMenu);
            this.miBackupAnonymized.Click                 += new System.EventHandler(this.OnBackupAnonymizedDB);
            // 
            // miAnonymizeData
            // 
            this.miAnonymizeData.BriritorDevelopmentOnly     = false;
            this.miAnonymizeData.DesignWindow             = null;
            this.miAnonymizeData.Name                     = "miAnonymizeData";
            this.miAnonymizeData.Size                     = new System.Drawing.Size(331, 22);
            this.miAnonymizeData.Text                     = "Anonymize Data...";
            this.miAnonymizeData.UserTag                  = null;
            this.miAnonymizeData.Enabler                  += new global::BellaTra.DesignToolStripItemEnabler(this.EnAnonymizeData);
            this.miAnonymizeData.Click                    += new System.EventHandler(this.OnAnonymizeData);
            // 
            // miAnonymizeUserData
            // 
            this.miAnonymizeUserData.BriritorDevelopmentOnly = false;
            this.miAnonymizeUserData.DesignWindow         = null;
            this.miAnonymizeUserData.Name                 = "miAnonymizeUserData";
            this.miAnonymizeUserData.Size                 = new System.Drawing.Size(331, 22);
            this.miAnonymizeUserData.Text                 = "Anonymize User Data...";
            this.miAnonymizeUserData.UserTag              = null;
            this.miAnonymizeUserData.Enabler              += new global::BellaTra.DesignToolStripItemEnabler(this.EnAnonymizeUserData);
            this.miAnonymizeUserData.Click                += new System.EventHandler(this.OnAnonymizeUserData);
            // 
            // alfaDesignMenuSeparator5
            // 
            this.alfaDesignMenuSeparator5.BriritorDevelopmentOnly    = true;
            this.alfaDesignMenuSeparator5.Name                      = "alfaDesignMenuSeparator5";
            this.alfaDesignMenuSeparator5.Size                      = new System.Drawing.Size(328, 6);
            // 
            // miActivateDBTriggers
            // 
            this.miActivateDBTriggers.BriritorDevelopmentOnly        = true;
            this.miActivateDBTriggers.DesignWindow                  = null;
            this.miActivateDBTriggers.Name                          = "miActivateDBTriggers";
            this.miActivateDBTriggers.Size                          = new System.Drawing.Size(331, 22);
            this.miActivateDBTriggers.Text                          = "Activate Audit";
            this.miActivateDBTriggers.UserTag                       = null;
            this.miActivateDBTriggers.Enabler                       += new global::BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
            this.miActivateDBTriggers.Click                         += new System.EventHandler(this.OnActivateAudit);
            // 
            // miDeactivateDBTriggers
            // 
            this.miDeactivateDBTriggers.BriritorDevelopmentOnly      = true;
            this.miDeactivateDBTriggers.DesignWindow                = null;
            this.miDeactivateDBTriggers.Name                        = "miDeactivateDBTriggers";
            this.miDeactivateDBTriggers.Size                        = new System.Drawing.Size(331, 22);
            this.miDeactivateDBTriggers.Text                        = "Deactivate Audit";
            this.miDeactivateDBTriggers.UserTag                     = null;
            this.miDeactivateDBTriggers.Enabler                     += new global::BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
            this.miDeactivateDBTriggers.Click                       += new System.EventHandler(this.OnDeactivateAudit);
            // 
            // miCreateRelationsAudit
            // 
            this.miCreateRelationsAudit.BriritorDevelopmentOnly      = true;
            this.miCreateRelationsAudit.DesignWindow                = null;
            this.miCreateRelationsAudit.Name                        = "miCreateRelationsAudit";
            this.miCreateRelationsAudit.Size                        = new System.Drawing.Size(331, 22);
            this.miCreateRelationsAudit.Text                        = "Create Relations Audit";
            this.miCreateRelationsAudit.UserTag                     = null;
            this.miCreateRelationsAudit.Enabler                     += new global::BellaTra.DesignToolStripItemEnabler(this.EnLocalModelSource);
            this.miCreateRelationsAudit.Click                       += new System.EventHandler(this.OnCreateRelationsAudit);
            // 
            // alfaDesignMenuSeparator9
            // 
            this.alfaDesignMenuSeparator9.BriritorDevelopmentOnly    = true;
            this.alfaDesignMenuSeparator9.Name                      = "alfaDesignMenuSeparator9";
            this.alfaDesignMenuSeparator9.Size                      = new System.Drawing.Size(328, 6);
            // 
            // miUpdateDBScheme
            // 
            this.miUpdateDBScheme.BriritorDevelopmentOnly    = true;
            this.miUpdateDBScheme.DesignWindow              = null;
            this.miUpdateDBScheme.Name                      = "miUpdateDBScheme";
            this.miUpdateDBScheme.Size                      = new System.Drawing.Size(331, 22);
            this.miUpdateDBScheme.Text                      = "Update Database Scheme";
            this.miUpdateDBScheme.UserTag                   = null;
            this.miUpdateDBScheme.Enabler                   += new global::BellaTra.DesignToolStripItemEnabler(this.EnOpenDB);
            this.miUpdateDBScheme.Click                     += new System.EventHandler(this.OnUpdateDBScheme);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name                  = "toolStripSeparator12";
            this.toolStripSeparator12.Size                  = new System.Drawing.Size(328, 6);
            // 
            // miDBUserRightsManager
            // 
            this.miDBUserRightsManager.BriritorDevelopmentOnly       = true;
            this.miDBUserRightsManager.DesignWindow                 = null;
            this.miDBUserRightsManager.Name                         = "miDBUserRightsManager";
            this.miDBUserRightsManager.Size                         = new System.Drawing.Size(331, 22);
            this.miDBUserRightsManager.Text                         = "Test Database User Rights Manager";
            this.miDBUserRightsManager.UserTag                      = null;
            this.miDBUserRightsManager.Enabler                      += new global::BellaTra.DesignToolStripItemEnabler(this.EnModelSourceOpen);
            this.miDBUserRightsManager.Click                        += new System.EventHandler(this.OnDBUserRightsManager);

            // 
            // miObjCnf
            // 
            this.miObjCnf.BriritorDevelopmentOnly            = false;
            this.miObjCnf.DesignWindow                      = null;
            this.miObjCnf.DropDownItems.AddRange            ( new System.Windows.Forms.ToolStripItem[] {
                                                                    this.miObjCnfCreate,
                                                                    this.miObjCnfRescan,
                                                                    this.miObjCnfArchive,
                                                                    this.miObjCnfRestore
                                                                } );
            this.miObjCnf.Name                              = "miObjCnf";
            this.miObjCnf.Size                              = new System.Drawing.Size(236, 22);
            this.miObjCnf.Text                              = "Object Configuration Manager";
            this.miObjCnf.UserTag                           = null;
            this.miObjCnf.Enabler                           += new global::BellaTra.DesignToolStripItemEnabler(this.EnManagerMenu);
            // 
            // miObjCnfCreate
            // 
            this.miObjCnfCreate.BriritorDevelopmentOnly      = false;
            this.miObjCnfCreate.DesignWindow                = null;
            this.miObjCnfCreate.Name                        = "miObjCnfCreate";
            this.miObjCnfCreate.Size                        = new System.Drawing.Size(123, 22);
            this.miObjCnfCreate.Text                        = "Create";
            this.miObjCnfCreate.UserTag                     = null;
            this.miObjCnfCreate.Enabler                     += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miObjCnfCreate.Click                       += new System.EventHandler(this.OnObjCnfRecreate);
            // 
            // miObjCnfRescan
            // 
            this.miObjCnfRescan.BriritorDevelopmentOnly      = false;
            this.miObjCnfRescan.DesignWindow                = null;
            this.miObjCnfRescan.Name                        = "miObjCnfRescan";
            this.miObjCnfRescan.Size                        = new System.Drawing.Size(123, 22);
            this.miObjCnfRescan.Text                        = "Rescan";
            this.miObjCnfRescan.UserTag                     = null;
            this.miObjCnfRescan.Enabler                     += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miObjCnfRescan.Click                       += new System.EventHandler(this.OnObjCnfRescan);
            // 
            // miObjCnfArchive
            // 
            this.miObjCnfArchive.BriritorDevelopmentOnly     = false;
            this.miObjCnfArchive.DesignWindow               = null;
            this.miObjCnfArchive.Name                       = "miObjCnfArchive";
            this.miObjCnfArchive.Size                       = new System.Drawing.Size(123, 22);
            this.miObjCnfArchive.Text                       = "Archive...";
            this.miObjCnfArchive.UserTag                    = null;
            this.miObjCnfArchive.Enabler                    += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miObjCnfArchive.Click                      += new System.EventHandler(this.OnObjCnfArchive);
            // 
            // miObjCnfRestore
            // 
            this.miObjCnfRestore.BriritorDevelopmentOnly     = false;
            this.miObjCnfRestore.DesignWindow               = null;
            this.miObjCnfRestore.Name                       = "miObjCnfRestore";
            this.miObjCnfRestore.Size                       = new System.Drawing.Size(123, 22);
            this.miObjCnfRestore.Text                       = "Restore...";
            this.miObjCnfRestore.UserTag                    = null;
            this.miObjCnfRestore.Enabler                    += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miObjCnfRestore.Click                      += new System.EventHandler(this.OnObjCnfRestore);
            // 
            // miCntxSettings
            // 
            this.miCntxSettings.BriritorDevelopmentOnly      = false;
            this.miCntxSettings.DesignWindow                = null;
            this.miCntxSettings.DropDownItems.AddRange      ( new System.Windows.Forms.ToolStripItem[] {
                                                                    this.miCntxSettingsCreate,
                                                                    this.miCntxSettingsRescan,
                                                                    this.miCntxSettingsArchive,
                                                                    this.miCntxSettingsRestore
                                                                } );
            this.miCntxSettings.Name                        = "miCntxSettings";
            this.miCntxSettings.Size                        = new System.Drawing.Size(236, 22);
            this.miCntxSettings.Text                        = "Context Settings Manager";
            this.miCntxSettings.UserTag                     = null;
            this.miCntxSettings.Enabler                     += new global::BellaTra.DesignToolStripItemEnabler(this.EnManagerMenu);
            // 
            // miCntxSettingsCreate
            // 
            this.miCntxSettingsCreate.BriritorDevelopmentOnly    = false;
            this.miCntxSettingsCreate.DesignWindow              = null;
            this.miCntxSettingsCreate.Name                      = "miCntxSettingsCreate";
            this.miCntxSettingsCreate.Size                      = new System.Drawing.Size(123, 22);
            this.miCntxSettingsCreate.Text                      = "Create";
            this.miCntxSettingsCreate.UserTag                   = null;
            this.miCntxSettingsCreate.Enabler                   += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCntxSettingsCreate.Click                     += new System.EventHandler(this.OnCntxSettingsRecreate);
            // 
            // miCntxSettingsRescan
            // 
            this.miCntxSettingsRescan.BriritorDevelopmentOnly    = false;
            this.miCntxSettingsRescan.DesignWindow              = null;
            this.miCntxSettingsRescan.Name                      = "miCntxSettingsRescan";
            this.miCntxSettingsRescan.Size                      = new System.Drawing.Size(123, 22);
            this.miCntxSettingsRescan.Text                      = "Rescan";
            this.miCntxSettingsRescan.UserTag                   = null;
            this.miCntxSettingsRescan.Enabler                   += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCntxSettingsRescan.Click                     += new System.EventHandler(this.OnCntxSettingsRescan);
            // 
            // miCntxSettingsArchive
            // 
            this.miCntxSettingsArchive.BriritorDevelopmentOnly   = false;
            this.miCntxSettingsArchive.DesignWindow             = null;
            this.miCntxSettingsArchive.Name                     = "miCntxSettingsArchive";
            this.miCntxSettingsArchive.Size                     = new System.Drawing.Size(123, 22);
            this.miCntxSettingsArchive.Text                     = "Archive...";
            this.miCntxSettingsArchive.UserTag                  = null;
            this.miCntxSettingsArchive.Enabler                  += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCntxSettingsArchive.Click                    += new System.EventHandler(this.OnCntxSettingsArchive);
            // 
            // miCntxSettingsRestore
            // 
            this.miCntxSettingsRestore.BriritorDevelopmentOnly   = false;
            this.miCntxSettingsRestore.DesignWindow             = null;
            this.miCntxSettingsRestore.Name                     = "miCntxSettingsRestore";
            this.miCntxSettingsRestore.Size                     = new System.Drawing.Size(123, 22);
            this.miCntxSettingsRestore.Text                     = "Restore...";
            this.miCntxSettingsRestore.UserTag                  = null;
            this.miCntxSettingsRestore.Enabler                  += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedLocalModelSource);
            this.miCntxSettingsRestore.Click                    += new System.EventHandler(this.OnCntxSettingsRestore);
            // 
            // miHelpManager
            // 
            this.miHelpManager.BriritorDevelopmentOnly       = false;
            this.miHelpManager.DesignWindow                 = null;
            this.miHelpManager.DropDownItems.AddRange       ( new System.Windows.Forms.ToolStripItem[] {
                                                                    this.miMergePropertyCommentsAndHint,
                                                                    this.miPrivateEditorHints,
                                                                    this.miPublicEditorHints,
                                                                    this.miHelpCreateXMLDocument,
                                                                    this.miHelpUpdateLinks,
                                                                    this.alfaDesignMenuItem21,
                                                                    this.miHelpUpdateFromViewModel,
                                                                    this.miHelpExportHints,
                                                                    this.miHelpImportHints,
                                                                    this.miHelpExportReportHints,
                                                                    this.miHelpImportReportHints,
                                                                    this.miHelpExportViews,
                                                                    this.miHelpImportViews,
                                                                    this.miHelpExportBFunAttrs,
                                                                    this.miHelpImportBFunAttrs,
                                                                    this.miExportClassesCaptionAndHint,
                                                                    this.miImportClassesCaptionAndHint,
                                                                    this.miHelpExportClassPropertyHints,
                                                                    this.miHelpImportClassPropertyHints,
                                                                    this.miHelpExportLocalClassPropertyHints,
                                                                    this.miHelpImportLocalClassPropertyHints,
                                                                    this.miHelpExportClassSettingsPropertyHints,
                                                                    this.miHelpImportClassSettingsPropertyHints,
                                                                    this.miHelpExportEnumHints,
                                                                    this.miHelpImportEnumHints,
                                                                    this.miExportViewBaseClasses,
                                                                    this.miImportViewBaseClasses,
                                                                    this.miHelpExportAssistants,
                                                                    this.miHelpImportAssistants,
                                                                    this.miHelpExportTooltipButtons,
                                                                    this.miHelpImportTooltipButtons,
                                                                    this.miCreateExpandHelpTable,
                                                                    this.miCreateClassTemplateDocInfo,
                                                                    this.miHelpCreateSearchIndex,
                                                                    this.miCreateUpdateHelpContext,
                                                                    this.miCreateHelpIndexFromWebPage
                                                                } );
            this.miHelpManager.Name                         = "miHelpManager";
            this.miHelpManager.Size                         = new System.Drawing.Size(236, 22);
            this.miHelpManager.Text                         = "Help Manager";
            this.miHelpManager.UserTag                      = null;
            this.miHelpManager.Enabler                      += new global::BellaTra.DesignToolStripItemEnabler(this.EnUnchangedOpen);
            // 
            // miMergePropertyCommentsAndHint
            // 
            this.miMergePropertyCommentsAndHint.BriritorDevelopmentOnly     = true;
            this.miMergePropertyCommentsAndHint.DesignWindow               = null;

            this.InitializeComponentPart2();
            this.InitializeComponentPart3();
            this.InitializeComponentPart4();
            this.InitializeComponentPart5();
            }
       }
     }
