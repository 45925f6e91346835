/*
 * Applies an edited solution-side information flow back onto its inventory information flow. It
 * also provides helpers that do the same for business data usages, provided business services,
 * technical services with their operations, and service mappings. Each routine matches solution
 * objects to inventory objects through a Base reference, reuses the match or creates a new
 * inventory instance, copies properties across, and deletes inventory objects that no solution
 * object matched. The shared Hashtable aHash maps solution references to inventory instances: each
 * routine reads earlier entries to translate references and adds its own, so objects that others
 * point at must be handled before those that point at them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ITPlanSolution;
using AlfaCore;
using QuanoLix;
using ObdaLix;
using System.Data;

namespace ITPlanSolution
{
	public partial class ArchitecturePlanManager
	{

        /// <summary>
        /// Returns the updated inventory flow, or null after adding a message to protocol when the
        /// solution flow's Base cannot be loaded for update. Requires aHash to already map any
        /// SolutionApplication used as FromOwner or ToOwner, together with its From or To endpoint;
        /// otherwise AlfaSolutionException is thrown after several inventory values have already
        /// been changed. Adds the flow itself and each of its interface systems to aHash.
        /// </summary>
        public static AlfaInstance UpdateInventoryInformationFlow(IAlfaContext aCntx,
            AlfaStrArray protocol,
			Hashtable aHash, AlfaReference aSolIFRef)
        {
            AlfaModelSource ms = aCntx.ModelSource;
            // The plan state name is read once here and written to the inventory flow's
            // ObjectState after the copies below.
            string sPlanState = ObjectStateManager.GetPlanStateName(aCntx);
            string sError = "";

            AlfaInstance aSolIFInst = GetInstanceForUpdate(aCntx, aSolIFRef);

            // Get inventory IF
            AlfaReference srcIFRef = aCntx.GetRefValue(aSolIFInst, "Base");

            // Get solution project.
            AlfaReference solProjRef = aCntx.GetRefValue(aSolIFInst, "Project");

            AlfaInstance dstIFInst = GetInstanceForUpdate(aCntx, srcIFRef);
            if (dstIFInst == null)
            {
                // The message joins the translated text with the solution flow's Name and Version,
                // concatenated with no separator between them.
                sError = SolTr.Translate("The inventory information flow does not exist") + ": " + aCntx.GetStrValue(aSolIFInst, "Name")
                    + aCntx.GetStrValue(aSolIFInst, "Version");
                protocol.Add(sError);
                return null;
            }

            // Get old values & set new ones.
            AlfaReference oldFromRef = aCntx.GetRefValue(aSolIFInst, "From");
            // These endpoint references come from the solution flow. They are written to the
            // inventory flow unchanged unless their owner is a SolutionApplication, in which case
            // the blocks below swap them for inventory counterparts.
            AlfaReference oldFromOwnerRef = aCntx.GetRefValue(aSolIFInst, "FromOwner");
            AlfaReference oldToRef = aCntx.GetRefValue(aSolIFInst, "To");
            AlfaReference oldToOwnerRef = aCntx.GetRefValue(aSolIFInst, "ToOwner");

            InstanceCacheManager instCacheManager = new InstanceCacheManager(ms);
            instCacheManager.CreateSolutionArchitectureClassEntries();

            // At this point we really only need the IF and its related interfacesystems
            AlfaInstArray instCol = instCacheManager.LoadInstanceCascade(srcIFRef, false);

            // Serialize IF and its data into xml string.
            string sOldInfoFlowValues = instCacheManager.Instances2XmlString(instCol);
            // The snapshot of the inventory flow and its cascade is taken and stored on the
            // solution flow before any value is copied, so InstanceXml holds the inventory state
            // as it was before this update.
            aCntx.PutValue(aSolIFInst, "InstanceXml", sOldInfoFlowValues);

            // Copy artifact values.
            var artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
            artifactManager.CopyArtifactProperties(aSolIFInst, dstIFInst, true);

            // Copy basic data.
            ms.CopyInstance(aSolIFInst, dstIFInst, "ShortName,Version,StartDate,EndDate");

            // Copy transport mechanism props.
            ms.CopyInstance(aSolIFInst, dstIFInst, "ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");

            // Add reference to inventory project.
            ms.AddRelation(srcIFRef, "Project", solProjRef);

            // Lifecycle.
            UpdateLifeCycle(aCntx, aSolIFInst, dstIFInst);

            // Handle business data objects.
            UpdateInventoryBusinessData(aCntx, aHash, aSolIFInst, dstIFInst, "Data");

            // Set correct object states.
            dstIFInst.PutValue("ObjectState", sPlanState);

            // Registering the flow here lets the later steps, such as CopyIFInterfaceInfo and
            // CopyInterfaceSystem, translate references to it.
            aHash[aSolIFInst.Reference] = dstIFInst;

            // iAppClassId decides which endpoints get remapped; endpoints of any other class are
            // kept exactly as the solution flow holds them.
            int iAppClassId = aCntx.GetClassId("SolutionApplication");
            int iCompClassId = aCntx.GetClassId("SolutionComponet");

            // One shared message is prepared for all four lookups below; any missing mapping
            // aborts the update with it.
            sError = SolTr.Translate("A solution error occurred as a result of the update to the information flow.");

            // Example: FromOwner is SolutionApplication S1 and From is its item F1. aHash must
            // hold S1 -> I1 and F1 -> G1, and the inventory flow then gets FromOwner I1 and From
            // G1.
            if (oldFromOwnerRef.ClassId == iAppClassId)
            {
                AlfaInstance newFromOwnerInst = (AlfaInstance)aHash[oldFromOwnerRef];
                if (newFromOwnerInst == null)
                {
                    throw new AlfaSolutionException(sError);
                }
                oldFromOwnerRef = newFromOwnerInst.Reference;

                AlfaInstance newFromInst = (AlfaInstance)aHash[oldFromRef];
                if (newFromInst == null)
                {
                    throw new AlfaSolutionException(sError);
                }
                oldFromRef = newFromInst.Reference;

            }

            // The receiving side is remapped in the same way, checked independently of the sending
            // side.
            if (oldToOwnerRef.ClassId == iAppClassId)
            {
                AlfaInstance newToOwnerInst = (AlfaInstance)aHash[
                    oldToOwnerRef];
                if (newToOwnerInst == null)
                {
                    throw new AlfaSolutionException(sError);
                }
                oldToOwnerRef = newToOwnerInst.Reference;
                AlfaInstance newToInst = (AlfaInstance)aHash[
                    oldToRef];
                if (newToInst == null)
                {
                    throw new AlfaSolutionException(sError);
                }
                oldToRef = newToInst.Reference;
            }

            // The relations are set on srcIFRef; each holds either the original solution reference
            // or the remapped inventory one.
            ms.AddRelation(srcIFRef, "From", oldFromRef);
            ms.AddRelation(srcIFRef, "To", oldToRef);
            ms.AddRelation(srcIFRef, "FromOwner", oldFromOwnerRef);
            ms.AddRelation(srcIFRef, "ToOwner", oldToOwnerRef);

            // Information exchange.
            InformationFlowManager.CopyIFInterfaceInfo(aCntx, aSolIFInst.Reference,
                srcIFRef, aHash);

            // Information flow ownership.
            AlfaDataSet solDS = InformationFlowManager.GetInterfaceSystems(aCntx, aSolIFInst.Reference);
            // The Base references of the solution interface systems, with empty entries dropped,
            // name the inventory interface systems that are still in use.
            AlfaRefArray solInterfaceSystems = solDS.GetColumnRefArray("Base");
            solInterfaceSystems.RemoveEmpty();

            AlfaDataSet invDS = InformationFlowManager.GetInterfaceSystems(aCntx, dstIFInst.Reference);
            // Inventory interface systems not named by any solution Base are the ones deleted
            // further down. Example: inventory {A,B,C} and solution bases {A,C} leave {B}.
            AlfaRefArray inventoryInterfaceSystems = invDS.GetRowsReferences().Difference(solInterfaceSystems);

            // Prefetch instances to avoid separate DB queries
            AlfaInstRefArray prefetchRefs = new AlfaInstRefArray();
            // The solution interface systems and their Base instances are fetched in one call, so
            // the loop below finds either kind in instanceDict.
            prefetchRefs.Add(solDS.GetRowsReferences());
            prefetchRefs.Add(solInterfaceSystems);
            aCntx.ModelSource.GetInstances(prefetchRefs);

            // Build instance dictionary from the prefetched instances (avoid re-query per reference)
            var instanceDict = new Dictionary<AlfaReference, AlfaInstance>();
            // Entries whose instance could not be loaded are skipped, so a solution interface
            // system that did not load is neither mapped nor copied.
            foreach (AlfaInstRef instRef in prefetchRefs)
            {
                if (instRef.Instance != null)
                    instanceDict[instRef.Instance.Reference] = instRef.Instance;
            }

            // Process updates first so hash references are created before other operations
            var interfaceSystemsToUpdate = new List<Tuple<AlfaInstance, AlfaInstance>>();
            for (int i = 0; i < solDS.Count; i++)
            {
                var solInterfaceSystemRef = solDS[i].Reference;
                var srcBase = solDS.GetReference(i, "Base");

                AlfaInstance solInterfaceSystemInst;
                if (instanceDict.TryGetValue(solInterfaceSystemRef, out solInterfaceSystemInst))
                {
                    AlfaInstance dstInterfaceSystemInst;
                    // An empty Base, or one whose instance was not loaded, produces a new
                    // inventory InterfaceSystem instead of reusing one.
                    if (!srcBase.IsEmpty && instanceDict.ContainsKey(srcBase))
                    {
                        dstInterfaceSystemInst = instanceDict[srcBase];
                    }
                    else
                    {
                        dstInterfaceSystemInst = aCntx.CreateInstance("InterfaceSystem");
                    }
                    interfaceSystemsToUpdate.Add(new Tuple<AlfaInstance, AlfaInstance>(solInterfaceSystemInst, dstInterfaceSystemInst));
                    // Every solution interface system is mapped before any copy runs. When
                    // CopyInterfaceSystem follows references between interface systems of this
                    // flow, aHash already resolves them; copying inside this loop would find later
                    // siblings still unmapped.
                    aHash[solInterfaceSystemInst.Reference] = dstInterfaceSystemInst;
                }
            }

            // Now perform the updates, hash already contains needed refs
            foreach (var tuple in interfaceSystemsToUpdate)
            {
                InformationFlowManager.CopyInterfaceSystem(aCntx, tuple.Item1, tuple.Item2, aHash, true);
            }

            // Delete only remaining inventory-side interface systems.
            for (int i = 0; i < inventoryInterfaceSystems.Count; i++)
            {
                // This runs after the copies, so only inventory interface systems left without a
                // solution match are removed; matched ones were reused above.
                aCntx.DeleteInstance(inventoryInterfaceSystems[i]);
            }

            // Both target-service links are read after the copies, so the inventory one reflects
            // whatever the earlier steps left on dstIFInst.
            AlfaReference oldTargetServRef = aCntx.GetRefValue(aSolIFInst, "TargetService");
            AlfaReference newTargetServRef = aCntx.GetRefValue(dstIFInst, "TargetService");

            // There are three cases. If the solution flow has a target service, it is synced onto
            // the inventory side. If only the inventory flow has one, it is unlinked and deleted.
            // If neither has one, nothing happens.
            if (!oldTargetServRef.IsEmpty)
            {
                AlfaInstance oldTargetServInst = aCntx.GetInstance(oldTargetServRef);
                if (oldTargetServInst != null)
                {
                    AlfaReference oldServRef = aCntx.GetRefValue(oldTargetServInst, "Service");
                    if (!oldServRef.IsEmpty)
                    {
                        // A solution-level business service must be swapped for its inventory
                        // counterpart. If aHash has none, the reference is cleared and the whole
                        // target-service sync is skipped. Services of other classes are used as
                        // they are.
                        if (aCntx.GetClassName(oldServRef) == "SolutionBusinessService")
                        {
                            AlfaInstance newServInst = (AlfaInstance)aHash[oldServRef];
                            if (newServInst != null)
                            {
                                oldServRef = newServInst.Reference;
                            }
                            else
                            {
                                oldServRef = AlfaReference.Empty;
                            }
                        }
                        if (!oldServRef.IsEmpty)
                        {
                            AlfaInstance targetInst = null;
                            // With no inventory target service yet, a new IFTargetService is
                            // created and attached to the inventory flow before its operations are
                            // filled.
                            if (newTargetServRef.IsEmpty)
                            {
                                targetInst = aCntx.CreateInstance("IFTargetService");
                                ms.AddRelation(dstIFInst, "TargetService", targetInst);
                            }
                            else
                            {
                                targetInst = GetInstanceForUpdate(aCntx, newTargetServRef);
                            }

                            if (targetInst != null)
                            {
                                // Handle operations.
                                AlfaRefArray oldRefs = aCntx.GetRefArrayValue(oldTargetServInst, "Operations");
                                // The operations are made equal to the solution target service's
                                // set by difference rather than by clearing. Example: solution
                                // {A,B} and inventory {B,C}: C is removed, A is added and B is
                                // untouched, leaving {A,B}.
                                AlfaRefArray oldTargetOpers = aCntx.GetRefArrayValue(targetInst, "Operations");
                                for (int i = 0; i < oldTargetOpers.Count; i++)
                                {
                                    if (!oldRefs.Contains(oldTargetOpers[i]))
                                    {
                                        aCntx.RemoveRelation(targetInst.Reference, "Operations", oldTargetOpers[i]);
                                    }
                                }

                                for (int i = 0; i < oldRefs.Count; i++)
                                {
                                    if (!oldTargetOpers.Contains(oldRefs[i]))
                                    {
                                        aCntx.AddRelation(targetInst.Reference, "Operations", oldRefs[i]);
                                    }
                                }

                                // Service is set after the operations, to the inventory service or
                                // to the unchanged reference.
                                aCntx.AddRelation(targetInst.Reference, "Service", oldServRef);
                            }
                        }
                    }
                }
            }
            else if (!newTargetServRef.IsEmpty)
            {
                // The TargetService link is removed from the inventory flow before the target
                // instance itself is deleted.
                aCntx.RemoveRelation(dstIFInst.Reference, "TargetService", newTargetServRef);
                aCntx.DeleteInstance(newTargetServRef);
            }

            // Marks as Dirty the SolutionInformationFlow rows whose Base contains this inventory
            // flow and that pass the Updating filter, since the inventory flow they were built
            // from has just changed.
            AlfaUpdateSql sql = new AlfaUpdateSql("SolutionInformationFlow");
            sql.Update = " Dirty = 1";
            sql.Where = " ( AND Updating = 1 Base Contains " + srcIFRef.ToSqlString() + " )";
            aCntx.ModelSource.ExecuteCommandSql(sql);

            // This runs after the bulk statement, which may also have matched aSolIFRef itself, so
            // the flow that was just applied ends with Dirty = 0.
            sql = new AlfaObjectUpdateSql("SolutionInformationFlow", aSolIFRef);
            sql.Update = " Dirty = 0";
            aCntx.ModelSource.ExecuteCommandSql(sql);

            return dstIFInst;
        }

        /// <summary>
        /// A linear scan that returns the index of the first row whose Data equals aDataRef, or -1.
        /// Example: with the Data column [D1, D2, D1], D1 gives 0 and D3 gives -1. Only the first
        /// match is seen, so callers leave later rows with the same Data alone.
        /// </summary>
        private static int GetBusinessDataUsageRow(AlfaDataSet ds, AlfaReference aDataRef)
        {
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds.GetReference(i, "Data").Equals(aDataRef))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Syncs the business data of fromInst onto toInst in one of two modes. With a property
        /// name, it aligns that reference-array property. With a null or empty name, it works on
        /// BusinessDataUsage rows whose Object is the instance. In both modes BusinessData
        /// references are kept as they are, other references go through aHash and are dropped when
        /// unmapped, and target entries the source no longer names are removed.
        /// </summary>
        private static void UpdateInventoryBusinessData(IAlfaContext aCntx, Hashtable aHash,
            AlfaInstance fromInst, AlfaInstance toInst, string aPropName)
        {
            int iClassId = aCntx.GetClassId("BusinessData");
            AlfaRefArray aNewPropRefs = new AlfaRefArray();

            if (!string.IsNullOrEmpty(aPropName))
            {
                AlfaRefArray fromPropRefs = aCntx.GetRefArrayValue(fromInst, aPropName);
                AlfaRefArray toPropRefs = aCntx.GetRefArrayValue(toInst, aPropName);

                // Update properties.
                for (int i = 0; i < fromPropRefs.Count; i++)
                {
                    AlfaReference aRef = fromPropRefs[i];
                    // BusinessData references are the same objects on both sides, so they are
                    // compared directly; any other class is a solution-side object that must be
                    // translated.
                    if (aRef.ClassId == iClassId)
                    {
                        // A reference already on the target is only recorded, so it survives the
                        // removal step. A missing one is added and needs no record, because it was
                        // not in toPropRefs and so cannot be removed.
                        if (toPropRefs.IndexOf(aRef) != -1)
                        {
                            aNewPropRefs.Add(aRef);
                        }
                        else
                        {
                            aCntx.AddRelation(toInst.Reference, aPropName, aRef);
                        }
                    }
                    else
                    {
                        // An unmapped reference is skipped entirely, so nothing for it appears on
                        // the target.
                        AlfaInstance newInst = (AlfaInstance)aHash[aRef];
                        if (newInst != null)
                        {
                            aNewPropRefs.Add(newInst.Reference);
                            aCntx.AddRelation(toInst.Reference, aPropName, newInst.Reference);
                        }
                    }
                }

                // BusinessData references already present on both sides and every mapped reference
                // end up in aNewPropRefs, so only inventory references that the flow no longer
                // names fall into aRemoved.
                AlfaRefArray aRemoved = toPropRefs.Difference(aNewPropRefs);

                // Remove possible inventory object refs that are missing in information flow.
                for (int i = 0; i < aRemoved.Count; i++)
                {
                    AlfaReference aRef = aRemoved[i];
                    aCntx.RemoveRelation(toInst.Reference, aPropName, aRef);
                }
            }
            else
            {
                // The source query includes Description because CopyBusinessDataUsage copies it;
                // the target query only needs Data and the row references.
                string sSql = "Object,Data,Create,Read,Update,Delete,Processing,IsInput,IsOutput,Description";
                AlfaSql dbSql = new AlfaSql("BusinessDataUsage", sSql, "");
                dbSql.Where = " Object = '" + fromInst.Reference + "'";
                AlfaDataSet fromDs = aCntx.GetDataSet(dbSql);
                AlfaRefArray fromPropRefs = fromDs.GetColumnRefArray("Data");

                sSql = "Object,Data,Create,Read,Update,Delete,Processing,IsInput,IsOutput";
                dbSql = new AlfaSql("BusinessDataUsage", sSql, "");
                dbSql.Where = " Object = '" + toInst.Reference + "'";
                AlfaDataSet toDs = aCntx.GetDataSet(dbSql);

                // toPropRefs may list the same Data more than once when several usage rows share
                // it.
                AlfaRefArray toPropRefs = toDs.GetColumnRefArray("Data");

                // Update properties.
                for (int i = 0; i < fromPropRefs.Count; i++)
                {
                    AlfaReference aRef = fromPropRefs[i];
                    // For a BusinessData reference the target already uses, the usage row is
                    // updated in place, or created when no row is found. For one the target does
                    // not use yet, a new usage is created.
                    if (aRef.ClassId == iClassId)
                    {
                        if (toPropRefs.IndexOf(aRef) != -1)
                        {
                            aNewPropRefs.Add(aRef);
                            // Handle bus.obj. usage.
                            int fromRow = GetBusinessDataUsageRow(fromDs, aRef);
                            int toRow = GetBusinessDataUsageRow(toDs, aRef);
                            if (fromRow == -1)
                            {
                                if (toRow != -1)
                                {
                                    aCntx.DeleteInstance(toDs[toRow].Reference);
                                }
                            }
                            else
                            {
                                AlfaInstance busDatUsageInst = null;
                                // Reusing the target row keeps that usage instance. Object is set
                                // afterwards in both paths, so a newly created row is attached to
                                // toInst.
                                if (toRow != -1)
                                {
                                    busDatUsageInst = GetInstanceForUpdate(aCntx, toDs[toRow].Reference);
                                }
                                else
                                {
                                    // A new usage needs its Data set here, because
                                    // CopyBusinessDataUsage copies only the flags and Description.
                                    busDatUsageInst = aCntx.CreateInstance("BusinessDataUsage");
                                    if (busDatUsageInst != null)
                                        busDatUsageInst.PutValue("Data", aRef);
                                }
                                if (busDatUsageInst != null)
                                {
                                    CopyBusinessDataUsage(fromDs, fromRow, busDatUsageInst);
                                    busDatUsageInst.PutValue("Object", toInst.Reference);
                                }
                            }
                        }
                        else
                        {
                            // Does not exist in new, create new usages.
                            int fromRow = GetBusinessDataUsageRow(fromDs, aRef);
                            if (fromRow != -1)
                            {
                                AlfaInstance busDatUsageInst = aCntx.CreateInstance("BusinessDataUsage");
                                if (busDatUsageInst != null)
                                {
                                    CopyBusinessDataUsage(fromDs, fromRow, busDatUsageInst);
                                    busDatUsageInst.PutValue("Data", aRef);
                                    busDatUsageInst.PutValue("Object", toInst.Reference);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A mapped reference always gets a new usage pointing at the inventory
                        // object. It is not added to aNewPropRefs, so if the target already has a
                        // usage for that inventory object, that row falls into aRemoved and is
                        // deleted below, leaving only the new one.
                        AlfaInstance newInst = (AlfaInstance)aHash[aRef];
                        if (newInst != null)
                        {
                            // Handle bus.obj. usage.
                            int fromRow = GetBusinessDataUsageRow(fromDs, aRef);
                            if (fromRow != -1)
                            {
                                AlfaInstance busDatUsageInst = aCntx.CreateInstance("BusinessDataUsage");
                                if (busDatUsageInst != null)
                                {
                                    CopyBusinessDataUsage(fromDs, fromRow, busDatUsageInst);
                                    busDatUsageInst.PutValue("Data", newInst.Reference);
                                    busDatUsageInst.PutValue("Object", toInst.Reference);
                                }
                            }
                        }
                    }
                }

                // Example: the target has usages for D1, D2 and X', and the source uses D1 and
                // solution object X mapped to X'. aNewPropRefs is {D1}, so the rows for D2 and X'
                // are deleted, while the new usage for X' was created above.
                AlfaRefArray aRemoved = toPropRefs.Difference(aNewPropRefs);

                // Remove possible inventory object refs that are missing in information flow.
                for (int i = 0; i < aRemoved.Count; i++)
                {
                    AlfaReference aRef = aRemoved[i];
                    // Delete right away to avoid redundand data usages.
                    int toRow = GetBusinessDataUsageRow(toDs, aRef);
                    if (toRow != -1)
                    {
                        // Only the first usage row per reference is deleted, as found by
                        // GetBusinessDataUsageRow.
                        aCntx.DeleteInstance(toDs[toRow].Reference);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the seven boolean flags and Description from one dataset row onto a usage
        /// instance; Data and Object are left for the caller to set.
        /// </summary>
        private static void CopyBusinessDataUsage(AlfaDataSet dsUsage, int iFromRow, AlfaInstance toInst)
        {
            toInst.PutValue("Create", dsUsage.GetBool(iFromRow, "Create"));
            toInst.PutValue("Read", dsUsage.GetBool(iFromRow, "Read"));
            toInst.PutValue("Update", dsUsage.GetBool(iFromRow, "Update"));
            toInst.PutValue("Delete", dsUsage.GetBool(iFromRow, "Delete"));
            toInst.PutValue("Processing", dsUsage.GetBool(iFromRow, "Processing"));
            toInst.PutValue("IsInput", dsUsage.GetBool(iFromRow, "IsInput"));
            toInst.PutValue("IsOutput", dsUsage.GetBool(iFromRow, "IsOutput"));
            toInst.PutValue("Description", dsUsage.GetString(iFromRow, "Description"));
        }

        /// <summary>
        /// Mirrors the business services provided by a solution object onto its inventory object.
        /// Each solution service is matched by Base among the inventory object's provided services;
        /// otherwise a new BusinessService is created and cross-linked. Provider, artifact
        /// properties, Function, Category, operations and business data usages are then copied.
        /// Inventory services that nothing matched are deleted at the end.
        /// </summary>
        private static void UpdateInventoryBusinessServices(IAlfaContext aCntx, Hashtable aHash,
            AlfaInstance fromInst, AlfaInstance toInst)
        {
            AlfaModelSource ms = aCntx.ModelSource;
            ArtifactManager artifactManager = new ArtifactManager(aCntx);

            // Both sides' provided services are read before any change, so services created in the
            // loop are not in toDS and are never deleted by the final step.
            AlfaDataSet fromDS = BusinessServiceManager.GetObjectProvidedServices(aCntx, fromInst.Reference);
            AlfaDataSet toDS = BusinessServiceManager.GetObjectProvidedServices(aCntx, toInst.Reference);

            // Only matched inventory services are collected here, and these are the ones spared
            // from deletion.
            AlfaRefArray updatedRefs = new AlfaRefArray(fromDS.Count);

            // Update business services inventory objects.
            for (int i = 0; i < fromDS.Count; i++)
            {
                AlfaInstance fromSvcInst = aCntx.GetInstance(fromDS[i].Reference);
                if (fromSvcInst != null)
                {
                    AlfaInstance toSvcInst = null;
                    AlfaReference baseRef = aCntx.GetRefValue(fromSvcInst, "Base");
                    // A Base pointing at a service this inventory object does not provide is
                    // ignored, and a new service is created instead.
                    if (!baseRef.IsEmpty && toDS.Rows.IndexOf(baseRef) != -1)
                        toSvcInst = aCntx.GetInstance(baseRef);

                    if (toSvcInst == null)
                    {
                        // Hashtable.Add throws ArgumentException if the solution service is
                        // already a key. The new service is linked both ways: Object points to the
                        // inventory object and InventoryObject points back from the solution
                        // service.
                        toSvcInst = aCntx.CreateInstance("BusinessService");
                        aHash.Add(fromSvcInst.Reference, toSvcInst);
                        toSvcInst.PutValue("Object", toInst);
                        fromSvcInst.PutValue("InventoryObject", toSvcInst.Reference);
                    }
                    else
                    {
                        // A solution service already in aHash has been handled before, so it is
                        // reported as duplicated rather than matched a second time.
                        if (aHash[fromSvcInst.Reference] == null)
                        {
                            updatedRefs.Add(new AlfaInstRef(toSvcInst));
                            aHash.Add(fromSvcInst.Reference, toSvcInst);
                        }
                        else
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The business service is duplicated."));
                        }
                    }

                    // Provider.
                    AlfaReference aProviderRef = aCntx.GetRefValue(fromSvcInst, "Provider");
                    // Provider is set only when the solution provider has an inventory counterpart
                    // in aHash; otherwise the inventory service keeps its current provider.
                    if (!aProviderRef.IsEmpty)
                    {
                        AlfaInstance newProviderInst = (AlfaInstance)aHash[aProviderRef];
                        if (newProviderInst != null)
                        {
                            toSvcInst.PutValue("Provider", newProviderInst.Reference);
                        }
                    }

                    // Copy artifact properties.
                    artifactManager.CopyArtifactProperties(fromSvcInst, toSvcInst, true);

                    // Type etc.
                    ms.CopyInstance(fromSvcInst, toSvcInst, "Function,Category");

                    // Copy operations.
                    AlfaRefArray aPropRefs = aCntx.GetRefArrayValue(toSvcInst, "Operations");
                    // The inventory service's Operations are cleared before being copied from the
                    // solution service, so any operation the solution service no longer has is
                    // dropped from the inventory side.
                    for (int j = 0; j < aPropRefs.Count; j++)
                    {
                        aCntx.RemoveRelation(toSvcInst.Reference, "Operations", aPropRefs[j]);
                    }

                    ms.CopyInstance(fromSvcInst, toSvcInst, "Operations");

                    // Business data.
                    UpdateInventoryBusinessData(aCntx, aHash, fromSvcInst, toSvcInst, "");
                }
            }

            // Example: inventory services {S1,S2,S3} with {S1,S3} matched leaves S2 to be deleted.
            AlfaRefArray removedRefs = toDS.GetRowsReferences().Difference(updatedRefs);

            // Delete possible missing services.
            for (int i = 0; i < removedRefs.Count; i++)
            {
                aCntx.DeleteInstance(removedRefs[i]);
            }
        }

        /// <summary>
        /// Mirrors technical services and their operations from a solution object onto its
        /// inventory object. All Services relations on the inventory object are removed first, and
        /// each matched or created service is added back, so the list ends up with exactly the
        /// solution's services; each service's operations are rebuilt the same way. Unmatched
        /// inventory services and operations are deleted. Each solution service and operation is
        /// added to aHash with Hashtable.Add, which throws if the key is already present.
        /// </summary>
        private static void UpdateInventoryTechnicalServices(IAlfaContext aCntx, Hashtable aHash,
            AlfaInstance fromInst, AlfaInstance toInst)
        {
            AlfaModelSource ms = aCntx.ModelSource;

            // TechnicalServices (SVC objects).
            AlfaInstRefArray fromDS = new AlfaInstRefArray(aCntx.GetRefArrayValue(fromInst, "Services"));
            // Loads the instances for the references and drops any that could not be loaded, so
            // later steps read fromDS[j].Instance without null checks.
            ms.GetActualInstances(fromDS);
            fromDS.RemoveNullInstances();

            AlfaRefArray toDSRefs = aCntx.GetRefArrayValue(toInst, "Services");
            AlfaInstRefArray toDS = new AlfaInstRefArray(toDSRefs);
            ms.GetActualInstances(toDS);
            toDS.RemoveNullInstances();

            // Remove all current relations.
            for (int i = 0; i < toDSRefs.Count; i++)
            {
                // Relations are removed through the raw reference list, which includes references
                // whose instance did not load; toDS keeps only the loaded instances, used for
                // matching and deletion.
                aCntx.RemoveRelation(toInst.Reference, "Services", toDSRefs[i]);
            }

            AlfaInstRefArray updatedRefs = new AlfaInstRefArray(toDSRefs.Count);
            ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);

            // Update technical services inventory objects.
            for (int j = 0; j < fromDS.Count; j++)
            {
                AlfaInstance fromSvcInst = fromDS[j].Instance;
                AlfaInstance toSvcInst = null;
                AlfaReference baseRef = aCntx.GetRefValue(fromSvcInst, "Base");
                // Matching uses the instances already loaded in toDS; a Base that is not among the
                // inventory object's services leads to a new Service.
                if (!baseRef.IsEmpty)
                {
                    AlfaInstRef f = toDS.Find(baseRef);
                    if (f != null)
                        toSvcInst = f.Instance;
                }

                // New services get Owner set to the inventory object. Reused ones are recorded in
                // updatedRefs so they survive the final deletion.
                if (toSvcInst == null)
                {
                    toSvcInst = aCntx.CreateInstance("Service");
                    ms.AddRelation(toSvcInst, "Owner", toInst);
                }
                else
                {
                    updatedRefs.Add(new AlfaInstRef(toSvcInst));
                }

                aHash.Add(fromSvcInst.Reference, toSvcInst);
                ms.AddRelation(fromSvcInst, "InventoryObject", toSvcInst);
                ms.AddRelation(toInst, "Services", toSvcInst);

                // Copy artifact properties.
                artifactManager.CopyArtifactProperties(fromSvcInst, toSvcInst, false);

                // WSDL,NameSpaces, PortTypes,Vendor,SR_ServiceKey,TargetNamespaceName.
                ms.CopyInstance(fromSvcInst, toSvcInst, "WSDL,NameSpaces,PortTypes,TargetNamespaceName,DataTypes,Vendor,SR_ServiceKey");
                ms.CopyInstance(fromSvcInst, toSvcInst, "ObjectState,StartDate,EndDate,ShortName,Version");

                // Public properties are copied after the named fields.
                ms.CopyInstancePublicProperties(fromSvcInst, toSvcInst);

                // Copy DataTypes to ServiceDataTypes object.
                AlfaReference fromDataTypesRef = aCntx.GetRefValue(fromSvcInst, "DataTypes");
                String sDataTypes = "";
                // sDataTypes stays empty when the solution service has no DataTypes object.
                if (!fromDataTypesRef.IsEmpty)
                {
                    sDataTypes = aCntx.GetStrValue(fromDataTypesRef, "DataTypes");
                }

                AlfaReference toDataTypesRef = aCntx.GetRefValue(toSvcInst, "DataTypes");
                // There are three cases for the separate ServiceDataTypes object. If both sides
                // have one, its text is updated. If only the inventory side has one, it is
                // deleted. If only the solution side has one, a new object is created and linked
                // through Service.
                if (!toDataTypesRef.IsEmpty)
                {
                    if (!fromDataTypesRef.IsEmpty)
                    {
                        AlfaInstance toDataTypeInst = aCntx.GetInstanceForUpdate(toDataTypesRef);
                        if (toDataTypeInst != null)
                            aCntx.PutValue(toDataTypeInst, "DataTypes", sDataTypes);
                    }
                    else
                    {
                        aCntx.DeleteInstance(toDataTypesRef);
                    }
                }
                else if (!fromDataTypesRef.IsEmpty)
                {
                    AlfaInstance newToDataTypeInst = aCntx.CreateInstance("ServiceDataTypes");
                    aCntx.PutValue(newToDataTypeInst, "DataTypes", sDataTypes);
                    aCntx.AddRelation(newToDataTypeInst, "Service", toSvcInst);
                }

                AlfaInstRefArray fromOpRefs = new AlfaInstRefArray(aCntx.GetRefArrayValue(fromSvcInst, "Operations"));
                ms.GetActualInstances(fromOpRefs);
                fromOpRefs.RemoveNullInstances();

                // Operations follow the same pattern as services: raw references are used for
                // clearing, and loaded instances for matching by Base and for deletion.
                AlfaRefArray toOpRefs = aCntx.GetRefArrayValue(toSvcInst, "Operations");
                AlfaInstRefArray toOpDS = new AlfaInstRefArray(toOpRefs);
                ms.GetActualInstances(toOpDS);
                toOpDS.RemoveNullInstances();

                // Clear current relations.
                for (int i = 0; i < toOpRefs.Count; i++)
                {
                    aCntx.RemoveRelation(toSvcInst.Reference, "Operations", toOpRefs[i]);
                }

                AlfaInstRefArray updatedOpRefs = new AlfaInstRefArray(toOpRefs.Count);

                for (int i = 0; i < fromOpRefs.Count; i++)
                {
                    AlfaInstance fromOpInst = fromOpRefs[i].Instance;
                    AlfaInstance toOpInst = null;
                    AlfaReference opBaseRef = aCntx.GetRefValue(fromOpInst, "Base");
                    if (!opBaseRef.IsEmpty)
                    {
                        AlfaInstRef f = toOpDS.Find(opBaseRef);
                        if (f != null)
                            toOpInst = f.Instance;
                    }

                    if (toOpInst == null)
                    {
                        toOpInst = aCntx.CreateInstance("ServiceOperation");
                    }
                    else
                    {
                        updatedOpRefs.Add(new AlfaInstRef(toOpInst));
                    }

                    // Each operation is keyed by its solution reference, so an operation listed
                    // under two solution services makes Hashtable.Add throw.
                    aHash.Add(fromOpInst.Reference, toOpInst);
                    ms.AddRelation(fromOpInst, "InventoryObject", toOpInst);
                    ms.AddRelation(toSvcInst, "Operations", toOpInst);
                    ms.CopyInstance(fromOpInst, toOpInst, "Name,Input,Output,DataTypes,Description");
                }

                // Example: inventory operations {O1,O2}, and solution operations are one based on
                // O1 plus one with no Base. O1 is reused, a new operation is created, and O2 is
                // deleted.
                AlfaInstRefArray opRemovedRefs = toOpDS.Difference(updatedOpRefs);

                // Delete possible missing operations.
                for (int i = 0; i < opRemovedRefs.Count; i++)
                {
                    aCntx.DeleteInstance(opRemovedRefs[i]);
                }
            }

            // Takes the loaded inventory services minus the matched ones; newly created services
            // are not in toDS and are kept.
            AlfaInstRefArray removedRefs = toDS.Difference(updatedRefs);

            // Delete possible missing services.
            for (int i = 0; i < removedRefs.Count; i++)
            {
                aCntx.DeleteInstance(removedRefs[i]);
            }
        }

        /// <summary>
        /// Copies the ServiceMapping rows of the given solution objects onto their inventory
        /// counterparts, translating each reference through aHash. Existing inventory mappings are
        /// reused by Object, one row per written mapping, and rows left over are deleted. aHash
        /// should already hold the objects, services and technical operations, because untranslated
        /// references are written with their solution values.
        /// </summary>
        public static void UpdateInventoryTechServiceMapping(IAlfaContext aCntx, AlfaRefArray compRefs,
            Hashtable aHash)
        {
            // Only objects with an inventory counterpart are collected; they select the existing
            // mappings to reuse or delete.
            AlfaRefArray invRefs = new AlfaRefArray(compRefs.Count);
            for (int i = 0; i < compRefs.Count; i++)
            {
                AlfaInstance invInst = (AlfaInstance)aHash[compRefs[i]];
                if (invInst != null)
                    invRefs.Add(invInst.Reference);
            }

            // Selects the mappings whose Object is any of the solution objects.
            AlfaSql sql = new AlfaSql("ServiceMapping", "Object,BusinessService,BusinessOperation,TechnicalService,TechnicalOperation");
            sql.Where = "Object ContainsOR " + compRefs.ToSqlString();
            AlfaDataSet refDs = aCntx.GetDataSet(sql);

            AlfaDataSet existingDs = null;
            // With no mapped objects there is nothing to reuse or delete, and existingDs stays
            // null.
            if (invRefs.Count > 0)
            {
                sql = new AlfaSql("ServiceMapping", "Object");
                sql.Where = "Object ContainsOR " + invRefs.ToSqlString();
                existingDs = aCntx.GetDataSet(sql);
            }

            for (int i = 0; i < refDs.Count; i++)
            {
                AlfaReference objRef = refDs.GetReference(i, "Object");
                AlfaReference serviceRef = refDs.GetReference(i, "BusinessService");
                AlfaReference operationRef = refDs.GetReference(i, "BusinessOperation");
                AlfaReference tServiceRef = refDs.GetReference(i, "TechnicalService");
                AlfaReference tOperationRef = refDs.GetReference(i, "TechnicalOperation");

                // Mirror values to inventory.
                AlfaReference mirObjRef = objRef;
                // Each reference falls back to its solution value when aHash has no counterpart.
                AlfaReference mirServiceRef = serviceRef;
                AlfaReference mirOperationRef = operationRef;
                AlfaReference mirTServiceRef = tServiceRef;
                AlfaReference mirTOperationRef = tOperationRef;

                AlfaInstance invInst = null;
                invInst = (AlfaInstance)aHash[objRef];
                if (invInst != null)
                    mirObjRef = invInst.Reference;

                invInst = (AlfaInstance)aHash[serviceRef];
                if (invInst != null)
                    mirServiceRef = invInst.Reference;

                // BusinessOperation is never translated and always keeps the solution value.
                mirOperationRef = operationRef;

                invInst = (AlfaInstance)aHash[tServiceRef];
                if (invInst != null)
                    mirTServiceRef = invInst.Reference;

                invInst = (AlfaInstance)aHash[tOperationRef];
                if (invInst != null)
                    mirTOperationRef = invInst.Reference;

                // A mapping is written only when the object, business service, technical service
                // and technical operation are all non-empty after translation; BusinessOperation
                // may be empty.
                if (!mirObjRef.IsEmpty && !mirServiceRef.IsEmpty && !mirTServiceRef.IsEmpty &&
                    !mirTOperationRef.IsEmpty)
                {
                    // Handle existing mapping.
                    AlfaInstance mapInst = null;
                    AlfaDataSetRow existingRow = null;
                    if (existingDs != null)
                    {
                        // Only the first row with this Object is taken, and it is removed from
                        // existingDs so the next mapping for the same object gets another row or a
                        // new instance. Example: two solution mappings for object O and one
                        // inventory row for O': the first reuses that row and the second creates a
                        // new ServiceMapping.
                        existingRow = existingDs.FindRowByValue("Object", mirObjRef);
                        if (existingRow != null)
                        {
                            int iPos = existingDs.Rows.IndexOf(existingRow);
                            mapInst = aCntx.GetInstanceForUpdate(existingDs[iPos].Reference);
                            existingDs.Rows.RemoveAt(iPos);
                        }
                    }

                    // A new ServiceMapping is created when no inventory row for the object
                    // remains.
                    if (mapInst == null)
                        mapInst = aCntx.CreateInstance("ServiceMapping");

                    AlfaReference toRef = mapInst.Reference;
                    aCntx.AddRelation(toRef, "Object", mirObjRef);
                    aCntx.AddRelation(toRef, "BusinessService", mirServiceRef);
                    aCntx.AddRelation(toRef, "BusinessOperation", mirOperationRef);
                    aCntx.AddRelation(toRef, "TechnicalService", mirTServiceRef);
                    aCntx.AddRelation(toRef, "TechnicalOperation", mirTOperationRef);
                }
            }

            // Delete possible missing mappings.
            if (existingDs != null)
            {
                // Rows still in existingDs were not taken by any solution mapping in the loop
                // above, so they are deleted.
                for (int i = 0; i < existingDs.Count; i++)
                {
                    // Call only DeleteInstance -> DeleteCurrObject does not respond to relation deletions.
                    aCntx.DeleteInstance(existingDs[i].Reference);
                }
            }
        }

    }
}
