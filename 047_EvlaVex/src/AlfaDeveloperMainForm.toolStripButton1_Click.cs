/*
 * Opens an application editor from the toolbar, but not while a local performance test
 * configuration is active.
 */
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
using StackExchange.Redis.Extensions.Core.Configuration;

namespace EvlaVex
{
    partial class AlfaDeveloperMainForm
    {
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (AlfaRunTimeEnv.LocalPerformanceTestConfig != null)
            {
                AlfaGui.AlfaGui.ShowInfo("Not allowed in this mode!");
                return;
            }

            // The cursor is set to the arrow afterwards, not to whatever cursor was showing
            // before.
            this.Cursor = Cursors.WaitCursor;
            AlfaApplicationEditor newEditor = designManager.OpenFile<AlfaApplicationEditor>();
            // The design manager's four handlers are attached only when an editor was actually
            // returned, so its close, balloon, object-info and status changes reach the design
            // manager.
            if (newEditor != null)
            {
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
            // The session is saved and sent whether or not an editor opened.
            AlfaDeveloperEditorEventSession.Instance.SaveCurrentDataAndSendToBriritorStudioService();
        }

    }
}
