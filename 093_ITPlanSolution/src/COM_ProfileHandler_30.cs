/*
 * Drives the profile screen of a component object with versions and a vendor product link.
 * OnInitObject creates a JIRA version manager in jiraManager, which OnExecuteAction uses for the
 * two sync actions. OnGetProfileData enables CreateNewVersion only while no NextVersion exists,
 * and the two product-assign buttons only while VendorProduct is empty. OnCreateInstance and
 * OnAddInstance carry out those actions through a component manager or by adding the relation
 * directly. OnAfterEdit decides whether the new version is opened for viewing. The action handlers
 * record exceptions in anObject.ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COM_ProfileHandler_30: ObjectProfileHandler_30
    {
        /// <summary>
        /// Set only by OnInitObject, so the JIRA sync actions depend on that call having come
        /// first.
        /// </summary>
        private JIRAIntegrationManagerBase jiraManager;
        public COM_ProfileHandler_30()
        {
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
                "JIRAVersionIntegrationManager",
                true);

            jiraManager?.EnableButtons(anObject);

        }

        [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public override void OnGetProfileData(AlfaPresentationProfile anObject)
        {
            base.OnGetProfileData(anObject);
            AlfaReference refVal = Cntx.GetRefValue(anObject.BaseReference,"NextVersion");
            AlfaButton button = anObject.FindButtonByName("CreateNewVersion");
            if(button != null)
                button.Enabled = (refVal.IsEmpty);

            // Both assign buttons test the same VendorProduct relation. Assigning either product
            // type therefore disables both.
            refVal = Cntx.GetRefValue(anObject.BaseReference,"VendorProduct");
            button = anObject.FindButtonByName("AssignTechnopediaSWProduct");
            if(button != null)
                button.Enabled = (refVal.IsEmpty);
            button = anObject.FindButtonByName("AssignTechnopediaHWProduct");
            if(button != null)
                button.Enabled = (refVal.IsEmpty);
        }

        [AlfaMethod("PresentationObjectHandler","OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
        {
            try
            {
                switch(anInfo.Name)
                {
                    case "CreateNewVersion":
                        SolutionFactory.CreateComponentManager(Cntx).CreateNewVersion(anObject.BaseReference,anInfo.Reference);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler","OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch(anInfo.Name)
                {
                    case "AssignTechnopediaSWProduct":
                    case "AssignTechnopediaHWProduct":
                        // The SW and HW actions store the chosen product under the same
                        // VendorProduct relation.
                        Cntx.AddRelation(anObject.BaseReference,"VendorProduct",anInfo.Reference);
                        break;
                }
            }
            catch(Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler","OnAfterEdit")]
        public override void OnAfterEdit(AlfaPresentationProfile anObject, AlfaActionInfo anInfo,Boolean bRes)
        {
            try
            {
                if (anInfo.Name == "CreateNewVersion")
                {
                    AlfaReference refVal = anInfo.Reference;
                    // Same test as for new application versions. A failed edit returns early,
                    // skipping the base class, unless it was an Edit whose target row still
                    // exists. Otherwise the next step switches to View with the default view and
                    // no rescan.
                    if (!bRes && ( anInfo.Operation != ButtonOperation.Edit || 
                        AlfaDataSet.IsNullOrEmpty(Cntx.GetDataSet (new AlfaSelectSql( Cntx.GetClassName(refVal) ,refVal, "")))))
                            return;
                    anInfo.NextOperation = ButtonOperation.View;
                    anInfo.View = "";
                    anInfo.RescanAfterExecution = false;
                }
                else
                    base.OnAfterEdit(anObject,anInfo,bRes);
            }
            catch(Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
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
