/*
 * Handles the profile screen of a component object in JIRA terms. OnInitObject creates a JIRA
 * component integration manager, stores it in jiraManager and lets it set the buttons.
 * OnExecuteAction sends the two sync actions to that manager and passes every other action to the
 * base class.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
    public class COML_ProfileHandler: ObjectProfileHandler_30
    {
        /// <summary>
        /// Needs OnInitObject to have run before the sync actions in OnExecuteAction use it.
        /// </summary>
        private JIRAIntegrationManagerBase jiraManager;

        [AlfaMethod("PresentationObjectHandler","OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);

            AlfaExtensionManager extensionManager;
            extensionManager = new AlfaExtensionManager(Cntx.ModelSource);
            extensionManager.ReadXml();
            List<string> emItems = new List<string>();
            // An exception from creating the manager or from EnableButtons is caught here, so
            // OnInitObject still returns normally after the base class has initialised the object.
            // If creation throws, jiraManager is not assigned.
            try
            {
                jiraManager = extensionManager.CreateSolutionManager<JIRAIntegrationManagerBase>(AlfaExtensions.JIRA, "JIRAComponentIntegrationManager", true);
                jiraManager?.EnableButtons(anObject);
            }
            catch(Exception ex)
            {
                emItems.Add(ex.Message);
            }

        }

        [AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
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
