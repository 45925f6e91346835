/*
 * Tracks which design objects a user has edited in Expand and passes each edit to the sub-manager
 * that owns that kind of object. It then writes all pending changes to the database in one fixed
 * pass. The report, publication, assistant, ADIF, workflow and class-model managers are created
 * lazily, and each one loads from the database on first use. SetChanges marks objects as dirty,
 * SaveChanges flushes every manager and resets the dirty state, and ReadFromDatabase forces the
 * lazy managers to load up front. Search options, clipboard text, per-project settings and prompt
 * flags are plain session state kept alongside.
 */
using QuanoLix;
using AlfaCore.ADIF;
using AlfaCore.ClassModelDefs;
using AlfaCore.DataWorkbench;
using AlfaCore.Events;
using AlfaCore.ModelSource;
using System;
using System.Collections;
using System.Collections.Generic;

namespace AlfaCore.Design
{
    /// <summary>
    /// Briritor Expand Manager manages all expand model entities that can be modified
    ///          in Expand. This includes Briritor::ClassModelDefs::PresentationEvent (presentation),
    ///          Briritor::ClassModelDefs::AxIO (input/output interface status), and also
    ///          other kinds of objects, e.g. design information about templates and outputs.
    /// </summary>
    public partial class ExpandManager
    {
        /// <summary>
        /// Exposed only through MetaModelTags, which has no setter, so callers change the contents
        /// of this array rather than replacing it.
        /// </summary>
        private QuanoLix.AlfaStrArray mmTags = new();

        private readonly AlfaModelSource ms;
        private DeveloperMode devMode;
        /// <summary>
        /// Stays at DateTime.MinValue until Changed is first set to false.
        /// </summary>
        private System.DateTime lastSavedTime = System.DateTime.MinValue;

        // metamodel design
        private readonly System.Lazy<AlfaClassModelDesignManager> _classManagerLazy;
        public AlfaClassModelDesignManager ClassModelManager => _classManagerLazy.Value;
        AlfaMasterDBModelSource _masterDB;

        // reporting design
        private readonly System.Lazy<IReportDesignManager> _reportManagerLazy;
        public IReportDesignManager ReportManager => _reportManagerLazy.Value;

        // publication design
        private readonly System.Lazy<IPublicationDesignManager> _publtManagerLazy;
        public IPublicationDesignManager PublicationManager => _publtManagerLazy.Value;

        // assistant design
        private readonly System.Lazy<AlfaCore.AlfaAssistantManager> _assistantManagerLazy;
        public AlfaCore.AlfaAssistantManager AssistantManager => _assistantManagerLazy.Value;

        // adif design
        private readonly System.Lazy<IADIFDesignManager> _adifManagerLazy;
        public IADIFDesignManager ADIFManager => _adifManagerLazy.Value;
        public string Tag { get; set; } = "";
        /// <summary>
        /// Current providers for other layers
        /// </summary>
        public QuanoLix.AlfaStrArray CurrentWorkspaces { get; set; } = new();

        private bool bChanged;
        private bool bMMSaveWithoutPrompt;
        private bool bMMRescanWithoutPrompt;
        private bool bMMRenameWithoutPrompt;
        private bool searchMatchCase;
        private bool searchWordOnly;

        private string clipboard;

        private readonly System.Lazy<AlfaWorkflowManager> _workflowManagerLazy;

        public AlfaWorkflowManager WorkflowManager => _workflowManagerLazy.Value;

        public bool TestMode { get; set; }

        public AlfaExtensions Extension { get; set; }

        private string searchPattern = "";
        System.Collections.Hashtable settingsHash = new();
        private string testWebBaseUrl = "";

        /// <summary>
        /// Each manager is wrapped in a Lazy, so its database read runs on first property access,
        /// not here. The default Lazy mode is thread-safe, so each factory runs at most once. An
        /// exception thrown by a factory is cached and rethrown on every later access.
        /// </summary>
        public ExpandManager(AlfaModelSource aMS)
        {
            ms = aMS;
            _classManagerLazy = new System.Lazy<AlfaClassModelDesignManager>(() => initClassManager(ms));
            _reportManagerLazy = new System.Lazy<IReportDesignManager>(() => initReportManager(ms));
            _publtManagerLazy = new System.Lazy<IPublicationDesignManager>(() => initPublicationManager(ms));
            _assistantManagerLazy = new System.Lazy<AlfaCore.AlfaAssistantManager>(() => initAssistantManager(ms));
            _adifManagerLazy = new System.Lazy<IADIFDesignManager>(() => initAdifManager(ms));
            _workflowManagerLazy = new System.Lazy<AlfaWorkflowManager>(() => initWorkflowManager(ms));
        }

        private AlfaClassModelDesignManager initClassManager(AlfaModelSource ms)
        {
            return new AlfaClassModelDesignManager { ModelSource = ms };
        }

        private IReportDesignManager initReportManager(AlfaModelSource ms)
        {
            // Loads both design-time and runtime report data into the instance held by the model
            // source.
            AlfaReportManager reportManager = ms.ReportManager;
            ((IReportDesignManager)reportManager).ReadFromDatabase();
            ((IReportRuntimeManager)reportManager).ReadFromDatabaseForRuntime();
            return reportManager;
        }

        private IPublicationDesignManager initPublicationManager(AlfaModelSource ms)
        {
            // Uses the model source's publication manager when it has one, otherwise builds a new
            // one for this model source.
            AlfaPublicationManager publicationManager = ms.PublicationManager ?? new AlfaPublicationManager(ms);
            ((IPublicationDesignManager)publicationManager).ReadFromDatabase();
            return publicationManager;
        }

        private AlfaCore.AlfaAssistantManager initAssistantManager(AlfaModelSource ms)
        {
            var assistantManager = new AlfaCore.AlfaAssistantManager(ms);
            assistantManager.ReadFromDatabase();
            return assistantManager;
        }

        private IADIFDesignManager initAdifManager(AlfaModelSource ms)
        {
            // A new scheme manager is created on each factory call, and the Lazy makes that a
            // single call.
            ADIF_SchemeManager schemeManager = new ADIF_SchemeManager(ms);
            ((IADIFDesignManager)schemeManager).ReadFromDatabase();
            return schemeManager;
        }

        private AlfaWorkflowManager initWorkflowManager(AlfaModelSource ms)
        {
            // Wraps the model source's workflow manager instead of creating one, and loads its
            // data before it is first handed out.
            AlfaWorkflowManager workflowManager = ms.WorkflowManager;
            workflowManager.ReadFromDatabase();
            return workflowManager;
        }

        public IDesignRepoManager RepositoryManager { get; set; }

        public string TestWebBaseUrl { get => testWebBaseUrl; set => testWebBaseUrl = value; }
        public string Clipboard
        {
            get
            {
                return clipboard;
            }
            set
            {
                clipboard = value;
            }
        }

        public string SearchPattern
        {
            get
            {
                return searchPattern;
            }
            set
            {
                searchPattern = value;
            }
        }

        public bool SearchMatchCase
        {
            get
            {
                return searchMatchCase;
            }
            set
            {
                searchMatchCase = value;
            }
        }

        public bool SearchWordOnly
        {
            get
            {
                return searchWordOnly;
            }
            set
            {
                searchWordOnly = value;
            }
        }

        public DeveloperMode Mode
        {
            get
            {
                return devMode;
            }
            set
            {
                devMode = value;
            }
        }
        public System.DateTime LastSavedTime
        {
            get
            {
                return lastSavedTime;
            }
            set
            {
                lastSavedTime = value;
            }
        }

        /// <summary>
        /// Meta Model selection tags (modules) - in XML: TD_MM_SELECTION_TAG
        /// </summary>
        public QuanoLix.AlfaStrArray MetaModelTags
        {
            get
            {
                return mmTags;
            }
        }

        public bool MMSaveWithoutPrompt
        {
            get
            {
                return bMMSaveWithoutPrompt;
            }
            set
            {
                bMMSaveWithoutPrompt = value;
            }
        }

        public bool MMRescanWithoutPrompt
        {
            get
            {
                return bMMRescanWithoutPrompt;
            }
            set
            {
                bMMRescanWithoutPrompt = value;
            }
        }

        public bool MMRenameWithoutPrompt
        {
            get
            {
                return bMMRenameWithoutPrompt;
            }
            set
            {
                bMMRenameWithoutPrompt = value;
            }
        }

        public bool IsDeveloper => devMode == DeveloperMode.Developer;

        /// <summary>
        /// return true if the developer mode is Expand.
        /// </summary>
        public bool IsExpand => devMode == DeveloperMode.Expand;

        public bool Changed
        {
            get
            {
                return bChanged;
            }
            set
            {
                bChanged = value;
                // Setting false means the state was just saved, so the current time is recorded.
                // Setting true leaves LastSavedTime unchanged.
                if (value == false) lastSavedTime = System.DateTime.Now;
            }
        }

        public bool MMChanged
        {
            get
            {
                // Reading this property creates the class-model manager if it does not exist yet.
                return ClassModelManager.IsChanged;
            }
        }

        /// <summary>
        /// Marks the manager as changed and records anObj once, then notifies the owning
        /// sub-manager chosen by the object's runtime type. Any object sets bChanged, even a type
        /// that matches no branch below.
        /// </summary>
        public void SetChanges(object anObj)
        {
            bChanged = true;
            if (!changedObjects.Contains(anObj))
                changedObjects.Add(anObj);

            // Class-model objects raise the class manager's overall Changed flag. Classes also set
            // a per-class flag, and enums set EnumChanged.
            if (anObj is AlfaClass)
            {
                ClassModelManager.Changed = true;
                ClassModelManager.SetClassChanged((AlfaClass)anObj);
            }
            else if (anObj is AlfaEnum)
            {
                ClassModelManager.Changed = true;
                ClassModelManager.EnumChanged = true;
            }
            else if (anObj is AlfaMMCulture)
            {
                ClassModelManager.Changed = true;
            }
            else if (anObj is AlfaDbView)
            {
                ClassModelManager.Changed = true;
            }
            else if (anObj is AlfaWorkflowTemplate)
            {
                ms.WorkflowManager.ChangeObject(anObj as AlfaWorkflowTemplate);
            }

            // A view definition is not saved on its own; its owner is flagged instead, and the
            // method returns. For example, a view owned by a report calls
            // ReportManager.ChangeObject(report). A view whose owner matches none of these types
            // falls through to the checks below.
            if (anObj is QuanoLix.AlfaViewDef)
            {
                QuanoLix.AlfaViewDef vd = (QuanoLix.AlfaViewDef)anObj;
                if (vd.OwnerTag is QuanoLix.AlfaSelectorDef)
                {
                    ms.ViewManager.ChangeObject((QuanoLix.AlfaSelectorDef)vd.OwnerTag);
                    return;
                }
                else if (vd.OwnerTag is QuanoLix.AlfaObjectCockpitDef)
                {
                    QuanoLix.AlfaObjectCockpitDef owner = (QuanoLix.AlfaObjectCockpitDef)vd.OwnerTag;
                    // Before flagging, the cockpit updates its own technical info, and then the
                    // cockpit's owner is passed to the view manager.
                    owner.ChangeTechInfo();
                    // A cockpit definition is flagged via its own owner, which is cast to
                    // TorlafenObjectViewDef.
                    ms.ViewManager.ChangeObject((QuanoLix.AlfaObjectViewDef)owner.OwnerTag);
                    return;
                }
                else if (vd.OwnerTag is AlfaReport )
                {
                    var rep = vd.OwnerTag as AlfaReport;
                    ReportManager.ChangeObject(rep);
                    return;
                }
                else if (vd.OwnerTag is AlfaCore.GPStartView)
                {
                    var project = (vd.OwnerTag as AlfaCore.GPStartView).Project;
                    project.Changed = true;
                    return;
                }
            }

            // Second dispatch on the object's own type. It runs for every object that did not
            // return above, including those already handled by the class-model branch.
            if (anObj is AlfaReportBase)
            {
                ReportManager.ChangeObject(anObj);
            }
            else if (anObj is AlfaPublicationDef)
            {
                ((AlfaPublicationManager)PublicationManager).ChangeObject(anObj);
            }
            else if (anObj is QuanoLix.AlfaDiagram)
            {
                ms.DiagramManager.ChangeObject(anObj);
            }
            else if (anObj is QuanoLix.AlfaDiagramGroup)
            {
                ms.DiagramManager.ChangeObject(anObj);
            }
            else if (anObj is QuanoLix.AlfaDiagramDescription)
            {
                ms.DiagramManager.ChangeObject(anObj);
            }
            else if (anObj is DataWorkbenchDef)
            {
                ms.DataWorkbenchManager.ChangeObject((DataWorkbenchDef)anObj);
            }
            else if (anObj is DataWorkbenchReportGroupDef)
            {
                ms.DataWorkbenchManager.ChangeObject((DataWorkbenchReportGroupDef)anObj);
            }
            else if (anObj is QuanoLix.AlfaObjectDef)
            {
                ms.ViewManager.ChangeObject((QuanoLix.AlfaObjectDef)anObj);
            }
        }

        /// <summary>
        /// save currently active changes into database.
        /// </summary>
        /// <param name="warnings">A list of warnings. Will be filled during the Save operations.</param>
        public void SaveChanges(QuanoLix.AlfaStrArray warnings = null)
        {
            // With no list passed in, warnings go into a local array and the caller never sees
            // them.
            if (warnings == null)
                warnings = new QuanoLix.AlfaStrArray();

            // save into database
            if (MMChanged)
                SaveMetaModel(warnings);

            // Each lazy Manager property used here creates its manager on first access. That
            // manager then reads from the database just before it saves.
            ADIFManager.SaveIntoDatabase();

            ReportManager.SaveIntoDatabase(true);
            ms.ViewManager.SaveIntoDatabase();

            PublicationManager.SaveIntoDatabase(false);

            ms.DiagramManager.SaveIntoDatabase();

            // Goes straight to the model source's workflow manager rather than through the
            // WorkflowManager property.
            ms.WorkflowManager.SaveIntoDatabase(true);

            ms.GPManager.SaveIntoDatabase();

            ms.EventManager.SaveIntoDatabase();
            ms.ResourceBundleManager.SaveIntoDatabase();
            ms.DataWorkbenchManager.SaveIntoDatabase();

            ms.EnvOptions.SaveIntoDatabase(ms);

            ms.SourceManager.defMultipleConfigManager.SaveIntoDatabase();

            ms.UserManager.SaveIntoDatabase();

            // Writes the field instead of the Changed property, so LastSavedTime is not updated by
            // a save.
            bChanged = false;
            changedObjects.Clear();
        }
        
        /// <summary>
        /// Save changes in Meta Model
        /// </summary>
        public void SaveMetaModel(QuanoLix.AlfaStrArray warnings)
        {
            // Does nothing when the class model is unchanged. SaveChanges checks the same
            // condition before calling.
            if (!ClassModelManager.IsChanged)
                return;

            // Validation runs before anything is written.
            ClassModelManager.CheckBeforeSave();

            QuanoLix.AlfaStrArray newWarnings = ClassModelManager.SaveIntoDatabase();
            // Warnings from the class-model save are added to the caller's list only when there
            // are any.
            if (newWarnings.Count > 0)
                warnings.Add(newWarnings);

            // Database extensions are saved only on this path, after the class model has been
            // saved.
            ms.DbExtensionManager.SaveIntoDatabase();
        }

        #region Expand GP handling

        /// <summary>
       /// Get, remove, or set settings for a project
       /// </summary>
        public void SetSettings(string aKey, object aSettings)
        {
            // Hashtable indexer assignment adds a new key or overwrites an existing one. A null
            // key throws ArgumentNullException.
            settingsHash[aKey] = aSettings;
        }
        public object GetSettings(string aKey)
        {
            // Returns null when the key was never set or has been cleared.
            return settingsHash[aKey];
        }
        public void ClearSettings(string aKey)
        {
            // Removing a key that is not present does nothing.
            settingsHash.Remove(aKey);
        }
        #endregion


        internal void Clear()
        {
            // Calls the model source's report manager directly, so the lazy ReportManager is not
            // created by Clear.
            ms.ReportManager.Clear();
        }

        internal void ReadFromDatabase()
        {
            // Reading a count through each lazy property forces that manager to be created, which
            // runs its database read. The value itself is discarded.
            _ = ReportManager.Reports.Count;
            _ = PublicationManager.Publications.Count;
            _ = WorkflowManager.DesignTimeTemplates.Count;
            _ = ADIFManager.Schemes.Count;
            // These managers belong to the model source and are loaded directly, not lazily.
            ms.EventManager.ReadFromDatabase();
            ms.UserManager.ReadFromDatabase();
            ms.ResourceBundleManager.ReadFromDatabase();
            ms.GlobalFilterManager_design.ReadFromDatabase();
            ms.DataWorkbenchManager.ReadFromDatabase();
        }

        /// <summary>
        /// The checks run in order and each can deny access. Developer mode grants everything at
        /// once. Otherwise the platform configuration, then the user's permissions (skipped when
        /// bCheckUserPermissions is false), and then the license must all allow the module.
        /// </summary>
        public bool HasExpandModule(ExpandModule.Types aModule, bool bCheckUserPermissions = true)
        {
            if (devMode == DeveloperMode.Developer)
                return true;

            if (!ms.Solution.PlatformConfiguration.HasExpandModule(aModule))
                return false;

            if (bCheckUserPermissions && !ms.User.UserPermissions.HasExpandAccess(aModule))
                return false;

            if (!ms.LicenseManager.HasExpandModule(aModule))
                return false;

            return true;
        }
        /// <summary>
        /// Builds one entry per ExpandModule.Types value, pairing the value with its caption. The
        /// ms argument is not read.
        /// </summary>
        public static List<QuanoLix.NamedTObject<ExpandModule.Types>> GetModulesForUserPermissions(AlfaModelSource ms)
        {
            List<QuanoLix.NamedTObject<ExpandModule.Types>> list = new List<QuanoLix.NamedTObject<ExpandModule.Types>>();

            foreach (ExpandModule.Types aType in Enum.GetValues(typeof(ExpandModule.Types)) )
            {
                QuanoLix.NamedTObject<ExpandModule.Types> t = new QuanoLix.NamedTObject<ExpandModule.Types>();
                t.Object = aType;
                t.Name = ExpandModule.GetCaption(aType);
                list.Add(t);
            }

            // The order comes from the comparison that NamedTObject defines.
            list.Sort();
            return list;
        }   
    }
}
