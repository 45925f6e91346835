/*
 * Copies the settings of one alias, and the server options it holds, into the controls of the
 * alias properties dialog, and decodes the alias's license key into read-only license fields.
 * GetFromAlias reads the alias and manager fields and fills names, master-alias choices, REST
 * permissions, authentication, password policy, usage tracking, database settings and server
 * variables. It calls GetEmailSettingsFromAlias for the mail settings and RescanLicense for the
 * license. Controls backed by ServerOptions are filled only when the alias has options;
 * alias-level fields are filled either way. Most combo boxes here are appended to without being
 * cleared first, so GetFromAlias is meant to run once per dialog instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;
using BellaTra;
using PrideRen;
using MibeNor.Model.Configuration;
using QuanoLix;
using AlfaCore.Authentication;
using AlfaCore.Design;
using AlfaCore.Licensing;
using AlfaCore.Licensing.V5;
using AlfaCore.Rest;
using static AlfaCore.SMTPSSLModes;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace ZalraNo
{
	public partial class AlfaAdminAliasDialog : Form
	{
		/// <summary>
		/// Fills every page of the dialog from the alias field and lists the other aliases from
		/// manager. Each options-dependent block checks options separately, so a null ServerOptions
		/// leaves those controls at their designer defaults. The method ends by loading the server
		/// variables and the license.
		/// </summary>
		private void GetFromAlias()
		{
			Text = "'" + alias.Name + "' properties";
			AlfaServerOptions options = alias.ServerOptions;
			edtOverviewName.Text = alias.Name;
			edtCaption.Text = alias.SolutionCaption;
			edtOverviewSearchIndexDirectory.Text = alias.SearchIndexDir;

			// Runs with true before any option is read, so the remoteDisabledControls group is set
			// the same way whether or not the alias has options.
			SetConfigControlsStatus(remoteDisabledControls, true);
			if (options != null)
			{
				edtOverviewHelpServer.Text = options.HelpServer;
				edtOverviewWebServer.Text = options.WebServer;
				edtOverviewRestServer.Text = options.RestServer;
				GetEmailSettingsFromAlias();
				edtRequestCredentialsUrl.Text = options.RequestCredentialsUrl;
				edtSuggestionUrl.Text = options.SuggestionUrl;
				edtSupportUrl.Text = options.SupportUrl;
				txtDefaultExecTimeout.Text = options.DefaultExecutionTimeout != null ? options.DefaultExecutionTimeout.Value.ToString() : "";
				txtUIExecTimeout.Text = options.UIExecutionTimeout != null ? options.UIExecutionTimeout.Value.ToString() : "";
				txtReportExecTimeout.Text = options.ReportExecutionTimeout != null ? options.ReportExecutionTimeout.ToString() : "";
				txtAdifExecTimeout.Text = options.ADIFExecutionTimeout != null ? options.ADIFExecutionTimeout.ToString() : "";
				txtRestExecTimeout.Text = options.RESTExecutionTimeout != null ? options.RESTExecutionTimeout.ToString() : "";
				txtExpandAdminExecTimeout.Text = options.ExpandAdminExecutionTimeout != null ? options.ExpandAdminExecutionTimeout.ToString() : "";

				// CursorReadSize and the two connection pool limits are written without a null
				// check.
				txtCursorReadSize.Text = options.CursorReadSize.ToString();

                txtDbConMin.Text = options.DatabaseConMin.ToString();
                txtDbConMax.Text = options.DatabaseConMax.ToString();

				cbxRebuildIndicesOnServerStart.Checked = options.RebuildIndicesOnServerStart;

			}

			chkGenerateAlfaMM.Checked = alias.GenerateMMInfo;
			mmDesignTrackChanges.Checked = alias.TrackMMChanges;
			mmDesignTrackChangesPeriod.Text = alias.TrackMMChangesPeriod.ToString();

			txtTestWebServ.Text = alias.TestWebServer;

			// The leading empty entry lets the user choose no master alias. The alias being edited
			// is left out so it cannot be its own master. For example, with aliases A, B and C,
			// editing B whose master is C lists "", A and C, and selects C. If MasterAlias matches
			// no other alias, nothing is selected.
			cmbMasterAlias.Items.Add("");
			for (int i = 0; i < manager.Aliases.Count; i++)
			{
				AlfaMSAlias alfaMSAlias = manager.Aliases[i];
				if (alfaMSAlias.Name != alias.Name)
				{
					cmbMasterAlias.Items.Add(alfaMSAlias.Name);
					if (alfaMSAlias.Name == alias.MasterAlias)
						cmbMasterAlias.SelectedItem = alias.MasterAlias;
				}
			}

			cmbMasterUpdateMode.Items.Add(new NamedTObject<MasterUpdateModes>(Tr.Translate("Complete Updates"),
				MasterUpdateModes.CompleteUpdates));
			cmbMasterUpdateMode.Items.Add(new NamedTObject<MasterUpdateModes>(Tr.Translate("Selective Updates"),
				MasterUpdateModes.SelectiveUpdates));
			// Only CompleteUpdates maps to index 0; every other stored mode shows as Selective
			// Updates, matching the order the two items were added above.
			cmbMasterUpdateMode.SelectedIndex = alias.MasterUpdateMode == MasterUpdateModes.CompleteUpdates ? 0 : 1;
			cbxMasterUpdateFileBasedPermitted.Checked = alias.MasterUpdateFileBasedPermitted;
			chkEnableMasterDatabaseConfig.Checked = alias.MasterDatabasePermitted;

			chkScanUploadedFilesForMalware.Checked = alias.ScanUploadedFilesForMalware;

			chkRestApiV2Enabled.Checked = alias.Enable_REST_API_v2;
			// Enum values whose numeric value is zero are not listed. Each other value is added
			// checked exactly when the alias's RestAPIPermissions grant access to it.
			foreach (var item in EnumExtensions.GetEnumValueWithDescription<RestEndPointMethods>())
				if ((long)item.Object != 0)
					labAPIAccess.Items.Add(item, alias.RestAPIPermissions.HasAccess(item.Object));

			if (options != null)
			{
				cbxServerSettingsIgnoreUserDomain.Checked = options.IgnoreUserDomain;
				cbxServerSettingsSendWebMessageDirect.Checked = options.SendWebMessageDirect;
				cbxAllowRuntimeFonts.Checked = options.AllowRuntimeFonts;
				cbxServerSettingsAllowRelogin.Checked = options.AllowRelogin;

				// Each ExternalAccess option is added and then selected if it equals the stored
				// value. A value matching none of the three leaves the combo with no selection.
				NamedTObject<ExternalAccess> item = new NamedTObject<ExternalAccess>(Tr.Translate("Not Allowed"),
					ExternalAccess.NotAllowed);
				cmbExternalAccess.Items.Add(item);
				if (options.ExternalAccess == ExternalAccess.NotAllowed)
					cmbExternalAccess.SelectedItem = item;

				item = new NamedTObject<ExternalAccess>(Tr.Translate("Allowed as Visitor"), ExternalAccess.AllowedAsVisitor);
				cmbExternalAccess.Items.Add(item);
				if (options.ExternalAccess == ExternalAccess.AllowedAsVisitor)
					cmbExternalAccess.SelectedItem = item;

				item = new NamedTObject<ExternalAccess>(Tr.Translate("Allowed as Authenticated User"),
					ExternalAccess.AllowedAsAuthenticatedUser);

				cmbExternalAccess.Items.Add(item);
				if (options.ExternalAccess == ExternalAccess.AllowedAsAuthenticatedUser)
					cmbExternalAccess.SelectedItem = item;

				cbxServerSettingsAllowAnonymousUsers.Checked = options.AllowAnonymousUser;
				cbxServerSettingsAllowEditObjectColors.Checked = options.AllowEditObjectColors;

				cbxValidateSqlInjection.Checked = options.ValidateADIFParametersForSQLInjection;
				cbxEnableToOwn.Checked = options.EnableChangesToOwnAuthorization;

				// AuthConfiguration is used without a null check, unlike ServerOptions.
				AuthConfiguration authConfig = alias.AuthConfiguration;
				authLogFile.Text = authConfig.LogFileName;
				authenticationModes.Items.Add(AuthModesExt.Database);
				authenticationModes.Items.Add(AuthModesExt.External);
				authenticationModes.Items.Add(AuthModesExt.Windows);
				authenticationModes.Items.Add(AuthModesExt.Cert);
				authenticationModes.Items.Add(AuthModesExt.HttpVar);
				// The stored mode is selected only if it is one of the five items just added.
				authenticationModes.SelectedItem = authConfig.AuthenticationMode;
				authenticationExtSrc.Text = authConfig.AuthenticationExternalSource;
				// Any site other than Client checks the server radio button. The same rule applies
				// to the actualization site below.
				if (authConfig.AuthenticationSite == ExecutionSites.Client)
					authenticationSiteClient.Checked = true;
				else
					authenticationSiteServer.Checked = true;
				httpVariable.Text = authConfig.HttpVariable;

				certAttr.Text = authConfig.CertificateAttribute;
				certFormat.Items.Add(AuthConfiguration.CertFormat.Serial);
				certFormat.Items.Add(AuthConfiguration.CertFormat.IssuerSerial);
				certFormat.SelectedItem = authConfig.CertificateFormat;
				certPrefix.Text = authConfig.CertificatePrefix;
				certSuffix.Text = authConfig.CertificateSuffix;

				authenticationMethod.Text = authConfig.AuthenticationMethod;
				// Runs after all authentication fields are filled, using the stored mode rather
				// than the combo's current selection.
				EnableAuthenticationControls(authConfig.AuthenticationMode);

				actualizationModes.Items.Add(ActualizationModes.None);
				actualizationModes.Items.Add(ActualizationModes.ExternalSource);
				actualizationModes.SelectedItem = authConfig.ActualizationMode;
				actualizationExtSrc.Text = authConfig.ActualizationExternalSource;
				if (authConfig.ActualizationSite == ExecutionSites.Client)
					actualizationSiteClient.Checked = true;
				else
					actualizationSiteServer.Checked = true;
				compoundIDProp.Text = authConfig.CompoundIDProperty;
				actualizationMethod.Text = authConfig.ActualizationMethod;
				EnableActualizationControls(authConfig.ActualizationMode);

				authorizationXmlObject.Text = authConfig.AuthorizationXmlObject;
				authorizationMethod.Text = authConfig.AuthorizationMethod;

				// This method adds no items to cmbHistoryUserName, so that list must already be
				// filled. If setting the stored name throws, the error is logged and the first
				// entry is selected instead, which needs at least one item.
				try
				{
					cmbHistoryUserName.SelectedItem = options.UserTrackingName;
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
					cmbHistoryUserName.SelectedIndex = 0;
				}

				// The items are display strings, so selection works by building the same string
				// for the alias's DocStorageType. EnableStorageTypeControls runs after the path is
				// set.
				cmbDocStorageType.Items.Add(StorageTypeComboItems.GetItemStringByType(DocStorageType.InternalStorage));
				cmbDocStorageType.Items.Add(StorageTypeComboItems.GetItemStringByType(DocStorageType.DefaultIDocFolder));
				cmbDocStorageType.Items.Add(StorageTypeComboItems.GetItemStringByType(DocStorageType.AzureBlob));
				cmbDocStorageType.Items.Add(StorageTypeComboItems.GetItemStringByType(DocStorageType.GoogleBucket));

				cmbDocStorageType.SelectedItem = StorageTypeComboItems.GetItemStringByType(alias.DocStorageType);
				edtDocStoragePath.Text = alias.DocStoragePath;
				EnableStorageTypeControls();

				cbxStackedWizards.Checked = options.StackedWizards;
				cbxServerSettingsRecpProfileExpressViews.Checked = options.UseRecipientsProfileForExpressViews;
				cbxControlClientAliases.Checked = options.ControlClientAliases;
				cbxBroadcasting.Checked = options.Broadcasting;

				GetLogConfig();

				// The read-only report user option exists only for SQL Server. For other drivers
				// it is forced off and disabled, whatever the stored option says.
				if (alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
				{
					cbxUseReadOnlyUserForReport.Checked = false;
					cbxUseReadOnlyUserForReport.Enabled = false;
				}
				else
				{
					cbxUseReadOnlyUserForReport.Checked = alias.ServerOptions.UseReadOnlyUserForReportExecution;
				}

				// txtEmailServerTime was already set in GetEmailSettingsFromAlias; both writes use
				// the same value.
				txtAdifServerTime.Text = alias.ServerOptions.ADIFQueueManagerSleepTime.ToString();
				txtEventServerTime.Text = alias.ServerOptions.EventQueueManagerSleepTime.ToString();
				txtEmailServerTime.Text = alias.ServerOptions.EmailQueueManagerSleepTime.ToString();

			}

			if (options != null)
			{
                cbxClientSettingsSaveRecentObjects.Checked = alias.ServerOptions.SaveRecentObjects;
			}
			
			if (options != null)
			{			
				edtUserPwdInterval.Text = options.PasswordInterval.ToString();
				edtUserPwdMinPwdLen.Text = options.MinimumPasswordLength.ToString();
                edtUserPwdRecentPwdNumber.Text = options.RecentPasswordsNumber.ToString();
				edtUserPwdMinLowerCaseLetters.Text = options.PWDMinLowerCaseLetters.ToString();
				edtUserPwdMinUpperCaseLetters.Text = options.PWDMinUpperCaseLetters.ToString();
				edtUserPwdMinDigits.Text = options.PWDMinDigits.ToString();
				edtUserPwdMinSpecialChars.Text = options.PWDMinSpecialCharacters.ToString();
				edtMaxFailedLogins.Text = options.MaxFailedLogins.ToString();
				edtMaxRegeneratedPwd.Text = options.MaxPwdRegenerations.ToString();
				edtSolutionCertPath.Text = options.SolutionCertPath;
				cbxUserPwdEnforcePwdCriteria.Checked = options.EnforcePasswordCriteria;
				cbxRandomPasswordPerBlock.Checked = options.RandomPasswordPerBlock;
				cbxEnableForgotPass.Checked = options.EnableForgotPass;
				// Applies the stored EnforcePasswordCriteria flag to the
				// enforceSecDisabledControls group, independent of the checkbox just set.
				SetConfigControlsStatus(enforceSecDisabledControls, options.EnforcePasswordCriteria);

				cbxTrackUserLogin.Checked = alias.TrackUserLogin;

				// The checkbox is set before the handler is attached, so the handler does not run
				// for this initial value. That is why the directory controls are enabled
				// explicitly below. From then on, toggling the box keeps both controls in step.
				cbxTrackUsage.Checked = Alias.EnableUserActivityTracking;
				cbxTrackUsage.CheckedChanged += (e, l) =>
					{
						edtTrackUsageDir.Enabled = cbxTrackUsage.Checked;
						btnTrackUsageDir.Enabled = cbxTrackUsage.Checked;
					};
				edtTrackUsageDir.Text = Alias.TrackUsageDir;
				edtTrackUsageDir.Enabled = cbxTrackUsage.Checked;
				btnTrackUsageDir.Enabled = cbxTrackUsage.Checked;

				cbxAudit.Checked = alias.Audit;
				
				cbxCollaboration.Checked = alias.Collaboration;
				cbxTeamsWebhookNoAuth.Checked = alias.TeamsWebhookNoAuth;

				cmbPresUsageTrack.Items.Add(new NamedTObject<PresentationUsageManager.StorageTypes>(Tr.Translate("Deactivated"),
					PresentationUsageManager.StorageTypes.None));
				cmbPresUsageTrack.Items.Add(new NamedTObject<PresentationUsageManager.StorageTypes>(Tr.Translate("Local Database"),
					PresentationUsageManager.StorageTypes.LocalDB));
				cmbPresUsageTrack.Items.Add(new NamedTObject<PresentationUsageManager.StorageTypes>(Tr.Translate("Briritor REST Service"),
					PresentationUsageManager.StorageTypes.AlfaRest));

				// The indexes follow the order of the three items added above: LocalDB selects 1,
				// AlfaRest selects 2, and None or any other value selects 0.
				if (alias.TrackPresentationUsage == PresentationUsageManager.StorageTypes.LocalDB)
					cmbPresUsageTrack.SelectedIndex = 1;
				else if (alias.TrackPresentationUsage == PresentationUsageManager.StorageTypes.AlfaRest)
					cmbPresUsageTrack.SelectedIndex = 2;
				else
					cmbPresUsageTrack.SelectedIndex = 0;

				txtTrackPresUsageConn.Text = alias.TrackPresentationUsageConnection;
				// The connection text is editable only for REST storage. The archive and user-ID
				// options are enabled for any storage type except None.
				txtTrackPresUsageConn.Enabled = (alias.TrackPresentationUsage == PresentationUsageManager.StorageTypes.AlfaRest);
				cbxArchiveRestorePresUsage.Checked = alias.ArchiveRestorePresentationUsage;
				cbxArchiveRestorePresUsage.Enabled = (alias.TrackPresentationUsage != PresentationUsageManager.StorageTypes.None);
				cbxPresTrackUserID.Checked = alias.TrackPresentaitonUsageUserID;
				cbxPresTrackUserID.Enabled = (alias.TrackPresentationUsage != PresentationUsageManager.StorageTypes.None);
			}
			
			// Access modes are listed by enum name, and the current one is selected by matching
			// alias.DatabaseAccess.ToString().
			cmbDbAccess.Items.Add(DatabaseAccessMode.ReadOnly.ToString());
			cmbDbAccess.Items.Add(DatabaseAccessMode.ReadWrite.ToString());
			cmbDbAccess.SelectedItem = alias.DatabaseAccess.ToString();
			cbxRequestBasedConn.Checked = alias.UseRequestBasedConnection;

			edtDBSettingsUserName.Text = alias.DatabaseUserName;
			edtDBSettingsPassword.Text = alias.DatabaseUserPassword;
			edtDBSettingsDatabase.Text = alias.DatabaseFullName;
			cbxDbEncryptConnection.Checked = alias.EncryptConnection;
			cbxDbCleanInvalidChars.Checked = alias.DBCleanInvalidChars;

			// _vars is replaced only when options exist. RescanVarList runs either way, using
			// whatever list _vars already held.
			if (options != null)
				_vars = alias.ServerOptions.ServerVars.GetVarList();
			RescanVarList();

			txtLicenseKey.Text = alias.LicenseKey;
			// Runs after the key is shown. An unreadable key clears txtLicenseKey again inside
			// RescanLicense.
			RescanLicense(alias.LicenseKey);
		}

		/// <summary>
		/// Decodes licenseString and fills the license page. A null or blank string returns without
		/// touching any control. A license that reads correctly fills the fields and returns. A
		/// null or non-AlfaLicense result, or an exception, blanks the fields. A version mismatch
		/// blanks them and shows a red warning.
		/// </summary>
		private void RescanLicense(string licenseString)
		{
			// Clears the key box, all workspace and designer checks, and the text fields. After a
			// failed read, the rejected key is no longer shown.
			void setValuesEmpty()
			{
				txtLicenseKey.Text = "";
				ClearWorkspaces();
				ClearExpandModules();
				txt_customerName.Text = "";
				txt_EnvTypeValue.Text = "";
				txt_LicenseType.Text = "";
				txt_LicenseValidUntil.Text = "";
				txt_LicensedVersion.Text = "";
				txt_InstTypeValue.Text = "";
				check_Partner.Checked = false;
			}

			// IsNullOrWhiteSpace alone already covers null and empty, so the first test adds
			// nothing.
			if (!string.IsNullOrEmpty(licenseString) && !string.IsNullOrWhiteSpace(licenseString))
			{
				try
				{
					// The license is read against the alias's DatabasePath and DatabaseName joined
					// by "+". A key therefore decodes only for the database it was issued for.
					AlfaLicense license = LicenseUtils.ReadLicense(licenseString, alias.DatabasePath + "+" + alias.DatabaseName) as AlfaLicense;
					if (license != null)
					{
						// The ordinal comparison is case-sensitive and exact. For example, "5.1"
						// against "5.10" fails, and so does "5.1" against "5.1.0".
						if (string.Compare(license.Version, license.LicensedApplicationVersion, StringComparison.Ordinal) != 0)
						{
							setValuesEmpty();
							licenseInvalidWarning.ForeColor = System.Drawing.Color.Red;
							licenseInvalidWarning.BackColor = licenseInvalidWarning.BackColor;
							licenseInvalidWarning.Text = "Error: License is not valid.";
							licenseInvalidWarning.Enabled = true;
							licenseInvalidWarning.Visible = true;
							return;
						}
						// Hides a warning that may remain from an earlier invalid key.
						licenseInvalidWarning.Enabled = false;
						licenseInvalidWarning.Visible = false;

						txt_customerName.Text = license.CustomerName;
						// ValidUntil is shown as a years-and-days difference, not as a date.
						txt_LicenseValidUntil.Text = RepresentDateDifferenceAsYearsAndDays(license.ValidUntil);
						txt_LicensedVersion.Text = license.Version;
						txt_EnvTypeValue.Text = license.LicensedEnvironment.GetDescription();
						txt_InstTypeValue.Text = license.InstanceType.GetDescription();
						txt_LicenseType.Text = license.EnvironmentType.GetDescription();

						check_Partner.Checked = license.IsPartner;

						// Clears first so that workspaces or modules from an earlier license do
						// not stay checked.
						ClearWorkspaces();
						ClearExpandModules();

						// Each known product code checks one control; unknown codes are ignored.
						// Codes that repeat simply set the same control again.
						foreach (string productCode in license.Workspaces.Select(w => w.ProductCode))
						{
							switch (productCode)
							{
								case "AFLXX": radio_New_WorkSp_Fastlane.Checked = true; break;
								case "DBPX4": radio_New_WorkSp_Accelerator.Checked = true; break;
								case "ABTEX": check_New_WorkSp_EnterpriseArchitectire.Checked = true; break;
								case "ABTSX": check_New_WorkSp_StrategicPortfolio.Checked = true; break;
								case "ABTCX": check_New_WorkSp_ContractManagement.Checked = true; break;
								case "ABTTX": check_New_WorkSp_TargetArchitecture.Checked = true; break;
								case "ABTLX": check_New_WorkSp_LeanPortfolio.Checked = true; break;
								case "ABTRX": check_New_WorkSp_RiskManagement.Checked = true; break;
							}

							// These module checks sit inside the workspace loop. They are set once
							// per workspace with the same result each time, and are not set at all
							// when the license lists no workspaces, so they stay cleared from the
							// line above.
							check_New_Design_Class.Checked = license.HasExpandModule(ExpandModule.Types.ClassDesigner);
							check_New_Design_Report.Checked = license.HasExpandModule(ExpandModule.Types.ReportDesigner);
							check_New_Design_Presentation.Checked = license.HasExpandModule(ExpandModule.Types.PMDesigner);
							check_New_Design_Icon.Checked = license.HasExpandModule(ExpandModule.Types.IconDesigner);
							check_New_Design_Publication.Checked = license.HasExpandModule(ExpandModule.Types.PublicationDesigner);
							check_New_Design_Workflow.Checked = license.HasExpandModule(ExpandModule.Types.WFDesigner);
							check_New_Design_Survey.Checked = license.HasExpandModule(ExpandModule.Types.SRVDesigner);
							check_New_Design_Diagram.Checked = license.HasExpandModule(ExpandModule.Types.DiagramDesigner);
							check_New_Design_BusinessF.Checked = license.HasExpandModule(ExpandModule.Types.FunctionDesinger);
							check_New_Design_Adif.Checked = license.HasExpandModule(ExpandModule.Types.ADIFDesigner);
							check_New_Design_Admin.Checked = license.HasExpandModule(ExpandModule.Types.AdminDesigner);
							check_New_Design_Util.Checked = license.HasExpandModule(ExpandModule.Types.UtilDesigner);
							check_New_Design_ReusableElem.Checked = license.HasExpandModule(ExpandModule.Types.AEMFDesigner);
							check_New_Design_DataWork.Checked = license.HasExpandModule(ExpandModule.Types.DataWorkbenchDesigner);
						}
						// Returning here skips the final blanking, which is meant only for failed
						// reads.
						return;
					}
				}
				catch
				{
					// After this, execution falls through to the call below, so the fields are
					// blanked a second time with the same result.
					setValuesEmpty();
				}
				// Reached when the read returns null or something other than AlfaLicense, or after
				// an exception.
				setValuesEmpty();
			}
		}

		/// <summary>
		/// Unchecks every workspace control. This runs both before a license's workspaces are
		/// applied and when a license is rejected.
		/// </summary>
		private void ClearWorkspaces()
		{
			radio_New_WorkSp_Fastlane.Checked = false;
			radio_New_WorkSp_Accelerator.Checked = false;

			check_New_WorkSp_EnterpriseArchitectire.Checked = false;
			check_New_WorkSp_StrategicPortfolio.Checked = false;
			check_New_WorkSp_ContractManagement.Checked = false;
			check_New_WorkSp_TargetArchitecture.Checked = false;
			check_New_WorkSp_LeanPortfolio.Checked = false;
			check_New_WorkSp_RiskManagement.Checked = false;
		}

		/// <summary>
		/// Unchecks every designer module control. It runs in the same two cases as
		/// ClearWorkspaces.
		/// </summary>
		private void ClearExpandModules()
		{
			check_New_Design_Class.Checked = false;
			check_New_Design_Report.Checked = false;
			check_New_Design_Presentation.Checked = false;
			check_New_Design_Icon.Checked = false;
			check_New_Design_Publication.Checked = false;
			check_New_Design_Workflow.Checked = false;
			check_New_Design_Survey.Checked = false;
			check_New_Design_Diagram.Checked = false;
			check_New_Design_BusinessF.Checked = false;
			check_New_Design_Adif.Checked = false;
			check_New_Design_Admin.Checked = false;
			check_New_Design_Util.Checked = false;
			check_New_Design_ReusableElem.Checked = false;
			check_New_Design_DataWork.Checked = false;
		}
		
		/// <summary>
		/// Fills the mail page from ServerOptions and does nothing when there are none. Only the
		/// fields of the stored mail mode are loaded; the other mode's controls keep their current
		/// contents.
		/// </summary>
		private void GetEmailSettingsFromAlias()
		{
			AlfaServerOptions options = alias.ServerOptions;
			if (options != null)
			{
				edtOverviewSendEMailTimeout.Text = options.SendEMailTimeout.ToString();
				txtMailsPerMinute.Text = options.SendEMailMaxPerMinute.ToString();
				txtEmailServerTime.Text = alias.ServerOptions.EmailQueueManagerSleepTime.ToString();
				edtServerSettingsSystemMailAccount.Text = alias.ServerOptions.SystemMailAccount;
				edtServerSettingsTestMailAccount.Text = alias.ServerOptions.TestMailAccount;
				edtServerSettingsFailoverMailAccount.Text = alias.ServerOptions.FailoverMailAccount;

				// Unlike most combos in GetFromAlias, this list is cleared first, so repeated
				// calls do not add duplicates. The SSL mode list below works the same way.
				cmbEmailMode.Items.Clear();
				cmbEmailMode.Items.Add(new NamedTObject<EmailModes.EmailModesEnum>(EmailModes.GetTranslation(EmailModes.EmailModesEnum.SMTP), EmailModes.EmailModesEnum.SMTP));
				cmbEmailMode.Items.Add(new NamedTObject<EmailModes.EmailModesEnum>(EmailModes.GetTranslation(EmailModes.EmailModesEnum.MSGraphAPI), EmailModes.EmailModesEnum.MSGraphAPI));
				// Two items were just added, so SMTP selects 0 and any other stored mode selects
				// 1, the Graph API entry.
				cmbEmailMode.SelectedIndex = (options.EmailMode == EmailModes.EmailModesEnum.SMTP) || (cmbEmailMode.Items.Count < 2) ? 0 : 1;

				if (options.EmailMode == EmailModes.EmailModesEnum.MSGraphAPI)
				{
					// AzureApp and MSGraphProxy are read without null checks whenever Graph API
					// mode is stored.
					edtAzureTenantID.Text = options.AzureApp.TenantID;
					edtAzureClientID.Text = options.AzureApp.ClientID;
					edtAzureClientSecret.Text = options.AzureApp.ClientSecret;

					edtProxyUser.Text = options.MSGraphProxy.User;
					edtProxyPassword.Text = options.MSGraphProxy.Psw;
					edtProxyUrl.Text = options.MSGraphProxy.Url;
					edtProxyDomain.Text = options.MSGraphProxy.Domain;
					chkBypassOnLocal.Checked = options.MSGraphProxy.Bypassonlocal;
				}

				if (options.EmailMode == EmailModes.EmailModesEnum.SMTP)
				{
					edtOverviewSMTPServer.Text = options.SMTPConfig.Host;
					edtSMTPPort.Text = options.SMTPConfig.Port.ToString();
					chkEnableSMTPAuthentication.Checked = options.SMTPConfig.EnableAuthentication;
					// With authentication off, the user and password boxes are disabled and left
					// unfilled. The else branch fills them but does not enable them.
					if (!chkEnableSMTPAuthentication.Checked)
					{
						edtSMTPUser.Enabled = false;
						edtSMTPPassword.Enabled = false;
					}
					else
					{
						edtSMTPUser.Text = options.SMTPConfig.UserName;
						edtSMTPPassword.Text = options.SMTPConfig.Password;
					}

					cmbSSLMode.Items.Clear();
					cmbSSLMode.Items.Add(new NamedTObject<SMTPSSLModesEnum>(SMTPSSLModes.GetTranslation(SMTPSSLModesEnum.None), SMTPSSLModesEnum.None));
					cmbSSLMode.Items.Add(new NamedTObject<SMTPSSLModesEnum>(SMTPSSLModes.GetTranslation(SMTPSSLModesEnum.SSL), SMTPSSLModesEnum.SSL));
					cmbSSLMode.Items.Add(new NamedTObject<SMTPSSLModesEnum>(SMTPSSLModes.GetTranslation(SMTPSSLModesEnum.TLS), SMTPSSLModesEnum.TLS));
					// Starts at None and moves only for SSL or TLS. Any other mode returned by
					// GetSSLMode shows as None.
					cmbSSLMode.SelectedIndex = 0;
					SMTPSSLModesEnum sslMode = options.SMTPConfig.GetSSLMode();
					if (sslMode == SMTPSSLModesEnum.SSL) cmbSSLMode.SelectedIndex = 1;
					if (sslMode == SMTPSSLModesEnum.TLS) cmbSSLMode.SelectedIndex = 2;
				}

				// Runs after all fields are filled, using the stored mode rather than the combo's
				// selection.
				RefreshEmailModeControls(options.EmailMode);
			}
		}
		
	}
}
