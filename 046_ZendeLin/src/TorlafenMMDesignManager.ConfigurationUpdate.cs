/*
 * Applies an update to the current meta-model configuration, one section at a time.
 * UpdateMMConfiguration drives the run: the class model and cultures first, then workspace
 * configurations, presentation, reports, publications, workflows, event templates, data
 * workbenches, license templates, database views, icons, ADIF schemes, diagrams, vocabularies,
 * resource bundles, UI groups and themes, global filter parameters, extension hooks and reference
 * data. A section runs when the update info says it holds that content, and most sections also run
 * when RemoveConfig is set, so existing configuration is cleared before new content is merged and
 * saved. Further helpers load update assemblies and invoke a named method through reflection, log
 * the state of database views, and collect tagged objects into a data set.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ClassModelDefs;
using AlfaCore.ReferenceData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ZendeLin
{
    public partial class AlfaMMDesignManager
    {
        /// <summary>
        /// Order matters here. The SQL standards check comes before any change, database views are
        /// deleted before the class model is merged, and the class model is saved before the later
        /// sections merge content that may refer to it. Progress goes to tracer with rising
        /// percentages, and most problems are reported as warnings on tracer.LogWriter rather than
        /// stopping the update. The only exception thrown on purpose is the SQL standards
        /// violation, and reference data failures are caught near the end.
        /// </summary>
        public void UpdateMMConfiguration(AlfaMMUpdateInfo anUpdateInfo)
        {
            // This is false only when the update's type is StandardAndConfig. The same flag is
            // passed to RemoveByTags and to every MergeContent call below.
            bool includeWebPresentation = !(anUpdateInfo.MetaModelInfo.Type == AlfaMetaModelInfo.Types.StandardAndConfig);
            AlfaMetaModel config = anUpdateInfo.MetaModel;
            AlfaModelSource configModelSource = config.ModelSource;
            AlfaViewManager ViewManager = ms.ViewManager;

            // The check runs before any removal or merge. If it throws AlfaModelSourceException,
            // the current model has not been touched yet.
            if (anUpdateInfo.MetaModelInfo.ContainsEnvOptions)
            {
                if (!ms.EnvOptions.CheckSqlStandards(configModelSource.EnvOptions))
                {
                    throw new AlfaModelSourceException(AlfaError.MM_SQLSTANDARDS_VIOLATION);
                }
            }

            tracer.ReportProgress(0, Tr.Translate("Update Configuration"));

            // Remove configuration from currently present translations
            if (anUpdateInfo.RemoveConfig && ms.DB != null)
            {
                // Runs only when RemoveConfig is set and ms.DB is not null. Each vocabulary is
                // saved one at a time after its custom translation is cleared, and save errors go
                // to tracer.UpdateErrors.
                AlfaTranslationManager manager = new AlfaTranslationManager(ms);
                AlfaVocabularyArray array = manager.ReadTranslations(false).GetAllVocabularies();

                for (int i = 0; i < array.Count; i++)
                {
                    array[i].ClearCustomTranslation();
                    manager.SaveVocabulary(array[i], tracer.UpdateErrors, false);
                }
            }

            // Remove configuration from items where the tags match
            if (anUpdateInfo.RemoveTags.Count > 0)
            {
                tracer.ReportBegin(30, string.Format(Tr.Translate("Removing Objects by Tags..."), anUpdateInfo.RemoveTags.ToCommaString()));
                // The configuration's model source is handed over only when the update contains a
                // class model, otherwise null. This happens before the env options and the class
                // model are merged, so tagged objects are gone before new content arrives.
                RemoveByTags(anUpdateInfo.MetaModelInfo.ContainsClassModel ? configModelSource : null, anUpdateInfo.RemoveTags, includeWebPresentation);
                tracer.ReportEnd(31);
            }

            if (anUpdateInfo.MetaModelInfo.ContainsEnvOptions)
            {
                // Both branches call UpdateConfigEnvOptions. Only the progress text differs, and
                // the flag itself is passed on to decide whether the name and version are written.
                if (anUpdateInfo.IncludeConfigurationNameAndVersion)
                {
                    tracer.ReportProgress(61, Tr.Translate("Update Configuration Product Info"));
                }
                else
                {
                    tracer.ReportProgress(61, Tr.Translate("Update Configuration Product Info - Configuration Name and Version will not be updated"));
                }
                UpdateConfigEnvOptions(configModelSource, anUpdateInfo.IncludeConfigurationNameAndVersion);
            }

            bool classmodelChanged = false;
            // Entering this block sets classmodelChanged. That later forces DbExtensionManager to
            // save and the view state to be logged, even if the update holds no database
            // extensions, because every database view was deleted here.
            if (anUpdateInfo.MetaModelInfo.ContainsClassModel || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(29, Tr.Translate("Deleting Database Views"));
                AlfaStrArray result = ms.DB.DeleteAllDbViews();
                tracer.WriteLogInfo(Tr.Translate("Deleted Database Views:") + " " + result.ToCommaString());
                classmodelChanged = true;
                tracer.ReportEnd(30);

                if (anUpdateInfo.RemoveConfig)
                {
                    // MM cultures are deleted only when configuration is removed, and before the
                    // multiculture merge below, so the merged cultures replace the old ones.
                    tracer.ReportBegin(30, Tr.Translate("Deleting MM Cultures"));
                    AlfaStrArray deleted = ms.MultiCultureManager.DeleteMMCultures();
                    tracer.WriteLogInfo(string.Format(Tr.Translate("Deleted MM Cultures: {0}"), deleted.Count) + " " + deleted.ToCommaString());
                    tracer.ReportEnd(31);
                }

                tracer.ReportBegin(31, Tr.Translate("Updating Classes Model"));

                // Remove Existing Definitions from Administrator MetaModel
                if (anUpdateInfo.RemoveConfig)
                {
                    // Existing configuration definitions are removed before any merge, so merged
                    // content does not mix with the removed content.
                    MMManger.RemoveConfiguration(configModelSource);
                }

                // Merge MultiCulture Manager
                if (anUpdateInfo.MetaModelInfo.ContainsMultiCultures)
                {
                    // Merge returns warning text. A non-empty result is written both to the debug
                    // log and as a tracer warning.
                    string warningLCConfigCultures = ms.MultiCultureManager.Merge(configModelSource.MultiCultureManager);

                    if (!string.IsNullOrEmpty(warningLCConfigCultures))
                    {
                        LogHelper.WriteDebug(LogSubjects.Model, warningLCConfigCultures);
                        tracer?.LogWriter?.WriteWarning(warningLCConfigCultures);
                    }
                }

                if (anUpdateInfo.MetaModelInfo.ContainsClassModel)
                {
                    // Updates that are not StandardAndConfig merge the whole meta model.
                    // StandardAndConfig updates go through MergeConfigClassModel, whose tuple is
                    // used here only for its warning text in Item2.
                    if (anUpdateInfo.MetaModelInfo.Type != AlfaMetaModelInfo.Types.StandardAndConfig)
                    {
                        mmm.MergeMetaModel(configModelSource);
                    }
                    else
                    {
                        Tuple<bool, string> warnings = MergeConfigClassModel(configModelSource, anUpdateInfo.MetaModelInfo.ContainsMultiCultures, anUpdateInfo.MetaModel.UpdateObjectInfos, false);

                        if (!string.IsNullOrEmpty(warnings.Item2))
                        {
                            LogHelper.WriteDebug(LogSubjects.Model, warnings.Item2);
                            tracer?.LogWriter?.WriteWarning(warnings.Item2);
                        }
                    }

                    // After the merge, only classes with Changed set are checked. The checks warn
                    // when global properties or computed DB columns exceed the limits, and they
                    // remove duplicate class keys and audit keys. None of them stops the update.
                    for (int i = 0; i < mmm.ModelSource.Classes.Count; i++)
                    {
                        AlfaClass anAlfaClass = mmm.ModelSource.Classes[i];

                        if (anAlfaClass.Changed)
                        {
                            if (anAlfaClass.GlobalProperties.Count > AlfaClass.MAX_NUM_CLASS_PROPERTIES)
                            {
                                tracer?.LogWriter?.WriteWarning(string.Format(Tr.Translate("The number of class properties for class {0} exceeds the number of class properties permissible for a class."), anAlfaClass.Name, AlfaClass.MAX_NUM_CLASS_PROPERTIES));
                            }

                            if (anAlfaClass.CalculateDBColumns(mmm.ModelSource, false) > AlfaClass.GetMaxNumDBColumns(mmm.ModelSource))
                            {
                                tracer.LogWriter.WriteWarning(string.Format(Tr.Translate("The number of DB columns for class {0} exceeds the number of DB columns permissible for a DB table."), anAlfaClass.Name));
                            }

                            if (anAlfaClass.RemoveClassKeyDuplications(out string warningClassKeyRemoved))
                            {
                                tracer?.LogWriter?.WriteWarning(warningClassKeyRemoved);
                            }


                            if (anAlfaClass.RemoveAuditKeyDuplications(out string warningAuditKeyRemoved))
                            {
                                tracer?.LogWriter?.WriteWarning(warningAuditKeyRemoved);
                            }
                        }
                    }
                }

                // When the update does not flag API cultures, support is still turned on if it
                // contains multicultures whose model source has at least one API culture. For
                // example, ContainsAPICultures false, ContainsMultiCultures true and 2 API
                // cultures gives true, so the merge below runs.
                bool apiCultureSupport = anUpdateInfo.MetaModelInfo.ContainsAPICultures;

                // If ApiCultureSupport == false (no apicultures exist), we must deal with the multicultures independent whether they were changed or not.
                if (!apiCultureSupport)
                {
                    try
                    {
                        apiCultureSupport = anUpdateInfo.MetaModelInfo.ContainsMultiCultures && anUpdateInfo.MetaModel.ModelSource.MultiCultureManager.ApiCultures.Count > 0;
                    }
                    catch (Exception e)
                    {
                        // The property 'anUpdateInfo.MetaModel.ModelSource' might be not loaded yet (=null). 
                        LogHelper.WriteDebug(LogSubjects.Model, e.Message);
                    }
                }

                if (apiCultureSupport || anUpdateInfo.RemoveConfig)
                {
                    // Remove Existing Api Cultures if configuration should be removed
                    if (anUpdateInfo.RemoveConfig)
                    {
                        // Clearing first means that with RemoveConfig the API cultures afterwards
                        // are only those merged from the configuration, or none.
                        ms.MultiCultureManager.ApiCultures.Clear();
                    }

                    if (apiCultureSupport)
                    {
                        // Is done after Class Model update because of API Culture Name/Description update.
                        ms.MultiCultureManager.MergeAPICultures(configModelSource.MultiCultureManager);
                    }
                }

                // The class model and cultures are saved before meta-model information is
                // generated and before keys are checked for activation.
                mmm.SaveIntoDatabase();

                // Generate Meta-Model Information
                try
                {
                    // Failures while generating meta-model information reach only the debug log;
                    // the update goes on.
                    if (ms.Alias.GenerateMMInfo)
                    {
                        tracer.ReportBegin(99, Tr.Translate("Generate Meta-Model Information..."));
                        ms.GenerateMMInfo();
                        tracer.ReportEnd(100);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Model, e.Message, e);
                }

                // This loop covers every class, not only changed ones. Each key that is not
                // activated after the save is reported as a warning, and the key is left inactive.
                foreach (AlfaClass clazz in mmm.ModelSource.Classes)
                {
                    foreach (AlfaClassKey key in clazz.Keys)
                    {
                        if (!key.IsActivated)
                        {
                            string warning = string.Format(Tr.Translate("The class key {0} from the class {1} has been inactivated because the database would not be able to enforce the key with the data in presence."), key.Name, clazz.Name);
                            LogHelper.WriteDebug(LogSubjects.Model, warning);
                            tracer?.LogWriter?.WriteWarning(warning);
                        }
                    }
                }

                tracer.ReportEnd(60);
            }
            else if (anUpdateInfo.MetaModelInfo.ContainsMultiCultures)
            {
                // Merge MultiCulture Manager
                string warningLCConfigCultures = ms.MultiCultureManager.Merge(configModelSource.MultiCultureManager);

                // This branch runs only when the update has multicultures but no class model and
                // RemoveConfig is not set. Database views are not deleted here, and
                // classmodelChanged stays false.
                if (!string.IsNullOrEmpty(warningLCConfigCultures))
                {
                    LogHelper.WriteDebug(LogSubjects.Model, warningLCConfigCultures);
                    tracer?.LogWriter?.WriteWarning(warningLCConfigCultures);
                }

                // Is persisted to enforce changes.
                mmm.SaveIntoDatabase();

                // Generate Meta-Model Information
                try
                {
                    if (ms.Alias.GenerateMMInfo)
                    {
                        tracer.ReportBegin(99, Tr.Translate("Generate Meta-Model Information..."));
                        ms.GenerateMMInfo();
                        tracer.ReportEnd(100);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Model, e.Message, e);
                }
            }
            else if (anUpdateInfo.MetaModelInfo.ContainsAPICultures)
            {
                // API cultures without a class model or multicultures: they are merged and saved,
                // with no meta-model information generated.
                ms.MultiCultureManager.MergeAPICultures(configModelSource.MultiCultureManager);

                // Is persisted to enforce changes. 
                mmm.SaveIntoDatabase();
            }

            // Runs after every branch above. A warning is written when the default culture's
            // config culture is missing from the MM cultures, or is neither the default nor
            // IsInstTrans. The update is not stopped.
            AlfaMMCulture anAlfaMMCulture = mmm.ModelSource.MultiCultureManager.MMCultures.Find(mmm.ModelSource.MultiCultureManager.DefaultCulture.ConfigCulture);

            if (anAlfaMMCulture == null || (!anAlfaMMCulture.IsDefault && !anAlfaMMCulture.IsInstTrans))
            {
                string configCultureWarning = string.Format(Tr.Translate("The Configuration Culture {0} must be a Meta-Model culture and support data translation."), mmm.ModelSource.MultiCultureManager.DefaultCulture.ConfigCultureDisplayName);

                tracer?.LogWriter?.WriteWarning(configCultureWarning);
            }

            // MultiWSConfiguration            
            if (anUpdateInfo.MetaModelInfo.ContainsMultiWSConfigurations)
            {
                tracer.ReportBegin(63, Tr.Translate("Updating workspace configuration based defintions."));

                // Definitions are merged only when the manager exists and has at least one config
                // set; otherwise this section only reports progress. DefMultipleConfigManager is
                // saved inside the presentation model section below.
                if (configModelSource.DefMultipleConfigManager != null && configModelSource.DefMultipleConfigManager.DefConfigSets.Any())
                {
                    // Apply changes on meta-model now working with the entries.
                    MergeMultiConfigDefinitions(configModelSource.DefMultipleConfigManager);
                }

                tracer.ReportEnd(64);
            }

            // Update Presentation Model
            if (anUpdateInfo.MetaModelInfo.ContainsPresentationModel || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(63, Tr.Translate("Updating Presentation Model"));

                // ViewManager is the local captured from ms.ViewManager at the start. Its
                // configuration is removed before the merge, so the merge starts from a view model
                // without configuration.
                if (anUpdateInfo.RemoveConfig)
                {
                    ViewManager.RemoveConfiguration();
                }

                if (anUpdateInfo.MetaModelInfo.ContainsPresentationModel)
                {
                    MergeConfigViewModel(configModelSource, includeWebPresentation, anUpdateInfo.ConfigEnv, config.UpdateObjectInfos);
                }

                // Both managers are saved in this section whether or not a merge happened, so a
                // RemoveConfig-only run also persists the removal.
                ms.ViewManager.SaveIntoDatabase();
                ms.DefMultipleConfigManager.SaveIntoDatabase();

                tracer.ReportEnd(64);
            }

            // Update Reports
            if (anUpdateInfo.MetaModelInfo.ContainsReports || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(86, Tr.Translate("Updating Reports"));

                // When reports are present, the RemoveConfig flag is passed into MergeContent
                // itself. When only RemoveConfig brought the run here, RemoveConfiguration is
                // called instead. Publications, workflows, data workbenches, database views and
                // icons below follow the same pattern.
                if (anUpdateInfo.MetaModelInfo.ContainsReports)
                {
                    ms.ReportManager.MergeContent(config.ReportManager, anUpdateInfo.RemoveConfig, includeWebPresentation, config.UpdateObjectInfos);
                }
                else
                {
                    ms.ReportManager.RemoveConfiguration();
                }

                ms.ReportManager.SaveIntoDatabase(true);

                tracer.ReportEnd(90);
            }

            // Update Publications            
            if (anUpdateInfo.MetaModelInfo.ContainsPublications || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(86, Tr.Translate("Updating Publications"));

                if (anUpdateInfo.MetaModelInfo.ContainsPublications)
                {
                    ms.PublicationManager.MergeContent(config.PublicationManager, anUpdateInfo.RemoveConfig, includeWebPresentation);
                }
                else
                {
                    ms.PublicationManager.RemoveConfiguration();
                }

                ms.PublicationManager.SaveIntoDatabase(false);

                tracer.ReportEnd(90);
            }

            // Update Workflows            
            if (anUpdateInfo.MetaModelInfo.ContainsWorkflows || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(91, Tr.Translate("Updating Workflows"));

                if (anUpdateInfo.MetaModelInfo.ContainsWorkflows)
                {
                    // Only DesignTimeTemplates of the configuration's workflow manager are merged.
                    ms.WorkflowManager.MergeContent(config.WorkflowManager.DesignTimeTemplates, anUpdateInfo.RemoveConfig, includeWebPresentation, config.UpdateObjectInfos);
                }
                else
                {
                    ms.WorkflowManager.RemoveConfiguration();
                }

                ms.WorkflowManager.SaveIntoDatabase(true);

                tracer.ReportEnd(92);
            }

            // Update EventTemplates            
            if (anUpdateInfo.MetaModelInfo.ContainsEventTemplates || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(93, Tr.Translate("Updating Event Templates"));

                if (anUpdateInfo.MetaModelInfo.ContainsEventTemplates)
                {
                    // Event templates are merged through MergeAEMFEventTemplates on this class
                    // rather than through the event manager, but they are saved through
                    // ms.EventManager.
                    MergeAEMFEventTemplates(config.EventManager.EventTemplates, anUpdateInfo.RemoveConfig, includeWebPresentation, config.UpdateObjectInfos);
                }
                else
                {
                    ms.EventManager.RemoveConfiguration();
                }

                ms.EventManager.SaveIntoDatabase();

                tracer.ReportEnd(94);
            }

            // Update Data Workbenches            
            if (anUpdateInfo.MetaModelInfo.ContainsDataWorkbenches || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(93, Tr.Translate("Updating Data Workbenches"));

                if (anUpdateInfo.MetaModelInfo.ContainsDataWorkbenches)
                {
                    // Data workbenches and report groups are merged one after the other with the
                    // same flags, then saved once.
                    ms.DataWorkbenchManager.MergeContent(config.DataWorkbenchManager.DataWorkbenches, anUpdateInfo.RemoveConfig, includeWebPresentation, config.UpdateObjectInfos);
                    ms.DataWorkbenchManager.MergeContent(config.DataWorkbenchManager.ReportGroups, anUpdateInfo.RemoveConfig, includeWebPresentation, config.UpdateObjectInfos);
                }
                else
                {
                    ms.DataWorkbenchManager.RemoveConfiguration();
                }

                ms.DataWorkbenchManager.SaveIntoDatabase();

                tracer.ReportEnd(94);
            }

            // License templates are handled only when the product is Workbench. With RemoveConfig
            // but no license templates, nothing is merged or removed here; the manager is only
            // saved.
            if (ms.AlfaProduct == AlfaProducts.Workbench)
            {
                if (anUpdateInfo.MetaModelInfo.ContainsLicTemplates || anUpdateInfo.RemoveConfig)
                {
                    tracer.ReportBegin(93, Tr.Translate("Updating License Templates"));

                    if (anUpdateInfo.MetaModelInfo.ContainsLicTemplates)
                    {
                        ms.anLicenseTemplateManager.MergeContent(config.anLicTemplateMgr.AnLicenseTemplates, anUpdateInfo.RemoveConfig, includeWebPresentation);
                    }

                    ms.anLicenseTemplateManager.SaveIntoDatabase();

                    tracer.ReportEnd(94);
                }
            }

            // Update Database Views            
            if (anUpdateInfo.MetaModelInfo.ContainsDbExtensions || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(93, Tr.Translate("Updating Database Views"));

                if (anUpdateInfo.MetaModelInfo.ContainsDbExtensions)
                {
                    // Here the source is config.ModelSource.DbExtensionManager. After saving,
                    // LogStateOfDatabaseViews reports each view as created or failed.
                    ms.DbExtensionManager.MergeContent(config.ModelSource.DbExtensionManager, anUpdateInfo.RemoveConfig, includeWebPresentation);
                }
                else
                {
                    ms.DbExtensionManager.RemoveConfiguration();
                }

                ms.DbExtensionManager.SaveIntoDatabase();
                LogStateOfDatabaseViews();

                tracer.ReportEnd(94);
            }
            else if (classmodelChanged)
            {
                // The class model block deleted all database views. So even without database
                // extension content, the manager is saved again here and the state of each view is
                // logged.
                ms.DbExtensionManager.SaveIntoDatabase();
                LogStateOfDatabaseViews();
            }

            // Update Icons            
            if (anUpdateInfo.MetaModelInfo.ContainsIcons || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(94, Tr.Translate("Updating Icons"));

                if (anUpdateInfo.MetaModelInfo.ContainsIcons)
                {
                    ms.IconManager.MergeContent(config.ModelSource.IconManager, anUpdateInfo.RemoveConfig, includeWebPresentation);
                }
                else
                {
                    ms.IconManager.RemoveConfiguration();
                }

                ms.IconManager.SaveIntoDatabase();
                // The icon manager is read back from the database right after saving.
                ms.IconManager.ReadFromDatabase();

                tracer.ReportEnd(95);
            }

            // Update ADIF Schemes            
            if (anUpdateInfo.MetaModelInfo.ContainsADIFSchemes || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(96, Tr.Translate("Updating ADIF Schemes"));

                if (anUpdateInfo.RemoveConfig)
                {
                    // Unlike most sections, ADIF schemes and diagrams remove configuration first
                    // and then merge, as two separate steps.
                    ADIF_SchemeManager.RemoveConfiguration(ms);
                }

                if (anUpdateInfo.MetaModelInfo.ContainsADIFSchemes)
                {
                    MergeConfigADIFSchemes(config.ADIFSchemes, includeWebPresentation, config.UpdateObjectInfos);
                }

                tracer.ReportEnd(97);
            }

            // Update Diagrams
            if (anUpdateInfo.MetaModelInfo.ContainsDiagrams || anUpdateInfo.RemoveConfig)
            {
                tracer.ReportBegin(94, Tr.Translate("Updating Diagrams"));

                if (anUpdateInfo.RemoveConfig)
                {
                    ms.DiagramManager.RemoveConfiguration();
                }

                if (anUpdateInfo.MetaModelInfo.ContainsDiagrams)
                {
                    // Diagrams merge from config.ModelSource.DiagramManager without the
                    // RemoveConfig or presentation flags; removal was done just above.
                    ms.DiagramManager.MergeContent(config.ModelSource.DiagramManager);
                }

                ms.DiagramManager.SaveIntoDatabase();

                tracer.ReportEnd(95);
            }

            // Update Vocabularies
            if (anUpdateInfo.MetaModelInfo.ContainsVocabularies && anUpdateInfo.MetaModel.Vocabularies.Count > 0)
            {
                // Runs only when the update flags vocabularies and holds at least one.
                // RemoveConfig alone does not reach this section.
                tracer.ReportBegin(98, Tr.Translate("Updating Translations"));

                MergeConfigVocabularies(anUpdateInfo.MetaModel.Vocabularies, anUpdateInfo.RemoveConfig, true, null, null, null);

                // These calls follow the vocabulary merge and come after the report and workflow
                // managers were saved above, so both managers run UpdateTranslation on the merged
                // vocabularies.
                Tr.InitRuntimeTranslation(ms);
                ms.ReportManager.UpdateTranslation();
                ms.WorkflowManager.UpdateTranslation();

                tracer.ReportEnd(95);
            }

            // Update Resource Bundles
            if (anUpdateInfo.MetaModelInfo.ContainsResourceBundles)
            {
                // Resource bundles, UI groups, themes and global filter parameters run only when
                // the update contains them. RemoveConfig alone does not trigger them, but it is
                // passed into each MergeContent call.
                tracer.ReportBegin(98, Tr.Translate("Updating Resource Bundles"));

                ms.ResourceBundleManager.MergeContent(config.ModelSource.ResourceBundleManager, anUpdateInfo.RemoveConfig, includeWebPresentation);
                ms.ResourceBundleManager.SaveIntoDatabase();

                tracer.ReportEnd(95);
            }

            // Update StyleGroups
            if (anUpdateInfo.MetaModelInfo.ContainsUIGroups)
            {
                tracer.ReportBegin(98, Tr.Translate("Updating UI Groups"));

                // UI groups and themes both go through ThemeManager.MergeContent with different
                // collections and a null last argument, and the manager is saved after each one.
                ms.ThemeManager.MergeContent(config.ModelSource.ThemeManager.StyleGroups, anUpdateInfo.RemoveConfig, includeWebPresentation, null);
                ms.ThemeManager.SaveIntoDatabase(ms);

                tracer.ReportEnd(95);
            }

            // Update Themes
            if (anUpdateInfo.MetaModelInfo.ContainsUIThemes)
            {
                tracer.ReportBegin(98, Tr.Translate("Updating UI Themes"));

                ms.ThemeManager.MergeContent(config.ModelSource.ThemeManager.Themes, anUpdateInfo.RemoveConfig, includeWebPresentation, null);
                ms.ThemeManager.SaveIntoDatabase(ms);

                tracer.ReportEnd(95);
            }

            // Update Global Filter Parameters
            if (anUpdateInfo.MetaModelInfo.ContainsGlobalFilterParams)
            {
                tracer.ReportBegin(98, Tr.Translate("Updating Global Filter Parameters"));

                ms.GlobalFilterManager_design.MergeContent(config.ModelSource.GlobalFilterManager_design, anUpdateInfo.RemoveConfig, includeWebPresentation);
                ms.GlobalFilterManager_design.SaveIntoDatabase();

                tracer.ReportEnd(95);
            }

            // Extension hooks run after all built-in sections and before reference data, so
            // extensions see the merged and saved model.
            UpdateMMConfigurationInExtensions(anUpdateInfo);

            try
            {
                // Update Reference Data
                if (anUpdateInfo.MetaModelInfo.ContainsReferenceData)
                {
                    // A new ReferenceDataManager is rescanned before the update's reference data
                    // is merged into it.
                    Tracer.ReportBegin(1, Tr.Translate("Updating Reference Data..."));
                    var mgr = new ReferenceDataManager(ms);
                    mgr.Rescan();
                    mgr.MergeContent(anUpdateInfo.MetaModel.ReferenceDataManager);

                    Tracer.ReportEnd(9);
                }
            }
            catch (Exception e)
            {
                // A reference data failure is reported to Tracer and the error log but not
                // rethrown, so the final 100 percent progress is still reported.
                Tracer.ReportError(e);
                LogHelper.WriteError(LogSubjects.Model, "UpdateMM Exception: " + e.Message, e);
            }

            tracer.ReportProgress(100, Tr.Translate("Configuration updated"));
        }

        /// <summary>
        /// The extension list is read from XML fresh on every call. Each extension gets its own
        /// migration handler, created from the "ScriptHandler" and "Migration" names, and runs
        /// ExecuteUpdateMMStandard with this tracer. Because of the catch, a failing extension does
        /// not stop the ones after it.
        /// </summary>
        protected void UpdateMMStandardInExtensions(AlfaMMUpdateInfo info)
        {
            AlfaExtensionManager extMan = new AlfaExtensionManager(this.ModelSource);
            extMan.ReadXml();
            extMan.Extensions.ForEach(ext =>
            {
                try
                {
                    var scriptHandler = extMan.CreateCodeHandler<AlfaMigrationHandler>(ext, "ScriptHandler", "Migration");
                    scriptHandler.ExecuteUpdateMMStandard(info, this.tracer);
                }
                catch (Exception e)
                {
                    // TorlafenSystemException is only written to the debug log. Every other
                    // exception is also reported to the tracer.
                    if (!(e is AlfaSystemException))
                    {
                        tracer.ReportError(e);
                    }

                    QuanoLix.LogHelper.WriteDebug(LogSubjects.Model, e.Message, e);
                }
            });
        }

        /// <summary>
        /// Mirrors UpdateMMStandardInExtensions, but calls ExecuteUpateMMConfig on each extension's
        /// migration handler. UpdateMMConfiguration calls it once near its end.
        /// </summary>
        protected void UpdateMMConfigurationInExtensions(AlfaMMUpdateInfo info)
        {
            AlfaExtensionManager extMan = new AlfaExtensionManager(this.ModelSource);
            extMan.ReadXml();
            extMan.Extensions.ForEach(ext =>
            {
                try
                {
                    var scriptHandler = extMan.CreateCodeHandler<AlfaMigrationHandler>(ext, "ScriptHandler", "Migration");
                    scriptHandler.ExecuteUpateMMConfig(info, this.tracer);
                }
                catch (Exception e)
                {
                    // Same reporting rule as the standard variant: AlfaSystemException goes only
                    // to the debug log, and every other exception also reaches tracer.ReportError.
                    if (!(e is AlfaSystemException))
                    {
                        tracer.ReportError(e);
                    }

                    QuanoLix.LogHelper.WriteDebug(LogSubjects.Model, e.Message, e);
                }
            });
        }

        /// <summary>
        /// For every view of the database extension manager, this writes an info line when
        /// IsCreated is set, and otherwise an error line with the view's LastError.
        /// </summary>
        public void LogStateOfDatabaseViews()
        {
            ms.DbExtensionManager.Views.ForEach(v =>
            {
                if (v.IsCreated)
                    tracer.WriteLogInfo(string.Format(Tr.Translate("The database view {0} has been created."), v.Name));
                else
                    tracer.WriteLogError(string.Format(Tr.Translate("The database view {0} has not been created due to the error: {1}."), v.Name, v.LastError));
            });
        }

        public void CheckInChangesIntoDatabase(List<IDefAttributes> conflicts)
        {
            // This collects the view containers plus workflow templates, reports, report folders
            // and publications under fixed names. Each entry is cast to TorlafenObjectArray.
            AlfaNameObjectCollection aNOC = ms.ViewManager.GetAllContainers();

            aNOC.Add("WorkflowTemplates", ms.WorkflowManager.DesignTimeTemplates);
            aNOC.Add("Reports", ms.ReportManager.Reports);
            aNOC.Add("ReportFolders", ms.ReportManager.ReportFolders);
            aNOC.Add("Publications", ms.PublicationManager.Publications);

            // Every element of every collection is visited and its Changed property is read. An
            // element that does not implement IDefAttributes makes the cast throw
            // InvalidCastException.
            for (int i = 0; i < aNOC.Count; i++)
            {
                AlfaObjectArray anAlfaObjectArray = (AlfaObjectArray)aNOC[i];

                for (int j = 0; j < anAlfaObjectArray.Count; j++)
                {
                    IDefAttributes anObject = (IDefAttributes)anAlfaObjectArray[j];

                    _ = anObject.Changed;
                }
            }
        }

        /// <summary>
        /// Assemblies marked UseForUpdate are loaded from bytes into the current AppDomain and
        /// registered with AssemblyManager. The named assembly, class and method are then resolved,
        /// and each missing piece throws with its own message. The method is invoked on a new
        /// instance with an AlfaMMDesignHelper as its only argument. Exceptions from the invoked
        /// method arrive wrapped in TargetInvocationException, as reflection does.
        /// </summary>
        public void ExecuteMMUpdateMethod(AlfaMMUpdateInfo updateInfo)
        {
            // load Metamodel Assemblies
            for (int i = 0; i < updateInfo.MetaModel.Assemblies.Count; i++)
            {
                AlfaMetaModelAssemblyInfo info = updateInfo.MetaModel.Assemblies[i];
                if (info.UseForUpdate)
                {
                    Stream f = null;
                    try
                    {
                        // The whole file is read into a byte array sized from the stream length
                        // and loaded from that array.
                        f = info.File.OpenRead();
                        byte[] buffer = new byte[f.Length];
                        f.Read(buffer, 0, buffer.Length);
                        Assembly asm = AppDomain.CurrentDomain.Load(buffer);
                        if (asm == null)
                        {
                            throw new Exception(Tr.Translate("Cannot load Assembly ") + info.Name);
                        }
                        ms.AssemblyManager.AddAssembly(asm);
                    }
                    finally
                    {
                        // The stream is closed in finally, so the file is released whether the
                        // load succeeds or throws.
                        if (f != null)
                        {
                            f.Close();
                        }
                    }
                }
            }

            // Every ".dll" in the name is removed, so "Update.dll" is looked up as "Update".
            string assemblyName = updateInfo.AssemblyName.Replace(".dll", "");
            Assembly assembly = ms.AssemblyManager.GetAssembly(assemblyName);
            if (assembly == null)
            {
                throw new Exception(string.Format(Tr.Translate("Assembly '{0}' not found"), assemblyName));
            }

            Type type = assembly.GetType(updateInfo.AssemblyClass);
            if (type == null)
            {
                throw new Exception(string.Format(Tr.Translate("Assembly Class '{0}' not found"), updateInfo.AssemblyClass));
            }

            // The class is created through its parameterless constructor, which may be non-public.
            // The instance is cast to TorlafenExecutable.
            AlfaExecutable executable = type.InvokeMember("", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance, null, null, new object[0]) as AlfaExecutable;
            if (executable == null)
            {
                throw new Exception(string.Format(Tr.Translate("Assembly Class '{0}' is not a TorlafenExecutable"), updateInfo.AssemblyClass));
            }
            // The context is set before the method is looked up and invoked, so it is in place for
            // the call.
            executable.SetContext(ms.Context);

            // GetMethod finds only public members by name. An overloaded name makes it throw
            // AmbiguousMatchException.
            MethodInfo method = type.GetMethod(updateInfo.MethodName);
            if (method == null)
            {
                throw new Exception(string.Format(Tr.Translate("Class Method '{0}' not found"), updateInfo.MethodName));
            }

            AlfaMMDesignHelper invokeObj = new AlfaMMDesignHelper(this, updateInfo.MetaModel);

            // The update info is stored on this instance before the call and is not reset
            // afterwards.
            this.mmUpdateInfo = updateInfo;
            method.Invoke(executable, new object[] { invokeObj });
        }

        /// <summary>
        /// Adds a row for each item in the list that implements IIxviDexInfo and has at least one
        /// tag. When the item itself has no tags and is an AlfaClass, its tagged properties are
        /// added instead. For example, an untagged class with tagged property A and untagged
        /// property B adds one row, for A. A tagged class adds only its own row; its properties are
        /// not scanned. Items that do not implement IIxviDexInfo are skipped.
        /// </summary>
        private static void RescanTags(IList array, AlfaDataSet ds)
        {
            for (int i = 0; i < array.Count; i++)
            {
                if (array[i] is IIxviDexInfo obj)
                {
                    IxviDexInfo ti = obj.TechInfo;
                    if (ti != null && ti.Tags.Count > 0)
                    {
                        RescanTags(obj, ds);
                    }
                    else if (obj is AlfaClass c)
                    {
                        for (int a = 0; a < c.Properties.Count; a++)
                        {
                            AlfaProperty p = c.Properties[a];
                            if (p.TechInfo != null && p.TechInfo.Tags.Count > 0)
                            {
                                RescanTags(p, ds);
                            }
                        }
                    }
                }
            }
        }

        private static void RescanTags(IIxviDexInfo anObj, AlfaDataSet ds)
        {
            // The data set must have "Name" and "Tags" columns, and anObj.TechInfo must not be
            // null; both callers check TechInfo and its tags first. The row's Tag keeps the object
            // itself, while the Name column holds its ToString text.
            AlfaDataSetRow r = ds.AddEmptyRow();
            r.Tag = anObj;
            r.Values[ds.GetColIndex("Name")].Set(anObj.ToString());
            r.Values[ds.GetColIndex("Tags")].Set(anObj.TechInfo.Tags);
        }
    }
}
