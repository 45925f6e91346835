/*
 * Moves infrastructure objects (devices, peripherals and standard platforms) between the inventory
 * and a solution phase identified by a project reference. Retiring either creates a new solution
 * copy or flags an existing one with Deleted and the retired object state, linked to the project
 * by "Project" and to the inventory object by "Base". Updating copies inventory attributes onto an
 * existing solution instance, which must already carry its "Project" relation, then copies its
 * flows or platform parts. The no-changes methods delete solution copies; the updating peripheral
 * and device variants first send transactional flows back to the inventory object. The adding
 * methods build new inventory objects from solution objects and record each pair in a Hashtable
 * owned by the caller.
 */
using System;
using System.Resources;
using System.Collections;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
    public partial class ArchitecturePlanManager
    {
        // X APP denotes "App"/"Application"
        // X SPL denotes "SPlatform"/"StandardPlatform"
        
        #region Compare elements
        
        #region Solution phase to IT plan


        public static void ChangeToRetiredInventoryDevice(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {// Create retired object: aSolRef="Solution2", appRef="Device1"
            // The inventory device must exist, because every attribute and relation of the retired
            // copy is taken from it.
            AlfaInstance invAppInst = aCntx.GetInstance(appRef);
            if (invAppInst == null)
                throw new AlfaSolutionException(SolTr.Translate("The device does not exist."));

            // Create instance with invAppInst properties: retSolAppInst="Solution2-Device1"
            AlfaInstance retSolAppInst = aCntx.CreateInstance("SolutionDevice");
            // Deleted is set on the new copy before anything else, so the copy is a deletion
            // marker in the solution rather than a new device.
            retSolAppInst.PutValue("Deleted", true);
            // Only the listed attributes are copied; anything else on the inventory device stays
            // off the retired copy.
            aCntx.ModelSource.CopyInstance(invAppInst, retSolAppInst, "Name,Version,ShortName,StartDate,EndDate");
            aCntx.ModelSource.CopyInstance(invAppInst, retSolAppInst, "ICTObject");

            // Create relations with aSolRef and DVC1: retSolAppInst="Solution2-Device1" -"Project"-> "Solution2"; retSolAppInst="Solution2-Device1" -"Base"-> "Device1"
            aCntx.AddRelation(retSolAppInst.Reference, "Project", aSolRef);
            // The "Base" link to the inventory device lets later steps find the inventory
            // counterpart of this solution copy.
            aCntx.AddRelation(retSolAppInst.Reference, "Base", appRef);
            // The retired state name comes from ObjectStateManager for this context and is set
            // last, after both relations exist.
            retSolAppInst.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));

            // NOTE: called by reference, so data is reflected in previous instances
            ChangeToRetiredObjectInformationFlows(aCntx, aSolRef, appRef, appRef, retiredRefs);
        }
        /// <summary>
        /// Unlike the inventory variant, no new instance is created: the existing solution device
        /// is opened for update and flagged, and its inventory counterpart is found through "Base".
        /// </summary>
        public static void ChangeToRetiredUpdatingDevice(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {// Create retired object for updating instance: IMPORTANT this function is DIFFERENT from ChangeToRetiredInventoryDevice
            // appRef here is a solution device, not an inventory device; a null result means it
            // could not be opened for update.
            AlfaInstance aSolAppInst = GetInstanceForUpdate(aCntx, appRef);
            if (aSolAppInst == null)
                throw new AlfaSolutionException(SolTr.Translate("The device does not exist."));

            // set instance attributes as retired 
            aSolAppInst.PutValue("Deleted", true);
            // Updating and Deleted are made exclusive: an updating device that is retired stops
            // being an updating one.
            aSolAppInst.PutValue("Updating", false);
            aSolAppInst.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));

            // invAppRef is the inventory device this solution copy was made from; the flow query
            // and the flow retirement both key on it.
            AlfaReference invAppRef = aCntx.GetRefValue(aSolAppInst, "Base");

            // Create retired version of entire transactional relations associated with ... base
            AlfaSql aSql = new AlfaSql("SolutionInformationFlow", "Base");
            // Selects solution flows in this project that are already marked deleted and touch the
            // inventory device at either end or through either owner, for example a flow with From
            // = Device1 or ToOwner = Device1; the Base column of those rows gives the inventory
            // flows they mirror.
            aSql.Where = "(AND Project Contains '" + aSolRef + "'"
                            + "  Deleted = 1 (OR From Contains '" + invAppRef + "'"
                                            + " To Contains '" + invAppRef + "'"
                                            + " FromOwner Contains '" + invAppRef + "'"
                                            + " ToOwner Contains '" + invAppRef + "'"
                                     + "))";
            // The Base column yields inventory flow references; these are merged into the caller's
            // retiredRefs so they are counted as retired along with the ones retired below.
            AlfaRefArray deletedInvRefs = aCntx.GetDataSet(aSql).GetColumnRefArray("Base");

            // pass result to retiredRefs (added by reference)
            retiredRefs.Adjoin(deletedInvRefs);

            // change to retired associated flows
            ChangeToRetiredObjectInformationFlows(aCntx, aSolRef, appRef, invAppRef, retiredRefs);
        }

        /// <summary>
        /// Mirrors the device variant, but creates a SolutionStandardPlatform and retires no
        /// information flows.
        /// </summary>
        public static void ChangeToRetiredInventoryStandardPlatform(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {// Create retired object: aSolRef="Solution2", appRef="StandardPlatform1"
            AlfaInstance invAppInst = aCntx.GetInstance(appRef);
            if (invAppInst == null)
                throw new AlfaSolutionException(SolTr.Translate("The standard platform does not exist."));

            // Create instance with invAppInst properties: retSolAppInst="Solution2-StandardPlatform1"
            // NOTE: avoid copying the attribute ConsistsOf, platform inventory creates a new pair of SolutionElement-PlatformElement
            AlfaInstance retSolAppInst = aCntx.CreateInstance("SolutionStandardPlatform");
            retSolAppInst.PutValue("Deleted", true);
            aCntx.ModelSource.CopyInstance(invAppInst, retSolAppInst, "Name,Version,ShortName,StartDate,EndDate");
            aCntx.ModelSource.CopyInstance(invAppInst, retSolAppInst, "ICTObject");

            // Create relations with aSolRef and SPL1: retSolAppInst="Solution2-StandardPlatform1" -"Project"-> "Solution2"; retSolAppInst="Solution2-StandardPlatform1" -"Base"-> "StandardPlatform1"
            aCntx.AddRelation(retSolAppInst.Reference, "Project", aSolRef);
            // "Base" points at the inventory platform so its platform elements can still be
            // reached from the retired copy.
            aCntx.AddRelation(retSolAppInst.Reference, "Base", appRef);
            retSolAppInst.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));
        }
        /// <summary>
        /// Only flags the existing solution platform as deleted and retired; no relations or flows
        /// are touched.
        /// </summary>
        public static void ChangeToRetiredUpdatingStandardPlatform(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {// Create retired updating object: IMPORTANT this function is DIFFERENT from ChangeToRetiredInventoryStandardPlatform
            AlfaInstance aSolAppInst = GetInstanceForUpdate(aCntx, appRef);
            if (aSolAppInst == null)
                throw new AlfaSolutionException(SolTr.Translate("The standard platform does not exist."));

            // set updating instance attributes as retired 
            aSolAppInst.PutValue("Deleted", true);
            // Clearing Updating keeps a platform from being both updating and retired at once.
            aSolAppInst.PutValue("Updating", false);
            aSolAppInst.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));
        }
        #endregion

        #region IT plan to solution phase

        #region Device
        public static void CopyDevice(IAlfaContext aCntx, AlfaReference appRef, AlfaReference solAppRef)
        {
        }
        #endregion

        #region Peripheral
        public static void CopyPeripheral(IAlfaContext aCntx, AlfaReference appRef, AlfaReference solAppRef)
        {
        }
        #endregion

        #region Standard platform
        public static void CopyStandardPlatform(IAlfaContext aCntx, AlfaReference invSplRef, AlfaReference solSplRef)
        {
            // The solution platform must already have its "Project" relation, as set by
            // CreateUpdatingSolutionStandardPlatform, because every copied element and flow is
            // tied to that project.
            AlfaReference aSolRef = aCntx.GetRefValue(solSplRef, "Project");
            // The cast requires the context to be an AlfaContext; any other IAlfaContext
            // implementation raises InvalidCastException here.
            AlfaModelSource aSource = ((AlfaContext)aCntx).ModelSource;

            // (1) COPY ALL PLATFORM ELEMENTS
            
            // Create Artifact Manager
            var artMgmt = SolutionFactory.CreateArtifactManager(aCntx);

            // copy the platform elements
            AlfaRefArray invRefTable = null;
            // If the solution element class is not in the model, no elements are copied and aHash
            // stays empty, so the dependency and flow steps below create nothing either.
            AlfaClass pltElmCls = aSource.FindClassByName("SolutionPlatformElement");
            // aHash maps each inventory platform element reference to the reference of its new
            // solution copy; the dependency and flow steps use it to rewire their endpoints.
            Hashtable aHash = new Hashtable();
            if (pltElmCls != null)
            {
                invRefTable = StandardPlatformManager.GetPlatformElements(aCntx, invSplRef);
                if (invRefTable.Count > 0)
                {
                    // The references are wrapped and loaded in one call; entries for which no
                    // instance is loaded are skipped by the null check below.
                    AlfaInstRefArray aInstTable = new AlfaInstRefArray(invRefTable);
                    aSource.GetActualInstances(aInstTable);
                    for (int i = 0; i < aInstTable.Count; i++)
                    {
                        AlfaInstance invInst = aInstTable[i].Instance;
                        if (invInst != null)
                        {
                            // Each copy is owned by the solution platform, points back to its
                            // inventory element through "Base", and joins the solution project.
                            AlfaInstance aSolPltElm = aSource.CreateInstance(pltElmCls);
                            StandardPlatformManager.CopyPlatformElement(aCntx, invInst, aSolPltElm);
                            aSolPltElm.PutValue("Owner", solSplRef);
                            aSolPltElm.PutValue("Base", invInst.Reference);
                            aSolPltElm.PutValue("Project", aSolRef);
                            // StandardPlatform is copied only when the inventory element has one,
                            // so an empty reference is never written.
                            AlfaReference aStdRef = aCntx.GetRefValue(invInst, "StandardPlatform");
                            if (!aStdRef.IsEmpty)
                                aSolPltElm.PutValue("StandardPlatform", aStdRef);
                            // Hashtable.Add throws on a duplicate key, so the same inventory
                            // element cannot appear twice in the element list.
                            aHash.Add(invInst.Reference, aSolPltElm.Reference);
                        }
                    }
                }
            }
            // COPY PLATFORM ELEMENT DEPENDENCIES
            pltElmCls = aSource.FindClassByName("PlatformElementDependency");
            // The same variable now holds the dependency class; a dependency is copied only if
            // both of its ends were copied above.
            if (pltElmCls != null)
            {
                // Get plarform elements in source instances
                invRefTable = StandardPlatformManager.GetPlatformElementDependencies(aCntx, invSplRef).GetRowsReferences();

                if (invRefTable.Count > 0)
                {
                    AlfaInstRefArray aInstTable = new AlfaInstRefArray(invRefTable);
                    aSource.GetActualInstances(aInstTable);
                    for (int i = 0; i < aInstTable.Count; i++)
                    {
                        AlfaInstance invInst = aInstTable[i].Instance;
                        if (invInst != null)
                        {
                            AlfaReference aElem = aCntx.GetRefValue(invInst, "Element"), aDepElem = aCntx.GetRefValue(invInst, "DependentElement");
                            if (!aElem.IsEmpty && !aDepElem.IsEmpty)
                            {
                                // A missing key in a Hashtable returns null, so a dependency whose
                                // element is not part of this platform is dropped; for example
                                // Element = E1 mapped to S1 and DependentElement = E9 unmapped
                                // gives no copy.
                                AlfaReference aSolElem = (AlfaReference)aHash[aElem], aSolDepElem = (AlfaReference)aHash[aDepElem];
                                if (aSolElem != null && aSolDepElem != null)
                                {
                                    AlfaInstance aSolPltDep = aSource.CreateInstance(pltElmCls);
                                    // Only Description is copied; the two ends are then replaced
                                    // with the solution element copies.
                                    aSource.CopyInstance(invInst, aSolPltDep, "Description");
                                    aSolPltDep.PutValue("DependentElement", aSolDepElem);
                                    aSolPltDep.PutValue("Element", aSolElem);
                                }
                            }
                        }
                    }
                }
            }
            // COPY PLATFORM INFORMATION FLOW
            pltElmCls = aSource.FindClassByName("SolutionPlatformInformationFlow");
            if (pltElmCls != null)
            {
                // Get plarform elements in source instances
                invRefTable = StandardPlatformManager.GetPlatformInformationFlows(aCntx, invSplRef);

                if (invRefTable.Count > 0)
                {
                    AlfaInstRefArray aInstTable = new AlfaInstRefArray(invRefTable);
                    aSource.GetActualInstances(aInstTable);
                    for (int i = 0; i < aInstTable.Count; i++)
                    {
                        AlfaInstance invInst = aInstTable[i].Instance;
                        if (invInst != null)
                        {
                            // Unlike the dependency step, no empty-reference check is made; an
                            // empty or foreign endpoint simply has no entry in aHash and the flow
                            // is skipped.
                            AlfaReference aFrom = aCntx.GetRefValue(invInst, "From"), aTo = aCntx.GetRefValue(invInst, "To");
                            AlfaReference aSolFrom = (AlfaReference)aHash[aFrom], aSolTo = (AlfaReference)aHash[aTo];
                            if (aSolFrom != null && aSolTo != null)
                            {
                                AlfaInstance aSolPltInf = aSource.CreateInstance(pltElmCls);
                                StandardPlatformManager.CopyPlatformInformationFlow(aCntx, invInst, aSolPltInf);
                                aSolPltInf.PutValue("From", aSolFrom);
                                aSolPltInf.PutValue("To", aSolTo);
                                // Platform and Owner are both the solution platform, while Base
                                // keeps the link to the inventory flow it came from.
                                aSolPltInf.PutValue("Platform", solSplRef);
                                aSolPltInf.PutValue("Owner", solSplRef);
                                aSolPltInf.PutValue("Base", invInst.Reference);
                                aSolPltInf.PutValue("Project", aSolRef);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #endregion
        
        #region Interface to a solution phase (creating a copy: "spl_peripheral" AND deleting the solution enitty is not included)


        // Transforming the peripheral into the ---updating--- peripheral
        public static void CreateUpdatingSolutionPeripheral(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference objRef, AlfaReference solObjRef)
        {
            // Makes an existing solution instance into the updating copy of an inventory
            // peripheral: artifact properties and the listed attributes are copied, including
            // ObjectState, so the copy keeps the inventory state rather than a retired one.
            var artMgmt = SolutionFactory.CreateArtifactManager(aCntx);
            artMgmt.CopyArtifactProperties(objRef, solObjRef, true);
            aCntx.CopyInstance(objRef, solObjRef, "ShortName");
            aCntx.CopyInstance(objRef, solObjRef, "ObjectState,Version,StartDate,EndDate");
            // Updating is set after the copies, so it is not overwritten by them, and before the
            // "Project" relation that later copy steps read back.
            aCntx.PutValue(solObjRef, "Updating", true);
            aCntx.AddRelation(solObjRef, "Project", aSolRef);
            aCntx.AddRelation(solObjRef, "Base", objRef);
        }

        // Transforming the device into the ---updating--- device
        public static void CreateUpdatingSolutionDevice(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference objRef, AlfaReference solObjRef)
        {
            var artMgmt = SolutionFactory.CreateArtifactManager(aCntx);
            artMgmt.CopyArtifactProperties(objRef, solObjRef, true);
            // Devices copy more attribute groups than peripherals, covering location,
            // classification and hardware figures such as MainMemory and NumberCPU.
            aCntx.CopyInstance(objRef, solObjRef, "ShortName,ICTObject,Location,Category,Stereotype");
            aCntx.CopyInstance(objRef, solObjRef, "IsPhysical,Cluster,SerialNumber,DeviceType,MainMemory,NumberCPU,SharedMemory,ClockRate");
            aCntx.CopyInstance(objRef, solObjRef, "ObjectState,Version,StartDate,EndDate");
            aCntx.PutValue(solObjRef, "Updating", true);
            aCntx.AddRelation(solObjRef, "Project", aSolRef);
            aCntx.AddRelation(solObjRef, "Base", objRef);
        }

        // Transforming the standard platform into the ---updating--- standard platform
        public static void CreateUpdatingSolutionStandardPlatform(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference objRef, AlfaReference solObjRef)
        {
            var artMgmt = SolutionFactory.CreateArtifactManager(aCntx);
            artMgmt.CopyArtifactProperties(objRef, solObjRef, true);
            // Platforms copy their domain, template and catalog attributes but not ConsistsOf;
            // their parts are copied separately by CopyStandardPlatform.
            aCntx.CopyInstance(objRef, solObjRef, "ShortName,ICTObject,Domain,Stereotype");
            aCntx.CopyInstance(objRef, solObjRef, "Technologies,SBB,PlatformTemplate,Catalog,Category,VendorProducts");
            aCntx.CopyInstance(objRef, solObjRef, "ObjectState,Version,StartDate,EndDate");
            aCntx.PutValue(solObjRef, "Updating", true);
            aCntx.AddRelation(solObjRef, "Project", aSolRef);
            aCntx.AddRelation(solObjRef, "Base", objRef);
        }

        // Copying the Device elements for updating
        public static void CopyUpdatingDevice(IAlfaContext aCntx, AlfaReference dvcRef, AlfaReference solDvcRef)
        {// - dvcRef:= <string>, inventory (base) device reference
         // - solDvcRef:= <string>, solution device reference

            AlfaReference aSolRef = aCntx.GetRefValue(solDvcRef, "Project");

            // refHash is shared by TransferSolutionFlows and CopyUpdatingConnection during this
            // call, so both see the same object mapping; it is new on each call.
            Hashtable refHash = new Hashtable();

            // process: (1) transfers solution data from inventory, (2) transfers updating flows from inventory
            AlfaSql aSql = null;
            // These rows are the solution flows already recorded for the inventory device; they
            // are transferred first and then used below to skip connections that were already
            // handled.
            AlfaDataSet solSfDs = GetTransactionalSolutionFlows(aCntx, aSolRef, dvcRef);
            TransferSolutionFlows(aCntx, solSfDs, dvcRef, solDvcRef, refHash);

            // get all connections related to the device ('dvcRef') *apart from connections transfered 'TransferSolutionFlows'
            int classId = aCntx.GetClassId("Device");
            // Only Device objects listed in this project's architecture are selected, so only
            // connections between devices of the project are considered.
            aSql = new AlfaSql("ProjectArch", "Object");
            aSql.Where = "(AND Project CONTAINS '" + aSolRef + "' Object TYPEOF '" + classId + "')";
            AlfaRefArray refs = aCntx.GetDataSet(aSql).GetColumnRefArray("Object");
            // conData holds every InformationFlow connection between the selected objects; the
            // loop keeps only those with the given device at one end.
            ObjectConnectionArray conData = ApplicationManager.GetConnectionsBetweenObjects(aCntx, refs, "InformationFlow");

            for (int i = 0; i < conData.Count; i++)
            {
                ObjectConnection conInfo = conData[i];
                if (conInfo.fromRef.Equals(dvcRef) || conInfo.toRef.Equals(dvcRef))
                {
                    bool updFlow = true;
                    // A connection is skipped if any solution flow with that connection as Base is
                    // already updating or deleted; a matching row with neither flag lets the scan
                    // go on, and if nothing stops it the connection is copied.
                    for (int j = 0; j < solSfDs.Count; j++)
                    {
                        if (solSfDs.GetReference(j, "Base").Equals(conInfo.conRef))
                        {
                            if (solSfDs.GetBool(j, "Updating"))
                            {
                                updFlow = false;
                                break;
                            }
                            else if (solSfDs.GetBool(j, "Deleted"))
                            {
                                updFlow = false;
                                break;
                            }
                        }
                    }

                    // CopyUpdatingConnection returns the new solution connection, which is marked
                    // as updating straight away.
                    if (updFlow)
                        CopyUpdatingConnection(aCntx, aSolRef, conInfo.conRef, dvcRef, solDvcRef, refHash).PutValue("Updating", true);
                }
            }
        }

        // Copying the peripheral elements for updating
        public static void CopyUpdatingPeripheral(IAlfaContext aCntx, AlfaReference prfRef, AlfaReference solPrfRef, Hashtable objHash = null)
        {// - prfRef:= <string>, inventory (base) device reference
         // - solDvcRef:= <string>, solution device reference

            AlfaReference aSolRef = aCntx.GetRefValue(solPrfRef, "Project");

            // reviseTran records whether this call created the map, so the final revision step
            // runs only for a call that owns it.
            bool reviseTran = false;
            if (objHash == null)
            {
                objHash = new Hashtable();
                reviseTran = true;
            }
            // The peripheral itself is mapped first, so the flow transfer and connection copies
            // resolve it to its solution copy; Hashtable.Add throws if prfRef is already in a
            // caller-supplied map.
            objHash.Add(prfRef, solPrfRef);

            // process: (1) transfers solution data from inventory, (2) transfers updating flows from inventory
            AlfaSql aSql = null;
            AlfaDataSet solSfDs = GetTransactionalSolutionFlows(aCntx, aSolRef, prfRef);
            TransferSolutionFlows(aCntx, solSfDs, prfRef, solPrfRef, objHash);

            // get all connections related to the device ('dvcRef') *apart from connections transfered 'TransferSolutionFlows'
            int classApp = aCntx.GetClassId("Application");
            int classPrf = aCntx.GetClassId("Peripheral");
            aSql = new AlfaSql("ProjectArch", "Object");
            // Unlike the device variant, both Application and Peripheral objects of the project
            // are selected, so connections between peripherals and applications are included.
            aSql.Where = "(AND Project CONTAINS '" + aSolRef + "' (OR Object TYPEOF '" + classApp + "' Object TYPEOF '" + classPrf + "'))";
            AlfaRefArray refs = aCntx.GetDataSet(aSql).GetColumnRefArray("Object");
            ObjectConnectionArray conData = ApplicationManager.GetConnectionsBetweenObjects(aCntx, refs, "InformationFlow");

            for (int i = 0; i < conData.Count; i++)
            {
                ObjectConnection conInfo = conData[i];
                // Connections that do not touch the inventory peripheral at either end are
                // ignored.
                if (conInfo.fromRef.Equals(prfRef) || conInfo.toRef.Equals(prfRef))
                {
                    bool updFlow = true;
                    for (int j = 0; j < solSfDs.Count; j++)
                    {
                        if (solSfDs.GetReference(j, "Base").Equals(conInfo.conRef))
                        {
                            if (solSfDs.GetBool(j, "Updating"))
                            {
                                updFlow = false;
                                break;
                            }
                            else if (solSfDs.GetBool(j, "Deleted"))
                            {
                                updFlow = false;
                                break;
                            }
                        }
                    }

                    if (updFlow)
                        CopyUpdatingConnection(aCntx, aSolRef, conInfo.conRef, prfRef, solPrfRef, objHash).PutValue("Updating", true);
                }
            }

            // With a map passed in by the caller, ReviseTransactionInterfaceSystems is not run
            // here.
            if (reviseTran)
            {
                // process: transfers corresponding networks? and related networkNodeConfigurations types
                ReviseTransactionInterfaceSystems(aCntx, aSolRef, objHash);
            }
        }

        // Copying the standard platform elements for updating
        public static void CopyUpdatingStandardPlatform(IAlfaContext aCntx, AlfaReference appRef, AlfaReference solAppRef)
        {
            // Updating a standard platform needs no extra step beyond copying its elements,
            // dependencies and flows into the solution.
            CopyStandardPlatform(aCntx, appRef, solAppRef);
        }
        #endregion

        #region Tree deleting actions
        public static void ChangeToNoChangesRetiredPeripheral(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference objRef)
        {// delete retired object that were created for representation only
            // The retired copy only marks a deletion in the solution, so removing it restores the
            // unchanged state.
            aCntx.DeleteInstance(objRef);
        }
        public static void ChangeToNoChangesUpdatingPeripheral(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference objRef)
        {// delete updating object that were created for representation only!

            // "Base" gives the inventory peripheral this updating copy was made from; it can be
            // empty.
            AlfaReference invRef = aCntx.GetRefValue(objRef, "Base");


            // The transfer runs from the solution copy to the inventory object, the reverse of the
            // direction used by CopyUpdatingPeripheral, and with no shared map.
            if (!invRef.IsEmpty)
            {
                // ? transfer "transfer" connections related to the App from solution to inventory

                // get table of transactional "transfers" for the solObject 'objRef' and try to replicate 'similar transactioal items' from solution to inventory
                AlfaDataSet aSolDs = GetTransactionalSolutionFlows(aCntx, aSolRef, objRef);

                // for each flow, tranfer them to the equivalent inventory objects
                TransferSolutionFlows(aCntx, aSolDs, objRef, invRef, null);
            }

            // Delete the update version of the entity "Peripheral"
            aCntx.DeleteInstance(objRef);
        }


        // No changes for applications and devices in the new architecture
        public static void ChangeToNoChangesRetiredDevice(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference objRef)
        {// delete retired object that were created for representation only
            // Removing the retired copy is enough; the inventory device was not changed when it
            // was retired.
            aCntx.DeleteInstance(objRef);
        }
        public static void ChangeToNoChangesUpdatingDevice(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference objRef)
        {// delete updating object that were created for representation only!

            // Flows recorded against the updating device are moved to the inventory device before
            // the copy is deleted, so they are not lost with it.
            AlfaReference invRef = aCntx.GetRefValue(objRef, "Base");

            // transfer "transfer" connections related to the object from solution to inventory
            if (!invRef.IsEmpty)
            {
                // get table of transactional "transfers" for the solObject 'objRef' and try to replicate 'similar transactioal items' from solution to inventory
                AlfaDataSet aSolDs = GetTransactionalSolutionFlows(aCntx, aSolRef, objRef);

                // for each flow, tranfer them to the equivalent inventory objects
                TransferSolutionFlows(aCntx, aSolDs, objRef, invRef, null);
            }

            // Delete the update version of the entity "Device"
            aCntx.DeleteInstance(objRef);
        }
        public static void ChangeToNoChangesRetiredStandardPlatform(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference objRef)
        {// delete retired object that were created for representation only
            aCntx.DeleteInstance(objRef);
        }
        public static void ChangeToNoChangesUpdatingStandardPlatform(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference objRef)
        {// delete updating object that were created for representation only!
            // Unlike the peripheral and device variants, no flows are transferred before the
            // delete.
            aCntx.DeleteInstance(objRef);
        }
        #endregion

        #region Tree adding actions
        /// <summary>
        /// Creates the inventory peripheral for a new solution peripheral and maps the solution
        /// reference to the new inventory instance in aHash.
        /// </summary>
        private static AlfaInstance CreateNewInventoryPeripheral(IAlfaContext aCntx, Hashtable aHash, AlfaReference aSolAppRef, int aMandates)
        {// ATTENTION, SIDE EFFECT: aHash stores the eq solution element to new inventory element

            AlfaModelSource aSource = aCntx.ModelSource;

            string planStateName = ObjectStateManager.GetPlanStateName(aCntx);

            // The solution instance is opened for update and then used as the copy source.
            AlfaInstance aSolInst = aCntx.GetInstanceForUpdate(aSolAppRef);

            // create new inventory element
            // IMPORTANT: it's unique key verification is done in this step!
            CheckInventoryUniqueKey(aCntx, "Peripheral", aSolInst);
            // The unique-key check above runs before the inventory object is created.
            AlfaInstance aInvInst = aCntx.CreateInstance("Peripheral");
            if (aInvInst == null)
                throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot create the new object: {0}."),
                                                              aCntx.GetClassCaption("Peripheral")));
            aInvInst.Mandates = aMandates;
            // The default Status of the freshly created inventory object is read here and written
            // back after CopyArtifactProperties, so the copy cannot replace it with the solution's
            // status.
            string invStaName = aCntx.GetStrValue(aInvInst, "Status", false);

            // copy common properties from solution to inventory

            var artMgmt = SolutionFactory.CreateArtifactManager(aCntx);
            artMgmt.CopyArtifactProperties(aSolInst, aInvInst, true);
            aCntx.PutValue(aInvInst, "Status", invStaName);

            aSource.CopyInstance(aSolInst, aInvInst, "Version,ShortName,StartDate,EndDate");

            // add "inner" relation with new instance State
            aInvInst.PutValue("ObjectState", planStateName);

            // add new instance in solution/inventory mapping
            aHash.Add(aSolAppRef, aInvInst);

            // The life cycle is copied last, after the object's state and mapping are in place.
            CopyLifeCycle(aCntx, aSolInst, aInvInst);

            return aInvInst;
        }
        //
        private static AlfaInstance CreateNewInventoryDevice(IAlfaContext aCntx, Hashtable aHash, AlfaReference aSolAppRef, int aMandates)
        {// ATTENTION, SIDE EFFECT: aHash stores the eq solution element to new inventory element
            
            AlfaModelSource aSource = aCntx.ModelSource;

            string planStateName = ObjectStateManager.GetPlanStateName(aCntx);

            AlfaInstance aSolInst = aCntx.GetInstanceForUpdate(aSolAppRef);

            // create new inventory element
            // IMPORTANT: it's unique key verification is done in this step!
            CheckInventoryUniqueKey(aCntx, "Device", aSolInst);
            // Same sequence as the peripheral variant; the device adds location, classification
            // and hardware attributes.
            AlfaInstance aInvInst = aCntx.CreateInstance("Device");
            if (aInvInst == null)
                throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot create the new object: {0}."),
                                                              aCntx.GetClassCaption("Device")));
            // The caller's aMandates value is assigned before any properties are copied.
            aInvInst.Mandates = aMandates;
            string invStaName = aCntx.GetStrValue(aInvInst, "Status", false);

            // copy common properties from solution to inventory

            var artMgmt = SolutionFactory.CreateArtifactManager(aCntx);
            artMgmt.CopyArtifactProperties(aSolInst, aInvInst, true);
            aCntx.PutValue(aInvInst, "Status", invStaName);

            aSource.CopyInstance(aSolInst, aInvInst, "Version,ShortName,StartDate,EndDate");

            aSource.CopyInstance(aSolInst, aInvInst, "ICTObject,Location,Category,Stereotype");
            aSource.CopyInstance(aSolInst, aInvInst, "IsPhysical,Cluster,SerialNumber,DeviceType,MainMemory,NumberCPU,SharedMemory,ClockRate");


            // add "inner" relation with new instance State
            aInvInst.PutValue("ObjectState", planStateName);

            // add new instance in solution/inventory mapping
            aHash.Add(aSolAppRef, aInvInst);

            CopyLifeCycle(aCntx, aSolInst, aInvInst);

            return aInvInst;
        }

        /// <summary>
        /// Creates or reuses the inventory platform for a solution platform, then rebuilds its
        /// ConsistsOf list, platform elements, dependencies and flows on the inventory side.
        /// </summary>
        private static AlfaInstance CreateNewInventoryStandardPlatform(IAlfaContext aCntx, Hashtable aHash, AlfaReference aSolAppRef, int aMandates)
        {// ATTENTION, SIDE EFFECT: aHash stores the eq solution element to new inventory element

            AlfaModelSource aSource = aCntx.ModelSource;

            string planStateName = ObjectStateManager.GetPlanStateName(aCntx);

            AlfaInstance aSolInst = aCntx.GetInstanceForUpdate(aSolAppRef);

            // create new inventory element
            // IMPORTANT: it's unique key verification is done in this step!
            CheckInventoryUniqueKey(aCntx, "StandardPlatform", aSolInst);
            // If aHash already maps this solution platform to an inventory instance, that instance
            // is reused and filled in again instead of creating another one.
            AlfaInstance aInvInst = (AlfaInstance)aHash[aSolAppRef];
            if (aInvInst == null)
            {
                aInvInst = aCntx.CreateInstance("StandardPlatform");
                if (aInvInst == null)
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot create the new object: {0}."),
                                                                   aCntx.GetClassCaption("StandardPlatform")));
                // The mapping is recorded as soon as the instance is created, before its
                // properties and parts are copied.
                aHash.Add(aSolAppRef, aInvInst);
            }
            aInvInst.Mandates = aMandates;
            string invStaName = aCntx.GetStrValue(aInvInst, "Status", false);

            // copy common properties from solution to inventory

            var artMgmt = SolutionFactory.CreateArtifactManager(aCntx);
            artMgmt.CopyArtifactProperties(aSolInst, aInvInst, true);
            aCntx.PutValue(aInvInst, "Status", invStaName);

            aSource.CopyInstance(aSolInst, aInvInst, "Version,ShortName,StartDate,EndDate");

            aSource.CopyInstance(aSolInst, aInvInst, "ICTObject,Domain,Stereotype");
            aSource.CopyInstance(aSolInst, aInvInst, "Technologies,SBB,PlatformTemplate,Catalog,Category,VendorProducts");

            // Each ConsistsOf member is resolved through aHash: a member that became a new
            // inventory object is linked by that object, and any other member keeps its reference;
            // for example [S1, S2] with S1 mapped to I1 gives [I1, S2].
            AlfaRefArray bckRefs = aCntx.GetRefArrayValue(aSolInst, "ConsistsOf");
            for (int i = 0; i < bckRefs.Count; i++)
            {
                AlfaReference solRef = bckRefs[i];
                AlfaInstance newInst = (AlfaInstance)aHash[solRef];
                if (newInst != null)
                {
                    aSource.AddRelation(aInvInst, "ConsistsOf", newInst);
                }
                else
                {
                    // copy reference from solution to inventory
                    aSource.AddRelation(aInvInst.Reference, "ConsistsOf", solRef);
                }
            }

            // add "inner" relation with new instance State
            aInvInst.PutValue("ObjectState", planStateName);

            // Copy the platform elements

            // Get the inventory reference of the standard platfom
            AlfaReference invSplRef = aInvInst.Reference;

            AlfaRefArray invRefTable = null;
            // The inventory class PlatformElement is used here, the opposite direction from
            // CopyStandardPlatform, which creates SolutionPlatformElement instances.
            AlfaClass pltElmCls = aSource.FindClassByName("PlatformElement");
            // aHash2 maps solution element references to new inventory element references; unlike
            // aHash, its values are references, not instances.
            Hashtable aHash2 = new Hashtable();
            if (pltElmCls != null)
            {
                // The elements are read from the solution platform, so the inventory platform
                // receives copies of the solution's elements.
                invRefTable = StandardPlatformManager.GetPlatformElements(aCntx, aSolAppRef);
                if (invRefTable.Count > 0)
                {
                    AlfaInstRefArray aInstTable = new AlfaInstRefArray(invRefTable);
                    aSource.GetActualInstances(aInstTable);
                    for (int i = 0; i < aInstTable.Count; i++)
                    {
                        AlfaInstance solInst = aInstTable[i].Instance;
                        if (solInst != null)
                        {
                            AlfaInstance aInvPltElm = aSource.CreateInstance(pltElmCls);
                            StandardPlatformManager.CopyPlatformElement(aCntx, solInst, aInvPltElm);

                            // Component is read from the new copy; if that component was itself
                            // turned into a new inventory object, the reference is redirected to
                            // it, otherwise it is left as copied.
                            AlfaReference aCmpRef = aCntx.GetRefValue(aInvPltElm, "Component");
                            AlfaInstance aCmpInst = (AlfaInstance)aHash[aCmpRef];
                            if (aCmpInst != null)
                            {
                                aInvPltElm.PutValue("Component", aCmpInst.Reference);
                            }
                            aInvPltElm.PutValue("Owner", invSplRef);

                            // StandardPlatform follows the same rule: a mapped platform is
                            // replaced by its inventory instance, any other reference is kept.
                            AlfaReference aStdRef = aCntx.GetRefValue(solInst, "StandardPlatform");
                            AlfaInstance aStdInst = (AlfaInstance)aHash[aStdRef];
                            if (aStdInst != null)
                            {
                                aInvPltElm.PutValue("StandardPlatform", aStdInst.Reference);
                            }
                            else
                            {
                                aInvPltElm.PutValue("StandardPlatform", aStdRef);
                            }

                            // add new instance in solution/inventory mapping
                            aHash2.Add(solInst.Reference, aInvPltElm.Reference);
                        }
                    }
                }
            }

            // COPY PLATFORM ELEMENT DEPENDENCIES
            pltElmCls = aSource.FindClassByName("PlatformElementDependency");
            if (pltElmCls != null)
            {
                // Get plarform elements in source instances
                invRefTable = StandardPlatformManager.GetPlatformElementDependencies(aCntx, aSolAppRef).GetRowsReferences();

                // A dependency is copied only when both of its ends are non-empty and were copied
                // above.
                if (invRefTable.Count > 0)
                {
                    AlfaInstRefArray aInstTable = new AlfaInstRefArray(invRefTable);
                    aSource.GetActualInstances(aInstTable);
                    for (int i = 0; i < aInstTable.Count; i++)
                    {
                        AlfaInstance solInst = aInstTable[i].Instance;
                        if (solInst != null)
                        {
                            AlfaReference aElem = aCntx.GetRefValue(solInst, "Element"), aDepElem = aCntx.GetRefValue(solInst, "DependentElement");
                            if (!aElem.IsEmpty && !aDepElem.IsEmpty)
                            {
                                // Ends missing from aHash2 give null, which drops the dependency
                                // rather than pointing it at a solution element.
                                AlfaReference aInvElem = (AlfaReference)aHash2[aElem], aInvDepElem = (AlfaReference)aHash2[aDepElem];
                                if (aInvElem != null && aInvDepElem != null)
                                {
                                    AlfaInstance aInvPltDep = aSource.CreateInstance(pltElmCls);
                                    aSource.CopyInstance(solInst, aInvPltDep, "Description");
                                    aInvPltDep.PutValue("DependentElement", aInvDepElem);
                                    aInvPltDep.PutValue("Element", aInvElem);
                                }
                            }
                        }
                    }
                }
            }

            // COPY PLATFORM INFORMATION FLOW
            pltElmCls = aSource.FindClassByName("PlatformInformationFlow");
            if (pltElmCls != null)
            {
                // Get plarform elements in source instances
                invRefTable = StandardPlatformManager.GetPlatformInformationFlows(aCntx, aSolAppRef);

                if (invRefTable.Count > 0)
                {
                    AlfaInstRefArray aInstTable = new AlfaInstRefArray(invRefTable);
                    aSource.GetActualInstances(aInstTable);
                    for (int i = 0; i < aInstTable.Count; i++)
                    {
                        AlfaInstance solInst = aInstTable[i].Instance;
                        if (solInst != null)
                        {
                            AlfaReference aFrom = aCntx.GetRefValue(solInst, "From"), aTo = aCntx.GetRefValue(solInst, "To");
                            AlfaReference aInvFrom = (AlfaReference)aHash2[aFrom], aInvTo = (AlfaReference)aHash2[aTo];
                            // Only flows with both endpoints in aHash2 are recreated; each gets
                            // From, To, Platform and Owner, with Platform and Owner both set to
                            // the inventory platform.
                            if (aInvFrom != null && aInvTo != null)
                            {
                                AlfaInstance aInvPltInf = aSource.CreateInstance(pltElmCls);
                                StandardPlatformManager.CopyPlatformInformationFlow(aCntx, solInst, aInvPltInf);
                                aInvPltInf.PutValue("From", aInvFrom);
                                aInvPltInf.PutValue("To", aInvTo);
                                aInvPltInf.PutValue("Platform", invSplRef);
                                aInvPltInf.PutValue("Owner", invSplRef);
                            }
                        }
                    }
                }
            }

            // The life cycle is copied once all parts exist, and the possibly reused inventory
            // instance is returned.
            CopyLifeCycle(aCntx, aSolInst, aInvInst);

            return aInvInst;
        }
        #endregion

        #endregion
    }
}
