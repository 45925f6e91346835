using System;
using System.Diagnostics.Contracts;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using AlfaAssemblies;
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
using AlfaDesign.AEMF.EventDesigner;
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
        /// Every tray interaction runs the same steps in this order: cancel background work, stop
        /// the balloon tip timer, then bring the designer forward.
        /// </summary>
        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            designManager.CancelBackgroundThread();
            CancelTimer4BalloonTip();
            ShowDesigner();
        }

        /// <summary>
        /// Closing the balloon intentionally does nothing; only clicks bring the designer back.
        /// </summary>
        private void notifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
        }

        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            designManager.CancelBackgroundThread();
            CancelTimer4BalloonTip();
            ShowDesigner();
        }

        /// <summary>
        /// Same sequence as the other tray handlers; keep all four in step if the order changes.
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            designManager.CancelBackgroundThread();
            CancelTimer4BalloonTip();
            ShowDesigner();
        }

        private void notifyIcon_Click(object sender, EventArgs e)
        {
            designManager.CancelBackgroundThread();
            CancelTimer4BalloonTip();
            ShowDesigner();
        }
    }
}
