/*
 * Drives the profile screen of an object that can have versions and variants. OnInitObject builds
 * a JIRA manager and keeps it in jiraManager, which OnExecuteAction later uses for the two JIRA
 * sync actions. OnGetProfileData turns buttons on or off from the VariantOf, NextVersion and
 * PreviousVersion relations. The other handlers dispatch on the action name to create versions,
 * link or release a variant, or pick the view to open after an edit. The action handlers catch
 * exceptions and record them in anObject.ErrorState instead of letting them escape to the caller.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class APP_ProfileHandler_30: ObjectProfileHandler_30
    {
        /// <summary>
        /// Assigned only in OnInitObject and may be null there, as the ?. call shows; the JIRA sync
        /// cases in OnExecuteAction need OnInitObject to have run on this handler first.
        /// </summary>
        private JIRAIntegrationManagerBase jiraManager;
        public APP_ProfileHandler_30()
        {
            
        }

        [AlfaMethod("PresentationObjectHandler","OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);

            AlfaExtensionManager extensionManager;
            extensionManager = new AlfaExtensionManager(Cntx.ModelSource);
            // The extension definitions are read from the context's model source before a solution
            // manager is requested from them.
            extensionManager.ReadXml();
            jiraManager = extensionManager.CreateSolutionManager<JIRAIntegrationManagerBase>(
                AlfaExtensions.JIRA,
                "JIRAVersionIntegrationManager",
                true);

            // When the JIRA manager exists it adjusts the object's buttons itself; when it is null
            // this step is skipped.
            jiraManager?.EnableButtons(anObject);
        }

        [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public override void OnGetProfileData(AlfaPresentationProfile anObject)
        {
            base.OnGetProfileData(anObject);
            AlfaButton button = null;
            // With no VariantOf parent, UpgradeVariant is hidden, MakeAsVariant is enabled and
            // ReleaseVariant is disabled. With a parent, MakeAsVariant and ReleaseVariant swap,
            // and UpgradeVariant keeps whatever state the base class gave it. refVal is read again
            // below, so the version buttons also depend on it.
            AlfaReference refVal = Cntx.GetRefValue(anObject.BaseReference,"VariantOf");
            if(refVal.IsEmpty)
            {
                button = anObject.FindButtonByName("UpgradeVariant");
                if(button != null)
                    button.Visible = false;
                button = anObject.FindButtonByName("MakeAsVariant");
                if(button != null)
                    button.Enabled = true;
                button = anObject.FindButtonByName("ReleaseVariant");
                if(button != null)
                    button.Enabled = false;
            }
            else
            {
                button = anObject.FindButtonByName("MakeAsVariant");
                if(button != null)
                    button.Enabled = false;
                button = anObject.FindButtonByName("ReleaseVariant");
                if(button != null)
                    button.Enabled = true;
            }

            // refPrevVal holds the NextVersion relation. Example: an object with no parent and no
            // NextVersion enables CreateNewVersion and disables CreateNewVersionPredecessor; once
            // NextVersion is set the two swap. A variant (refVal not empty) disables every version
            // button.
            AlfaReference refPrevVal = Cntx.GetRefValue(anObject.BaseReference,"NextVersion");
            button = anObject.FindButtonByName("CreateNewVersion");
            if(button != null)
                button.Enabled = (refPrevVal.IsEmpty && refVal.IsEmpty);
            
            button = anObject.FindButtonByName("CreateNewVersionPredecessor");
            if(button != null)
                button.Enabled = (!refPrevVal.IsEmpty && refVal.IsEmpty);

            button = anObject.FindButtonByName("CreateNewVersionSuccessor");
            if(button != null)
                {
                    // refNextVal is read from PreviousVersion and only when the successor button
                    // exists, so CreateNewVersionSuccessor is enabled only for a non-variant that
                    // already has a previous version.
                    AlfaReference refNextVal = Cntx.GetRefValue(anObject.BaseReference,"PreviousVersion");
                    button.Enabled = (!refNextVal.IsEmpty && refVal.IsEmpty);
                }
        }

        [AlfaMethod("PresentationObjectHandler","OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
        {
            try
            {
                // Each case builds a new application manager from Cntx and passes it the current
                // object and the reference the action supplied. The two interim cases differ only
                // in the last argument: true for a predecessor, false for a successor. Unknown
                // action names do nothing and do not reach the base class.
                switch(anInfo.Name)
                {
                    case "CreateNewVersion":
                        SolutionFactory.CreateApplicationManager(Cntx).CreateNewVersion(anObject.BaseReference,anInfo.Reference);
                        break;
                    case "CreateNewVariant":
                        SolutionFactory.CreateApplicationManager(Cntx).CreateNewVariant(anObject.BaseReference,anInfo.Reference,"Var");
                        break;
                    case "CreateNewVersionPredecessor":
                        SolutionFactory.CreateApplicationManager(Cntx).CreateNewInterimVersion(anObject.BaseReference,anInfo.Reference,true);
                        break;
                    case "CreateNewVersionSuccessor":
                        SolutionFactory.CreateApplicationManager(Cntx).CreateNewInterimVersion(anObject.BaseReference,anInfo.Reference,false);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler","OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For UpgradeVariant the base OnBeforeEdit is not called. The parent found through
                // VariantOf is put into Globals under "MergeWithObject". An object without a
                // parent gets a translated error in ErrorState instead.
                if(anInfo.Name == "UpgradeVariant")
                {
                    AlfaReference refVal = Cntx.GetRefValue(anObject.BaseReference,"VariantOf");
                    if(refVal.IsEmpty)
                        throw new AlfaSolutionException(SolTr.Translate("The application has no parent application."));
                    else
                        anObject.Globals["MergeWithObject"] = refVal;
                }
                else
                    base.OnBeforeEdit(anObject,anInfo);
            }
            catch(Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler","OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if(anInfo.Name == "MakeAsVariant")
                {
                    // Collects the objects linked to the current one through VariantOf in both
                    // directions, then refuses a target already in that set. Example: if A is
                    // already a variant of B, making B a variant of A finds A in the set and
                    // throws.
                    AlfaRefArray arr = Cntx.GetAllObjectsRecursiveBack(anObject.BaseReference,"VariantOf");
                    arr.Adjoin(Cntx.GetAllObjectsRecursive(anObject.BaseReference,"VariantOf"));
                    if(arr.Contains(anInfo.Reference))
                        throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the variant structure."));

                    var instance = Cntx.GetInstanceForUpdate(anObject.BaseReference);
                    Cntx.AddRelation(instance.Reference,"VariantOf",anInfo.Reference);
                    // The object takes its stereotype from the new parent, and SetStereotypeAndID
                    // is given the instance fetched for update just above.
                    string stereotype = Cntx.GetStrValue(anInfo.Reference,"Stereotype");
                    Cntx.SetStereotypeAndID(instance,stereotype);
                    
                }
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
                    case "ReleaseVariant":
                                // An object that has no VariantOf parent is left as it is;
                                // otherwise that one relation is removed.
                                AlfaInstance inst = Cntx.GetInstanceForUpdate(anObject.BaseReference);
                                AlfaReference refVal = Cntx.GetRefValue(inst,"VariantOf");
                                if(refVal.IsEmpty)
                                    break;
                                Cntx.RemoveRelation(inst.Reference,"VariantOf",refVal);
                                break;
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

        [AlfaMethod("PresentationObjectHandler","OnAfterEdit")]
        public override void OnAfterEdit(AlfaPresentationProfile anObject, AlfaActionInfo anInfo,Boolean bRes)
        {
            try
            {
                switch (anInfo.Name)
                {
                    default:
                        base.OnAfterEdit(anObject,anInfo,bRes);
                        break;
                    case "CreateNewVariant":
                    case "CreateNewVersion":
                        {
                            AlfaReference refVal = anInfo.Reference;
                            // The screen stays as it is when the edit failed and either it was not
                            // an Edit operation or no row for the target reference can be
                            // selected. In that case base.OnAfterEdit is skipped as well.
                            // Otherwise the next step switches to View with the default view and
                            // no rescan.
                            if (!bRes && (anInfo.Operation != ButtonOperation.Edit ||
                                AlfaDataSet.IsNullOrEmpty(Cntx.GetDataSet (new AlfaSelectSql( Cntx.GetClassName(refVal) ,refVal, "")))))
                                return;
                            anInfo.NextOperation = ButtonOperation.View;
                            anInfo.View = "";
                            anInfo.RescanAfterExecution = false;
                            break;
                        }
                }

            }
            catch(Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
