/*
 * Lists the objects of one class that the compliance evaluation map links to a control set
 * instance's controls, and lets the user attach objects to or detach them from those controls.
 * OnGetData resolves the control set instance and shows the Add, details and Detach buttons only
 * for an active instance. It also fills the Add menu with one entry for the selected class and
 * shows the map's object data set as is. OnAddInstance, OnDetachInstance and the "&Detach" action
 * depend on csInst, cmplMan and searchFilter left in the fields by the last OnGetData. Errors in
 * every handler go to the PO's error state.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// CMPLI_ObjectsOverviewDataSet, for overviews of objects that
    /// have to be evaluated with compliance instruments.
    /// </summary>

    [AlfaClass("PresentationObjectHandler")]
    public class CMPLI_ObjectsOverviewDataSet : ObjectRelationDataSet
    {
        #region Members
        /// <summary>
        /// Set in OnGetData and reused by the attach, detach and action handlers.
        /// </summary>
        protected ComplianceManager cmplMan;
        protected ComplianceCSInstance csInst;
        protected ComplianceSearchFilter searchFilter;
        protected ComplianceEvalMap map;
        protected ComplianceEvalMap virtMap;
        protected string selClass = "";
        #endregion

        /// <summary>CMPLI_ObjectsOverviewDataSet constructor.</summary>
        public CMPLI_ObjectsOverviewDataSet()
        {
        }

        /// <summary>
        /// Method to read the data set.
        /// If the DataSet presented with the PO is NULL, this method is called.
        /// </summary>
        /// <param name="anObject">The PO that has to provide a data set.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                // ReadDefinition runs here and again after configurableClasses is set to the
                // subject class.
                ReadDefinition(anObject);
                cmplMan = SolutionFactory.CreateComplianceManager(Cntx);
                if (Cntx.IsA(anObject.BaseReference, "ComplianceControlSetInstance"))
                {
                    csInst = cmplMan.ReadCSInstance(anObject.BaseReference);
                }
                else
                {
                    AlfaReference csInstRef = Cntx.GetRefValue(anObject.BaseReference, "CSInstance");
                    csInst = cmplMan.ReadCSInstance(csInstRef);
                }
                // The Add menu is cleared on each read, so the class entry added below does not
                // pile up over repeated reads.
                AlfaButton addBtn = anObject.FindButtonByName("&Add");
                if (addBtn != null)
                {
                    addBtn.MenuItems.Clear();
                    // Add, details and Detach are shown only while the control set instance is
                    // active.
                    addBtn.Visible = csInst.Active;
                }
                AlfaButton showDetails = anObject.FindButtonByName("showObjectDetails");
                if(showDetails != null)
                {
                    showDetails.Visible = csInst.Active;
                }
                AlfaButton detachBtn = anObject.FindButtonByName("&Detach");
                if(detachBtn != null)
                {
                    detachBtn.Visible = csInst.Active;
                }
                selClass = Cntx.GetStrValue(anObject.ContextReference, "Class");
                if (selClass == "")
                {
                    return;
                }

                // An Add entry is created only when the Add button exists, the instance is active,
                // the class is not excluded, and its class settings have a non-empty selector. The
                // entry uses that selector to pick objects and applies to the base instance.
                if(addBtn != null && csInst.Active && !Cntx.ModelSource.Solution.IsClassExcluded(selClass))
                {
                    AlfaClassSettings classSetting = Cntx.ModelSource.Solution.GetClassSettings(selClass);
                    if(classSetting != null && classSetting.Selector != "")
                    {
                        AlfaButton btn = new AlfaButton(selClass);
                        btn.Operation = ButtonOperation.AddObject;
                        btn.Transaction = false;
                        btn.ApplyTo = "BaseInstance";
                        btn.Name = "Add" + selClass;
                        btn.Caption = SolTr.Translate("Add") + " " + CommonUtil.GetClassTrCaption(Cntx, selClass);
                        btn.ObjectSelector = classSetting.Selector;
                        addBtn.MenuItems.Add(btn);
                    }
                }
                searchFilter = new ComplianceSearchFilter();
                searchFilter.OnlyNotEvaluatedObjects = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyPending");
                searchFilter.ObjectPattern = Cntx.GetStrValue(anObject.ContextReference, "ObjectPattern");
                // An object pattern is required; without one the caption asks for it and no data
                // set is shown.
                if (searchFilter.ObjectPattern == "")
                {
                    anObject.CaptionBarString = SolTr.Translate("Please define a search pattern.");
                    return;
                }
                searchFilter.ObjectPattern = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchFilter.ObjectPattern);
                configurableClasses = selClass;
                ReadDefinition(anObject);
                // As in the evaluation summary, a control set instance searches all controls up
                // for evaluation, and a control instance searches its control's sub controls.
                if (Cntx.IsA(anObject.BaseReference, "ComplianceControlSetInstance"))
                {
                    searchFilter.Controls = cmplMan.GetControlsForEvaluation(csInst);
                }
                else
                {
                    ComplianceCInstance controlInst = csInst.ControlInstances.FindByReference(anObject.BaseReference);
                    searchFilter.Controls = cmplMan.GetControlSubControls(controlInst.Control, true);
                }
                AlfaClassEntry subjectClass = vx.Entries.Find(selClass);
                if (subjectClass == null)
                {
                    subjectClass = new AlfaClassEntry();
                    subjectClass.ClassName = selClass;
                }
                ComplianceEvalMap map = cmplMan.CreateEvalMap(csInst, subjectClass, AlfaReference.Empty, searchFilter);
                ComplianceManager.AddGlobalVar(Cntx, "CmplMap", map);
                // The map's object data set is shown without extra columns, and the caption
                // reports its full row count.
                if (map!=null)
                {
                    ((PageableDataSetBasedPO)anObject).DataSet = map.ObjectDataSet;
                }
                if (((PageableDataSetBasedPO)anObject).DataSet != null)
                {
                    if(((PageableDataSetBasedPO)anObject).DataSet.Info != null) {
                        ((PageableDataSetBasedPO)anObject).DataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
                    }
                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} object(s) have been found."), ((PageableDataSetBasedPO)anObject).DataSet.Count.ToString());
                }
                else
                {
                    anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }


        /// <summary>
        /// Action is called to attach added objects to the matching controls, when the user uses "Add".
        /// </summary>
        /// <param name="anObject">The PO that executes the action</param>
        /// <param name="anInfo">The Info-object</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For each control instance whose base-use policies include the added class, a
                // temporary map links that control to the added references. Update policies can
                // add further controls to the same map before the attach.
                for (int k = 0; k < csInst.ControlInstances.Count; k++)
                {
                    ComplianceCInstance controlInst = csInst.ControlInstances[k];
                    AlfaRefArray polRefs = controlInst.PolicyAdjustment.GetBaseUsePolicyReferences();
                    if (csInst.Policies[polRefs].Classes.Contains(anInfo.ClassName))
                    {
                        ComplianceEvalMap virtMap = new ComplianceEvalMap(cmplMan);
                        virtMap.Add(controlInst.Control, anInfo.RefBlock);
                        AlfaRefArray updatePolRefs = controlInst.PolicyAdjustment.GetUpdatePolicyReferences();
                        if (updatePolRefs.Count > 0)
                        {
                            cmplMan.FindControlsForAttachObjects(csInst, updatePolRefs, anInfo.RefBlock, virtMap);
                        }
                        //Lock the Compliance control set instance for control instance update.
                        string csInstLock = cmplMan.SetLock(csInst.Reference);
                        try
                        {
                            cmplMan.AttachObjectsToControls(csInst, virtMap);
                        }
                        finally
                        {
                            Cntx.ReleaseLock(csInstLock);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Action is called to detach objects from controls, when the user uses "Detach".
        /// </summary>
        /// <param name="anObject">The PO that executes the action</param>
        /// <param name="anInfo">The Info-object</param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The single reference from the action info is wrapped so the array-based detach
                // call can be used.
                AlfaRefArray procRefs = new AlfaRefArray(anInfo.Reference);
                for (int k = 0; k < csInst.ControlInstances.Count; k++)
                {
                    ComplianceCInstance controlInst = csInst.ControlInstances[k];
                    //Only Detach of control instances that are visible
                    if (searchFilter.Controls.Contains(controlInst.Control))
                    {
                        cmplMan.DetachObjectsFromControl(csInst.Reference, controlInst.Control, procRefs);
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Method to execute special actions defined in the view definition.
        /// </summary>
        /// <param name="anObject">The PO that executes the action</param>
        /// <param name="anInfo">The action to be executed</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "NotifyPersons":
                        {
                            cmplMan.NotifyPersons(csInst, AlfaReference.Empty);
                            anInfo.Message = String.Format(SolTr.Translate("The assignments have been successfully created."));
                            anInfo.NextOperation = ButtonOperation.Refresh;
                        }
                        break;
                    case "&Detach":
                        {
                            // Same detach as OnDetachInstance, but for every row selected in the
                            // data set rather than a single reference.
                            AlfaRefArray procRefs = ((PageableDataSetBasedPO)anObject).DataSet.Selection;
                            for (int k = 0; k < csInst.ControlInstances.Count; k++)
                            {
                                ComplianceCInstance controlInst = csInst.ControlInstances[k];
                                if (searchFilter.Controls.Contains(controlInst.Control))
                                {
                                    cmplMan.DetachObjectsFromControl(csInst.Reference, controlInst.Control, procRefs);
                                }
                            }
                        }
                        break;
                    default:
                        // Other actions fall through to the base handler.
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
