/*
 * Loads, saves and deletes the sections of a design-time model through an IProviderMM store, where
 * each section is addressed by a content area, a string key and, on read, an element name. Reads
 * block on the provider's task. Most of them clear the matching in-memory collection and refill it
 * only when the stored value is non-null. Writes hand the current in-memory collections to
 * CreateAsync, and removes call DeleteAsync, without waiting for either. ReadMetaModel,
 * WriteMetaModel and RemoveMetaModel each dispatch on the Contains flags of an AlfaMetaModelInfo,
 * and their All variants set every flag. The model source, its source manager and the meta model
 * held in fields are shared by every method, so what a read replaces is what a later write sends
 * back.
 */
using System;
using AlfaCore;
using AlfaCore.Events;
using QuanoLix;
using System.Threading.Tasks;
using QuanoLix.Widgets;
using AlfaCore.ReferenceData;
using AlfaCore.DataWorkbench;

namespace AlfaCore.Providers.Bridge
{
    /// <summary>
    /// This class moves each section of the design-time model between in-memory managers and the
    /// storage provider, addressed by content area and key. Reads replace in-memory contents
    /// section by section; writes and removes go through the provider one key at a time.
    /// </summary>
    public partial class AlfaMMStorageManagerBridge : IAlfaMMStorageManagerBridge
    {

        #region Variables

        /// <summary>
        /// The source whose classes, view manager, reports, workflows and other managers
        /// WriteMetaModel reads from, and on which ReadClasses runs RescanClasses.
        /// </summary>
        protected AlfaModelSource _modelSource;
        /// <summary>
        /// Taken from ms.SourceManager once, in either constructor; most readers clear and refill
        /// contents through this reference rather than through the source itself.
        /// </summary>
        protected AlfaModelSourceManager _modelSourceManager;
        /// <summary>
        /// Readonly, so the store cannot be swapped after construction; every read, write and
        /// delete in this class goes through it.
        /// </summary>
        public readonly IProviderMM _provider;
        /// <summary>
        /// Receives publications, reports, workflows, ADIF schemes, vocabularies, event templates
        /// and data workbenches on read, and supplies ADIF schemes, reference data and vocabularies
        /// on write. It must be non-null before any of those sections is read or written.
        /// </summary>
        protected AlfaMetaModel _metaModel;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// This constructor builds a new meta model over the source, so meta-model-backed sections
        /// are read into a fresh instance.
        /// </summary>
        public AlfaMMStorageManagerBridge(AlfaModelSource ms, IProviderMM provider)
        {
            // The new meta model is built from ms before the other fields are assigned, and it is
            // referenced only by this bridge unless other code is handed it later.
            _metaModel = new AlfaMetaModel(ms);
            _modelSource = ms;
            // Only the manager reference is stored, so a bridge keeps using the manager the source
            // had at construction time.
            _modelSourceManager = ms.SourceManager;
            _provider = provider;
        }

        /// <summary>
        /// This constructor uses a meta model supplied by the caller, which lets the bridge work on
        /// an existing instance that others may share.
        /// </summary>
        public AlfaMMStorageManagerBridge(AlfaModelSource ms, IProviderMM provider, AlfaMetaModel metaModel)
        {
            _modelSource = ms;
            _modelSourceManager = ms.SourceManager;
            _provider = provider;
            // The supplied instance is stored as given, with no null check; readers and writers
            // for meta-model-backed sections dereference it directly.
            _metaModel = metaModel;
        }

        #endregion

        #region Read MetaModel

        /// <summary>
        /// This requests every section, and marks the info as covering both standard and
        /// configuration content.
        /// </summary>
        public void ReadAllMetaModel()
        {
            // ReadMetaModel looks only at the Contains flags, so Type travels with this info
            // object without changing what is read. The sixteen flags set here are the same ones
            // WriteAllMetaModel and RemoveAllMetaModel set.
            AlfaMetaModelInfo allMetaModelInfo = new AlfaMetaModelInfo
            {
                Type = AlfaMetaModelInfo.Types.StandardAndConfig,
                ContainsEnvOptions = true,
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
                ContainsDataWorkbenches = true,
                ContainsIcons = true,
                ContainsReferenceData = true,
                ContainsVocabularies = true
            };

            // Sections are read in ReadMetaModel's fixed order, not the order of the initializer
            // above.
            ReadMetaModel(allMetaModelInfo);
        }

        /// <summary>
        /// Each section is read only when its flag is set; sections whose flag is off keep whatever
        /// is already in memory. Cultures are read when either culture flag is set, because both
        /// map to the same stored entry.
        /// </summary>
        public void ReadMetaModel(AlfaMetaModelInfo metaModelInfo)
        {
            // The checks below run in a fixed order, and each reader blocks on its provider task.
            // If a provider call throws partway through, earlier sections are already replaced and
            // later ones keep their old contents.
            if (metaModelInfo.ContainsEnvOptions)
            {
                ReadEnvOptions();
            }

            if (metaModelInfo.ContainsMultiCultures || metaModelInfo.ContainsAPICultures)
            {
                // This reader replaces the culture manager instance on the source manager instead
                // of refilling it, so code that kept the old manager must fetch it again.
                ReadMultiCulures();
            }

            // The class model section covers three stored entries: classes, enumerations and
            // property groups.
            if (metaModelInfo.ContainsClassModel)
            {
                // Classes are read first, so the class rescan at the end of ReadClasses runs
                // before the new enumerations and property groups are loaded.
                ReadClasses();
                ReadEnumerations();
                ReadPropertyGroups();
            }

            if (metaModelInfo.ContainsPresentationModel)
            {
                // When both the class model flag and this flag are set, the view rescans inside
                // the presentation read run after the classes have been replaced.
                ReadPresentationModel();
            }

            if (metaModelInfo.ContainsDiagrams)
            {
                // The diagram manager is called even when neither diagram entry is stored, because
                // the two results are handed over without a null check.
                ReadDiagrams();
            }

            if (metaModelInfo.ContainsIcons)
            {
                // Icons are read after the presentation model, so icon group definitions are
                // already replaced when the per-type icon tables are refilled.
                ReadIcons();
            }

            if (metaModelInfo.ContainsReports)
            {
                // Reports and report folders are handled inside one call, each with its own null
                // check.
                ReadReports();
            }

            if (metaModelInfo.ContainsPublications)
            {
                ReadPublications();
            }

            if (metaModelInfo.ContainsWorkflows)
            {
                ReadWorkflows();
            }

            if (metaModelInfo.ContainsEventTemplates)
            {
                // Event templates go through the event manager's AddObject, unlike most sections,
                // which add to a plain list.
                ReadAEMF_Templates();
            }

            if (metaModelInfo.ContainsDbExtensions)
            {
                ReadDbExtensions();
            }

            // ADIF schemes and reference data are also skipped when the meta model has no
            // container to receive them.
            if (metaModelInfo.ContainsADIFSchemes && _metaModel.ADIFSchemes != null)
            {
                // The guard reads _metaModel.ADIFSchemes, so _metaModel itself has to be non-null
                // whenever this flag is set.
                ReadAdifScheme();
            }

            if (metaModelInfo.ContainsReferenceData && _metaModel.ReferenceDataManager != null)
            {
                ReadReferenceData();
            }

            // The vocabulary section covers three stored entries that are read and written as a
            // group.
            if (metaModelInfo.ContainsVocabularies)
            {
                // The three vocabulary readers run in this order, and each decides on its own
                // whether to replace its part, so one part can be updated while another is left as
                // it was.
                ReadVocabularies();
                ReadVocUpdateHistoryInfo();
                ReadDesignTemplateOriginals();
            }

            if (metaModelInfo.ContainsDataWorkbenches)
            {
                // Data workbenches are read last, so a provider failure in any earlier section
                // stops the read before they are touched.
                ReadDataWorkbenches();
            }
        }

        /// <summary>
        /// Reads the single options object stored under the EnvOptions key and makes it the source
        /// manager's envOptions.
        /// </summary>
        public void ReadEnvOptions()
        {
            // The first argument selects the content area, the second is the stored key, and the
            // third is the element name of each item. The key must match the one passed to the
            // writer and the remover.
            Task<AlfaEnvOptions> taskResult = _provider.RetrieveAsync<AlfaEnvOptions>(
                    AlfaMetaModelInfo.Contents.EnvOptions,
                    "EnvOptions",
                    "EnvOptions"
                    );

            // The check is on the task, not on the stored value, so a null result still clears the
            // options and then assigns null.
            if (taskResult != null)
            {
                // The old options are cleared before the field is pointed at the newly read
                // instance, so any other holder of the old reference sees it emptied.
                _modelSourceManager.envOptions.Clear();
                // Result blocks until retrieval finishes. A provider exception surfaces here,
                // wrapped in an AggregateException, after the Clear above has already emptied the
                // old options.
                _modelSourceManager.envOptions = taskResult.Result;
            }
        }

        /// <summary>
        /// Replaces the source manager's class list with the stored Classes entry, then rebuilds
        /// the lookups that depend on it. A null result leaves the list and its hashes as they
        /// were.
        /// </summary>
        public void ReadClasses()
        {
            // Reading the result blocks until the provider finishes. Any exception the provider
            // raises comes back wrapped in an AggregateException.
            var taskResult = _provider.RetrieveAsync<AlfaClassArray>(AlfaMetaModelInfo.Contents.ClassModel, "Classes", "Class");
            AlfaClassArray readClasses = taskResult.Result;

            if (readClasses != null)
            {
                // Clear followed by AddRange keeps the same list object, so any code holding that
                // list sees the new classes in stored order.
                _modelSourceManager.Classes.Clear();
                _modelSourceManager.Classes.AddRange(readClasses);
                // The class hash has to be rebuilt after the list is refilled and before the
                // per-class property hashes, since lookups by name go through it.
                _modelSourceManager.CreateClassesHash();
                //read classes multi threaded
                Parallel.ForEach(_modelSource.Classes, cls =>
                {
                    // Each class builds only its own property hash, so the classes can be handled
                    // in parallel without touching each other.
                    cls.CreatePropertyHash();
                });
                // The rescan runs last, once every class and its property hash are in place.
                _modelSource.RescanClasses();
            }
        }

        /// <summary>
        /// Rebuilds the enum manager from the stored Enumerations entry, which shares the
        /// ClassModel content area with classes and property groups.
        /// </summary>
        public void ReadEnumerations()
        {
            Task<AlfaEnumArray> taskResult = _provider.RetrieveAsync<AlfaEnumArray>(AlfaMetaModelInfo.Contents.ClassModel, "Enumerations", "Enumeration");
            AlfaEnumArray readEnumerations = taskResult.Result;

            if (readEnumerations != null)
            {
                // Clearing first means that an enumeration absent from storage is also gone from
                // memory after the read.
                _modelSourceManager.enumManager.Clear();

                foreach (AlfaEnum e in readEnumerations)
                {
                    // Each enumeration goes through AddEnum one at a time, in stored order, so
                    // whatever the manager does on insert runs once per item.
                    _modelSourceManager.enumManager.AddEnum(e);
                }

                // Enums are sorted once after all have been added instead of on each insert.
                _modelSourceManager.enumManager.Enums.Sort();
            }
        }

        /// <summary>
        /// Refills the class model manager's property groups from the stored PropertyGroups entry;
        /// a null result leaves them unchanged.
        /// </summary>
        public void ReadPropertyGroups()
        {
            var taskResult = _provider.RetrieveAsync<AlfaPropertyGroupArray>(AlfaMetaModelInfo.Contents.ClassModel, "PropertyGroups", "PropertyGroup");
            AlfaPropertyGroupArray readGroups = taskResult.Result;

            if (readGroups != null)
            {
                _modelSource.ClassModelManager.PropertyGroups.Clear();

                // Items are added from parallel workers, so the final order of the groups need not
                // match the stored order.
                Parallel.ForEach(readGroups, propertyGroup =>
                {
                    _modelSource.ClassModelManager.PropertyGroups.Add(propertyGroup);
                });
            }
        }

        /// <summary>
        /// Culture data is retrieved under the APICultures area and key, with APICulture as the
        /// element name. WriteMultiCulures stores it under that same area and key.
        /// </summary>
        public void ReadMultiCulures()
        {
            var taskResult = _provider.RetrieveAsync<AlfaMultiCultureManager>(AlfaMetaModelInfo.Contents.APICultures, "APICultures", "APICulture");
            AlfaMultiCultureManager readCultures = taskResult.Result;

            if (readCultures != null)
            {
                // The old culture manager is emptied and then replaced, not merged, so other
                // holders of the old instance see no cultures afterwards.
                _modelSourceManager.cultureManager.Clear();
                // After this assignment, the source manager's cultureManager field refers to the
                // instance the provider returned.
                _modelSourceManager.cultureManager = readCultures;
            }
        }

        /// <summary>
        /// Refreshes every presentation collection of the source manager's view manager from its
        /// own stored key, then rescans view entries and re-sorts.
        /// </summary>
        public void ReadPresentationModel()
        {
            // The view manager is taken once, and every collection below is cleared and refilled
            // on it rather than swapped, so references that other code holds to these collections
            // stay valid.
            AlfaViewManager viewManager = _modelSourceManager.viewManager;

            // All presentation sections are retrieved first and applied afterwards. Each retrieval
            // blocks on its task's result, so a failing provider call throws here, wrapped in an
            // AggregateException, before any collection has been changed.
            Task<AlfaAppDefArray> taskAppResult = _provider.RetrieveAsync<AlfaAppDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Applications", "Application");
            // Each retrieval below pairs a stored key with the element name its items are stored
            // under; in most cases the element name is the singular of the key.
            AlfaAppDefArray readApps = taskAppResult.Result;

            Task<AlfaExplorerDefArray> taskExpResult = _provider.RetrieveAsync<AlfaExplorerDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Explorers", "Explorer");
            AlfaExplorerDefArray readExps = taskExpResult.Result;

            Task<AlfaWorkSpaceDefArray> taskAwsResult = _provider.RetrieveAsync<AlfaWorkSpaceDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Workspaces", "Workspace");
            AlfaWorkSpaceDefArray readAws = taskAwsResult.Result;

            Task<AlfaViewDefArray> taskViewDefResult = _provider.RetrieveAsync<AlfaViewDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Views", "View");
            // Plain views, edit views and custom editors all use AlfaViewDefArray and differ only
            // in their key and element name.
            AlfaViewDefArray readViews = taskViewDefResult.Result;

            // The stored key is "EditView" while the element name is "InstanceEditor". The same
            // key is used by the writer and by the remover, so all three have to change together.
            Task<AlfaViewDefArray> taskEditViewDefResult = _provider.RetrieveAsync<AlfaViewDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "EditView", "InstanceEditor");
            AlfaViewDefArray readEditViews = taskEditViewDefResult.Result;

            Task<AlfaViewDefArray> taskCustomEditorsResult = _provider.RetrieveAsync<AlfaViewDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "CustomEditors", "CustomEditor");
            AlfaViewDefArray readCustomEditors = taskCustomEditorsResult.Result;

            Task<AlfaClassSettingsArray> taskClassSettingsResult = _provider.RetrieveAsync<AlfaClassSettingsArray>(AlfaMetaModelInfo.Contents.PresentationModel, "ClassSettings", "ClassSettings");
            // Here the key and the element name are both ClassSettings.
            AlfaClassSettingsArray readClassSettings = taskClassSettingsResult.Result;

            Task<AlfaPresentationDefArray> taskPresentationResult = _provider.RetrieveAsync<AlfaPresentationDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Presentations", "PresentationObject");
            AlfaPresentationDefArray readPresentations = taskPresentationResult.Result;

            Task<AlfaStateMonitorDefArray> taskMonitorsResult = _provider.RetrieveAsync<AlfaStateMonitorDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Monitors", "StateMonitor");
            AlfaStateMonitorDefArray readMonitors = taskMonitorsResult.Result;

            Task<AlfaXmlObjectArray> taskXmlObjectsResult = _provider.RetrieveAsync<AlfaXmlObjectArray>(AlfaMetaModelInfo.Contents.PresentationModel, "XmlObjects", "XmlObject");
            AlfaXmlObjectArray readXmlObjects = taskXmlObjectsResult.Result;

            Task<AlfaBFunctionArray> taskBFunctionsResult = _provider.RetrieveAsync<AlfaBFunctionArray>(AlfaMetaModelInfo.Contents.PresentationModel, "BusinessFunctions", "BusinessFunction");
            AlfaBFunctionArray readBfuncs = taskBFunctionsResult.Result;

            Task<AlfaObjectViewDefArray> taskObjViewDefResult = _provider.RetrieveAsync<AlfaObjectViewDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "ObjectViews", "ObjectView");
            AlfaObjectViewDefArray readObjViews = taskObjViewDefResult.Result;

            Task<AlfaTextTemplateArray> taskTextTemplateResult = _provider.RetrieveAsync<AlfaTextTemplateArray>(AlfaMetaModelInfo.Contents.PresentationModel, "TextTemplates", "TextTemplate");
            AlfaTextTemplateArray readTemplates = taskTextTemplateResult.Result;

            Task<AlfaIconGroupDefArray> taskIconGroupResult = _provider.RetrieveAsync<AlfaIconGroupDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "IconGroups", "IconGroupDef");
            // Icon group definitions are stored with the element name IconGroupDef.
            AlfaIconGroupDefArray necIconGroups = taskIconGroupResult.Result;

            Task<AlfaWizardDefArray> taskWizardDefResult = _provider.RetrieveAsync<AlfaWizardDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Wizards", "Wizard");
            AlfaWizardDefArray readWizards = taskWizardDefResult.Result;

            Task<AlfaViewSchemeArray> taskViewSchemeResult = _provider.RetrieveAsync<AlfaViewSchemeArray>(AlfaMetaModelInfo.Contents.PresentationModel, "ViewSchemes", "ViewScheme");
            AlfaViewSchemeArray readViewSchemes = taskViewSchemeResult.Result;

            Task<AlfaSolutionManagerDefArray> taskSolutionMgrDefResult = _provider.RetrieveAsync<AlfaSolutionManagerDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "SolutionManagers", "SolutionManager");
            // Solution manager definitions come from the SolutionManagers key, the same key
            // WriteMetaModel passes.
            AlfaSolutionManagerDefArray readSolutionMgrDefs = taskSolutionMgrDefResult.Result;

            Task<AlfaSelectorDefArray> taskSelectorDefResult = _provider.RetrieveAsync<AlfaSelectorDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Selectors", "Selector");
            AlfaSelectorDefArray readSelectorDefs = taskSelectorDefResult.Result;

            Task<DecisionTreeDefArray> taskDecisionTreeDefResult = _provider.RetrieveAsync<DecisionTreeDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "DecisionTrees", "DecisionTree");
            DecisionTreeDefArray readDecisionTreeDefs = taskDecisionTreeDefResult.Result;

            Task<VisualizationItemArray> taskVisualItemDefResult = _provider.RetrieveAsync<VisualizationItemArray>(AlfaMetaModelInfo.Contents.PresentationModel, "VisualizationItems", "VisualizationItem");
            VisualizationItemArray readVisualItemDefs = taskVisualItemDefResult.Result;

            Task<AlfaGuiSchemeArray> taskGuiSchemeDefResult = _provider.RetrieveAsync<AlfaGuiSchemeArray>(AlfaMetaModelInfo.Contents.PresentationModel, "GUISchemes", "GuiScheme");
            // The stored key is GUISchemes in capitals, while the element name is GuiScheme; the
            // writer and the remover use the same capitalised key.
            AlfaGuiSchemeArray readGuiSchemeDefs = taskGuiSchemeDefResult.Result;

            Task<AlfaWidgetArray> taskWidgetArray = _provider.RetrieveAsync<AlfaWidgetArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Widgets", "Widget");
            AlfaWidgetArray readWidgetDefs = taskWidgetArray.Result;

            Task<AlfaConditionDefArray> taskContitionDefResult = _provider.RetrieveAsync<AlfaConditionDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Conditions", "Condition");
            AlfaConditionDefArray readConditionDefs = taskContitionDefResult.Result;

            Task<AlfaConditionDefArray> taskActionDefResult = _provider.RetrieveAsync<AlfaConditionDefArray>(AlfaMetaModelInfo.Contents.PresentationModel, "Actions", "Action");
            AlfaConditionDefArray readActionDefs = taskActionDefResult.Result;

            Task<CategorizedVisualItemArray> taskCategorizeViDefResult = _provider.RetrieveAsync<CategorizedVisualItemArray>(AlfaMetaModelInfo.Contents.PresentationModel, "CategorizedVisualItems", "CategorizedVisualItem");
            CategorizedVisualItemArray readCatVisualItemDefs = taskCategorizeViDefResult.Result;


            // Every collection below follows one rule: a null result leaves the existing entries
            // untouched, and a non-null result, even an empty one, replaces them completely.
            if (readApps != null)
            {
                // Applications are added one at a time in stored order, so the collection keeps
                // the stored sequence until Sort runs at the end.
                viewManager.Applications.Clear();

                foreach (AlfaAppDef app in readApps)
                {
                    viewManager.Applications.Add(app);
                }
            }


            if (readExps != null)
            {
                viewManager.Explorers.Clear();

                foreach (AlfaExplorerDef exp in readExps)
                {
                    viewManager.Explorers.Add(exp);
                }
            }

            if (readAws != null)
            {
                viewManager.WorkSpaces.Clear();

                foreach (AlfaWorkSpaceDef aws in readAws)
                {
                    viewManager.WorkSpaces.Add(aws);
                }
            }

            if (readViews != null)
            {
                viewManager.Views.Clear();

                foreach (AlfaViewDef view in readViews)
                {
                    viewManager.Views.Add(view);
                }
            }

            if (readEditViews != null)
            {
                // Edit views are kept apart from plain views, even though both hold AlfaViewDef
                // items.
                viewManager.EditViews.Clear();

                foreach (AlfaViewDef view in readEditViews)
                {
                    viewManager.EditViews.Add(view);
                }
            }

            if (readCustomEditors != null)
            {
                viewManager.CustomEditors.Clear();

                foreach (AlfaViewDef customEditor in readCustomEditors)
                {
                    viewManager.CustomEditors.Add(customEditor);
                }
            }

            if (readClassSettings != null)
            {
                // ClassSettingsArray is refilled here, and RescanDefault at the end of the method
                // then works on the new contents.
                viewManager.ClassSettingsArray.Clear();

                foreach (AlfaClassSettings cs in readClassSettings)
                {
                    viewManager.ClassSettingsArray.Add(cs);
                }
            }

            if (readPresentations != null)
            {
                viewManager.Presentations.Clear();

                foreach (AlfaPresentationDef pres in readPresentations)
                {
                    viewManager.Presentations.Add(pres);
                }
            }

            if (readMonitors != null)
            {
                viewManager.Monitors.Clear();

                foreach (AlfaStateMonitorDef monitor in readMonitors)
                {
                    viewManager.Monitors.Add(monitor);
                }
            }

            if (readXmlObjects != null)
            {
                viewManager.XmlObjects.Clear();

                foreach (AlfaXmlObject xmlObject in readXmlObjects)
                {
                    viewManager.XmlObjects.Add(xmlObject);
                }
            }

            if (readBfuncs != null)
            {
                viewManager.BusinessFunctions.Clear();

                foreach (AlfaBFunction bFunc in readBfuncs)
                {
                    viewManager.BusinessFunctions.Add(bFunc);
                }
            }

            if (readObjViews != null)
            {
                // Object views are refilled before the rescans below, so the rescan loop sees the
                // stored object views when this entry exists.
                viewManager.ObjectViews.Clear();

                foreach (AlfaObjectViewDef objView in readObjViews)
                {
                    viewManager.ObjectViews.Add(objView);
                }
            }

            if (readTemplates != null)
            {
                viewManager.TextTemplates.Clear();

                foreach (AlfaTextTemplate template in readTemplates)
                {
                    viewManager.TextTemplates.Add(template);
                }
            }

            if (necIconGroups != null)
            {
                // necIconGroups holds the icon group definitions retrieved from the IconGroups
                // key.
                viewManager.IconGroups.Clear();

                foreach (AlfaIconGroupDef icg in necIconGroups)
                {
                    viewManager.IconGroups.Add(icg);
                }
            }

            if (readWizards != null)
            {
                viewManager.Wizards.Clear();

                foreach (AlfaWizardDef wizard in readWizards)
                {
                    viewManager.Wizards.Add(wizard);
                }
            }

            if (readViewSchemes != null)
            {
                viewManager.ViewSchemes.Clear();

                foreach (AlfaViewScheme vs in readViewSchemes)
                {
                    viewManager.ViewSchemes.Add(vs);
                }
            }

            if (readSolutionMgrDefs != null)
            {
                viewManager.SolutionManagers.Clear();

                foreach (AlfaSolutionManagerDef smDef in readSolutionMgrDefs)
                {
                    viewManager.SolutionManagers.Add(smDef);
                }
            }

            if (readSelectorDefs != null)
            {
                viewManager.Selectors.Clear();

                foreach (AlfaSelectorDef sDef in readSelectorDefs)
                {
                    viewManager.Selectors.Add(sDef);
                }
            }

            if (readDecisionTreeDefs != null)
            {
                viewManager.DecisionTrees.Clear();

                // Decision tree definitions are added exactly as retrieved, with no per-item
                // typing in the loop.
                foreach (var dtDef in readDecisionTreeDefs)
                {
                    viewManager.DecisionTrees.Add(dtDef);
                }
            }

            if (readVisualItemDefs != null)
            {
                viewManager.VisualizationItems.Clear();

                foreach (var parameter in readVisualItemDefs)
                {
                    viewManager.VisualizationItems.Add(parameter);
                }
            }

            if (readGuiSchemeDefs != null)
            {
                viewManager.GuiSchemes.Clear();

                foreach (AlfaGuiScheme gs in readGuiSchemeDefs)
                {
                    viewManager.GuiSchemes.Add(gs);
                }
            }

            if (readWidgetDefs != null)
            {
                viewManager.Widgets.Clear();

                foreach (AlfaWidget widget in readWidgetDefs)
                {
                    viewManager.Widgets.Add(widget);
                }
            }

            if (readConditionDefs != null)
            {
                // Condition definitions replace the Conditions collection under the same
                // null-or-replace rule as the collections above.
                viewManager.Conditions.Clear();

                foreach (AlfaConditionDef condDef in readConditionDefs)
                {
                    viewManager.Conditions.Add(condDef);
                }
            }

            // The rescans below go over every object view, workspace and explorer node currently
            // held, whether or not that collection was replaced by this read, so collections kept
            // from an earlier load are rescanned too.
            for (int i = 0; i < viewManager.ObjectViews.Count; i++)
            {
                // Each object view's Entries list is rescanned by index; an object view with no
                // entries still makes one call.
                viewManager.RescanViewEntries(viewManager.ObjectViews[i].Entries);
            }

            for (int i = 0; i < viewManager.WorkSpaces.Count; i++)
            {
                // Workspaces are rescanned the same way as object views, one RescanViewEntries
                // call for each.
                viewManager.RescanViewEntries(viewManager.WorkSpaces[i].Entries);
            }

            foreach (AlfaExplorerDef expDef in viewManager.Explorers)
            {
                // Explorers are rescanned one level deeper, once for every node of every explorer.
                // For example, two explorers with three nodes each lead to six rescans.
                foreach (AlfaExplNodeDef node in expDef.Nodes)
                {
                    viewManager.RescanViewEntries(node.Entries);
                }
            }

            // Default class settings and the overall sort are refreshed after all collections are
            // filled, so they see the final contents.
            viewManager.ClassSettingsArray.RescanDefault();
            // Sort runs last, after the rescans and the default refresh, so the ordering covers
            // every collection's final contents.
            viewManager.Sort();
        }

        /// <summary>
        /// Rebuilds the icon manager's per-type tables from the single stored Icons array.
        /// </summary>
        public void ReadIcons()
        {
            var taskResult = _provider.RetrieveAsync<AlfaIconArray>(AlfaMetaModelInfo.Contents.Icons, "Icons", "Icon");
            AlfaIconArray readIcons = taskResult.Result;

            if (readIcons != null)
            {
                // Clearing before the loop means the duplicate check only sees icons from this
                // read, not icons that were loaded earlier.
                _modelSourceManager.iconManager.Clear();

                foreach (AlfaIcon icon in readIcons)
                {
                    // Icons are kept in one hashtable per icon type, so the same name may appear
                    // once under each type without clashing.
                    System.Collections.Hashtable iconHt = _modelSourceManager.iconManager.GetHashtableByType(icon.IconType);
                    // A Hashtable indexer returns null for a missing key rather than throwing, so
                    // the lookup doubles as the existence test.
                    object existing = iconHt[icon.Name];

                    if (existing != null)
                    {
                        // When an icon's type and name repeat within the stored list, only the
                        // first one is kept, and each later duplicate has its image disposed at
                        // once. For example, if two icons named Save share a type, the first one
                        // is stored and the second one's image is released.
                        icon.Image.Dispose();
                    }
                    else
                    {
                        // Setting through the indexer files the icon under its name in its own
                        // type's table.
                        iconHt[icon.Name] = icon;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves both diagram entries from the Diagrams area, item templates first and then
        /// definitions.
        /// </summary>
        public void ReadDiagrams()
        {
            var taskDiagramItemsResult = _provider.RetrieveAsync<AlfaDiagramArray>(AlfaMetaModelInfo.Contents.Diagrams, "DiagramItemTemplates", "Diagram");
            AlfaDiagramArray diagramItems = taskDiagramItemsResult.Result;

            var taskDiagramResult = _provider.RetrieveAsync<AlfaDiagramDescriptionArray>(AlfaMetaModelInfo.Contents.Diagrams, "DiagramDefinitions", "DiagramDefinition");
            AlfaDiagramDescriptionArray diagrams = taskDiagramResult.Result;

            // Both diagram sets are handed over together, nulls included, and the diagram manager
            // decides how to merge or replace them.
            _modelSourceManager.diagramManager.ReadFromMemoryDataBase(diagramItems, diagrams);
        }

        /// <summary>
        /// Refills the meta model's publication list from the stored Publications entry; a null
        /// result keeps the current publications.
        /// </summary>
        public void ReadPublications()
        {
            var taskResult = _provider.RetrieveAsync<AlfaPublicationDefArray>(AlfaMetaModelInfo.Contents.Publications, "Publications", "Publication");
            AlfaPublicationDefArray readPublications = taskResult.Result;

            if (readPublications != null)
            {
                _metaModel.PublicationManager.Publications.Clear();

                // Publications are added from parallel workers, so their order after the read need
                // not follow the stored order.
                Parallel.ForEach(readPublications, pub =>
                {
                    _metaModel.PublicationManager.Publications.Add(pub);
                });
            }
        }

        /// <summary>
        /// Refreshes the meta model's reports and report folders from two separate keys in the
        /// Reports area.
        /// </summary>
        public void ReadReports()
        {
            var taskResult = _provider.RetrieveAsync<AlfaReportArray>(AlfaMetaModelInfo.Contents.Reports, "Reports", "Report");
            AlfaReportArray readReports = taskResult.Result;

            if (readReports != null)
            {
                // Reports are cleared only when the Reports entry exists, and the folders below
                // are checked separately.
                _metaModel.ReportManager.Reports.Clear();

                Parallel.ForEach(readReports, report =>
                {
                    _metaModel.ReportManager.Reports.Add(report);
                });
            }

            // Report folders are read independently of the reports: a missing reports entry does
            // not stop the folders from being replaced, and the reverse holds too.
            var taskFoldersResult = _provider.RetrieveAsync<AlfaReportFolderArray>(AlfaMetaModelInfo.Contents.Reports, "ReportFolders", "ReportFolder");
            AlfaReportFolderArray readFolders = taskFoldersResult.Result;

            if (readFolders != null)
            {
                _metaModel.ReportManager.ReportFolders.Clear();

                Parallel.ForEach(readFolders, reportFolder =>
                {
                    _metaModel.ReportManager.ReportFolders.Add(reportFolder);
                });
            }
        }

        /// <summary>
        /// Replaces the workflow manager's design-time templates with the stored WorkflowTemplates
        /// entry.
        /// </summary>
        public void ReadWorkflows()
        {
            var taskResult = _provider.RetrieveAsync<AlfaWorkflowTemplateArray>(AlfaMetaModelInfo.Contents.Workflows, "WorkflowTemplates", "WorkflowTemplate");
            AlfaWorkflowTemplateArray readWorkflows = taskResult.Result;

            if (readWorkflows != null)
            {
                this._metaModel.WorkflowManager.DesignTimeTemplates.Clear();

                // Enumerable.Cast turns the stored array into a typed sequence that
                // Parallel.ForEach accepts. An item that is not an AlfaWorkflowTemplate throws
                // InvalidCastException during enumeration.
                Parallel.ForEach(System.Linq.Enumerable.Cast<AlfaWorkflowTemplate>(readWorkflows), workflow =>
                {
                    _metaModel.WorkflowManager.DesignTimeTemplates.Add(workflow);
                });
            }
        }

        /// <summary>
        /// Called only when the meta model has an ADIF scheme container, so the Clear below always
        /// has a target.
        /// </summary>
        public void ReadAdifScheme()
        {
            // Schemes come from the ADIFSchemes key in the ADIFSchemes area, the same area and key
            // WriteAdifScheme uses.
            var taskResult = _provider.RetrieveAsync<ADIF_SchemeArray>(AlfaMetaModelInfo.Contents.ADIFSchemes, "ADIFSchemes", "ADIFScheme");
            ADIF_SchemeArray readAdifSchemes = taskResult.Result;

            if (readAdifSchemes != null)
            {
                _metaModel.ADIFSchemes.Clear();

                Parallel.ForEach(readAdifSchemes, scheme =>
                {
                    _metaModel.ADIFSchemes.Add(scheme);
                });
            }
        }

        /// <summary>
        /// Refreshes database extensions from the stored DbViews entry, and only their views list
        /// is written back by WriteDbExtensions.
        /// </summary>
        public void ReadDbExtensions()
        {
            var taskResult = _provider.RetrieveAsync<AlfaDbViewArray>(AlfaMetaModelInfo.Contents.DbExtensions, "DbViews", "DbView");
            // A null result leaves the extension manager untouched, including any state that Clear
            // would otherwise reset.
            AlfaDbViewArray readDbExtensions = taskResult.Result;

            if (readDbExtensions != null)
            {
                _modelSourceManager.dbExtManager.Clear();

                // Only the views list is refilled, after the whole extension manager has been
                // cleared.
                Parallel.ForEach(readDbExtensions, ext =>
                {
                    _modelSourceManager.dbExtManager.Views.Add(ext);
                });
            }
        }
        /// <summary>
        /// The element name "Vocabularie" is used as it stands, so stored items are matched under
        /// that exact name.
        /// </summary>
        public void ReadVocabularies()
        {
            var taskResult = _provider.RetrieveAsync<AlfaVocabularyArray>(AlfaMetaModelInfo.Contents.Vocabularies, "Vocabularies", "Vocabularie");
            AlfaVocabularyArray readVocs = taskResult.Result;

            // An empty stored list is treated like a missing one: the vocabularies already in
            // memory are kept rather than cleared. The other readers clear on any non-null result,
            // even an empty one.
            if (readVocs != null && readVocs.Count > 0)
            {
                _metaModel.Vocabularies.Clear();

                Parallel.ForEach(readVocs, voc =>
                {
                    _metaModel.Vocabularies.Add(voc);
                });
            }
        }
        /// <summary>
        /// Reads the vocabulary update history from the VocUpdateHistoryInfos key; its element name
        /// is VocabulariesUpdateHistoryInfo, not the key in singular form.
        /// </summary>
        public void ReadVocUpdateHistoryInfo()
        {
            var taskResult = _provider.RetrieveAsync<AlfaVocUpdateHistoryInfoArray>(AlfaMetaModelInfo.Contents.Vocabularies, "VocUpdateHistoryInfos", "VocabulariesUpdateHistoryInfo");
            AlfaVocUpdateHistoryInfoArray readInfos = taskResult.Result;
            // As with vocabularies, an empty history list leaves the existing history in place.
            if (readInfos != null && readInfos.Count > 0)
            {
                _metaModel.VocHistory.Clear();

                Parallel.ForEach(readInfos, info =>
                {
                    _metaModel.VocHistory.Add(info);
                });
            }
        }
        /// <summary>
        /// Template originals are read as one container object, and its entries are copied into the
        /// existing container.
        /// </summary>
        public void ReadDesignTemplateOriginals()
        {
            // The whole container is retrieved as one AlfaDesignTemplateOriginals, because
            // WriteDesignTemplateOriginals stores the container and not a plain array.
            var taskResult = _provider.RetrieveAsync<AlfaDesignTemplateOriginals>(AlfaMetaModelInfo.Contents.Vocabularies, "DesignTemplateOriginals", "DesignTemplateOriginal");
            AlfaDesignTemplateOriginals readTemplates = taskResult.Result;

            if (readTemplates != null)
            {
                // Only the entries are cleared and refilled, so the container object itself stays
                // in place.
                _metaModel.DesignTemplateOriginals.Entries.Clear();
                // Entries are added back through the container's own Add method from parallel
                // workers, so their order need not follow the stored order.
                Parallel.ForEach(readTemplates.Entries, entry =>
                {
                    _metaModel.DesignTemplateOriginals.Add(entry);
                });
            }
        }

        public void ReadReferenceData()
        {
            var taskResult = _provider.RetrieveAsync<ReferenceDataObjectArray>(AlfaMetaModelInfo.Contents.ReferenceData, "ReferenceDataObjects", "ReferenceDataObject");
            ReferenceDataObjectArray readReferenceDataObjects = taskResult.Result;
        }

        /// <summary>
        /// Replaces the meta model's event templates with the stored EventTemplates entry from the
        /// AEMF_Templates area.
        /// </summary>
        public void ReadAEMF_Templates()
        {
            var taskResult = _provider.RetrieveAsync<AEMF_EventTemplateArray>(AlfaMetaModelInfo.Contents.AEMF_Templates, "EventTemplates", "EventTemplate");
            AEMF_EventTemplateArray readEvTemplates = taskResult.Result;

            if (readEvTemplates != null)
            {
                // Templates are added through AddObject rather than to a raw list, so any
                // bookkeeping the event manager does on insert still runs.
                _metaModel.EventManager.Clear();
                // Each template is handed to AddObject from a parallel worker, so insert order is
                // not the stored order.
                Parallel.ForEach(readEvTemplates, aemfT =>
                {
                    _metaModel.EventManager.AddObject(aemfT);
                });
            }
        }
        /// <summary>
        /// Clearing the manager resets its whole state before the workbench list is refilled.
        /// </summary>
        public void ReadDataWorkbenches()
        {
            var taskResult = _provider.RetrieveAsync<DataWorkbenchDefArray>(AlfaMetaModelInfo.Contents.DataWorkbenches, "DataWorkbenches", "DataWorkbench");
            // The local named readEvTemplates holds the data workbench array retrieved here.
            DataWorkbenchDefArray readEvTemplates = taskResult.Result;

            if (readEvTemplates != null)
            {
                _metaModel.DataWorkbenchManager.Clear();
                Parallel.ForEach(readEvTemplates, dataWorkBench =>
                {
                    // Only the DataWorkbenches list is refilled, after Clear on the manager has
                    // reset it.
                    _metaModel.DataWorkbenchManager.DataWorkbenches.Add(dataWorkBench);
                });
            }
        }


        #endregion

        #region Write MetaModel

        /// <summary>
        /// The keys passed here must match the keys used by the readers and by RemoveMetaModel, or
        /// a saved section will not be found again on the next read.
        /// </summary>
        public void WriteMetaModel(AlfaMetaModelInfo metaModelInfo)
        {
            // Each selected section is handed to its writer from the current in-memory
            // collections, in the same order ReadMetaModel reads them. No task is awaited, so this
            // method may return before any section is stored.
            if (metaModelInfo.ContainsEnvOptions)
            {
                // The options written come from _modelSource.EnvOptions, while ReadEnvOptions
                // assigns _modelSourceManager.envOptions.
                WriteEnvOptions(_modelSource.EnvOptions, "EnvOptions");
            }

            // Both culture flags map onto the single "APICultures" entry.
            if (metaModelInfo.ContainsMultiCultures || metaModelInfo.ContainsAPICultures)
            {
                WriteMultiCulures(_modelSource.MultiCultureManager, "APICultures");
            }

            if (metaModelInfo.ContainsClassModel)
            {
                // Classes, enumerations and property groups are written under the same three keys
                // that ReadClasses, ReadEnumerations and ReadPropertyGroups retrieve.
                WriteClasses(_modelSource.Classes, "Classes");
                // The list passed is the enum manager's Enums, which ReadEnumerations sorts after
                // loading, so a save that follows a load writes them in sorted order.
                WriteEnumerations(_modelSource.EnumManager.Enums, "Enumerations");
                WritePropertyGroups(_modelSource.ClassModelManager.PropertyGroups, "PropertyGroups");
            }

            if (metaModelInfo.ContainsPresentationModel)
            {
                // Every presentation collection is written under the key its reader retrieves. The
                // type argument is the collection's array type, which fixes how the provider
                // stores it.
                WritePresentationModel<AlfaAppDefArray>(_modelSource.ViewManager.Applications, "Applications");
                WritePresentationModel<AlfaExplorerDefArray>(_modelSource.ViewManager.Explorers, "Explorers");
                WritePresentationModel<AlfaWorkSpaceDefArray>(_modelSource.ViewManager.WorkSpaces, "Workspaces");
                WritePresentationModel<AlfaViewDefArray>(_modelSource.ViewManager.Views, "Views");
                WritePresentationModel<AlfaViewDefArray>(_modelSource.ViewManager.EditViews, "EditView");
                WritePresentationModel<AlfaViewDefArray>(_modelSource.ViewManager.CustomEditors, "CustomEditors");
                WritePresentationModel<AlfaClassSettingsArray>(_modelSource.ViewManager.ClassSettingsArray, "ClassSettings");
                WritePresentationModel<AlfaPresentationDefArray>(_modelSource.ViewManager.Presentations, "Presentations");
                WritePresentationModel<AlfaStateMonitorDefArray>(_modelSource.ViewManager.Monitors, "Monitors");
                WritePresentationModel<AlfaXmlObjectArray>(_modelSource.ViewManager.XmlObjects, "XmlObjects");
                WritePresentationModel<AlfaBFunctionArray>(_modelSource.ViewManager.BusinessFunctions, "BusinessFunctions");
                WritePresentationModel<AlfaObjectViewDefArray>(_modelSource.ViewManager.ObjectViews, "ObjectViews");
                WritePresentationModel<AlfaTextTemplateArray>(_modelSource.ViewManager.TextTemplates, "TextTemplates");
                WritePresentationModel<AlfaIconGroupDefArray>(_modelSource.ViewManager.IconGroups, "IconGroups");
                WritePresentationModel<AlfaWizardDefArray>(_modelSource.ViewManager.Wizards, "Wizards");
                WritePresentationModel<AlfaViewSchemeArray>(_modelSource.ViewManager.ViewSchemes, "ViewSchemes");
                WritePresentationModel<AlfaSolutionManagerDefArray>(_modelSource.ViewManager.SolutionManagers, "SolutionManagers");
                WritePresentationModel<AlfaSelectorDefArray>(_modelSource.ViewManager.Selectors, "Selectors");
                WritePresentationModel<DecisionTreeDefArray>(_modelSource.ViewManager.DecisionTrees, "DecisionTrees");
                WritePresentationModel<VisualizationItemArray>(_modelSource.ViewManager.VisualizationItems, "VisualizationItems");
                WritePresentationModel<AlfaGuiSchemeArray>(_modelSource.ViewManager.GuiSchemes, "GUISchemes");
                WritePresentationModel<AlfaConditionDefArray>(_modelSource.ViewManager.Conditions, "Conditions");
                WritePresentationModel<AlfaActionDefArray>(_modelSource.ViewManager.Actions, "Actions");
                WritePresentationModel<AlfaWidgetArray>(_modelSource.ViewManager.Widgets, "Widgets");
                WritePresentationModel<CategorizedVisualItemArray>(_modelSource.ViewManager.CategorizedVisualItems, "CategorizedVisualItems");
            }

            if (metaModelInfo.ContainsDiagrams)
            {
                // The diagram manager's custom items go under DiagramItemTemplates and its
                // definitions under DiagramDefinitions, the two keys ReadDiagrams retrieves.
                WriteDiagrams<AlfaDiagramArray>(_modelSource.DiagramManager.CustomItems, "DiagramItemTemplates");
                WriteDiagrams<AlfaDiagramDescriptionArray>(_modelSource.DiagramManager.DiagramDefs, "DiagramDefinitions");
            }

            if (metaModelInfo.ContainsIcons)
            {
                // All icons are written as one array under a single key, and on read ReadIcons
                // files them back into per-type tables by IconType.
                WriteIcons(_modelSource.IconManager.GetAllIcons(), "Icons");
            }

            if (metaModelInfo.ContainsReports)
            {
                // Reports and report folders share the Reports area, and their separate keys keep
                // them apart in storage.
                WriteReports<AlfaReportArray>(_modelSource.ReportManager.Reports, "Reports");
                WriteReports<AlfaReportFolderArray>(_modelSource.ReportManager.ReportFolders, "ReportFolders");
            }

            if (metaModelInfo.ContainsPublications)
            {
                WritePublications(_modelSource.PublicationManager.Publications, "Publications");
            }

            if (metaModelInfo.ContainsWorkflows)
            {
                // Design-time workflow templates are written as the same collection ReadWorkflows
                // refills.
                WriteWorkflows(_modelSource.WorkflowManager.DesignTimeTemplates, "WorkflowTemplates");
            }

            if (metaModelInfo.ContainsEventTemplates)
            {
                // The event manager's EventTemplates collection is written, the same set that
                // ReadAEMF_Templates refills through AddObject.
                WriteAEMF_Templates(_modelSource.EventManager.EventTemplates, "EventTemplates");
            }

            if (metaModelInfo.ContainsDbExtensions)
            {
                // Only the extension manager's Views list is stored, which matches what
                // ReadDbExtensions puts back.
                WriteDbExtensions(_modelSource.DbExtensionManager.Views, "DbViews");
            }

            // ADIF schemes are written only when a container exists. Reference data is written as
            // the full object list returned by GetAllObjects.
            if (metaModelInfo.ContainsADIFSchemes && _metaModel.ADIFSchemes != null)
            {
                WriteAdifScheme(_metaModel.ADIFSchemes, "ADIFSchemes");
            }

            if (metaModelInfo.ContainsReferenceData && _metaModel.ReferenceDataManager != null)
            {
                // GetAllObjects is called with a null argument, and whatever array it returns is
                // stored under the ReferenceDataObjects key.
                WriteReferenceData(_metaModel.ReferenceDataManager.GetAllObjects(null), "ReferenceDataObjects");
            }

            if (metaModelInfo.ContainsVocabularies)
            {
                // The vocabulary parts are written even when they are empty. Reading back an empty
                // Vocabularies or VocUpdateHistoryInfos entry leaves the in-memory lists as they
                // were, because those readers skip empty results.
                WriteVocabularies(_metaModel.Vocabularies, "Vocabularies");
                WriteVocUpdateHistoryInfo(_metaModel.VocHistory, "VocUpdateHistoryInfos");
                WriteDesignTemplateOriginals(_metaModel.DesignTemplateOriginals, "DesignTemplateOriginals");
            }

            if (metaModelInfo.ContainsDataWorkbenches)
            {
                // Workbenches are taken from the source's data workbench manager, while
                // ReadDataWorkbenches refills the meta model's manager.
                WriteDataWorkbenches(_modelSource.DataWorkbenchManager.DataWorkbenches, "DataWorkbenches");
            }

        }

        /// <summary>
        /// Unlike the read-all info, this one leaves Type at its default value.
        /// </summary>
        public void WriteAllMetaModel()
        {
            AlfaMetaModelInfo allMetaModelInfo = new AlfaMetaModelInfo
            {
                ContainsEnvOptions = true,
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
                ContainsDataWorkbenches = true,
                ContainsIcons = true,
                ContainsReferenceData = true,
                ContainsVocabularies = true
            };

            // Every section is written in WriteMetaModel's order, and the ADIF and reference data
            // guards still apply.
            WriteMetaModel(allMetaModelInfo);
        }

        #endregion

        #region Remove Metamodel

        /// <summary>
        /// Deletes every stored section key that the read and write paths use, by setting all
        /// sixteen flags.
        /// </summary>
        public void RemoveAllMetaModel()
        {
            AlfaMetaModelInfo allMetaModelInfo = new AlfaMetaModelInfo
            {
                ContainsEnvOptions = true,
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
                ContainsDataWorkbenches = true,
                ContainsIcons = true,
                ContainsReferenceData = true,
                ContainsVocabularies = true
            };

            // With every flag set, ADIF schemes and reference data are deleted too, whatever the
            // in-memory containers hold.
            RemoveMetaModel(allMetaModelInfo);
        }

        /// <summary>
        /// This deletes each selected section's stored keys. Unlike reading and writing, ADIF
        /// schemes and reference data are removed here whatever state the in-memory containers are
        /// in.
        /// </summary>
        public void RemoveMetaModel(AlfaMetaModelInfo metaModelInfo)
        {
            // None of the DeleteAsync tasks below is awaited, so this method returns without
            // knowing whether any key was removed, and provider failures are not reported here.
            if (metaModelInfo.ContainsEnvOptions)
            {
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.EnvOptions, "EnvOptions");
            }

            if (metaModelInfo.ContainsMultiCultures || metaModelInfo.ContainsAPICultures)
            {
                // Cultures are removed under the MultiCultures content area, while they are read
                // and written under APICultures.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.MultiCultures, "APICultures");
            }

            if (metaModelInfo.ContainsClassModel)
            {
                // These are the three class model keys that WriteMetaModel writes and
                // ReadMetaModel retrieves.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.ClassModel, "Classes");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.ClassModel, "Enumerations");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.ClassModel, "PropertyGroups");
            }

            if (metaModelInfo.ContainsPresentationModel)
            {
                // The same twenty-five presentation keys that the writer and the reader use,
                // including EditView and the capitalised GUISchemes.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Applications");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Explorers");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Workspaces");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Views");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "EditView");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "CustomEditors");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "ClassSettings");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Presentations");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Monitors");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "XmlObjects");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "BusinessFunctions");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "ObjectViews");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "TextTemplates");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "IconGroups");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Wizards");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "ViewSchemes");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "SolutionManagers");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Selectors");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "DecisionTrees");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "VisualizationItems");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "GUISchemes");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Widgets");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Conditions");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "Actions");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.PresentationModel, "CategorizedVisualItems");
            }

            if (metaModelInfo.ContainsDiagrams)
            {
                // Both diagram keys are removed together, matching how they are written and read
                // as a pair.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Diagrams, "DiagramItemTemplates");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Diagrams, "DiagramDefinitions");
            }

            if (metaModelInfo.ContainsIcons)
            {
                // Icons are stored under one key, so a single delete removes every icon type.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Icons, "Icons");
            }

            if (metaModelInfo.ContainsReports)
            {
                // Reports and report folders are deleted as a pair, under the same Reports area.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Reports, "Reports");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Reports, "ReportFolders");
            }

            if (metaModelInfo.ContainsPublications)
            {
                // Publications have a single key in their own area.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Publications, "Publications");
            }

            if (metaModelInfo.ContainsWorkflows)
            {
                // Only the workflow template key is removed, the one entry WriteWorkflows stores.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Workflows, "WorkflowTemplates");
            }

            if (metaModelInfo.ContainsEventTemplates)
            {
                // Event templates are removed from the AEMF_Templates area, the same area used by
                // their reader and writer.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.AEMF_Templates, "EventTemplates");
            }

            if (metaModelInfo.ContainsDbExtensions)
            {
                // The DbViews key is the only stored entry for database extensions.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.DbExtensions, "DbViews");
            }

            if (metaModelInfo.ContainsADIFSchemes)
            {
                // No container check is made here, unlike the read and write paths.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.ADIFSchemes, "ADIFSchemes");
            }

            if (metaModelInfo.ContainsReferenceData)
            {
                // Reference data is deleted by its key even though the meta model's manager is not
                // consulted here.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.ReferenceData, "ReferenceDataObjects");
            }

            if (metaModelInfo.ContainsVocabularies)
            {
                // All three vocabulary keys are removed together, so a later read finds none of
                // them and keeps what is in memory.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Vocabularies, "Vocabularies");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Vocabularies, "VocUpdateHistoryInfos");
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.Vocabularies, "DesignTemplateOriginals");
            }

            if (metaModelInfo.ContainsDataWorkbenches)
            {
                // Data workbenches are removed last, matching their place at the end of the read
                // and write order.
                _provider.DeleteAsync(AlfaMetaModelInfo.Contents.DataWorkbenches, "DataWorkbenches");
            }
        }

        #endregion

        #region Write

        /// <summary>
        /// Every writer passes the value and key straight to CreateAsync under a fixed content
        /// area. The returned task is not kept here, so completion and any failure are left to the
        /// provider.
        /// </summary>
        public void WriteEnvOptions(AlfaEnvOptions envOptions, string key)
        {
            _provider.CreateAsync<AlfaEnvOptions>(
                AlfaMetaModelInfo.Contents.EnvOptions,
                envOptions,
                key);
        }

        /// <summary>
        /// WriteMetaModel passes the key Classes, which ReadClasses retrieves with the element name
        /// Class.
        /// </summary>
        public void WriteClasses(AlfaClassArray classes, string key)
        {
            _provider.CreateAsync<AlfaClassArray>(
                AlfaMetaModelInfo.Contents.ClassModel,
                classes,
                key);
        }

        /// <summary>
        /// The ClassModel area is shared with classes and property groups, so only the key
        /// separates the stored enumerations.
        /// </summary>
        public void WriteEnumerations(AlfaEnumArray enumArray, string key)
        {

            _provider.CreateAsync<AlfaEnumArray>(
                AlfaMetaModelInfo.Contents.ClassModel,
                enumArray,
                key);
        }

        /// <summary>
        /// Property groups are stored under the caller's key; WriteMetaModel passes PropertyGroups.
        /// </summary>
        public void WritePropertyGroups(AlfaPropertyGroupArray propertyGroups, string key)
        {

            _provider.CreateAsync<AlfaPropertyGroupArray>(
                AlfaMetaModelInfo.Contents.ClassModel,
                propertyGroups,
                key);
        }

        /// <summary>
        /// Cultures are written under the APICultures area, which matches the area the reader uses.
        /// </summary>
        public void WriteMultiCulures(AlfaMultiCultureManager multiCultures, string key)
        {

            _provider.CreateAsync<AlfaMultiCultureManager>(
                AlfaMetaModelInfo.Contents.APICultures,
                multiCultures,
                key);
        }

        /// <summary>
        /// The generic writers let one method cover every presentation, diagram and report
        /// collection. T has to be a type the provider can store under that content area.
        /// </summary>
        public void WritePresentationModel<T>(T value, string key)
        {
            _provider.CreateAsync<T>(
                AlfaMetaModelInfo.Contents.PresentationModel,
                value,
                key);
        }

        /// <summary>
        /// The icons arrive as one array across all icon types and are stored under the caller's
        /// key.
        /// </summary>
        public void WriteIcons(AlfaIconArray icons, string key)
        {
            _provider.CreateAsync<AlfaIconArray>(
                AlfaMetaModelInfo.Contents.Icons,
                icons,
                key);
        }

        /// <summary>
        /// Both diagram collections are written through this method, and only the key differs
        /// between them.
        /// </summary>
        public void WriteDiagrams<T>(T value, string key)
        {
            _provider.CreateAsync<T>(
                AlfaMetaModelInfo.Contents.Diagrams,
                value,
                key);
        }

        /// <summary>
        /// Publications are stored under the caller's key in the Publications area, where
        /// ReadPublications retrieves them.
        /// </summary>
        public void WritePublications(AlfaPublicationDefArray publications, string key)
        {

            _provider.CreateAsync<AlfaPublicationDefArray>(
                AlfaMetaModelInfo.Contents.Publications,
                publications,
                key);
        }

        /// <summary>
        /// Reports and report folders both pass through here with different type arguments and
        /// keys.
        /// </summary>
        public void WriteReports<T>(T value, string key)
        {
            _provider.CreateAsync<T>(
                AlfaMetaModelInfo.Contents.Reports,
                value,
                key);
        }

        /// <summary>
        /// The template array is stored as given, and ReadWorkflows reads it back through
        /// Enumerable.Cast.
        /// </summary>
        public void WriteWorkflows(AlfaWorkflowTemplateArray workflows, string key)
        {

            _provider.CreateAsync<AlfaWorkflowTemplateArray>(
                AlfaMetaModelInfo.Contents.Workflows,
                workflows,
                key);
        }

        /// <summary>
        /// WriteMetaModel calls this only when the meta model's ADIF container is non-null.
        /// </summary>
        public void WriteAdifScheme(ADIF_SchemeArray schemeArray, string key)
        {
            _provider.CreateAsync<ADIF_SchemeArray>(
                AlfaMetaModelInfo.Contents.ADIFSchemes,
                schemeArray,
                key);
        }

        /// <summary>
        /// Only the views array is passed, so other extension manager state is not stored by this
        /// call.
        /// </summary>
        public void WriteDbExtensions(AlfaDbViewArray dbExts, string key)
        {
            _provider.CreateAsync<AlfaDbViewArray>(
                AlfaMetaModelInfo.Contents.DbExtensions,
                dbExts,
                key);
        }

        /// <summary>
        /// An empty array is stored as given; ReadVocabularies will not clear memory when it reads
        /// back an empty array.
        /// </summary>
        public void WriteVocabularies(AlfaVocabularyArray vocabularies, string key)
        {
            _provider.CreateAsync<AlfaVocabularyArray>(
                AlfaMetaModelInfo.Contents.Vocabularies,
                vocabularies,
                key);
        }

        /// <summary>
        /// The history shares the Vocabularies area with vocabularies and template originals, so
        /// the key tells them apart.
        /// </summary>
        public void WriteVocUpdateHistoryInfo(AlfaVocUpdateHistoryInfoArray infos, string key)
        {
            _provider.CreateAsync<AlfaVocUpdateHistoryInfoArray>(
                AlfaMetaModelInfo.Contents.Vocabularies,
                infos,
                key);
        }

        /// <summary>
        /// The whole container object is stored, matching ReadDesignTemplateOriginals, which
        /// retrieves it as one object and copies its entries.
        /// </summary>
        public void WriteDesignTemplateOriginals(AlfaDesignTemplateOriginals designTemplates, string key)
        {
            _provider.CreateAsync<AlfaDesignTemplateOriginals>(
                AlfaMetaModelInfo.Contents.Vocabularies,
                designTemplates,
                key);
        }
        /// <summary>
        /// The reference data array is stored under the ReferenceData area with the caller's key.
        /// </summary>
        public void WriteReferenceData(ReferenceDataObjectArray referenceData, string key)
        {
            _provider.CreateAsync<ReferenceDataObjectArray>(
                AlfaMetaModelInfo.Contents.ReferenceData,
                referenceData,
                key);
        }

        /// <summary>
        /// Event templates are stored in the AEMF_Templates area, the area their reader and remover
        /// use.
        /// </summary>
        public void WriteAEMF_Templates(AEMF_EventTemplateArray aemf_templates, string key)
        {
            _provider.CreateAsync<AEMF_EventTemplateArray>(
                AlfaMetaModelInfo.Contents.AEMF_Templates,
                aemf_templates,
                key);
        }
        /// <summary>
        /// The workbench array is stored under the caller's key; WriteMetaModel passes
        /// DataWorkbenches, which the reader and remover also use.
        /// </summary>
        public void WriteDataWorkbenches(DataWorkbenchDefArray dataWorkbenches, string key)
        {
            _provider.CreateAsync<DataWorkbenchDefArray>(
                AlfaMetaModelInfo.Contents.DataWorkbenches,
                dataWorkbenches,
                key);
        }

        #endregion
    }
}
