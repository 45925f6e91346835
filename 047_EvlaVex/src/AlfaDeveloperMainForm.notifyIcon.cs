/*
 * Handles the tray icon. Single click, double click, mouse double click and balloon click each
 * cancel the design manager's background thread, cancel the balloon timer and then show the
 * designer, in that order. Closing a balloon does nothing.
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
        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            designManager.CancelBackgroundThread();
            CancelTimer4BalloonTip();
            ShowDesigner();
        }

        /// <summary>
        /// Subscribed in InitEvents but has an empty body, so closing a balloon has no effect.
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
