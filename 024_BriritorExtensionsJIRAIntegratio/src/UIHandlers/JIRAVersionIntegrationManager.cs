/*
 * Synchronizes a model object that stands for a JIRA project version with JIRA. EnableButtons
 * loads the export config into _config and shows the link button when some connection with no
 * level 1 class covers the object's class and stereotype at level 2. The two sync buttons appear
 * only if the object is also already linked to a JIRA connection. SynchronizeWithJIRAStructure
 * takes the first connection usage record and builds _projectMgr for that record's data
 * connection. It may then rename the JIRA version, after which it walks the level 3 child objects.
 * For each child it creates or renames a JIRA component and writes the component id and name back
 * to the child. The sync path reads _config, which is assigned in EnableButtons.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.JIRAIntegration.Managers;
using ITPlanSolution;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    [AlfaClass("SolutionManagerHandler", "JIRAVersionIntegrationManager")]
    public class JIRAVersionIntegrationManager : JIRAIntegrationManagerBaseExt
    {
        /// <summary>
        /// The export manager and config are rebuilt on every call, so later sync handlers on this
        /// instance read the settings current at that point.
        /// </summary>
        public override void EnableButtons(AlfaPresentationObject anObject)
        {
            _exportMgr = new ExportManager(Cntx);
            _config = _exportMgr.GetConfig();

            string pClass = string.Empty;
            // The stereotype is returned directly and the class name comes back through the out
            // parameter.
            string pClassStereotype = AlfaUtils.GetObjectClassAndStereotype(Cntx, anObject.BaseReference, out pClass);

            List<JIRADBConnection> dbConnections = Common.JIRAContext.GetIntegrationConnections(Cntx);

            bool bEnabled = false;

            // Objects of the Project class are checked against a connection's project stereotype
            // list; all other classes are checked against its pattern class stereotype list.
            if (pClass.Equals(Constants.AlfaCoreMethods.PatternClasses.Project))
            {
                bEnabled = IsIntegrationEnabledForLevel2ProjectStereotype(dbConnections, pClass, pClassStereotype);
            }
            else
            {
                bEnabled = IsIntegrationEnabledForLevel2ClassStereotype(dbConnections, pClass, pClassStereotype);
            }

            AlfaButton linkToJIRAVersionButton = anObject.FindButtonByName(Constants.AlfaCoreMethods.Buttons.LinkToJIRAProjectVersion);
            AlfaButton syncWithJIRAStructureButton = anObject.FindButtonByName(Constants.AlfaCoreMethods.Buttons.SyncWithJIRAStructure);
            AlfaButton syncWithJIRADataButton = anObject.FindButtonByName(Constants.AlfaCoreMethods.Buttons.SyncWithJIRAData);

            if (linkToJIRAVersionButton != null)
                linkToJIRAVersionButton.Visible = bEnabled;

            // The sync buttons need both a matching connection and an existing JIRA link.
            if (syncWithJIRADataButton != null)
                syncWithJIRADataButton.Visible = bEnabled && IsLinkedToJiraObject(anObject.BaseReference);

            if (syncWithJIRAStructureButton != null)
                syncWithJIRAStructureButton.Visible = bEnabled && IsLinkedToJiraObject(anObject.BaseReference);
        }

        private bool IsIntegrationEnabledForLevel2ProjectStereotype(List<JIRADBConnection> dbConnections, string className, string stereotype)
        {
            // A connection matches only if it has no level 1 class and its level 2 class equals
            // this class. Its project stereotype list must also be empty, which accepts any
            // stereotype, or contain this stereotype.
            return dbConnections.Any(x => string.IsNullOrEmpty(x.Level1PatternClass)
                                        && x.Level2PatternClass.Equals(className)
                                        && (x.Level2ProjectStereotypes.Count == 0 || x.Level2ProjectStereotypes.Contains(stereotype)));
        }

        private bool IsIntegrationEnabledForLevel2ClassStereotype(List<JIRADBConnection> dbConnections, string className, string stereotype)
        {
            // Same test as the project variant, but using the connection's pattern class
            // stereotype list.
            return dbConnections.Any(x => string.IsNullOrEmpty(x.Level1PatternClass)
                                        && x.Level2PatternClass.Equals(className)
                                        && (x.Level2PatternClassStereotypes.Count == 0 || x.Level2PatternClassStereotypes.Contains(stereotype)));
        }

        private bool IsLinkedToJiraObject(AlfaReference alfaRef)
        {
            IntegrationConnectionUsageArray records = IntegrationConnectionManager.GetObjectConnections(Cntx, alfaRef);

            // Returns true only when a usage record has the connection class "JIRA_DBConnection";
            // with no records the result is false.
            if (records.Count > 0)
            {
                return records.Any(x => x.ConnectionClass.Equals("JIRA_DBConnection"));
            }

            return false;
        }

        #region UI Event Handlers     
        public override void SynchronizeWithJIRAStructure(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                IntegrationConnectionUsageArray records = Common.JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, anObject.BaseReference);

                // With no usage record the handler returns without a message or a next operation.
                if (records.Count == 0)
                {
                    return;
                }

                // When several records exist, only the first record's connection is used.
                AlfaReference conRef = records[0].Connection;

                JIRADBConnection intConn = Common.JIRAContext.GetIntegrationConnection(Cntx, conRef);

                // Attribute names come from the connection settings, so each connection can store
                // JIRA ids and names in different attributes.
                string projectId = Cntx.GetStrValue(anObject.BaseReference, intConn.ProjectIDClassProperty);
                string projectKey = Cntx.GetStrValue(anObject.BaseReference, intConn.ProjectKeyClassProperty);
                string versionId = Cntx.GetStrValue(anObject.BaseReference, intConn.VersionIDClassProperty);
                string alfaVersionName = Cntx.GetStrValue(anObject.BaseReference, intConn.SyncVersionNameClassProperty);

                string dataConnName = Cntx.GetStrValue(conRef, Constants.AlfaCoreMethods.AttributeNames.DataConnection);

                CreateProjectManager(dataConnName);

                // The version name attribute is written whenever updates on sync are enabled, even
                // if the JIRA name already matched.
                if (CheckAndUpdateVersion(versionId, alfaVersionName))
                {
                    Cntx.PutValue(anObject.BaseReference, intConn.VersionNameClassProperty, alfaVersionName);
                }

                SyncComponents(intConn, anObject.BaseReference, projectId, projectKey);

                anInfo.NextOperation = Constants.AlfaCoreMethods.ButtonOperations.View;

                anInfo.Message = Constants.Messages.Info.SyncWithStructureCompletedSucessfully.Tr();
            }
            catch (IntegrationException jex)
            {
                throw new Exception(jex.GetErrorMessageIncludingResponse());
            }
        }
        #endregion

        #region Private methods
        
        private void CreateProjectManager(string dataConnName)
        {
            _config.ValidateDataConnection(dataConnName);
            // The integration context pairs the named data connection with the whole config, and
            // the project manager built from it serves all later JIRA calls in this sync.
            var intCtx = new IntegrationContext(_config.GetDataConnectionByName(dataConnName), _config);
            _projectMgr = new JiraProjectManager(intCtx);
        }

        private bool CheckAndUpdateVersion(string versionId, string alfaVersionName)
        {
            // With updates on sync disabled, nothing is sent to JIRA and false is returned, so the
            // caller leaves the local name unchanged.
            if (!_config.ExportSettings.UpdateJIRAObjectsOnSync)
            {
                return false;
            }


            ProjectVersion jiraVersion = _projectMgr.GetProjectVersion(versionId);

            // The version is renamed only when the names differ under case-sensitive comparison,
            // but true is returned either way.
            if (!jiraVersion.Name.Equals(alfaVersionName))
            {
                jiraVersion.Name = alfaVersionName;
                _projectMgr.EditProjectVersion(jiraVersion);
            }

            return true;
        }

        private void SyncComponents(JIRADBConnection intConn, 
                                        AlfaReference parentObjRef, 
                                        string projectId,
                                        string projectKey)
        {
            // With no level 3 class configured, no components are synchronized.
            if (string.IsNullOrEmpty(intConn.Level3PatternClass))
                return;

            AlfaStrArray level3Stereotypes;

            if (intConn.Level3PatternClass.Equals(Constants.AlfaCoreMethods.PatternClasses.Project))
            {
                level3Stereotypes = intConn.Level3ProjectStereotypes;
            }
            else
            {
                level3Stereotypes = intConn.Level3PatternClassStereotypes;
            }

            AlfaDataSet dsLevel3Objs = GetLevel3ObjectsDataSet(intConn, parentObjRef, level3Stereotypes);

            for (int i = 0; i < dsLevel3Objs.Rows.Count; i++)
            {
                AlfaReference level3ObjRef = dsLevel3Objs[i].Reference;

                // Children already linked to a different project through this data connection are
                // skipped.
                if (IsL3ObjLinkedToDifferentProject(level3ObjRef, projectId, intConn.DataConnection))
                    continue;

                AlfaInstance valueContainer = Cntx.ModelSource.GetInstanceForUpdate(level3ObjRef);

                string componentId = dsLevel3Objs.GetString(i, intConn.ComponentIDClassProperty);
                string alfaComponentName = dsLevel3Objs.GetString(i, intConn.SyncComponentNameClassProperty);

                // Children with no sync name are skipped entirely.
                if (!string.IsNullOrEmpty(alfaComponentName))
                {
                    bool createNew = false;

                    // A stored id whose component no longer appears in the project's component
                    // list is treated like a missing id. For example, if "10100" is not found, a
                    // component is created or matched by name.
                    if (!string.IsNullOrEmpty(componentId))
                    {
                        ProjectComponent component = _projectMgr.GetProjectComponents(projectKey).Find(x => x.Id.Equals(componentId));
                        if (component == null)
                            createNew = true;
                    }
                    else
                        createNew = true;

                    if (createNew)
                    {
                        // CreateOrSaveComponent returns the id of an existing component whose name
                        // matches ignoring case, so the child is linked to that component rather
                        // than getting a duplicate.
                        string newCompId = CreateOrSaveComponent(alfaComponentName, projectKey);
                        valueContainer.PutValue(intConn.ComponentIDClassProperty, newCompId);
                        valueContainer.PutValue(intConn.ComponentNameClassProperty, alfaComponentName);

                        // Records a usage entry that ties the child object to the component id.
                        JIRAContext.CreateOrSaveIntegrationConnUsageInstance(Cntx, intConn, level3ObjRef, newCompId, "JIRAComponent");
                    }
                    else if (CheckAndUpdateComponent(componentId, alfaComponentName))
                    {
                        valueContainer.PutValue(intConn.ComponentNameClassProperty, alfaComponentName);
                    }
                }
            }
        }

        private AlfaDataSet GetLevel3ObjectsDataSet(JIRADBConnection intConn, AlfaReference parentObjRef, AlfaStrArray level3ClassStereotypes)
        {
            // Without a filter report, all matching children of the parent are queried; the empty
            // list keeps the REFSTR condition out of the query.
            if (string.IsNullOrEmpty(intConn.Level3ObjectFilterReport))
            {
                AlfaSql level3ClassQuery = GetLevel3ClassQuery(intConn.Level3PatternClass, intConn.ComponentIDClassProperty,
                        intConn.SyncComponentNameClassProperty, parentObjRef.ToString(), level3ClassStereotypes, new List<string>());

                return Cntx.ModelSource.GetDataSet(level3ClassQuery);                
            }

            AlfaReport objectFilterReport = Cntx.ModelSource.ReportManager.GetReport(intConn.Level3ObjectFilterReport);

            AlfaDataSet filterReportData = AlfaUtils.GetReportDataSet(Cntx, objectFilterReport, 60000);
            // An empty report gives an empty data set, so no child is synchronized.
            if (filterReportData.Count == 0)
                return new AlfaDataSet();

            AlfaClass alfaClassToMatch = Cntx.FindClassByName(intConn.Level3PatternClass);
            // The report's rows must belong to the level 3 class; otherwise the sync stops with an
            // error naming both captions.
            if (!IsObjectFilterReportValid(filterReportData, alfaClassToMatch))
            {
                throw new Exception(string.Format(Constants.Messages.Error.InvalidObjectFilterReport.Tr(), objectFilterReport.Caption, alfaClassToMatch.Caption));
            }

            List<string> allowedObjRefs = new List<string>();

            foreach (AlfaDataSetRow objRow in filterReportData.Rows)
            {
                // References are collected in SQL string form for the REFSTR IN list.
                allowedObjRefs.Add(objRow.Reference.ToSqlString());
            }

            AlfaSql level3ClassQueryFiltered = GetLevel3ClassQuery(intConn.Level3PatternClass, intConn.ComponentIDClassProperty,
                    intConn.SyncComponentNameClassProperty, parentObjRef.ToString(), level3ClassStereotypes, allowedObjRefs);

            return Cntx.ModelSource.GetDataSet(level3ClassQueryFiltered);
        }

        private AlfaSql GetLevel3ClassQuery(string level3Class, string componentIdProperty,
                                                    string componentNameProperty, string parentObjRef, AlfaStrArray level3ClassStereotypes, List<string> allowedObjRefs)
        {
            AlfaSql alfaSql = null;
            string stereoString = string.Empty;

            // Builds a comma-separated list of quoted stereotypes, doubling any embedded single
            // quote and dropping the trailing comma. For example, A and O'B become 'A','O''B'.
            if (level3ClassStereotypes.Count > 0)
            {
                System.Text.StringBuilder stereoCSb = new System.Text.StringBuilder();
                foreach (string stereo in level3ClassStereotypes)
                {
                    stereoCSb.Append($"'{stereo.Replace("'", "''")}',");
                }

                stereoCSb.Remove(stereoCSb.Length - 1, 1);

                stereoString = stereoCSb.ToString();
            }

            // The parent attribute depends on the class: Owner for LocalComponent,
            // StandardPlatform for PlatformElement and Parent for Project. Any other class name
            // leaves alfaSql null.
            switch (level3Class.ToUpperInvariant())
            {
                case "LOCALCOMPONENT":
                    alfaSql = new AlfaSql("LocalComponent",
                     $"{componentIdProperty},{componentNameProperty}");

                    if (!string.IsNullOrEmpty(stereoString))
                        alfaSql.Where = $"(AND Owner='{parentObjRef}' Stereotype IN ({stereoString})";
                    else
                        alfaSql.Where = $"(AND Owner='{parentObjRef}'";

                    break;
                case "PLATFORMELEMENT":
                    alfaSql = new AlfaSql("PlatformElement",
                     $"{componentIdProperty},{componentNameProperty}");

                    if (!string.IsNullOrEmpty(stereoString))
                         alfaSql.Where = $"(AND StandardPlatform='{parentObjRef}' Stereotype IN ({stereoString})";
                    else
                        alfaSql.Where = $"(AND StandardPlatform='{parentObjRef}'";

                    break;
                case "PROJECT":
                    alfaSql = new AlfaSql("Project",
                     $"{componentIdProperty},{componentNameProperty}");

                    if (!string.IsNullOrEmpty(stereoString))
                         alfaSql.Where = $"(AND Parent='{parentObjRef}' Stereotype IN ({stereoString})";
                    else
                        alfaSql.Where = $"(AND Parent='{parentObjRef}'";

                    break;
            }

            // Each case opens an "(AND" group without closing it. This step adds the optional
            // REFSTR term to the same group and then closes it, giving for example "(AND Owner='r'
            // REFSTR IN (x,y))".
            if (allowedObjRefs.Count > 0)
            {
                alfaSql.Where += $" REFSTR IN ({string.Join(",", allowedObjRefs)}))";
            }
            else
            {
                alfaSql.Where += ")";
            }
            
            return alfaSql;
        }

        private bool IsObjectFilterReportValid(AlfaDataSet reportDataSet, AlfaClass alfaClassToMatch)
        {
            // Check if classes are the same.
            foreach (AlfaDataSetRow ds in reportDataSet.Rows)
            {
                AlfaReference objectReference = ds.Reference;
                // The loop returns on its first pass, so only the first row's class decides the
                // result.
                return Cntx.FindClassById(objectReference.ClassId).Name.Equals(alfaClassToMatch.Name);
            }

            // Reached only when the report has no rows.
            return false;
        }

        private string CreateOrSaveComponent(string alfaComponentName, string projectKey)
        {
            // Looks up an existing component by name, ignoring case, before creating one.
            ProjectComponent component = _projectMgr.GetProjectComponents(projectKey).Find(x => x.Name.ToLowerInvariant().Equals(alfaComponentName.ToLowerInvariant()));

            if (component is null)
            {
                ProjectComponent newComponent = new ProjectComponent()
                {
                    Name = alfaComponentName,
                    ProjectKey = projectKey
                };

                // The new component's id comes from the create call and is stored on the child by
                // the caller.
                return _projectMgr.CreateProjectComponent(newComponent);
            }

            return component.Id;
        }

        private bool CheckAndUpdateComponent(string componentId, string alfaComponentName)
        {
            // As with versions, disabled updates skip JIRA and return false, so the local name
            // attribute is not written.
            if (!_config.ExportSettings.UpdateJIRAObjectsOnSync)
            {
                return false;
            }


            ProjectComponent component = _projectMgr.GetProjectComponent(componentId);

            // The comparison here is case-sensitive, unlike the lookup in CreateOrSaveComponent.
            // True is returned whenever updates are enabled, so the caller always rewrites the
            // local name.
            if (!component.Name.Equals(alfaComponentName))
            {
                component.Name = alfaComponentName;
                _projectMgr.EditProjectComponent(component);
            }

            return true;
        }
        #endregion
    }
}
