/*
 * Builds the technical-services list for a component or component module, and handles the buttons
 * on that list. OnGetData sets which buttons are visible and creates the service registry manager.
 * It refreshes service details from the registry, then loads the list through GetDataSet, which
 * points the presentation object at another reference for a moment and calls the base handler. For
 * a component module, each sub-component's list is added under a header row, giving a two-level
 * tree. OnGetData fills the srManager and tsManager fields, and OnAddInstance, OnExecuteAction and
 * OnBeforeNavigate read srManager, so those handlers rely on a prior OnGetData on the same
 * instance.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// Registered as a presentation-object handler; the base ObjectRelationDataSet's OnGetData
    /// produces the per-reference list that GetDataSet captures.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class COM_TechService : ObjectRelationDataSet
    {
        /// <summary>
        /// Assigned from the solution factory in each OnGetData; OnAddInstance and OnBeforeNavigate
        /// skip their registry work while it is null.
        /// </summary>
        protected ServiceRegistryManager srManager;
        /// <summary>
        /// Built only when null, so the wizard button setup that follows its creation runs on the
        /// first data load of this handler instance only.
        /// </summary>
        protected TechServiceManager tsManager;
        protected AlfaButton btnSynch;
    
        public COM_TechService()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Any failure not handled inside goes to the outer catch, which records the error and
            // disables every button.
            try
            {
                // Collects a registry manager error so the list still loads and the message is
                // shown in the caption bar at the end.
                Exception ex = null;
                string firstClassName = Cntx.GetClassName(anObject.BaseReference);
                // Creating services from business services is offered only for LocalComponent base
                // objects, the same class OnGetSelector insists on.
                if (firstClassName != "LocalComponent")
                {
                    AlfaButton btnGenerateServices = anObject.FindButtonByName("CreateServiceFromBS");
                    if (btnGenerateServices != null)
                        btnGenerateServices.Visible = false;
                }
                AlfaButton btnCopy = anObject.FindButtonByName("CopyServices");
                if (btnCopy != null)
                {
                    // CopyServices is shown only when the base object has a Component reference;
                    // OnExecuteAction checks this again before copying.
                    AlfaReference parentCompRef = Cntx.GetRefValue(anObject.BaseReference, "Component");
                    btnCopy.Visible = !parentCompRef.IsEmpty;
                }
                try
                {
                    srManager = SolutionFactory.CreateServiceRegistryManager(Cntx);
                    // An inactive manager throws into the catch below, so it is treated like a
                    // failure to create it.
                    if (!srManager.IsActive)
                        throw new AlfaSolutionException(SolTr.Translate("The Service Registry Manager is not active."));
                    // Update errors do not stop the load; their message is only shown in the
                    // caption bar.
                    ErrorState updateES = srManager.UpdateAllServiceDetailsFromSR(anObject);
                    if (updateES.IsError)
                        anObject.CaptionBarString = updateES.Message;
                    anObject.View.Tag = srManager;
                }
                catch(Exception eMgr)
                {
                    // The exception is kept for display only when a solution manager definition
                    // for ServiceRegistryManager names both an assembly and a class; otherwise the
                    // failure passes silently and only the registry buttons below are hidden.
                    AlfaSolutionManagerDef def = Cntx.ModelSource.ViewManager.GetSolutionManagerDef(typeof(ServiceRegistryManager).Name);
                    if (def != null && !string.IsNullOrWhiteSpace(def.AssemblyName) && !string.IsNullOrWhiteSpace(def.AssemblyClass))
                        ex = eMgr;
                }
                if (srManager == null || !srManager.IsActive)
                {
                    // Without an active manager, GenerateWSDL stays visible only when an expand
                    // manager exists and reports a developer user.
                    AlfaButton btn = anObject.FindButtonByName("GenerateWSDL");
                    if (btn != null)
                        btn.Visible = Cntx.ModelSource.ExpandManager != null && Cntx.ModelSource.ExpandManager.IsDeveloper;
                    btn = anObject.FindButtonByName("SynchronizeWithSR");
                    // This tests the button just looked up, so the SynchronizeWithSR button is
                    // hidden when the registry manager is unavailable.
                    if (btn != null)
                        btn.Visible = false;
                    btn = anObject.FindButtonByName("SRSeparator");
                    if (btn != null)
                        btn.Visible = false;
                    btn = anObject.FindButtonByName("NavigateToSR");
                    if (btn != null)
                        btn.Visible = false;
                }

                if (tsManager == null)
                {
                    tsManager = new TechServiceManager(Cntx);
                    tsManager.BaseClass = Cntx.FindClassByName("Service");
                    TechServiceManagerXML xml = tsManager.ReadTechSvcManagerXML();
                    // The wizard buttons are only changed when the XML lists stereotypes;
                    // otherwise they keep their defaults.
                    if (xml != null && xml.Stereotypes != null && xml.Stereotypes.Count > 0 )
                    {
                        AlfaButton btnCreateWSDL = anObject.FindButtonByName("CreateWSDLServiceUsingWizard");
                        AlfaButton btnCreateREST = anObject.FindButtonByName("CreateRESTServiceUsingWizard");
                        if (btnCreateWSDL != null)
                        {
                            // Offers only the sub-stereotypes tied to the "wsdl" extension; with
                            // none, the WSDL wizard button is hidden.
                            AlfaStrArray stereotypes = tsManager.GetSubStereotypesForFileExtension("wsdl", xml);
                            if (stereotypes.Count > 0)
                                btnCreateWSDL.Stereotypes.Set(stereotypes);
                            else
                                btnCreateWSDL.Visible = false;
                        }
                        if (btnCreateREST != null)
                        {
                            // The REST wizard works the same way, using the "json" extension.
                            AlfaStrArray stereotypes = tsManager.GetSubStereotypesForFileExtension("json", xml);
                            if (stereotypes.Count > 0)
                                btnCreateREST.Stereotypes.Set(stereotypes);
                            else
                                btnCreateREST.Visible = false;
                        }
                    }
                }
    
                // Rows of the base object's own list are tagged Level1 so they sit at the top
                // level if the list becomes a tree.
                AlfaDataSet mainDS = GetDataSet(anObject, anObject.BaseReference);
                if (mainDS != null)
                    mainDS.SetRowsCategory("Level1");
                if (firstClassName == "ComponentModule")
                {
                    anObject.EnableButton("CreateService", false);
                    anObject.EnableButton("CreateServiceWSDL", false);
                    // A module has no services of its own here, so the create buttons are disabled
                    // and each listed component's services are gathered instead.
                    AlfaRefArray compRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Components");
                    AlfaDataSet compMapDS = Cntx.GetDataSet(compRefs, "Name,Version", "Name,Version");
    
                    for (int i = 0; i < compMapDS.Count; i++)
                    {
                        anObject.DataSet = null;
                        AlfaDataSet ds = GetDataSet(anObject, compMapDS[i].Reference);
                        // Components whose list is null or empty are skipped and get no header
                        // row.
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                        {
                            // If the module's own list was null or empty, the first non-empty
                            // sub-component list supplies the column layout through an empty copy.
                            if (AlfaDataSet.IsNullOrEmpty(mainDS))
                                mainDS = ds.CreateEmptyCopy(true);
                            ds.SetRowsCategory("Level2");
                            mainDS.AddEmptyRow(compMapDS[i].Reference);
                            // The header row's first column gets a translated label followed by
                            // Name and Version joined with " v.".
                            mainDS.PutValue(mainDS.Count - 1, mainDS.Columns[0], SolTr.Translate("Sub-Component:") + " " + compMapDS.GetCombinedString(i, "Name,Version", " v.", true));
                            // The sub-component's Level2 rows are attached as children of that
                            // header row, which is why the list is marked as a tree.
                            mainDS[mainDS.Count - 1].AddRows(ds.Rows);
                            mainDS.IsTree = true;
                        }
                    }
                }

                // With no list at all the method returns here, so an error held in ex is never
                // shown.
                if(mainDS == null)
                    return;

                try
                {
                    if (srManager != null)
                    {
                        // Rescan errors go to the caption bar; a thrown exception replaces any
                        // error kept earlier.
                        ErrorState es = srManager.RescanServices(mainDS);
                        if (es.IsError)
                            anObject.CaptionBarString = es.Message;
                    }
                }
                catch (Exception e2)
                {
                    ex = e2;
                }

                // Overwrites any caption set above, for example "Service Registry Manager Error: "
                // followed by the exception message.
                if(ex != null)
                    anObject.CaptionBarString = SolTr.Translate("Service Registry Manager Error") + ": " + ex.Message;

                // Every column becomes a sort column.
                mainDS.SortColumns.Set(mainDS.Columns);
                if (mainDS.IsTree)
                {
                    // Two tree levels match the Level1 and Level2 row categories.
                    mainDS.Info.TreeLevel = 2;
                    mainDS.ExpandAllRows();
                }
                mainDS.TreeInfoType = DSTreeInfoType.RowId;
                anObject.DataSet = mainDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
                anObject.EnableAllButtons(false);
            }
        }

        /// <summary>
        /// Returns the list the base handler builds for aRef. It swaps aRef in as the base
        /// reference and clears DataSet so stale rows are not reused, then takes the result. The
        /// finally block restores the original base reference even when the base handler throws.
        /// The result may be null or empty.
        /// </summary>
        private AlfaDataSet GetDataSet(AlfaPresentationDataSet anObject, AlfaReference aRef)
        {
            AlfaReference baseRef = anObject.BaseReference;
            try
            {
                anObject.DataSet = null;
                anObject.SetBaseReference(aRef);
                base.OnGetData(anObject);
                AlfaDataSet result = anObject.DataSet;
                // Cleared so the presentation object does not hold a partial list; OnGetData
                // assigns the final list itself.
                anObject.DataSet = null;
                return result;
            }
            finally
            {
                anObject.SetBaseReference(baseRef);
            }
        }
    
        /// <summary>
        /// For CreateFromRepository it reads the repository list kept in anObject.Tag and creates
        /// one service per selected row through srManager. It then sends the created references
        /// back to the registry and reports the count that call returns. Any other action creates a
        /// service from the WSDL at anInfo.Reference under the base object.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference basRef = anObject.BaseReference;
                if (anInfo.Name == "CreateFromRepository")
                {
                    if(srManager != null)
                    {
                        AlfaDataSet servRepoDS = anObject.Tag as AlfaDataSet;
                        AlfaRefArray refs = new AlfaRefArray();
                        for (int i = 0; i < servRepoDS.Count; i++)
                        {
                            if(servRepoDS[i].IsSelected)
                            {
                                AlfaReference servRef = servRepoDS[i].Reference;
                                servRef = srManager.CreateServiceInBriritor(basRef, servRepoDS, i);
                                refs.Add(servRef);
                            }
                        }
                        // Stays 0 when no row is selected, and the message then reports 0.
                        int updated = 0;
                        if(refs.Count > 0)
                            updated = srManager.UpdateServicesInSR(refs);
                        anInfo.Message = string.Format(SolTr.Translate("{0} technical service(s) have been created in Briritor."), updated);
                        anInfo.NextOperation = ButtonOperation.Navigate;
                        // The repository list is dropped from Tag once it has been used.
                        anObject.Tag = null;
                    }
                }
                else
                {
                    ServiceManager svcMngr = SolutionFactory.CreateServiceManager(Cntx);
                    svcMngr.CreateServiceFromWSDL(basRef, anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The base handler runs first for every action; the branches below add behaviour by
            // action name.
            base.OnExecuteAction(anObject, anInfo);
            try
            {
                if(anInfo.Name == "CopyServices")
                {
                    AlfaReference compRef = Cntx.GetRefValue(anObject.BaseReference, "Component");
                    // Returns quietly when the base object has no Component to copy from.
                    if (compRef.IsEmpty)
                        return;
                    ComponentManager compMgr = SolutionFactory.CreateComponentManager(Cntx);
                    compMgr.CopyTechnicalServices(compRef, anObject.BaseReference);
                }
                else if(anInfo.Name == "GenerateWSDL")
                {
                    AlfaRefArray selectedRefs = ((AlfaPresentationDataSet)anObject).DataSet.Selection;
                    // Unlike CreateWSDL, this handles all selected rows and reports the folder the
                    // files went to.
                    string resultFolder = ServiceRegistryManager.GenerateWSDL(Cntx, selectedRefs);
                    anInfo.Message = string.Format(SolTr.Translate("WSDL files have been generated in {0}"), resultFolder);
                    anInfo.NextOperation = ButtonOperation.Navigate;
                }
                else if (anInfo.Name == "CreateWSDL")
                {
                    AlfaRefArray selectedRefs = ((AlfaPresentationDataSet)anObject).DataSet.Selection;
                    ServiceManager svcMgr = new ServiceManager(Cntx);
                    // Only the first selected reference is used, and the file is offered for
                    // download.
                    string path = svcMgr.GenerateWSDL(Cntx, selectedRefs[0]);
                    anInfo.ResultFile = path;
                    anInfo.NextOperation = ButtonOperation.DownloadResultFile;
                }
                else if (anInfo.Name == "CreateOpenAPI2")
                {
                    AlfaRefArray selectedRefs = ((AlfaPresentationDataSet)anObject).DataSet.Selection;
                    OpenAPI.OpenAPIManager oapiMgr = new OpenAPI.OpenAPIManager();
                    // Same as CreateWSDL, but the first selection yields an OpenAPI 2
                    // specification.
                    string path = oapiMgr.GenerateOpenAPISpecification2(Cntx, selectedRefs[0]);
                    anInfo.ResultFile = path;
                    anInfo.NextOperation = ButtonOperation.DownloadResultFile;
                }
                else if (anInfo.Name == "SynchronizeWithSR" || anInfo.Button.Tag is AlfaExtensionConnection)
                {
                    // This branch also runs for any button whose Tag is an
                    // AlfaExtensionConnection, whatever its name.
                    AlfaRefArray selectedRefs = ((AlfaPresentationDataSet)anObject).DataSet.Selection;
                    AlfaRefArray synchedRefs = srManager.SynchronizeServices(selectedRefs, anInfo);
                    anInfo.Message = synchedRefs.Count.ToString() + " " + SolTr.Translate(" technical services(s) have been successfully exported to the operational repository.");
                    anInfo.NextOperation = ButtonOperation.Navigate;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    
        /// <summary>
        /// Only NavigateToSR is handled: the URL for the first selected row is taken from the
        /// registry. Navigation switches to that external URL only when it is not blank; otherwise
        /// the default navigation is left as is.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (srManager == null)
                    return;
                if (anInfo.Button.Name == "NavigateToSR")
                {
                    if(((AlfaPresentationDataSet)anObject).DataSet.SelectedIndexes.Count == 0)
                        return;
                    string url = srManager.GetExternalUrlFromSR(((AlfaPresentationDataSet)anObject).DataSet, ((AlfaPresentationDataSet)anObject).DataSet.SelectedIndexes[0]);
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        anInfo.SetOperation(ButtonOperation.NavigateToExternalUrl);
                        anInfo.View = url;
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// For CreateServiceFromBS it checks that the base object is a LocalComponent, then offers
        /// a multi-select list of the business services provided by that component's Owner.
        /// OnDuplicateInstance handles the same button name with the chosen source.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CreateServiceFromBS")
                {
                    AlfaClass ac = Cntx.FindClassById(anObject.BaseReference.ClassId);
                    if (ac == null || ac.Name != "LocalComponent")
                        throw new AlfaSolutionException(SolTr.Translate("Invalid basic object"));

                    AlfaReference objV = Cntx.GetRefValue(anObject.BaseReference, "Owner");
                    AlfaDataSet bsDataSet = BusinessServiceManager.GetObjectProvidedServices(Cntx, objV);
                    bsDataSet.Sort();
                    bsDataSet.Info = new AlfaDataSetInfo();
                    // One column info for column 0, captioned with the translated BusinessService
                    // class caption.
                    bsDataSet.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "BusinessService"), 0, 50);
                    anInfo.SelectorInfo.Caption = SolTr.Translate("Select Business Service");
                    anInfo.SelectorInfo.MultiSelect = true;
                    anInfo.SelectorInfo.DataSet = bsDataSet;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                    anInfo.SelectorInfo.SelectableClasses.Add("BusinessService");
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    
        /// <summary>
        /// For CreateServiceFromBS, fills the new instance from the chosen business service aSrcRef
        /// under the base object; other buttons do nothing here.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                if (anInfo.Button.Name == "CreateServiceFromBS")
                {
                    ServiceManager svcMgr = SolutionFactory.CreateServiceManager(Cntx);
                    svcMgr.CreateServiceFromBS(anInfo.Instance, aSrcRef, anObject.BaseReference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
