/*
 * Handles JIRA component integration for one object: which component buttons to show, and pushing
 * the object's component name to JIRA. EnableButtons reloads the export config. It matches the
 * object's class and stereotype against connections whose level-1 and level-2 pattern classes are
 * empty and whose level-3 pattern class equals the object's class. SynchronizeWithJIRAStructure
 * reads the component ID and name through the property names configured on the object's first
 * connection. It then builds a JiraProjectManager for that connection's data connection and
 * renames the JIRA component when sync updates are enabled. Data sync comes from the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Managers;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using System.Net.Http;
using Briritor.Extensions.Helpers;
using Newtonsoft.Json.Linq;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    [AlfaClass("SolutionManagerHandler", "JIRAComponentIntegrationManager")]
    public class JIRAComponentIntegrationManager : JIRAIntegrationManagerBaseExt
    {
        public override void EnableButtons(AlfaPresentationObject anObject)
        {
            // _config is filled here, or through SetConfig when another handler creates this
            // manager; CreateProjectManager and CheckAndUpdateComponent read it.
            _exportMgr = new ExportManager(Cntx);
            _config = _exportMgr.GetConfig();
            string className = String.Empty;
            string stereotype = AlfaUtils.GetObjectClassAndStereotype(Cntx, anObject.BaseReference, out className);

            List<JIRADBConnection> lstDBConnections = JIRAContext.GetIntegrationConnections(Cntx);
            bool enableButtons = false;
            // Objects of class Project are matched against the level-3 project stereotypes; any
            // other class is matched against the level-3 pattern class stereotypes.
            if (className.Equals("Project"))
            {
                enableButtons = IsIntegrationEnabledForLevel3ProjectStereotype(lstDBConnections, className, stereotype);
            }
            else
            {
                enableButtons = IsIntegrationEnabledForLevel3ClassStereotype(lstDBConnections, className, stereotype);
            }
            
            AlfaButton btnLinkToJIRAProjectCmpnt = anObject.FindButtonByName("LinkToJIRAProjectComponent");
            AlfaButton btnSync = anObject.FindButtonByName("SyncWithJIRAStructure");
            AlfaButton btnSyncData = anObject.FindButtonByName("SyncWithJIRAData");
            if (btnLinkToJIRAProjectCmpnt != null) btnLinkToJIRAProjectCmpnt.Visible = enableButtons;
            // Both sync buttons also need an existing link to a connection of class
            // JIRA_DBConnection.
            if (btnSyncData != null) btnSyncData.Visible = enableButtons && IsLinkedToJiraObject(anObject.BaseReference);
            if (btnSync != null)
            {
                btnSync.Visible = enableButtons && IsLinkedToJiraObject(anObject.BaseReference);
            }
        }
        
        /// <summary>
        /// An empty level-3 project stereotype list accepts any stereotype: a connection with
        /// level-3 class Project and no stereotypes enables every Project object.
        /// </summary>
        private bool IsIntegrationEnabledForLevel3ProjectStereotype(List<JIRADBConnection> dbConnections, string className, string stereotype)
        {
            return dbConnections.Any(x => String.IsNullOrEmpty(x.Level1PatternClass) 
                                            && String.IsNullOrEmpty(x.Level2PatternClass)
                                            && x.Level3PatternClass.Equals(className)
                                            && (x.Level3ProjectStereotypes.Count == 0 
                                                || x.Level3ProjectStereotypes.Contains(stereotype)));
        }
        
        /// <summary>
        /// Same rule as for projects, but it uses the pattern class stereotype list, where an empty
        /// list again accepts any stereotype.
        /// </summary>
        private bool IsIntegrationEnabledForLevel3ClassStereotype(List<JIRADBConnection> dbConnections, string className, string stereotype)
        {
            return dbConnections.Any(x => String.IsNullOrEmpty(x.Level1PatternClass)
                                            && String.IsNullOrEmpty(x.Level2PatternClass)
                                            && x.Level3PatternClass.Equals(className)
                                            && (x.Level3PatternClassStereotypes.Count == 0
                                                || x.Level3PatternClassStereotypes.Contains(stereotype)));
        }
        
        /// <summary>
        /// Uses IntegrationConnectionManager's object connections rather than the JIRA usage
        /// records, and accepts any connection of class JIRA_DBConnection.
        /// </summary>
        private bool IsLinkedToJiraObject(AlfaReference alfaRef)
        {
            IntegrationConnectionUsageArray lstConnections = IntegrationConnectionManager.GetObjectConnections(Cntx, alfaRef);
            if (lstConnections.Count > 0)
            {
                return lstConnections.Any(x => x.ConnectionClass.Equals("JIRA_DBConnection"));
            }
            return false;
        }

        public override void SynchronizeWithJIRAStructure(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // With no usage records the method returns without setting a message or a refresh.
                IntegrationConnectionUsageArray lstConnections = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, anObject.BaseReference);
                if (lstConnections.Count == 0)
                {
                    return;
                }
                // Only the first usage record's connection is used; its configured property names
                // locate the component ID and the name to sync.
                AlfaReference refConn = lstConnections[0].Connection;
                JIRADBConnection conn = JIRAContext.GetIntegrationConnection(Cntx, refConn);

                string componentId = Cntx.GetStrValue(anObject.BaseReference, conn.ComponentIDClassProperty);
                string alfaComponentName = Cntx.GetStrValue(anObject.BaseReference, conn.SyncComponentNameClassProperty);
                string dataConn = Cntx.GetStrValue(refConn, "DataConnection");
                // Must run before CheckAndUpdateComponent, which calls _projectMgr.
                this.CreateProjectManager(dataConn);
                if (this.CheckAndUpdateComponent(componentId, alfaComponentName))
                {
                    // The local component-name property is written only when
                    // CheckAndUpdateComponent reports that updates are enabled.
                    Cntx.PutValue(anObject.BaseReference, conn.ComponentNameClassProperty, alfaComponentName);
                }
                

                anInfo.NextOperation = ButtonOperation.Refresh;
                anInfo.Message = ExtensionsTr.Tr(Constants.Messages.Info.SyncWithStructureCompletedSucessfully);
            }
            catch (IntegrationException exp)
            {
                // Integration errors are rethrown as a plain Exception whose message includes the
                // response details.
                throw new Exception(exp.GetErrorMessageIncludingResponse());
            }
        }
        
        private void CreateProjectManager(string dataConnName)
        {
            // The named data connection is validated against the config before the integration
            // context is built from it.
            _config.ValidateDataConnection(dataConnName);
            IntegrationContext ctx = new IntegrationContext(_config.GetDataConnectionByName(dataConnName), _config);
            _projectMgr = new JiraProjectManager(ctx);
        }
        
        /// <summary>
        /// Returns false without contacting JIRA when UpdateJIRAObjectsOnSync is off. Otherwise it
        /// fetches the component, edits it only if the names differ, and returns true even when
        /// nothing changed, so the caller still copies the name locally.
        /// </summary>
        private bool CheckAndUpdateComponent(string componentId, string alfaComponentName)
        {
            if (!_config.ExportSettings.UpdateJIRAObjectsOnSync)
            {
                return false;
            }
            ProjectComponent jiraCmpnt = _projectMgr.GetProjectComponent(componentId);
            // string.Equals compares ordinally, so a change in letter case alone triggers an edit.
            if (!jiraCmpnt.Name.Equals(alfaComponentName))
            {
                jiraCmpnt.Name = alfaComponentName;
                _projectMgr.EditProjectComponent(jiraCmpnt);
            }
            return true;
        }
    }
    
}
