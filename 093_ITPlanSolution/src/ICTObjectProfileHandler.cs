/*
 * Handles the profile screen of a project-type object. OnInitObject creates a JIRA project
 * integration manager, stores it in jiraManager and lets it adjust buttons. OnExecuteAction routes
 * the two sync actions to that manager and everything else to the base class. OnGetProfileData
 * also creates a TechnopediaManager once and uses its IsActive flag to set buttons through
 * VP_ProfileHandler.EnableButtons.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    public class ICTObjectProfileHandler : ObjectProfileHandler_30
    {
        /// <summary>
        /// Created lazily on the first OnGetProfileData and then kept for the handler's lifetime.
        /// </summary>
        private TechnopediaManager tpMngr;

        /// <summary>
        /// Set in OnInitObject and possibly null there; OnExecuteAction's sync cases need it
        /// assigned.
        /// </summary>
        private JIRAIntegrationManagerBase jiraManager;

        public ICTObjectProfileHandler()
        {

        }

        [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public override void OnGetProfileData(AlfaPresentationProfile anObject)
        {
            base.OnGetProfileData(anObject);
            // Because the null check guards both lines, the buttons are set from IsActive only on
            // the first data load; later loads skip the call.
            if (tpMngr == null)
            {
                tpMngr = new TechnopediaManager(Cntx);
                VP_ProfileHandler.EnableButtons(anObject, tpMngr.IsActive);
            }
        }

        [AlfaMethod("PresentationObjectHandler","OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);

            AlfaExtensionManager extensionManager;
            extensionManager = new AlfaExtensionManager(Cntx.ModelSource);
            extensionManager.ReadXml();
            jiraManager = extensionManager.CreateSolutionManager<JIRAIntegrationManagerBase>(
                AlfaExtensions.JIRA,
                "JIRAProjectIntegrationManager",
                true);

            jiraManager?.EnableButtons(anObject);

        }

        [AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
        {
            try
            {
                switch(anInfo.Name)
                {
                    case "SyncWithJIRAStructure":
                                jiraManager.SynchronizeWithJIRAStructure(anObject,anInfo);
                                break;
                    case "SyncWithJIRAData":
                                jiraManager.SynchronizeWithJIRAData(anObject,anInfo);
                                break;
                    default:
                                base.OnExecuteAction(anObject,anInfo);
                                break;
                }
            }
            catch(Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
