/*
 * Copies solution-side model objects into new inventory objects. It handles components with their
 * local components, technical and business services, business data usages, service mappings,
 * information flows, functional modules and business supports. One shared Hashtable maps each
 * solution reference to the inventory instance created for it. Later steps look references up in
 * it to point relations at the inventory copies, and keep the original reference when no entry
 * exists. Call order therefore matters: mappings, flows and business supports resolve only what
 * earlier steps have already registered. Uniqueness checks and undo helpers query the model by
 * class, key values and project.
 */
using AlfaCore;
using System;
using System.Collections;
using QuanoLix;
using System.Linq;

namespace ITPlanSolution
{
    //============================================================================================================
    public partial class ArchitecturePlanManager
    {
        //------------------------------------------------------------------------------------------------------
        private static AlfaInstance CreateNewInventoryComponent(IAlfaContext aCntx, Hashtable aHash, AlfaReference aSolAppRef, int aMandates)
        {
            AlfaModelSource ms = aCntx.ModelSource;
            // The plan state name is written into ObjectState only after all property copies, so
            // it is the value the new component ends up with.
            string lifecycleState = ObjectStateManager.GetPlanStateName(aCntx);
            AlfaInstance solComp = aCntx.GetInstanceForUpdate(aSolAppRef);
            // The uniqueness check runs before any inventory instance is created or hashed here,
            // so a violation throws without leaving a half-built component behind from this
            // method.
            CheckInventoryUniqueKey(aCntx, "Component", solComp);
            // A caller may already have created and registered the inventory component for this
            // solution reference. It is reused, and Add runs only when absent, because
            // Hashtable.Add throws on a duplicate key.
            AlfaInstance invComp = (AlfaInstance)aHash[aSolAppRef];
            if (invComp == null)
            {
                invComp = aCntx.CreateInstance("Component");
                aHash.Add(aSolAppRef, invComp);
            }
            if (invComp == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("A new component cannot be created."));
            }
            invComp.Mandates = aMandates;
            // Status is read from the fresh inventory instance and written back after
            // CopyArtifactProperties. Whatever the copy put into Status is therefore replaced by
            // the value the new instance started with.
            string newStatus = aCntx.GetStrValue(invComp, "Status", false);
            SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(solComp, invComp, true);
            aCntx.PutValue(invComp, "Status", newStatus);
            ms.CopyInstance(solComp, invComp, "Version,ShortName,StartDate,EndDate,Stereotype");
            ms.CopyInstance(solComp, invComp, "ICTObject,Domain,Processes,Products");
            invComp.PutValue("ObjectState", lifecycleState);
            // refArr collects the solution component and, below, each of its local components. At
            // the end it selects the ServiceMapping rows whose Object is any of them.
            AlfaRefArray refArr = new AlfaRefArray();
            refArr.Add(aSolAppRef);
            // Local component references are resolved to instances, and those that do not resolve
            // are removed, so the loop only sees existing instances.
            AlfaInstRefArray components = new AlfaInstRefArray(ApplicationManager.GetLocalComponents(aCntx, solComp.Reference));
            ms.GetActualInstances(components);
            components.RemoveNullInstances();
            // solComps and invComps are filled in step, so index j pairs a solution local
            // component with its inventory copy for the second pass.
            AlfaInstArray solComps = new AlfaInstArray();
            AlfaInstArray invComps = new AlfaInstArray();
            for (int i = 0; i < components.Count; i++)
            {
                AlfaInstance solLocalComp = components[i].Instance;
                AlfaInstance invLocalComp = aCntx.CreateInstance("LocalComponent");
                if (invLocalComp == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Cannot create the new local component."));
                }
                solComps.Add(solLocalComp);
                invComps.Add(invLocalComp);
                // Registering each local component lets later lookups redirect references to it. A
                // local component already present as a key would make Add throw.
                aHash.Add(solLocalComp.Reference, invLocalComp);
                refArr.Add(solLocalComp.Reference);
                ArtifactManager.CopyArtifactProperties(aCntx, solLocalComp, invLocalComp, true);
                ms.CopyInstance(solLocalComp, invLocalComp, "Stereotype,ShortName,Version,StartDate,EndDate,Type");
                ms.CopyInstance(solLocalComp, invLocalComp, "Standard,Visible,Layer,Tier,StandardPlatform");
                // Owner points at the inventory component, not the solution one, so the copied
                // local component hangs under the new parent.
                invLocalComp.PutValue("Owner", invComp.Reference);
                // The primary Component reference is redirected to its inventory copy when the
                // hash has one, otherwise the solution reference is kept. For example, a reference
                // to aSolAppRef finds invComp, registered above, and the relation then targets
                // invComp. It is set both as a relation and as a property value.
                AlfaReference primComp = aCntx.GetRefValue(solLocalComp, "Component");
                if (!primComp.IsEmpty)
                {

                    AlfaInstance newPrimComp = (AlfaInstance)aHash[primComp];
                    if (newPrimComp != null)
                    {
                        primComp = newPrimComp.Reference;
                    }
                    ms.AddRelation(invLocalComp.Reference, "Component", primComp);
                    invLocalComp.PutValue("Component", primComp);
                }
                // Lifecycle, technical services, business data usages and provided business
                // services are copied per local component. This registers their services in aHash
                // before the final mapping step.
                CopyLifeCycle(aCntx, solLocalComp, invLocalComp);
                CopySolution2InventoryTechnicalServices(aCntx, aHash, solLocalComp, invLocalComp);
                CopySolution2InventoryBusinessData(aCntx, aHash, solLocalComp, invLocalComp, "");
                CopySolution2InventoryBusinessServices(aCntx, aHash, solLocalComp, invLocalComp);
            }
            // This second pass starts only after the first loop has registered every local
            // component in aHash. Each RescanAssignedComponents call therefore receives a hash
            // holding all sibling copies, whatever their order.
            for (int j = 0; j < solComps.Count; j++)
            {
                RescanAssignedComponents(aCntx, solComps[j], invComps[j], aHash);
            }
            // Technical services of the component itself are copied after those of its local
            // components, adding more entries to aHash.
            CopySolution2InventoryTechnicalServices(aCntx, aHash, solComp, invComp);
            // A new Platform instance is created per call from the solution platform's Name,
            // PlatformTemplate and ConsistsOf. It is not registered in aHash.
            AlfaReference platformRef = aCntx.GetRefValue(solComp, "Platform");
            if (!platformRef.IsEmpty)
            {
                AlfaInstance solPlatform = aCntx.GetInstance(platformRef);
                AlfaInstance invPlatform = aCntx.CreateInstance("Platform");
                ms.CopyInstance(solPlatform, invPlatform, "Name,PlatformTemplate,ConsistsOf");
                ms.AddRelation(invComp, "Platform", invPlatform);
            }
            CopyLifeCycle(aCntx, solComp, invComp);
            CopySolution2InventoryBusinessData(aCntx, aHash, solComp, invComp, "");
            CopySolution2InventoryBusinessServices(aCntx, aHash, solComp, invComp);
            // Service mapping runs last because it redirects Object, BusinessService,
            // TechnicalService and TechnicalOperation through entries that all the earlier copy
            // steps have placed in aHash.
            CopySolution2InventoryTechServiceMapping(aCntx, refArr, aHash);

            return invComp;
        }
        //------------------------------------------------------------------------------------------------------
        private static void CopySolution2InventoryBusinessData(IAlfaContext aCntx, Hashtable aHash,
                                                              AlfaInstance fromInst, AlfaInstance toInst, string aPropName)
        {
            AlfaReference to = toInst.Reference;
            // References already of class BusinessData are used unchanged. References of any other
            // class are looked up in aHash and replaced by their inventory copy when one exists.
            int businessDataClassId = aCntx.GetClassId("BusinessData");
            AlfaRefArray aArr = new AlfaRefArray();
            // Two modes. With a property name, that reference-array property is copied as
            // relations on toInst. With an empty name, BusinessDataUsage rows for fromInst are
            // duplicated onto toInst.
            if (!string.IsNullOrEmpty(aPropName))
            {
                aArr = aCntx.GetRefArrayValue(fromInst, aPropName);
                for (int i = 0; i < aArr.Count; i++)
                {
                    AlfaReference curRef = aArr[i];
                    AlfaReference toValRef = curRef;
                    if (curRef.ClassId != businessDataClassId)
                    {
                        AlfaInstance bSD = (AlfaInstance)aHash[curRef];
                        if (bSD != null)
                        {
                            toValRef = bSD.Reference;
                        }
                    }
                    // A reference with no hash entry still gets a relation, using the original
                    // solution-side reference.
                    aCntx.AddRelation(to, aPropName, toValRef);
                }
            }
            else
            {
                AlfaSql sql = new AlfaSql("BusinessDataUsage", "Object,Data,Create,Read,Update,Delete,Processing,IsInput,IsOutput,Description");
                // The filter is built by concatenating the reference's string form into the query
                // text, matching usages whose Object contains fromInst.
                sql.Where = " Object Contains '" + fromInst.Reference?.ToString() + "'";
                AlfaDataSet aSet = aCntx.GetDataSet(sql);
                aArr = aSet.GetColumnRefArray("Data");
                // Duplicates are removed, so several usage rows naming the same Data yield one new
                // usage. Its values come from the row GetBusinessDataUsageRow picks for that
                // reference.
                aArr.RemoveDuplications();
                for (int i = 0; i < aArr.Count; i++)
                {
                    AlfaReference curRef = aArr[i];
                    AlfaReference newRef = curRef;
                    if (curRef.ClassId != businessDataClassId)
                    {
                        AlfaInstance bSD = (AlfaInstance)aHash[curRef];
                        if (bSD != null)
                        {
                            newRef = bSD.Reference;
                        }
                    }
                    // A result of -1 means no row was found for the reference, and no usage is
                    // created.
                    int rowIndex = GetBusinessDataUsageRow(aSet, curRef);
                    if (rowIndex != -1)
                    {
                        AlfaInstance bDU = null; ;
                        bDU = aCntx.CreateInstance("BusinessDataUsage");
                        if (bDU != null)
                        {
                            // Row values are copied first, then Data and Object are overwritten.
                            // The new usage thus points at the inventory data and toInst rather
                            // than at the solution side.
                            CopyBusinessDataUsage(aSet, rowIndex, bDU);
                            bDU.PutValue("Data", newRef);
                            bDU.PutValue("Object", to);
                        }
                    }
                }
            }
        }
        //------------------------------------------------------------------------------------------------------
        private static void CopySolution2InventoryBusinessServices(IAlfaContext aCntx, Hashtable aHash,
                                                              AlfaInstance fromInst, AlfaInstance toInst)
        {
            AlfaModelSource ms = aCntx.ModelSource;
            // Works from the services that fromInst provides, as returned by the business service
            // manager. Entries that do not resolve to an instance are skipped.
            AlfaDataSet aProvSet = BusinessServiceManager.GetObjectProvidedServices(aCntx, fromInst.Reference);
            for (int i = 0; i < aProvSet.Count; i++)
            {
                AlfaInstance bSInst = aCntx.GetInstance(aProvSet[i].Reference);
                if (bSInst != null)
                {
                    //Find entry in hash table
                    AlfaInstance newBS = (AlfaInstance)aHash[bSInst.Reference];
                    // Only a service not yet in aHash gets a new instance, its Object and its
                    // Provider. A service reached again from another object reuses the existing
                    // copy and keeps its first Object and Provider.
                    if (newBS == null)
                    {
                        newBS = aCntx.CreateInstance("BusinessService");
                        aHash.Add(bSInst.Reference, newBS);
                        newBS.PutValue("Object", toInst.Reference);
                        AlfaReference dataRef = aCntx.GetRefValue(bSInst, "Provider");
                        // A solution Provider is replaced by its inventory copy only when hashed;
                        // otherwise Provider stays unset. With no Provider at all, the inventory
                        // object itself becomes the provider.
                        if (!dataRef.IsEmpty)
                        {
                            AlfaInstance newDataObj = (AlfaInstance)aHash[dataRef];
                            if (newDataObj != null)
                            {
                                newBS.PutValue("Provider", newDataObj.Reference);
                            }
                        }
                        else
                        {
                            newBS.PutValue("Provider", toInst.Reference);
                        }
                    }
                    // Properties are copied on every visit, including for a reused copy, so a
                    // shared service is rewritten each time it is reached.
                    ArtifactManager.CopyArtifactProperties(aCntx, bSInst, newBS, true);
                    ms.CopyInstance(bSInst, newBS, "Caption,Function,Category");
                    ms.CopyInstance(bSInst, newBS, "Operations");
                    ms.CopyInstance(bSInst, newBS, "CostCoverage");

                    //Copy BusinessData instances associated to the BusinessServices directly
                    CopySolution2InventoryBusinessData(aCntx, aHash, bSInst, newBS, "");
                }
            }

        }
        //------------------------------------------------------------------------------------------------------
        private static void CopySolution2InventoryTechnicalServices(IAlfaContext aCntx, Hashtable aHash,
                                                              AlfaInstance fromInst, AlfaInstance toInst)
        {
            ArtifactManager aMgr = SolutionFactory.CreateArtifactManager(aCntx);
            AlfaModelSource ms = aCntx.ModelSource;
            //Services
            
            AlfaInstRefArray tSrvInstRefs = new AlfaInstRefArray(aCntx.GetRefArrayValue(fromInst, "Services"));
            ms.GetActualInstances(tSrvInstRefs);
            tSrvInstRefs.RemoveNullInstances();
            for (int i = 0; i < tSrvInstRefs.Count; i++)
            {
                AlfaInstance tSolSrvInst = tSrvInstRefs[i].Instance;
                AlfaInstance tInvSrvInst = aCntx.CreateInstance("Service");
                aHash.Add(tSolSrvInst.Reference, tInvSrvInst);

                // The new service is attached to toInst's Services. Later the solution service
                // receives an InventoryObject relation back to its copy.
                ms.AddRelation(toInst, "Services", tInvSrvInst);

                aMgr.CopyArtifactProperties(tSolSrvInst, tInvSrvInst, false);
                ms.CopyInstance(tSolSrvInst, tInvSrvInst, "WSDL,NameSpaces,PortTypes,TargetNamespaceName,DataTypes,Vendor,SR_ServiceKey");
                ms.CopyInstance(tSolSrvInst, tInvSrvInst, "ObjectState,StartDate,EndDate,ShortName,Version");
                ms.CopyInstancePublicProperties(tSolSrvInst, tInvSrvInst);
                
                aCntx.AddRelation(tSolSrvInst, "InventoryObject", tInvSrvInst);

                // When the solution service references a DataTypes object, its DataTypes text goes
                // into a new ServiceDataTypes instance linked to the inventory service. The
                // solution-side object is not reused.
                AlfaReference tDataTypesRef = aCntx.GetRefValue(tSolSrvInst, "DataTypes");
                if (!tDataTypesRef.IsEmpty)
                {
                    string tDataTypes = aCntx.GetStrValue(tDataTypesRef, "DataTypes");
                    AlfaInstance tInvDataTypes = aCntx.CreateInstance("ServiceDataTypes");
                    aCntx.PutValue(tInvDataTypes, "DataTypes", tDataTypes);
                    aCntx.AddRelation(tInvDataTypes, "Service", tInvSrvInst);
                }

                //Service operations
                AlfaRefArray tOpRefs = aCntx.GetRefArrayValue(tSolSrvInst, "Operations");
                // Operation references are filtered by the ServiceOperation class id before being
                // resolved to instances. Unresolved ones are dropped.
                int tOpClassId = aCntx.GetClassId("ServiceOperation");
                tOpRefs.RemoveIfClass(tOpClassId, true);
                AlfaInstRefArray tOpInstRefs = new AlfaInstRefArray(tOpRefs);
                ms.GetActualInstances(tOpInstRefs);
                tOpInstRefs.RemoveNullInstances();
                for (int j = 0; j < tOpInstRefs.Count; j++)
                {
                    AlfaInstance tSolOpInst = tOpInstRefs[j].Instance;
                    AlfaInstance tInvOpInst = aCntx.CreateInstance("ServiceOperation");
                    ms.CopyInstance(tSolOpInst, tInvOpInst, "Name,Input,Output,DataTypes,Description");
                    aCntx.AddRelation(tSolOpInst, "InventoryObject", tInvOpInst);
                    // Each operation copy is registered in aHash so the mapping step can redirect
                    // TechnicalOperation references to it.
                    aHash.Add(tSolOpInst.Reference, tInvOpInst);
                    ms.AddRelation(tInvSrvInst, "Operations", tInvOpInst);
                }


            }
        }
        public static void CopySolution2InventoryTechServiceMapping(IAlfaContext aCntx, AlfaRefArray compRefs, Hashtable aHash)
        {
            AlfaSql sql = new AlfaSql("ServiceMapping", "Object,BusinessService,BusinessOperation,TechnicalService,TechnicalOperation");
            // Selects every ServiceMapping whose Object contains any reference in compRefs, given
            // as the array's SQL form.
            sql.Where = "Object ContainsOR " + compRefs.ToSqlString();

            AlfaDataSet aSet = aCntx.GetDataSet(sql);
            for (int index = 0; index < aSet.Count; index++)
            {
                AlfaReference mapObjRef = aSet.GetReference(index, "Object");
                AlfaReference mapBSRef = aSet.GetReference(index, "BusinessService");
                AlfaReference mapBORef = aSet.GetReference(index, "BusinessOperation");
                AlfaReference mapTSRef = aSet.GetReference(index, "TechnicalService");
                AlfaReference mapTORef = aSet.GetReference(index, "TechnicalOperation");

                AlfaReference newSMObjRef = mapObjRef;
                AlfaReference newSMBsRef = mapBSRef;
                AlfaReference newSMBoRef = mapBORef;
                AlfaReference newSMTsRef = mapTSRef;
                AlfaReference newSMToRef = mapTORef;

                AlfaInstance newSMObj = null;

                // Object, BusinessService, TechnicalService and TechnicalOperation are each
                // swapped for their inventory copy when aHash has one, else kept as read.
                newSMObj = (AlfaInstance)aHash[mapObjRef];
                if (newSMObj != null)
                {
                    newSMObjRef = newSMObj.Reference;
                }

                newSMObj = (AlfaInstance)aHash[mapBSRef];
                if (newSMObj != null)
                {
                    newSMBsRef = newSMObj.Reference;
                }

                // BusinessOperation is never redirected; the value from the row is used unchanged.
                newSMBoRef = mapBORef;

                newSMObj = (AlfaInstance)aHash[mapTSRef];
                if (newSMObj != null)
                {
                    newSMTsRef = newSMObj.Reference;
                }

                newSMObj = (AlfaInstance)aHash[mapTORef];
                if (newSMObj != null)
                {
                    newSMToRef = newSMObj.Reference;
                }

                // A mapping is created only when Object, BusinessService, TechnicalService and
                // TechnicalOperation are all non-empty; BusinessOperation may be empty. For
                // example, a row with an empty TechnicalOperation produces no new mapping.
                if ((!newSMObjRef.IsEmpty) &&
                    (!newSMBsRef.IsEmpty) &&
                    (!newSMTsRef.IsEmpty) && (!(newSMToRef.IsEmpty)))
                {
                    AlfaReference newSMRef = aCntx.CreateInstance("ServiceMapping").Reference;
                    aCntx.AddRelation(newSMRef, "Object", newSMObjRef);
                    aCntx.AddRelation(newSMRef, "BusinessService", newSMBsRef);
                    aCntx.AddRelation(newSMRef, "BusinessOperation", newSMBoRef);
                    aCntx.AddRelation(newSMRef, "TechnicalService", newSMTsRef);
                    aCntx.AddRelation(newSMRef, "TechnicalOperation", newSMToRef);
                }
            }
        }

        //------------------------------------------------------------------------------------------------------
        public static AlfaInstance CreateNewInventoryInformationFlow(IAlfaContext aCntx, Hashtable aHash, AlfaReference aSolIFRef, int aMandates)
        {
            AlfaModelSource ms = aCntx.ModelSource;
            string lifecycleState = ObjectStateManager.GetPlanStateName(aCntx);
            AlfaInstance solInst = aCntx.GetInstanceForUpdate(aSolIFRef);
            // A new InformationFlow is created on every call, with no lookup in aHash for an
            // existing copy.
            AlfaInstance invInst = aCntx.CreateInstance("InformationFlow");
            if (invInst == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Cannot create the new information flow."));
            }
            invInst.Mandates = aMandates;
            // Same Status save-and-restore around CopyArtifactProperties as for components,
            // keeping the new instance's initial Status.
            string newStatus = aCntx.GetStrValue(invInst, "Status", false);
            SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(solInst, invInst, true);
            aCntx.PutValue(invInst, "Status", newStatus);
            ms.CopyInstance(solInst, invInst, "ShortName,Version,StartDate,EndDate");
            ms.CopyInstance(solInst, invInst, "ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");
            CopyLifeCycle(aCntx, solInst, invInst);
            // Uses the property mode of the business data copy: the flow's Data references are
            // copied as relations, redirected through aHash where possible.
            CopySolution2InventoryBusinessData(aCntx, aHash, solInst, invInst, "Data");
            invInst.PutValue("ObjectState", lifecycleState);
            AlfaReference from = aCntx.GetRefValue(solInst, "From");
            AlfaReference fromOwner = aCntx.GetRefValue(solInst, "FromOwner");
            AlfaReference to = aCntx.GetRefValue(solInst, "To");
            AlfaReference toOwner = aCntx.GetRefValue(solInst, "ToOwner");

            int solAppClassId = aCntx.GetClassId("SolutionApplication");
            aCntx.GetClassId("SolutionComponet");
            string errorMsg = SolTr.Translate("A solution error occurred as a result of the creation of the information flow.");

            // Only endpoints owned by a SolutionApplication are redirected. Both the owner and the
            // endpoint must already be in aHash or the call throws. The components at both ends
            // must therefore have been created before their flows. Owners of other classes are
            // kept unchanged.
            if (fromOwner.ClassId == solAppClassId)
            {
                AlfaInstance newFromInst = (AlfaInstance)aHash[fromOwner];
                if (newFromInst == null)
                {
                    throw new AlfaSolutionException(errorMsg);
                }
                fromOwner = newFromInst.Reference;
                AlfaInstance newFrom = (AlfaInstance)aHash[from];
                if (newFrom == null)
                {
                    throw new AlfaSolutionException(errorMsg);
                }
                from = newFrom.Reference;
            }
            if (toOwner.ClassId == solAppClassId)
            {
                AlfaInstance newToOwnerInst = (AlfaInstance)aHash[toOwner];
                if (newToOwnerInst == null)
                {
                    throw new AlfaSolutionException(errorMsg);
                }
                toOwner = newToOwnerInst.Reference;
                AlfaInstance newToInst = (AlfaInstance)aHash[to];
                if (newToInst == null)
                {
                    throw new AlfaSolutionException(errorMsg);
                }
                to = newToInst.Reference;
            }

            AlfaReference invRef = invInst.Reference;
            ms.AddRelation(invRef, "From", from);
            ms.AddRelation(invRef, "To", to);
            ms.AddRelation(invRef, "FromOwner", fromOwner);
            ms.AddRelation(invRef, "ToOwner", toOwner);

            // Interface information and interface systems are copied via the information flow
            // manager, passing aHash so it can resolve references as well.
            InformationFlowManager.CopyIFInterfaceInfo(aCntx, solInst.Reference, invInst.Reference, aHash);
            InformationFlowManager.CopyInterfaceSystems(aCntx, solInst.Reference, invInst.Reference, aHash, false);

            AlfaReference solTargetServiceRef = aCntx.GetRefValue(solInst, "TargetService");
            if (!solTargetServiceRef.IsEmpty)
            {
                AlfaInstance solTargetServiceInst = aCntx.GetInstance(solTargetServiceRef);
                if (solTargetServiceInst != null)
                {
                    AlfaReference serviceRef = aCntx.GetRefValue(solTargetServiceInst, "Service");
                    if (!serviceRef.IsEmpty)
                    {
                        // A target service of class SolutionBusinessService must have an inventory
                        // copy in aHash. Without one, the reference is cleared and no
                        // IFTargetService is created. Other classes are kept as is.
                        if (aCntx.GetClassName(serviceRef) == "SolutionBusinessService")
                        {
                            AlfaInstance newServiceInst = (AlfaInstance)aHash[serviceRef];
                            if (newServiceInst != null)
                            {
                                serviceRef = newServiceInst.Reference;
                            }
                            else
                            {
                                serviceRef = AlfaReference.Empty;
                            }
                        }
                        if (!serviceRef.IsEmpty)
                        {
                            // The new IFTargetService takes its Operations from the solution
                            // target service, links to the resolved Service and is attached to the
                            // flow's TargetService.
                            AlfaInstance invTargetServiceInst = aCntx.CreateInstance("IFTargetService");
                            aCntx.ModelSource.CopyInstance(solTargetServiceInst, invTargetServiceInst, "Operations");
                            aCntx.AddRelation(invTargetServiceInst.Reference, "Service", serviceRef);
                            aCntx.ModelSource.AddRelation(invInst, "TargetService", invTargetServiceInst);
                        }
                    }
                }
            }
            return invInst;
        }
        //------------------------------------------------------------------------------------------------------
        private static AlfaInstance CreateNewInventoryFunctionalModule(IAlfaContext aCntx, Hashtable aHash, AlfaReference aSolFM)
        {
            // Name, BusinessFunctions and Domain are copied first. Artifact properties are then
            // copied with the flag false, and the initial Status is restored afterwards. No
            // Mandates are set here.
            AlfaInstance solFM = aCntx.GetInstance(aSolFM);
            AlfaInstance invFM = aCntx.CreateInstance("FunctionalModule");
            aCntx.ModelSource.CopyInstance(solFM, invFM, "Name,BusinessFunctions,Domain");
            string newStatus = aCntx.GetStrValue(invFM, "Status", false);
            SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(solFM, invFM, false);
            aCntx.PutValue(invFM, "Status", newStatus);
            return invFM;
        }

        //------------------------------------------------------------------------------------------------------
        private static AlfaInstance CreateNewInventoryBusinessSupport(IAlfaContext aCntx, Hashtable aHash, AlfaReference aSolBSRef, int aMandates)
        {
            AlfaModelSource ms = aCntx.ModelSource;
            string lifecycleState = ObjectStateManager.GetPlanStateName(aCntx);
            AlfaInstance solInst = GetInstanceForUpdate(aCntx, aSolBSRef);
            // Returns null instead of throwing when the solution instance is missing or when
            // Object, XObject or YObject is empty. Callers must handle a null result.
            if (solInst == null)
            {
                return null;
            }
            AlfaReference solTools = aCntx.GetRefValue(solInst, "Object");
            AlfaReference Xobject = aCntx.GetRefValue(solInst, "XObject");
            AlfaReference Yobject = aCntx.GetRefValue(solInst, "YObject");
            if (solTools.IsEmpty || Xobject.IsEmpty || Yobject.IsEmpty)
            {
                return null;
            }
            AlfaInstance invInst = aCntx.CreateInstance("BusinessSupport");
            if (invInst == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Cannot create the new business support."));
            }
            invInst.Mandates = aMandates;
            string newStatus = aCntx.GetStrValue(invInst, "Status", false);
            SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(solInst, invInst, true);
            aCntx.PutValue(invInst, "Status", newStatus);
            ms.CopyInstance(solInst, invInst, "StartDate,EndDate");
            ms.CopyInstance(solInst, invInst, "Relevance,Aspects");
            ms.CopyInstance(solInst, invInst, "BPVersion");
            invInst.PutValue("ObjectState", lifecycleState);
            // An Object that is not an Application must have an inventory copy in aHash, otherwise
            // this throws. XObject and YObject are related unchanged.
            if (aCntx.GetClassName(solTools) != "Application")
            {
                AlfaInstance newTools = (AlfaInstance)aHash[solTools];
                if (newTools == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Cannot find the business support's application."));
                }
                solTools = newTools.Reference;
            }
            AlfaRefArray BSList = aCntx.GetRefArrayValue(solInst, "BusinessServices");
            // Each business service is redirected to its inventory copy when hashed. Otherwise the
            // solution reference itself is related.
            for (int i = 0; i < BSList.Count; i++)
            {
                AlfaInstance newBS = (AlfaInstance)aHash[BSList[i]];
                if (newBS == null)
                {
                    aCntx.AddRelation(invInst.Reference, "BusinessServices", BSList[i]);
                }
                else
                {
                    aCntx.AddRelation(invInst.Reference, "BusinessServices", newBS.Reference);
                }
            }
            aCntx.AddRelation(invInst.Reference, "Object", solTools);
            aCntx.AddRelation(invInst.Reference, "XObject", Xobject);
            aCntx.AddRelation(invInst.Reference, "YObject", Yobject);
            CopyLifeCycle(aCntx, solInst, invInst);
            return invInst;
        }
        //------------------------------------------------------------------------------------------------------
        private static void CheckInventoryUniqueKey(IAlfaContext aCntx, string aClassName, AlfaReference aRef)
        {
            // The reference overloads return silently when the reference does not resolve, so no
            // check takes place.
            AlfaInstance inst = aCntx.GetInstance(aRef);
            if (inst == null)
            {
                return;
            }
            CheckInventoryUniqueKey(aCntx, aClassName, inst);
        }
        //------------------------------------------------------------------------------------------------------
        private static void CheckInventoryUniqueKey(IAlfaContext aCntx, string aClassName, AlfaReference aRef, AlfaReference aValidInvRef)
        {
            AlfaInstance inst = aCntx.GetInstance(aRef);
            if (inst == null)
            {
                return;
            }
            CheckInventoryUniqueKey(aCntx, aClassName, inst, aValidInvRef);
        }
        //------------------------------------------------------------------------------------------------------
        private static void CheckInventoryUniqueKey(IAlfaContext aCntx, string aClassName, AlfaInstance anInst)
        {
            CheckInventoryUniqueKey(aCntx, aClassName, anInst, AlfaReference.Empty);
        }
        //------------------------------------------------------------------------------------------------------
        private static void CheckInventoryUniqueKey(IAlfaContext aCntx, string aClassName, AlfaInstance anInst, AlfaReference aValidInvRef)
        {
            // An unknown class name skips the check entirely.
            AlfaClass aCls = aCntx.ModelSource.FindClassByName(aClassName);
            if (aCls == null)
            {
                return;
            }
            AlfaClassKey aKey = null;
            // Only the first key marked Unique is enforced; any further unique keys are ignored.
            for (int i = 0; i < aCls.Keys.Count; i++)
            {
                AlfaClassKey ck = aCls.Keys[i];
                if (ck.Unique)
                {
                    aKey = ck;
                    break;
                }
            }
            if (aKey == null || aKey.Content.Count == 0)
                return; //No unique constraint that we need to care about

            AlfaSql aSql = new AlfaSql(aClassName, "Project");
            aSql.Where = "";
            for (int x = 0; x < aKey.Content.Count; x++)
            {
                string aAttr = aKey.Content[x];
                // Every attribute of the key must have a defined value on the instance, otherwise
                // this throws naming that attribute. Each search item is appended, followed by a
                // space.
                AlfaValue val = anInst.GetValue(aAttr);
                if (val == null || !val.Defined())
                {
                    throw new AlfaSolutionException(SolTr.Translate("You must define a value for the attribute in order to fulfill the configured uniqueness constraint") + ": " + aAttr);
                }
                aSql.Where += aSql.CreateSearchItem(aAttr, val, true) + " ";
            }
            AlfaReference aProjRef = aCntx.GetRefValue(anInst, "Project");
            if (!aProjRef.IsEmpty)
            {
                // With a Project set, only objects whose Project is null or does not contain that
                // project count as clashes. For a two-attribute key the filter becomes (AND (OR
                // Project IS NULL Project NOT Contains p) item1 item2 ).
                aSql.Where = "(AND (OR Project IS NULL Project NOT Contains " + aProjRef.ToSqlString() + ") " + aSql.Where + ")";
            }
            else
            {
                aSql.Where = "(AND " + aSql.Where + ")";
            }

            AlfaDataSet aSet = aCntx.GetDataSet(aSql);
            if (aSet.Count != 0)
            {
                // A hit is tolerated only when aValidInvRef is given and it is the sole row. For
                // example, two rows, one of them aValidInvRef, still throw.
                if (!aValidInvRef.IsEmpty && aSet.Count == 1 && aSet[0].Reference.Equals(aValidInvRef))
                {
                    return;
                }
                throw new AlfaSolutionException(SolTr.Translate("Uniqueness constraints were violated when you attempted to check in the solution to the inventory.")
                                        + SolTr.Translate("You must define a unique combination of values for solution objects that are different than the existing values defined for inventory objects")
                                        + ": " + aKey.Content.ToCommaString());
            }
        }
        #region Undo Check-In
        //------------------------------------------------------------------------------------------------------
        public static void UndoSolutionRetiredObjects(IAlfaContext aCntx, AlfaReference aSolRef, string aClassName, AlfaStrArray protocol)
        {
            //Find RETIRED objects
            AlfaSql sql = null;
            AlfaDataSet aSet = null;
            sql = new AlfaSql(aClassName, "Name,Version");
            // Retired objects are those of the given class in the solution's project with Deleted
            // = 1. Each is undone individually.
            sql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            aSet = aCntx.GetDataSet(sql);

            for (int i = 0; i < aSet.Count; i++)
            {
                // The display name joins Name and Version with a space. It is passed to the undo
                // routine, whose returned message is added to the protocol.
                string name = aSet.GetCombinedString(i, "Name,Version", " ", true);

                string undoMsg = UndoRetireInventoryObject(aCntx, aSet[i].Reference, name);
                protocol.Add(undoMsg);

            }

        }
        //------------------------------------------------------------------------------------------------------
        public static void UndoSolutionNewUpdatingObjects(IAlfaContext aCntx, AlfaReference aSolRef, string aClassName, AlfaStrArray protocol, InstanceCacheManager icm)
        {
            //Find NEW and UPDATING objects

            AlfaSql sql = null;
            AlfaDataSet aSet = null;
            sql = new AlfaSql(aClassName, "Name,Version,Updating");
            // Objects with Deleted null or 0 in the solution's project are considered. The
            // Updating flag chooses between undoing a creation and undoing an update, the latter
            // also receiving the instance cache manager.
            sql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted IS NULL Deleted = 0))";
            aSet = aCntx.GetDataSet(sql);

            for (int i = 0; i < aSet.Count; i++)
            {
                string undoMsg;
                bool updating = aSet.GetBool(i, "Updating");
                string name = aSet.GetCombinedString(i, "Name,Version", " ", true);
                if (!updating)
                {
                    undoMsg = UndoCreateNewInventoryObject(aCntx, aSet[i].Reference, name);
                }
                else
                {
                    undoMsg = UndoUpdateInventoryObject(aCntx, aSet[i].Reference, name, icm);
                }
                protocol.Add(undoMsg);
            }
        }
        #endregion
    }
}
