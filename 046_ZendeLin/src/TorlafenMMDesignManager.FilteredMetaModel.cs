/*
 * Builds a reduced copy of a meta model from a model source, keeping only the objects that an
 * AlfaMetaModelInfo selects. GetFilteredMetaModel first tries a fast path that copies the whole
 * source. Otherwise it creates an empty target meta model and fills its managers one object
 * category at a time, and most categories send each candidate through IsMetaModelObjectMatched.
 * That predicate combines the filter's tech-info and name checks, change and type checks, hidden
 * visibility and accessibility against the meta-model type. Vocabularies are added last by
 * GetMMVocs, which needs an open database. The SaveMMStandard overloads filter and then serialize,
 * while SetConfigName and SetCurrentConfiguration stamp a configuration name onto reference data.
 */
namespace ZendeLin
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using QuanoLix;
    using AlfaCore;
    using AlfaCore.ClassModelDefs;
    using AlfaCore.DataWorkbench;
    using AlfaCore.Design;
    using AlfaCore.Events;
    using AlfaCore.GlobalFilterParams;
    using AlfaCore.Licensing;
    using AlfaCore.ReferenceData;
    using AlfaCore.ResourceBundles;

    /// <summary>
    /// Manager-Klasse zum Lesen/Schreiben von jeweils gefilterten MetaModel-Instanzen.
    /// </summary>
    public partial class AlfaMMDesignManager
    {
        #region Methoden

#pragma warning disable CA1502

        /// <summary>
        /// Einen Meta-Model-Filter auf ein Meta-Model anwenden und das daraus resultierende
        /// Meta-Model zurueckgeben.
        /// </summary>
        /// <param name="srcMS">TorlafenModelSource-Instanz.</param>
        /// <param name="anInfo">Meta-Modell-Filter.</param>
        /// <param name="bIncludeHidden">Versteckte Objekte erfassen?</param>
        /// <returns>Meta-Model.</returns>
        public static AlfaMetaModel GetFilteredMetaModel(AlfaModelSource srcMS, AlfaMetaModelInfo anInfo, bool bIncludeHidden = true)
        {
            // Without an ExpandManager the mode falls back to Developer. This matters later,
            // because objects without accessibility information only pass IsMetaModelObjectMatched
            // in Expand mode, and application and explorer definitions are only taken in Expand
            // mode.
            DeveloperMode aDevMode = (srcMS.ExpandManager != null) ? srcMS.ExpandManager.Mode : DeveloperMode.Developer;
            // bDBOpen is only consulted by the fast path below, to decide whether ADIF schemes can
            // be read.
            bool bDBOpen = (srcMS.DB != null) && srcMS.DB.IsOpen();

            AlfaMetaModel trgMM;
            // Fast path: with type StandardAndConfig and an empty filter, the whole source is
            // copied through the AlfaMetaModel(srcMS) constructor. IsMetaModelObjectMatched is
            // never called here, so bIncludeHidden and the accessibility rules have no effect. For
            // example, a Public class and a Private class both end up in the result.
            if ((anInfo.Type == AlfaMetaModelInfo.Types.StandardAndConfig) && anInfo.IsFilterEmpty)
            {
                // Optimiertes Kopieren ohne Version und offene Datenbankverbindung:
                trgMM = new AlfaMetaModel(srcMS);

                // If the database is closed, trgMM.ADIFSchemes keeps whatever the constructor gave
                // it, and no read is attempted.
                if (anInfo.ContainsADIFSchemes && bDBOpen)
                {
                    trgMM.ADIFSchemes = ADIF_SchemeManager.ReadFromDatabase(srcMS.Context);
                }

                if (anInfo.ContainsVocabularies)
                {
                    // GetMMVocs checks ContainsVocabularies and the database state again itself,
                    // so a closed database simply yields no vocabularies.
                    GetMMVocs(srcMS, trgMM, anInfo);
                }
                // The fast path returns here, so none of the per-category filtering below runs for
                // it.
                return trgMM;
            }

            // From here on the target starts empty, and each enabled category below adds only
            // matched objects into trgMS's managers. vm is the target's view manager, used by the
            // presentation-model step.
            trgMM = new AlfaMetaModel();
            AlfaModelSource trgMS = trgMM.ModelSource;
            AlfaViewManager vm = trgMS.ViewManager;

            // Umgebungsoptionen kopieren, wenn sie gebraucht werden:
            if (anInfo.ContainsEnvOptions)
            {
                // The environment options are copied by XML round-trip into the target's existing
                // options object, using "AlfaEnvironmentOptions" as the element name.
                XmlSerializableUtils.Copy(srcMS.EnvOptions, "AlfaEnvironmentOptions", trgMS.EnvOptions);
            }

            if (anInfo.ContainsMultiCultures)
            {
                // Set may bring the source's API cultures along. The block below therefore clears
                // that list and refills it with only the matching cultures.
                trgMS.MultiCultureManager.Set(srcMS.MultiCultureManager);
            }

            // This runs for either flag, so with ContainsMultiCultures alone the API cultures are
            // still filtered rather than taken wholesale.
            if (anInfo.ContainsAPICultures || anInfo.ContainsMultiCultures)
            {
                AlfaApiCultureArray cs = srcMS.MultiCultureManager.ApiCultures;
                trgMS.MultiCultureManager.ApiCultures.Clear();

                for (int i = 0; i < cs.Count; i++)
                {
                    // Each culture goes through the same predicate as every other object, so an
                    // active filter can drop cultures.
                    if (IsMetaModelObjectMatched(anInfo, cs[i], cs[i].Name, aDevMode, bIncludeHidden))
                    {
                        trgMS.MultiCultureManager.ApiCultures.Add(cs[i]);
                    }
                }
            }

            // When true, a class that does not match by itself is still taken if any of its
            // properties, keys, audit keys or property local settings matches.
            bool bApplyParametersSelectively = true;

            // Im Export im Entwicklermodus werden Klassen nicht zusaetzlich ueber ihre Attribute,
            // Schluessel und lokalen Einstellungen ausgewaehlt
            if ((anInfo.Type == AlfaMetaModelInfo.Types.Config) && (aDevMode == DeveloperMode.Developer))
            {
                // Config type in Developer mode: a class is only selected by its own match, and
                // its members are never consulted.
                bApplyParametersSelectively = false;
            }

            if (anInfo.ContainsClassModel)
            {
                foreach (AlfaClass cl in srcMS.Classes)
                {
                    // The class itself is checked first; the member loops below only run when this
                    // fails.
                    bool bIsMatched = IsMetaModelObjectMatched(anInfo, cl, cl.Name, aDevMode, bIncludeHidden);

                    // Example: the filter names property "Price" and class Order does not match,
                    // but its property Price does. Order is then cloned whole, with all its
                    // properties, not just Price. Each loop stops at its first hit, but the
                    // following loops still run.
                    if (!bIsMatched && bApplyParametersSelectively)
                    {
                        foreach (AlfaProperty prop in cl.Properties)
                        {
                            if (IsMetaModelObjectMatched(anInfo, prop, prop.Name, aDevMode, bIncludeHidden))
                            {
                                bIsMatched = true;
                                break;
                            }
                        }

                        foreach (AlfaClassKey key in cl.Keys)
                        {
                            if (IsMetaModelObjectMatched(anInfo, key, key.Name, aDevMode, bIncludeHidden))
                            {
                                bIsMatched = true;
                                break;
                            }
                        }

                        foreach (AlfaAuditKey auditKey in cl.AuditKeys)
                        {
                            if (IsMetaModelObjectMatched(anInfo, auditKey, auditKey.Name, aDevMode, bIncludeHidden))
                            {
                                bIsMatched = true;
                                break;
                            }
                        }

                        foreach (AlfaPropertyLocalSettings localSetting in cl.PropertyLocalSettings)
                        {
                            if (IsMetaModelObjectMatched(anInfo, localSetting, localSetting.Name, aDevMode, bIncludeHidden))
                            {
                                bIsMatched = true;
                                break;
                            }
                        }
                    }

                    // Matched classes are copied into a new AlfaClass via Set. The trimming below
                    // edits this new instance and reads the original members from cl.
                    if (bIsMatched)
                    {
                        AlfaClass clone = new AlfaClass();
                        clone.Set(cl);
                        trgMS.Classes.Add(clone);

                        // The trimming applies only to the Standard type. Config and
                        // StandardAndConfig keep protected classes as copied.
                        if (anInfo.Type == AlfaMetaModelInfo.Types.Standard)
                        {
                            // Alle oeffentlichen Attribute geschuetzter Klassen muessen aus dem
                            // Standard-MetaModell herausgefiltert werden. Diese besondere Logik gilt
                            // nur für das Standard-MetaModell.
                            if (clone.IsProtected())
                            {
                                // These collected names are later subtracted from each key's
                                // content.
                                AlfaStrArray PublicPropNames = new AlfaStrArray();

                                // Alle zu filternden Attribute bestimmen
                                for (int i = clone.Properties.Count - 1; i >= 0; i--)
                                {
                                    // The loop runs backwards so that RemoveAt does not shift
                                    // entries that have not been visited yet.
                                    AlfaProperty prop = clone.Properties[i];
                                    if (prop.IsPublic)
                                    {
                                        clone.Properties.RemoveAt(i);
                                        PublicPropNames.Add(prop.Name);
                                    }
                                }

                                // Neue Schluessel auf Basis der gefilterten Attribute bestimmen
                                clone.Keys.Clear();
                                // Keys are rebuilt from the source class cl, not from the clone.
                                // Public keys are skipped, and every other key is copied and then
                                // trimmed of the removed public property names.
                                for (int i = 0; i < cl.Keys.Count; i++)
                                {
                                    if (!cl.Keys[i].IsPublic)
                                    {
                                        // The content edits below are made on mkKeyClone, not on
                                        // cl.Keys[i].
                                        AlfaClassKey mkKeyClone = new AlfaClassKey(cl.Keys[i]);

                                        // Differenz aus Reihenfolgen macht die gefilterte Reihenfolge aus:
                                        mkKeyClone.Content.Set(mkKeyClone.Content.Difference(PublicPropNames));

                                        // Leere Schluessel werden nicht gebraucht.
                                        if (mkKeyClone.Content.Count > 0)
                                        {
                                            // Example: key content [A, B, C] with B public becomes
                                            // [A, C] and is kept. A key whose content is only [B]
                                            // becomes empty and is dropped.
                                            clone.Keys.Add(mkKeyClone);
                                        }
                                    }
                                }

                                // Sicherheitsmechanismus zum Entfernen aller "Public"-Schluessel
                                for (int i = clone.Keys.Count - 1; i >= 0; i--)
                                {
                                    // A backward second pass removes any key in clone.Keys that
                                    // still reports IsPublic.
                                    if (clone.Keys[i].IsPublic)
                                    {
                                        clone.Keys.RemoveAt(i);
                                    }
                                }

                                // Nur nicht-oeffentliche lokale Attributeinstellungen uebernehmen
                                clone.PropertyLocalSettings.Clear();
                                // Local settings are likewise rebuilt from cl, and only those
                                // whose IsPublic() is false are taken.
                                for (int i = 0; i < cl.PropertyLocalSettings.Count; i++)
                                {
                                    if (!cl.PropertyLocalSettings[i].IsPublic())
                                    {
                                        // Each kept setting is copied by XML round-trip into a
                                        // fresh object. ClassName is set before the copy.
                                        AlfaPropertyLocalSettings settingClone = new AlfaPropertyLocalSettings();
                                        settingClone.ClassName = cl.PropertyLocalSettings[i].ClassName;
                                        XmlSerializableUtils.Copy(cl.PropertyLocalSettings[i], "AlfaPropertyLocalSettings", settingClone);
                                        clone.PropertyLocalSettings.Add(settingClone);
                                    }
                                }
                            }
                        }
                    }

                    // This runs once for every source class, matched or not, so the target's class
                    // lookup is rebuilt after each possible add.
                    trgMS.SourceManager.RebuildClassesHash();
                }

                // Enums and property groups are filtered with the same predicate. They are not
                // copied the way classes are.
                foreach (AlfaEnum en in srcMS.EnumManager.Enums)
                {
                    if (IsMetaModelObjectMatched(anInfo, en, en.Name, aDevMode, bIncludeHidden))
                    {
                        trgMS.EnumManager.Enums.Add(en);
                    }
                }

                srcMS.ClassModelManager.PropertyGroups.ForEach(item =>
                {
                    if (IsMetaModelObjectMatched(anInfo, item, item.Name, aDevMode, bIncludeHidden))
                    {
                        trgMS.ClassModelManager.PropertyGroups.Add(item);
                    }
                });
            }

            // Application and explorer definitions are only considered in Expand mode. Every other
            // object definition is considered in any mode.
            if (anInfo.ContainsPresentationModel)
            {
                // Hier Sichten und View-Hierarchie laden:
                foreach (AlfaObjectDef orgDef in srcMS.ViewManager.GetAllObjectsInSingleArray())
                {
                    // Anwendungs- und Explorer-Definitionen nur im Laufzeitmodus uebernehmen
                    if ((aDevMode == DeveloperMode.Expand) || ((orgDef is not AlfaAppDef) && (orgDef is not AlfaExplorerDef)))
                    {
                        if (IsMetaModelObjectMatched(anInfo, orgDef, orgDef.Name, aDevMode, bIncludeHidden))
                        {
                            // Matched definitions go into the target view manager (vm), so the
                            // view-scheme loop below sees only the schemes added here.
                            vm.AddObject(orgDef);
                        }
                    }
                }

                // POConfigs der nicht privaten ViewSchemes einlesen
                if (srcMS.POConfigurationManager != null && srcMS.DB != null && srcMS.DB.IsOpen())
                {
                    // The loop iterates the target's view schemes, so it only covers schemes that
                    // passed the filter. It loads their PO configurations from the source manager.
                    foreach (AlfaViewScheme viewScheme in trgMM.ModelSource.ViewManager.ViewSchemes)
                    {
                        if (!viewScheme.IsPrivate)
                        {
                            // Private schemes are skipped. The lookup key is "ViewScheme:"
                            // followed by the scheme name, with "PresentationObject" as the second
                            // argument.
                            viewScheme.POConfigurations = srcMS.POConfigurationManager.ReadEx("ViewScheme:" + viewScheme.Name, "PresentationObject");
                        }
                    }
                }
            }

            if (anInfo.ContainsDiagrams)
            {
                // Diagram definitions are handled as IDefAttributes, so they can pass the extended
                // checks of an active filter.
                foreach (IDefAttributes orgDef in srcMS.DiagramManager.GetAllObjectsInSingleArray())
                {
                    if (IsMetaModelObjectMatched(anInfo, orgDef, orgDef.Name, aDevMode, bIncludeHidden))
                    {
                        trgMS.DiagramManager.AddObject(orgDef);
                    }
                }
            }

            if (anInfo.ContainsIcons)
            {
                // All icons are fetched first, and each matched one is added by AddIcon.
                AlfaIconArray icons = srcMS.IconManager.GetAllIcons();
                for (int i = 0; i < icons.Count; i++)
                {
                    if (IsMetaModelObjectMatched(anInfo, icons[i], icons[i].Name, aDevMode, bIncludeHidden))
                    {
                        trgMS.IconManager.AddIcon(icons[i]);
                    }
                }
            }

            if (anInfo.ContainsADIFSchemes)
            {
                // Unlike the fast path, this branch does not check bDBOpen. trgMM.ADIFSchemes
                // becomes a new array even when no scheme matches, so it is empty rather than left
                // as before.
                ADIF_SchemeArray allADIFSchemes = ADIF_SchemeManager.ReadFromDatabase(srcMS.Context);
                trgMM.ADIFSchemes = new ADIF_SchemeArray();
                foreach (ADIF_Scheme sch in allADIFSchemes)
                {
                    if (IsMetaModelObjectMatched(anInfo, sch, sch.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ADIFSchemes.Add(sch);
                    }
                }
            }

            if (anInfo.ContainsWorkflows)
            {
                // Workflow templates come from the design-time collection and are filtered one by
                // one.
                foreach (AlfaWorkflowTemplate orgDef in srcMS.WorkflowManager.DesignTimeTemplates)
                {
                    if (IsMetaModelObjectMatched(anInfo, orgDef, orgDef.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.WorkflowManager.DesignTimeTemplates.Add(orgDef);
                    }
                }
            }

            if (anInfo.ContainsEventTemplates)
            {
                // Event templates are filtered the same way.
                foreach (AEMF_EventTemplate orgDef in srcMS.EventManager.EventTemplates)
                {
                    if (IsMetaModelObjectMatched(anInfo, orgDef, orgDef.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.EventManager.EventTemplates.Add(orgDef);
                    }
                }
            }

            if (anInfo.ContainsDataWorkbenches)
            {
                // Workbenches and report groups are checked independently, so a report group can
                // be taken without any workbench, and the other way round.
                foreach (DataWorkbenchDef orgDWB in srcMS.DataWorkbenchManager.DataWorkbenches)
                {
                    if (IsMetaModelObjectMatched(anInfo, orgDWB, orgDWB.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ModelSource.DataWorkbenchManager.DataWorkbenches.Add(orgDWB);
                    }
                }

                foreach (AlfaCore.DataWorkbench.DataWorkbenchReportGroupDef orgDWBRG in srcMS.DataWorkbenchManager.ReportGroups)
                {
                    if (IsMetaModelObjectMatched(anInfo, orgDWBRG, orgDWBRG.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ModelSource.DataWorkbenchManager.ReportGroups.Add(orgDWBRG);
                    }
                }
            }

            if (anInfo.ContainsReports)
            {
                // Folders and reports are filtered separately. A report can be included while its
                // folder is not.
                foreach (AlfaReportFolder folder in srcMS.ReportManager.ReportFolders)
                {
                    if (IsMetaModelObjectMatched(anInfo, folder, folder.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ReportManager.ReportFolders.Add(folder);
                    }
                }

                foreach (AlfaReport report in srcMS.ReportManager.Reports)
                {
                    if (IsMetaModelObjectMatched(anInfo, report, report.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ReportManager.Reports.Add(report);
                    }
                }
            }

            if (anInfo.ContainsPublications)
            {
                // Publications are filtered the same way as the categories above.
                foreach (AlfaPublicationDef pubDef in srcMS.PublicationManager.Publications)
                {
                    if (IsMetaModelObjectMatched(anInfo, pubDef, pubDef.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.PublicationManager.Publications.Add(pubDef);
                    }
                }
            }

            if (anInfo.ContainsDbExtensions)
            {
                // Only the database-extension views are filtered and added here.
                foreach (AlfaDbView orgDef in srcMS.DbExtensionManager.Views)
                {
                    if (IsMetaModelObjectMatched(anInfo, orgDef, orgDef.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ModelSource.DbExtensionManager.Views.Add(orgDef);
                    }
                }
            }

            if (anInfo.ContainsLicTemplates)
            {
                // License templates bypass IsMetaModelObjectMatched. They are only taken when a
                // non-empty filter accepts their TechInfo with an empty name. With no filter or an
                // empty filter, none are included, and accessibility, mode and bIncludeHidden are
                // never consulted. The ?. skips the step when the template list is null.
                srcMS.anLicenseTemplateManager.AnLicenseTemplates?.ForEach(item =>
                {
                    if (anInfo.Filter != null && !anInfo.Filter.IsEmpty && anInfo.Filter.Check(item.TechInfo, string.Empty))
                    {
                        trgMM.anLicTemplateMgr.AnLicenseTemplates.Add(item);
                    }
                });
            }

            if (anInfo.ContainsResourceBundles)
            {
                // Only resource bundles of type DEFIMAGES are considered.
                srcMS.ResourceBundleManager.GetAllResourceBundleSet(ResourceBundleTypes.DEFIMAGES).ForEach(item =>
                {
                    if (IsMetaModelObjectMatched(anInfo, item, item.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ModelSource.ResourceBundleManager.AddObject(item);
                    }
                });
            }

            // Mehrfach-Konfigurationen
            if (anInfo.ContainsMultiWSConfigurations && srcMS.DefMultipleConfigManager != null && srcMS.DefMultipleConfigManager.DefConfigSets.Any())
            {
                // Each configuration set is judged by its Owner object and the Owner's name, not
                // by the set itself.
                srcMS.DefMultipleConfigManager.DefConfigSets.ForEach(item =>
                {
                    if (IsMetaModelObjectMatched(anInfo, item.Owner, item.Owner.Name, aDevMode, bIncludeHidden))
                    {
                        trgMS.DefMultipleConfigManager.DefConfigSets.Add(item);
                    }
                });
            }

            if (anInfo.ContainsUIGroups)
            {
                // Style groups and themes are filtered independently of each other.
                srcMS.ThemeManager.StyleGroups.ForEach(item =>
                {
                    if (IsMetaModelObjectMatched(anInfo, item, item.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ModelSource.ThemeManager.StyleGroups.Add(item);
                    }
                });
            }

            if (anInfo.ContainsUIThemes)
            {
                srcMS.ThemeManager.Themes.ForEach(item =>
                {
                    if (IsMetaModelObjectMatched(anInfo, item, item.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ModelSource.ThemeManager.Themes.Add(item);
                    }
                });
            }

            if (anInfo.ContainsGlobalFilterParams)
            {
                // Global filter resources are added by AddObject on the target's design-time
                // manager.
                srcMS.GlobalFilterManager_design.GetAllGlobalFilterResources().ForEach(item =>
                {
                    if (IsMetaModelObjectMatched(anInfo, item, item.Name, aDevMode, bIncludeHidden))
                    {
                        trgMM.ModelSource.GlobalFilterManager_design.AddObject(item);
                    }
                });
            }

            if (anInfo.ContainsVocabularies)
            {
                // Vocabularies are gathered last. ReadOriginals inside GetMMVocs receives trgMM
                // after all the categories above have been filled.
                GetMMVocs(srcMS, trgMM, anInfo);
            }

            return trgMM;
        }

            /// <summary>
            /// The predicate works in stages. While a filter is active, any failed check returns
            /// false at once. Then comes the hidden-object rule, and finally accessibility against
            /// the meta-model type decides the result. Example with an empty filter and type
            /// Standard: an object with Accessibility Public returns false and a Private one
            /// returns true. With type Config the Public object returns true.
            /// </summary>
            private static bool IsMetaModelObjectMatched(AlfaMetaModelInfo anInfo, object anObj, string aName, DeveloperMode aDevMode, bool bIncludeHidden)
            {
                // Wenn ein Filter definiert ist, muessen alle Filterbedingungen erfuellt sein.
                // Wenn bIncludeHidden auf False gesetzt ist, dann werden im Export im
                // Entwicklermodus nur sichtbare Objekte zurückgegeben.
                if (anInfo.Filter != null && !anInfo.Filter.IsEmpty)
                {
                    // Bei Objektbezogenen Informationen
                    if (anObj is IIxviDexInfo ixviDexInfoObj)
                    {
                        // For objects that carry tech info, the filter checks that info together
                        // with the passed name.
                        IxviDexInfo techInfo = ixviDexInfoObj.TechInfo;
                        if (!anInfo.Filter.Check(techInfo, aName))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Namensinformationen passen (auf String-Ebene 'Contains', 'Starts')
                        if (!IxviDexInfoFilter.CheckString(aName, anInfo.Filter.Name))
                        {
                            // Objects without tech info are only checked by name against the
                            // filter's Name.
                            return false;
                        }
                    }

                    // Erweiterte Prüfung auf Defobjekteigenschaften:
                    if (anObj is not IDefAttributes defObj)
                    {
                        // With an active filter, any object that is not IDefAttributes is rejected
                        // here, even if it passed the name check above.
                        return false;
                    }
                    else
                    {
                        // Aenderungen filtern:
                        if (anInfo.Filter.UnsavedChanges)
                        {
                            // Klassen, Attribute und Enums muessen geaendert sein.
                            if (defObj is AlfaClass || defObj is AlfaProperty || defObj is AlfaEnum)
                            {
                                // With the unsaved-changes filter, classes, properties and enums
                                // pass only if Changed is true.
                                if (!defObj.Changed)
                                {
                                    return false;
                                }
                            }
                            // Every other definition is rejected only if it is unchanged and its
                            // Reference is not empty. Example: an unchanged object with an empty
                            // Reference still passes.
                            if (!defObj.Changed && (!defObj.Reference.IsEmpty))
                            {
                                return false;
                            }
                        }

                        // Typinformationen filtern:
                        if (!string.IsNullOrWhiteSpace(anInfo.Filter.ObjectType) && defObj.GetDefType() != anInfo.Filter.ObjectType)
                        {
                            // The type filter compares GetDefType() by exact string equality and
                            // is ignored when blank.
                            return false;
                        }

                        // Namensfilterung auf den Objektnamen:
                        if (!string.IsNullOrWhiteSpace(anInfo.Filter.ObjectName) && defObj.Name != anInfo.Filter.ObjectName)
                        {
                            // The object-name filter is also exact and case-sensitive, and it
                            // compares defObj.Name rather than the aName argument.
                            return false;
                        }
                    }
                }

                // Sofern die Flag bIncludeHidden auf False gesetzt ist, Objekte filtern, die im Entwicklermodus
                // versteckt sind:
                if (!bIncludeHidden && (anInfo.Type == AlfaMetaModelInfo.Types.Config) && (aDevMode == DeveloperMode.Developer) && ((anObj is IAlfaDesignLightInfo designLightInfoInstance) && (designLightInfoInstance.Visibility == Visibility.Hidden)))
                {
                    // Hidden objects are dropped only when all four conditions hold:
                    // bIncludeHidden is false, the type is Config, the mode is Developer, and the
                    // object reports Visibility.Hidden.
                    return false;
                }

                // Jetzt gibt es noch Prüfungen auf Objektebene anhand der Accessibility.

                bool bSucceed = false;

                // The accessibility table: Standard objects pass for the Standard and
                // StandardAndConfig types, Public objects pass for Config and StandardAndConfig,
                // and Private objects always pass.
                if (anObj is IAlfaDesignLightInfo lightInfo)
                {
                    // Properties sind filterbar über die TorlafenAccessibility-Eigenschaft.
                    // Private-Objekte werden immer durchgelassen:
                    switch (lightInfo.Accessibility)
                    {
                        case AlfaAccessibility.Standard:
                            bSucceed = (anInfo.Type == AlfaMetaModelInfo.Types.Standard) ||
                                (anInfo.Type == AlfaMetaModelInfo.Types.StandardAndConfig);
                            break;
                        case AlfaAccessibility.Private:
                            bSucceed = true;
                            break;
                        case AlfaAccessibility.Public:
                            bSucceed = (anInfo.Type == AlfaMetaModelInfo.Types.Config) ||
                                (anInfo.Type == AlfaMetaModelInfo.Types.StandardAndConfig);
                            break;
                        default:
                            // Any other accessibility value leaves bSucceed false, so the object
                            // is excluded.
                            break;
                    }
                }
                else
                {
                    // Objekte ohne TorlafenAccessibility-Eigenschaft: TorlafenApiCulture wird immer geliefert,
                    // DefConfigSet nur im Export:
                    if (anObj is AlfaApiCulture)
                    {
                        // API cultures without accessibility information always pass this stage.
                        bSucceed = true;
                    }
                    else if (anObj is DefConfigSet && anInfo.Type == AlfaMetaModelInfo.Types.Config)
                    {
                        // Configuration sets pass only for the Config type.
                        bSucceed = true;
                    }
                    else
                    {
                        // Alle sonstigen Objekte werden nur im Laufzeitmodus geliefert.
                        bSucceed = aDevMode == DeveloperMode.Expand;
                    }
                }

                // Objects reach this point only after clearing every active filter stage, so
                // bSucceed alone decides.
                return bSucceed;
            }

            /// <summary>
            /// Appends vocabularies to trgMM according to anInfo.Type. It reads translation
            /// compilations and original vocabularies, and then adds vocabularies for the target's
            /// assemblies and guide pages. It returns without changes when vocabularies are not
            /// requested or the database is closed.
            /// </summary>
            public static void GetMMVocs(AlfaModelSource srcMS, AlfaMetaModel trgMM, AlfaMetaModelInfo anInfo)
            {
                // Nur aufzurufen bei Bedarf, weil die Vokabeln zu den meisten GUI-Objekten gehören.
                if (!anInfo.ContainsVocabularies)
                {
                    return;
                }

                // Datenbankverbindung erforderlich für den Zugriff auf die Vokabeln:
                if (srcMS.DB == null || (!srcMS.DB.IsOpen()))
                {
                    return;
                }

                // Konfigurations-Vokabelinhalte werden im Export und im MM-LabelExport benutzt:
                bool bGuidVocsNeeded = (anInfo.Type == AlfaMetaModelInfo.Types.Config) || (anInfo.Type == AlfaMetaModelInfo.Types.StandardAndConfig);

                // Uebersetzungsvokabeln werden ueberall beim Erstellen eines Metamodells gebraucht, weil
                // diese in die aktiven Vokabelstrukturen uebernommen werden sollen:
                AlfaTranslationManager tm = new AlfaTranslationManager(srcMS);
                // Translations are read first. vocs is the flat list of all their vocabularies.
                AlfaVocCompilationArray translations = tm.ReadTranslations(false);
                AlfaVocabularyArray vocs = translations.GetAllVocabularies();

                // The originals are read against trgMM. vc is kept because the assembly lookup
                // below searches it again.
                AlfaVocCompilation vc = tm.ReadOriginals(trgMM, true, false, AlfaTranslationManager.ScanExecutedBy.CommandTranslate, false);

                // Die Originalvokabeln den Uebersetzungsvokabeln hinzufuegen:
                vc.GetAllVocabularies(vocs);

                // Mehrere Vokabelmodule zum Metamodell hinzufuegen:
                for (int i = 0; i < vocs.Count; i++)
                {
                    // Standard adds only the non-empty standard part, StandardAndConfig adds the
                    // whole vocabulary, and Config falls through to the config-part step. Any
                    // other type adds nothing.
                    switch (anInfo.Type)
                    {
                        case AlfaMetaModelInfo.Types.Standard:
                            // Jetzt die Standardvokabeln:
                            AlfaVocabulary standardVoc = vocs[i].GetStandardVocabulary();
                            if (standardVoc.Count > 0)
                            {
                                trgMM.Vocabularies.Add(standardVoc);
                            }

                            // continue skips the config-part step for the Standard type.
                            continue;
                        case AlfaMetaModelInfo.Types.StandardAndConfig:
                            trgMM.Vocabularies.Add(vocs[i]);
                            continue;
                        case AlfaMetaModelInfo.Types.Config:
                            break;
                        default:
                            continue;
                    }

                    // Im Export die Konfigurations-Vokabelinhalte nicht kulturneutraler Vokabeln hinzufuegen:
                    if (bGuidVocsNeeded && vocs[i].Culture != CultureInfo.InvariantCulture.LCID)
                    {
                        // Config: only vocabularies whose culture differs from the invariant
                        // culture (LCID 127) contribute their non-empty config part.
                        AlfaVocabulary vocConfig = vocs[i].GetConfigVocabulary();
                        if (vocConfig.Count > 0)
                        {
                            trgMM.Vocabularies.Add(vocConfig);
                        }
                    }
                }

                // Hinzufuegen der Technischen Vokabel-Inhalte für die TorlafenMetaModelAssemblyInfo:
                for (int i = 0; i < trgMM.Assemblies.Count; i++)
                {
                    // Each assembly adds its matching vocabulary from the originals and one more
                    // from every translation compilation that has it, so a single assembly can add
                    // several vocabularies.
                    AlfaMetaModelAssemblyInfo mmai = trgMM.Assemblies[i];

                    // Einmal die technische Assembly-Datei in den original-Vokabeln suchen:
                    AlfaVocabulary assHelpVoc = vc.GetVocabulary(mmai.Name.Replace(".dll", string.Empty));

                    if (assHelpVoc != null)
                    {
                        trgMM.Vocabularies.Add(assHelpVoc);
                    }

                    // Jetzt nochmal die technische Assembly-Datei in den Uebersetzungs-Vokabeln suchen:
                    for (int j = 0; j < translations.Count; j++)
                    {
                        // Replace removes every ".dll" occurrence from the name, so the lookup
                        // uses the bare name.
                        assHelpVoc = translations[j].GetVocabulary(mmai.Name.Replace(".dll", string.Empty));

                        if (assHelpVoc != null)
                        {
                            trgMM.Vocabularies.Add(assHelpVoc);
                        }
                    }
                }

                // Hinzufuegen der im Guide-Pages benoetigten Vocs. Die Guidedef/-element-Definitionen referenzieren
                // auf Dateien, in denen Vocs zu finden sind. Diese muessen mit ins MM.
                if ((trgMM.GuidePageProject != null) && (trgMM.GuidePages.Count > 0))
                {
                    // Guide-page vocabularies are taken from every translation compilation, but
                    // only when a guide page project exists and holds pages.
                    for (int j = 0; j < translations.Count; j++)
                    {
                        AlfaVocabulary tmpVoc = translations[j].GetVocabulary("GUIDEPAGES");

                        if (tmpVoc != null)
                        {
                            trgMM.Vocabularies.Add(tmpVoc);
                        }
                    }
                }

                // Dropping the local reference before the collection below lets the translation
                // data be reclaimed.
                translations = null;

                // CompactOnce asks the runtime to compact the large object heap on the next
                // blocking full collection, which GC.Collect then forces.
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect();
            }

            /// <summary>
            /// Ganzes Metamodell im Standardmodus (d.h. alle private Objekte) mit allen Objektarten speichern.
            /// </summary>
            /// <param name="ms">TorlafenModelSource-Instanz.</param>
            /// <param name="aFileName">Pfad und Name der Metamodel-Zieldatei.</param>
            /// <param name="info">TorlafenMetaModelInfo zum Filtern nach Metamodel-Typ.</param>
            public static void SaveMMStandard(AlfaModelSource ms, string aFileName, AlfaMetaModelInfo info)
            {
                // This uses the default bIncludeHidden of true. Despite the method name, the
                // meta-model type comes from info.
                AlfaMetaModel mm = GetFilteredMetaModel(ms, info);
                // The filtered model is written to the given file, and the same heap compaction as
                // in GetMMVocs follows.
                mm.WriteXml(aFileName, info);

                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect();
            }

            /// <summary>
            /// Ganzes Metamodell im Standardmodus (d.h. alle private Objekte) mit allen Objektarten speichern.
            /// </summary>
            /// <param name="ms">TorlafenModelSource-Instanz.</param>
            /// <param name="info">TorlafenMetaModelInfo zum Filtern nach Metamodel-Typ.</param>
            /// <returns>Dictionary für den Export (wenn nötig).</returns>
            public static Dictionary<string, string> SaveMMStandard(AlfaModelSource ms, AlfaMetaModelInfo info)
            {
                // Same filtering as the file overload, but the result of WriteXml(info) is
                // returned instead of written to a file, and no forced collection follows.
                AlfaMetaModel mm = GetFilteredMetaModel(ms, info);
                // The returned dictionary is whatever WriteXml produces for this info.
                return mm.WriteXml(info);
            }

            /// <summary>
            /// Alle relevanten Strukturen bestimmen und im Design Time-MetaModell zurückgeben
            /// sowie den aktuellen Konfigurationsnamen an den Referenzdaten setzen.
            /// </summary>
            /// <param name="ms">TorlafenModelSource-Instanz.</param>
            /// <returns>Metamodel aus einer TorlafenModelSource-Instanz.</returns>
            public static AlfaMetaModel SetConfigName(AlfaModelSource ms)
            {
                // Alle Strukturen werden mit der Export-Option verwendet.
                AlfaMetaModelInfo info = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Config)
                {
                    ContainsADIFSchemes = true,
                    ContainsClassModel = true,
                    ContainsDbExtensions = true,
                    ContainsPresentationModel = true,
                    ContainsEnvOptions = true,
                    ContainsEventTemplates = true,
                    ContainsDataWorkbenches = true,
                    ContainsMultiCultures = true,
                    ContainsIcons = true,
                    ContainsDiagrams = true,
                    ContainsReports = true,
                    ContainsPublications = true,
                    ContainsWorkflows = true,
                    ContainsAPICultures = true,
                    ContainsReferenceData = true,
                    ContainsVocabularies = true
                };

                // Alle relevanten Strukturen bestimmen:
                AlfaMetaModel mm = GetFilteredMetaModel(ms, info);

                // Dynamischer Konfigurationsname erforderlich:
                string configName = ms.MultiConfigManager.CurrentConfig;

                // Alle Referenzdaten mit dem aktuellen Konfigurationsnamen versehen und speichern:

                AlfaClassModelDesignManager cmDM = new AlfaClassModelDesignManager();
                cmDM.ModelSource = ms;

                // All reference data is read from the database. GetAllObjects(null) is used here
                // to fetch them all.
                ReferenceDataManager rdm = new ReferenceDataManager(ms);
                rdm.ReadFromDatabase();
                ReferenceDataObjectArray roArray = rdm.GetAllObjects(null);
                // The stamping and writing run inside an in-memory transaction on ms.
                ms.StartInMemoryTransaction(true);
                // bCommit turns true only after every object has been written, so an exception in
                // the loop reaches the finally block with false.
                bool bCommit = false;

                try
                {
                    foreach (ReferenceDataObject reObj in roArray)
                    {
                        // Each object gets the current configuration name and is written back
                        // through ObjectDesignInfoManager under its Reference.
                        reObj.DesignInfo.TechInfo.Configuration = configName;
                        ObjectDesignInfoManager.WriteObjectInfo(ms, reObj.Reference, reObj.DesignInfo);
                    }

                    bCommit = true;
                }
                finally
                {
                    // The transaction always ends. The commit flag tells whether the loop
                    // completed.
                    ms.EndInMemoryTransaction(bCommit, false);
                }

                // The returned model was built before the configuration names were written.
                return mm;
            }

            /// <summary>
            /// Den Konfigurationsnamen an allen Referenzdaten eines Metamodells setzen.
            /// </summary>
            /// <param name="mm">MetaModel-Instanz.</param>
            /// <param name="aConfig">Der neue Konfigurationsname.</param>
            public static void SetCurrentConfiguration(AlfaMetaModel mm, string aConfig)
            {
                // Alle Referenzdaten mit dem neuen Konfigurationsnamen versehen:
                foreach (ReferenceDataObject refObj in mm.ReferenceDataManager.GetAllObjects(null))
                {
                    // Unlike SetConfigName, this only changes the reference data objects in mm's
                    // memory. Nothing is written to a database and no transaction is used.
                    refObj.DesignInfo.TechInfo.Configuration = aConfig;
                }
            }

#pragma warning restore CA1502
        #endregion
    }
}
