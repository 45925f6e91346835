/*
 * Replaces the model's standard meta-model with a new one while keeping its configuration layer.
 * UpdateMMStandard first writes the current configuration to a temporary XML file and reads it
 * back as a separate copy. It then drops the database views, substitutes the meta-model, and
 * merges the configuration back section by section, saving each one and reporting progress through
 * the tracer. UpdateTranslations reconciles the new model's vocabularies with the stored ones and
 * returns them, so that configuration vocabularies can be merged into the same objects before they
 * are saved. The expand mode is forced to Developer for the whole run and restored in a finally
 * block.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ADIF;
using AlfaCore.ClassModelDefs;
using AlfaCore.Design;
using AlfaCore.Events;
using AlfaCore.ReferenceData;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace ZendeLin
{
    public partial class AlfaMMDesignManager
    {
        #region Standard

        /// <summary>
        /// Splits the new meta-model's vocabularies by culture: an invariant-culture vocabulary is
        /// an original, and any other culture is a translation. Each one is reconciled with its
        /// stored counterpart and collected for saving. The caller gets back the stored originals,
        /// the stored translations (null when the new model has no translated vocabulary) and the
        /// list of translated vocabularies.
        /// </summary>
        private (AlfaCore.AlfaVocCompilation oriCompilation, AlfaVocCompilationArray allTranslations, List<AlfaVocabulary> usrTranslations) UpdateTranslations
            (AlfaMetaModel newStndMM, bool bSaveTranslationsInDB)
        {
            // Stored originals are read once, before the loop, and every invariant-culture
            // vocabulary is looked up in this compilation by its source.
            AlfaCore.AlfaVocCompilation oriCompilation = trManager.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.MetaModelMgr);
            // Translations are read lazily: this flag makes ReadTranslations run at most once, and
            // only when a non-invariant vocabulary turns up. Otherwise translationsArray stays
            // null and is returned as null.
            bool bFirstTrans = true;
            AlfaVocCompilationArray translationsArray = null;

            List<AlfaVocabulary> trList = new List<AlfaVocabulary>();
            List<AlfaVocabulary> oriList = new List<AlfaVocabulary>();

            for (int i = 0; i < newStndMM.Vocabularies.Count; i++)
            {
                AlfaVocabulary vocab = newStndMM.Vocabularies[i];
                // A vocabulary skipped here goes into neither list, so it is neither saved nor
                // returned to the caller.
                if (AlfaVocSource.IsValidSource(vocab.Source) == false)
                {
                    continue; // ignore invalid sources
                }
                if (vocab.Culture == CultureInfo.InvariantCulture.LCID)
                {
                    // Aqui das oriignais
                    AlfaVocabulary originals = oriCompilation.GetVocabulary(vocab.Source);

                    // The incoming vocabulary object is the one that is updated and later saved;
                    // the stored originals are only read from here.
                    vocab.UpdateReferences(originals, true, false); // reference names changed, all original names
                    vocab.AddDBEntries(originals); // new entries have been added
                    oriList.Add(vocab);
                }
                else
                {
                    // aqui das traducoes
                    if (bFirstTrans)
                    {
                        // Only does this if any translations exist for the new meta-model
                        translationsArray = trManager.ReadTranslations(false);
                        bFirstTrans = false;
                    }
                    // The stored vocabulary is matched by both culture and source, so each
                    // language of a source is reconciled separately.
                    AlfaVocabulary translations = translationsArray.GetVocabulary(vocab.Culture, vocab.Source);

                    vocab.UpdateReferences(translations, true, false); // reference names changed, all original names
                    vocab.AddDBEntries(translations); // new entries have been added
                    trList.Add(vocab);
                }
            }

            // Originals are saved whenever any exist, whatever bSaveTranslationsInDB says.
            if (oriList.Count > 0)
            {
                trManager.SaveOriginals(oriList, tracer.UpdateErrors);
            }

            // The caller asks for this save only when there is no configuration snapshot.
            // Otherwise it merges configuration vocabularies into the returned list and saves that
            // list itself, so the list is stored once, after the merge.
            if (bSaveTranslationsInDB && trList.Count > 0)
            {
                trManager.SaveVocabulary(trList, tracer.UpdateErrors);
            }

            return (oriCompilation, translationsArray, trList);
        }

        /// <summary>
        /// Runs the full standard update: snapshot the configuration, substitute the meta-model,
        /// restore the configuration, then merge and save each section of the new standard in a
        /// fixed order. The tracer percentages passed to ReportBegin and ReportEnd only drive
        /// progress display.
        /// </summary>
        public void UpdateMMStandard(AlfaMMUpdateInfo anUpdateInfo)
        {
            // A pending update stored on the instance takes precedence over the argument. It is
            // cleared here, so a later call uses its own argument again.
            if (this.mmUpdateInfo != null)
            {
                anUpdateInfo = this.mmUpdateInfo;
                this.mmUpdateInfo = null;
            }

            AlfaMetaModel newStndMM = anUpdateInfo.MetaModel;

            // The previous mode is kept so the finally block can restore it even when a step
            // throws.
            DeveloperMode previousDeveloperMode = ms.ExpandManager.Mode;
            this.ms.ExpandManager.Mode = DeveloperMode.Developer;

            tracer.ReportProgress(0, Tr.Translate("Update Standard Meta-Model"));

            try
            {
                AlfaMetaModel originalConfigMetaModel = null;
                AlfaModelSource newStndMMAMS = newStndMM.ModelSource;

                // These flags define what the configuration snapshot holds; they are passed to
                // both GetFilteredMetaModel and WriteXml. They are separate from
                // anUpdateInfo.MetaModelInfo, which decides later which sections of the new
                // standard are merged.
                AlfaMetaModelInfo metaModelInfo = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig);
                metaModelInfo.ContainsADIFSchemes = true;
                metaModelInfo.ContainsClassModel = true;
                metaModelInfo.ContainsDbExtensions = true;
                metaModelInfo.ContainsPresentationModel = true;
                metaModelInfo.ContainsEnvOptions = true;
                metaModelInfo.ContainsEventTemplates = true;
                metaModelInfo.ContainsDataWorkbenches = true;
                metaModelInfo.ContainsMultiCultures = true;
                metaModelInfo.ContainsVocabularies = true;
                metaModelInfo.ContainsIcons = true;
                metaModelInfo.ContainsDiagrams = true;

                // Tag removal runs before the snapshot, so the objects it removes are not part of
                // the saved configuration.
                if (anUpdateInfo.RemoveTags.Count > 0)
                {
                    tracer.ReportBegin(30, string.Format(Tr.Translate("Removing Objects by Tags..."), anUpdateInfo.RemoveTags.ToCommaString()));
                    RemoveByTags(null, anUpdateInfo.RemoveTags, true);
                }

                // The snapshot round-trips through a temporary XML file into a new AlfaMetaModel,
                // which gives a copy that no longer depends on the live model source replaced
                // below. When RemoveConfig is set, originalConfigMetaModel stays null and every
                // configuration merge below is skipped.
                if (!anUpdateInfo.RemoveConfig)
                {
                    tracer.ReportBegin(1, Tr.Translate("Saving configuration..."));
                    string tempPath = Path.GetTempFileName();
                    AlfaMetaModel curConfigMM = GetFilteredMetaModel(this.ms, metaModelInfo, true);
                    curConfigMM.WriteXml(tempPath, metaModelInfo);
                    originalConfigMetaModel = new AlfaMetaModel(new AlfaModelSource(true));
                    originalConfigMetaModel.ReadXml(tempPath);
                    File.Delete(tempPath);
                    tracer.ReportEnd(2);
                }

                tracer.ReportBegin(5, Tr.Translate("Delete Database Views..."));
                // Views are dropped before the meta-model is replaced. Both branches of the
                // DB-extension step below call DbExtensionManager.SaveIntoDatabase to recreate
                // them, so that step must run on every path.
                AlfaStrArray deletedViews = this.ms.DB.DeleteAllDbViews();
                tracer.WriteLogInfo(Tr.Translate("Deleted Database Views:") + " " + deletedViews.ToCommaString());
                tracer.ReportEnd(6);

                tracer.ReportBegin(6, Tr.Translate("Substitute Meta-Model..."));
                // From here on, mmm.ModelSource holds the new standard; the configuration exists
                // only in originalConfigMetaModel.
                this.mmm.SubstituteMetaModel(newStndMMAMS);
                tracer.ReportEnd(14);

                if (originalConfigMetaModel != null)
                {
                    tracer.ReportBegin(15, Tr.Translate("Reading configuration..."));
                    // After the configuration class model is merged back, only classes flagged
                    // Changed are checked against the limits below.
                    MergeConfigClassModel(originalConfigMetaModel.ModelSource, metaModelInfo.ContainsMultiCultures);
                    for (int i = 0; i < mmm.ModelSource.Classes.Count; i++)
                    {
                        AlfaClass @class = mmm.ModelSource.Classes[i];

                        if (@class.Changed)
                        {
                            // Exceeding the property limit only logs a warning; the class is left
                            // as it is and the update continues.
                            if (@class.GlobalProperties.Count > AlfaClass.MAX_NUM_CLASS_PROPERTIES)
                            {
                                if (this.tracer?.LogWriter != null)
                                {
                                    this.tracer.LogWriter.WriteWarning(string.Format(Tr.Translate("The number of class properties for class {0} exceeds the number of class properties permissible for a class."), @class.Name, AlfaClass.MAX_NUM_CLASS_PROPERTIES));
                                }
                            }
                            // The column count is computed against the current model source and
                            // compared with that model source's maximum; an excess only produces a
                            // warning.
                            if (@class.CalculateDBColumns(this.mmm.ModelSource) > AlfaClass.GetMaxNumDBColumns(this.mmm.ModelSource))
                            {
                                this.tracer?.LogWriter?.WriteWarning(string.Format(Tr.Translate("The number of DB columns for class {0} exceeds the number of DB columns permissible for a DB table."), @class.Name));
                            }

                            // A true result means duplicate keys were removed, and strError
                            // describes what was removed; it is logged as a warning.
                            if (@class.RemoveClassKeyDuplications(out string strError))
                                this.tracer?.LogWriter?.WriteWarning(strError);

                            if (@class.RemoveAuditKeyDuplications(out string strError2))
                                this.tracer?.LogWriter?.WriteWarning(strError2);



                        }


                    }
                    tracer.ReportEnd(19);
                }

                tracer.ReportBegin(20, Tr.Translate("Save Meta-Model..."));
                // The meta-model is saved before GenerateMMInfo runs. A failure while generating
                // the information is logged at debug level and swallowed, so it does not stop the
                // update.
                mmm.SaveIntoDatabase();
                try
                {
                    if (ms.Alias.GenerateMMInfo)
                    {
                        tracer.ReportBegin(99, Tr.Translate("Generate Meta-Model Information..."));
                        ms.GenerateMMInfo();
                        tracer.ReportEnd(100);
                    }
                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                }

                // After the save, every key of every class left inactive is reported by key and
                // class name; nothing is reactivated here.
                foreach (AlfaClass @class in mmm.ModelSource.Classes)
                {
                    foreach (AlfaClassKey key in @class.Keys)
                    {
                        if (!key.IsActivated)
                        {
                            if (this.tracer?.LogWriter != null)
                            {
                                this.tracer.LogWriter.WriteWarning(string.Format(Tr.Translate("The class key {0} from the class {1} has been inactivated because the database would not be able to enforce the key with the data in presence."), key.Name, @class.Name));
                            }
                        }

                    }
                }

                // The configuration culture must exist among the meta-model cultures and be either
                // the default culture or one with IsInstTrans. If not, only a warning is logged.
                AlfaMMCulture configCulture = mmm.ModelSource.MultiCultureManager.MMCultures.Find(mmm.ModelSource.MultiCultureManager.DefaultCulture.ConfigCulture);
                if (configCulture == null || (!configCulture.IsDefault && !configCulture.IsInstTrans))
                {
                    string strError = string.Format(Tr.Translate("The Configuration Culture {0} must be a Meta-Model culture and support data translation."), mmm.ModelSource.MultiCultureManager.DefaultCulture.ConfigCultureDisplayName);
                    if (this.tracer?.LogWriter != null)
                        this.tracer.LogWriter.WriteWarning(strError);
                }

                UpdateStandardEnvOptions(newStndMMAMS);

                tracer.ReportBegin(30, Tr.Translate("Updating View Model..."));
                // The standard view model is merged first and the configuration view model is
                // merged on top; the result is saved and then sorted.
                ms.ViewManager.MergeContent(newStndMMAMS.ViewManager, true, true);
                tracer.ReportEnd(39);

                if (originalConfigMetaModel != null)
                {
                    MergeConfigViewModel(originalConfigMetaModel.ModelSource, false, AlfaMMUpdateInfo.ConfigEnvironment.Standard);
                }

                tracer.ReportBegin(40, Tr.Translate("Saving View Model..."));
                ms.ViewManager.SaveIntoDatabase();
                ms.ViewManager.Sort();
                tracer.ReportEnd(49);

                tracer.ReportBegin(50, Tr.Translate("Updating Diagram Model..."));
                // CopyFrom replaces the diagrams with the standard ones, and the configuration
                // diagrams are merged afterwards. EmptyOnSave is set before the save that follows.
                ms.DiagramManager.CopyFrom(newStndMMAMS.DiagramManager);
                if (originalConfigMetaModel != null)
                {
                    ms.DiagramManager.MergeContent(originalConfigMetaModel.ModelSource.DiagramManager);
                }
                ms.DiagramManager.EmptyOnSave = true;
                tracer.ReportBegin(55, Tr.Translate("Saving Diagram Model..."));
                ms.DiagramManager.SaveIntoDatabase();
                tracer.ReportEnd(59);

                // The flags from here on come from the update info, not from the local snapshot
                // flags. Icons are cleared first, so the saved set contains only the standard
                // icons plus any configuration icons.
                if (anUpdateInfo.MetaModelInfo.ContainsIcons)
                {
                    tracer.ReportBegin(60, Tr.Translate("Updating Standard Icons..."));
                    ms.IconManager.Clear();
                    ms.IconManager.MergeContent(newStndMMAMS.IconManager);
                    if (originalConfigMetaModel != null)
                    {
                        ms.IconManager.MergeContent(originalConfigMetaModel.ModelSource.IconManager);
                    }
                    ms.IconManager.SaveIntoDatabase();
                    tracer.ReportEnd(64);
                }

                // Database information is written once the core model sections have been saved,
                // before the optional merges that follow.
                ms.DB.DbInfo.Write();

                if (anUpdateInfo.MetaModelInfo.ContainsReports)
                {
                    tracer.ReportBegin(75, Tr.Translate("Merging Reports..."));
                    this.ms.ReportManager.MergeContent(newStndMM.ReportManager, true, true);
                    this.ms.ReportManager.SaveIntoDatabase(true);
                    tracer.ReportEnd(77);
                }
                if (anUpdateInfo.MetaModelInfo.ContainsPublications)
                {
                    tracer.ReportBegin(77, Tr.Translate("Merging Publications..."));
                    this.ms.PublicationManager.MergeContent(newStndMM.PublicationManager, true, true);
                    this.ms.PublicationManager.SaveIntoDatabase(false);
                    tracer.ReportEnd(79);
                }
                if (anUpdateInfo.MetaModelInfo.ContainsWorkflows)
                {
                    tracer.ReportBegin(80, Tr.Translate("Merging Workflow Templates..."));
                    this.ms.WorkflowManager.MergeContent(newStndMM.WorkflowManager.DesignTimeTemplates, true, true);
                    this.ms.WorkflowManager.SaveIntoDatabase(true);
                    tracer.ReportEnd(85);
                }
                if (anUpdateInfo.MetaModelInfo.ContainsEventTemplates)
                {
                    tracer.ReportBegin(80, Tr.Translate("Merging Event Templates..."));
                    MergeAEMFEventTemplates(newStndMM.EventManager.EventTemplates, true, true);
                    ms.EventManager.SaveIntoDatabase();
                    // Publication-type event templates still present after the merge are only
                    // reported, each by name; they are not removed.
                    List<AEMF_EventTemplate> obsoletePubTemplates =
                        ms.EventManager.EventTemplates.FindAll(e => e.EventType == EventTypes.Publication);

                    if (obsoletePubTemplates != null && obsoletePubTemplates.Count > 0)
                    {
                        for (int i = 0; i < obsoletePubTemplates.Count; i++)
                        {
                            if (this.tracer?.LogWriter != null)
                                this.tracer.LogWriter.WriteWarning(string.Format(Tr.Translate("The publication event template '{0}' is obsolete and should be migrated."), obsoletePubTemplates[i].Name));
                        }
                    }


                    tracer.ReportEnd(85);
                }

                if (anUpdateInfo.MetaModelInfo.ContainsDataWorkbenches)
                {
                    tracer.ReportBegin(80, Tr.Translate("Merging Data Workbenches..."));
                    this.ms.DataWorkbenchManager.MergeContent(newStndMM.DataWorkbenchManager.DataWorkbenches, true, true);
                    tracer.WriteLogInfo(Tr.Translate("Merging Data Workbench Extention Groups..."));
                    this.ms.DataWorkbenchManager.MergeContent(newStndMM.DataWorkbenchManager.ReportGroups, true, true);
                    this.ms.DataWorkbenchManager.SaveIntoDatabase();
                    tracer.ReportEnd(85);
                }

                // Both branches recreate the database views dropped earlier. The only difference
                // is whether the new standard's database extensions are merged first.
                if (anUpdateInfo.MetaModelInfo.ContainsDbExtensions)
                {
                    tracer.ReportBegin(86, Tr.Translate("Merging Database Views..."));
                    ms.DbExtensionManager.MergeContent(newStndMM.ModelSource.DbExtensionManager, true, true);
                    tracer.ReportEnd(87);
                    tracer.ReportBegin(87, Tr.Translate("Recreating Database Views..."));
                    ms.DbExtensionManager.SaveIntoDatabase();
                    LogStateOfDatabaseViews();
                    tracer.ReportEnd(88);


                }
                else
                {
                    tracer.ReportBegin(86, Tr.Translate("Recreating Database Views..."));
                    ms.DbExtensionManager.SaveIntoDatabase();
                    LogStateOfDatabaseViews();
                    tracer.ReportEnd(87);
                }

                if (anUpdateInfo.MetaModelInfo.ContainsADIFSchemes)
                {
                    // An empty or null scheme list skips the whole step, and the configuration
                    // schemes are then not merged either.
                    if (newStndMM.ADIFSchemes != null && newStndMM.ADIFSchemes.Count > 0)
                    {
                        tracer.ReportBegin(90, Tr.Translate("Merging ADIF Schemes..."));
                        ADIF_SchemeManager.MergeSchemesInDatabase(this.ms, newStndMM.ADIFSchemes, true); // try to merge the new schemes in the database
                        if (originalConfigMetaModel != null)
                        {
                            MergeConfigADIFSchemes(originalConfigMetaModel.ADIFSchemes, true); // try to merge the config schemes in the database
                        }
                        tracer.ReportEnd(95);
                    }
                }

                if (anUpdateInfo.MetaModelInfo.ContainsResourceBundles)
                {
                    tracer.ReportBegin(90, Tr.Translate("Merging Resource Bundles..."));
                    ms.ResourceBundleManager.MergeContent(newStndMM.ModelSource.ResourceBundleManager, true, true);
                    ms.ResourceBundleManager.SaveIntoDatabase();
                    tracer.ReportEnd(95);
                }

                if (anUpdateInfo.MetaModelInfo.ContainsUIGroups)
                {
                    tracer.ReportBegin(90, Tr.Translate("Merging UI Groups..."));
                    ms.ThemeManager.MergeContent(newStndMM.ModelSource.ThemeManager.StyleGroups, true, true, null);
                    ms.ThemeManager.SaveIntoDatabase(ms);
                    tracer.ReportEnd(95);
                }

                if (anUpdateInfo.MetaModelInfo.ContainsUIThemes)
                {
                    tracer.ReportBegin(90, Tr.Translate("Merging UI Themes..."));
                    ms.ThemeManager.MergeContent(newStndMM.ModelSource.ThemeManager.Themes, true, true, null);
                    ms.ThemeManager.SaveIntoDatabase(ms);
                    tracer.ReportEnd(95);
                }

                if (anUpdateInfo.MetaModelInfo.ContainsGlobalFilterParams)
                {
                    tracer.ReportBegin(90, Tr.Translate("Merging Global Filter Parameters..."));
                    ms.GlobalFilterManager_design.MergeContent(newStndMM.ModelSource.GlobalFilterManager_design, true, true);
                    ms.GlobalFilterManager_design.SaveIntoDatabase();
                    tracer.ReportEnd(95);
                }

                if (anUpdateInfo.MetaModelInfo.ContainsMultiWSConfigurations)
                {
                    tracer.ReportBegin(90, Tr.Translate("Merging Multiple Workspace configurations..."));
                    ms.DefMultipleConfigManager.MergeConfigSets(newStndMM.ModelSource.DefMultipleConfigManager.DefConfigSets);
                    ms.ResourceBundleManager.SaveIntoDatabase();
                    tracer.ReportEnd(95);
                }

                // Translations are handled after all sections. Passing originalConfigMetaModel ==
                // null means they are saved immediately only when there is no configuration to
                // merge into them.
                tracer.ReportBegin(68, Tr.Translate("Updating Translations..."));
                AlfaCore.AlfaVocCompilation oriCompilation = null;
                AlfaCore.AlfaVocCompilationArray allTranslations = null;
                List<AlfaCore.AlfaVocabulary> usrVocbularies = null;
                (oriCompilation, allTranslations, usrVocbularies) = UpdateTranslations(newStndMM, originalConfigMetaModel == null);
                tracer.ReportEnd(69);

                AlfaCore.AlfaDesignTemplateOriginals dtOriginals = newStndMM.DesignTemplateOriginals;
                // Design template originals take their references from the DesignTemplateStrings
                // of the originals compilation returned just above.
                if (dtOriginals != null && dtOriginals.Count > 0)
                {
                    tracer.ReportBegin(70, Tr.Translate("Merging Design Template Originals..."));
                    dtOriginals.UpdateReferences(oriCompilation.DesignTemplateStrings);
                    this.trManager.SaveDesignTemplateStrings(dtOriginals, tracer.UpdateErrors);
                    tracer.ReportEnd(72);
                }


                if (originalConfigMetaModel != null)
                {
                    // Dah merge do configuation material com config-mat para esta execução
                    tracer.ReportBegin(96, Tr.Translate("Merging Vocabularies..."));
                    // The configuration vocabularies are merged into the compilations and the
                    // translated list returned by UpdateTranslations, and that list is saved once
                    // afterwards.
                    MergeConfigVocabularies(originalConfigMetaModel.Vocabularies,
                        false,
                        false,
                        oriCompilation,
                        allTranslations,
                        usrVocbularies);
                    if (usrVocbularies != null && usrVocbularies.Count > 0)
                    {
                        this.trManager.SaveVocabulary(usrVocbularies, tracer.UpdateErrors);
                    }
                }

                // The product version is converted to an integer and compared with a threshold;
                // the migration runs at or below it, and any text it returns is logged as a
                // warning.
                if ((int)AlfaProductVersion.GetProductVersion(ms.EnvOptions.ProductVersion) <= 10090)
                {
                    string warning = trManager.DesignTemplatesVocabulariesMigration10_9();
                    if (!string.IsNullOrEmpty(warning))
                    {
                        if (this.tracer?.LogWriter != null)
                            this.tracer.LogWriter.WriteWarning(warning);
                    }

                }

                // Runtime translation is initialised only after all vocabularies have been saved;
                // reports and workflows then refresh their translations from it.
                AlfaCore.Tr.InitRuntimeTranslation(ms);

                this.ms.ReportManager.UpdateTranslation();
                this.ms.WorkflowManager.UpdateTranslation();


                // A second version threshold decides whether extensions are migrated.
                if ((int)AlfaProductVersion.GetProductVersion(ms.EnvOptions.ProductVersion) <= 10060)
                {
                    MigrateExtensions();
                }

                tracer.ReportEnd(99);

                tracer.ReportProgress(100, Tr.Translate("Standard meta-model has been updated"));

                // Extensions are updated after the standard update has reported 100 percent
                // progress.
                UpdateMMStandardInExtensions(anUpdateInfo);

                if (anUpdateInfo.MetaModelInfo.ContainsReferenceData)
                {
                    // Reference data has its own try/catch: an error is reported and logged but
                    // not rethrown, so the standard update is still treated as done.
                    try
                    {
                        Tracer.ReportBegin(1, Tr.Translate("Updating Reference Data..."));

                        ReferenceDataManager mgr = new ReferenceDataManager(ms);
                        // Rescan runs before the merge, so the incoming reference data is merged
                        // against the current contents.
                        mgr.Rescan();
                        mgr.MergeContent(anUpdateInfo.MetaModel.ReferenceDataManager);
                        Tracer.ReportEnd(9);
                    }
                    catch (Exception e)
                    {
                        Tracer.ReportError(e);
                        QuanoLix.LogHelper.WriteError(LogSubjects.Exception, "UpdateMM Exception: " + e.Message, e);
                    }
                }
            }
            finally
            {
                // Restores the expand mode saved at the start, on success or failure.
                this.ms.ExpandManager.Mode = previousDeveloperMode;
            }

        }
        #endregion
    }
}
