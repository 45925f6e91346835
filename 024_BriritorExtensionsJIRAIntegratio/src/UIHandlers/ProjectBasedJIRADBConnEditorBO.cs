using static Briritor.Extensions.JIRAIntegration.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Managers;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using ITPlanSolution;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    /// <summary>
    /// It provides all the supporting logic required for the JIRADBConnGeneratorDlgBox view.
    /// </summary>
    public class ProjectBasedJIRADBConnEditorBO
    {
        private const string JIRAIntegrationConfig = "JIRAIntegrationConfig";

        private IAlfaContext _cntx;
        private AlfaClass _projectClass;
        private AlfaClass _emptyClass;
        private ProjectManager _projectMgr;
        private JIRAIntegrationConfig _config;
        private IntegrationPatternInfo _selectedIntegrationPatternInfo = new IntegrationPatternInfo();
        private Dictionary<string, IntegrationPatternInfo> _integrationPatternInfos =
            new Dictionary<string, IntegrationPatternInfo>();


        /// <summary>
        /// The main constructor of this class, in which we setup everything needed for JIRADBConnEditorBO.
        /// </summary>
        /// <param name="cntx">The current BriritorContext.</param>
        public ProjectBasedJIRADBConnEditorBO(IAlfaContext cntx)
        {
            _cntx = cntx;
            ExportManager mgr = new ExportManager(_cntx);
            _config = mgr.GetConfig();
            _projectClass = _cntx.FindClassByName("Project");
            _emptyClass = new AlfaClass();
            _projectMgr = new ProjectManager(cntx);
            _projectMgr.Init();

            InitializeIntegrationPatternInfos();
        }

        /// <summary>
        /// Registers one entry for every on/off combination of the three levels. Levels that are
        /// switched on use the "Project" class and switched-off levels use the empty class. The
        /// last two arguments are the minimum stereotype depths for level 1 and level 2. They count
        /// how many switched-on levels start at that level, for example 3 and 2 when all levels are
        /// on, and 1 and 0 when only level 1 is on.
        /// </summary>
        private void InitializeIntegrationPatternInfos()
        {
            // EmptyClass -> EmptyClass -> EmptyClass
            // Nothing (Only Projects)
            AddProjectBasedIntegrationInfo(_emptyClass, _emptyClass, _emptyClass, 0, 0);
            // Project -> Project -> Project
            // Everything (Projects and Versions and Project Components)
            AddProjectBasedIntegrationInfo(_projectClass, _projectClass, _projectClass, 3, 2);
            // Project -> Project -> EmptyClass
            // Projects and Versions
            AddProjectBasedIntegrationInfo(_projectClass, _projectClass, _emptyClass, 2, 1);
            // Project -> EmptyClass -> Project
            // Projects and Project Components
            AddProjectBasedIntegrationInfo(_projectClass, _emptyClass, _projectClass, 2, 1);
            // EmptyClass -> Project -> Project
            // Versions and Project Components
            AddProjectBasedIntegrationInfo(_emptyClass, _projectClass, _projectClass, 2, 1);

            // Project -> EmptyClass -> EmptyClass
            // Projects
            AddProjectBasedIntegrationInfo(_projectClass, _emptyClass, _emptyClass, 1, 0);
            // EmptyClass -> Project -> EmptyClass
            // Versions
            AddProjectBasedIntegrationInfo(_emptyClass, _projectClass, _emptyClass, 1, 0);
            // EmptyClass -> EmptyClass -> Project
            // Project Components
            AddProjectBasedIntegrationInfo(_emptyClass, _emptyClass, _projectClass, 1, 0);
        }

        private void AddProjectBasedIntegrationInfo(AlfaClass l1Class, AlfaClass l2Class, AlfaClass l3Class, int l1ProjectStereotypeMinDepth,
            int l2ProjectStereotypeMinDepth)
        {
            IntegrationPatternInfo integrationPatternInfo = new IntegrationPatternInfo(_cntx, _config);
            integrationPatternInfo.CreateProjectBasedIntegrationInfo(l1Class, l2Class, l3Class, l1ProjectStereotypeMinDepth, l2ProjectStereotypeMinDepth);
            string key = GetIntegrationPatternInfoKey(l1Class, l2Class, l3Class);

            // Dictionary.Add throws on a duplicate key, so each level combination may be
            // registered only once.
            _integrationPatternInfos.Add(key, integrationPatternInfo);
        }

        private string GetIntegrationPatternInfoKey(AlfaClass l1Class, AlfaClass l2Class, AlfaClass l3Class)
        {
            // Builds the lookup key by concatenating the three class names, with "X" for a null or
            // nameless class. With a nameless empty class and a class named "Project", Project ->
            // Empty -> Project gives "ProjectXProject". The key has no separator, so the names
            // themselves must keep distinct combinations apart.
            return (l1Class == null || string.IsNullOrEmpty(l1Class.Name) ? "X" : l1Class.Name)
                 + (l2Class == null || string.IsNullOrEmpty(l2Class.Name) ? "X" : l2Class.Name)
                 + (l3Class == null || string.IsNullOrEmpty(l3Class.Name) ? "X" : l3Class.Name);
        }

        /// <summary>
        /// It gets all the available JIRA Data Connection names.
        /// </summary>
        /// <returns>All the possible JIRA Data Connection names.</returns>
        public AlfaStrArray GetDataConnectionNames()
        {
            return new AlfaStrArray(_config.GetDataConnectionNames().ToArray());
        }

        /// <summary>
        /// It gets all the available project filter names.
        /// </summary>
        /// <returns>All the possible project filter names.</returns>
        public AlfaStrArray GetProjectFilterNames()
        {
            return new AlfaStrArray(_config.ExportSettings.ProjectFilters.Select(x => x.Name).ToArray());
        }
        
        /// <summary>
        /// It gets the description of the selected project filter.
        /// </summary>
        /// <param name="projectFilterName">The name of the project filter</param>
        /// <returns>The description of the selected project filter.</returns>
        public string GetProjectFilteDescription(string projectFilterName)
        {
            // SingleOrDefault throws if two filters share the name. It returns null when the name
            // is not found.
            return _config.ExportSettings.ProjectFilters.SingleOrDefault(x => x.Name.Equals(projectFilterName))?.Description;
        }

        /// <summary>
        /// It gets all the available JIRA integration types.
        /// </summary>
        /// <returns>All the possible JIRA integration types.</returns>
        public IDictionary<string, string> GetIntegrationTypes()
        {
            return new Dictionary<string, string>
            {
                { JIRAIntegrationType.All.ToString(), ExtensionsTr.Tr(JIRAIntegrationTypes.All) },
                { JIRAIntegrationType.ProjectsAndVersions.ToString(), ExtensionsTr.Tr(JIRAIntegrationTypes.ProjectsAndVersions) },
                { JIRAIntegrationType.ProjectsAndComponents.ToString(), ExtensionsTr.Tr(JIRAIntegrationTypes.ProjectsAndComponents) },
                { JIRAIntegrationType.Projects.ToString(), ExtensionsTr.Tr(JIRAIntegrationTypes.Projects) },
                { JIRAIntegrationType.Versions.ToString(), ExtensionsTr.Tr(JIRAIntegrationTypes.Versions) },
                { JIRAIntegrationType.VersionsAndComponents.ToString(), ExtensionsTr.Tr(JIRAIntegrationTypes.VersionsAndComponents) },
                { JIRAIntegrationType.Components.ToString(), ExtensionsTr.Tr(JIRAIntegrationTypes.Components) },
            };
        }

        /// <summary>
        /// It gets the selected integration type based on the selected stereotypes.
        /// </summary>
        /// <param name="l1ClassName">The name of the JIRA integrated class of level 1.</param>
        /// <param name="l2ClassName">The name of the JIRA integrated class of level 2.</param>
        /// <param name="l3ClassName">The name of the JIRA integrated class of level 3.</param>
        /// <returns>The selected integration type.</returns>
        public JIRAIntegrationType GetSelectedIntegrationType(string l1ClassName, string l2ClassName, string l3ClassName)
        {
            // Maps which levels have a class name to the integration type. Level 1 means projects,
            // level 2 means versions and level 3 means components. All three empty gives None.
            if (string.IsNullOrEmpty(l1ClassName))
            {
                if (string.IsNullOrEmpty(l2ClassName))
                {
                    return string.IsNullOrEmpty(l3ClassName) ? JIRAIntegrationType.None : JIRAIntegrationType.Components;
                }

                return string.IsNullOrEmpty(l3ClassName) ? JIRAIntegrationType.Versions : JIRAIntegrationType.VersionsAndComponents;
            }

            if (string.IsNullOrEmpty(l2ClassName))
            {
                return string.IsNullOrEmpty(l3ClassName) ? JIRAIntegrationType.Projects : JIRAIntegrationType.ProjectsAndComponents;
            }

            return string.IsNullOrEmpty(l3ClassName) ? JIRAIntegrationType.ProjectsAndVersions : JIRAIntegrationType.All;
        }
        
        public AlfaStrArray GetIntegrationPatterns(string integrationType)
        {
            AlfaStrArray integrationPatterns = new AlfaStrArray();
            // An unknown type string yields an empty list. A type that parses but has no case,
            // such as None, also yields an empty list.
            if (!Enum.TryParse(integrationType, out JIRAIntegrationType jiraIntegrationType))
            {
                return new AlfaStrArray();
            }
            switch (jiraIntegrationType)
            {
                case JIRAIntegrationType.All:
                    // Project -> Project -> Project
                    AddIntegrationPatternStringToList(_projectClass, _projectClass, _projectClass, integrationPatterns);
                    break;
                case JIRAIntegrationType.ProjectsAndVersions:
                    // Project -> Project -> EmptyClass
                    AddIntegrationPatternStringToList(_projectClass, _projectClass, _emptyClass, integrationPatterns);
                    break;
                case JIRAIntegrationType.ProjectsAndComponents:
                    // Project -> EmptyClass -> Project
                    AddIntegrationPatternStringToList(_projectClass, _emptyClass, _projectClass, integrationPatterns);
                    break;
                case JIRAIntegrationType.Projects:
                    // Project -> EmptyClass -> EmptyClass
                    AddIntegrationPatternStringToList(_projectClass, _emptyClass, _emptyClass, integrationPatterns);
                    break;
                case JIRAIntegrationType.Versions:
                    // EmptyClass -> Project -> EmptyClass 
                    AddIntegrationPatternStringToList(_emptyClass, _projectClass, _emptyClass, integrationPatterns);
                    break;
                case JIRAIntegrationType.Components:
                    // EmptyClass -> EmptyClass -> Project
                    AddIntegrationPatternStringToList(_emptyClass, _emptyClass, _projectClass, integrationPatterns);
                    break;
                case JIRAIntegrationType.VersionsAndComponents:
                    // EmptyClass -> Project -> Project
                    AddIntegrationPatternStringToList(_emptyClass, _projectClass, _projectClass, integrationPatterns);
                    break;
            }

            return integrationPatterns;
        }

        private void AddIntegrationPatternStringToList(AlfaClass l1Class, AlfaClass l2Class, AlfaClass l3Class, AlfaStrArray array)
        {
            string integrationPatternInfoPatternString = GetIntegrationPatternInfoPatternString(l1Class, l2Class, l3Class);
            array.Add(integrationPatternInfoPatternString);
        }

        public string GetIntegrationPatternInfoPatternString(AlfaClass l1Class, AlfaClass l2Class, AlfaClass l3Class)
        {
            string key = GetIntegrationPatternInfoKey(l1Class, l2Class, l3Class);
            // The indexer throws KeyNotFoundException when the combination was never registered in
            // InitializeIntegrationPatternInfos, so both lists must be kept in step.
            return _integrationPatternInfos[key].PattenString;
        }

        public IntegrationPatternInfo GetIntegrationPatternInfo(string integrationPattern)
        {
            // Single throws when no pattern string matches or when two registered patterns share
            // the same string. On success the result also becomes the current selection used by
            // the level and stereotype methods below.
            _selectedIntegrationPatternInfo = _integrationPatternInfos.Values.Single(x => x.PattenString.Equals(integrationPattern));
            return _selectedIntegrationPatternInfo;
        }

        /// <summary>
        /// It gets the stereotype names of the L1 integrated class.
        /// </summary>
        public List<ProjectStereotype> GetL1ClassStereotypes()
        {
            // If level 1 is switched off for the selected pattern, there are no level-1
            // stereotypes to offer.
            if (string.IsNullOrEmpty(_selectedIntegrationPatternInfo.Level1Class.Name))
            {
                return new List<ProjectStereotype>();
            }
            // When the event strategy is exportPartial (selected ProjectInstance),
            // we need to use _projectMgr.Roots rather than _projectMgr.GetNextStereotypes(_projectMgr.Roots[0].Name)
            // Otherwise ProjectInstance node will disappear from the L1Class dropdown list.
            return GetStereotypesWithMinDepth(_projectMgr.Roots, _selectedIntegrationPatternInfo.Level1ProjectStereotypeMinDepth, true);
        }

        private List<ProjectStereotype> GetStereotypesWithMinDepth(ProjectStereotypeArray projectStereotypes, int reqDepth, bool recursive)
        {
            var stereotypes = new List<ProjectStereotype>();
            GetStereotypesWithMinDepth(projectStereotypes, reqDepth, stereotypes, recursive);
            return stereotypes;
        }

        private void GetStereotypesWithMinDepth(ProjectStereotypeArray projectStereotypes, int reqDepth, List<ProjectStereotype> stereotypes, bool recursive)
        {
            if (projectStereotypes == null)
            {
                return;
            }

            foreach (ProjectStereotype projectStereotype in projectStereotypes)
            {
                int maxDepth = GetMaxDepth(projectStereotype);
                // A stereotype qualifies when its deepest chain can still hold every lower level
                // the pattern needs. With a required depth of 0 or 1, every stereotype qualifies.
                if (maxDepth >= reqDepth)
                {
                    stereotypes.Add(projectStereotype);
                }

                if (recursive)
                {
                    // The recursive walk visits every descendant, so a stereotype that can be
                    // reached along several paths is added once for each path.
                    GetStereotypesWithMinDepth(_projectMgr.GetNextStereotypes(projectStereotype.Name), reqDepth, stereotypes, recursive);
                }
            }
        }

        /// <summary>
        /// Counts the levels in the deepest stereotype chain that starts at this stereotype, itself
        /// included. A stereotype with no next stereotypes returns 1, and a chain A -&gt; B -&gt; C
        /// returns 3 for A. The recursion has no cycle guard, so the next-stereotype graph must be
        /// acyclic or this overflows the stack.
        /// </summary>
        public int GetMaxDepth(ProjectStereotype stereotype)
        {
            const int currentDepth = 1;
            int maxDepth = 0;

            ProjectStereotypeArray nextStereotypes = _projectMgr.GetNextStereotypes(stereotype.Name);
            if (nextStereotypes == null)
            {
                return currentDepth;
            }

            foreach (ProjectStereotype childStereotype in nextStereotypes)
            {
                int childMaxDepth = GetMaxDepth(childStereotype);
                if (childMaxDepth > maxDepth)
                {
                    maxDepth = childMaxDepth;
                }
            }
            return currentDepth + maxDepth;
        }

        /// <summary>
        /// It gets the translated caption of the level 1 class.
        /// </summary>
        /// <returns>The level 1 class caption.</returns>
        public string GetLevel1Class()
        {
            return Tr.TranslateMM(_selectedIntegrationPatternInfo.Level1Class.Caption);
        }

        /// <summary>
        /// It gets the translated caption of the level 2 class.
        /// </summary>
        /// <returns>The level 2 class caption.</returns>
        public string GetLevel2Class()
        {
            return Tr.TranslateMM(_selectedIntegrationPatternInfo.Level2Class.Caption);
        }

        /// <summary>
        /// It gets the translated caption of the level 3 class.
        /// </summary>
        /// <returns>The level 3 class caption.</returns>
        public string GetLevel3Class()
        {
            return Tr.TranslateMM(_selectedIntegrationPatternInfo.Level3Class.Caption);
        }

        /// <summary>
        /// It gets all the possible JIRA event template names.
        /// </summary>
        /// <returns>All the possible JIRA event template names.</returns>
        public AlfaStrArray GetJIRAEventTemplateNames()
        {
            var eventTemplates = new AlfaStrArray();

            foreach (AEMF_EventTemplate eventTemplate in _cntx.ModelSource.EventManager.EventTemplates)
            {
                // Only active JIRA-related templates are offered. Inactive ones are skipped, even
                // if they are configured elsewhere.
                if (IsJIRAEventTemplate(eventTemplate) &&
                    eventTemplate.State == DefStates.Active)
                {
                    eventTemplates.Add(eventTemplate.Name);
                }
            }

            return eventTemplates;
        }

        private bool IsJIRAEventTemplate(AEMF_EventTemplate eventTemplate)
        {
            AEMF_AdifEventTemplate adifEventTemplate = eventTemplate as AEMF_AdifEventTemplate;
            if (adifEventTemplate == null)
            {
                return false;
            }

            ADIF_Scheme scheme = ADIF_SchemeManager.ReadScheme(_cntx, adifEventTemplate.Scheme);
            // A scheme counts as JIRA-related when its own assistant or any item's assistant
            // contains "jira", ignoring case.
            if (scheme.Assistant.ToLower().Contains("jira"))
            {
                return true;
            }

            foreach (ADIF_BaseObject baseObject in scheme.Items)
            {
                if (baseObject.Assistant.ToLower().Contains("jira"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This function saves the stereotypes selected for the three levels on the view's base object.
        /// </summary>
        /// <param name="view">The current BriritorView.</param>
        public void SaveStereotypesSelected(IAlfaView view)
        {
            // Check if the 3 stereotype combo box controls have anything selected.
            bool l1StereotypesNotSelected = !IsAValueSelected(view, "ccmbLevel1Stereotypes");
            bool l2StereotypesNotSelected = !IsAValueSelected(view, "ccmbLevel2Stereotypes");
            bool l3StereotypesNotSelected = !IsAValueSelected(view, "ccmbLevel3Stereotypes");

            // We save stereotypes selected.
            // If the stereotype control is empty:
            if (_selectedIntegrationPatternInfo.IsLevel1ClassEmpty)
            {
                _cntx.ClearValue(view.BaseReference, "Level1ProjectStereotypes");
            }
            // If the stereotypes controls is non empty and non selected:
            else if (l1StereotypesNotSelected)
            {
                AlfaStrArray projectStereotypes = new AlfaStrArray(_selectedIntegrationPatternInfo.GetL1ClassStereotypesForProjectBasedIntegration()
                    .Select(x => x.Name).ToArray());
                _cntx.PutValue(view.BaseReference, "Level1ProjectStereotypes", projectStereotypes);
            }

            // If the stereotype control is empty:
            if (_selectedIntegrationPatternInfo.IsLevel2ClassEmpty)
            {
                _cntx.ClearValue(view.BaseReference, "Level2ProjectStereotypes");
            }
            // If the stereotypes controls is non empty and non selected:
            else if (l2StereotypesNotSelected)
            {
                // If 2 or 3 stereotypes control is empty then L2 stereotypes control has been disabled. We need to fetch L1.
                AlfaStrArray level1Stereotypes = _cntx.GetStrArrayValue(view.BaseReference, "Level1ProjectStereotypes");
                AlfaStrArray projectStereotypes = new AlfaStrArray(_selectedIntegrationPatternInfo
                    .GetL2ClassStereotypesForProjectBasedIntegration(level1Stereotypes).Select(x => x.Name).ToArray());
                _cntx.PutValue(view.BaseReference, "Level2ProjectStereotypes", projectStereotypes);
            }

            // Version property mappings are dropped when there is no version level. That is the
            // case when levels 2 and 3 are both off, or when only levels 1 and 3 are on.
            if ((_selectedIntegrationPatternInfo.IsLevel2ClassEmpty && _selectedIntegrationPatternInfo.IsLevel3ClassEmpty) ||
                (_selectedIntegrationPatternInfo.IsLevel2ClassEmpty && !_selectedIntegrationPatternInfo.IsLevel1ClassEmpty && !_selectedIntegrationPatternInfo.IsLevel3ClassEmpty))
            {
                _cntx.ClearValue(view.BaseReference, "VersionIDClassProperty");
                _cntx.ClearValue(view.BaseReference, "VersionNameClassProperty");
            }

            // If the stereotype control is empty:
            if (_selectedIntegrationPatternInfo.IsLevel3ClassEmpty)
            {
                _cntx.ClearValue(view.BaseReference, "Level3ProjectStereotypes");
                _cntx.ClearValue(view.BaseReference, "ComponentIDClassProperty");
                _cntx.ClearValue(view.BaseReference, "ComponentNameClassProperty");
            }
            // If the stereotypes controls is non empty and non selected:
            else if (l3StereotypesNotSelected)
            {
                // The level-3 defaults are derived from the nearest enabled level above it, which
                // is level 2 if it is on and level 1 otherwise. That value was written earlier in
                // this method.
                AlfaStrArray selectedStereotypes = new AlfaStrArray();
                if (!_selectedIntegrationPatternInfo.IsLevel2ClassEmpty)
                {
                    selectedStereotypes = _cntx.GetStrArrayValue(view.BaseReference, "Level2ProjectStereotypes");
                }
                else
                {
                    selectedStereotypes = _cntx.GetStrArrayValue(view.BaseReference, "Level1ProjectStereotypes");
                }
                AlfaStrArray projectStereotypes = new AlfaStrArray(_selectedIntegrationPatternInfo
                    .GetL3ClassStereotypesForProjectBasedIntegration(selectedStereotypes).Select(x => x.Name).ToArray());
                _cntx.PutValue(view.BaseReference, "Level3ProjectStereotypes", projectStereotypes);
            }
        }

        private bool IsAValueSelected(IAlfaView view, string controlName)
        {
            IAlfaControl control = view.FindControl(controlName);
            // This assumes the control exists and has a dataset. Only row selection counts, not
            // row content.
            AlfaDataSet alfaDataSet = control.DataSet;
            for (int i = 0; i < alfaDataSet.Rows.Count; i++)
            {
                if (alfaDataSet.Rows[i].IsSelected)
                {
                    return true;
                }
            }
            return false;
        }
    }

}
