/*
 * Copies what the user entered in the alias dialog into the alias object, its ServerOptions,
 * LogConfig and AuthConfiguration, checking the entries along the way. PutIntoAlias works through
 * the settings in a fixed order. On the first bad entry it usually switches to the tab that holds
 * the control, focuses the control and throws an Exception with a translated message. Because
 * every value is written straight onto alias, a throw leaves the fields set before it already
 * changed. PutLogConfig is called partway through and never throws. SaveViewVariableList runs only
 * after every check has passed.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Authentication;
using AlfaCore.Rest;
using AlfaDesign;
using ZendeLin;
using PrideRen;
using MibeNor;
using MibeNor.Model;
using MibeNor.Model.Configuration;
using BellaTra;
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks.Sources;

namespace ZalraNo; 

public partial class AlfaAdminAliasDialog : Form
{

	#region Common
        
	/// <summary>
	/// Reads every settings control and writes its value into alias, stopping at the first entry
	/// that cannot be used. The only output is the changed alias or a thrown Exception whose
	/// message is meant for the user.
	/// </summary>
	private void PutIntoAlias()
	{
		// Most server settings are written through this local, but a few later lines write through
		// alias.ServerOptions directly.
		var aliasServerOptions = alias.ServerOptions;

		// Only an exactly empty string is rejected here, so a name made only of spaces passes this
		// check.
		if (edtOverviewName.Text == "") {
			tabControl.SelectedTab = tabOverview;
			edtOverviewName.Focus();
			throw new Exception(Tr.Translate("'Name' can't be empty"));
		}

		// When CheckAliasName returns false, the name counts as a duplicate. Unlike the empty-name
		// case, the selected tab is not changed and only the focus moves.
		if (!CheckAliasName()) {
			edtOverviewName.Focus();
			throw new Exception(string.Format(Tr.Translate("An alias with the name '{0}' already exists"), edtOverviewName.Text));
		}

		alias.Name = edtOverviewName.Text;
		
		alias.SolutionCaption = edtCaption.Text;
		
		// Example: Name "Prod" with caption "Sales" gives "Prod : Sales", and with an empty
		// caption gives just "Prod".
		alias.DisplayText = string.IsNullOrEmpty(alias.SolutionCaption) ?
										alias.Name :
										alias.Name + " : " + alias.SolutionCaption;

		aliasServerOptions.HelpServer = edtOverviewHelpServer.Text;
		aliasServerOptions.WebServer = edtOverviewWebServer.Text;
		aliasServerOptions.RestServer = edtOverviewRestServer.Text;

		// Any exception thrown here ends PutIntoAlias after the name, caption and server URLs have
		// already been stored.
		PutEmailSettingsIntoAlias();
		
		aliasServerOptions.RequestCredentialsUrl = edtRequestCredentialsUrl.Text;
		aliasServerOptions.SuggestionUrl = edtSuggestionUrl.Text;
		aliasServerOptions.SupportUrl = edtSupportUrl.Text;

		// Each timeout follows the same pattern. Blank or whitespace-only text clears the value to
		// null, and other text goes through int.Parse. Example: "30" gives 30 and "  " gives null.
		// "3O" or a number beyond the int range makes int.Parse throw, which is logged at debug
		// level and replaced by a translated message.
		try {
			if (!String.IsNullOrWhiteSpace(txtDefaultExecTimeout.Text)) {
				aliasServerOptions.DefaultExecutionTimeout = int.Parse(txtDefaultExecTimeout.Text);
			} else {
				aliasServerOptions.DefaultExecutionTimeout = null;
			}
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabOverview;
			txtDefaultExecTimeout.Focus();
			throw new Exception(Tr.Translate("The default Execution Timeout parameter contains illegal characters."));
		}

		try {
			if (!String.IsNullOrWhiteSpace(txtUIExecTimeout.Text)) {
				aliasServerOptions.UIExecutionTimeout = int.Parse(txtUIExecTimeout.Text);
			} else {
				aliasServerOptions.UIExecutionTimeout = null;
			}
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabOverview;
			txtUIExecTimeout.Focus();
			throw new Exception(Tr.Translate("The User Interface Execution Timeout parameter contains illegal characters."));
		}

		try {
			if (!String.IsNullOrWhiteSpace(txtExpandAdminExecTimeout.Text)) {
				aliasServerOptions.ExpandAdminExecutionTimeout = int.Parse(txtExpandAdminExecTimeout.Text);
			} else {
				aliasServerOptions.ExpandAdminExecutionTimeout = null;
			}
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabOverview;
			txtExpandAdminExecTimeout.Focus();
			throw new Exception(Tr.Translate("The Briritor Expand/Briritor Administrator Execution Timeout parameter contains illegal characters."));
		}

		// Unlike the timeouts, a blank cursor read size becomes 1000 rather than null. Its error
		// text comes from the AlfaError description instead of a literal.
		try {
			if (!String.IsNullOrWhiteSpace(txtCursorReadSize.Text)) {
				aliasServerOptions.CursorReadSize = int.Parse(txtCursorReadSize.Text);
			} else {
				aliasServerOptions.CursorReadSize = 1000;
			}
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabOverview;
			txtCursorReadSize.Focus();
			throw new Exception(Tr.Translate(AlfaError.ADMIN_INVALID_CURSORREADSIZE.GetDescription()));
		}

		try {
			if (!String.IsNullOrWhiteSpace(txtReportExecTimeout.Text)) {
				aliasServerOptions.ReportExecutionTimeout = int.Parse(txtReportExecTimeout.Text);
			} else {
				aliasServerOptions.ReportExecutionTimeout = null;
			}
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabOverview;
			txtReportExecTimeout.Focus();
			throw new Exception(Tr.Translate("The Report Execution Timeout parameter contains illegal characters."));
		}

		try {
			if (!String.IsNullOrWhiteSpace(txtAdifExecTimeout.Text)) {
				aliasServerOptions.ADIFExecutionTimeout = int.Parse(txtAdifExecTimeout.Text);
			} else {
				aliasServerOptions.ADIFExecutionTimeout = null;
			}
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabOverview;
			txtAdifExecTimeout.Focus();
			throw new Exception(Tr.Translate("The ADIF Execution Timeout parameter contains illegal characters."));
		}

		try {
			if (!String.IsNullOrWhiteSpace(txtRestExecTimeout.Text)) {
				aliasServerOptions.RESTExecutionTimeout = int.Parse(txtRestExecTimeout.Text);
			} else {
				aliasServerOptions.RESTExecutionTimeout = null;
			}
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabOverview;
			txtRestExecTimeout.Focus();
			throw new Exception(Tr.Translate("The REST Execution Timeout parameter contains illegal characters."));
		}

		// The minimum and maximum connection counts are parsed separately, and nothing here
		// compares one with the other.
		try {
			if (!String.IsNullOrWhiteSpace(txtDbConMin.Text)) {
				aliasServerOptions.DatabaseConMin = int.Parse(txtDbConMin.Text);
			} else {
				aliasServerOptions.DatabaseConMin = null;
			}
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabOverview;
			txtDbConMin.Focus();
			throw new Exception(Tr.Translate("The default database minimum connection number parameter contains illegal characters."));
		}

		try {
			if (!String.IsNullOrWhiteSpace(txtDbConMax.Text)) {
				aliasServerOptions.DatabaseConMax = int.Parse(txtDbConMax.Text);
			} else {
				aliasServerOptions.DatabaseConMax = null;
			}
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabOverview;
			txtDbConMax.Focus();
			throw new Exception(Tr.Translate("The default database maximum connection number parameter contains illegal characters."));
		}

		alias.SearchIndexDir = edtOverviewSearchIndexDirectory.Text;


		aliasServerOptions.IgnoreUserDomain = cbxServerSettingsIgnoreUserDomain.Checked;
		aliasServerOptions.SendWebMessageDirect = cbxServerSettingsSendWebMessageDirect.Checked;
		aliasServerOptions.AllowRuntimeFonts = cbxAllowRuntimeFonts.Checked;
		aliasServerOptions.AllowRelogin = cbxServerSettingsAllowRelogin.Checked;
		aliasServerOptions.ExternalAccess = ((NamedTObject<ExternalAccess>)cmbExternalAccess.SelectedItem).Object;
		aliasServerOptions.AllowAnonymousUser = cbxServerSettingsAllowAnonymousUsers.Checked;
		aliasServerOptions.AllowEditObjectColors = cbxServerSettingsAllowEditObjectColors.Checked;
		aliasServerOptions.SaveRecentObjects = cbxClientSettingsSaveRecentObjects.Checked;
		aliasServerOptions.UserTrackingName = cmbHistoryUserName.SelectedItem.ToString();
		aliasServerOptions.UseRecipientsProfileForExpressViews = cbxServerSettingsRecpProfileExpressViews.Checked;
		aliasServerOptions.ControlClientAliases = cbxControlClientAliases.Checked;
		aliasServerOptions.Broadcasting = cbxBroadcasting.Checked;
		aliasServerOptions.RebuildIndicesOnServerStart = cbxRebuildIndicesOnServerStart.Checked;

		alias.TrackMMChanges = mmDesignTrackChanges.Checked;
		// The period is parsed even when change tracking is unchecked, so a blank or non-numeric
		// period fails here whatever the checkbox says. The error moves to the MM design tab.
		try {
			alias.TrackMMChangesPeriod = int.Parse(mmDesignTrackChangesPeriod.Text);
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabMMDesign;
			mmDesignTrackChangesPeriod.Focus();
			throw new Exception(Tr.Translate("The Track Meta-Model Changes Period parameter contains illegal characters."));
		}

		alias.TestWebServer = txtTestWebServ.Text;

		// An empty interval leaves the previous PasswordInterval unchanged instead of clearing it.
		// Text of only spaces is not "", so it reaches int.Parse and fails.
		if (edtUserPwdInterval.Text != "") {
			try {
				aliasServerOptions.PasswordInterval = int.Parse(edtUserPwdInterval.Text);
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

				tabControl.SelectedTab = tabUserPasswordSettings;
				edtUserPwdInterval.Focus();
				throw new Exception(Tr.Translate("The Interval parameter contains illegal characters."));
			}
		}

		aliasServerOptions.EnableForgotPass = cbxEnableForgotPass.Checked ? true : false;
		aliasServerOptions.RandomPasswordPerBlock = cbxRandomPasswordPerBlock.Checked;

		// With criteria enforced, the six numeric fields are parsed in order and the first bad one
		// ends the method. With criteria off, only the flag is cleared and the earlier minimum
		// values stay on the alias.
		if (cbxUserPwdEnforcePwdCriteria.Checked) {
			aliasServerOptions.EnforcePasswordCriteria = true;
			try {
				aliasServerOptions.MinimumPasswordLength = int.Parse(edtUserPwdMinPwdLen.Text);
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

				tabControl.SelectedTab = tabUserPasswordSettings;
				edtUserPwdMinPwdLen.Focus();
				throw new Exception(Tr.Translate("The Minimum Password Length parameter contains illegal characters."));
			}

			try {
				aliasServerOptions.RecentPasswordsNumber = int.Parse(edtUserPwdRecentPwdNumber.Text);
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

				tabControl.SelectedTab = tabUserPasswordSettings;
				edtUserPwdRecentPwdNumber.Focus();
				throw new Exception(Tr.Translate("'Recent Passwords Number' contains some illegal characters"));
			}
					
			try {
				aliasServerOptions.PWDMinLowerCaseLetters = int.Parse(edtUserPwdMinLowerCaseLetters.Text);
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

				tabControl.SelectedTab = tabUserPasswordSettings;
				edtUserPwdMinLowerCaseLetters.Focus();
				throw new Exception(Tr.Translate("The Min. Lowercase Letters parameter contains illegal characters."));
			}

			try {
				aliasServerOptions.PWDMinUpperCaseLetters = int.Parse(edtUserPwdMinUpperCaseLetters.Text);
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

				tabControl.SelectedTab = tabUserPasswordSettings;
				edtUserPwdMinUpperCaseLetters.Focus();
				throw new Exception(Tr.Translate("The Min. Uppercase Letters parameter contains illegal characters."));
			}

			try {
				aliasServerOptions.PWDMinDigits = int.Parse(edtUserPwdMinDigits.Text);
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

				tabControl.SelectedTab = tabUserPasswordSettings;
				edtUserPwdMinDigits.Focus();
				throw new Exception(Tr.Translate("'Min. Digits' contains some illegal characters"));
			}

			try {
				// For a non-null string, Convert.ToInt32 parses the same way as int.Parse, so the
				// same input errors apply.
				aliasServerOptions.PWDMinSpecialCharacters = Convert.ToInt32(edtUserPwdMinSpecialChars.Text);
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

				tabControl.SelectedTab = tabUserPasswordSettings;
				edtUserPwdMinSpecialChars.Focus();
				throw new Exception(Tr.Translate("The Min. Special Characters parameter contains illegal characters."));
			}
		} else {
			aliasServerOptions.EnforcePasswordCriteria = false;
		}
		// Encryption and access mode are written only for SQL Server, so for other drivers both
		// keep their earlier values. The combo text is parsed as a DatabaseAccessMode name, and
		// text that does not match any name falls back to ReadWrite.
		if (alias.DatabaseDriver == AlfaDbDriverType.SqlServer) {
			alias.EncryptConnection = cbxDbEncryptConnection.Checked;
			if (!Enum.TryParse(cmbDbAccess.SelectedItem.ToString(), out alias.DatabaseAccess)) {
				alias.DatabaseAccess = DatabaseAccessMode.ReadWrite;
			}
		}

		alias.UseRequestBasedConnection = cbxRequestBasedConn.Checked;
		alias.DatabaseUserName = edtDBSettingsUserName.Text;
		alias.DatabaseUserPassword = edtDBSettingsPassword.Text;
		alias.DBCleanInvalidChars = cbxDbCleanInvalidChars.Checked;
		// The database name must contain at least one non-whitespace character. It is then stored
		// as typed, without trimming.
		if (String.IsNullOrEmpty(edtDBSettingsDatabase.Text.Trim())) {
			tabControl.SelectedTab = tabDatabaseSettings;
			edtDBSettingsDatabase.Focus();
			throw new Exception(Tr.Translate("The Database parameter cannot be empty."));
		}
		alias.DatabaseFullName = edtDBSettingsDatabase.Text;
		// The storage type comes from the combo's display text, mapped back through
		// StorageTypeComboItems.
		alias.DocStorageType = StorageTypeComboItems.GetTypeByItemString(cmbDocStorageType.SelectedItem.ToString());
		// A path is required and stored only for non-database storage. For InternalStorage (the
		// documents in the database) the previous DocStoragePath is kept.
		if (alias.DocStorageType != DocStorageType.InternalStorage) {
			// An empty path stops the method with a message that depends on the storage type. No
			// tab is switched and no control is focused for this error.
			if (edtDocStoragePath.Text.Trim() == "") {
				var errorText = "";
				switch(alias.DocStorageType) {
					case DocStorageType.DefaultIDocFolder:
						errorText = Tr.Translate("Enter the name of the default document folder.");
						break;
					case DocStorageType.ExternalFileSystem:
						errorText = Tr.Translate("Enter a path to the external file system.");
						break;
				}
				throw new Exception(errorText);
			}
			// Only a default document folder name is checked by AlfaDocMan.CheckPathNameValidity.
			// An external file system path is stored as entered.
			if (alias.DocStorageType == DocStorageType.DefaultIDocFolder) {
				AlfaDocMan.CheckPathNameValidity(edtDocStoragePath.Text);
			}
			alias.DocStoragePath = edtDocStoragePath.Text;
		}
		aliasServerOptions.StackedWizards = cbxStackedWizards.Checked;

		// PutLogConfig uses TryParse with fallback values, so this step cannot stop the method on
		// a bad number.
		PutLogConfig();

		try {
			// The failed-login and password-regeneration limits are parsed whether or not password
			// criteria are enforced. They report errors on the user/password tab.
			aliasServerOptions.MaxFailedLogins = Convert.ToInt32(edtMaxFailedLogins.Text);
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabUserPasswordSettings;
			edtMaxFailedLogins.Focus();
			throw new Exception(Tr.Translate("'Failed Login Attempts Amount' contains some illegal characters"));
		}
		try {
			aliasServerOptions.MaxPwdRegenerations = Convert.ToInt32(edtMaxRegeneratedPwd.Text);
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabUserPasswordSettings;
			edtMaxRegeneratedPwd.Focus();
			throw new Exception(Tr.Translate("'Password Regeneration Attempts Amount' contains some illegal characters"));
		}

		aliasServerOptions.SolutionCertPath = edtSolutionCertPath.Text;

		// The read-only report user can be enabled only for SQL Server and is forced to false for
		// every other driver.
		if (alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
			alias.ServerOptions.UseReadOnlyUserForReportExecution = false;
		else
			alias.ServerOptions.UseReadOnlyUserForReportExecution = cbxUseReadOnlyUserForReport.Checked;

		alias.ServerOptions.ValidateADIFParametersForSQLInjection = cbxValidateSqlInjection.Checked;
		alias.ServerOptions.EnableChangesToOwnAuthorization = cbxEnableToOwn.Checked;

		// The sleep times sit on the General page inside the server settings tab. On error both
		// tabControl and tabControl1 are switched so the focused field is visible.
		try {
			alias.ServerOptions.ADIFQueueManagerSleepTime = Int32.Parse(txtAdifServerTime.Text);
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabServerSettings;
			tabControl1.SelectedTab = tabGeneral;
			txtAdifServerTime.Focus();
			throw new Exception(Tr.Translate("The ADIF Queue Manager Sleep Time parameter contains illegal characters."));
		}
		try {
			alias.ServerOptions.EventQueueManagerSleepTime = Int32.Parse(txtEventServerTime.Text);
		} catch (Exception ex) {
			LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);

			tabControl.SelectedTab = tabServerSettings;
			tabControl1.SelectedTab = tabGeneral;
			txtEventServerTime.Focus();
			throw new Exception(Tr.Translate("The Event Queue Manager Sleep Time parameter contains illegal characters."));
		}


		// The authentication settings are copied without checks. The three combos' SelectedItem
		// values are cast straight to their enum types, so each combo must hold values of exactly
		// that type. Each site radio button gives Client when checked and Server otherwise.
		var authConfig = alias.AuthConfiguration;
		authConfig.LogFileName = authLogFile.Text;
		authConfig.AuthenticationMode = (AuthenticationModes)authenticationModes.SelectedItem;
		authConfig.AuthenticationExternalSource = authenticationExtSrc.Text;
		authConfig.AuthenticationSite = authenticationSiteClient.Checked
			? ExecutionSites.Client
			: ExecutionSites.Server;
		authConfig.HttpVariable = httpVariable.Text;
		authConfig.CertificateAttribute = certAttr.Text;
		authConfig.CertificateFormat = (AuthConfiguration.CertFormat)certFormat.SelectedItem;
		authConfig.CertificatePrefix = certPrefix.Text;
		authConfig.CertificateSuffix = certSuffix.Text;
		authConfig.AuthenticationMethod = authenticationMethod.Text;
		authConfig.ActualizationMode = (ActualizationModes)actualizationModes.SelectedItem;
		authConfig.ActualizationExternalSource = actualizationExtSrc.Text;
		authConfig.ActualizationSite = actualizationSiteClient.Checked
			? ExecutionSites.Client
			: ExecutionSites.Server;
		authConfig.CompoundIDProperty = compoundIDProp.Text;
		authConfig.ActualizationMethod = actualizationMethod.Text;
		authConfig.AuthorizationXmlObject = authorizationXmlObject.Text;
		authConfig.AuthorizationMethod = authorizationMethod.Text;

		alias.EnableUserActivityTracking = cbxTrackUsage.Checked;
		alias.TrackUsageDir = edtTrackUsageDir.Text;
		alias.TrackUserLogin = cbxTrackUserLogin.Checked;

		// With no storage type selected, presentation tracking is set to None, and its connection,
		// archive and user-ID settings keep their earlier values.
		if (cmbPresUsageTrack.SelectedItem != null) {
			alias.TrackPresentationUsage = (cmbPresUsageTrack.SelectedItem as
				NamedTObject<PresentationUsageManager.StorageTypes>).Object;
			alias.TrackPresentationUsageConnection = txtTrackPresUsageConn.Text;
			alias.ArchiveRestorePresentationUsage = cbxArchiveRestorePresUsage.Checked;
			alias.TrackPresentaitonUsageUserID = cbxPresTrackUserID.Checked;
		} else
			alias.TrackPresentationUsage = PresentationUsageManager.StorageTypes.None;

		alias.Audit = cbxAudit.Checked;

		alias.Collaboration = cbxCollaboration.Checked;
		
		alias.TeamsWebhookNoAuth = cbxTeamsWebhookNoAuth.Checked;

		// The license key and master alias name are trimmed before storing, unlike most other text
		// fields.
		alias.LicenseKey = txtLicenseKey.Text.Trim();

		alias.MasterAlias = cmbMasterAlias.Text.Trim();

		// The master update mode changes only when an item is selected. Otherwise the previous
		// mode stays.
		if (cmbMasterUpdateMode.SelectedItem != null)
			alias.MasterUpdateMode = (cmbMasterUpdateMode.SelectedItem as NamedTObject<MasterUpdateModes>).Object;

		alias.MasterUpdateFileBasedPermitted = cbxMasterUpdateFileBasedPermitted.Checked;

		alias.MasterDatabasePermitted = chkEnableMasterDatabaseConfig.Checked;
		
		alias.ScanUploadedFilesForMalware = chkScanUploadedFilesForMalware.Checked;

		alias.GenerateMMInfo = chkGenerateAlfaMM.Checked;


		alias.Enable_REST_API_v2 = chkRestApiV2Enabled.Checked;

		// Each list entry carries one RestEndPointMethods value, and SetAccess is called for every
		// entry, checked or not. So the list fully rewrites the permission of each endpoint it
		// shows.
		for (int i = 0; i < labAPIAccess.Items.Count; i++) {
			var check = labAPIAccess.GetItemChecked(i);
			var item = labAPIAccess.Items[i] as NamedTObject<RestEndPointMethods>;
			alias.RestAPIPermissions.SetAccess(item.Object, check);
		}

		// This is reached only when no earlier check has thrown.
		SaveViewVariableList();
	}

	/// <summary>
	/// Copies the logging settings and the per-item grid rows into alias.LogConfig. Numbers that do
	/// not parse fall back to fixed values instead of raising errors: event id 50000, max size 50,
	/// max time 24. Example: "abc" in the event id box stores 50000.
	/// </summary>
	private void PutLogConfig()
	{
		bool activate = cbxActivateLogging.Checked;
		alias.LogConfig.Active = activate;
		alias.LogConfig.LogSourceName = edtLoggingSourceName.Text;
		alias.LogConfig.LogEventId = int.TryParse(edtLoggingEventId.Text, out int id) ? id : 50000;
		alias.LogConfig.TraceDirectory = edtLogFile.Text;
		alias.LogConfig.SeqServerUrl = edtSeqServerUrl.Text;
		alias.LogConfig.SeqApiKey = edtSeqAccessKey.Text;
		alias.LogConfig.RunningEnvironment = cmbRunningEnv.Text;
		alias.LogConfig.LogMaxSize = int.TryParse(edtLogMaxSize.Text, out int max) ? max : 50;
		alias.LogConfig.LogMaxTime = int.TryParse(edtLogMaxTime.Text, out int time) ? time : 24;
		var suffix = cmbLogSuffix.Text;
		// IsNullOrWhiteSpace also covers the null and empty cases, so any blank suffix becomes
		// "Timestamp".
		if (string.IsNullOrEmpty(suffix) || string.IsNullOrWhiteSpace(suffix))
			alias.LogConfig.LogSuffix = "Timestamp";
		else
			alias.LogConfig.LogSuffix = suffix;
		
		// Each grid row's Tag holds a LogItem that is updated in place, so the grid's rows decide
		// which log items change. Column indexes are looked up by name for every row.
		var logConfigData = _logConfigGrid.DataSet;
		foreach (AlfaDataSetRow logConfigRow in logConfigData.Rows) {
			var logItem = logConfigRow.Tag as LogItem;
			// Level text that is not a LogLevelDepth name sets the level to None instead of
			// failing.
			if (!Enum.TryParse(logConfigRow.GetString(logConfigData.GetColIndex("Level"), true),
				out logItem.Level))
				logItem.Level = QuanoLix.LogLevelDepth.None;
			// The File, External and Event flags are each read from their own boolean column of
			// the same row.
			logItem.File = logConfigRow.GetBool(logConfigData.GetColIndex("File"));
			logItem.External = logConfigRow.GetBool(logConfigData.GetColIndex("External"));
			logItem.Event = logConfigRow.GetBool(logConfigData.GetColIndex("Event"));
		}
	}
	#endregion
}
