/*
 * Form teardown and a set of menu actions: exporting image-list entries as PNG files, stamping
 * objects with the current configuration name, starting and stopping a cyclic monitoring event,
 * writing and reading the meta model as a folder of JSON files, and opening a Redis test dialog.
 * All handlers except the Redis one catch exceptions and show them through AlfaGui instead of
 * letting them reach the message loop. The long-running actions switch to the wait cursor and
 * restore the default on both success and error.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

using System.Drawing.Printing;
using System.IO;
using System.Drawing.Imaging;
using System.Collections.Specialized;
using System.Linq;

using QuanoLix;
using AlfaCore;
using AlfaDesign;
using BellaTra;

using AlfaCore.Events;

using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis.Extensions.Core.Configuration;

namespace EvlaVex
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public partial class AlfaDeveloperMainForm : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);

			// Unlike components, these are released on both the disposing and the finalizer path,
			// after the base form has run its own cleanup.
			printDoc.Dispose();
			if (notifyIcon != null)
			{
				notifyIcon.Dispose();
			}

			if (mmChangesTracker != null)
			{
				// Clearing the field after stopping makes a second Dispose call skip the tracker.
				mmChangesTracker.Stop();
				mmChangesTracker = null;
			}
		}
		
		
		private void ExportImageList(ImageList.ImageCollection images, string aTrgDir)
		{
			// Each key is mapped back to an index because the image is fetched by position; keys
			// that resolve to -1 or to a null image are skipped. For example, key "open" with
			// target "C:\out" is saved as "C:\out\open.png".
			StringEnumerator stringEnumerator = images.Keys.GetEnumerator();
			while (stringEnumerator.MoveNext())
			{
				string key = stringEnumerator.Current;
				int ind = images.IndexOfKey(key);
				if (ind != -1)
				{
					Image image = images[ind];
					if (image != null)
					{
						string fileName = Path.Combine(aTrgDir, key) + ".png";
						image.Save(fileName, ImageFormat.Png);
					}
				}
			}
		}

		private void EnSetConfigName(System.Windows.Forms.ToolStripItem aToolStripButton)
		{
			// The meta-model rule decides first; if it disables the item, it stays disabled,
			// otherwise it is enabled only while this is the primary configuration.
			EnMetaModelMenu(aToolStripButton);
			if (aToolStripButton.Enabled == false)
			{
				return;
			}

			aToolStripButton.Enabled = MS.MultiConfigManager.IsPrimary;
		}

		private void OnSetConfigName(object sender, EventArgs e)
		{
			try
			{
				// Declining returns before the cursor changes; the finally block still resets it,
				// which is harmless.
				bool result = AlfaGui.ShowWarningYesNo(String.Format("Are you sure to set all entire objects as Configuration {0}", MS.MultiConfigManager.CurrentConfig));
				if (!result)
					return;

				this.Cursor = Cursors.WaitCursor;
				ZendeLin.AlfaMMDesignManager.SetConfigName(this.MS);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		private void OnStartMonitoringEventCyclic(object sender, EventArgs args)
		{
			try
			{
				// The template is looked up by the same name that the stop handler uses; a missing
				// template becomes an AlfaException shown as an error message.
				AEMF_EventTemplate? et = MS.EventManager.ReadObject("MonitoringEventCyclic") as AEMF_EventTemplate;
				if (et == null)
					throw new AlfaException(String.Format(Tr.Translate("Event template {0} not found"), "MonitoringEventCyclic"));

				// These flags are set on the template before registering it, so it runs at once
				// with no connection type.
				et.ExecuteImmediately = true;
				et.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;

				MS.EventManager.RegisterEvent(et);
				AlfaGui.ShowInfo(Tr.Translate("Cyclic monitoring event was successfully executed."));
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		private void OnStopMonitoringEventCyclic(object sender, EventArgs args)
		{
			try
			{
				MS.EventManager.StopEvents("MonitoringEventCyclic");
				AlfaGui.ShowInfo(Tr.Translate("The execution of the cyclic event was successfully stopped."));
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}

		private void OnWriteJsonFiles(object sender, EventArgs args)
		{
			try
			{
				FolderBrowserDialog dlg = new FolderBrowserDialog()
				{
					Description = "Choose Root Folder",
					UseDescriptionForTitle = true
				};

				if (dlg.ShowDialog() == DialogResult.OK)
				{
					string rootFolder = dlg.SelectedPath;
					// The dialog is disposed on both the OK and the cancel path; the chosen path
					// is copied out first.
					dlg.Dispose();

					Cursor.Current = Cursors.WaitCursor;

					AlfaMetaModelInfo mmInfo = new AlfaMetaModelInfo()
					{
						Type = MS.ExpandManager.IsDeveloper ? AlfaMetaModelInfo.Types.Standard : AlfaMetaModelInfo.Types.Config,
						ContainsClassModel = true,
						ContainsDbExtensions = true,
						ContainsMultiCultures = true,
						ContainsAPICultures = true,
						ContainsPresentationModel = true,
						ContainsPublications = true,
						ContainsReports = true,
						ContainsEventTemplates = true,
						ContainsWorkflows = true,
						ContainsADIFSchemes = true,
						ContainsDiagrams = true,
						ContainsDataWorkbenches = true
					};
					mmInfo.Filter = new IxviDexInfoFilter()
					{
						FullIfEmpty = false
					};

					AlfaMetaModel mm = ZendeLin.AlfaMMDesignManager.GetFilteredMetaModel(MS, mmInfo, MS.ExpandManager.IsDeveloper);
					mm.WriteJsonFiles(rootFolder);

					Cursor.Current = Cursors.Default;

					AlfaGui.ShowInfo(Tr.Translate("The Meta Model has been saved as multiple json files"));
				}
				else
				{
					dlg.Dispose();
				}
			}
			catch (Exception e)
			{
				// With no finally block, the catch has to restore the cursor itself.
				Cursor.Current = Cursors.Default;
				AlfaGui.ShowError(e.Message);
			}
		}

		private void OnReadJsonFiles(object sender, EventArgs args)
		{
			try
			{
				System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
				dlg.Description = "Select Folder with MetaModel json Files";
				dlg.ShowNewFolderButton = false;

				using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = dlg)
				{
					System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog(this);
					// Either OK or Yes counts as confirmation.
					if (result == System.Windows.Forms.DialogResult.OK
						|| result == System.Windows.Forms.DialogResult.Yes)
					{
						string rootFolder = folderBrowserDialog.SelectedPath;
						DirectoryInfo rootInf = new DirectoryInfo(rootFolder);
						// A folder that no longer exists is skipped without any message.
						if (rootInf.Exists)
						{
							// A fresh meta model bound to MS is filled from the folder's files.
							AlfaMetaModel mm = new AlfaMetaModel(MS);
							mm.ReadJsonFiles(rootFolder);
							AlfaGui.ShowInfo(Tr.Translate("The Meta Model has been readed from json files"));
						}
					}
				}
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(e.Message);
			}
		}

		private void OnTestRedisService(object sender, EventArgs e)
		{
			RedisService.RedisServiceDlg dlg = new RedisService.RedisServiceDlg(MS);
			// The dialog is shown only if its constructor has not already disposed it; it is modal
			// and is disposed once it closes.
			if (!dlg.IsDisposed)
			{
				dlg.ShowDialog();
				dlg.Dispose();
			}
		}
		#endregion
	}
}
