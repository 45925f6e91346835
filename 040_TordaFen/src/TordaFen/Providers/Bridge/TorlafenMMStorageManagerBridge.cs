using System;
using TordaFen;
using TordaFen.Events;
using QuanoLix;
using System.Threading.Tasks;
using QuanoLix.Widgets;
using TordaFen.ReferenceData;
using TordaFen.DataWorkbench;

namespace TordaFen.Providers.Bridge
{
    /// <summary>
    /// This class moves each section of the design-time model between in-memory managers and the
    /// storage provider, addressed by content area and key. Reads replace in-memory contents
    /// section by section; writes and removes go through the provider one key at a time.
    /// </summary>
    public class TorlafenMMStorageManagerBridge : ITorlafenMMStorageManagerBridge
    {

        #region Variables

        protected TorlafenModelSource _modelSource;
        protected TorlafenModelSourceManager _modelSourceManager;
        public readonly IProviderMM _provider;
        protected TorlafenMetaModel _metaModel;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// This constructor builds a new meta model over the source, so meta-model-backed sections
        /// are read into a fresh instance.
        /// </summary>
        public TorlafenMMStorageManagerBridge(TorlafenModelSource ms, IProviderMM provider)
        {
            _metaModel = new TorlafenMetaModel(ms);
            _modelSource = ms;
            _modelSourceManager = ms.SourceManager;
            _provider = provider;
        }

        /// <summary>
        /// This constructor uses a meta model supplied by the caller, which lets the bridge work on
        /// an existing instance that others may share.
        /// </summary>
        public TorlafenMMStorageManagerBridge(TorlafenModelSource ms, IProviderMM provider, TorlafenMetaModel metaModel)
        {
            _modelSource = ms;
            _modelSourceManager = ms.SourceManager;
            _provider = provider;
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
            TorlafenMetaModelInfo allMetaModelInfo = new TorlafenMetaModelInfo
            {
                Type = TorlafenMetaModelInfo.Types.StandardAndConfig,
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

            ReadMetaModel(allMetaModelInfo);
        }

        /// <summary>
        /// Each section is read only when its flag is set; sections whose flag is off keep whatever
        /// is already in memory. Cultures are read when either culture flag is set, because both
        /// map to the same stored entry.
        /// </summary>
        public void ReadMetaModel(TorlafenMetaModelInfo metaModelInfo)
        {
            if (metaModelInfo.ContainsEnvOptions)
            {
                ReadEnvOptions();
            }

            if (metaModelInfo.ContainsMultiCultures || metaModelInfo.ContainsAPICultures)
            {
                ReadMultiCulures();
            }

            // The class model section covers three stored entries: classes, enumerations and
            // property groups.
            if (metaModelInfo.ContainsClassModel)
            {
                ReadClasses();
                ReadEnumerations();
                ReadPropertyGroups();
            }

            if (metaModelInfo.ContainsPresentationModel)
            {
                ReadPresentationModel();
            }

            if (metaModelInfo.ContainsDiagrams)
            {
                ReadDiagrams();
            }

            if (metaModelInfo.ContainsIcons)
            {
                ReadIcons();
            }

            if (metaModelInfo.ContainsReports)
            {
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
                ReadVocabularies();
                ReadVocUpdateHistoryInfo();
                ReadDesignTemplateOriginals();
            }

            if (metaModelInfo.ContainsDataWorkbenches)
            {
                ReadDataWorkbenches();
            }
        }

        public void ReadEnvOptions()
        {
            // The first argument selects the content area, the second is the stored key, and the
            // third is the element name of each item. The key must match the one passed to the
            // writer and the remover.
            Task<TorlafenEnvOptions> taskResult = _provider.RetrieveAsync<TorlafenEnvOptions>(
                    TorlafenMetaModelInfo.Contents.EnvOptions,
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
                _modelSourceManager.envOptions = taskResult.Result;
            }
        }

        public void ReadClasses()
        {
            // Reading the result blocks until the provider finishes. Any exception the provider
            // raises comes back wrapped in an AggregateException.
            var taskResult = _provider.RetrieveAsync<TorlafenClassArray>(TorlafenMetaModelInfo.Contents.ClassModel, "Classes", "Class");
            TorlafenClassArray readClasses = taskResult.Result;

            if (readClasses != null)
            {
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

        public void ReadEnumerations()
        {
            Task<TorlafenEnumArray> taskResult = _provider.RetrieveAsync<TorlafenEnumArray>(TorlafenMetaModelInfo.Contents.ClassModel, "Enumerations", "Enumeration");
            TorlafenEnumArray readEnumerations = taskResult.Result;

            if (readEnumerations != null)
            {
                _modelSourceManager.enumManager.Clear();

                foreach (TorlafenEnum e in readEnumerations)
                {
                    _modelSourceManager.enumManager.AddEnum(e);
                }

                // Enums are sorted once after all have been added instead of on each insert.
                _modelSourceManager.enumManager.Enums.Sort();
            }
        }

        public void ReadPropertyGroups()
        {
            var taskResult = _provider.RetrieveAsync<TorlafenPropertyGroupArray>(TorlafenMetaModelInfo.Contents.ClassModel, "PropertyGroups", "PropertyGroup");
            TorlafenPropertyGroupArray readGroups = taskResult.Result;

            if (readGroups != null)
            {
                _modelSource.ClassModelManager.PropertyGroups.Clear();

                Parallel.ForEach(readGroups, propertyGroup =>
                {
                    _modelSource.ClassModelManager.PropertyGroups.Add(propertyGroup);
                });
            }
        }

        public void ReadMultiCulures()
        {
            var taskResult = _provider.RetrieveAsync<TorlafenMultiCultureManager>(TorlafenMetaModelInfo.Contents.APICultures, "APICultures", "APICulture");
            TorlafenMultiCultureManager readCultures = taskResult.Result;

            if (readCultures != null)
            {
                // The old culture manager is emptied and then replaced, not merged, so other
                // holders of the old instance see no cultures afterwards.
                _modelSourceManager.cultureManager.Clear();
                _modelSourceManager.cultureManager = readCultures;
            }
        }

        public void ReadPresentationModel()
        {
            TorlafenViewManager viewManager = _modelSourceManager.viewManager;

            // All presentation sections are retrieved first and applied afterwards. Each retrieval
            // blocks on its task's result, so a failing provider call throws here, wrapped in an
            // AggregateException, before any collection has been changed.
            Task<TorlafenAppDefArray> taskAppResult = _provider.RetrieveAsync<TorlafenAppDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Applications", "Application");
            TorlafenAppDefArray readApps = taskAppResult.Result;

            Task<TorlafenExplorerDefArray> taskExpResult = _provider.RetrieveAsync<TorlafenExplorerDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Explorers", "Explorer");
            TorlafenExplorerDefArray readExps = taskExpResult.Result;

            Task<TorlafenWorkSpaceDefArray> taskAwsResult = _provider.RetrieveAsync<TorlafenWorkSpaceDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Workspaces", "Workspace");
            TorlafenWorkSpaceDefArray readAws = taskAwsResult.Result;

            Task<TorlafenViewDefArray> taskViewDefResult = _provider.RetrieveAsync<TorlafenViewDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Views", "View");
            TorlafenViewDefArray readViews = taskViewDefResult.Result;

            // The stored key is "EditView" while the element name is "InstanceEditor". The same
            // key is used by the writer and by the remover, so all three have to change together.
            Task<TorlafenViewDefArray> taskEditViewDefResult = _provider.RetrieveAsync<TorlafenViewDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "EditView", "InstanceEditor");
            TorlafenViewDefArray readEditViews = taskEditViewDefResult.Result;

            Task<TorlafenViewDefArray> taskCustomEditorsResult = _provider.RetrieveAsync<TorlafenViewDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "CustomEditors", "CustomEditor");
            TorlafenViewDefArray readCustomEditors = taskCustomEditorsResult.Result;

            Task<TorlafenClassSettingsArray> taskClassSettingsResult = _provider.RetrieveAsync<TorlafenClassSettingsArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "ClassSettings", "ClassSettings");
            TorlafenClassSettingsArray readClassSettings = taskClassSettingsResult.Result;

            Task<TorlafenPresentationDefArray> taskPresentationResult = _provider.RetrieveAsync<TorlafenPresentationDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Presentations", "PresentationObject");
            TorlafenPresentationDefArray readPresentations = taskPresentationResult.Result;

            Task<TorlafenStateMonitorDefArray> taskMonitorsResult = _provider.RetrieveAsync<TorlafenStateMonitorDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Monitors", "StateMonitor");
            TorlafenStateMonitorDefArray readMonitors = taskMonitorsResult.Result;

            Task<TorlafenXmlObjectArray> taskXmlObjectsResult = _provider.RetrieveAsync<TorlafenXmlObjectArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "XmlObjects", "XmlObject");
            TorlafenXmlObjectArray readXmlObjects = taskXmlObjectsResult.Result;

            Task<TorlafenBFunctionArray> taskBFunctionsResult = _provider.RetrieveAsync<TorlafenBFunctionArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "BusinessFunctions", "BusinessFunction");
            TorlafenBFunctionArray readBfuncs = taskBFunctionsResult.Result;

            Task<TorlafenObjectViewDefArray> taskObjViewDefResult = _provider.RetrieveAsync<TorlafenObjectViewDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "ObjectViews", "ObjectView");
            TorlafenObjectViewDefArray readObjViews = taskObjViewDefResult.Result;

            Task<TorlafenTextTemplateArray> taskTextTemplateResult = _provider.RetrieveAsync<TorlafenTextTemplateArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "TextTemplates", "TextTemplate");
            TorlafenTextTemplateArray readTemplates = taskTextTemplateResult.Result;

            Task<TorlafenIconGroupDefArray> taskIconGroupResult = _provider.RetrieveAsync<TorlafenIconGroupDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "IconGroups", "IconGroupDef");
            TorlafenIconGroupDefArray necIconGroups = taskIconGroupResult.Result;

            Task<TorlafenWizardDefArray> taskWizardDefResult = _provider.RetrieveAsync<TorlafenWizardDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Wizards", "Wizard");
            TorlafenWizardDefArray readWizards = taskWizardDefResult.Result;

            Task<TorlafenViewSchemeArray> taskViewSchemeResult = _provider.RetrieveAsync<TorlafenViewSchemeArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "ViewSchemes", "ViewScheme");
            TorlafenViewSchemeArray readViewSchemes = taskViewSchemeResult.Result;

            Task<TorlafenSolutionManagerDefArray> taskSolutionMgrDefResult = _provider.RetrieveAsync<TorlafenSolutionManagerDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "SolutionManagers", "SolutionManager");
            TorlafenSolutionManagerDefArray readSolutionMgrDefs = taskSolutionMgrDefResult.Result;

            Task<TorlafenSelectorDefArray> taskSelectorDefResult = _provider.RetrieveAsync<TorlafenSelectorDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Selectors", "Selector");
            TorlafenSelectorDefArray readSelectorDefs = taskSelectorDefResult.Result;

            Task<DecisionTreeDefArray> taskDecisionTreeDefResult = _provider.RetrieveAsync<DecisionTreeDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "DecisionTrees", "DecisionTree");
            DecisionTreeDefArray readDecisionTreeDefs = taskDecisionTreeDefResult.Result;

            Task<VisualizationItemArray> taskVisualItemDefResult = _provider.RetrieveAsync<VisualizationItemArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "VisualizationItems", "VisualizationItem");
            VisualizationItemArray readVisualItemDefs = taskVisualItemDefResult.Result;

            Task<TorlafenGuiSchemeArray> taskGuiSchemeDefResult = _provider.RetrieveAsync<TorlafenGuiSchemeArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "GUISchemes", "GuiScheme");
            TorlafenGuiSchemeArray readGuiSchemeDefs = taskGuiSchemeDefResult.Result;

            Task<TorlafenWidgetArray> taskWidgetArray = _provider.RetrieveAsync<TorlafenWidgetArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Widgets", "Widget");
            TorlafenWidgetArray readWidgetDefs = taskWidgetArray.Result;

            Task<TorlafenConditionDefArray> taskContitionDefResult = _provider.RetrieveAsync<TorlafenConditionDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Conditions", "Condition");
            TorlafenConditionDefArray readConditionDefs = taskContitionDefResult.Result;

            Task<TorlafenConditionDefArray> taskActionDefResult = _provider.RetrieveAsync<TorlafenConditionDefArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "Actions", "Action");
            TorlafenConditionDefArray readActionDefs = taskActionDefResult.Result;

            Task<CategorizedVisualItemArray> taskCategorizeViDefResult = _provider.RetrieveAsync<CategorizedVisualItemArray>(TorlafenMetaModelInfo.Contents.PresentationModel, "CategorizedVisualItems", "CategorizedVisualItem");
            CategorizedVisualItemArray readCatVisualItemDefs = taskCategorizeViDefResult.Result;


            // Every collection below follows one rule: a null result leaves the existing entries
            // untouched, and a non-null result, even an empty one, replaces them completely.
            if (readApps != null)
            {
                viewManager.Applications.Clear();

                foreach (TorlafenAppDef app in readApps)
                {
                    viewManager.Applications.Add(app);
                }
            }


            if (readExps != null)
            {
                viewManager.Explorers.Clear();

                foreach (TorlafenExplorerDef exp in readExps)
                {
                    viewManager.Explorers.Add(exp);
                }
            }

            if (readAws != null)
            {
                viewManager.WorkSpaces.Clear();

                foreach (TorlafenWorkSpaceDef aws in readAws)
                {
                    viewManager.WorkSpaces.Add(aws);
                }
            }

            if (readViews != null)
            {
                viewManager.Views.Clear();

                foreach (TorlafenViewDef view in readViews)
                {
                    viewManager.Views.Add(view);
                }
            }

            if (readEditViews != null)
            {
                viewManager.EditViews.Clear();

                foreach (TorlafenViewDef view in readEditViews)
                {
                    viewManager.EditViews.Add(view);
                }
            }

            if (readCustomEditors != null)
            {
                viewManager.CustomEditors.Clear();

                foreach (TorlafenViewDef customEditor in readCustomEditors)
                {
                    viewManager.CustomEditors.Add(customEditor);
                }
            }

            if (readClassSettings != null)
            {
                viewManager.ClassSettingsArray.Clear();

                foreach (TorlafenClassSettings cs in readClassSettings)
                {
                    viewManager.ClassSettingsArray.Add(cs);
                }
            }

            if (readPresentations != null)
            {
                viewManager.Presentations.Clear();

                foreach (TorlafenPresentationDef pres in readPresentations)
                {
                    viewManager.Presentations.Add(pres);
                }
            }

            if (readMonitors != null)
            {
                viewManager.Monitors.Clear();

                foreach (TorlafenStateMonitorDef monitor in readMonitors)
                {
                    viewManager.Monitors.Add(monitor);
                }
            }

            if (readXmlObjects != null)
            {
                viewManager.XmlObjects.Clear();

                foreach (TorlafenXmlObject xmlObject in readXmlObjects)
                {
                    viewManager.XmlObjects.Add(xmlObject);
                }
            }

            if (readBfuncs != null)
            {
                viewManager.BusinessFunctions.Clear();

                foreach (TorlafenBFunction bFunc in readBfuncs)
                {
                    viewManager.BusinessFunctions.Add(bFunc);
                }
            }

            if (readObjViews != null)
            {
                viewManager.ObjectViews.Clear();

                foreach (TorlafenObjectViewDef objView in readObjViews)
                {
                    viewManager.ObjectViews.Add(objView);
                }
            }

            if (readTemplates != null)
            {
                viewManager.TextTemplates.Clear();

                foreach (TorlafenTextTemplate template in readTemplates)
                {
                    viewManager.TextTemplates.Add(template);
                }
            }

            if (necIconGroups != null)
            {
                viewManager.IconGroups.Clear();

                foreach (TorlafenIconGroupDef icg in necIconGroups)
                {
                    viewManager.IconGroups.Add(icg);
                }
            }

            if (readWizards != null)
            {
                viewManager.Wizards.Clear();

                foreach (TorlafenWizardDef wizard in readWizards)
                {
                    viewManager.Wizards.Add(wizard);
                }
            }

            if (readViewSchemes != null)
            {
                viewManager.ViewSchemes.Clear();

                foreach (TorlafenViewScheme vs in readViewSchemes)
                {
                    viewManager.ViewSchemes.Add(vs);
                }
            }

            if (readSolutionMgrDefs != null)
            {
                viewManager.SolutionManagers.Clear();

                foreach (TorlafenSolutionManagerDef smDef in readSolutionMgrDefs)
                {
                    viewManager.SolutionManagers.Add(smDef);
                }
            }

            if (readSelectorDefs != null)
            {
                viewManager.Selectors.Clear();

                foreach (TorlafenSelectorDef sDef in readSelectorDefs)
                {
                    viewManager.Selectors.Add(sDef);
                }
            }

            if (readDecisionTreeDefs != null)
            {
                viewManager.DecisionTrees.Clear();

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

                foreach (TorlafenGuiScheme gs in readGuiSchemeDefs)
                {
                    viewManager.GuiSchemes.Add(gs);
                }
            }

            if (readWidgetDefs != null)
            {
                viewManager.Widgets.Clear();

                foreach (TorlafenWidget widget in readWidgetDefs)
                {
                    viewManager.Widgets.Add(widget);
                }
            }

            if (readConditionDefs != null)
            {
                viewManager.Conditions.Clear();

                foreach (TorlafenConditionDef condDef in readConditionDefs)
                {
                    viewManager.Conditions.Add(condDef);
                }
            }

            // The rescans below go over every object view, workspace and explorer node currently
            // held, whether or not that collection was replaced by this read, so collections kept
            // from an earlier load are rescanned too.
            for (int i = 0; i < viewManager.ObjectViews.Count; i++)
            {
                viewManager.RescanViewEntries(viewManager.ObjectViews[i].Entries);
            }

            for (int i = 0; i < viewManager.WorkSpaces.Count; i++)
            {
                viewManager.RescanViewEntries(viewManager.WorkSpaces[i].Entries);
            }

            foreach (TorlafenExplorerDef expDef in viewManager.Explorers)
            {
                foreach (TorlafenExplorerNodeDef node in expDef.Nodes)
                {
                    viewManager.RescanViewEntries(node.Entries);
                }
            }

            // Default class settings and the overall sort are refreshed after all collections are
            // filled, so they see the final contents.
            viewManager.ClassSettingsArray.RescanDefault();
            viewManager.Sort();
        }

        public void ReadIcons()
        {
            var taskResult = _provider.RetrieveAsync<TorlafenIconArray>(TorlafenMetaModelInfo.Contents.Icons, "Icons", "Icon");
            TorlafenIconArray readIcons = taskResult.Result;

            if (readIcons != null)
            {
                // Clearing before the loop means the duplicate check only sees icons from this
                // read, not icons that were loaded earlier.
                _modelSourceManager.iconManager.Clear();

                foreach (TorlafenIcon icon in readIcons)
                {
                    // Icons are kept in one hashtable per icon type, so the same name may appear
                    // once under each type without clashing.
                    System.Collections.Hashtable iconHt = _modelSourceManager.iconManager.GetHashtableByType(icon.IconType);
                    object existing = iconHt[icon.Name];

                    if (existing != null)
                    {
                        icon.Image.Dispose();
                    }
                    else
                    {
                        iconHt[icon.Name] = icon;
                    }
                }
            }
        }

        public void ReadDiagrams()
        {
            var taskDiagramItemsResult = _provider.RetrieveAsync<TorlafenDiagramArray>(TorlafenMetaModelInfo.Contents.Diagrams, "DiagramItemTemplates", "Diagram");
            TorlafenDiagramArray diagramItems = taskDiagramItemsResult.Result;

            var taskDiagramResult = _provider.RetrieveAsync<TorlafenDiagramDescriptionArray>(TorlafenMetaModelInfo.Contents.Diagrams, "DiagramDefinitions", "DiagramDefinition");
            TorlafenDiagramDescriptionArray diagrams = taskDiagramResult.Result;

            // Both diagram sets are handed over together, nulls included, and the diagram manager
            // decides how to merge or replace them.
            _modelSourceManager.diagramManager.ReadFromMemoryDataBase(diagramItems, diagrams);
        }

        public void ReadPublications()
        {
            var taskResult = _provider.RetrieveAsync<TorlafenPublicationDefArray>(TorlafenMetaModelInfo.Contents.Publications, "Publications", "Publication");
            TorlafenPublicationDefArray readPublications = taskResult.Result;

            if (readPublications != null)
            {
                _metaModel.PublicationManager.Publications.Clear();

                Parallel.ForEach(readPublications, pub =>
                {
                    _metaModel.PublicationManager.Publications.Add(pub);
                });
            }
        }

        public void ReadReports()
        {
            var taskResult = _provider.RetrieveAsync<TorlafenReportArray>(TorlafenMetaModelInfo.Contents.Reports, "Reports", "Report");
            TorlafenReportArray readReports = taskResult.Result;

            if (readReports != null)
            {
                _metaModel.ReportManager.Reports.Clear();

                Parallel.ForEach(readReports, report =>
                {
                    _metaModel.ReportManager.Reports.Add(report);
                });
            }

            // Report folders are read independently of the reports: a missing reports entry does
            // not stop the folders from being replaced, and the reverse holds too.
            var taskFoldersResult = _provider.RetrieveAsync<TorlafenReportFolderArray>(TorlafenMetaModelInfo.Contents.Reports, "ReportFolders", "ReportFolder");
            TorlafenReportFolderArray readFolders = taskFoldersResult.Result;

            if (readFolders != null)
            {
                _metaModel.ReportManager.ReportFolders.Clear();

                Parallel.ForEach(readFolders, reportFolder =>
                {
                    _metaModel.ReportManager.ReportFolders.Add(reportFolder);
                });
            }
        }

        public void ReadWorkflows()
        {
            var taskResult = _provider.RetrieveAsync<TorlafenWorkflowTemplateArray>(TorlafenMetaModelInfo.Contents.Workflows, "WorkflowTemplates", "WorkflowTemplate");
            TorlafenWorkflowTemplateArray readWorkflows = taskResult.Result;

            if (readWorkflows != null)
            {
                this._metaModel.WorkflowManager.DesignTimeTemplates.Clear();

                Parallel.ForEach(readWorkflows, workflow =>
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
            var taskResult = _provider.RetrieveAsync<ADIF_SchemeArray>(TorlafenMetaModelInfo.Contents.ADIFSchemes, "ADIFSchemes", "ADIFScheme");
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

        public void ReadDbExtensions()
        {
            var taskResult = _provider.RetrieveAsync<TorlafenDbViewArray>(TorlafenMetaModelInfo.Contents.DbExtensions, "DbViews", "DbView");
            TorlafenDbViewArray readDbExtensions = taskResult.Result;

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
            var taskResult = _provider.RetrieveAsync<TorlafenVocabularyArray>(TorlafenMetaModelInfo.Contents.Vocabularies, "Vocabularies", "Vocabularie");
            TorlafenVocabularyArray readVocs = taskResult.Result;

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
        public void ReadVocUpdateHistoryInfo()
        {
            var taskResult = _provider.RetrieveAsync<TorlafenVocUpdateHistoryInfoArray>(TorlafenMetaModelInfo.Contents.Vocabularies, "VocUpdateHistoryInfos", "VocabulariesUpdateHistoryInfo");
            TorlafenVocUpdateHistoryInfoArray readInfos = taskResult.Result;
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
            var taskResult = _provider.RetrieveAsync<TorlafenDesignTemplateOriginals>(TorlafenMetaModelInfo.Contents.Vocabularies, "DesignTemplateOriginals", "DesignTemplateOriginal");
            TorlafenDesignTemplateOriginals readTemplates = taskResult.Result;

            if (readTemplates != null)
            {
                // Only the entries are cleared and refilled, so the container object itself stays
                // in place.
                _metaModel.DesignTemplateOriginals.Entries.Clear();
                Parallel.ForEach(readTemplates.Entries, entry =>
                {
                    _metaModel.DesignTemplateOriginals.Add(entry);
                });
            }
        }

        public void ReadReferenceData()
        {
            var taskResult = _provider.RetrieveAsync<ReferenceDataObjectArray>(TorlafenMetaModelInfo.Contents.ReferenceData, "ReferenceDataObjects", "ReferenceDataObject");
            ReferenceDataObjectArray readReferenceDataObjects = taskResult.Result;
        }

        public void ReadAEMF_Templates()
        {
            var taskResult = _provider.RetrieveAsync<AEMF_EventTemplateArray>(TorlafenMetaModelInfo.Contents.AEMF_Templates, "EventTemplates", "EventTemplate");
            AEMF_EventTemplateArray readEvTemplates = taskResult.Result;

            if (readEvTemplates != null)
            {
                // Templates are added through AddObject rather than to a raw list, so any
                // bookkeeping the event manager does on insert still runs.
                _metaModel.EventManager.Clear();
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
            var taskResult = _provider.RetrieveAsync<DataWorkbenchDefArray>(TorlafenMetaModelInfo.Contents.DataWorkbenches, "DataWorkbenches", "DataWorkbench");
            DataWorkbenchDefArray readEvTemplates = taskResult.Result;

            if (readEvTemplates != null)
            {
                _metaModel.DataWorkbenchManager.Clear();
                Parallel.ForEach(readEvTemplates, dataWorkBench =>
                {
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
        public void WriteMetaModel(TorlafenMetaModelInfo metaModelInfo)
        {
            if (metaModelInfo.ContainsEnvOptions)
            {
                WriteEnvOptions(_modelSource.EnvOptions, "EnvOptions");
            }

            // Both culture flags map onto the single "APICultures" entry.
            if (metaModelInfo.ContainsMultiCultures || metaModelInfo.ContainsAPICultures)
            {
                WriteMultiCulures(_modelSource.MultiCultureManager, "APICultures");
            }

            if (metaModelInfo.ContainsClassModel)
            {
                WriteClasses(_modelSource.Classes, "Classes");
                WriteEnumerations(_modelSource.EnumManager.Enums, "Enumerations");
                WritePropertyGroups(_modelSource.ClassModelManager.PropertyGroups, "PropertyGroups");
            }

            if (metaModelInfo.ContainsPresentationModel)
            {
                WritePresentationModel<TorlafenAppDefArray>(_modelSource.ViewManager.Applications, "Applications");
                WritePresentationModel<TorlafenExplorerDefArray>(_modelSource.ViewManager.Explorers, "Explorers");
                WritePresentationModel<TorlafenWorkSpaceDefArray>(_modelSource.ViewManager.WorkSpaces, "Workspaces");
                WritePresentationModel<TorlafenViewDefArray>(_modelSource.ViewManager.Views, "Views");
                WritePresentationModel<TorlafenViewDefArray>(_modelSource.ViewManager.EditViews, "EditView");
                WritePresentationModel<TorlafenViewDefArray>(_modelSource.ViewManager.CustomEditors, "CustomEditors");
                WritePresentationModel<TorlafenClassSettingsArray>(_modelSource.ViewManager.ClassSettingsArray, "ClassSettings");
                WritePresentationModel<TorlafenPresentationDefArray>(_modelSource.ViewManager.Presentations, "Presentations");
                WritePresentationModel<TorlafenStateMonitorDefArray>(_modelSource.ViewManager.Monitors, "Monitors");
                WritePresentationModel<TorlafenXmlObjectArray>(_modelSource.ViewManager.XmlObjects, "XmlObjects");
                WritePresentationModel<TorlafenBFunctionArray>(_modelSource.ViewManager.BusinessFunctions, "BusinessFunctions");
                WritePresentationModel<TorlafenObjectViewDefArray>(_modelSource.ViewManager.ObjectViews, "ObjectViews");
                WritePresentationModel<TorlafenTextTemplateArray>(_modelSource.ViewManager.TextTemplates, "TextTemplates");
                WritePresentationModel<TorlafenIconGroupDefArray>(_modelSource.ViewManager.IconGroups, "IconGroups");
                WritePresentationModel<TorlafenWizardDefArray>(_modelSource.ViewManager.Wizards, "Wizards");
                WritePresentationModel<TorlafenViewSchemeArray>(_modelSource.ViewManager.ViewSchemes, "ViewSchemes");
                WritePresentationModel<TorlafenSolutionManagerDefArray>(_modelSource.ViewManager.SolutionManagers, "SolutionManagers");
                WritePresentationModel<TorlafenSelectorDefArray>(_modelSource.ViewManager.Selectors, "Selectors");
                WritePresentationModel<DecisionTreeDefArray>(_modelSource.ViewManager.DecisionTrees, "DecisionTrees");
                WritePresentationModel<VisualizationItemArray>(_modelSource.ViewManager.VisualizationItems, "VisualizationItems");
                WritePresentationModel<TorlafenGuiSchemeArray>(_modelSource.ViewManager.GuiSchemes, "GUISchemes");
                WritePresentationModel<TorlafenConditionDefArray>(_modelSource.ViewManager.Conditions, "Conditions");
                WritePresentationModel<TorlafenActionDefArray>(_modelSource.ViewManager.Actions, "Actions");
                WritePresentationModel<TorlafenWidgetArray>(_modelSource.ViewManager.Widgets, "Widgets");
                WritePresentationModel<CategorizedVisualItemArray>(_modelSource.ViewManager.CategorizedVisualItems, "CategorizedVisualItems");
            }

            if (metaModelInfo.ContainsDiagrams)
            {
                WriteDiagrams<TorlafenDiagramArray>(_modelSource.DiagramManager.CustomItems, "DiagramItemTemplates");
                WriteDiagrams<TorlafenDiagramDescriptionArray>(_modelSource.DiagramManager.DiagramDefs, "DiagramDefinitions");
            }

            if (metaModelInfo.ContainsIcons)
            {
                WriteIcons(_modelSource.IconManager.GetAllIcons(), "Icons");
            }

            if (metaModelInfo.ContainsReports)
            {
                WriteReports<TorlafenReportArray>(_modelSource.ReportManager.Reports, "Reports");
                WriteReports<TorlafenReportFolderArray>(_modelSource.ReportManager.ReportFolders, "ReportFolders");
            }

            if (metaModelInfo.ContainsPublications)
            {
                WritePublications(_modelSource.PublicationManager.Publications, "Publications");
            }

            if (metaModelInfo.ContainsWorkflows)
            {
                WriteWorkflows(_modelSource.WorkflowManager.DesignTimeTemplates, "WorkflowTemplates");
            }

            if (metaModelInfo.ContainsEventTemplates)
            {
                WriteAEMF_Templates(_modelSource.EventManager.EventTemplates, "EventTemplates");
            }

            if (metaModelInfo.ContainsDbExtensions)
            {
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
                WriteReferenceData(_metaModel.ReferenceDataManager.GetAllObjects(null), "ReferenceDataObjects");
            }

            if (metaModelInfo.ContainsVocabularies)
            {
                WriteVocabularies(_metaModel.Vocabularies, "Vocabularies");
                WriteVocUpdateHistoryInfo(_metaModel.VocHistory, "VocUpdateHistoryInfos");
                WriteDesignTemplateOriginals(_metaModel.DesignTemplateOriginals, "DesignTemplateOriginals");
            }

            if (metaModelInfo.ContainsDataWorkbenches)
            {
                WriteDataWorkbenches(_modelSource.DataWorkbenchManager.DataWorkbenches, "DataWorkbenches");
            }

        }

        /// <summary>
        /// Unlike the read-all info, this one leaves Type at its default value.
        /// </summary>
        public void WriteAllMetaModel()
        {
            TorlafenMetaModelInfo allMetaModelInfo = new TorlafenMetaModelInfo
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

            WriteMetaModel(allMetaModelInfo);
        }

        #endregion

        #region Remove Metamodel

        public void RemoveAllMetaModel()
        {
            TorlafenMetaModelInfo allMetaModelInfo = new TorlafenMetaModelInfo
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

            RemoveMetaModel(allMetaModelInfo);
        }

        /// <summary>
        /// This deletes each selected section's stored keys. Unlike reading and writing, ADIF
        /// schemes and reference data are removed here whatever state the in-memory containers are
        /// in.
        /// </summary>
        public void RemoveMetaModel(TorlafenMetaModelInfo metaModelInfo)
        {
            if (metaModelInfo.ContainsEnvOptions)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.EnvOptions, "EnvOptions");
            }

            if (metaModelInfo.ContainsMultiCultures || metaModelInfo.ContainsAPICultures)
            {
                // Cultures are removed under the MultiCultures content area, while they are read
                // and written under APICultures.
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.MultiCultures, "APICultures");
            }

            if (metaModelInfo.ContainsClassModel)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.ClassModel, "Classes");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.ClassModel, "Enumerations");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.ClassModel, "PropertyGroups");
            }

            if (metaModelInfo.ContainsPresentationModel)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Applications");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Explorers");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Workspaces");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Views");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "EditView");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "CustomEditors");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "ClassSettings");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Presentations");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Monitors");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "XmlObjects");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "BusinessFunctions");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "ObjectViews");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "TextTemplates");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "IconGroups");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Wizards");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "ViewSchemes");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "SolutionManagers");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Selectors");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "DecisionTrees");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "VisualizationItems");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "GUISchemes");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Widgets");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Conditions");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "Actions");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.PresentationModel, "CategorizedVisualItems");
            }

            if (metaModelInfo.ContainsDiagrams)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Diagrams, "DiagramItemTemplates");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Diagrams, "DiagramDefinitions");
            }

            if (metaModelInfo.ContainsIcons)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Icons, "Icons");
            }

            if (metaModelInfo.ContainsReports)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Reports, "Reports");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Reports, "ReportFolders");
            }

            if (metaModelInfo.ContainsPublications)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Publications, "Publications");
            }

            if (metaModelInfo.ContainsWorkflows)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Workflows, "WorkflowTemplates");
            }

            if (metaModelInfo.ContainsEventTemplates)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.AEMF_Templates, "EventTemplates");
            }

            if (metaModelInfo.ContainsDbExtensions)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.DbExtensions, "DbViews");
            }

            if (metaModelInfo.ContainsADIFSchemes)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.ADIFSchemes, "ADIFSchemes");
            }

            if (metaModelInfo.ContainsReferenceData)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.ReferenceData, "ReferenceDataObjects");
            }

            if (metaModelInfo.ContainsVocabularies)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Vocabularies, "Vocabularies");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Vocabularies, "VocUpdateHistoryInfos");
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.Vocabularies, "DesignTemplateOriginals");
            }

            if (metaModelInfo.ContainsDataWorkbenches)
            {
                _provider.DeleteAsync(TorlafenMetaModelInfo.Contents.DataWorkbenches, "DataWorkbenches");
            }
        }

        #endregion

        #region Write

        /// <summary>
        /// Every writer passes the value and key straight to CreateAsync under a fixed content
        /// area. The returned task is not kept here, so completion and any failure are left to the
        /// provider.
        /// </summary>
        public void WriteEnvOptions(TorlafenEnvOptions envOptions, string key)
        {
            _provider.CreateAsync<TorlafenEnvOptions>(
                TorlafenMetaModelInfo.Contents.EnvOptions,
                envOptions,
                key);
        }

        public void WriteClasses(TorlafenClassArray classes, string key)
        {
            _provider.CreateAsync<TorlafenClassArray>(
                TorlafenMetaModelInfo.Contents.ClassModel,
                classes,
                key);
        }

        public void WriteEnumerations(TorlafenEnumArray enumArray, string key)
        {

            _provider.CreateAsync<TorlafenEnumArray>(
                TorlafenMetaModelInfo.Contents.ClassModel,
                enumArray,
                key);
        }

        public void WritePropertyGroups(TorlafenPropertyGroupArray propertyGroups, string key)
        {

            _provider.CreateAsync<TorlafenPropertyGroupArray>(
                TorlafenMetaModelInfo.Contents.ClassModel,
                propertyGroups,
                key);
        }

        /// <summary>
        /// Cultures are written under the APICultures area, which matches the area the reader uses.
        /// </summary>
        public void WriteMultiCulures(TorlafenMultiCultureManager multiCultures, string key)
        {

            _provider.CreateAsync<TorlafenMultiCultureManager>(
                TorlafenMetaModelInfo.Contents.APICultures,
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
                TorlafenMetaModelInfo.Contents.PresentationModel,
                value,
                key);
        }

        public void WriteIcons(TorlafenIconArray icons, string key)
        {
            _provider.CreateAsync<TorlafenIconArray>(
                TorlafenMetaModelInfo.Contents.Icons,
                icons,
                key);
        }

        public void WriteDiagrams<T>(T value, string key)
        {
            _provider.CreateAsync<T>(
                TorlafenMetaModelInfo.Contents.Diagrams,
                value,
                key);
        }

        public void WritePublications(TorlafenPublicationDefArray publications, string key)
        {

            _provider.CreateAsync<TorlafenPublicationDefArray>(
                TorlafenMetaModelInfo.Contents.Publications,
                publications,
                key);
        }

        public void WriteReports<T>(T value, string key)
        {
            _provider.CreateAsync<T>(
                TorlafenMetaModelInfo.Contents.Reports,
                value,
                key);
        }

        public void WriteWorkflows(TorlafenWorkflowTemplateArray workflows, string key)
        {

            _provider.CreateAsync<TorlafenWorkflowTemplateArray>(
                TorlafenMetaModelInfo.Contents.Workflows,
                workflows,
                key);
        }

        public void WriteAdifScheme(ADIF_SchemeArray schemeArray, string key)
        {
            _provider.CreateAsync<ADIF_SchemeArray>(
                TorlafenMetaModelInfo.Contents.ADIFSchemes,
                schemeArray,
                key);
        }

        public void WriteDbExtensions(TorlafenDbViewArray dbExts, string key)
        {
            _provider.CreateAsync<TorlafenDbViewArray>(
                TorlafenMetaModelInfo.Contents.DbExtensions,
                dbExts,
                key);
        }

        public void WriteVocabularies(TorlafenVocabularyArray vocabularies, string key)
        {
            _provider.CreateAsync<TorlafenVocabularyArray>(
                TorlafenMetaModelInfo.Contents.Vocabularies,
                vocabularies,
                key);
        }

        public void WriteVocUpdateHistoryInfo(TorlafenVocUpdateHistoryInfoArray infos, string key)
        {
            _provider.CreateAsync<TorlafenVocUpdateHistoryInfoArray>(
                TorlafenMetaModelInfo.Contents.Vocabularies,
                infos,
                key);
        }

        public void WriteDesignTemplateOriginals(TorlafenDesignTemplateOriginals designTemplates, string key)
        {
            _provider.CreateAsync<TorlafenDesignTemplateOriginals>(
                TorlafenMetaModelInfo.Contents.Vocabularies,
                designTemplates,
                key);
        }
        public void WriteReferenceData(ReferenceDataObjectArray referenceData, string key)
        {
            _provider.CreateAsync<ReferenceDataObjectArray>(
                TorlafenMetaModelInfo.Contents.ReferenceData,
                referenceData,
                key);
        }

        public void WriteAEMF_Templates(AEMF_EventTemplateArray aemf_templates, string key)
        {
            _provider.CreateAsync<AEMF_EventTemplateArray>(
                TorlafenMetaModelInfo.Contents.AEMF_Templates,
                aemf_templates,
                key);
        }
        public void WriteDataWorkbenches(DataWorkbenchDefArray dataWorkbenches, string key)
        {
            _provider.CreateAsync<DataWorkbenchDefArray>(
                TorlafenMetaModelInfo.Contents.DataWorkbenches,
                dataWorkbenches,
                key);
        }

        #endregion
    }
}
