/*
 * Controls the JIRA buttons on a model object and pushes that object's project structure into
 * JIRA. EnableButtons loads the export config into _config. It shows the link button when a
 * connection's level-1 settings match the object's class and stereotype, and shows the two sync
 * buttons when the object already has a JIRA connection usage. SynchronizeWithJIRAStructure reads
 * the project ID, name and key from the object and builds _projectMgr for the connection's data
 * connection. It then renames the JIRA project and walks level-2 objects as versions and level-3
 * objects as components, creating or renaming them and writing IDs back to the model. The sync
 * helpers read _config, which EnableButtons assigns here, and they all need _projectMgr, so
 * CreateProjectManager must run before any of them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Managers;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ITPlanSolution;
using System.Text;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    [AlfaClass("SolutionManagerHandler", "JIRAProjectIntegrationManager")]
    public class JIRAProjectIntegrationManager : JIRAIntegrationManagerBaseExt
    {
        /// <summary>
        /// Method to enable buttons L1 
        /// </summary>
        /// <param name="anObject"></param>
        public override void EnableButtons(AlfaPresentationObject anObject)
        {
            // Get Info from Configs
            _exportMgr = new ExportManager(Cntx);
            // _config is kept in a field because the sync path reads its export settings and data
            // connections later.
            _config = _exportMgr.GetConfig();

            string strClass = string.Empty;
            // The stereotype is the return value and the class name comes back through the out
            // parameter; both are compared case-sensitively against the connection settings below.
            string strStereotype = AlfaUtils.GetObjectClassAndStereotype(Cntx, anObject.BaseReference, out strClass);

            // Get Integration Details
            var intConnList = JIRAContext.GetIntegrationConnections(Cntx);

            bool blnProjIntEnabled = false;
            // Project objects are matched against the connection's project stereotypes, while
            // every other class is matched against its pattern class stereotypes. Both checks
            // still require Level1PatternClass to equal the object's class.
            if (strClass.Equals("Project"))
            {
                blnProjIntEnabled = IsIntegrationEnabledForProjectStereotype(intConnList, strClass, strStereotype);
            }
            else
            {
                blnProjIntEnabled = IsIntegrationEnabledForICTStereotype(intConnList, strClass, strStereotype);
            }

            // A button that is not on this presentation object comes back as null, which is why
            // each assignment below is guarded.
            AlfaButton btnCreateProj = anObject.FindButtonByName("LinkToJIRAProject");
            AlfaButton btnSyncWithJIRA = anObject.FindButtonByName("SyncWithJIRAStructure");
            AlfaButton btnSyncStatus = anObject.FindButtonByName("SyncWithJIRAData");          

            if (btnCreateProj != null)
            {
                // The link button depends only on configuration, so it shows even for objects that
                // are already linked.
                btnCreateProj.Visible = blnProjIntEnabled;
            }

            if (btnSyncStatus != null)
            {
                // Both sync buttons show only for objects that already carry a JIRA connection
                // usage; each one triggers its own lookup of the object's connections.
                btnSyncStatus.Visible = IsLinkedToJiraObject(anObject.BaseReference);
            }

            if (btnSyncWithJIRA != null)
            {
                btnSyncWithJIRA.Visible = IsLinkedToJiraObject(anObject.BaseReference);
            }
        }

        /// <summary>
        /// Checks if connection has any entry level 1 as Project and stereotype matches. 
        /// Either Project or (Project + Stereotype)
        /// </summary>
        /// <param name="dbConnections"></param>
        /// <param name="className"></param>
        /// <param name="stereotype"></param>
        /// <returns></returns>
        private bool IsIntegrationEnabledForProjectStereotype(List<JIRADBConnection> dbConnections, string className, string stereotype)
        {
            // Returns false for an empty connection list. An empty stereotype list on a connection
            // means any stereotype qualifies. For example, a connection with class Project and
            // stereotypes [Agile] accepts a Project with stereotype Agile but rejects one with
            // stereotype Waterfall.
            return dbConnections.Any(x => x.Level1PatternClass.Equals(className) && (x.Level1ProjectStereotypes.Count == 0 || x.Level1ProjectStereotypes.Contains(stereotype)));
        }

        private bool IsIntegrationEnabledForICTStereotype(List<JIRADBConnection> dbConnections, string className, string stereotype)
        {
            // Same rule as the project check, but reads Level1PatternClassStereotypes. Here too an
            // empty list accepts the class with any stereotype.
            return dbConnections.Any(x => x.Level1PatternClass.Equals(className) && (x.Level1PatternClassStereotypes.Count == 0 || x.Level1PatternClassStereotypes.Contains(stereotype)));
        }

        /// <summary>
        /// Returns true if object is linked to Jira
        /// </summary>
        /// <param name="alfaRef"></param>
        /// <returns></returns>
        private bool IsLinkedToJiraObject(AlfaReference alfaRef)
        {
            // All connection usages of the object are fetched, whatever their connection type.
            IntegrationConnectionUsageArray intConnUsages = IntegrationConnectionManager.GetObjectConnections(Cntx, alfaRef);

            if (intConnUsages.Count > 0)
            {
                // Only usages whose ConnectionClass is exactly JIRA_DBConnection count, so links
                // through other integration types leave the sync buttons hidden.
                return intConnUsages.Any(x => x.ConnectionClass.Equals("JIRA_DBConnection"));
            }

            return false;
        }

        /// <summary>
        /// Synchronize Briritor Structure with Jira
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        public override void SynchronizeWithJIRAStructure(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Unlike IsLinkedToJiraObject, this reads the usage records through JIRAContext,
                // so the set of records can differ from the one that controls the button.
                IntegrationConnectionUsageArray connUsages = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, anObject.BaseReference);

                if (connUsages.Count == 0)
                {
                    // If the object has no usage record, the method returns without a message and
                    // without asking for a refresh.
                    return;
                }

                // When several usages exist, only the first record's connection is used for the
                // whole sync.
                AlfaReference intConnRef = connUsages[0].Connection;

                // Get's integration object connection details
                JIRADBConnection intConn = JIRAContext.GetIntegrationConnection(Cntx, intConnRef);

                // The property names come from the connection configuration, so the same code
                // serves whichever class and properties the connection maps to the JIRA project.
                string strProjId = Cntx.GetStrValue(anObject.BaseReference, intConn.ProjectIDClassProperty);
                string strProjName = Cntx.GetStrValue(anObject.BaseReference, intConn.ProjectNameClassProperty);
                string strProjKey = Cntx.GetStrValue(anObject.BaseReference, intConn.ProjectKeyClassProperty);

                // An empty project ID means the object is not yet tied to a JIRA project, so
                // nothing is synced and no message is set.
                if (string.IsNullOrEmpty(strProjId))
                {                   
                    return;
                }

                // Get Data Connection
                string strDataConnName = Cntx.GetStrValue(intConnRef, "DataConnection");

                // Validates data connection and creates Jira Project Manager
                CreateProjectManager(strDataConnName);

                // Synchronize name
                SyncProjectName(strProjId, strProjName);

                // Version and Component Sync
                SyncVersionsAndComponents(intConn, anObject.BaseReference, strProjId, strProjKey);

                // Done                
                anInfo.NextOperation = ButtonOperation.Refresh;                
                // The refresh and the success message are set only after every step has finished.
                // Any exception thrown earlier leaves anInfo untouched.
                anInfo.Message = ExtensionsTr.Tr(Constants.Messages.Info.SyncWithStructureCompletedSucessfully);
            }
            catch (IntegrationException ex)
            {
                // IntegrationException is rethrown as a plain Exception whose text includes the
                // response details, and the original is not kept as the inner exception. Other
                // exception types pass through unchanged.
                throw new Exception(ex.GetErrorMessageIncludingResponse());
            }           
        }

        /// <summary>
        /// Validates DataConnection, and creates ProjectManager instance
        /// </summary>
        /// <param name="dataConnName"></param>
        private void CreateProjectManager(string dataConnName)
        {
            // Validation runs before the data connection is looked up by name and wrapped in a new
            // IntegrationContext.
            _config.ValidateDataConnection(dataConnName);

            IntegrationContext intCtx = new IntegrationContext(_config.GetDataConnectionByName(dataConnName), _config);

            // _projectMgr is replaced on every sync, so each run uses the data connection of its
            // own integration connection.
            _projectMgr = new JiraProjectManager(intCtx);
        }

        /// <summary>
        /// Synchronizes project name
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="alfaProjectName"></param>
        private void SyncProjectName(string projectId, string alfaProjectName)
        {
            // An empty model name never blanks the JIRA project name; the project is left
            // untouched.
            if (string.IsNullOrEmpty(alfaProjectName))
            {
                return;
            }

            Project prjData = _projectMgr.GetProjectData(projectId);

            // The comparison is case-sensitive, so a change in case alone counts as a rename. The
            // project is fetched before the update setting is checked, so one read happens even
            // when updates are disabled.
            if (prjData.Name.Equals(alfaProjectName))
            {
                return;
            }

            // With UpdateJIRAObjectsOnSync off, a differing name is left as it is in JIRA.
            if (!_config.ExportSettings.UpdateJIRAObjectsOnSync)
            {
                return;
            }

            prjData.Name = alfaProjectName;

            // The fetched project object is sent back with only its Name changed.
            _projectMgr.EditProjectData(prjData);
        }

        /// <summary>
        /// Synchronize versions and Components
        /// </summary>
        /// <param name="intConn"></param>
        /// <param name="l1ObjRef"></param>
        /// <param name="projectId"></param>
        /// <param name="projectKey"></param>
        private void SyncVersionsAndComponents(JIRADBConnection intConn, AlfaReference l1ObjRef, string projectId, string projectKey)
        {
            // Without a level-2 class no versions are synced, and components are looked up
            // directly under the level-1 object.
            if (string.IsNullOrEmpty(intConn.Level2PatternClass))
            {
                SyncComponents(intConn, l1ObjRef, projectId, projectKey);

                return;
            }

            AlfaStrArray level2ClassStereotypes = new AlfaStrArray();

            // As at level 1, a Project class uses its project stereotypes and any other class uses
            // its pattern class stereotypes.
            if (intConn.Level2PatternClass.Equals("Project"))
            {
                level2ClassStereotypes = intConn.Level2ProjectStereotypes;
            }
            else
            {
                level2ClassStereotypes = intConn.Level2PatternClassStereotypes;
            }

            AlfaDataSet dsL2Objects = GetLevel2ObjectsDataSet(intConn, l1ObjRef, level2ClassStereotypes);

            // Create project versions
            for (int i = 0; i < dsL2Objects.Rows.Count; i++)
            {
                // Each row is checked with IsL2ObjLinkedToDifferentProject. Rows for which that
                // returns true are skipped entirely, including the components below them.
                AlfaReference l2ObjRef = dsL2Objects[i].Reference;

                // Do nothing if linked to different project
                if (!IsL2ObjLinkedToDifferentProject(l2ObjRef, projectId, intConn.DataConnection))
                {
                    // Update if required
                    AlfaInstance modInst = Cntx.ModelSource.GetInstanceForUpdate(l2ObjRef);

                    // The stored JIRA version ID and the wanted name come from two separate
                    // properties. VersionNameClassProperty is written only after JIRA has accepted
                    // the name.
                    string versionId = dsL2Objects.GetString(i, intConn.VersionIDClassProperty);
                    string alfaVersionName = dsL2Objects.GetString(i, intConn.SyncVersionNameClassProperty);

                    // An empty wanted name skips only the version step; the object's components
                    // are still synced below.
                    if (!string.IsNullOrEmpty(alfaVersionName))
                    {
                        // Creates new version in JIRA if syncVersionName is not empty and version does not exist in JIRA
                        bool createVersion = false;

                        // Check if already linked version exists in JIRA, if not create new version in JIRA
                        if (!string.IsNullOrEmpty(versionId))
                        {
                            // The project's version list is fetched again for every row and
                            // matched by exact ID.
                            ProjectVersion prjVer = _projectMgr.GetProjectVersions(projectId).Find(x => x.Id.Equals(versionId));

                            if (prjVer == null)
                            {                                
                                // The stored ID no longer exists in JIRA, so a version is created
                                // or reused by name, and the stale ID is overwritten.
                                createVersion = true;
                            }
                        }
                        else
                        {
                            // An object with no stored version ID always goes down the create
                            // path.
                            createVersion = true;
                        }

                        // Create version in JIRA
                        if (createVersion)
                        {
                            // This may return the ID of an existing version with the same name
                            // rather than a new one. The usage record below links the object to
                            // whichever ID comes back.
                            string verId = CreateOrSaveVersion(alfaVersionName, projectId);

                            // Both the ID and the name are written to the instance opened for
                            // update, so the model reflects the version now linked.
                            modInst.PutValue(intConn.VersionIDClassProperty, verId);
                            modInst.PutValue(intConn.VersionNameClassProperty, alfaVersionName);

                            // Create integration usage record
                            JIRAContext.CreateOrSaveIntegrationConnUsageInstance(Cntx, intConn, l2ObjRef, verId, "JIRAVersion");
                        }

                        // Update version name in JIRA if exists and sync required
                        else
                        {
                            // The name is stored in the model only when updates are enabled. In
                            // that case it is written even when JIRA already had the same name.
                            if (CheckAndUpdateVersion(versionId, alfaVersionName))
                            {                                
                                modInst.PutValue(intConn.VersionNameClassProperty, alfaVersionName);
                            }
                        }
                    }

                    // Components sync
                    SyncComponents(intConn, l2ObjRef, projectId, projectKey);
                }
            }
        }

        /// <summary>
        /// Gets Level2 objects
        /// </summary>
        /// <param name="intConn"></param>
        /// <param name="l1ObjRef"></param>
        /// <param name="level2ClassStereotypes"></param>
        /// <returns></returns>
        private AlfaDataSet GetLevel2ObjectsDataSet(JIRADBConnection intConn, AlfaReference l1ObjRef, AlfaStrArray level2ClassStereotypes)
        {
            // With no filter report set, every level-2 child of the level-1 object that matches
            // the stereotypes is returned.
            if (string.IsNullOrEmpty(intConn.Level2ObjectFilterReport))
            {
                // The empty list makes the query close without a REFSTR restriction.
                AlfaSql queryL2 = GetLevel2ClassQuery(intConn.Level2PatternClass, intConn.VersionIDClassProperty, intConn.SyncVersionNameClassProperty, l1ObjRef.ToString(), level2ClassStereotypes, new List<string>());

                // Do not set contextual parameter, to allow users to define its own parameter in the report
                return Cntx.ModelSource.GetDataSet(queryL2);
            }
            else
            {
                AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(intConn.Level2ObjectFilterReport);
                AlfaDataSet ds = AlfaUtils.GetReportDataSet(Cntx, report, 60000);

                // An empty report result yields an empty data set, so no level-2 objects are
                // processed at all rather than all of them.
                if (ds.Count == 0)
                {
                    return new AlfaDataSet();
                }

                // Validate if report has valid column types
                AlfaClass clsL2 = Cntx.FindClassByName(intConn.Level2PatternClass);
                // The report must return objects of the level-2 class; otherwise the sync stops
                // with an error that names the report and the class.
                if (!IsObjectFilterReportValid(ds, clsL2))
                {
                    throw new Exception(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidObjectFilterReport), report.Caption, clsL2.Caption));
                }

                // Creates list of objects to use for filtering -
                List<string> lstL2ObjRefs = new List<string>();
                foreach (AlfaDataSetRow row in ds.Rows)
                {
                    // References are converted to SQL string form so they can be joined directly
                    // into the REFSTR IN list.
                    lstL2ObjRefs.Add(row.Reference.ToSqlString());
                }

                // The report acts as an extra filter: results must still be children of the
                // level-1 object with a matching stereotype, and must also appear in the report.
                AlfaSql queryL2 = GetLevel2ClassQuery(intConn.Level2PatternClass, intConn.VersionIDClassProperty, intConn.SyncVersionNameClassProperty, l1ObjRef.ToString(), level2ClassStereotypes, lstL2ObjRefs);

                return Cntx.ModelSource.GetDataSet(queryL2);
            }
        }

        /// <summary>
        /// Gets Sql query for Level 2 Class
        /// </summary>
        /// <param name="level2Class"></param>
        /// <param name="level2ClassStereotypes"></param>
        /// <param name="parentObjRef"></param>
        /// <param name="allowedObjRefs"></param>
        /// <returns></returns>
        private AlfaSql GetLevel2ClassQuery(string level2Class, string versionIdProperty, string versionNameProperty, string parentObjRef, AlfaStrArray level2ClassStereotypes, List<string> allowedObjRefs)
        {
            // The class name picks the table and the parent column. Application and Component
            // filter on ICTObject, while StandardPlatform and Project filter on Parent.
            AlfaSql queryL2 = null; ;

            string stereotypes = string.Empty;

            // Append Stereotypes
            if (level2ClassStereotypes.Count > 0)
            {
                StringBuilder sbStereo = new StringBuilder();
                foreach (string strStereo in level2ClassStereotypes)
                {
                    // Each stereotype is quoted, and any single quotes inside it are doubled. For
                    // example, [Web, a'b] becomes 'Web','a''b', after the trailing comma is
                    // removed.
                    sbStereo.Append("'").Append(strStereo?.Replace("'", "''")).Append("',");
                }

                // Remove last ,
                sbStereo.Remove(sbStereo.Length - 1, 1);

                // stereotypes stays empty when the list is empty, and that selects the filters
                // below without a Stereotype clause.
                stereotypes = sbStereo.ToString();
            }

            // The switch compares in upper case, so the configured class name is matched
            // regardless of case.
            switch (level2Class.ToUpperInvariant())
            {
                case "APPLICATION":
                    queryL2 = new AlfaSql("Application", versionIdProperty + "," + versionNameProperty);

                    if (!string.IsNullOrEmpty(stereotypes))
                    {
                        // The Where clause opens with "(AND" and is deliberately left unclosed;
                        // the closing parenthesis is appended after the switch.
                        queryL2.Where = $"(AND ICTObject='{parentObjRef}' Stereotype IN ({stereotypes})";
                    }
                    else
                    {
                        // Without stereotypes only the parent filter is applied.
                        queryL2.Where = "(AND ICTObject='" + parentObjRef + "'";
                    }

                    break;

                case "COMPONENT":
                    queryL2 = new AlfaSql("Component", versionIdProperty + "," + versionNameProperty);

                    if (!string.IsNullOrEmpty(stereotypes))
                    {
                        queryL2.Where = $"(AND ICTObject='{parentObjRef}' Stereotype IN ({stereotypes})";
                    }
                    else
                    {
                        queryL2.Where = "(AND ICTObject='" + parentObjRef + "'";
                    }

                    break;

                case "STANDARDPLATFORM":
                    // StandardPlatform children are found through their Parent property rather
                    // than ICTObject.
                    queryL2 = new AlfaSql("StandardPlatform", versionIdProperty + "," + versionNameProperty);
                    if (!string.IsNullOrEmpty(stereotypes))
                    {
                        queryL2.Where = $"(AND Parent='{parentObjRef}' Stereotype IN ({stereotypes})";
                    }
                    else
                    {
                        queryL2.Where = "(AND Parent='" + parentObjRef + "'";
                    }

                    break;

                case "PROJECT":
                    // A Project at level 2 is found as a child of the level-1 object through
                    // Parent.
                    queryL2 = new AlfaSql("Project", versionIdProperty + "," + versionNameProperty);
                    if (!string.IsNullOrEmpty(stereotypes))
                    {
                        queryL2.Where = $"(AND Parent='{parentObjRef}' Stereotype IN ({stereotypes})";
                    }
                    else
                    {
                        queryL2.Where = "(AND Parent='" + parentObjRef + "'";
                    }

                    break;
            }

            // The closing parenthesis is always added here. For example, parent R with stereotype
            // Web and refs x,y gives (AND Parent='R' Stereotype IN ('Web') REFSTR IN (x,y)); with
            // no refs it gives (AND Parent='R' Stereotype IN ('Web')).
            if (allowedObjRefs.Count > 0)
            {
                queryL2.Where = queryL2.Where += string.Format(" REFSTR IN ({0}))", string.Join(",", allowedObjRefs));
            }
            else
            {
                queryL2.Where += ")";
            }

            return queryL2;
        }

        /// <summary>
        /// Checks for report columns
        /// </summary>
        /// <param name="reportDataSet"></param>
        /// <param name="alfaClassToMatch"></param>
        /// <returns></returns>
        private bool IsObjectFilterReportValid(AlfaDataSet reportDataSet, AlfaClass alfaClassToMatch)
        {
            // Only the first row is checked. The loop returns on its first pass, so an empty data
            // set falls through to false.
            foreach (AlfaDataSetRow row in reportDataSet.Rows)
            {
                AlfaReference alfaRef = row.Reference;

                // The row's class is found by its ClassId and compared by Name, case-sensitively.
                if (Cntx.FindClassById(alfaRef.ClassId).Name.Equals(alfaClassToMatch.Name))
                {
                    return true;
                }

                // Exit after First iteration
                return false;
            }

            return false;
        }

        /// <summary>
        /// Creates version for given alfaVersionName
        /// </summary>
        /// <param name="alfaVersionName"></param>
        /// <returns></returns>
        private string CreateOrSaveVersion(string alfaVersionName, string projectId)
        {
            // If version already exists, return that otherwise create new version
            ProjectVersion prjVer = _projectMgr.GetProjectVersions(projectId).Find(x => x.Name.ToLowerInvariant().Equals(alfaVersionName.ToLowerInvariant()));

            // The name lookup ignores case, so Release 1 reuses an existing release 1 instead of
            // creating a duplicate in JIRA.
            if (prjVer == null)
            {
                ProjectVersion newVer = new ProjectVersion()
                {
                    Name = alfaVersionName,
                    ProjectId = projectId
                };

                // The ID returned by JIRA for the new version is what the caller writes to the
                // model.
                return _projectMgr.CreateProjectVersion(newVer);
            }

            return prjVer.Id;
        }

        /// <summary>
        /// Check for updates, and updates if necessary
        /// </summary>
        /// <param name="versionId"></param>
        /// <param name="alfaVersionName"></param>
        /// <returns>They are updatable</returns>
        private bool CheckAndUpdateVersion(string versionId, string alfaVersionName)
        {
            // Returning false tells the caller not to overwrite the stored version name.
            if (!_config.ExportSettings.UpdateJIRAObjectsOnSync)
            {
                return false;
            }

            ProjectVersion prjVer = _projectMgr.GetProjectVersion(versionId);

            // JIRA is called only when the names differ case-sensitively. The method still returns
            // true when nothing changed, so the caller rewrites the name in the model.
            if (!prjVer.Name.Equals(alfaVersionName))
            {
                prjVer.Name = alfaVersionName;
                _projectMgr.EditProjectVersion(prjVer);
            }

            return true;
        }

        /// <summary>
        /// Sync Components (level3)
        /// </summary>
        /// <param name="intConn"></param>
        /// <param name="parentObjRef"></param>
        /// <param name="projectId"></param>
        /// <param name="projectKey"></param>
        private void SyncComponents(JIRADBConnection intConn, AlfaReference parentObjRef, string projectId, string projectKey)
        {
            // Without a level-3 class there are no components to sync, which makes this a no-op
            // both at level 1 and for every level-2 object.
            if (string.IsNullOrEmpty(intConn.Level3PatternClass))
            {
                return;
            }

            AlfaStrArray level3ClassStereotypes;

            // The stereotype list is chosen by class in the same way as at levels 1 and 2.
            if (intConn.Level3PatternClass.Equals("Project"))
            {
                level3ClassStereotypes = intConn.Level3ProjectStereotypes;
            }
            else
            {
                level3ClassStereotypes = intConn.Level3PatternClassStereotypes;
            }

            AlfaDataSet dsL3Objects = GetLevel3ObjectsDataSet(intConn, parentObjRef, level3ClassStereotypes);

            // Sync componets
            for (int i = 0; i < dsL3Objects.Rows.Count; i++)
            {
                // Rows for which IsL3ObjLinkedToDifferentProject returns true are left untouched.
                AlfaReference l3ObjRef = dsL3Objects[i].Reference;

                // Do nothing if linked to different project
                if (!IsL3ObjLinkedToDifferentProject(l3ObjRef, projectId, intConn.DataConnection))
                {
                    // Update if required
                    AlfaInstance modInst = Cntx.ModelSource.GetInstanceForUpdate(l3ObjRef);

                    // The stored component ID and the wanted component name are read from separate
                    // properties, in the same way as for versions.
                    string componentId = dsL3Objects.GetString(i, intConn.ComponentIDClassProperty);
                    string alfaCompName = dsL3Objects.GetString(i, intConn.SyncComponentNameClassProperty);

                    // An empty wanted name leaves the component untouched.
                    if (!string.IsNullOrEmpty(alfaCompName))
                    {
                        // Creates new component in JIRA if syncComponentName is not empty and component does not exist in JIRA
                        bool createComponent = false;

                        // Check if already linked component exists in JIRA, if not create new component in JIRA
                        if (!string.IsNullOrEmpty(componentId))
                        {
                            // Components are looked up by project key, whereas versions use the
                            // project ID. The list is fetched again for every row.
                            ProjectComponent prjComp = _projectMgr.GetProjectComponents(projectKey).Find(x => x.Id.Equals(componentId));

                            if (prjComp == null)
                            {
                                // A stored component ID that JIRA no longer knows is replaced
                                // through the create path.
                                createComponent = true;
                            }
                        }
                        else
                        {
                            createComponent = true;
                        }

                        // Create Component in Jira
                        if (createComponent)
                        {
                            // This may reuse an existing component with the same name, compared
                            // case-insensitively.
                            string compId = CreateOrSaveComponent(alfaCompName, projectKey);

                            // The returned ID and the synced name are written to the instance, and
                            // a usage record ties the object to that component.
                            modInst.PutValue(intConn.ComponentIDClassProperty, compId);
                            modInst.PutValue(intConn.ComponentNameClassProperty, alfaCompName);

                            // Create integration usage record
                            JIRAContext.CreateOrSaveIntegrationConnUsageInstance(Cntx, intConn, l3ObjRef, compId, "JIRAComponent");
                        }

                        // Update component name in JIRA if exists and sync required
                        else
                        {
                            // The name is written to the model only when component updates are
                            // enabled.
                            if (CheckAndUpdateComponent(componentId, alfaCompName))
                            {
                                modInst.PutValue(intConn.ComponentNameClassProperty, alfaCompName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets level 3 dataset results
        /// </summary>
        /// <param name="intConn"></param>
        /// <param name="parentObjRef"></param>
        /// <param name="level3ClassStereotypes"></param>
        /// <returns></returns>
        private AlfaDataSet GetLevel3ObjectsDataSet(JIRADBConnection intConn, AlfaReference parentObjRef, AlfaStrArray level3ClassStereotypes)
        {
            // With no filter report set, every level-3 child of the given parent that matches the
            // stereotypes is returned.
            if (string.IsNullOrEmpty(intConn.Level3ObjectFilterReport))
            {
                AlfaSql queryL3 = GetLevel3ClassQuery(intConn.Level3PatternClass, intConn.ComponentIDClassProperty, intConn.SyncComponentNameClassProperty, parentObjRef.ToString(), level3ClassStereotypes, new List<string>());

                // Do not set contextual parameter
                return Cntx.ModelSource.GetDataSet(queryL3);
            }
            else
            {
                AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(intConn.Level3ObjectFilterReport);
                AlfaDataSet ds = AlfaUtils.GetReportDataSet(Cntx, report, 60000);

                // An empty report result means that no components are processed.
                if (ds.Count == 0)
                {
                    return new AlfaDataSet();
                }

                // Validate if report has valid column types
                AlfaClass clsL3 = Cntx.FindClassByName(intConn.Level3PatternClass);
                // The same first-row class check used for level 2 applies, here against the
                // level-3 class.
                if (!IsObjectFilterReportValid(ds, clsL3))
                {
                    throw new Exception(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.InvalidObjectFilterReport), report.Caption, clsL3.Caption));
                }

                // Creates list of objects to use for filtering -
                List<string> lstL3ObjRefs = new List<string>();
                foreach (AlfaDataSetRow row in ds.Rows)
                {
                    // References are formatted as SQL strings for the REFSTR IN list.
                    lstL3ObjRefs.Add(row.Reference.ToSqlString());
                }

                // Results must be children of the parent, match the stereotypes, and appear in the
                // report.
                AlfaSql queryL3 = GetLevel3ClassQuery(intConn.Level3PatternClass, intConn.ComponentIDClassProperty, intConn.SyncComponentNameClassProperty, parentObjRef.ToString(), level3ClassStereotypes, lstL3ObjRefs);

                return Cntx.ModelSource.GetDataSet(queryL3);
            }
        }

        /// <summary>
        /// Gets Level 3 class query
        /// </summary>
        /// <param name="level3Class"></param>
        /// <param name="level3ClassStereotypes"></param>
        /// <param name="parentObjRef"></param>
        /// <param name="allowedObjRefs"></param>
        /// <returns></returns>
        private AlfaSql GetLevel3ClassQuery(string level3Class, string componentIdProperty, string componentNameProperty, string parentObjRef, AlfaStrArray level3ClassStereotypes, List<string> allowedObjRefs)
        {
            AlfaSql queryL3 = null;
            string stereotypes = string.Empty;

            // Append Stereotypes
            if (level3ClassStereotypes.Count > 0)
            {
                StringBuilder sbStereo = new StringBuilder();
                foreach (string strStereo in level3ClassStereotypes)
                {
                    // Stereotypes are quoted and escaped the same way as at level 2, with single
                    // quotes doubled.
                    sbStereo.Append("'").Append(strStereo?.Replace("'", "''")).Append("',");
                }

                // Remove last ,
                sbStereo.Remove(sbStereo.Length - 1, 1);

                stereotypes = sbStereo.ToString();
            }

            // Each class uses its own parent column: LocalComponent uses Owner, PlatformElement
            // uses StandardPlatform, and Project uses Parent.
            switch (level3Class.ToUpperInvariant())
            {
                case "LOCALCOMPONENT":
                    queryL3 = new AlfaSql("LocalComponent", componentIdProperty + "," + componentNameProperty);

                    if (!string.IsNullOrEmpty(stereotypes))
                    {
                        // The clause is left open here and closed after the switch.
                        queryL3.Where = $"(AND Owner='{parentObjRef}' Stereotype IN ({stereotypes})";
                    }
                    else
                    {
                        queryL3.Where = "(AND Owner='" + parentObjRef + "'";
                    }

                    break;

                case "PLATFORMELEMENT":
                    queryL3 = new AlfaSql("PlatformElement", componentIdProperty + "," + componentNameProperty);

                    if (!string.IsNullOrEmpty(stereotypes))
                    {
                        // PlatformElement rows are tied to their parent through the
                        // StandardPlatform property.
                        queryL3.Where = $"(AND StandardPlatform='{parentObjRef}' Stereotype IN ({stereotypes})";
                    }
                    else
                    {
                        queryL3.Where = "(AND StandardPlatform='" + parentObjRef + "'";
                    }

                    break;
                case "PROJECT":
                    queryL3 = new AlfaSql("Project", componentIdProperty + "," + componentNameProperty);

                    if (!string.IsNullOrEmpty(stereotypes))
                    {
                        // A Project at level 3 is found through Parent, in the same way as at
                        // level 2.
                        queryL3.Where = $"(AND Parent='{parentObjRef}' Stereotype IN ({stereotypes})";
                    }
                    else
                    {
                        queryL3.Where = "(AND Parent='" + parentObjRef + "'";
                    }

                    break;
            }

            // Either branch closes the opening parenthesis. For example, owner R without
            // stereotypes or refs gives (AND Owner='R').
            if (allowedObjRefs.Count > 0)
            {
                queryL3.Where += string.Format(" REFSTR IN ({0}))", string.Join(",", allowedObjRefs));
            }
            else
            {
                queryL3.Where += ")";
            }

            return queryL3;
        }

        /// <summary>
        /// Creates component for given alfaComponentName
        /// </summary>
        /// <param name="alfaComponentName"></param>
        /// <param name="projectKey"></param>
        /// <returns></returns>
        private string CreateOrSaveComponent(string alfaComponentName, string projectKey)
        {
            // If component already exists, return that otherwise create new component
            ProjectComponent prjComp = _projectMgr.GetProjectComponents(projectKey).Find(x => x.Name.ToLowerInvariant().Equals(alfaComponentName.ToLowerInvariant()));

            // No component with this name exists regardless of case, so a new one is created under
            // the project key.
            if (prjComp == null)
            {
                ProjectComponent newComp = new ProjectComponent()
                {
                    Name = alfaComponentName,
                    ProjectKey = projectKey
                };

                // The ID that JIRA assigns is what the caller stores and records in the usage
                // record.
                return _projectMgr.CreateProjectComponent(newComp);
            }

            // An existing same-named component is reused, so its ID is linked even if its case
            // differs from the model name.
            return prjComp.Id;
        }

        /// <summary>
        /// Check for updates, and updates if necessary
        /// </summary>
        /// <param name="componentId"></param>
        /// <param name="alfaComponentName"></param>
        /// <returns>They are updatable</returns>
        private bool CheckAndUpdateComponent(string componentId, string alfaComponentName)
        {
            // Returning false stops the caller from writing the component name.
            if (!_config.ExportSettings.UpdateJIRAObjectsOnSync)
            {
                return false;
            }

            ProjectComponent prjComp = _projectMgr.GetProjectComponent(componentId);

            // JIRA is called only for a case-sensitive difference. The method returns true whether
            // or not a rename happened.
            if (!prjComp.Name.Equals(alfaComponentName))
            {
                prjComp.Name = alfaComponentName;
                _projectMgr.EditProjectComponent(prjComp);
            }

            return true;
        }
    }
}
