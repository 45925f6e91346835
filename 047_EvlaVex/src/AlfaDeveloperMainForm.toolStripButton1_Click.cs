using System;
using System.Diagnostics.Contracts;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using AlfaAssemblies;
using AlfaAudits;
using AlfaBackUp;
using AlfaCodeAnalysis;
using AlfaCodeAnalysis.ColorConverter;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.Design.MM;
using AlfaCore.MM;
using AlfaDb;
using AlfaDb.Classes;
using AlfaDb.Settings;
using AlfaDesign;
using AlfaExpress;
using AlfaExtensions;
using AlfaForms;
using AlfaGui;
using ZentaTro;
using ZentaTro.AD;
using ZentaTro.ARIS;
using ZentaTro.BC;
using ZentaTro.DocumentsScanning;
using ZentaTro.Excel;
using ZentaTro.Groovy;
using ZentaTro.Interfaces;
using ZentaTro.MI_Generator;
using ZentaTro.SocialVocabulary;
using ZentaTro.Texts;
using ZentaTro.XML;
using AlfaLists;
using FenriDor;
using PrideRen;
using PrideRen.Extensions;
using AlfaProductAssemblies;
using AlfaQuery.Parser;
using AlfaQuery.Query;
using AlfaReports;
using AlfaRest;
using AlfaRest.ConnectedServices.BriritorStudio;
using AlfaRights;
using BellaTra;
using AlfaSystemControl;
using AlfaTableGenerator;
using AlfaTexts;
using AlfaUA;
using AlfaViews;
using AlfaWebPortal.Connectors.Util;
using AlfaWin.ZendeLin;
using AlfaWin.Publication;
using AlfaWin.Workflow;
using StackExchange.Redis.Extensions.Core.Configuration;

namespace EvlaVex
{
    partial class AlfaDeveloperMainForm
    {
        /// <summary>
        /// Opens an application file in a new editor. This is refused while a local performance
        /// test configuration is loaded.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (AlfaRunTimeEnv.LocalPerformanceTestConfig != null)
            {
                AlfaGui.AlfaGui.ShowInfo("Not allowed in this mode!");
                return;
            }

            this.Cursor = Cursors.WaitCursor;
            // OpenFile returns null when no editor results; only a new editor needs its events
            // wired.
            AlfaApplicationEditor newEditor = designManager.OpenFile<AlfaApplicationEditor>();
            if (newEditor != null)
            {
                // Routes close, balloon and status events to the design manager so the
                // notification area and status bar follow this editor. ObjectInfoChanged and
                // StatusChanged share one handler.
                newEditor.AfterClose += 
                    new BellaTra.AlfaDesignManager.AfterEditorClosedHandler(designManager.AfterEditorClosed);
                newEditor.BalloonTipChanged += 
                    new BellaTra.AlfaDesignManager.BalloonTipHandler(designManager.NotificationArea_BalloonTipChanged);
                newEditor.ObjectInfoChanged +=
                    new BellaTra.AlfaDesignManager.ObjectInfoChangedHandler(designManager.NotificationArea_StatusChanged);
                newEditor.StatusChanged +=
                    new BellaTra.AlfaDesignManager.StatusChangedHandler(designManager.NotificationArea_StatusChanged);
            }
            this.Cursor = Cursors.Arrow;
            // Runs whether or not an editor was opened.
            AlfaDeveloperEditorEventSession.Instance.SaveCurrentDataAndSendToBriritorStudioService();
        }

    }
}
