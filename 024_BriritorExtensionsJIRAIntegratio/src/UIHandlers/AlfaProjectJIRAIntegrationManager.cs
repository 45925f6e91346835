/*
 * Shows or hides the JIRA link and sync buttons on a solution-manager object, and routes sync
 * actions to a manager for the object's level. EnableButtons reloads the export config and reads
 * the object's stereotype. It checks the stereotype against every JIRA connection's level 1, 2 and
 * 3 project stereotypes, then asks whether the object already has usage records under the
 * JIRAProject, JIRAVersion or JIRAComponent use case. Both sync actions read the UseCase of the
 * object's first usage record. They hand off to a project, version or component manager, which
 * gets this handler's context and the _config field that EnableButtons fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Managers;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using System.Net.Http;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    [AlfaClass("SolutionManagerHandler", "AlfaProjectJIRAIntegrationManager")]
    public class AlfaProjectJIRAIntegrationManager : JIRAIntegrationManagerBaseExt
    {
        
        public override void EnableButtons(AlfaPresentationObject anObject)
        {
            // The config is reloaded on every call and kept in _config; GetJIRAIntegrationManager
            // later passes it to the manager it creates, so sync actions depend on this having run
            // first.
            _exportMgr = new ExportManager(Cntx);
            _config = _exportMgr.GetConfig();
            string className = String.Empty;
            // className is filled as an out value, but this method only uses the stereotype.
            string stereotype = AlfaUtils.GetObjectClassAndStereotype(Cntx, anObject.BaseReference, out className);

            List<JIRADBConnection> lstDBConnections = JIRAContext.GetIntegrationConnections(Cntx);
            AlfaButton btnLinkToJIRAProject = anObject.FindButtonByName("LinkToJIRAProject");
            AlfaButton btnLinkToJIRAProjectVsn = anObject.FindButtonByName("LinkToJIRAProjectVersion");
            AlfaButton btnLinkToJIRAProjectComponent = anObject.FindButtonByName("LinkToJIRAProjectComponent");
            AlfaButton btnSync = anObject.FindButtonByName("SyncWithJIRAStructure");
            AlfaButton btnSyncData = anObject.FindButtonByName("SyncWithJIRAData");
            // The three level checks are independent of each other; only the version and component
            // checks skip connections whose higher-level pattern classes are set.
            bool canIntegrate1 = CanIntegrateWithJIRAProject(lstDBConnections, stereotype);
            bool canIntegrate2 = CanIntegrateWithJIRAProjectVersion(lstDBConnections, stereotype);
            bool canIntegrate3 = CanIntegrateWithJIRAProjectComponent(lstDBConnections, stereotype);
            bool isLinked1 = IsLinkedToJiraProject(anObject.BaseReference);
            bool isLinked2 = IsLinkedToJiraProjectVersion(anObject.BaseReference);
            bool isLinked3 = IsLinkedToJiraProjectComponent(anObject.BaseReference);
            // A link button is hidden once the object is linked at a different level. For example,
            // an object with a JIRAVersion usage record has isLinked2 true, which hides the
            // project and component link buttons but leaves the version link button governed only
            // by canIntegrate2.
            if (btnLinkToJIRAProject != null) btnLinkToJIRAProject.Visible = canIntegrate1 && !(isLinked2 || isLinked3);
            if (btnLinkToJIRAProjectVsn != null) btnLinkToJIRAProjectVsn.Visible = canIntegrate2 && !(isLinked1 || isLinked3);
            if (btnLinkToJIRAProjectComponent != null) btnLinkToJIRAProjectComponent.Visible = canIntegrate3 && !(isLinked1 || isLinked2);
            
            // The first matching level wins: when the project-level conditions hold, the project
            // caption is used even if the version or component conditions also hold.
            if (btnSync != null)
            {
                // Reset to hidden first, so a Visible state from an earlier call cannot survive
                // when no level matches.
                btnSync.Visible = false;
                if (canIntegrate1 && isLinked1)
                {
                    btnSync.Visible = true;
                    btnSync.Caption = ExtensionsTr.Translate("Synchronize with JIRA Project Structure...", true);
                }
                else if (canIntegrate2 && isLinked2)
                {
                    btnSync.Visible = true;
                    btnSync.Caption = ExtensionsTr.Translate("Synchronize with JIRA Project Version Structure...", true);
                }
                else if (canIntegrate3 && isLinked3)
                {
                    btnSync.Visible = true;
                    btnSync.Caption = ExtensionsTr.Translate("Synchronize with JIRA Project Component Structure...", true);
                }
            }
            
            // The data sync button follows the same project, version, component precedence as the
            // structure sync button above.
            if (btnSyncData != null)
            {
                btnSyncData.Visible = false;
                if (canIntegrate1 && isLinked1)
                {
                    btnSyncData.Visible = true;
                    btnSyncData.Caption = ExtensionsTr.Translate("Synchronize with JIRA Project Data...", true);
                }
                else if (canIntegrate2 && isLinked2)
                {
                    btnSyncData.Visible = true;
                    btnSyncData.Caption = ExtensionsTr.Translate("Synchronize with JIRA Project Version Data...", true);
                }
                else if (canIntegrate3 && isLinked3)
                {
                    btnSyncData.Visible = true;
                    btnSyncData.Caption = ExtensionsTr.Translate("Synchronize with JIRA Project Component Data...", true);
                }
            }
        }
        
        /// <summary>
        /// True when any connection lists the stereotype among its level-1 project stereotypes; an
        /// empty connection list gives false.
        /// </summary>
        private bool CanIntegrateWithJIRAProject(List<JIRADBConnection> dbConnections, string stereotype)
        {
            return dbConnections.Any(x => x.Level1ProjectStereotypes.Contains(stereotype));
        }
        
        private bool CanIntegrateWithJIRAProjectVersion(List<JIRADBConnection> dbConnections, string stereotype)
        {
            // Only connections whose level-1 pattern class is empty are considered for
            // version-level linking.
            return dbConnections.Any(x => String.IsNullOrEmpty(x.Level1PatternClass) && x.Level2ProjectStereotypes.Contains(stereotype));
        }
        
        private bool CanIntegrateWithJIRAProjectComponent(List<JIRADBConnection> dbConnections, string stereotype)
        {
            // Both the level-1 and level-2 pattern classes must be empty before a connection's
            // level-3 project stereotypes are checked.
            return dbConnections.Any(x => String.IsNullOrEmpty(x.Level1PatternClass) && String.IsNullOrEmpty(x.Level2PatternClass) && x.Level3ProjectStereotypes.Contains(stereotype));
        }
        
        private bool IsLinkedToJiraProject(AlfaReference alfaRef)
        {
            // The object counts as linked when at least one usage record exists for it under the
            // JIRAProject use case; the version and component checks below differ only in the
            // use-case name.
            IntegrationConnectionUsageArray lstConnections = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, alfaRef, "JIRAProject");            
            return lstConnections.Count > 0;
        }
        
        private bool IsLinkedToJiraProjectVersion(AlfaReference alfaRef)
        {
            IntegrationConnectionUsageArray lstConnections = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, alfaRef, "JIRAVersion");
            return lstConnections.Count > 0;
        }
        
        private bool IsLinkedToJiraProjectComponent(AlfaReference alfaRef)
        {
            IntegrationConnectionUsageArray lstConnections = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, alfaRef, "JIRAComponent");
            return lstConnections.Count > 0;
        }
        
        /// <summary>
        /// The manager is picked from the object's first usage record; SynchronizeWithJIRAData uses
        /// the same selection.
        /// </summary>
        public override void SynchronizeWithJIRAStructure(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            JIRAIntegrationManagerBase syncMgr = GetJIRAIntegrationManager(anObject.BaseReference);
            syncMgr.SynchronizeWithJIRAStructure(anObject, anInfo);
        }
        
        private JIRAIntegrationManagerBase GetJIRAIntegrationManager(AlfaReference objRef)
        {
            // These usage records are fetched without a use-case filter, unlike the IsLinked
            // checks.
            IntegrationConnectionUsageArray lstConnections = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, objRef);
            // Only the UseCase string of the first usage record decides which manager handles the
            // object.
            string useCase = Cntx.GetStrValue(lstConnections[0].Reference, "UseCase");
            switch (useCase)
            {
                case "JIRAProject":
                {
                    // Each branch builds a fresh manager and gives it this handler's context and
                    // the _config loaded in EnableButtons.
                    JIRAProjectIntegrationManager mgr = new JIRAProjectIntegrationManager();
                    mgr.SetContext(Cntx);
                    mgr.SetConfig(_config);
                    return mgr;
                }
                case "JIRAVersion":
                {
                    JIRAVersionIntegrationManager mgr = new JIRAVersionIntegrationManager();
                    mgr.SetContext(Cntx);
                    mgr.SetConfig(_config);
                    return mgr;
                }
                case "JIRAComponent":
                {
                    JIRAComponentIntegrationManager mgr = new JIRAComponentIntegrationManager();
                    mgr.SetContext(Cntx);
                    mgr.SetConfig(_config);
                    return mgr;
                }
                // Any other UseCase value returns null.
                default:
                    return null;
            }
        }
        
        public override void SynchronizeWithJIRAData(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            JIRAIntegrationManagerBase syncMgr = GetJIRAIntegrationManager(anObject.BaseReference);
            syncMgr.SynchronizeWithJIRAData(anObject, anInfo);
        }
    }
}
