/*
 * Reacts to design manager events. Command enable requests are applied to the control found by
 * path, focus requests move to the design container, and warnings become a tray balloon plus a
 * status-bar refresh. The advanced-mode menu item toggles the global flag and reopens the help
 * start page.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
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
using StackExchange.Redis.Extensions.Core.Configuration;

namespace EvlaVex
{
    partial class AlfaDeveloperMainForm
    {
        private void designManager_CommandEnabled(Object sender, CommandEnabledEventArgs e)
        {
            try
            {
                Control comp;
                // The finder looks the path up on this form. A null result changes nothing, and
                // any exception from the lookup or the assignment is swallowed so the event source
                // never sees it.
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
            // A message that is already in OutMessages is passed on as null, so the balloon keeps
            // its header but does not repeat that text.
            string newMessage = AlfaCore.AlfaRunTimeEnv.OutMessages.Contains(e.Message)
                ? null
                : e.Message;
            
            NotifyBalloonTip(e.Header, newMessage, ToolTipIcon.Warning);
            UpdateStatusBarWithText2(AlfaRunTimeEnv.ModelSource.SourceInfo.Text);
        }

        private void MiAdvancedMode_Click(object sender, EventArgs e)
        {
            // The flag is flipped first, so SetAdvancedMode and the menu text below both see the
            // new state. After entering advanced mode the item reads "Leave Advanced Mode".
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
