/*
 * Menu handlers of the developer main form for maintenance tasks. They export translations to a
 * binary file, clear license rows, and rebuild license template instances from an XML definition,
 * adding optional evaluation copies. They enable menu items from developer mode, user rights and
 * the expand change state, list cockpit value controls that lack display properties, and push the
 * standard meta-model from a master database through an update file. They also open the
 * anonymization, class capability and vocabulary history dialogs. Most handlers share the form's
 * MS model source, devMode and password state, and several close it with CloseModelSource and
 * reopen it through OpenModelSource with login info built from the current alias.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DB;
using AlfaCore.Design;
using ZendeLin;
using BellaTra;
using AlfaWin;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using AlfaDesign;
using PrideRen;
using Microsoft.Extensions.Logging;
using StackExchange.Redis.Extensions.Core.Extensions;
using Microsoft.Extensions.Options;
using static EvlaVex.License.AlfaDbLicenseCommon;
using AlfaCore.Licensing;

namespace EvlaVex
{
	public partial class AlfaDeveloperMainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Translations export to custom LocTr file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCreateLocalTrFile(object sender, System.EventArgs e)
        {
            // There is no finally block, so each path resets the wait cursor itself: the success
            // path before the message box, the catch block before the error dialog.
            try
            {
                Cursor = Cursors.WaitCursor;
                // A new translation manager on MS reads the translations and gathers every
                // vocabulary into one array, which is the whole content written to the file.
                AlfaVocabularyArray avaAllVocabularies = new AlfaTranslationManager(MS).ReadTranslations(false).GetAllVocabularies();
                // The file name is fixed and the file sits in the application base directory, so
                // every export targets the same path.
                string aLocTrsFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocTr.bin");
                LocTr.SaveIntoFile(avaAllVocabularies, aLocTrsFilePath);
                // The cursor is restored before the confirmation so the message box is not shown
                // under a wait cursor.
                Cursor = Cursors.Default;
                AlfaGui.ShowInfo(Tr.Translate("The custom translation has been transferred to the Briritor Administrator."));
            }
            catch (System.Exception anException)
            {
                // The failure can happen after the wait cursor was set, so it is reset here before
                // the error is shown.
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, anException);
            }
        }

        /// <summary>
        /// Restarts the model source with a login built from the current session. In Expand mode
        /// with a known runtime user, that user's name and the form's stored password are reused;
        /// otherwise a system administrator login for the same alias is used. The login is built
        /// before CloseModelSource, so its alias and user come from the session being closed.
        /// </summary>
        private void ReopenDatabase()
        {
            AlfaLoginInfo anInfo = null;

            if (devMode == DeveloperMode.Expand &&
                AlfaRunTimeEnv.ModelSource.User != null)
            {
                anInfo = new AlfaLoginInfo(MS.Alias,
                                           AlfaRunTimeEnv.ModelSource.User.Name,
                                           password);
            }
            else
            {
                anInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(MS.Alias);
            }

            CloseModelSource();
            // Set after both branches, so password checking is off for the reopen whichever kind
            // of login was built.
            anInfo.IsCheckPassword = false;
            OpenModelSource(anInfo);
        }

		/// <summary>
		/// Removes every row of the license table with one raw SQL statement, with no confirmation.
		/// A failure is only written to the license log; the user sees no message.
		/// </summary>
		private void OnClearLicense(object sender, EventArgs e)
		{
			try
			{
				const string clearLicenseStatement = "DELETE FROM ALFA_LICENSE";
				MS.Context.ModelSource.DB.ExecuteSql(clearLicenseStatement);
			}
			catch (System.Exception exception)
			{
				LogHelper.WriteError(LogSubjects.License, $"Error while deleting license content {exception}");
			}
		}
		/// <summary>
		/// Rebuilds license template instances from the XML definition. It returns silently when
		/// the template class is missing. Existing templates are deactivated before the XML
		/// definition is looked up, so a missing definition leaves them all inactive with nothing
		/// new created. Instances are created inside an in-memory transaction that starts after
		/// deserialization and is ended even when the deserialized result is null.
		/// </summary>
		private void OnReadLicenseTemplateXML(object sender, EventArgs e)
		{
			AlfaClass anLicTemplateClass = MS.Context.FindClassByName(AlfaLicenseTemplateClassName);
			if (anLicTemplateClass == null)
			{
				return;
			}

			// Existing rows are kept and only flagged inactive; the new instances below are added
			// next to them.
			SoftDeleteExistingLicTemplates(anLicTemplateClass);
			// get data from XML config file
			AlfaXmlObject xobj = MS.Context.ModelSource.ViewManager.GetXmlObjectDef(AlfaLicenseTemplatesDefName);
			if (xobj == null)
			{
				return;
			}
			// A null result skips all instance creation, but the transaction below is still
			// started and ended.
			AlfaLicenseTemplates xmlWsiDef = XmlSerializableUtils.DeserializeFromXml<AlfaLicenseTemplates>(xobj.XmlDef);
			MS.Context.ModelSource.StartInMemoryTransaction(true);
			if (xmlWsiDef != null)
			{
				AlfaLicenseTemplate[] anLicenseTemplates = xmlWsiDef.AlfaLicenseTemplateItems;

				if (anLicenseTemplates != null)
				{
					// Each template item yields one instance, plus a second evaluation instance
					// when the item asks for one.
					anLicenseTemplates.ToList().ForEach(item =>
					{
                      AlfaInstance instance = MS.Context.ModelSource.CreateInstance(anLicTemplateClass);
                      instance.PutValue(AlfaLicenseNamePropName, item.Name);
                      instance.PutValue(AlfaLicenseDescriptionPropName, item.Description);
						// The detail XML is passed through ToReplaceXmlAtrrString before storing,
						// while the parameter XML below is stored exactly as serialized.
						string licenseDetailXML = XmlSerializableUtils.SerializeToXml(item.AlfaLicenseDetail, Encoding.UTF8);
                      instance.PutValue(AlfaLicenseTemplatePropName, LicenseCommon.ToReplaceXmlAtrrString(licenseDetailXML));
						var paramXml = XmlSerializableUtils.SerializeToXml(item.ParametersList, Encoding.UTF8);
                      instance.PutValue(AlfaLicenseParamPropName, paramXml);
                      instance.PutValue(AlfaLicenseActivePropName, item.Active);

                      // This call runs after the main instance has its values. It changes the
                      // item's ParametersList and license category, so the main instance keeps the
                      // values serialized above, and its reference can be stored as the
                      // evaluation's source.
                      CreateEvaluationTemplate(anLicTemplateClass, instance.Reference, item);


					});
				}
			}

            MS.Context.ModelSource.EndInMemoryTransaction(true, false);
		}

        /// <summary>
        /// Creates a second template instance named after the original with "-Evaluation" appended,
        /// linked to the source instance. Parameters that have a non-blank EvaluationValue are
        /// removed from the parameter list and substituted into the detail XML; the others stay as
        /// parameters. Example: parameters A (EvaluationValue "30") and B (blank) give Parameters
        /// XML holding only B and detail XML with every "A" replaced by "30". Returns without
        /// creating anything when CreateEvaluation is false.
        /// </summary>
        private void CreateEvaluationTemplate(AlfaClass anLicTemplateClass, AlfaReference anSrcRef, AlfaLicenseTemplate anLicTemplate)
        {
            if (!anLicTemplate.CreateEvaluation) return;

            AlfaInstance instance = MS.Context.ModelSource.CreateInstance(anLicTemplateClass);
            string aEvalTemplateName = anLicTemplate.Name;
            aEvalTemplateName += "-Evaluation";

            instance.PutValue("Name", aEvalTemplateName);
            instance.PutValue("Description", anLicTemplate.Description);

            // Dictionary.Add throws ArgumentException if two parameters share a name and both have
            // evaluation values; the exception leaves this method and the enclosing ForEach.
            Dictionary<string, string> dtEvaluationParams = new();
            List<AlfaLicenseTemplateParameter> lstParams = [];
            anLicTemplate.ParametersList.ParameterList.ToList().ForEach(item =>
            {
                if (!string.IsNullOrWhiteSpace(item.EvaluationValue))
                {
                    dtEvaluationParams.Add(item.Name, item.EvaluationValue);
                }
                else
                {
                    lstParams.Add(item);
                }
            });

            // Replaces the list on the caller's template object, not on a copy, so the item passed
            // in is changed after this call.
            anLicTemplate.ParametersList = new AlfaLicenseTemplateParameters { ParameterList = lstParams.ToArray() };

            var paramXml = XmlSerializableUtils.SerializeToXml(anLicTemplate.ParametersList, Encoding.UTF8);
            instance.PutValue("Parameters", paramXml);

            // Also changes the caller's detail object; the category is set before serialization so
            // the evaluation XML carries it.
            anLicTemplate.AlfaLicenseDetail.LicenseCategory = LicenseMode.Evaluation;
            string licenseDetailXML = XmlSerializableUtils.SerializeToXml(anLicTemplate.AlfaLicenseDetail, Encoding.UTF8);

            foreach (var parameter in dtEvaluationParams)
            {
                // This is a plain substring replacement over the whole XML text, so a parameter
                // name is replaced wherever it occurs, and replacements run in dictionary order.
                licenseDetailXML = licenseDetailXML.Replace(parameter.Key, parameter.Value);
            }

            // The property names here are string literals, while the main instance is filled
            // through the shared constants.
            instance.PutValue("SourceREFSTR", anSrcRef);
            instance.PutValue("TemplateXML", LicenseCommon.ToReplaceXmlAtrrString(licenseDetailXML));
            instance.PutValue("IsActive", anLicTemplate.Active);
        }

		/// <summary>
		/// Marks every row that has template XML as inactive with one UPDATE on the class's table;
		/// rows are not removed. The table name comes from the class metadata.
		/// </summary>
		private void SoftDeleteExistingLicTemplates(AlfaClass anLicTemplateClass)
		{
			string updateInstancesStatement = $"UPDATE {anLicTemplateClass.DBTableName} SET ISACTIVE = 'false' where TEMPLATEXML IS NOT NULL";
			MS.Context.ModelSource.DB.ExecuteSql(updateInstancesStatement);
		}


		private void OnGetUniqueDbSystemIdentifier(object sender, EventArgs e)
		{
            // Shown modally; nothing is read back from the form afterwards.
            License.GetUniqueSystemIdentifierForm anForm = new License.GetUniqueSystemIdentifierForm();
			anForm.ShowDialog();
			
		}

		private void OnDBUserRightsManager(object sender, EventArgs e)
		{
			// Runs only when the database supplies a rights manager; a null manager makes the
			// handler do nothing.
			var manager = AlfaRunTimeEnv.ModelSource.DB.CreateAlfaDatabaseUserRightsManager();
			if (manager != null)
            {
				var users = manager.GetUsers();
				// The role and permission lookups use the fixed user name "test".
				var roles = manager.GetDbRolesForUser("test");
				var perms = manager.GetDbObjectPermissionsForUser("test");
			}
		}

		/// <summary>
		/// Enabled only when the user has meta-model access, an alias with a non-blank master alias
		/// is set, the expand state is unchanged, and either developer mode is on or the alias
		/// permits the master database.
		/// </summary>
		private void EnUpdateMMConfigFromMaster(ToolStripItem anItem)
		{
			anItem.Enabled = _hasMetaModelMenuAccess && MS?.Alias != null && _isUnchanged && !string.IsNullOrWhiteSpace(MS.Alias.MasterAlias)
				&& (devMode == DeveloperMode.Developer || MS.Alias.MasterDatabasePermitted);
		}

		/// <summary>
		/// True only when the model source has a database and an expand manager with no pending
		/// changes, so gated items turn off while expand changes are unsaved.
		/// </summary>
		private bool _isUnchanged => MS?.DB != null && MS.ExpandManager != null && !MS.ExpandManager.Changed;
		/// <summary>
		/// Developer mode skips the rights check; in other modes the current user's expand rights
		/// for the managers menu decide.
		/// </summary>
		private bool _hasManagerMenuAccess => devMode == DeveloperMode.Developer || MS.User.UserPermissions.HasExpandAccess(ExpandModule.Types.ManagersMenu);
		private bool _hasMetaModelMenuAccess => devMode == DeveloperMode.Developer || MS.User.UserPermissions.HasExpandAccess(ExpandModule.Types.ClassDesigner);
		/// <summary>
		/// Global access is checked against the ClassDesigner right, the same right used for
		/// meta-model access.
		/// </summary>
		private bool _hasGlobalMenuAccess => devMode == DeveloperMode.Developer || MS.User.UserPermissions.HasExpandAccess(ExpandModule.Types.ClassDesigner);

        /// <summary>
        /// Root menus are always enabled; their child items are gated by the enablers below.
        /// </summary>
        private void EnManagerRootMenu(ToolStripItem anItem)
        {
            anItem.Enabled = true;
        }
        private void EnMetaModelRootMenu(ToolStripItem anItem)
        {
            anItem.Enabled = true;
        }
        private void EnGlobalRootMenu(ToolStripItem anItem)
        {
            anItem.Enabled = true;
        }

        private void EnManagerMenu(ToolStripItem anItem)
        {
            anItem.Enabled = _isUnchanged && _hasManagerMenuAccess;
        }
        /// <summary>
        /// Meta-model items need both an unchanged expand state and ClassDesigner rights.
        /// </summary>
        private void EnMetaModelMenu(ToolStripItem anItem)
		{
			anItem.Enabled = _isUnchanged && _hasMetaModelMenuAccess;
		}
        private void EnGlobalMenu(ToolStripItem anItem)
        {
            anItem.Enabled = _isUnchanged && _hasGlobalMenuAccess;
        }

        /// <summary>
        /// Migration items are loaded only when the item goes from disabled to enabled, so repeated
        /// enable checks do not reload them.
        /// </summary>
        private void EnConfigInstanceMigration(ToolStripItem anItem)
        {
            var previousState = anItem.Enabled;
            anItem.Enabled = _isUnchanged && _hasGlobalMenuAccess && MS != null && MS.MultiCultureManager.DefaultCulture.BaseCulture != 127;
            if (anItem.Enabled && !previousState){
                LoadMigrationConfigurationTextMenuItems(anItem);
            }
        }

		/// <summary>
		/// Walks every object view, its cockpits and their controls, and lists each Property value
		/// control bound to a reference property whose ShowProps is blank. Cockpits without a view
		/// definition or with an unknown class, and controls without a value control definition or
		/// with an unknown property, are skipped. The result is shown as text, one line per match,
		/// and is empty when nothing matches.
		/// </summary>
		private void OnFindEmptyCockpitValueControlPropName(object sender, EventArgs e)
		{
            
			var stringBuilder = new StringBuilder();
			var viewManager = MS.ViewManager;
            for (var i = 0; i < viewManager.ObjectViews.Count; i++)
            {
                var objectView = viewManager.ObjectViews[i];
                for (var j = 0; j < objectView.Cockpits.Count; j++)
                {
                    var cockpitDef = objectView.Cockpits[j];
                    if (cockpitDef.ViewDef == null) continue;
					var objectClass = MS.FindClassByName(cockpitDef.ClassName);
					if (objectClass == null) continue;
					var controlViews = cockpitDef.ViewDef.GetAllControls();
                    for (var k = 0; k < controlViews.Count; k++)
                    {
                        var controlView = controlViews[k];
                        if (controlView.Type != "ValueControl" ||
                            controlView.SubType != "Property") continue;
						if (controlView.ValueControlDef == null) continue;
						// The property is looked up on the cockpit's class by the name stored in
						// the control definition.
						var prop = objectClass.GetProperty(controlView.ValueControlDef.PropName);
						if (prop == null) continue;
						if (prop.Type != AlfaValueType.Reference) continue;
						if (!string.IsNullOrWhiteSpace(controlView.ValueControlDef.ShowProps)) continue;
						
						var controlName = controlView.Name;
						stringBuilder.AppendLine($"Object View '{objectView.Name}' Cockpit '{cockpitDef.Name}' Control '{controlName}' ValueControl '{controlView.ValueControlDef.PropName}'");
					}
				}
			}
			string aStr = stringBuilder.ToString();
			BellaTra.AlfaGui.ShowText(this, "Cockpits...", ref aStr, false);
		}

		/// <summary>
		/// Only developer mode can enable it, and then only when no model source or database is
		/// open or the current alias's database name starts with the prefix below.
		/// </summary>
		private void EnUpdateMMStandardFromMaster(ToolStripItem anItem)
		{
            anItem.Enabled = devMode == DeveloperMode.Developer && (MS == null || MS.DB == null || MS.Alias.DatabaseFullName.StartsWith(@"sqlhost01.example\ShowCase"));
        }

        /// <summary>
        /// Reads the alias list, leaving out aliases whose database name starts with "MASTER". When
        /// no database is open, the user picks a target alias and the source starts with a system
        /// administrator login and the compatibility check off. It then sets up a meta-model info
        /// with its content flags and reports success. The finally block closes the model source on
        /// every path, including the early returns after a cancelled selection.
        /// </summary>
        private void OnUpdateStandardFromMasterRepo(object sender, EventArgs e)
        {
            try
            {
                AlfaMSAliasManager aniMgr = new AlfaMSAliasManager();
                aniMgr.ReadXml();

                AlfaMSAliasArray aeAliases = new AlfaMSAliasArray();
                for (int i = 0; i < aniMgr.Aliases.Count; i++)
                {

                    AlfaMSAlias aniAlias = aniMgr.Aliases[i];
                    if (aniAlias.DatabaseFullName.StartsWith(@"MASTER"))
                        continue;

                    aeAliases.Add(aniAlias);
                }

                if (MS == null || MS.DB == null || !MS.DB.IsOpen())
                {
                    AlfaObjectSelectDlg aDlg = new AlfaObjectSelectDlg();
                    aDlg.Items = aeAliases;
                    aDlg.MultiSelect = false;
                    aDlg.Text = "Select target alias";
                    aDlg.ShowDialog(this);
                    aDlg.Dispose();

                    // Cancelling, closing the dialog or selecting nothing ends the handler; the
                    // finally block still closes the model source.
                    if (aDlg.DialogResult != System.Windows.Forms.DialogResult.OK ||
                       aDlg.Selection.Count == 0)
                        return;

                    AlfaMSAlias aniAlias = aDlg.Selection[0] as AlfaMSAlias;
                    if (aniAlias == null)
                        return;

                    Cursor = Cursors.WaitCursor;

                    MS.Alias = aniAlias;
                    AlfaLoginInfo anInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(aniAlias);
                    MS.CheckDbCompatibility = false;
                    MS.Start(anInfo, true, true, false);
                }

                Cursor = Cursors.WaitCursor;
                AlfaCore.AlfaMetaModelInfo anInfo2 = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig);
                anInfo2.ContainsADIFSchemes = true;
                anInfo2.ContainsClassModel = true;
                anInfo2.ContainsDiagrams = true;
                anInfo2.ContainsEnvOptions = true;
                anInfo2.ContainsIcons = true;
                anInfo2.ContainsPresentationModel = true;
                anInfo2.ContainsVocabularies = true;
                anInfo2.ContainsWorkflows = true;
                anInfo2.ContainsEventTemplates = true;
                anInfo2.ContainsDataWorkbenches = true;
                anInfo2.ContainsAPICultures = true;
                anInfo2.ContainsDbExtensions = true;
                anInfo2.ContainsPublications = true;
                anInfo2.ContainsReports = true;

                AlfaGui.ShowInfo("Meta-Model has been updated successfully");
            }
            catch (System.Exception exc)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, exc);
            }
            finally
            {
                CloseModelSource();
            }
        }

        /// <summary>
        /// Asks for two aliases: a target, when no database is open, and a master. Target
        /// candidates are filtered by database name and master candidates by alias name. The master
        /// database is opened in developer mode, a filtered meta-model is taken from it, and
        /// UpdateStandardFromMaster applies it. The finally block clears the master source and
        /// closes the current one; the GC.Collect after it is skipped by the early returns, because
        /// those leave from inside the try.
        /// </summary>
        private void OnUpdateStandardFromMasterDb(object sender, EventArgs e)
        {
            AlfaModelSource aeMasterMs = null;
            try
            {
                AlfaMSAliasManager aniMgr = new AlfaMSAliasManager();
                aniMgr.ReadXml();

                AlfaMSAliasArray aeAliases = new AlfaMSAliasArray();
                for (int i = 0; i < aniMgr.Aliases.Count; i++)
                {
                    AlfaMSAlias aniAlias = aniMgr.Aliases[i];
                    if (aniAlias.DatabaseFullName.StartsWith("mmsource.example"))
                        continue;

                    aeAliases.Add(aniAlias);
                }

                if (MS == null || MS.DB == null || !MS.DB.IsOpen())
                {
                    AlfaObjectSelectDlg aDlg = new AlfaObjectSelectDlg();
                    aDlg.Items = aeAliases;
                    aDlg.MultiSelect = false;
                    aDlg.Text = "Select target alias";
                    aDlg.ShowDialog(this);
                    aDlg.Dispose();

                    if (aDlg.DialogResult != System.Windows.Forms.DialogResult.OK ||
                       aDlg.Selection.Count == 0)
                        return;

                    AlfaMSAlias aniAlias = aDlg.Selection[0] as AlfaMSAlias;
                    if (aniAlias == null)
                        return;

                    MS.Alias = aniAlias;
                    AlfaLoginInfo anInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(aniAlias);
                    MS.CheckDbCompatibility = false;
                    // The service provider is set before Start; the same provider is later passed
                    // when the master database is opened.
                    MS.ServiceProvider = serviceProvider;
                    MS.Start(anInfo, true, true, false);
                }

                aeAliases = new AlfaMSAliasArray();
                for (int i = 0; i < aniMgr.Aliases.Count; i++)
                {
                    AlfaMSAlias aniAlias = aniMgr.Aliases[i];
                    // Only aliases whose name starts with "MASTER" are offered as master
                    // candidates.
                    if (aniAlias.Name.StartsWith(@"MASTER"))
                        aeAliases.Add(aniAlias);
                }

                AlfaObjectSelectDlg aDlg2 = new AlfaObjectSelectDlg();
                aDlg2.Items = aeAliases;
                aDlg2.MultiSelect = false;
                aDlg2.Text = "Select master alias";
                aDlg2.ShowDialog(this);
                aDlg2.Dispose();

                if (aDlg2.DialogResult != System.Windows.Forms.DialogResult.OK ||
                   aDlg2.Selection.Count == 0)
                    return;

                AlfaMSAlias aniAliasMaster = aDlg2.Selection[0] as AlfaMSAlias;
                if (aniAliasMaster == null)
                    return;

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                aeMasterMs = AlfaModelSource.OpenMasterDatabase(aniAliasMaster, serviceProvider);
                aeMasterMs.ExpandManager.Mode = DeveloperMode.Developer;

                AlfaCore.AlfaMetaModelInfo anInfo2 = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig)
                {
                    ContainsADIFSchemes = true,
                    ContainsClassModel = true,
                    ContainsDiagrams = true,
                    ContainsEnvOptions = true,
                    ContainsIcons = true,
                    ContainsPresentationModel = true,
                    ContainsVocabularies = true,
                    ContainsWorkflows = true,
                    ContainsEventTemplates = true,
                    ContainsAPICultures = true,
                    ContainsDbExtensions = true,
                    ContainsPublications = true,
                    ContainsReports = true,
                    ContainsUIThemes = true,
                    ContainsUIGroups = true,
                };

                // The update runs in installation mode and carries only the meta-model parts
                // selected by the flags above, filtered from the master source.
                var anUpdateInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Installation, anInfo2, null)
                {
                    Name = @"Update Standard Meta-Model from " + aniAliasMaster.Name,
                    MetaModel = AlfaMMDesignManager.GetFilteredMetaModel(aeMasterMs, anInfo2, true),
                };

                
                UpdateStandardFromMaster(anUpdateInfo);

                AlfaGui.ShowInfo("Meta-Model has been updated successfully");
            }
            catch (System.Exception anException)
            {
                Cursor = Cursors.Default;
                AlfaGui.ShowError(this, anException);
            }
            finally
            {
                if (aeMasterMs != null)
                    aeMasterMs.Clear();
                CloseModelSource();
            }

            // Forces a collection after the master source has been cleared and the current source
            // closed.
            GC.Collect();
        }

        /// <summary>
        /// Writes the update file to a new GUID-named .amm file in the temp folder from the
        /// meta-model's own source, then asks Yes, No or Cancel. No returns and keeps the file on
        /// disk; Cancel deletes it; Yes reads the file back, closes the model source and runs the
        /// update dialog with a system administrator login and a timestamped log file. On the Yes
        /// path the file is deleted afterwards, even if the dialog throws.
        /// </summary>
        private void UpdateStandardFromMaster(AlfaMMUpdateInfo updateInfo)
        {
            var anMetaModelMs = updateInfo.MetaModel.ModelSource;
            // These values name the assembly, class and method stored in the update file, and all
            // earlier assemblies are marked for removal.
            updateInfo.AssemblyName = "ITPlanMigration.dll";
            updateInfo.AssemblyClass = "ITPlanMigration.EntryPoint";
            updateInfo.MethodName = "Update";
            updateInfo.RemoveAllAssemblies = true;
            string aFileName = Path.Combine(Path.GetTempPath(), AlfaGuid.New() + @".amm");

            string logFileName = Path.Combine(Path.GetTempPath(), Utils.CreateFileNameWithTime("UpdateFromMaster", ".log"));
            updateInfo.FileName = aFileName;
            AlfaMMUpdateManager.CreateUpdateFile(anMetaModelMs, updateInfo);

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            DialogResult dResult = AlfaGui.ShowWarningYesNoCancel(@"Are you sure to update Standard Meta-Model? Yes - to update, No - to use the file");

            if (dResult == DialogResult.No)
            {
                return;
            }

            if (dResult == DialogResult.Cancel)
            {
                File.Delete(aFileName);
                return;
            }

            Cursor.Current = Cursors.Default;
            try
            {
                // The update info is replaced by the version read from the file, so the dialog
                // works from the file content and its FileName is used for the deletion below.
                updateInfo = AlfaMMUpdateManager.ReadUpdateFile(updateInfo.FileName);
                // The login is built before CloseModelSource so it still reads the current alias.
                AlfaLoginInfo anInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(MS.Alias);

                CloseModelSource();
                AlfaDesign.MMUpdateDlg aDlg = new AlfaDesign.MMUpdateDlg(MS,
                    updateInfo, updateInfo.Name, updateInfo.Description, anInfo, logFileName);
                aDlg.ShowDialog(this);
                aDlg.Dispose();

                if (File.Exists(updateInfo.FileName))
                    File.Delete(updateInfo.FileName);

            }
            finally
            {
                // Runs even if the read or the dialog throws, so the generated temp file is
                // removed on every Yes path.
                if (File.Exists(aFileName))
                    File.Delete(aFileName);
            }
        }

        /// <summary>
        /// Clears the design container, then finds a login for the anonymization dialog. If no
        /// runtime database is open, the user picks a standalone alias; when there is no expand
        /// manager or it is in expand mode, the user's credentials are also asked for and put on a
        /// clone of the alias. The model source is closed after an abort or OK. It is reopened only
        /// if it was open before, the dialog needs a restart and ended with OK, using the same
        /// login choice as ReopenDatabase.
        /// </summary>
        private void OnAnonymizeData(object sender, EventArgs e)
        {
            try
            {
                designContainer.Clear();
                bool abPresent = true;
                AlfaLoginInfo anLogInfo = null;
                AlfaModelSource aMS = AlfaRunTimeEnv.ModelSource;
                if ((aMS == null || aMS.DB == null || !aMS.DB.IsOpen()))
                {
                    AlfaMSAliasManager anMgr = new AlfaMSAliasManager();
                    anMgr.ReadXml();

                    abPresent = false;
                    AlfaObjectSelectDlg aDlg = new AlfaObjectSelectDlg();
                    aDlg.Items = anMgr.Aliases.GetStandaloneOnly();
                    aDlg.MultiSelect = false;
                    aDlg.Text = "Select alias";
                    aDlg.ShowDialog(this);
                    aDlg.Dispose();
                    if (aDlg.DialogResult != System.Windows.Forms.DialogResult.OK ||
                       aDlg.Selection.Count == 0)
                        return;

                    AlfaMSAlias aniAlias = aDlg.Selection[0] as AlfaMSAlias;
                    if (aniAlias == null)
                        return;

                    aMS.Alias = aniAlias;
                    // A null login from the prompt means the user cancelled, so the handler ends.
                    if (this.MS.ExpandManager == null || this.MS.ExpandManager.IsExpand)
                    {
                        anLogInfo = GetUserLoginInfo(aniAlias);
                        if (anLogInfo == null)
                            return;

                        // The alias is cloned so the entered credentials are set on a copy; the
                        // alias assigned just above keeps its own values.
                        aniAlias = aniAlias.Clone();
                        aniAlias.DatabaseUserName = anLogInfo.Username;
                        aniAlias.DatabaseUserPassword = anLogInfo.Password;
                    }
                    anLogInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(aniAlias);
                }
                else
                {
                    anLogInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(aMS.Alias);
                }

                AlfaDesign.MMAnonymizeDlg anDialog = new AlfaDesign.MMAnonymizeDlg(MS, anLogInfo);
                anDialog.ShowDialog(this);
                anDialog.Dispose();

                //only close Model source in case of abort or Apply
                if (anDialog.Aborted || anDialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    CloseModelSource();
                }

                // abPresent is false when the source was opened only for this dialog, so it is not
                // reopened.
                if (abPresent && anDialog.RestartMSRequired && anDialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    AlfaLoginInfo anInfo = null;

                    if (devMode == DeveloperMode.Expand &&
                            AlfaRunTimeEnv.ModelSource.User != null)
                    {
                        anInfo = new AlfaLoginInfo(MS.Alias,
                                                   AlfaRunTimeEnv.ModelSource.User.Name,
                                                   password);
                    }
                    else
                    {
                        anInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(MS.Alias);
                    }

                    anInfo.IsCheckPassword = false;
                    OpenModelSource(anInfo);
                }
            }
            catch (System.Exception anException)
            {
                AlfaGui.ShowError(this, anException);
            }
        }

        /// <summary>
        /// Same flow as OnAnonymizeData, but it opens the user-data anonymization dialog.
        /// </summary>
        private void OnAnonymizeUserData(object sender, EventArgs e)
        {
            try
            {
                designContainer.Clear();
                bool abPresent = true;
                AlfaLoginInfo anLogInfo = null;
                AlfaModelSource aMS = AlfaRunTimeEnv.ModelSource;
                if (aMS == null || aMS.DB == null || !aMS.DB.IsOpen())
                {
                    AlfaMSAliasManager anMgr = new AlfaMSAliasManager();
                    anMgr.ReadXml();

                    abPresent = false;
                    AlfaObjectSelectDlg aDlg = new AlfaObjectSelectDlg();
                    aDlg.Items = anMgr.Aliases.GetStandaloneOnly();
                    aDlg.MultiSelect = false;
                    aDlg.Text = "Select alias";
                    aDlg.ShowDialog(this);
                    aDlg.Dispose();
                    if (aDlg.DialogResult != System.Windows.Forms.DialogResult.OK ||
                       aDlg.Selection.Count == 0)
                        return;

                    AlfaMSAlias aniAlias = aDlg.Selection[0] as AlfaMSAlias;
                    if (aniAlias == null)
                        return;

                    aMS.Alias = aniAlias;
                    if (this.MS.ExpandManager == null || this.MS.ExpandManager.IsExpand)
                    {
                        anLogInfo = GetUserLoginInfo(aniAlias);
                        if (anLogInfo == null)
                            return;

                        aniAlias = aniAlias.Clone();
                        aniAlias.DatabaseUserName = anLogInfo.Username;
                        aniAlias.DatabaseUserPassword = anLogInfo.Password;
                    }
                    anLogInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(aniAlias);
                }
                else
                {
                    anLogInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(aMS.Alias);
                }

                AlfaDesign.MMAnonymizeUserDlg anDialog = new AlfaDesign.MMAnonymizeUserDlg(MS, anLogInfo);
                anDialog.ShowDialog(this);
                anDialog.Dispose();

                //only close Model source in case of abort or Apply
                if (anDialog.Aborted || anDialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    CloseModelSource();
                }

                // The reopen runs only if a source was open at the start, the dialog asks for a
                // restart, and it ended with OK.
                if (abPresent && anDialog.RestartMSRequired && anDialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    AlfaLoginInfo anInfo = null;

                    if (devMode == DeveloperMode.Expand &&
                            AlfaRunTimeEnv.ModelSource.User != null)
                    {
                        anInfo = new AlfaLoginInfo(MS.Alias,
                                                   AlfaRunTimeEnv.ModelSource.User.Name,
                                                   password);
                    }
                    else
                    {
                        anInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(MS.Alias);
                    }

                    anInfo.IsCheckPassword = false;
                    OpenModelSource(anInfo);
                }
            }
            catch (System.Exception anException)
            {
                AlfaGui.ShowError(this, anException);
            }
        }

        /// <summary>
        /// Opens the class capability dialog on MS and, after OK, rescans the class tree when one
        /// exists; errors are shown in a dialog.
        /// </summary>
        private void OnSetClassCapability(object sender, EventArgs e)
        {
            try
            {
                AlfaDesign.ClassCapabilityDlg aDlg = new AlfaDesign.ClassCapabilityDlg(MS);
                aDlg.ShowDialog(this);
                aDlg.Dispose();

                if (aDlg.DialogResult == System.Windows.Forms.DialogResult.OK &&
                    clsTree != null)
                {
                    clsTree.RescanTree(null);
                }
            }
            catch (System.Exception anException)
            {
                AlfaGui.ShowError(this, anException);
            }
        }

        /// <summary>
        /// Shows the vocabulary update history for MS modally; any exception is shown as an error
        /// dialog.
        /// </summary>
        private void OnShowVocUpdateHistory(object sender, EventArgs e)
        {
            try
            {
                VocUpdateHistoryDlg aDlg = new VocUpdateHistoryDlg(MS);
                aDlg.ShowDialog(this);
                aDlg.Dispose();
            }
            catch (System.Exception anException)
            {
                AlfaGui.ShowError(this, anException);
            }
        }
    }
}
