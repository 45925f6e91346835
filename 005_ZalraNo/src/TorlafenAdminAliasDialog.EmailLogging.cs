/*
 * Copies the dialog's email settings into the alias's server options, and loads the alias's
 * logging configuration into the dialog's controls and grid. The email part parses and checks the
 * fields in a fixed order. On the first failure it logs the cause, switches to the matching tab,
 * focuses the control and throws, so fields handled earlier stay written. The logging part enables
 * its edit controls only while logging is active. It picks Seq as the external log type when
 * either Seq value is set, and hands the grid a five-column data set with one row per log subject.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using static AlfaCore.EmailModes;
using static AlfaCore.SMTPSSLModes;

using BellaTra;

namespace ZalraNo {
	public partial class AlfaAdminAliasDialog: Form {
		/// <summary>
		/// Copies the dialog fields into the alias server options in order. The first bad field
		/// selects its tab, focuses it and throws a TorlafenCoreException. Fields handled before it
		/// keep their new values.
		/// </summary>
		private void PutEmailSettingsIntoAlias() {

			// Every assignment below writes into this options object.
			AlfaServerOptions? options = @alias.ServerOptions;

			try {
				// int.Parse throws on empty or non-numeric text. That exception and the range
				// check below both land in the catch, which logs the original error and throws one
				// translated message. The value is assigned before the check, so a rejected "0" is
				// already stored.
				options.SendEMailTimeout = int.Parse(edtOverviewSendEMailTimeout.Text);

				if (options.SendEMailTimeout < 1)
					throw new AlfaCoreException(Tr.Translate("The Send Email Timeout parameter is invalid."));
			}
			catch (Exception E) {
				LogHelper.WriteDebug(LogSubjects.General, E.Message, E);
				tabControl.SelectedTab = tabOverview;
				edtOverviewSendEMailTimeout.Focus();
				throw new AlfaCoreException(Tr.Translate("The Send Email Timeout parameter is invalid."));
			}

			try {
				// Same pattern as the timeout, with a minimum of 1 mail per minute.
				options.SendEMailMaxPerMinute = int.Parse(txtMailsPerMinute.Text);

				if (options.SendEMailMaxPerMinute < 1)
					throw new AlfaCoreException(Tr.Translate("The Max. Emails per Minute setting is invalid."));
			}
			catch (Exception E) {
				LogHelper.WriteDebug(LogSubjects.General, E.Message, E);
				tabControl.SelectedTab = tabOverview;
				txtMailsPerMinute.Focus();
				throw new AlfaCoreException(Tr.Translate("The Max. Emails per Minute setting is invalid."));
			}

			try {
				// The minimum here is 1000, so "999" is rejected and "1000" is accepted.
				options.EmailQueueManagerSleepTime = int.Parse(txtEmailServerTime.Text);

				if (options.EmailQueueManagerSleepTime < 1000)
					throw new AlfaCoreException(Tr.Translate("The value of the Email Queue Manager Sleep Time attribute is invalid."));
			}
			catch (Exception E) {
				LogHelper.WriteDebug(LogSubjects.General, E.Message, E);
				tabControl.SelectedTab = tabOverview;
				txtEmailServerTime.Focus();
				throw new AlfaCoreException(Tr.Translate("The value of the Email Queue Manager Sleep Time attribute is invalid."));
			}

			// Blank or whitespace-only text skips validation, and the field is still stored below.
			if (!string.IsNullOrEmpty(edtServerSettingsSystemMailAccount.Text.Trim())) {
				// check if mail address is valid
				try {
					SecurityUtils.ValidateEMail(edtServerSettingsSystemMailAccount.Text.Trim());
				}
				catch (Exception E) {
					LogHelper.WriteDebug(LogSubjects.General, E.Message, E);
					tabControl.SelectedTab = tabServerSettings;
					edtServerSettingsSystemMailAccount.Focus();
					throw new AlfaCoreException(Tr.Translate("The System Mail Account parameter' contains an incorrect email address."));
				}
			}

			// Stored exactly as typed, without trimming and even when empty.
			options.SystemMailAccount = edtServerSettingsSystemMailAccount.Text;


			if (!string.IsNullOrEmpty(edtServerSettingsTestMailAccount.Text.Trim())) {
				// check if mail address is valid
				try {
					SecurityUtils.ValidateEMail(edtServerSettingsTestMailAccount.Text.Trim());
				}
				catch (Exception E) {
					LogHelper.WriteDebug(LogSubjects.General, E.Message, E);
					tabControl.SelectedTab = tabServerSettings;
					edtServerSettingsTestMailAccount.Focus();
					throw new AlfaCoreException(Tr.Translate("The Test Mail Account parameter contains an incorrect email address."));
				}
			}

			options.TestMailAccount = edtServerSettingsTestMailAccount.Text;


			if (!string.IsNullOrEmpty(edtServerSettingsFailoverMailAccount.Text.Trim())) {
				// check if mail address is valid
				try {
					SecurityUtils.ValidateEMail(edtServerSettingsFailoverMailAccount.Text.Trim());
				}
				catch (Exception E) {
					LogHelper.WriteDebug(LogSubjects.General, E.Message, E);
					tabControl.SelectedTab = tabServerSettings;
					edtServerSettingsFailoverMailAccount.Focus();
					throw new AlfaCoreException(Tr.Translate("The Failover Mail Account parameter contains an incorrect email address."));
				}
			}

			options.FailoverMailAccount = edtServerSettingsFailoverMailAccount.Text;

			// The "as" cast yields null when no item is selected or the item has another type. In
			// that case the email mode and all mode-specific settings are left unchanged.
			var emailMode = cmbEmailMode.SelectedItem as NamedTObject<EmailModesEnum>;
			if (emailMode != null) {
				options.EmailMode = emailMode.Object;
				// The Graph mode writes the Azure app and proxy values and leaves SMTPConfig
				// untouched.
				if (emailMode.Object == EmailModesEnum.MSGraphAPI) {
					options.AzureApp.TenantID = edtAzureTenantID.Text;
					options.AzureApp.ClientID = edtAzureClientID.Text;
					options.AzureApp.ClientSecret = edtAzureClientSecret.Text;
					options.MSGraphProxy.User = edtProxyUser.Text;
					options.MSGraphProxy.Psw = edtProxyPassword.Text;
					options.MSGraphProxy.Url = edtProxyUrl.Text;
					options.MSGraphProxy.Domain = edtProxyDomain.Text;
					options.MSGraphProxy.Bypassonlocal = chkBypassOnLocal.Checked;
				}
				if (emailMode.Object == EmailModesEnum.SMTP) {
					options.SMTPConfig.Host = edtOverviewSMTPServer.Text;
					// An empty port field keeps the default 25. For example, "587" parses to 587,
					// and "abc" fails TryParse and throws. No exception is raised by TryParse, so
					// nothing is logged on this path.
					int smtpPort = 25;
					if (!string.IsNullOrEmpty(edtSMTPPort.Text)) {
						if (!(int.TryParse(edtSMTPPort.Text, out smtpPort))) {
							tabControl.SelectedTab = tabServerSettings;
							edtSMTPPort.Focus();
							throw new AlfaCoreException(Tr.Translate("The SMTP Port parameter is not valid."));
						}
					}
					options.SMTPConfig.Port = smtpPort;
					options.SMTPConfig.UserName = edtSMTPUser.Text;
					options.SMTPConfig.Password = edtSMTPPassword.Text;
					SMTPSSLModesEnum sMTPSSLModes = SMTPSSLModesEnum.None;
					// Index 1 maps to SSL and index 2 to TLS, both with EnableSSL true. Any other
					// index, including -1 for no selection, gives None with EnableSSL false.
					if (cmbSSLMode.SelectedIndex == 1) {
						options.SMTPConfig.EnableSSL = true;
						sMTPSSLModes = SMTPSSLModesEnum.SSL;
					}
					else if (cmbSSLMode.SelectedIndex == 2) {
						options.SMTPConfig.EnableSSL = true;
						sMTPSSLModes = SMTPSSLModesEnum.TLS;
					}
					else {
						options.SMTPConfig.EnableSSL = false;
						sMTPSSLModes = SMTPSSLModesEnum.None;
					}
					options.SMTPConfig.SslMode = sMTPSSLModes;
					options.SMTPConfig.EnableAuthentication = chkEnableSMTPAuthentication.Checked;

					// Choosing SMTP clears the Azure tenant, client ID and secret. The proxy
					// fields keep their values.
					options.AzureApp.TenantID = "";
					options.AzureApp.ClientID = "";
					options.AzureApp.ClientSecret = "";
				}


			}

		}

		/// <summary>
		/// Fills the logging controls from alias.LogConfig and builds the per-subject grid. It does
		/// not write anything back to the alias.
		/// </summary>
		private void GetLogConfig() {
			cbxActivateLogging.Checked = alias.LogConfig.Active;
			edtLoggingSourceName.Text = alias.LogConfig.LogSourceName;
			// Each editable logging control is enabled only while logging is active. Its text is
			// still loaded when logging is inactive.
			edtLoggingSourceName.Enabled = alias.LogConfig.Active;
			edtLoggingEventId.Text = alias.LogConfig.LogEventId.ToString();
			edtLoggingEventId.Enabled = alias.LogConfig.Active;
			edtLogFile.Enabled = alias.LogConfig.Active;
			edtLogFile.Text = alias.LogConfig.TraceDirectory;
			edtLogMaxTime.Enabled = alias.LogConfig.Active;
			edtLogMaxTime.Text = alias.LogConfig.LogMaxTime.ToString();
			edtLogMaxSize.Enabled = alias.LogConfig.Active;
			edtLogMaxSize.Text = alias.LogConfig.LogMaxSize.ToString();
			cmbLogSuffix.Enabled = alias.LogConfig.Active;
			cmbLogSuffix.Text = alias.LogConfig.LogSuffix;
			// An empty or whitespace-only suffix is shown as "Timestamp". Any other value is shown
			// as stored.
			if (string.IsNullOrEmpty(alias.LogConfig.LogSuffix) || string.IsNullOrWhiteSpace(alias.LogConfig.LogSuffix))
				cmbLogSuffix.Text = "Timestamp";
			else
				cmbLogSuffix.Text = alias.LogConfig.LogSuffix;
			// Either a Seq URL or a Seq key alone is enough to show the type as "Seq". Otherwise
			// all four Seq fields are shown as empty.
			if (string.IsNullOrWhiteSpace(alias.LogConfig.SeqServerUrl) == false || string.IsNullOrWhiteSpace(alias.LogConfig.SeqApiKey) == false) {
				cmbExternalLogType.Text = "Seq";
				edtSeqServerUrl.Text = alias.LogConfig.SeqServerUrl;
				edtSeqAccessKey.Text = alias.LogConfig.SeqApiKey;
				cmbRunningEnv.Text = alias.LogConfig.RunningEnvironment;
			}
			else {
				cmbExternalLogType.Text = "";
				edtSeqServerUrl.Text = "";
				edtSeqAccessKey.Text = "";
				cmbRunningEnv.Text = "";
			}

			//	Initialize the data set:
			var dataSet = new AlfaDataSet();
			// The column names given here are the keys that GetColIndex and SetValue use below.
			dataSet.AddColumn("Subject", AlfaValueType.Text, true);
			dataSet.AddColumn("Level", AlfaValueType.Text, true);
			dataSet.AddColumn("File", AlfaValueType.Boolean, true);
			dataSet.AddColumn("External", AlfaValueType.Boolean, true);
			dataSet.AddColumn("Event", AlfaValueType.Boolean, true);

			//	Initialize the Information:
			dataSet.Info = new AlfaDataSetInfo();
			// Only Subject is marked read-only, so the grid can edit the level and the three
			// output flags.
			dataSet.Info.CreateColInfo(Tr.Translate("Subject"), dataSet.GetColIndex("Subject")).ReadOnly = true;
			// Level values are limited to _levelRange and shown at width 50. The boolean columns
			// use width 30.
			dataSet.Info.CreateColInfo(Tr.Translate("Level"), dataSet.GetColIndex("Level"), 50, false).Range = _levelRange;
			dataSet.Info.CreateColInfo(Tr.Translate("File"), dataSet.GetColIndex("File"), 30, false);
			dataSet.Info.CreateColInfo(Tr.Translate("External"), dataSet.GetColIndex("External"), 30, false);
			dataSet.Info.CreateColInfo(Tr.Translate("Event"), dataSet.GetColIndex("Event"), 30, false);

			//	Load the grid:
			foreach (var item in EnumCommonExtensions.ToEnumerable<LogSubjects>().Where(item => item != LogSubjects.None && item != LogSubjects.Server)) {
				var curLogItem = alias.LogConfig.GetItemOrDefault(item);
				var row = dataSet.AddEmptyRow();
				// The config item is kept on the row, so each grid row stays tied to its LogConfig
				// entry.
				row.Tag = curLogItem;

				dataSet.SetValue(row, "Subject", curLogItem.Subject.ToString());
				dataSet.SetValue(row, "Level", curLogItem.Level.ToString());
				dataSet.SetValue(row, "File", curLogItem.File);
				dataSet.SetValue(row, "External", curLogItem.External);
				dataSet.SetValue(row, "Event", curLogItem.Event);
			}

			// The grid is refreshed after the data set is assigned, and the form is resized after
			// the grid is loaded.
			_logConfigGrid.SetDataSet(dataSet);
			_logConfigGrid.Refresh();

			AlfaResizeableForm.ForceResize(this);
		}
	}
}
