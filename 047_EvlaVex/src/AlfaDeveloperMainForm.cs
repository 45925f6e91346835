/*
 * The designer's main form. Its fields hold the design manager, the property grid, one tree per
 * design area, and many menu items and toolbar buttons that the other partial files wire and
 * handle. There are three constructors. The parameterless one builds the controls, sets a
 * versioned caption, hooks process-wide exception handlers and translates the form. The options
 * constructor chains to it and then sets the developer mode, the global runtime mode, the icon and
 * the tray text. The model-source constructor, used by OpenFromExpertDesktop, builds the controls
 * and forces Expand mode without translating or changing the icon. Notifications become warning,
 * error or info dialogs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.Options;
using QuanoLix;
using AlfaCore.Design;
using BellaTra;

namespace EvlaVex
{
    public partial class AlfaDeveloperMainForm : Form
    {
        /// <summary>
        /// Central coordinator: tree selections, property grid edits, menu commands and tray clicks
        /// in the other partial files are all forwarded to it.
        /// </summary>
        protected BellaTra.AlfaDesignManager designManager;
        /// <summary>
        /// Its ObjectValueChanged and MarkDirty events are passed on to designManager.ActiveEditor,
        /// but only while an item is being edited.
        /// </summary>
        protected BellaTra.AlfaPropertyGrid propertyGrid;
        /// <summary>
        /// Its selection drives designManager.CurrentMetaClass and CurrentFolder. After a database
        /// loads, it is expanded and its root node fills the recent-file menu.
        /// </summary>
        protected AlfaDesign.AlfaClassTree clsTree;
        protected AlfaDesign.AlfaAdminTree adminTree;
        protected AlfaDesign.PresentationModelTree pmTree;
        protected AlfaDesign.AlfaApplicationTree appTree;
        protected AlfaDesign.AlfaWorkflowTree wfTree;
        protected AlfaDesign.AlfaReportDesignTree reportTree;
        protected AlfaDesign.AlfaPublicationDesignTree pubTree;
        protected AlfaDesign.AlfaDesignDiagramToolTree dgrmTree;
        protected AlfaDesign.ADIF_Tree adifTree;
        protected AlfaDesign.SurveyTree qsolTree;
        protected AlfaDesign.AEMF_DesignTree eventTree;
        protected AlfaDesign.DataWorkbench_DesignTree dataWorkbenchTree;
        /// <summary>
        /// Set from the options by the options constructor and forced to Expand by the model-source
        /// constructor. The parameterless constructor leaves it at the enum default.
        /// </summary>
        protected AlfaCore.Design.DeveloperMode devMode;
        /// <summary>
        /// Assigned only by the options constructor and null with the other two. InitVoc resolves
        /// IAlfaBasicMenusVoc from it, so menu texts need that constructor.
        /// </summary>
        protected System.IServiceProvider serviceProvider;
        protected System.Windows.Forms.PictureBox splashScreen;
        /// <summary>
        /// Created by InitDesignHelpManager. OpenDB calls BreakReceiverThreads on it first, so it
        /// must exist before any database is opened.
        /// </summary>
        protected AlfaCore.AlfaDesignHelpManager designHelpManager;
        private AlfaCore.AlfaMMChangesTracker mmChangesTracker;
        /// <summary>
        /// Its REST start, stop and state events are subscribed in InitEvents.
        /// </summary>
        private AlfaDesign.AlfaWebAppManager webAppManager;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imageList;
        private BellaTra.AlfaStatusBar statusBar;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.SplitContainer rightPanel;
        private System.Windows.Forms.Splitter splitter1;
        private AlfaDesign.AlfaDesignTreeContainer designTreeContainer;
        private System.Windows.Forms.TabPage ioPage;
        private System.Windows.Forms.ToolStrip standardToolBar;
        private System.Windows.Forms.MenuStrip mainMenu;
        private BellaTra.AlfaDesignToolButton tbOpenDB;
        private BellaTra.AlfaDesignToolButton tbCloseDB;
        private BellaTra.AlfaDesignMenuItem miFile;
        private BellaTra.AlfaDesignToolButton tbReloadAssemblies;
        private BellaTra.AlfaDesignToolButton tbSave;
        private BellaTra.AlfaDesignToolButton tbOpenDBEx;
        /// <summary>
        /// The Enabled state of this item and the other database items below is recomputed by
        /// SetDBVisibility from the XML configuration, and only when a design application is set.
        /// </summary>
        private BellaTra.AlfaDesignMenuItem miOpenDB;
        private BellaTra.AlfaDesignMenuItem miCloseDB;
        private BellaTra.AlfaDesignMenuItem miOpenDbEx;
        private BellaTra.AlfaDesignMenuItem miSave;
        private BellaTra.AlfaDesignToolButton btnContextHelp;
        private BellaTra.AlfaDesignMenuSeparator fileSeparator1;
        private BellaTra.AlfaDesignMenuItem miOpenXMLModelSource;
        private BellaTra.AlfaDesignMenuItem miSaveXMLModelSource;
        private System.Windows.Forms.ToolStrip designToolBar1;
        private System.Windows.Forms.ImageList envImageList;
        /// <summary>
        /// Handed to clsTree through the InitClassImageList event and reused as the recent-file
        /// menu's image list after a database loads.
        /// </summary>
        private System.Windows.Forms.ImageList classTreeImageList;
        /// <summary>
        /// Becomes the form's ActiveControl whenever the design manager raises SetFocusOnEditor.
        /// </summary>
        private AlfaDesign.AlfaDesignWindowContainer designContainer;
        private BellaTra.AlfaDecorPanel30 gridPanel;
        private BellaTra.AlfaDecorPanel30 gridCaptionPanel;
        private System.Windows.Forms.Label gridCaption;
        private BellaTra.AlfaDesignToolButton newToolStripButton;
        private BellaTra.AlfaDesignToolButton cutToolStripButton;
        private BellaTra.AlfaDesignToolButton copyToolStripButton;
        private BellaTra.AlfaDesignToolButton pasteToolStripButton;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStrip designToolBar2;
        private BellaTra.AlfaDesignMenuItem miManagers;
        private BellaTra.AlfaDesignMenuItem miAuditManager;
        private BellaTra.AlfaDesignMenuItem miSearchManager;
        private BellaTra.AlfaDesignMenuItem miBackUpManager;
        private BellaTra.AlfaDesignMenuItem miBackup;
        private BellaTra.AlfaDesignMenuItem miBackupAnonymized;
        private BellaTra.AlfaDesignMenuItem miRestore;
        private BellaTra.AlfaDesignMenuItem miRescanRelationsTable;
        private BellaTra.AlfaDesignMenuItem miRescanIDocuments;
        private BellaTra.AlfaDesignMenuItem miCheckDBScheme40FromXML;
        private BellaTra.AlfaDesignMenuItem miObjCnf;
        private BellaTra.AlfaDesignMenuItem miObjCnfCreate;
        private BellaTra.AlfaDesignMenuItem miObjCnfRescan;
        private BellaTra.AlfaDesignMenuItem miObjCnfArchive;
        private BellaTra.AlfaDesignMenuItem miObjCnfRestore;
        private BellaTra.AlfaDesignMenuItem miCntxSettings;
        private BellaTra.AlfaDesignMenuItem miCntxSettingsCreate;
        private BellaTra.AlfaDesignMenuItem miCntxSettingsRescan;
        private BellaTra.AlfaDesignMenuItem miCntxSettingsArchive;
        private BellaTra.AlfaDesignMenuItem miCntxSettingsRestore;
        private BellaTra.AlfaDesignMenuItem miHelpManager;
        private BellaTra.AlfaDesignMenuItem miHelpCreateXMLDocument;
        private BellaTra.AlfaDesignMenuItem miMergePropertyCommentsAndHint;
        private BellaTra.AlfaDesignMenuItem miPrivateEditorHints;
        private BellaTra.AlfaDesignMenuItem miPrivateEditorHintsExport;
        private BellaTra.AlfaDesignMenuItem miPrivateEditorHintsClear;
        private BellaTra.AlfaDesignMenuItem miPublicEditorHints;
        private BellaTra.AlfaDesignMenuItem miPublicEditorHintsExport;
        private BellaTra.AlfaDesignMenuItem miPublicEditorHintsClear;
        private BellaTra.AlfaDesignMenuItem miMergePropertyCommentsAndHintPrivate;
        private BellaTra.AlfaDesignMenuItem miMergePropertyCommentsAndHintProtected;
        private BellaTra.AlfaDesignMenuItem miMergePropertyCommentsAndHintPublic;
        private BellaTra.AlfaDesignMenuItem miHelpUpdateLinks;
        private BellaTra.AlfaDesignMenuItem miHelpUpdateFromViewModel;
        private BellaTra.AlfaDesignMenuItem miHelpExportHints;
        private BellaTra.AlfaDesignMenuItem miHelpImportHints;
        private BellaTra.AlfaDesignMenuItem miHelpExportReportHints;
        private BellaTra.AlfaDesignMenuItem miHelpImportReportHints;
        private BellaTra.AlfaDesignMenuItem miHelpExportBFunAttrs;
        private BellaTra.AlfaDesignMenuItem miHelpImportBFunAttrs;
        private BellaTra.AlfaDesignMenuItem miHelpCreateSearchIndex;
        private BellaTra.AlfaDesignMenuItem miReadFAQ;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator15;
        private BellaTra.AlfaDesignMenuItem miCreateExpandHelpTable;
        private BellaTra.AlfaDesignMenuItem miCreateClassTemplateDocInfo;
        private BellaTra.AlfaDesignMenuItem miHelpExportViews;
        private BellaTra.AlfaDesignMenuItem miHelpExportAssistants;
        private BellaTra.AlfaDesignMenuItem miHelpImportAssistants;
        private BellaTra.AlfaDesignMenuItem miHelpExportTooltipButtons;
        private BellaTra.AlfaDesignMenuItem miHelpImportTooltipButtons;
        private BellaTra.AlfaDesignMenuItem miHelpImportViews;
        private BellaTra.AlfaDesignMenuItem miMetaModel;
        private BellaTra.AlfaDesignMenuItem miModelReport;
        private BellaTra.AlfaDesignMenuItem miClassModelReport;
        private BellaTra.AlfaDesignMenuItem miMergeDesignChanges;
        private BellaTra.AlfaDesignMenuItem miCompareMetaModels;
        private BellaTra.AlfaDesignMenuItem miSaveFullMetaModel;
        private BellaTra.AlfaDesignMenuItem miUpdateMetaModel;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator6;
        private BellaTra.AlfaDesignMenuItem miSaveConfiguration;
        private BellaTra.AlfaDesignMenuItem miMergeConfiguration;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator7;
        /// <summary>
        /// Like the open and save items, its Enabled state comes from SetDBVisibility.
        /// </summary>
        private BellaTra.AlfaDesignMenuItem miReadConfiguration;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator8;
        private BellaTra.AlfaDesignMenuItem miClearMetaModel;
        private BellaTra.AlfaDesignMenuItem miClearInstances;
        private BellaTra.AlfaDesignMenuItem globalizationToolStripMenuItem;
        private BellaTra.AlfaDesignMenuItem miEditTranslation;
        private BellaTra.AlfaDesignMenuItem miScanForTranslation;
        private BellaTra.AlfaDesignMenuItem miScanForRuntimeTranslation;
        private BellaTra.AlfaDesignMenuItem miExportTranslationTable;
        private BellaTra.AlfaDesignMenuItem miImportTranslationTable;
        private BellaTra.AlfaDesignMenuItem miExportDesignTemplate;
        private BellaTra.AlfaDesignMenuItem miImportDesignTemplate;
        private BellaTra.AlfaDesignMenuItem miShowCurrentCulture;
        private BellaTra.AlfaDesignMenuItem miChangeDataCulture;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator4;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator4a;
        private BellaTra.AlfaDesignMenuItem miTest;
        private BellaTra.AlfaDesignMenuItem miTestBriritorQuery;
        private BellaTra.AlfaDesignMenuItem miTestNativeQuery;
        private BellaTra.AlfaDesignMenuItem miExecuteScript;
        private BellaTra.AlfaDesignMenuItem miColorConverter;
        private BellaTra.AlfaDesignMenuItem miServerTest;
        private BellaTra.AlfaDesignMenuItem miServerTestWebServices;
        private BellaTra.AlfaDesignMenuItem miServerTestRemoteAdministration;
        private BellaTra.AlfaDesignMenuItem miImportExport;
        private BellaTra.AlfaDesignMenuItem miAlfaconfigCulture;
        private BellaTra.AlfaDesignMenuItem mialfainstandxmlconfigCulture;
        /// <summary>
        /// SetDBVisibility enables or disables this item and the Aris import and integration items
        /// from the same XML configuration.
        /// </summary>
        private BellaTra.AlfaDesignMenuItem miBindClasses;
        private BellaTra.AlfaDesignMenuItem miArisImport;
        private BellaTra.AlfaDesignMenuItem miGoogleCloduToken;
        /// <summary>
        /// All three data-set generation items take their Enabled state from the same
        /// GenerateDataSetObjectsVisibility call.
        /// </summary>
        private BellaTra.AlfaDesignMenuItem miGenerateDataSetObjects;
        private BellaTra.AlfaDesignMenuItem miGenerateDataSetObjectFunctions;
        private BellaTra.AlfaDesignMenuItem miGenerateDataSetObjectViews;
        private BellaTra.AlfaDesignMenuItem miMigrateIndicatorTypeRanges;
        private BellaTra.AlfaDesignMenuItem miTeamsIntegration;
        private BellaTra.AlfaDesignMenuItem miTeamsMeInfo;
        private BellaTra.AlfaDesignMenuItem miMigrateAcceleratorGroupsToMaster;
        private BellaTra.AlfaDesignMenuItem miParseTmx;
        private BellaTra.AlfaDesignMenuItem miTestVocs;
        private BellaTra.AlfaDesignMenuItem miSetCurrentUser;
        private BellaTra.AlfaDesignMenuItem miThirdPartyProducts;
        private BellaTra.AlfaDesignMenuItem miImageBase64;
        private BellaTra.AlfaDesignMenuItem miXSLTransformer;
        private BellaTra.AlfaDesignMenuItem miWSDLReader;
        private BellaTra.AlfaDesignMenuItem miTestDialog;
        private BellaTra.AlfaDesignMenuItem miShiftObjectsDate;
        private BellaTra.AlfaDesignMenuItem miTestViewAnalyzer;
        private BellaTra.AlfaDesignMenuItem miHelp;
        private BellaTra.AlfaDesignMenuItem miHelpAbout;
        private BellaTra.AlfaDesignMenuItem miContextHelp;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private BellaTra.AlfaDesignMenuItem ArchiveVocs;
        private BellaTra.AlfaDesignMenuItem RestoreVocs;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator1;
        private BellaTra.AlfaDesignMenuItem readUAT;
        private BellaTra.AlfaDesignMenuItem mergeUAT;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator2;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem3;
        private BellaTra.AlfaDesignMenuItem miCreateMMStandardUpdateFile;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator3;
        private BellaTra.AlfaDesignMenuItem checkMMDBConsistencyMI;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private BellaTra.AlfaDesignMenuItem checkAllQueriesToolStripMenuItem;
        private BellaTra.AlfaDesignMenuItem miRightsManager;
        private BellaTra.AlfaDesignMenuItem miInitRightsManager;
        private BellaTra.AlfaDesignMenuItem miHelpExportClassPropertyHints;
        private BellaTra.AlfaDesignMenuItem miHelpImportClassPropertyHints;
        private BellaTra.AlfaDesignMenuItem miHelpExportEnumHints;
        private BellaTra.AlfaDesignMenuItem miHelpImportEnumHints;
        private BellaTra.AlfaDesignMenuItem miHelpExportLocalClassPropertyHints;
        private BellaTra.AlfaDesignMenuItem miHelpImportLocalClassPropertyHints;
        private BellaTra.AlfaDesignMenuItem miHelpExportClassSettingsPropertyHints;
        private BellaTra.AlfaDesignMenuItem miHelpImportClassSettingsPropertyHints;
        private System.Windows.Forms.ToolStripMenuItem miOpenDBLockFile;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private BellaTra.AlfaDesignMenuItem miCreateConfigurationForPerformanceTests;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem8;
        private BellaTra.AlfaDesignMenuItem miActivateDBTriggers;
        private BellaTra.AlfaDesignMenuItem miDeactivateDBTriggers;
        private BellaTra.AlfaDesignMenuItem miCreateRelationsAudit;
        private BellaTra.AlfaDesignMenuItem miMetaModelAnalysis;
        private BellaTra.AlfaDesignMenuItem miClassRelationsInfoReport;
        private BellaTra.AlfaDesignMenuItem miModelIntegrityReport;
        private BellaTra.AlfaDesignMenuItem miTableNameCheck;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem7;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem10;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem10a;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem10tr;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem10b;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItemValidatePropertiesFile;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator5;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparatorAn;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem12;
        private BellaTra.AlfaDesignMenuItem miCreateMMConfigUpdateFile;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem13;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator6;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator7;
        private BellaTra.AlfaDesignMenuItem miUpdateManager;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private BellaTra.AlfaDesignMenuItem GetOperatingSystemInfo;
        private BellaTra.AlfaDesignMenuItem miCreateBenchmarkTable;
        private BellaTra.AlfaDesignMenuItem rescanAuditTablesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem miTempMigrationScripts;
        private BellaTra.AlfaDesignMenuItem diagramLayouterManager;
        /// <summary>
        /// Made visible after the scan for translatable strings runs, so it appears only once that
        /// scan has happened in the session.
        /// </summary>
        private BellaTra.AlfaDesignMenuItem miMigrateButtonHints;
        private BellaTra.AlfaDesignMenuItem miExportViewBaseClasses;
        private BellaTra.AlfaDesignMenuItem miImportViewBaseClasses;
        private BellaTra.AlfaDesignMenuItem miExportClassesCaptionAndHint;
        private BellaTra.AlfaDesignMenuItem miImportClassesCaptionAndHint;
        private System.Windows.Forms.ToolStripButton btnOpenTransaction;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem5;
        private BellaTra.AlfaDesignMenuSeparator fileSeparator2;
        /// <summary>
        /// Its text flips between "Advanced Mode" and "Leave Advanced Mode" each time it is
        /// clicked, following the global AdvancedMode flag.
        /// </summary>
        private BellaTra.AlfaDesignMenuItem miAdvancedMode;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem6;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator4;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparatorMarkOriginals;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator10a;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparatorUF;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator10;
        private BellaTra.AlfaDesignMenuItem miInitTranslatableValues;
        private BellaTra.AlfaDesignMenuItem miClearTranslatableValues;
        private BellaTra.AlfaDesignMenuItem miSetMultiSearchFlagOnAllCheckListBoxes;
        private BellaTra.AlfaDesignMenuItem miQA;
        private BellaTra.AlfaDesignMenuItem miADIFPersonImport;
        private BellaTra.AlfaDesignMenuItem miQA_WriteCursorTest;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator8;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator9;
        private BellaTra.AlfaDesignMenuItem miUpdateDBScheme;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator10;
        private BellaTra.AlfaDesignMenuItem miSetExclusiveLock;
        private BellaTra.AlfaDesignMenuItem miReleaseExclusiveLock;
        /// <summary>
        /// Tray icon whose text comes from caption, cut to at most 60 characters. Clicking,
        /// double-clicking or clicking its balloon brings the designer back.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip notifyIconCntxMenu;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator11;
        private BellaTra.AlfaDesignMenuItem miPublicateMMInfo;
        private BellaTra.AlfaDesignMenuItem miArisIntegration;
        private BellaTra.AlfaDesignMenuItem miTestRestService;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private BellaTra.AlfaDesignMenuItem miUserAutentication;
        private BellaTra.AlfaDesignMenuItem miGenerateUserHash;
        /// <summary>
        /// Unlike most items here, this one and the monitoring items below are plain
        /// ToolStripMenuItem instances, not AlfaDesignMenuItem.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem miHttpClient;
        private System.Windows.Forms.ToolStripSeparator sepMonitoringEvent;
        private System.Windows.Forms.ToolStripMenuItem miStartMonitoringEvent;
        private System.Windows.Forms.ToolStripMenuItem miStopMonitoringEvent;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem1;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator13;
        private BellaTra.AlfaDesignMenuItem miSetClassCapability;
        private BellaTra.AlfaDesignMenuItem miRereadMM;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem11;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem14;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem15;
        private BellaTra.AlfaDesignMenuItem alfaupdatewfxmlconfigtexts;
        private BellaTra.AlfaDesignMenuItem alfaupdatereportxmlconfigtexts;
        private BellaTra.AlfaDesignMenuItem alfaupdatepublicationxmlconfigtexts;
        private System.Windows.Forms.ToolStripStatusLabel sbWebserver;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator12;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem16;
        private BellaTra.AlfaDesignMenuItem miUpdateConfigFromMaster;
        private BellaTra.AlfaDesignMenuItem miUpdateStandardFromMasterDb;
        private BellaTra.AlfaDesignMenuItem miUpdateStandardFromMasterRepo;
        private BellaTra.AlfaDesignMenuItem miCreateExtensionUpdateFile;
        private BellaTra.AlfaDesignMenuItem miSetCurWorkspace;
        private BellaTra.AlfaDesignMenuItem miClearAllWorkspaces;
        private BellaTra.AlfaDesignMenuItem miAddCurWorkspace;
        /// <summary>
        /// Hidden by the parameterless constructor. Its drop-down is rebuilt from the local culture
        /// set by miCultures_ReinitCulturesMenu.
        /// </summary>
        private System.Windows.Forms.ToolStripDropDownButton miCultures;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem18;
        private BellaTra.AlfaDesignMenuItem miTestLicense;
        private BellaTra.AlfaDesignMenuItem miProductComments;
        private BellaTra.AlfaDesignMenuItem miImageFromBase64;
        private BellaTra.AlfaDesignMenuItem miImageToBase64;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem19;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItemMarkOriginals;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItemMarkOriginalsGenerateDummyVocs;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItemMarkOriginalsClearDummyVocs;
        private BellaTra.AlfaDesignMenuItem miUploadFilesToBucket;
        private BellaTra.AlfaDesignMenuItem miOPenConfigHistory;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private BellaTra.AlfaDesignMenuSeparator toolStripSeparator14;
        private BellaTra.AlfaDesignMenuItem getUniqueDBSystemIdentifierToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private BellaTra.AlfaDesignMenuItem miDBUserRightsManager;
        private BellaTra.AlfaDesignMenuItem miSetCurrentTag;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem20;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem21;
        private BellaTra.AlfaDesignMenuItem miAnonymizeData;
        private BellaTra.AlfaDesignMenuItem miAnonymizeUserData;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem22;
        private BellaTra.AlfaDesignMenuItem miSaveFullMetaModelInMultipleFiles;
        private BellaTra.AlfaDesignMenuItem miReadFullMetaModelFromMultipleFiles;
        private BellaTra.AlfaDesignMenuItem removeAutoTransFromVocs;
        private BellaTra.AlfaDesignMenuItem removeInstAutoTrans;
        private System.Windows.Forms.ToolStripContainer mainToolStripContainer;
        private System.Windows.Forms.ToolStrip toolStripParserTest;
        private System.Windows.Forms.ToolStripButton tsBtnOldParser;
        private System.Windows.Forms.ToolStripButton tsBtnNewParser;
        private System.Windows.Forms.ToolStripButton tsBtnParserCompare;
        private BellaTra.AlfaDesignMenuItem miSetConfigName;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator13;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator14;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem2;
        private BellaTra.AlfaDesignMenuItem alfaDesignMenuItem9;
        private BellaTra.AlfaDesignMenuSeparator alfaDesignMenuSeparator15;
        private BellaTra.AlfaDesignMenuItem miRedisService;
        private BellaTra.AlfaDesignMenuItem miCreateUpdateHelpContext;
        private BellaTra.AlfaDesignMenuItem miCreateHelpIndexFromWebPage;
        /// <summary>
        /// Starts empty and is set by every constructor to the versioned title. In Expand mode the
        /// options constructor replaces it with a title that has no version. The tray tooltip is
        /// built from it.
        /// </summary>
        private string caption = "";
        private string password = "";
        /// <summary>
        /// A new print document is created with each form instance.
        /// </summary>
        protected System.Drawing.Printing.PrintDocument printDoc = new System.Drawing.Printing.PrintDocument();

        /// <summary>
        /// Every other step here assumes the controls already exist, so InitializeComponent runs
        /// first.
        /// </summary>
        public AlfaDeveloperMainForm()
        {
            InitializeComponent();
            // Reads the executing assembly's ProductVersion, so a product version of 5.1.0 gives
            // the caption "Briritor Developer Studio Version 5.1.0".
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            caption = "Briritor Developer Studio Version " + version;
            // Both events are process-wide. Every constructed form adds one more subscription, and
            // the application keeps a reference to that form instance.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // The form and the main menu are translated in separate calls; the menu strip's items
            // are passed on their own.
            FormsTr.TranslateControl(this);
            FormsTr.TranslateControl(mainMenu);
            // The culture drop-down starts hidden whatever its designer setting.
            miCultures.Visible = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so controls, caption, exception hooks and
        /// translation are all in place before the options are applied.
        /// </summary>
        public AlfaDeveloperMainForm(IOptions<AlfaDeveloperMainFormOptions> options, IServiceProvider serviceProvider) : this()
        {
            AlfaDeveloperMainFormOptions formOptions = options.Value;
            devMode = formOptions.Mode;
            this.serviceProvider = serviceProvider;
            // These assignments change global runtime state, so they affect the whole process, not
            // just this form.
            AlfaCore.AlfaRunTimeEnv.AlfaMode = AlfaCore.AlfaMode.Designer;
            // Debug mode is on only for the Developer mode; Expand and any other mode turn it off.
            AlfaCore.AlfaRunTimeEnv.DebugMode = devMode == DeveloperMode.Developer;
            // Expand mode swaps the window icon for the embedded expand icon and replaces the
            // whole caption, which drops the version. Every other mode gets the designer icon and
            // keeps the versioned caption.
            if (devMode == DeveloperMode.Expand)
            {
                Icon expandIcon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvlaVex.PI_expand.ico"));
                base.Icon = expandIcon;
                caption = "Briritor Expand";
            }
            else
            {
                Icon designerIcon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvlaVex.PI_designer.ico"));
                base.Icon = designerIcon;
            }
            // A caption longer than 60 characters keeps only its first 60; a caption of exactly 60
            // or fewer is used as it is.
            notifyIcon.Text = caption.Length > 60 ? caption.Substring(0, 60) : caption;
        }

        /// <summary>
        /// Warning and Error each get their own dialog and return at once. Any other AppError value
        /// falls through to an info dialog.
        /// </summary>
        private void OnShowDesignNotification(ErrorState notification)
        {
            AppError error = notification.Error;
            if (error == AppError.Warning)
            {
                BellaTra.AlfaGui.ShowWarning(notification.Message);
                return;
            }
            if (error == AppError.Error)
            {
                BellaTra.AlfaGui.ShowError(notification.Message);
                return;
            }
            BellaTra.AlfaGui.ShowInfo(notification.Message);
        }

        /// <summary>
        /// Shows a model-source-based form as a modal dialog centred on the screen over aParent,
        /// and disposes it once the dialog closes.
        /// </summary>
        public static void OpenFromExpertDesktop(Control aParent, AlfaCore.AlfaModelSource aMS)
        {
            AlfaDeveloperMainForm form = new AlfaDeveloperMainForm(aMS)
            {
                WindowState = FormWindowState.Normal,
                StartPosition = FormStartPosition.CenterScreen
            };
            form.ShowDialog(aParent);
            form.Dispose();
        }

        /// <summary>
        /// Does not chain to the parameterless constructor. It still builds the controls, sets the
        /// caption and hooks the exception handlers, but it skips translation and does not hide
        /// miCultures. It also sets neither the runtime mode, the icon nor the tray text. devMode
        /// is always Expand here.
        /// </summary>
        public AlfaDeveloperMainForm(AlfaCore.AlfaModelSource aMS)
        {
            InitializeComponent();
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            caption = "Briritor Developer Studio Version " + version;
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            devMode = DeveloperMode.Expand;
        }

        /// <summary>
        /// Reads the runtime-wide ModelSource on each access, so every form instance sees the same
        /// model source and any later replacement of it.
        /// </summary>
        public AlfaCore.AlfaModelSource MS
        {
            get
            {
                return AlfaCore.AlfaRunTimeEnv.ModelSource;
            }
        }
    }
}
