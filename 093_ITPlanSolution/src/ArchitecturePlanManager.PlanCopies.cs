/*
 * Builds planned copies of an application and the objects attached to it inside a solution
 * project. CreateSolutionApplication first prepares the solution application record: version
 * suffix, plan state, a five-year period, and links to the project and the base application.
 * CopyApplication or CopyComponent then fills that record with copies of local components,
 * business services, technical services with their operations, business support, object data and
 * the platform. While copying, two Hashtables pair each original reference with its copy: one
 * holds the application and its local components, the other holds business services, technical
 * services and operations. CopyTechServiceMapping runs after those copy steps and uses both maps
 * to recreate ServiceMapping rows that point at the copies.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public partial class ArchitecturePlanManager
    {
        /// <summary>
        /// Fills the existing solution application solAppRef with copies of what appRef owns,
        /// attaching each copy to the Project read from solAppRef. Unlike CopyApplication, it also
        /// enters the application's own business services in bcHash and copies the application's
        /// technical services. Mapping rows that name those services are therefore carried over as
        /// well.
        /// </summary>
        public static void CopyComponent(IAlfaContext aCntx, AlfaReference appRef, AlfaReference solAppRef)
        {
            DateTime sDate = aCntx.GetDateTimeValue(solAppRef, "StartDate");
            DateTime eDate = aCntx.GetDateTimeValue(solAppRef, "EndDate");
            AlfaReference aPrjRef = aCntx.GetRefValue(solAppRef, "Project");

            // bcHash pairs original business services, technical services and operations with
            // their copies. serviceHash pairs the application and its local components with
            // theirs.
            Hashtable bcHash = new Hashtable();
            Hashtable serviceHash = new Hashtable();
            // Seeding appRef -> solAppRef lets mapping rows whose Object is the application itself
            // be moved onto the solution application.
            serviceHash.Add(appRef, solAppRef);

            AlfaInstRefArray arr = null;
            AlfaRefArray solLocComps;

            //local components 
            solLocComps = ApplicationManager.GetLocalComponents(aCntx, appRef);
            if (solLocComps.Count > 0)
            {
                arr = new AlfaInstRefArray(solLocComps);
                // The components arrive as references. GetInstances loads them and
                // RemoveNullInstances drops those that did not load, so the loop indexes only
                // loaded instances.
                aCntx.ModelSource.GetInstances(arr);
                arr.RemoveNullInstances();

                // The two arrays stay index-aligned (the original at k, its copy at k) so the
                // second loop can pass matching pairs.
                AlfaInstArray inst_arr = new AlfaInstArray();
                AlfaInstArray out_arr = new AlfaInstArray();
                for (int k = 0; k < arr.Count; k++)
                {
                    AlfaInstance fromInst = arr[k].Instance;
                    AlfaInstance toInst = aCntx.CreateInstance("SolutionLocalComponent");
                    inst_arr.Add(fromInst);
                    out_arr.Add(toInst);

                    // Hashtable.Add throws ArgumentException on a key that is already present, so
                    // each component must appear once in the list.
                    serviceHash.Add(fromInst.Reference, toInst.Reference);

                    // bcHash is passed in as CopyLocalComponent's map, which it fills with the
                    // component's business services, technical services and operations.
                    CopyLocalComponent(aCntx, aPrjRef, fromInst, toInst, appRef, solAppRef, bcHash);
                    toInst.PutValue("Owner", solAppRef);
                }
                //for all services clone interfaces when current service's provider is among copied components 
                for (int i = 0; i < inst_arr.Count; i++)
                {
                    // This runs in a separate pass so that serviceHash already holds every
                    // component pair when each pair is handled.
                    RescanAssignedComponents(aCntx, inst_arr[i], out_arr[i], serviceHash);
                }
            }
            // These are the application's own business services. Their copies name the solution
            // application as both Object and Provider.
            solLocComps = BusinessServiceManager.GetObjectServices(aCntx, appRef).GetRowsReferences();
            if (solLocComps.Count > 0)
            {
                arr = new AlfaInstRefArray(solLocComps);
                aCntx.ModelSource.GetInstances(arr);
                arr.RemoveNullInstances();

                for (int k = 0; k < arr.Count; k++)
                {
                    AlfaInstance fromInst = arr[k].Instance;
                    AlfaInstance toInst = aCntx.CreateInstance("SolutionBusinessService");
                    CopyBusinessService(aCntx, aPrjRef, fromInst, toInst);
                    toInst.PutValue("Object", solAppRef);
                    toInst.PutValue("Provider", solAppRef);
                    // Entering the pair here lets CopyTechServiceMapping rewrite mapping rows that
                    // reference these services.
                    bcHash.Add(fromInst.Reference, toInst.Reference);
                }
            }

            //technical services
            solLocComps = aCntx.GetRefArrayValue(appRef, "Services");
            arr = new AlfaInstRefArray(solLocComps);

            aCntx.ModelSource.GetActualInstances(arr);
            arr.RemoveNullInstances();

            string sPlanState = ObjectStateManager.GetPlanStateName(aCntx);
            //copy of each technical service
            for (int i = 0; i < arr.Count; i++)
            {
                AlfaInstance fromService = arr[i].Instance;
                AlfaInstance toService = aCntx.CreateInstance("SolutionService");

                // Example: Version "3.0" becomes "3.0 Plan".
                string newVersion = aCntx.GetStrValue(fromService, "Version") + " Plan";
                aCntx.PutValue(toService, "Version", newVersion);
                aCntx.PutValue(toService, "ObjectState", sPlanState);

                CopyTechnicalService(aCntx, aPrjRef, fromService, toService, bcHash);
                // CopyTechnicalService has already entered this service's operations in bcHash.
                // The service itself is entered afterwards.
                bcHash.Add(fromService.Reference, toService.Reference);

                // The link is set from both sides: the application's Services list and the
                // service's Owner.
                aCntx.AddRelation(solAppRef, "Services", toService.Reference);
                aCntx.AddRelation(toService.Reference, "Owner", solAppRef);
            }

            //copy services mapping
            CopyTechServiceMapping(aCntx, serviceHash, bcHash);

            //business object copying
            AlfaInstance fromObj = aCntx.GetInstance(appRef);
            AlfaInstance toObj = aCntx.GetInstance(solAppRef);
            // Object data is copied only when both records can be loaded.
            if ((fromObj != null) && (toObj != null))
            {
                BusinessObjectManager.CopyObjectData(aCntx, fromObj, toObj);
            }

            //platform copying
            AlfaReference platVar = aCntx.GetRefValue(appRef, "Platform");
            // The platform is copied only when the application names one.
            if (!platVar.IsEmpty)
            {
                CopyPlatform(aCntx, aPrjRef, solAppRef, platVar);
            }
        }

        /// <summary>
        /// Non-variant overload: it adds the duplicate check and gives the plain " Plan" version
        /// suffix.
        /// </summary>
        public static void CreateSolutionApplication(IAlfaContext aCntx,
            AlfaReference aSolRef,
            AlfaReference appRef,
            AlfaReference solAppRef)
        {
            CreateSolutionApplication(aCntx, aSolRef, appRef, solAppRef, false);
        }

        /// <summary>
        /// Turns the caller-created record solAppRef into the planned version of appRef inside
        /// solution aSolRef. The period it sets is what CopyApplication later stamps onto the
        /// business support copies.
        /// </summary>
        public static void CreateSolutionApplication(IAlfaContext aCntx,
            AlfaReference aSolRef,
            AlfaReference appRef,
            AlfaReference solAppRef, 
            bool bIsVariant)
        {
            if (!bIsVariant)
            {
                //no duplicities
                AlfaSql sql = new AlfaSql("SolutionApplication");
                // Looks for a non-deleted, non-variant solution application already linked to both
                // this solution and this base. Variants skip this check, so several variants of
                // one base can coexist.
                sql.Where = "(AND Project Contains '" + aSolRef + "' Base Contains '" + appRef + "' Deleted = 0 Variant = 0)";
                if (aCntx.GetDataSet(sql).Count != 0)
                {
                    // When a match exists, the method throws before anything is written to
                    // solAppRef.
                    throw new AlfaSolutionException(SolTr.Translate("A new version of the application is already included in this solution."));
                }
            }

            ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
            artifactManager.CopyArtifactProperties(appRef, solAppRef, false);

            // Only the listed attributes are copied from the base application on top of the
            // artifact properties.
            aCntx.CopyInstance(appRef, solAppRef, "ShortName,ICTObject,Domain,Processes,Products,Stereotype");

            //set to plan state
            aCntx.PutValue(solAppRef, ObjectStateManager.ObjectStateAttr, ObjectStateManager.GetPlanStateName(aCntx));

            //change version
            string baseVer = aCntx.GetStrValue(appRef, "Version");
            // Example: base version "2.1" gives "2.1 Plan", or "2.1 Var. Plan" for a variant.
            string newVer = baseVer + " Plan";
            if (bIsVariant)
            {
                newVer = baseVer + " Var. Plan";
            }
            aCntx.PutValue(solAppRef, "Version", newVer);
            // The period runs from today to the same date five years later; DateTime.AddYears
            // turns a 29 February start into 28 February.
            aCntx.PutValue(solAppRef, "StartDate", DateTime.Today);
            aCntx.PutValue(solAppRef, "EndDate", DateTime.Today.AddYears(5));

            if (bIsVariant)
            {
                aCntx.PutValue(solAppRef, "Variant", true);
            }

            // Project and Base tie the planned record to its solution and to the application it
            // was derived from.
            aCntx.AddRelation(solAppRef, "Project", aSolRef);
            aCntx.AddRelation(solAppRef, "Base", appRef);
        }

        /// <summary>
        /// Fills solAppRef with copies of appRef's business support, local components, routed
        /// services, business services, object data and platform. StartDate, EndDate and Project
        /// are read from solAppRef, so they must already be set there.
        /// </summary>
        public static void CopyApplication(IAlfaContext aCntx, AlfaReference appRef, AlfaReference solAppRef)
        {
            //time period
            DateTime sDate = aCntx.GetDateTimeValue(solAppRef, "StartDate");
            DateTime eDate = aCntx.GetDateTimeValue(solAppRef, "EndDate");

            AlfaReference aPrjRef = aCntx.GetRefValue(solAppRef, "Project");

            AlfaInstRefArray arr = null;
            AlfaRefArray solLocComps;

            //business support
            solLocComps = BusinessSupportManager.GetObjectBusinessSupport(aCntx, appRef);
            // Each business support copy gets a new SolutionBusinessSupport record. It copies
            // three attributes plus public properties and is re-pointed at the solution
            // application and project.
            if (solLocComps.Count > 0)
            {
                arr = new AlfaInstRefArray(solLocComps);
                aCntx.ModelSource.GetInstances(arr);
                arr.RemoveNullInstances();

                for (int i = 0; i < arr.Count; i++)
                {
                    AlfaInstance fromInst = arr[i].Instance;
                    AlfaInstance toInst = aCntx.CreateInstance("SolutionBusinessSupport");
                    aCntx.ModelSource.CopyInstance(fromInst, toInst, "XObject,YObject,BPVersion");
                    aCntx.ModelSource.CopyInstancePublicProperties(fromInst, toInst);
                    aCntx.AddRelation(toInst.Reference, "Object", solAppRef);
                    aCntx.AddRelation(toInst.Reference, "Project", aPrjRef);
                    // The copy takes the solution application's period, not the original's.
                    toInst.PutValue("StartDate", sDate);
                    toInst.PutValue("EndDate", eDate);
                }
            }

            // In this method bcHash is filled only by CopyLocalComponent. The application's own
            // business services, copied below, are not entered into it.
            Hashtable bcHash = new Hashtable();
            Hashtable serviceHash = new Hashtable();
            serviceHash.Add(appRef, solAppRef);

            //local components 
            solLocComps = ApplicationManager.GetLocalComponents(aCntx, appRef);
            if (solLocComps.Count > 0)
            {
                arr = new AlfaInstRefArray(solLocComps);
                aCntx.ModelSource.GetInstances(arr);
                arr.RemoveNullInstances();

                AlfaInstArray inst_arr = new AlfaInstArray();
                AlfaInstArray out_arr = new AlfaInstArray();
                for (int k = 0; k < arr.Count; k++)
                {
                    AlfaInstance fromInst = arr[k].Instance;
                    AlfaInstance toInst = aCntx.CreateInstance("SolutionLocalComponent");
                    inst_arr.Add(fromInst);
                    out_arr.Add(toInst);

                    serviceHash.Add(fromInst.Reference, toInst.Reference);

                    CopyLocalComponent(aCntx, aPrjRef, fromInst, toInst, appRef, solAppRef, bcHash);
                    toInst.PutValue("Owner", solAppRef);
                }
                //for all services clone interfaces when current service's provider is among copied components 
                for (int i = 0; i < inst_arr.Count; i++)
                {
                    RescanAssignedComponents(aCntx, inst_arr[i], out_arr[i], serviceHash);
                }
            }

            // RoutedServices is copied as an attribute value onto the solution application.
            aCntx.CopyInstance(appRef, solAppRef, "RoutedServices");
            solLocComps = BusinessServiceManager.GetObjectServices(aCntx, appRef).GetRowsReferences();
            if (solLocComps.Count > 0)
            {
                arr = new AlfaInstRefArray(solLocComps);
                aCntx.ModelSource.GetInstances(arr);
                arr.RemoveNullInstances();

                for (int k = 0; k < arr.Count; k++)
                {
                    AlfaInstance fromInst = arr[k].Instance;
                    AlfaInstance toInst = aCntx.CreateInstance("SolutionBusinessService");
                    CopyBusinessService(aCntx, aPrjRef, fromInst, toInst);
                    // Each business service copy names the solution application as both Object and
                    // Provider.
                    toInst.PutValue("Object", solAppRef);
                    toInst.PutValue("Provider", solAppRef);
                }
            }
            // Mapping rows are rebuilt from the component pairs in serviceHash and the service
            // pairs that the local-component copies put into bcHash.
            CopyTechServiceMapping(aCntx, serviceHash, bcHash);

            AlfaInstance fromObj = aCntx.GetInstance(appRef);
            AlfaInstance toObj = aCntx.GetInstance(solAppRef);
            if ((fromObj != null) && (toObj != null))
            {
                BusinessObjectManager.CopyObjectData(aCntx, fromObj, toObj);
            }

            //platform copying
            AlfaReference platVar = aCntx.GetRefValue(appRef, "Platform");
            if (!platVar.IsEmpty)
            {
                CopyPlatform(aCntx, aPrjRef, solAppRef, platVar);
            }
        }

        /// <summary>
        /// Recreates ServiceMapping rows for copied objects. componentHash pairs original objects
        /// with their copies; serviceHash pairs original business services, technical services and
        /// operations with theirs. Every row whose Object is a key of componentHash is read, and a
        /// new row is created that points at the copies where they exist.
        /// </summary>
        public static void CopyTechServiceMapping(IAlfaContext aCntx, Hashtable componentHash, Hashtable serviceHash)
        {
            AlfaRefArray appRefs = new AlfaRefArray();

            IDictionaryEnumerator bcEnum = componentHash.GetEnumerator();
            while (bcEnum.MoveNext())
            {
                appRefs.Add((AlfaReference)bcEnum.Key);
            }

            AlfaSql sql = new AlfaSql("ServiceMapping", "Object,BusinessService,BusinessOperation,TechnicalService,TechnicalOperation");
            // Selects every mapping whose Object is any of the original components or the
            // application.
            sql.Where = "Object ContainsOR " + appRefs.ToSqlString();

            AlfaDataSet ds = aCntx.GetDataSet(sql);

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference ref_obj = ds.GetReference(i, "Object");
                AlfaReference ref_bs = ds.GetReference(i, "BusinessService");
                AlfaReference ref_bo = ds.GetReference(i, "BusinessOperation");
                AlfaReference ref_ts = ds.GetReference(i, "TechnicalService");
                AlfaReference ref_to = ds.GetReference(i, "TechnicalOperation");

                AlfaReference out_obj = null;
                AlfaReference out_bs = null;
                AlfaReference out_bo = null;
                AlfaReference out_ts = null;
                AlfaReference out_to = null;

                // The object and business service must have copies. The business operation is kept
                // as is, and the technical service and operation fall back to the originals when
                // they were not copied. Example: a row (App, BS1, Op1, TS1, TOp1) where BS1 and
                // TS1 were copied but TOp1 was not becomes (SolApp, BS1', Op1, TS1', TOp1).
                out_obj = (AlfaReference)componentHash[ref_obj];
                out_bs = (AlfaReference)serviceHash[ref_bs];
                out_bo = ref_bo;
                out_ts = (AlfaReference)serviceHash[ref_ts];
                if (out_ts == null) out_ts = ref_ts;
                out_to = (AlfaReference)serviceHash[ref_to];
                if (out_to == null) out_to = ref_to;

                // A row whose object or business service has no copy produces no new mapping.
                if ((out_obj != null) && (out_bs != null) && (out_ts != null) && (out_to != null))
                {
                    AlfaReference sm_var = aCntx.CreateInstance("ServiceMapping").Reference;
                    aCntx.AddRelation(sm_var, "Object", out_obj);
                    aCntx.AddRelation(sm_var, "BusinessService", out_bs);
                    aCntx.AddRelation(sm_var, "BusinessOperation", out_bo);
                    aCntx.AddRelation(sm_var, "TechnicalService", out_ts);
                    aCntx.AddRelation(sm_var, "TechnicalOperation", out_to);
                }
            }
        }

        /// <summary>
        /// Creates a SolutionPlatform linked to the solution, to the solution application and,
        /// through Base, to the original platform. The original's artifact properties and the
        /// listed attributes, including its period and ConsistsOf, are copied onto it.
        /// </summary>
        public static void CopyPlatform(IAlfaContext aCntx,
           AlfaReference aSolRef,
           AlfaReference aSolApp,
           AlfaReference aPlatRef)
        {
            AlfaInstance inst = aCntx.CreateInstance("SolutionPlatform");

            aCntx.AddRelation(inst.Reference, "Project", aSolRef);
            aCntx.AddRelation(inst.Reference, "Object", aSolApp);
            aCntx.AddRelation(inst.Reference, "Base", aPlatRef);

            ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
            artifactManager.CopyArtifactProperties(aPlatRef, inst.Reference, false);

            aCntx.CopyInstance(aPlatRef, inst.Reference, "PlatformTemplate,Catalog,StartDate,EndDate,ConsistsOf");
        }

        /// <summary>
        /// Copies a business service into the already created toInst: attributes, public
        /// properties, object data and its indicators, with Project set to aSolRef. The caller sets
        /// Object and Provider afterwards.
        /// </summary>
        public static void CopyBusinessService(IAlfaContext aCntx, AlfaReference aSolRef, AlfaInstance fromInst, AlfaInstance toInst)
        {
            // The cast requires the context to be an AlfaContext; any other IAlfaContext
            // implementation throws InvalidCastException here.
            AlfaModelSource msource = ((AlfaContext)aCntx).ModelSource;

            msource.CopyInstance(fromInst, toInst, "Name,Caption,Description,Category,Function");
            msource.CopyInstance(fromInst, toInst, "CostCoverage");
            msource.CopyInstance(fromInst, toInst, "Operations");
            msource.CopyInstancePublicProperties(fromInst, toInst);

            toInst.PutValue("Project", aSolRef);

            BusinessObjectManager.CopyObjectData(aCntx, fromInst, toInst);

            //copy related indicators
            AlfaClass ind_cid = msource.FindClassByName("Indicator");
            // Indicators are copied only when the model defines an Indicator class.
            if (ind_cid != null)
            {
                AlfaSql sql = new AlfaSql("Indicator");
                sql.Where = "Object Contains '" + fromInst.Reference + "'";

                // Each indicator attached to the original service is copied into a new instance
                // and attached to toInst through Object.
                AlfaRefArray arr = aCntx.GetDataSet(sql).GetRowsReferences();
                if (arr.Count > 0)
                {
                    AlfaInstRefArray iarr = new AlfaInstRefArray(arr);
                    msource.GetActualInstances(iarr);
                    iarr.RemoveNullInstances();
                    for (int i = 0; i < iarr.Count; i++)
                    {
                        AlfaInstance inst = iarr[i].Instance;
                        if (inst != null)
                        {
                            AlfaInstance newInst = msource.CreateInstance(ind_cid);
                            IndicatorManager.Copy(aCntx, inst, newInst);
                            msource.AddRelation(newInst, "Object", toInst);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each solution local component in solLocComps that names a base Component, copies the
        /// base component's business services onto the solution component. Services whose Function
        /// the solution component already offers are skipped. New copies name the solution
        /// component as Object and Provider and use its own Project.
        /// </summary>
        public static void CopyServicesFromBaseComponents(IAlfaContext aCntx, AlfaRefArray solLocComps, AlfaReference aPrjRef)
        {
            AlfaDataSet comp_ds = aCntx.GetDataSet(solLocComps, "Component,Project", "");
            for (int i = 0; i < comp_ds.Count; i++)
            {
                AlfaReference comp_ref = comp_ds.GetReference(i, "Component");

                // Rows without a base component, and base components without services, are
                // skipped.
                if (comp_ref.IsEmpty)
                {
                    continue;
                }

                AlfaDataSet serv_ds = BusinessServiceManager.GetObjectServices(aCntx, comp_ref);

                if (AlfaDataSet.IsNullOrEmpty(serv_ds))
                {
                    continue;
                }

                AlfaReference aolc_ref = comp_ds[i].Reference;
                AlfaReference solProj_ref = comp_ds.GetReference(i, "Project");

                // The Function list is read once per component before the loop, so it does not
                // include services created inside the loop.
                AlfaRefArray funcArr_assignedBase = BusinessServiceManager.GetObjectServices(aCntx, aolc_ref).GetColumnRefArray("Function");

                for (int j = 0; j < serv_ds.Count; j++)
                {
                    AlfaReference func_ref = serv_ds.GetReference(j, "Function");

                    // Example: the base offers F1 and F2 and the solution component already has
                    // F1, so only the F2 service is copied.
                    if (!funcArr_assignedBase.Contains(func_ref))
                    {
                        AlfaInstance fromInst = aCntx.GetInstance(serv_ds[j].Reference);
                        if (fromInst != null)
                        {
                            AlfaInstance toInst = aCntx.CreateInstance("SolutionBusinessService");
                            if (toInst != null)
                            {
                                CopyBusinessService(aCntx, solProj_ref, fromInst, toInst);
                                toInst.PutValue("Object", aolc_ref);
                                toInst.PutValue("Provider", aolc_ref);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies a local component into toInst: artifact properties, listed attributes, a Base
        /// link to the original, the project and the life cycle. It then copies the component's
        /// business services and technical services. Every original-to-copy pair goes into
        /// serviceHash, which the callers pass as bcHash.
        /// </summary>
        public static void CopyLocalComponent(IAlfaContext aCntx,
            AlfaReference aSolRef,
            AlfaInstance fromInst,
            AlfaInstance toInst,
            AlfaReference appRef,
            AlfaReference appSolRef,
            Hashtable serviceHash)
        {
            ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
            AlfaModelSource msource = ((AlfaContext)aCntx).ModelSource;

            artifactManager.CopyArtifactProperties(fromInst, toInst, false);
            msource.CopyInstance(fromInst, toInst, "Stereotype,Version,Tier,Layer,Type,Visible,Standard,Component,StandardPlatform,AssignedPlatforms");

            // Base links the copy back to the original so the two can be matched later.
            toInst.PutValue("Base", fromInst.Reference);
            toInst.PutValue("Project", aSolRef);

            //copy LifeCycle
            ObjectLifeCycleManager.CopyLifeCycle(aCntx, fromInst.Reference, toInst.Reference);

            // copy business services on provider
            AlfaDataSet ds = BusinessServiceManager.GetObjectServices(aCntx, fromInst.Reference);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaInstance fromService = aCntx.GetInstance(ds[i].Reference);
                if (fromService != null)
                {
                    AlfaInstance toService = aCntx.CreateInstance("SolutionBusinessService");
                    CopyBusinessService(aCntx, aSolRef, fromService, toService);
                    // The pair is added before the provider is resolved; a repeated service key
                    // makes Add throw.
                    serviceHash.Add(fromService.Reference, toService.Reference);
                    toService.PutValue("Object", toInst);

                    AlfaReference provider = aCntx.GetRefValue(fromService, "Provider");
                    // A service provided by the application moves to the solution application. Any
                    // other provider is replaced by this component's copy.
                    if (provider.Equals(appRef))
                    {
                        provider = appSolRef;  //BA bude poskytovan novej verzii aplikacie
                    }
                    else
                    {
                        provider = toInst.Reference; //BA bude poskytovat Solution Local Component
                    }
                    toService.PutValue("Provider", provider);
                }
            }

            // copy services performed by component	
            AlfaInstRefArray arr = new AlfaInstRefArray(aCntx.GetRefArrayValue(fromInst, "Services"));
            // Only instances that load are copied; missing references are dropped.
            msource.GetActualInstances(arr);
            arr.RemoveNullInstances();

            string sPlanState = ObjectStateManager.GetPlanStateName(aCntx);
            for (int i = 0; i < arr.Count; i++)
            {
                AlfaInstance fromService = arr[i].Instance;
                AlfaInstance toService = aCntx.CreateInstance("SolutionService");

                // Example: "1.4" becomes "1.4 Plan".
                string newVersion = aCntx.GetStrValue(fromService, "Version") + " Plan";
                toService.PutValue("Version", newVersion);
                toService.PutValue("ObjectState", sPlanState);
                toService.PutValue("Project", aSolRef);

                CopyTechnicalService(aCntx, aSolRef, fromService, toService, serviceHash);
                // CopyTechnicalService has already entered the service's operations, so a mapping
                // can resolve both the service and its operations.
                serviceHash.Add(fromService.Reference, toService.Reference);

                msource.AddRelation(toInst, "Services", toService);
                aCntx.ModelSource.AddRelation(toService, "Owner", toInst);
            }
        }

        /// <summary>
        /// Copies a technical service into toInst: artifact properties, listed attributes including
        /// ObjectState and period, public properties, a Base link and the project. It also copies
        /// the service's data types and operations, entering each operation pair in serviceHash.
        /// </summary>
        public static void CopyTechnicalService(IAlfaContext aCntx, AlfaReference aSolRef, AlfaInstance fromInst, AlfaInstance toInst, Hashtable serviceHash)
        {
            ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
            AlfaModelSource msource = ((AlfaContext)aCntx).ModelSource;

            artifactManager.CopyArtifactProperties(fromInst, toInst, false);
            msource.CopyInstance(fromInst, toInst, "WSDL,NameSpaces,PortTypes,TargetNamespaceName,Vendor,SR_ServiceKey");
            msource.CopyInstance(fromInst, toInst, "ObjectState,StartDate,EndDate,ShortName");
            msource.CopyInstancePublicProperties(fromInst, toInst);

            aCntx.AddRelation(toInst, "Base", fromInst);

            aCntx.AddRelation(toInst.Reference, "Project", aSolRef);

            AlfaReference ref_dt = aCntx.GetRefValue(fromInst, "DataTypes");
            // When the original refers to a data-types record, a new ServiceDataTypes record with
            // the same text is created for the copy rather than reusing the original record.
            if (!ref_dt.IsEmpty)
            {
                string strDT = aCntx.GetStrValue(ref_dt, "DataTypes");
                AlfaInstance inst_DT = aCntx.CreateInstance("ServiceDataTypes");
                aCntx.PutValue(inst_DT, "DataTypes", strDT);
                aCntx.AddRelation(inst_DT, "Service", toInst);
            }

            // copy Core.ServiceOperations
            AlfaInstRefArray arr = new AlfaInstRefArray(aCntx.GetRefArrayValue(fromInst, "Operations"));

            msource.GetActualInstances(arr);
            arr.RemoveNullInstances();

            for (int i = 0; i < arr.Count; i++)
            {
                AlfaInstance fromOp = arr[i].Instance;
                AlfaInstance toOp = aCntx.CreateInstance("SolutionServiceOperation");

                // Each operation copy keeps name, input, output, data types and description, and
                // links back to its original through Base.
                msource.CopyInstance(fromOp, toOp, "Name,Input,Output,DataTypes,Description");
                aCntx.AddRelation(toOp.Reference, "Project", aSolRef);
                aCntx.AddRelation(toOp, "Base", fromOp);

                // Operation pairs let CopyTechServiceMapping move the TechnicalOperation of a
                // mapping onto the copy.
                serviceHash.Add(fromOp.Reference, toOp.Reference);

                msource.AddRelation(toInst, "Operations", toOp);
            }
        }
    }
}
