/*
 * Keeps the alias dialog's controls consistent with each other and edits the alias's server
 * variables. Fixed groups of controls are built once by GetRemoteDisabledControls and
 * GetEnforceSecDisabledControls and then switched as a whole by SetConfigControlsStatus. After the
 * remote group is turned back on, the password-rule group is disabled again if enforcement is
 * unchecked. Server variables are edited in the working list _vars and shown in listVars, and
 * SaveViewVariableList copies them into alias.ServerOptions.ServerVars. Closing with OK runs
 * PutIntoAlias and keeps the dialog open if that throws.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BellaTra;
using AlfaCore;
using static AlfaCore.EmailModes;
using AlfaCore.Authentication;
// The file names the enum by its namespace's last part (Authentication.ActualizationModes).
using Authentication = AlfaCore.Authentication;
using QuanoLix;
using PrideRen;
using MibeNor.Model;
using MibeNor.Model.Configuration;

namespace ZalraNo
{
	public partial class AlfaAdminAliasDialog : Form
	{
		/// <summary>
		/// Fills remoteDisabledControls, the group whose Enabled becomes the inverse of the remote
		/// checkbox. It also holds the six password-rule fields that GetEnforceSecDisabledControls
		/// adds to its own list, so both groups can set the same controls.
		/// </summary>
		private void GetRemoteDisabledControls()
		{
			remoteDisabledControls.Add(this.edtOverviewHelpServer);
			remoteDisabledControls.Add(this.edtOverviewWebServer);
			remoteDisabledControls.Add(this.edtOverviewRestServer);
			remoteDisabledControls.Add(this.edtOverviewSMTPServer);
			remoteDisabledControls.Add(this.edtOverviewSendEMailTimeout);
			remoteDisabledControls.Add(this.txtMailsPerMinute);
			remoteDisabledControls.Add(this.cmbEmailMode);
			remoteDisabledControls.Add(this.tabControl3);
			remoteDisabledControls.Add(this.edtOverviewSearchIndexDirectory);
			remoteDisabledControls.Add(this.edtServerSettingsSystemMailAccount);
			remoteDisabledControls.Add(this.edtServerSettingsTestMailAccount);
			remoteDisabledControls.Add(this.cbxServerSettingsAllowRelogin);
			remoteDisabledControls.Add(this.cbxServerSettingsIgnoreUserDomain);
			remoteDisabledControls.Add(this.cbxServerSettingsSendWebMessageDirect);
			remoteDisabledControls.Add(this.cbxAllowRuntimeFonts);
			remoteDisabledControls.Add(this.cmbExternalAccess);
			remoteDisabledControls.Add(this.cbxServerSettingsAllowAnonymousUsers);
			remoteDisabledControls.Add(this.cbxServerSettingsAllowEditObjectColors);
			remoteDisabledControls.Add(this.cmbHistoryUserName);
			remoteDisabledControls.Add(this.cbxValidateSqlInjection);
			remoteDisabledControls.Add(this.cbxEnableToOwn);
			remoteDisabledControls.Add(this.mmDesignTrackChanges);
			remoteDisabledControls.Add(this.mmDesignTrackChangesPeriod);
			remoteDisabledControls.Add(this.cbxServerSettingsRecpProfileExpressViews);
			remoteDisabledControls.Add(this.cbxControlClientAliases);
			remoteDisabledControls.Add(this.cbxBroadcasting);
			remoteDisabledControls.Add(this.cbxClientSettingsSaveRecentObjects);
			remoteDisabledControls.Add(this.edtUserPwdInterval);
			remoteDisabledControls.Add(this.edtUserPwdMinDigits);
			remoteDisabledControls.Add(this.edtUserPwdMinLowerCaseLetters);
			remoteDisabledControls.Add(this.edtUserPwdMinPwdLen);
			remoteDisabledControls.Add(this.edtUserPwdMinSpecialChars);
			remoteDisabledControls.Add(this.edtUserPwdMinUpperCaseLetters);
			remoteDisabledControls.Add(this.edtUserPwdRecentPwdNumber);
			remoteDisabledControls.Add(this.cbxUserPwdEnforcePwdCriteria);
			remoteDisabledControls.Add(this.cbxRandomPasswordPerBlock);
			remoteDisabledControls.Add(this.cbxEnableForgotPass);
			remoteDisabledControls.Add(this.edtLoggingEventId);
			remoteDisabledControls.Add(this.edtMaxFailedLogins);
			remoteDisabledControls.Add(this.edtMaxRegeneratedPwd);
			remoteDisabledControls.Add(this.edtLoggingSourceName);
			remoteDisabledControls.Add(this.cbxActivateLogging);
			remoteDisabledControls.Add(this.edtDBSettingsDatabase);
			remoteDisabledControls.Add(this.edtDBSettingsPassword);
			remoteDisabledControls.Add(this.edtDBSettingsUserName);
			remoteDisabledControls.Add(this.cbxRebuildIndicesOnServerStart);
			remoteDisabledControls.Add(this.cbxTrackUsage);
			remoteDisabledControls.Add(this.edtTrackUsageDir);
			remoteDisabledControls.Add(this.btnTrackUsageDir);
			remoteDisabledControls.Add(this.listVars);
			remoteDisabledControls.Add(this.btnVarNew);
			remoteDisabledControls.Add(this.btnVarDelete);
			remoteDisabledControls.Add(this.btnVarEdit);
			remoteDisabledControls.Add(cbxAudit);
			remoteDisabledControls.Add(this.cbxCollaboration);
			remoteDisabledControls.Add(this.cbxTeamsWebhookNoAuth);
			remoteDisabledControls.Add(this.cbxStackedWizards);
			remoteDisabledControls.Add(this.cmbMasterAlias);
			remoteDisabledControls.Add(this.cmbMasterUpdateMode);
			remoteDisabledControls.Add(this.txtTestWebServ);
			remoteDisabledControls.Add(this.cbxMasterUpdateFileBasedPermitted);
			remoteDisabledControls.Add(this.chkEnableMasterDatabaseConfig);
			remoteDisabledControls.Add(this.chkScanUploadedFilesForMalware);
			remoteDisabledControls.Add(this.chkGenerateAlfaMM);
			remoteDisabledControls.Add(this.tabMMDesign);
			remoteDisabledControls.Add(this.edtServerSettingsFailoverMailAccount);
			remoteDisabledControls.Add(this.cbxUseReadOnlyUserForReport);
			remoteDisabledControls.Add(this.cbxTrackUserLogin);
			remoteDisabledControls.Add(this.txtAdifServerTime);
			remoteDisabledControls.Add(this.txtEventServerTime);
			remoteDisabledControls.Add(this.txtEmailServerTime);
		}

		/// <summary>
		/// These six fields depend on the enforce-criteria checkbox. They are also members of the
		/// remote group.
		/// </summary>
		private void GetEnforceSecDisabledControls()
		{
			enforceSecDisabledControls.Add(this.edtUserPwdMinDigits);
			enforceSecDisabledControls.Add(this.edtUserPwdMinLowerCaseLetters);
			enforceSecDisabledControls.Add(this.edtUserPwdMinPwdLen);
			enforceSecDisabledControls.Add(this.edtUserPwdMinSpecialChars);
			enforceSecDisabledControls.Add(this.edtUserPwdMinUpperCaseLetters);
			enforceSecDisabledControls.Add(this.edtUserPwdRecentPwdNumber);
		}

		/// <summary>
		/// Sets Enabled on every control in the given list, and an empty list changes nothing. The
		/// list is then compared by reference with remoteDisabledControls, not by content.
		/// </summary>
		private void SetConfigControlsStatus(List<Control> controlsArray, bool bEnabled)
		{
			for (int i = 0; i < controlsArray.Count; i++)
			{
				controlsArray[i].Enabled = bEnabled;
			}
			// Re-enabling the remote group also re-enables the six password-rule fields, so they
			// are disabled again when enforcement is unchecked. Example: remote unchecked and
			// enforcement unchecked means every remote control is enabled, then the six rule
			// fields are turned off.
			if (controlsArray == remoteDisabledControls && !this.cbxUserPwdEnforcePwdCriteria.Checked)
			{
				// This call cannot recurse again, because the list passed in is not
				// remoteDisabledControls.
				SetConfigControlsStatus(enforceSecDisabledControls, false);
			}
		}

		private void OnOverviewIsRemoteCheckedChanged(object sender, EventArgs e)
		{
			// A checked remote box disables the group. The sender must be a CheckBox or the cast
			// throws.
			SetConfigControlsStatus(remoteDisabledControls, !((CheckBox)sender).Checked);
		}

		/// <summary>
		/// Enables the six rule fields exactly when enforcement is checked. It does not read the
		/// remote checkbox.
		/// </summary>
		private void OnUserPwdEnforcePwdCriteriaCheckedChanged(object sender, EventArgs e)
		{
			if (cbxUserPwdEnforcePwdCriteria.Checked)
			{
				SetConfigControlsStatus(enforceSecDisabledControls, true);
			}
			else
			{
				SetConfigControlsStatus(enforceSecDisabledControls, false);
			}
		}

		/// <summary>
		/// Returns the alias field as is. CheckAliasName compares list entries against this same
		/// instance.
		/// </summary>
		public AlfaMSAlias Alias
		{ 
			get
			{ 
				return alias;
			}
		}

		/// <summary>
		/// Starts false, and only code in the same assembly can set it.
		/// </summary>
		public bool LicenseChanged { get; internal set; } = false;

		/// <summary>
		/// Returns false when another alias in manager.Aliases has the name typed in the name box,
		/// ignoring case. The entry for the alias being edited is passed over, and an empty list
		/// returns true. Example: aliases Main and Test, editing Test, typed MAIN gives false,
		/// typed test gives true.
		/// </summary>
		private bool CheckAliasName()
		{
			AlfaMSAliasArray aliases = manager.Aliases;
			for (int i = 0; i < aliases.Count; i++)
			{
				if (aliases[i].Name.ToLowerInvariant() == this.edtOverviewName.Text.ToLowerInvariant())
				{
					if (aliases[i] != alias)
					{
						return false;
					}
				}
			}
			return true;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Only an OK close runs PutIntoAlias. If it throws, e.Cancel keeps the form open and
			// the error is shown so the input can be corrected.
			if (DialogResult == DialogResult.OK)
			{
				try
				{
					PutIntoAlias();
				}
				catch (Exception ex)
				{
					e.Cancel = true;
					AlfaGui.ShowError(this, ex);
				}
			}
			// Runs in every case, including after cancelling, so Closing handlers see the e.Cancel
			// value set above.
			base.OnClosing(e);
		}				

		private void OnSelectTrackUsageDir(object sender, EventArgs e)
		{
			try
			{
				FolderBrowserDialog dialog = new FolderBrowserDialog();
				// The picker starts at the directory currently typed, and the text is replaced
				// only on OK.
				dialog.SelectedPath = this.edtTrackUsageDir.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.edtTrackUsageDir.Text = dialog.SelectedPath;
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnDocStorageTypeChanged(object sender, EventArgs e)
		{
			EnableStorageTypeControls();
		}

		private void OnBrowseDocStoragePathClicked(object sender, EventArgs e)
		{
			// No starting path is set, so the picker opens at its default location.
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				this.edtDocStoragePath.Text = dialog.SelectedPath;
			}
		}

		/// <summary>
		/// Rebuilds the view from _vars in list order. Each item's Tag carries its variable so the
		/// selection and edit handlers can reach it, and read-only variables get a red placeholder
		/// text instead of their value.
		/// </summary>
		private void RescanVarList()
		{
			this.listVars.BeginUpdate();
			this.listVars.Items.Clear();
			foreach (AlfaServerVar var in _vars)
			{
				ListViewItem lvi = new ListViewItem() { Text = var.Name, Name = var.Name, Tag = var };
				if (var.ReadOnly)
				{
					lvi.SubItems.Add(Tr.Translate("<READ ONLY VALUE>")).ForeColor = Color.Red;
				}
				else
				{
					lvi.SubItems.Add(var.Value);
				}
				this.listVars.Items.Add(lvi);
			}
			this.listVars.EndUpdate();
			// After a rebuild nothing is selected, so the selection-based buttons stay disabled
			// until OnVarsSelected runs.
			this.btnVarImport.Enabled = true;
			this.btnVarNew.Enabled = true;
			this.btnVarExport.Enabled = false;
			this.btnVarEdit.Enabled = false;
			this.btnVarDelete.Enabled = false;
		}

		/// <summary>
		/// Replaces the alias's server variables with the entries of _vars in the same order.
		/// Changes made in the list reach the alias only through this method.
		/// </summary>
		private void SaveViewVariableList()
		{
			AlfaServerVars vars = alias.ServerOptions.ServerVars;
			vars.Clear();
			for (int i = 0; i < _vars.Count; i++)
			{
				AlfaServerVar var = _vars[i];
				vars.Add(var);
			}
		}

		private void OnVarsSelected(object sender, EventArgs e)
		{
			try
			{
				ListView.SelectedListViewItemCollection selection = this.listVars.SelectedItems;
				// Edit needs exactly one selected variable that is not read-only. Export and
				// delete accept any non-empty selection.
				this.btnVarEdit.Enabled = selection.Count == 1 && ((selection[0].Tag as AlfaServerVar).ReadOnly == false);
				this.btnVarExport.Enabled = selection.Count > 0;
				this.btnVarDelete.Enabled = selection.Count > 0;
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnVarsExport(object sender, EventArgs e)
		{
			try
			{
				// Collects the Tag of each selected item. An empty selection returns before any
				// file dialog opens.
				List<AlfaServerVar> vars = new List<AlfaServerVar>();
				foreach (ListViewItem item in this.listVars.SelectedItems)
				{
					vars.Add(item.Tag as AlfaServerVar);
				}

				if (vars.Count == 0)
				{
					return;
				}

				SaveFileDialog dlg = new SaveFileDialog();
				// The default file name joins a fixed prefix, a timestamp suffix from Utils and
				// the .alfams extension.
				dlg.FileName = "BriritorVars_" + Utils.GetFileNameTimeStampSufix() + ".alfams";
				dlg.Filter = "alfams files (*.alfams)|*.alfams";
				dlg.OverwritePrompt = true;
				dlg.RestoreDirectory = true;
				if (dlg.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				AlfaServerVars.ExportExternalVars(vars, dlg.FileName);
				AlfaGui.ShowInfo(string.Format(Tr.Translate("File {0} has been created."), dlg.FileName));
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnVarsImport(object sender, EventArgs e)
		{
			try
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = "Briritor Variables files (*.alfams)|*.alfams";
				dlg.RestoreDirectory = true;
				dlg.Dispose();
				if (dlg.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				// _vars and the chosen file name go to the import. The view is then rebuilt from
				// _vars, so whatever the import left in it is shown.
				AlfaServerVars.ImportReadOnlyVars(_vars, dlg.FileName);
				RescanVarList();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnVarNewClick(object sender, EventArgs e)
		{
			try
			{
				// EditVarDialog receives the new variable together with _vars. The variable is
				// added to _vars and the view only on OK, and its row is appended without
				// rebuilding the list.
				AlfaServerVar var = new AlfaServerVar();
				EditVarDialog dlg = new EditVarDialog(var, _vars);
				dlg.ShowDialog(this);
				dlg.Dispose();
				if (dlg.DialogResult == DialogResult.OK)
				{
					_vars.Add(var);
					this.listVars.BeginUpdate();
					ListViewItem lvi = new ListViewItem() { Text = var.Name, Name = var.Name, Tag = var };
					lvi.SubItems.Add(var.Value);
					this.listVars.Items.Add(lvi);
					this.listVars.EndUpdate();
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnVarEditClick(object sender, EventArgs e)
		{
			try
			{
				// Only the first selected item is edited, and _vars is not changed here. On OK the
				// old row is removed and a new row for the same variable instance is appended, so
				// the edited row moves to the end of the view.
				ListView.SelectedListViewItemCollection selection = this.listVars.SelectedItems;
				if (selection.Count > 0)
				{
					ListViewItem item = selection[0];
					AlfaServerVar var = item.Tag as AlfaServerVar;
					EditVarDialog dlg = new EditVarDialog(var, _vars);
					dlg.ShowDialog(this);
					dlg.Dispose();
					if (dlg.DialogResult == DialogResult.OK)
					{
						this.listVars.BeginUpdate();
						this.listVars.Items.Remove(item);
						item = new ListViewItem() { Text = var.Name, Name = var.Name, Tag = var };
						item.SubItems.Add(var.Value);
						this.listVars.Items.Add(item);
						this.listVars.EndUpdate();
					}
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void OnVarDeleteClick(object sender, EventArgs e)
		{
			ListView.SelectedListViewItemCollection selection = this.listVars.SelectedItems;
			if (selection.Count > 0)
			{
				// A single confirmation covers the whole selection. On Yes each selected variable
				// is removed from _vars and its row from the view.
				if (MessageBox.Show(Tr.Translate("Are you sure that you want to delete the selected variable(s)?"), "zalraNo", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					this.listVars.BeginUpdate();
					foreach (ListViewItem item in selection)
					{
						_vars.Remove(item.Tag as AlfaServerVar);
						this.listVars.Items.Remove(item);
					}
					this.listVars.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Briritor storage needs no path, so the field is disabled and emptied. Browsing is offered
		/// only for FileSystem. Other types keep the path editable by typing only.
		/// </summary>
		private void EnableStorageTypeControls()
		{
			// SelectedItem is cast to string and mapped back to a DocStorageType, so the combo
			// must hold strings.
			DocStorageType type = StorageTypeComboItems.GetTypeByItemString((string)this.cmbDocStorageType.SelectedItem);
			this.edtDocStoragePath.Enabled = type != DocStorageType.InternalStorage;
			this.btnBrowseDocStoragePath.Enabled = type == DocStorageType.DefaultIDocFolder;
			if (type == DocStorageType.InternalStorage)
			{
				// Clearing the text when the field is disabled leaves no stale path behind for
				// internal storage.
				this.edtDocStoragePath.Text = "";
			}
		}

		private void OnDatabaseDriverChanged(object sender, EventArgs e)
		{
			EnableByDbDriver();
		}

		/// <summary>
		/// Enables every database-dependent control without reading the selected driver.
		/// </summary>
		private void EnableByDbDriver()
		{
			this.edtDBSettingsDatabase.Enabled = true;
			this.cbxDbEncryptConnection.Visible = true;
			this.cbxDbEncryptConnection.Enabled = true;
			this.cbxUseReadOnlyUserForReport.Enabled = true;
			this.cmbDbAccess.Enabled = true;
		}

		private void EnableFieldByRadioButtons()
		{
			// Only re-enables the database name field and does not read any radio button.
			this.edtDBSettingsDatabase.Enabled = true;
		}

		private void OnBrowseForDearchIndexDirClicked(object sender, EventArgs e)
		{
			// The using block disposes the picker, and the search index box changes only on OK.
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					edtOverviewSearchIndexDirectory.Text = dialog.SelectedPath;
				}
			}
		}

		private void OnAuthenticationModeChanged(object sender, EventArgs e)
		{
			// SelectedItem is cast directly, so the combo must hold AuthenticationModes values.
			AuthenticationModes aMode = (AuthenticationModes)authenticationModes.SelectedItem;
			EnableAuthenticationControls(aMode);
		}

		private void OnActualizationModeChanged(object sender, EventArgs e)
		{
			// The combo must hold ActualizationModes values or the cast throws.
			Authentication.ActualizationModes aMode = (Authentication.ActualizationModes)actualizationModes.SelectedItem;
			EnableActualizationControls(aMode);
		}

		/// <summary>
		/// All mode-specific inputs are first disabled, then the switch enables only those of the
		/// chosen mode, and a mode without a case leaves them all off. Example: SSO_Certificates
		/// enables the four certificate fields and leaves the URL, HTTP variable and
		/// external-source boxes disabled.
		/// </summary>
		private void EnableAuthenticationControls(AuthenticationModes aMode)
		{
			authenticationExtSrc.Enabled = false;
			certAttr.Enabled = false;            
			certFormat.Enabled = false;
			certPrefix.Enabled = false;
			certSuffix.Enabled = false;
			edtRequestCredentialsUrl.Enabled = false;
			httpVariable.Enabled = false;
			switch (aMode)
			{
				case AuthenticationModes.ExternalSource:
					authenticationExtSrc.Enabled = true;
					authenticationSiteClient.Enabled = true;
					authenticationSiteServer.Enabled = false;
					if (!authenticationSiteServer.Enabled)
					{
						authenticationSiteServer.Checked = false;
						authenticationSiteClient.Checked = true;
					}
					break;
				case AuthenticationModes.SSO_Portal:
					httpVariable.Enabled = true;
					break;
				case AuthenticationModes.SSO_Certificates:
					certFormat.Enabled = true;
					certAttr.Enabled = true;
					certPrefix.Enabled = true;
					certSuffix.Enabled = true;
					break;
				case AuthenticationModes.SSO_FederatedAuthentication:
					edtRequestCredentialsUrl.Enabled = true;
					break;
			}
			// After the switch the server site is always disabled and unchecked, whatever the
			// mode. The client site is checked when it is enabled.
			authenticationSiteServer.Enabled = false;
			if (!authenticationSiteServer.Enabled)
			{
				authenticationSiteServer.Checked = false;
				if (authenticationSiteClient.Enabled)
				{
					authenticationSiteClient.Checked = true;
				}
			}
			// A hidden server site is forced unchecked with the client site checked, even if the
			// client site is disabled.
			if (!authenticationSiteServer.Visible)
			{
				authenticationSiteServer.Checked = false;
				authenticationSiteClient.Checked = true;
			}
		}

		/// <summary>
		/// ExternalSource locks both site options with client checked. None unlocks them and checks
		/// client when neither is checked. Any other mode only disables the external-source box and
		/// leaves the sites as they were.
		/// </summary>
		private void EnableActualizationControls(Authentication.ActualizationModes aMode)
		{
			actualizationExtSrc.Enabled = false;
			if (aMode != Authentication.ActualizationModes.None)
			{
				if (aMode == Authentication.ActualizationModes.ExternalSource)
				{
					actualizationExtSrc.Enabled = true;
					actualizationSiteClient.Enabled = false;
					actualizationSiteServer.Enabled = false;
					actualizationSiteClient.Checked = true;
					actualizationSiteServer.Checked = false;
				}
			}
			else
			{                
				actualizationSiteClient.Enabled = true;
				actualizationSiteServer.Enabled = true;
				if (!actualizationSiteServer.Checked && !actualizationSiteClient.Checked)
				{
					actualizationSiteClient.Checked = true;
				}
			}
			// As with authentication, a hidden server option forces the client choice.
			if (!actualizationSiteServer.Visible)
			{
				actualizationSiteServer.Checked = false;
				actualizationSiteClient.Checked = true;
			}
		}

		private void AlfaAdminAliasDialog_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The source name, event id, the three logging groups, the file settings and the grid's
		/// four columns all follow the activate checkbox. On enabling, a blank source name is
		/// filled with the alias name.
		/// </summary>
		private void OneActivateLoggingChanged(object sender, EventArgs e)
		{
			if (cbxActivateLogging.Checked)
			{
				edtLoggingSourceName.Enabled = true;
				if (string.IsNullOrWhiteSpace(edtLoggingSourceName.Text))
				{
					edtLoggingSourceName.Text = alias.Name;
				}
			}
			else
			{
				edtLoggingSourceName.Enabled = false;
			}
			edtLoggingEventId.Enabled = cbxActivateLogging.Checked;

			grpWindowsEvents.Enabled = cbxActivateLogging.Checked;
			grpBoxFileLogging.Enabled = cbxActivateLogging.Checked;
			grpBoxSeqLogging.Enabled = cbxActivateLogging.Checked;

			edtLogFile.Enabled = cbxActivateLogging.Checked;
			btnTraceFileName.Enabled = cbxActivateLogging.Checked;
			edtLogMaxTime.Enabled = cbxActivateLogging.Checked;
			edtLogMaxSize.Enabled = cbxActivateLogging.Checked;
			cmbLogSuffix.Enabled = cbxActivateLogging.Checked;

			AlfaDataSet ds = _logConfigGrid.DataSet;
			// The grid may have no data set yet, and then only the controls are switched. Refresh
			// is called after the column flags change.
			if (ds is not null)
			{
				ds.GetColInfo("Level").ReadOnly = !cbxActivateLogging.Checked;
				ds.GetColInfo("File").ReadOnly = !cbxActivateLogging.Checked;
				ds.GetColInfo("External").ReadOnly = !cbxActivateLogging.Checked;
				ds.GetColInfo("Event").ReadOnly = !cbxActivateLogging.Checked;
				_logConfigGrid.Refresh();
			}
		}

		private void btnSolCertPathFolderSelector_Click(object sender, EventArgs e)
		{
			// The using declaration disposes the picker when the method ends.
			using var dlg = new FolderBrowserDialog()
			{
				ShowNewFolderButton = true,
				Description = "Select folder with certificates (*.crt and *.cer)"
			};
			string path = edtSolutionCertPath.Text;
			// Blank text leaves the picker at its default folder.
			if (!string.IsNullOrWhiteSpace(path))
			{
				dlg.SelectedPath = path;
			}
			DialogResult result = dlg.ShowDialog();
			// Both OK and Yes count as acceptance.
			if (result == DialogResult.OK || result == DialogResult.Yes)
			{
				edtSolutionCertPath.Text = dlg.SelectedPath;
			}
		}

		private void OnSelectLogFile(object sender, EventArgs e)
		{
			using var dialog = new FolderBrowserDialog()
			{
				Description = "Select directory for log files",
				ShowNewFolderButton = true
			};
			string text = edtLogFile.Text;
			// When the text has a directory part, the whole text becomes SelectedPath. Otherwise
			// the picker starts at MyComputer. Example: C:\logs\app.log has the directory part
			// C:\logs, while app.log alone has an empty one.
			if (!string.IsNullOrWhiteSpace(text) && !string.IsNullOrEmpty(text))
			{
				string path = Path.GetDirectoryName(text);
				if (!string.IsNullOrWhiteSpace(path))
				{
					dialog.SelectedPath = text;
				}
				else
				{
					dialog.RootFolder = Environment.SpecialFolder.MyComputer;
				}
			}
			DialogResult result = dialog.ShowDialog();
			if (result == DialogResult.OK || result == DialogResult.Yes)
			{
				// The box receives the chosen folder path, not a file name.
				edtLogFile.Text = dialog.SelectedPath;
			}
		}

		private void comboTrackLevel_Changed(object sender, EventArgs e)
		{
		}

		private void OnChangeEmailMode(object sender, EventArgs e)
		{
			// The pattern match skips a null selection and any item that is not a
			// NamedTObject<EmailModesEnum>.
			if (cmbEmailMode.SelectedItem is NamedTObject<EmailModesEnum> namedObject)
			{
				RefreshEmailModeControls(namedObject.Object);
			}
		}

		private void OnChangeEnableSMTPAuthentication(object sender, EventArgs e)
		{

			// User and password follow the checkbox, and disabling them also blanks them so no
			// credentials remain in the boxes.
			edtSMTPUser.Enabled = chkEnableSMTPAuthentication.Checked;
			edtSMTPPassword.Enabled = chkEnableSMTPAuthentication.Checked;

			if (!edtSMTPUser.Enabled)
			{
				edtSMTPUser.Text = "";
			}

			if (!edtSMTPPassword.Enabled)
			{
				edtSMTPPassword.Text = "";
			}
		}

		/// <summary>
		/// Only one of the two tab pages is attached to tabControl3 at a time, and setting Parent
		/// to null detaches the other one. The SMTP branch also reapplies the authentication
		/// checkbox to the user and password boxes.
		/// </summary>
		private void RefreshEmailModeControls(EmailModesEnum aMode)
		{
			if (aMode == EmailModesEnum.SMTP)
			{
				tabPageAzure.Parent = null;
				tabPageSMTP.Parent = tabControl3;

				edtSMTPUser.Enabled = chkEnableSMTPAuthentication.Checked;
				edtSMTPPassword.Enabled = chkEnableSMTPAuthentication.Checked;
			}
			else
			{
				tabPageSMTP.Parent = null;
				tabPageAzure.Parent = tabControl3;
			}
		}

        private void OnChangeTrackPresUsage(object sender, EventArgs e)
        {
			// A missing selection, or one that is not a NamedTObject of storage types, makes the
			// handler return without changes.
			NamedTObject<PresentationUsageManager.StorageTypes> type = cmbPresUsageTrack.SelectedItem as NamedTObject<PresentationUsageManager.StorageTypes>;
			if (type is null)
			{
				return;
			}

			cbxPresTrackUserID.Enabled = type.Object != PresentationUsageManager.StorageTypes.None; 

			// None disables every tracking option. For any other type, archive/restore is enabled
			// and the connection text is editable only for LocalDB.
			if (type.Object == PresentationUsageManager.StorageTypes.None)
			{
				txtTrackPresUsageConn.Enabled = false;
				cbxArchiveRestorePresUsage.Enabled = false;
				return;
			}

			txtTrackPresUsageConn.Enabled = type.Object == PresentationUsageManager.StorageTypes.LocalDB;
			cbxArchiveRestorePresUsage.Enabled = true;
        }
    }
}
