using System;
using System.Diagnostics.Contracts;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaDesign;
using ZentaTro;
using FenriDor;
using PrideRen;
using AlfaRest;
using BellaTra;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis.Extensions.Core.Configuration;

namespace EvlaVex
{
    partial class AlfaDeveloperMainForm
    {
        private void InitVoc()
        {
            var voc = serviceProvider.GetRequiredService<IAlfaBasicMenusVoc>();
            miFile.Text = voc.FileVoc;
            fileSeparator1.Text = voc.HistorySeparator;
            miAdvancedMode.Text = voc.AdvancedMode;
            miOpenDB.Text = voc.OpenDB;
            miOpenDbEx.Text = voc.OpenDBs;
            miCloseDB.Text = voc.CloseDB;
            miSave.Text = voc.Save;
            miHelp.Text = voc.Help;
            miContextHelp.Text = voc.ContextHelp;
            miHelpAbout.Text = voc.About;
#if (ALFA_SERVICE)
            sbWebserver.Text = string.Format(LocalDev.Localization.UI.Captions.LocalServer_Status_Format, "-");
#endif
        }

        private void InitEvents()
        {
            designManager.CommandEnabled += designManager_CommandEnabled;
            toolStripButton1.Click += DesignManager_OpenFileHandler;
            btnOpenTransaction.Click += DesignManager_OpenTransactionHandler;
            btnCustomActions.Click += DesignManager_OpenCustomButtonsHandler;
            btnCustomActions.DropDown = toolStripSettingsMenu;
            btnCustomActions.Visible = false;

            tsBtnLibs.Click += DesignManager_OpenEditor_UseOnlyProductAssForBuildHandler;
            tsBtnLibs.Visible = false;

            propertyGrid.ObjectValueChanged += propertyGrid_ObjectValueChanged;
            propertyGrid.ShowException += new EventHandler(propertyGrid_ShowException);
            propertyGrid.MarkDirty += propertyGrid_MarkDirty;
            propertyGrid.CheckByteSizeOfProperties += propertyGrid_CheckByteSizeOfProperties;
            clsTree.AfterClassSelect += clsTree_AfterSelect;
            clsTree.AfterClassNodeMoved += clsTree_AfterClassNodeMoved;
            clsTree.BeforeClassSelect += clsTree_BeforeClassSelect;
            clsTree.SetClassIcon += clsTree_SetClassIcon;
            pmTree.SetPMIcon += clsTree_SetClassIcon;
            clsTree.InitClassImageList += clsTree_InitClassImageList;
            clsTree.DragDrop += clsTree_DragDrop;
            clsTree.ModelDBScheme = AlfaRunTimeEnv.CustomDBScheme;
            clsTree.ContextMenuOpening += clsTree_ContextMenuOpening;
            clsTree.InitClassToolTip += clsTree_InitClassToolTip;
            notifyIcon.MouseDoubleClick += notifyIcon_MouseDoubleClick;
            notifyIcon.BalloonTipClicked += notifyIcon_BalloonTipClicked;
            notifyIcon.BalloonTipClosed += notifyIcon_BalloonTipClosed;
            designManager.SetFocusOnEditor += designManager_SetFocusOnEditor;
            designManager.NotifyForWarning += designManager_NotifyForWarning;
            webAppManager.OnRestStart += webAppManager_OnRestStart;
            webAppManager.OnRestStop += webAppManager_OnRestStop;
            webAppManager.OnRestState += webAppManager_OnRestState;
            clsTree.SelectNextNodeOnHide = true;
            clsTree.CreateDefaultFilters();
            txtClassSearch.TextChanged += txtClassSearch_TextChanged;
            miAdvancedMode.Click += MiAdvancedMode_Click;
        }

        private void InitDesignHelpManager()
        {
            designHelpManager = new AlfaDesignHelpManager(null);
            if (designManager.SourceEditor != null)
            {
                designHelpManager.BrowserForm = designManager.SourceEditor.BrowserForm;
            }
            if (AlfaCore.AlfaRunTimeEnv.AppDataCacheForGeneration != null && AlfaCore.AlfaRunTimeEnv.AppDataCacheForGeneration.AppInfo != null)
            {
                AlfaCore.AlfaRunTimeEnv.ModelSource.DesignApplication = AlfaCore.AlfaRunTimeEnv.AppDataCacheForGeneration.AppInfo.MasterApplication;
            }
            else
            {
                AlfaCore.AlfaRunTimeEnv.ModelSource.DesignApplication = null;
            }
        }

        public void SetDBVisibility()
        {
            if (AlfaRunTimeEnv.ModelSource.DesignApplication != null)
            {
                string configCodeXml = XmlManager.AlfaAppCodeXMLFilePath;
                string fileSetup = XmlManager.AlfaSetupXMLFilePath;
                string appName = AlfaRunTimeEnv.ModelSource.DesignApplication.Name;
                miOpenDB.Enabled = XmlManager.OpenDBVisibility(configCodeXml, "", appName);
                miOpenDbEx.Enabled = XmlManager.OpenDBExVisibility(configCodeXml, "", appName);
                miCloseDB.Enabled = XmlManager.CloseDBVisibility(configCodeXml, "", appName);

                miSave.Enabled = XmlManager.SaveDBVisibility(configCodeXml, fileSetup, "", appName);

                miReadConfiguration.Enabled = XmlManager.ReadDBVisibility(configCodeXml, "", appName);
                miBindClasses.Enabled = XmlManager.BindClassesVisibility(configCodeXml, "", appName);
                miArisImport.Enabled = XmlManager.ArisImportVisibility(configCodeXml, "", appName);
                miArisIntegration.Enabled = XmlManager.ArisIntegrationVisibility(configCodeXml, "", appName);
                miGenerateDataSetObjects.Enabled = XmlManager.GenerateDataSetObjectsVisibility(configCodeXml, "", appName);
                miGenerateDataSetObjectFunctions.Enabled = XmlManager.GenerateDataSetObjectsVisibility(configCodeXml, "", appName);
                miGenerateDataSetObjectViews.Enabled = XmlManager.GenerateDataSetObjectsVisibility(configCodeXml, "", appName);
                miHelpExportHints.Enabled = XmlManager.VoHintsVisibility(configCodeXml, "", appName);
                miHelpImportHints.Enabled = XmlManager.VoHintsVisibility(configCodeXml, "", appName);
                miMergePropertyCommentsAndHint.Enabled = XmlManager.VoHintsVisibility(configCodeXml, "", appName);
                miMigrateIndicatorTypeRanges.Enabled = XmlManager.MigrateIndicatorTypeRangesVisibility(configCodeXml, "", appName);
            }
        }

        private void InitContextHelp()
        {
            ContextHelpManager.HelpFileUrl = XmlManager.ContextHelpPath;
        }
    }
}
