using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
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
        /// The design manager addresses controls by path. A path that matches nothing, or any
        /// exception during the lookup, leaves the UI unchanged.
        /// </summary>
        private void designManager_CommandEnabled(Object sender, CommandEnabledEventArgs e)
        {
            try
            {
                Control comp;
                comp = e.Finder.Find<Control>(this, e.Path);
                if (comp != null)
                {
                    comp.Enabled = e.IsEnabled;
                }
            }
            catch
            {
            }
        }

        private void designManager_SetFocusOnEditor(Object sender, EventArgs e)
        {
            ActiveControl = designContainer;
        }

        private void designManager_NotifyForWarning(Object sender, NotifyForWarningEventArgs e)
        {
            // A message already present in OutMessages is passed on as null so its text is not
            // repeated.
            string newMessage = AlfaCore.AlfaRunTimeEnv.OutMessages.Contains(e.Message)
                ? null
                : e.Message;
            
            NotifyBalloonTip(e.Header, newMessage, ToolTipIcon.Warning);
            UpdateStatusBarWithText2(AlfaRunTimeEnv.ModelSource.SourceInfo.Text);
        }

        private void MiAdvancedMode_Click(object sender, EventArgs e)
        {
            // The global flag is toggled first so SetAdvancedMode and the menu text read the new
            // state. After the first click the menu reads "Leave Advanced Mode".
            AlfaCore.AlfaRunTimeEnv.AdvancedMode = !AlfaCore.AlfaRunTimeEnv.AdvancedMode;
            designManager.SetAdvancedMode();

            string text = AlfaCore.AlfaRunTimeEnv.AdvancedMode ? "Leave Advanced Mode" : "Advanced Mode";
            AlfaDesignGotoHelpFileDispatcher dispatcher = new AlfaDesignGotoHelpFileDispatcher(AlfaCore.AlfaRunTimeEnv.CONTEXTID_DEVELOPERSTUDIO);
            string helpContext = dispatcher.GetSubPageURLString(AlfaDesignGotoHelpFileDispatcher.ACTION_DEVALTSTARTPAGE);
            designManager.ShowHelpStartPage(AlfaDesignManager.ProjectHtmlFile, helpContext);

            miAdvancedMode.Text = text;
        }
    }
}
