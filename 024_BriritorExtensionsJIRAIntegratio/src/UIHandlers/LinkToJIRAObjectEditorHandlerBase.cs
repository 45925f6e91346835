/*
 * Supplies shared logic for editor handlers that link a model object to a JIRA project or version.
 * OnEnterView creates the export manager and loads the configuration. The other methods use that
 * configuration to find the object's integration connection and read the project and version names
 * through property paths stored on that connection. InitializeData fetches the JIRA projects and
 * narrows them by the selected connection's named project filter, turning each filter condition
 * into a case-insensitive predicate. _config must be loaded before InitializeData runs, and
 * _intConnectionsForStereotype must be filled before SetSelectedIntegrationConnection is called.
 */
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Managers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    public abstract class LinkToJIRAObjectEditorHandlerBase : EditorHandlerBase
    {
        /// <summary>
        /// Connections a user can pick from, searched by name in SetSelectedIntegrationConnection.
        /// This class never assigns it, so it stays null until something else sets it, and
        /// selecting before then throws.
        /// </summary>
        protected IEnumerable<JIRADBConnection> _intConnectionsForStereotype;

        /// <summary>
        /// Loaded in OnEnterView and read by InitializeData and GetFilteredProjects, so both depend
        /// on the view having been entered first.
        /// </summary>
        protected JIRAIntegrationConfig _config;
        protected ExportManager _exportMgr;
        /// <summary>
        /// Replaced with a new manager, bound to the chosen data connection, on every
        /// InitializeData call.
        /// </summary>
        protected JiraProjectManager _projectMgr;

        /// <summary>
        /// Starts as an empty connection, not null, so InitializeData can read ProjectFilter before
        /// any selection has been made.
        /// </summary>
        protected JIRADBConnection _selectedIntConn = new JIRADBConnection();

        /// <summary>
        /// Projects left after the connection's project filter is applied; InitializeData sets
        /// _searchedProjects to this same list instance.
        /// </summary>
        protected List<Project> _filteredProjects = new List<Project>();
        protected List<Project> _searchedProjects = new List<Project>();


        /// <summary>
        /// The config is read from the manager, so the manager has to be built first.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView view)
        {
            _exportMgr = new ExportManager(Cntx);
            _config = _exportMgr.GetConfig();
        }

        protected AlfaReference GetIntConnRef(IAlfaView view)
        {
            // Only the first usage record counts; if there are none, an empty reference is
            // returned instead of null.
            List<IntegrationConnectionUsage> intConns = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, view.BaseReference);
            if (intConns.Count == 0)
            {
                return new AlfaReference();
            }
            return intConns[0].Connection;
        }

        protected string GetLinkedProjectName(IAlfaView view, AlfaReference intConnRef)
        {
            // Both paths are property paths stored on the connection object and are read on the
            // linked model object.
            string projectNameTargetPropertyPath = Cntx.GetStrValue(intConnRef, "ProjectNameClassProperty");
            string projectKeyTargetPropertyPath = Cntx.GetStrValue(intConnRef, "ProjectKeyClassProperty");
            // Without a name path the result is empty, even when a key path is set.
            if (String.IsNullOrEmpty(projectNameTargetPropertyPath))
            {
                return String.Empty;
            }
            var projectName = Cntx.GetStrValue(view.BaseReference, projectNameTargetPropertyPath);
            // Falls back to the project key. For example, if the name property on the object is
            // empty and its key property holds "ABC", the result is "ABC".
            if (String.IsNullOrEmpty(projectName))
            {
                return Cntx.GetStrValue(view.BaseReference, projectKeyTargetPropertyPath);
            }
            return projectName;
        }

        protected string GetLinkedVersionName(IAlfaView view, AlfaReference intConnRef)
        {
            // Works like GetLinkedProjectName, but with no fallback value.
            string versionTargetPropertyPath = Cntx.GetStrValue(intConnRef, "VersionNameClassProperty");
            if (String.IsNullOrEmpty(versionTargetPropertyPath))
            {
                return String.Empty;
            }
            return Cntx.GetStrValue(view.BaseReference, versionTargetPropertyPath);
        }

        protected string GetSelectedIntConnName(IAlfaView view)
        {
            AlfaReference intConnRef = GetIntConnRef(view);
            // When the view has no usage record, this reads "Name" from an empty reference.
            return Cntx.GetStrValue(intConnRef, "Name");
        }

        protected void SetSelectedIntegrationConnection(string selectedIntConnName)
        {
            // The name match is exact and case-sensitive. SingleOrDefault throws if two
            // connections share the name; no match resets the selection to an empty connection.
            JIRADBConnection selectedIntConn = _intConnectionsForStereotype.SingleOrDefault(x => x.Name.Equals(selectedIntConnName));
            _selectedIntConn = selectedIntConn == null ? new JIRADBConnection() : selectedIntConn;
        }

        protected string GetIntegrationConnectionCaption(JIRADBConnection intConn, string objectFilterReportName, AlfaReference baseRef)
        {
            // With no filter report there is nothing to rank against, so the plain name is used.
            // Otherwise a translated suffix is added, for example "Prod (Suggested)" when the
            // object appears in the report.
            if (String.IsNullOrEmpty(objectFilterReportName))
            {
                return intConn.Name;
            }
            if (IsObjectAllowedForIntegration(baseRef, objectFilterReportName))
            {
                return intConn.Name + " (Suggested)".Translate();
            }
            return intConn.Name + " (Other)".Translate();
        }

        protected bool IsObjectAllowedForIntegration(AlfaReference objRef, string objectFilterReportName)
        {
            // Runs the report on every call and compares reference strings row by row, returning
            // true at the first match.
            AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(objectFilterReportName);
            AlfaDataSet dataSet = AlfaUtils.GetReportDataSet(Cntx, report);

            foreach (AlfaDataSetRow row in dataSet.Rows)
            {
                if (objRef.ToRefString().Equals(row.Reference.ToRefString()))
                {
                    return true;
                }
            }
            return false;
        }

        protected void InitializeData(string dataConnName)
        {
            // Validation happens before the data connection is looked up and used to build the
            // integration context.
            _config.ValidateDataConnection(dataConnName);
            var integrationCntx = new IntegrationContext(_config.GetDataConnectionByName(dataConnName), _config);
            _projectMgr = new JiraProjectManager(integrationCntx);
            List<Project> allProjects = _projectMgr.GetProjectsData();
            string projectFilter = _selectedIntConn.ProjectFilter;
            _filteredProjects = GetFilteredProjects(allProjects, projectFilter);
            // Searching starts from the full filtered list.
            _searchedProjects = _filteredProjects;
        }

        /// <summary>
        /// Picks an operation from wildcard marks; the marks themselves are left in the string. For
        /// example, "*abc*" gives Contains, "%abc" gives EndsWith, "abc*" gives StartsWith and
        /// "abc" gives Equals. A lone "*" both starts and ends with the mark, so it gives Contains.
        /// </summary>
        protected FilterConditionOperation GetSearchOperation(string searchString)
        {
            if ((searchString.StartsWith("*") && searchString.EndsWith("*")) || (searchString.StartsWith("%") && searchString.EndsWith("%")))
            {
                return FilterConditionOperation.Contains;
            }
            if (searchString.StartsWith("*") || searchString.StartsWith("%"))
            {
                return FilterConditionOperation.EndsWith;
            }
            if (searchString.EndsWith("*") || searchString.EndsWith("%"))
            {
                return FilterConditionOperation.StartsWith;
            }
            return FilterConditionOperation.Equals;
        }

        private List<Project> GetFilteredProjects(List<Project> projects, string projectFilterName)
        {
            // An empty filter name, or one that matches no configured filter, keeps every project.
            if (String.IsNullOrEmpty(projectFilterName))
            {
                return projects;
            }
            // SingleOrDefault throws if two configured filters have the same name.
            ProjectFilter filter = _config.ExportSettings.ProjectFilters.SingleOrDefault(x => x.Name.Equals(projectFilterName));
            if (filter == null)
            {
                return projects;
            }
            // Conditions are combined with AND: each one narrows the list left by the previous
            // one. A condition with no project predicate, such as one on a version name, is
            // skipped.
            foreach (FilterCondition condition in filter.Conditions)
            {
                Predicate<Project> predicate = GetProjectPredicate(condition);
                if (predicate == null)
                {
                    continue;
                }
                projects = FilterProjects(projects, predicate);
            }
            return projects;
        }

        /// <summary>
        /// Looks up a key built by GetFilterString and compares both sides in lower case. An
        /// unknown key returns null. Each lambda captures the condition, so condition.Value is read
        /// when the predicate runs.
        /// </summary>
        protected Predicate<Project> GetProjectPredicate(FilterCondition condition)
        {
            Predicate<Project> predicate = null;
            string filterStr = GetFilterString(condition);
            switch (filterStr)
            {
                case "NameEquals":
                    predicate = (Project p) => { return p.Name.ToLowerInvariant().Equals(condition.Value.ToLowerInvariant()); };
                    break;
                case "NameContains":
                    predicate = (Project p) => { return p.Name.ToLowerInvariant().Contains(condition.Value.ToLowerInvariant()); };
                    break;
                case "NameStartsWith":
                    predicate = (Project p) => { return p.Name.ToLowerInvariant().StartsWith(condition.Value.ToLowerInvariant()); };
                    break;
                case "NameEndsWith":
                    predicate = (Project p) => { return p.Name.ToLowerInvariant().EndsWith(condition.Value.ToLowerInvariant()); };
                    break;
                case "TypeEquals":
                    predicate = (Project p) => { return p.Type.ToLowerInvariant().Equals(condition.Value.ToLowerInvariant()); };
                    break;
                case "TypeContains":
                    predicate = (Project p) => { return p.Type.ToLowerInvariant().Contains(condition.Value.ToLowerInvariant()); };
                    break;
                case "TypeStartsWith":
                    predicate = (Project p) => { return p.Type.ToLowerInvariant().StartsWith(condition.Value.ToLowerInvariant()); };
                    break;
                case "TypeEndsWith":
                    predicate = (Project p) => { return p.Type.ToLowerInvariant().EndsWith(condition.Value.ToLowerInvariant()); };
                    break;
                case "KeyEquals":
                    predicate = (Project p) => { return p.Key.ToLowerInvariant().Equals(condition.Value.ToLowerInvariant()); };
                    break;
                case "KeyContains":
                    predicate = (Project p) => { return p.Key.ToLowerInvariant().Contains(condition.Value.ToLowerInvariant()); };
                    break;
                case "KeyStartsWith":
                    predicate = (Project p) => { return p.Key.ToLowerInvariant().StartsWith(condition.Value.ToLowerInvariant()); };
                    break;
                case "KeyEndsWith":
                    predicate = (Project p) => { return p.Key.ToLowerInvariant().EndsWith(condition.Value.ToLowerInvariant()); };
                    break;
            }
            return predicate;
        }

        /// <summary>
        /// The key is the property part followed by the operation part. For example, PropertyName
        /// "KEY" with StartsWith gives "KeyStartsWith". An unrecognised part adds nothing, which
        /// leaves a key such as "Equals" that no predicate switch matches.
        /// </summary>
        protected string GetFilterString(FilterCondition condition)
        {
            string filterString = String.Empty;
            switch (condition.PropertyName.ToLowerInvariant())
            {
                case "name":
                    filterString += "Name";
                    break;
                case "type":
                    filterString += "Type";
                    break;
                case "key":
                    filterString += "Key";
                    break;
                case "versionname":
                    filterString += "VersionName";
                    break;
                case "componentname":
                    filterString += "ComponentName";
                    break;
            }
            // The operation enum is matched by its lower-cased name.
            switch (condition.Operation.ToString().ToLowerInvariant())
            {
                case "equals":
                    filterString += "Equals";
                    break;
                case "contains":
                    filterString += "Contains";
                    break;
                case "startswith":
                    filterString += "StartsWith";
                    break;
                case "endswith":
                    filterString += "EndsWith";
                    break;
            }
            return filterString;
        }

        protected List<Project> FilterProjects(List<Project> projects, Predicate<Project> predicate)
        {
            // FindAll returns a new list and leaves the input list unchanged.
            return projects.FindAll(predicate);
        }

        /// <summary>
        /// Same scheme as GetProjectPredicate, but it accepts only VersionName keys.
        /// </summary>
        protected Predicate<ProjectVersion> GetProjectVersionPredicate(FilterCondition condition)
        {
            Predicate<ProjectVersion> predicate = null;

            string filterStr = GetFilterString(condition);
            switch (filterStr)
            {
                case "VersionNameEquals":
                    predicate = (ProjectVersion x) => { return x.Name.ToLowerInvariant().Equals(condition.Value.ToLowerInvariant()); };
                    break;
                case "VersionNameContains":
                    predicate = (ProjectVersion x) => { return x.Name.ToLowerInvariant().Contains(condition.Value.ToLowerInvariant()); };
                    break;
                case "VersionNameStartsWith":
                    predicate = (ProjectVersion x) => { return x.Name.ToLowerInvariant().StartsWith(condition.Value.ToLowerInvariant()); };
                    break;
                case "VersionNameEndsWith":
                    predicate = (ProjectVersion x) => { return x.Name.ToLowerInvariant().EndsWith(condition.Value.ToLowerInvariant()); };
                    break;
            }

            return predicate;
        }

        /// <summary>
        /// Maps each connection and external ID pair to the linked model object. Dictionary.Add
        /// throws if two usage records produce the same key.
        /// </summary>
        protected Dictionary<string, AlfaReference> GetIntegrationConnectionUsageDict(string useCase)
        {
            var result = new Dictionary<string, AlfaReference>();
            List<IntegrationConnectionUsage> list = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, useCase);
            foreach (IntegrationConnectionUsage item in list)
            {
                string key = GetIntConnUsageDictKey(item.Connection, item.ExternalID);
                result.Add(key, item.Object);
            }
            return result;
        }

        protected string GetIntConnUsageDictKey(AlfaReference intConnRef, string externalID)
        {
            // The key is the connection reference's string form, an underscore and the external
            // ID. Anything that looks entries up must build keys the same way.
            return intConnRef + "_" + externalID;
        }

        protected string GetInstanceIcon(AlfaReference objRef)
        {
            // The instance-specific icon takes priority; the class icon is used only when the
            // instance has none.
            string icon = Cntx.ModelSource.GetInstanceIcon(objRef, "");
            if (String.IsNullOrEmpty(icon))
            {
                return Cntx.GetClassIcon(objRef);
            }
            return icon;
        }
    }
}
