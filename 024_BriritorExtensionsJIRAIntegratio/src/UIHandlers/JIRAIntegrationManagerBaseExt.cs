/*
 * Shared base for the JIRA integration UI managers. It holds the project manager, config and
 * export manager that subclasses fill, and provides data sync and relink checks.
 * SynchronizeWithJIRAData reads the object's first connection and registers one event per sync
 * event template, passing the object reference as @BASE. The two IsL…ObjLinkedToDifferentProject
 * helpers check whether a lower-level object's own connection points to another project. When it
 * points to the same project and data connection, they clear the stored project values (and, for
 * level 3, the version values) and report false.
 */
using System;
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using AlfaCore.Events;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Managers;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using System.Net.Http;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.JIRAIntegration.UIHandlers
{
    public abstract class JIRAIntegrationManagerBaseExt : JIRAIntegrationManagerBase
    {
        /// <summary>
        /// _projectMgr and _exportMgr are assigned by subclasses; _config is assigned by them or
        /// through SetConfig.
        /// </summary>
        protected JiraProjectManager _projectMgr;
        protected JIRAIntegrationConfig _config;
        protected ExportManager _exportMgr;
        
        /// <summary>
        /// Lets a creating handler pass its loaded config to this manager instead of having it
        /// reload.
        /// </summary>
        public void SetConfig(JIRAIntegrationConfig config)
        {
            _config = config;
        }

        public override void SynchronizeWithJIRAData(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            IntegrationConnectionUsageArray lstConnections = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, anObject.BaseReference);
            JIRADBConnection dbConnection = JIRAContext.GetIntegrationConnection(Cntx, lstConnections[0].Connection);

            // With no templates, a message naming the connection is shown and nothing is queued.
            if (dbConnection.SyncEventTemplates.Count == 0)
            {
                anInfo.NextOperation = ButtonOperation.Refresh;
                anInfo.Message = String.Format(ExtensionsTr.Tr(Constants.Messages.Info.NoEventTemplatesFound), dbConnection.Name);
                return;
            }

            foreach (string evntTemplate in dbConnection.SyncEventTemplates)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // Each registered event gets @BASE set to the object's reference as an SQL string.
                dic.Add("@BASE", anObject.BaseReference.ToSqlString());
                Cntx.ModelSource.EventManager.RegisterEvent(evntTemplate, anObject.BaseReference, anObject.ContextReference, null,
                                                            dic, String.Empty, default(DateTime), 0, false, EventTriggerTypes.BRIRITOR);
            }
            anInfo.NextOperation = ButtonOperation.Refresh;
            anInfo.Message = ExtensionsTr.Tr(Constants.Messages.Info.EventsQueuedSucessfully);
        }

        /// <summary>
        /// Returns false when the object has no usage records or when its connection has a level-1
        /// pattern class. Otherwise it compares the object's stored project ID, and the
        /// connection's data connection, with the root's values. A match on both clears the project
        /// ID, name and key on the instance and returns false; any mismatch returns true.
        /// </summary>
        protected bool IsL2ObjLinkedToDifferentProject(AlfaReference l2ObjRef, string rootProjectId, string rootDataConn)
        {
            IntegrationConnectionUsageArray lstConnections = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, l2ObjRef);
            if (lstConnections.Count == 0)
            {
                return false;
            }
            AlfaReference refConn = lstConnections[0].Connection;
            JIRADBConnection conn = JIRAContext.GetIntegrationConnection(Cntx, refConn);
            if (String.IsNullOrEmpty(conn.Level1PatternClass))
            {                
                string l2ProjectId = Cntx.GetStrValue(l2ObjRef, conn.ProjectIDClassProperty);
                if (l2ProjectId.Equals(rootProjectId) && conn.DataConnection.Equals(rootDataConn))
                {
                    AlfaInstance instance = Cntx.GetInstance(l2ObjRef);
                    instance.ClearValue(conn.ProjectIDClassProperty, false);
                    instance.ClearValue(conn.ProjectNameClassProperty, false);
                    instance.ClearValue(conn.ProjectKeyClassProperty, false);
                    return false;
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Same check for level-3 objects, applied only when both the level-1 and level-2 pattern
        /// classes are empty; a match also clears the version ID and name.
        /// </summary>
        protected bool IsL3ObjLinkedToDifferentProject(AlfaReference l3ObjRef, string rootProjectId, string rootDataConn)
        {
            IntegrationConnectionUsageArray lstConnections = JIRAContext.GetIntegrationConnectionUsageRecords(Cntx, l3ObjRef);
            if (lstConnections.Count == 0)
            {
                return false;
            }
            AlfaReference refConn = lstConnections[0].Connection;
            JIRADBConnection conn = JIRAContext.GetIntegrationConnection(Cntx, refConn);
            if (String.IsNullOrEmpty(conn.Level1PatternClass) && String.IsNullOrEmpty(conn.Level2PatternClass))
            {
                string l3ProjId = Cntx.GetStrValue(l3ObjRef, conn.ProjectIDClassProperty);
                if (l3ProjId.Equals(rootProjectId) && conn.DataConnection.Equals(rootDataConn))
                {
                    AlfaInstance instance = Cntx.GetInstance(l3ObjRef);
                    instance.ClearValue(conn.ProjectIDClassProperty, false);
                    instance.ClearValue(conn.ProjectNameClassProperty, false);
                    instance.ClearValue(conn.ProjectKeyClassProperty, false);
                    instance.ClearValue(conn.VersionIDClassProperty, false);
                    instance.ClearValue(conn.VersionNameClassProperty, false);
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
