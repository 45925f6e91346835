/*
 * Moves the business support entries of a solution project into the inventory and back, and
 * maintains the solution-side copies of devices, peripherals and standard platforms.
 * CheckInBusinessSupports reads the SolutionBusinessSupport rows of a project and, by their
 * Deleted, Updating and Base values, retires, updates or creates the matching inventory object;
 * UndoBusinessSupports walks the same rows to reverse that. Before an inventory object is updated
 * or deleted, its instance cascade is serialized into the solution entry's InstanceXml, and the
 * undo methods read that snapshot back and merge it. A shared Hashtable maps solution-side
 * references to instances or references created during check-in, and GetHashReference,
 * GetRevisedReferences, CopyInstance and UpdateInstanceRelations rewrite relations through it.
 * Lifecycle phases are carried from one object to another only when both classes share the same
 * class lifecycle.
 */
using System;
using AlfaCore;
using QuanoLix;
using System.Collections;

namespace ITPlanSolution
{
    public partial class ArchitecturePlanManager
    {
        /// <summary>
        /// Applies a solution business support flagged for update to its inventory base object and
        /// returns that inventory instance. It returns null after writing to the protocol when the
        /// base cannot be loaded. aHash is only read here, to swap service references for objects
        /// created earlier in the same check-in.
        /// </summary>
        private static AlfaInstance UpdateInventoryBusinessSupport(
            IAlfaContext aCntx,
            Hashtable aHash,
            AlfaStrArray protocol,
            AlfaReference aSolBSPRef)
        {
            AlfaModelSource aCatalog = aCntx.ModelSource;
            AlfaInstance bspInst = GetInstanceForUpdate(aCntx, aSolBSPRef);
            // A missing solution entry throws and stops the caller, while a missing inventory
            // object below is only logged, so the check-in loop goes on with the remaining rows.
            if (bspInst == null)
            {
                throw new AlfaSolutionException(
                    SolTr.Translate("The business support object has not been found."));
            }

            AlfaReference projRef = aCntx.GetRefValue(bspInst, "Project");
            AlfaReference invRef = aCntx.GetRefValue(bspInst, "Base");
            // Get inventory object for update
            AlfaInstance invInst = GetInstanceForUpdate(aCntx, invRef);
            if (invInst == null)
            {
                string str = SolTr.Translate("The inventory object for the business support cannot be found.");
                protocol.Add(str);
                return null;
            }

            // The inventory object's cascade is saved as XML in the solution entry before anything
            // is copied onto it; UndoUpdateInventoryObject later loads this snapshot to restore
            // the earlier state, so these steps must stay ahead of the copy calls.
            InstanceCacheManager icm = new InstanceCacheManager(aCatalog);
            icm.CreateSolutionArchitectureClassEntries();
            AlfaInstArray solCascadeArr = icm.LoadInstanceCascade(invRef, false);
            string solXmlStr = icm.Instances2XmlString(solCascadeArr);
            bspInst.PutValue("InstanceXml", solXmlStr);

            // Values flow from the solution entry to the inventory object: the artifact
            // properties, then the dates and object state, relevance and aspects, and the X and Y
            // objects.
            ArtifactManager lAMgr = SolutionFactory.CreateArtifactManager(aCntx);
            lAMgr.CopyArtifactProperties(bspInst, invInst, true);
            aCntx.ModelSource.CopyInstance(bspInst, invInst, "StartDate,EndDate,ObjectState");
            aCntx.ModelSource.CopyInstance(bspInst, invInst, "Relevance,Aspects");
            aCntx.ModelSource.CopyInstance(bspInst, invInst, "XObject,YObject");

            // The inventory object is also related to the project that carried the change.
            aCatalog.AddRelation(invRef, "Project", projRef);

            AlfaRefArray oldServRefs = aCntx.GetRefArrayValue(bspInst, "BusinessServices");
            AlfaRefArray invServRefs = aCntx.GetRefArrayValue(invInst, "BusinessServices");

            // Each service reference of the solution entry is replaced by the reference of the
            // instance aHash holds for it, so services created during this check-in are linked by
            // their new identity; references with no hash entry are kept unchanged.
            AlfaRefArray servRefs = new AlfaRefArray(oldServRefs.Count);
            for (int i = 0; i < oldServRefs.Count; ++i)
            {
                AlfaReference nwRef = oldServRefs[i] as AlfaReference;
                AlfaInstance nwInst = (AlfaInstance)aHash[nwRef];
                if (nwInst != null)
                    nwRef = nwInst.Reference;
                servRefs.Add(nwRef);
            }

            // Example: solution services {S1, S2} with aHash mapping S2 to S2', inventory services
            // {S1, S3}; servRefs becomes {S1, S2'}, S3 is removed here and S2' is added by the
            // next loop, leaving S1 untouched.
            AlfaRefArray disjunction = invServRefs.Difference(servRefs);
            for (int i = 0; i < disjunction.Count; ++i)
            {
                aCntx.RemoveRelation(invRef, "BusinessServices", disjunction[i]);
            }

            disjunction = servRefs.Difference(invServRefs);
            for (int i = 0; i < disjunction.Count; ++i)
            {
                aCntx.AddRelation(invRef, "BusinessServices", disjunction[i]);
            }
            // Update dirty entries
            AlfaUpdateSql usql = new AlfaUpdateSql("SolutionBusinessSupport");
            usql.Update = " Dirty = 1";
            usql.Where = " ( AND Updating = 1 Base Contains " + invRef.ToSqlString() + " )";
            aCntx.ModelSource.ExecuteCommandSql(usql);

            // The statement above sets Dirty on every updating solution business support whose
            // Base contains this inventory object, this entry included; this one, scoped to
            // aSolBSPRef, then clears the flag on the entry just applied, so the two must run in
            // this order.
            usql = new AlfaObjectUpdateSql("SolutionBusinessSupport", aSolBSPRef);
            usql.Update = " Dirty = 0";
            aCntx.ModelSource.ExecuteCommandSql(usql);
            // Phase dates of the solution entry are carried to the inventory object when both
            // classes share a lifecycle.
            UpdateLifeCycle(aCntx, bspInst, invInst);

            return invInst;
        }
        /// <summary>
        /// Deletes the inventory base object of a solution business support and returns the
        /// instance loaded before deletion, or null after logging when the base cannot be loaded.
        /// aHash is not read.
        /// </summary>
        private static AlfaInstance DeleteInventoryBusinessSupport(
            IAlfaContext aCntx,
            Hashtable aHash,
            AlfaStrArray protocol,
            AlfaReference aSolBSPRef)
        {
            AlfaModelSource aCatalog = aCntx.ModelSource;
            AlfaInstance bspInst = aCntx.GetInstance(aSolBSPRef);
            if (bspInst == null)
            {
                throw new AlfaSolutionException(
                    SolTr.Translate("The business support object has not been found."));
            }
            AlfaReference invRef = aCntx.GetRefValue(bspInst, "Base");
            // Get inventory object for update
            AlfaInstance invInst = GetInstanceForUpdate(aCntx, invRef);
            if (invInst == null)
            {
                string str = SolTr.Translate("The inventory object for the business support cannot be found.");
                protocol.Add(str);
                return null;
            }

            InstanceCacheManager icm = new InstanceCacheManager(aCatalog);
            icm.CreateSolutionArchitectureClassEntries();
            AlfaInstArray solCascadeArr = icm.LoadInstanceCascade(invRef, false);
            string solXmlStr = icm.Instances2XmlString(solCascadeArr);
            // The snapshot must be written before the delete, because UndoDeleteInventoryObject
            // rebuilds the inventory object only from this XML.
            bspInst.PutValue("InstanceXml", solXmlStr);

            aCntx.DeleteInstance(invRef);

            return invInst;
        }
        /// <summary>
        /// Check-in pass over every business support of the solution aSolRef, writing one protocol
        /// line per applied or rejected row. Created inventory objects are linked back to the
        /// project and to their solution row; aMandates is passed through unchanged to the creation
        /// call.
        /// </summary>
        private static void CheckInBusinessSupports(IAlfaContext aCntx, Hashtable aHash,
            AlfaReference aSolRef, AlfaStrArray protocol, int aMandates)
        {
            AlfaDataSet ds = null;
            AlfaSql aSql = null;
            AlfaInstance lInst = null;
            string aLogMsg = "";
            string retStateName = ObjectStateManager.GetRetiredStateName(aCntx);

            // Only rows related to the project are read, along with the flags and the Base
            // reference that decide what happens to each row.
            aSql = new AlfaSql("SolutionBusinessSupport", "Deleted,Updating,ObjectState,Base,EndDate,Object.Name,Object.Version");
            aSql.Where = "Project Contains '" + aSolRef + "'";

            ds = aCntx.GetDataSet(aSql);
            for (int j = 0; j < ds.Count; ++j)
            {
                AlfaReference solInvRef = ds[j].Reference;
                bool isDeleted = ds.GetBool(j, "Deleted");
                bool isUpdated = ds.GetBool(j, "Updating");
                AlfaReference invRef = ds.GetReference(j, "Base");
#pragma warning disable CS0219 // Variable 'objSate' is assigned but its value is never used
                string objSate = ds.GetString(j, "ObjectState", false);
#pragma warning restore CS0219 // Variable 'objSate' is assigned but its value is never used
                string lVersion = ds.GetCombinedString(j,
                    "Object.Name,Object.Version", " ", true);

                // Flags are tested in order, so a row marked both Deleted and Updating is retired
                // and not updated. For each branch a protocol line is written only when the called
                // method returns an instance.
                if (isDeleted)
                {
                    lInst = RetireInventoryObject(aCntx, protocol, aHash, solInvRef, invRef);
                    if (lInst != null)
                    {
                        aLogMsg = SolTr.Translate("The business support has been retired.") + ": " + lVersion;
                        protocol.Add(aLogMsg);
                    }
                }
                else if (isUpdated)
                {
                    lInst = UpdateInventoryBusinessSupport(aCntx, aHash, protocol, solInvRef);
                    if (lInst != null)
                    {
                        aLogMsg = SolTr.Translate("The business support has been updated in the inventory") + ": " + lVersion;
                        protocol.Add(aLogMsg);
                    }
                }
                else if (!invRef.IsEmpty)
                {
                    aLogMsg = SolTr.Translate("An invalid business support has been found in the solution") + ": " + lVersion;
                    protocol.Add(aLogMsg);
                }
                else // new object
                {
                    // An empty Base means the row has no inventory counterpart yet. After creation
                    // the new object is tied to the project, and the solution row gets an
                    // InventoryObject link to it.
                    lInst = CreateNewInventoryBusinessSupport(aCntx, aHash, ds[j].Reference, aMandates);
                    if (lInst != null)
                    {
                        aCntx.AddRelation(lInst.Reference, "Project", aSolRef);
                        aCntx.AddRelation(ds[j].Reference, "InventoryObject", lInst.Reference);

                        aLogMsg = SolTr.Translate("A new business support has been added to the inventory") + ": " + lVersion;
                        protocol.Add(aLogMsg);
                    }
                }
            }
        }
        /// <summary>
        /// Reverses a check-in of the solution's business supports row by row, with the same
        /// Deleted-before-Updating order as CheckInBusinessSupports, and adds each returned message
        /// to the protocol. icm supplies the XML loading and merging for restored updates.
        /// </summary>
        private static void UndoBusinessSupports(IAlfaContext aCntx, AlfaReference aSolRef,
            AlfaStrArray protocol, InstanceCacheManager icm)
        {
            AlfaDataSet ds = null;
            AlfaSql aSql = null;
            string aLogMsg = "";
#pragma warning disable CS0219 // Variable 'retState' is assigned but its value is never used
            string retState = ObjectStateManager.GetRetiredStateName(aCntx);
#pragma warning restore CS0219 // Variable 'retState' is assigned but its value is never used
            int appClassId = aCntx.GetClassId("SolutionApplication");

            aSql = new AlfaSql("SolutionBusinessSupport", "Deleted,Updating,ObjectState,Base,EndDate,Object,Object.Name,Object.Version");
            aSql.Where = "Project Contains '" + aSolRef + "'";

            ds = aCntx.GetDataSet(aSql);
            for (int i = 0; i < ds.Count; ++i)
            {
                AlfaReference solRef = ds[i].Reference;
                bool isDeleted = ds.GetBool(i, "Deleted");
                bool isUpdated = ds.GetBool(i, "Updating");
                AlfaReference invRef = ds.GetReference(i, "Base");
                _ = ds.GetString(i, "ObjectState", false);
                string solName = ds.GetCombinedString(i,
                    "Object.Name,Object.Version", " ", true);

                // Only the retire branch prefixes the name with a fixed label before passing it
                // on.
                if (isDeleted) // retired
                {
                    solName = "Business Support : " + solName;
                    aLogMsg = UndoRetireInventoryObject(aCntx, solRef, solName);
                    protocol.Add(aLogMsg);
                }
                else if (isUpdated) // updated
                {
                    aLogMsg = UndoUpdateInventoryObject(aCntx, solRef, solName, icm);
                    protocol.Add(aLogMsg);
                }
                else if (invRef.IsEmpty &&
                    ds.GetReference(i, "Object").ClassId != appClassId)
                {
                    aLogMsg = UndoCreateNewInventoryObject(aCntx, solRef, solName);
                    protocol.Add(aLogMsg);
                }
            }
        }
        /// <summary>
        /// Restores an inventory object from the snapshot stored in the solution entry's
        /// InstanceXml and returns a message for the protocol. Every failure is reported by the
        /// returned text rather than by an exception.
        /// </summary>
        private static string UndoUpdateInventoryObject(IAlfaContext aCntx,
            AlfaReference aSolObject, string aName, InstanceCacheManager icm)
        {
            AlfaModelSource aCatalog = aCntx.ModelSource;
            AlfaInstance solInst = aCntx.GetInstance(aSolObject);
            if (solInst == null)
                return "The project does not exist.";

            AlfaReference invRef = aCntx.GetRefValue(solInst, "Base");
            if (invRef.IsEmpty)
                return SolTr.Translate("The inventory object does not exist:") + " " + aName;

            AlfaInstance invInst = GetInstanceForUpdate(aCntx, invRef);
            if (invInst == null)
                return SolTr.Translate("The inventory object does not exist:") + " " + aName;

            string activeState = ObjectStateManager.GetActiveStateName(aCntx);
            // An inventory object already in the active state is not restored; the message says so
            // and nothing is merged.
            if (aCntx.GetStrValue(invInst, "ObjectState", false) == activeState)
                return SolTr.Translate("The inventory object is in an active object state. It is not possible to restore the original object.") +
                    " " + aName;

            string xmlString = aCntx.GetStrValue(solInst, "InstanceXml");
            // The stored snapshot is merged against the freshly loaded current cascade of the
            // inventory object.
            AlfaInstArray aInstArray = icm.LoadFromXml(xmlString);
            AlfaInstArray icArr = icm.LoadInstanceCascade(invRef, true);
            icm.MergeInstances(icArr, aInstArray);

            string lClName = aCntx.GetClassName(invRef);
            return Tr.TranslateMM(lClName) + " " + SolTr.Translate("is restored") + ": " + aName;
        }
        /// <summary>
        /// Rebuilds a deleted inventory object from the solution entry's InstanceXml snapshot and
        /// returns a protocol message.
        /// </summary>
        private static string UndoDeleteInventoryObject(IAlfaContext aCntx,
            AlfaReference aSolObject, string aName, InstanceCacheManager icm)
        {
            AlfaModelSource aCatalog = aCntx.ModelSource;
            AlfaInstance solInst = GetInstanceForUpdate(aCntx, aSolObject);
            if (solInst == null)
                return SolTr.Translate("The project does not exist.");

            string xmlString = aCntx.GetStrValue(solInst, "InstanceXml");
            AlfaInstArray aInstArray = icm.LoadFromXml(xmlString);
            // The snapshot is merged against an empty set, since the inventory object no longer
            // exists, unlike UndoUpdateInventoryObject, which loads the live cascade.
            AlfaInstArray icArr = new AlfaInstArray();
            icm.MergeInstances(icArr, aInstArray);

            return SolTr.Translate("The deleted inventory object has been restored in the inventory") +
                ": " + aName;
        }
        /// <summary>
        /// Clears the Deleted flag of a solution business support; if the object cannot be loaded
        /// for update, nothing happens and no error is raised.
        /// </summary>
        public static void RestoreDeletedBusinessSupport(IAlfaContext aCntx,
            AlfaReference aSolRef, AlfaReference aBSPRef)
        {
            AlfaInstance bspInst = GetInstanceForUpdate(aCntx, aBSPRef);
            if (bspInst != null)
                bspInst.PutValue("Deleted", false);
        }
        /// <summary>
        /// Adds to toComp an AssignedComponents relation for each assigned component of fromComp
        /// that has an entry in aHash, whether that entry is a reference or an instance. Components
        /// without an entry are skipped, and existing relations of toComp are never removed.
        /// </summary>
        public static void RescanAssignedComponents(IAlfaContext aCntx,
            AlfaInstance fromComp, AlfaInstance toComp, Hashtable aHash)
        {
            AlfaRefArray lfcRefs = aCntx.GetRefArrayValue(fromComp, "AssignedComponents");
            for (int i = 0; i < lfcRefs.Count; ++i)
            {
                AlfaReference toRef = null;
                if (aHash[lfcRefs[i]] is AlfaReference tR) toRef = tR;
                if (aHash[lfcRefs[i]] is AlfaInstance tI) toRef = tI.Reference;
                if (toRef != null)
                    aCntx.AddRelation(toComp.Reference, "AssignedComponents", toRef);
            }
        }
        //------------------------------------------------------------------------------------------------
        // Lifecycle operations
        //
        public static void UpdateLifeCycle(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
        {
            // Nothing is done unless both classes have a lifecycle and the two lifecycle objects
            // are the same.
            ObjectLifeCycle lFromLC = ObjectLifeCycleManager.GetClassLifeCycle(aCntx, fromInst.Class.Name);
            ObjectLifeCycle lToLC = ObjectLifeCycleManager.GetClassLifeCycle(aCntx, toInst.Class.Name);
            if (lFromLC == null || lToLC == null || lFromLC != lToLC)
                return;

            AlfaReference fromRef = fromInst.Reference;
            AlfaReference toRef = toInst.Reference;
            ObjectPhaseArray fromOPA = ObjectLifeCycleManager.GetObjectLifeCycle(aCntx, fromRef);
            ObjectPhaseArray toOPA = ObjectLifeCycleManager.GetObjectLifeCycle(aCntx, toRef);
            // The container passed to the manager starts with no active phase; only the phase list
            // is filled.
            ObjectPhaseContainer lFPC = new ObjectPhaseContainer();
            lFPC.ActivePhase = null;

            // Example: target phases Plan and Build, source phases Build and Run. Plan is kept but
            // inactive, Build becomes active with the source's start and end, and Run is appended
            // by the next loop.
            for (int i = 0; i < toOPA.Count; ++i)
            {
                ObjectPhase toOP = toOPA[i];
                ObjectPhase fromOP = fromOPA.Find(toOP.Name);
                if (fromOP == null)
                {
                    toOP.IsActive = false;
                    lFPC.Phases.Add(toOP);
                    continue;
                }
                toOP.IsActive = true;
                toOP.Start = fromOP.Start;
                toOP.End = fromOP.End;
                lFPC.Phases.Add(toOP);
            }

            // Source phases that the target lacks are added with an empty reference, so they are
            // not tied to the source object's phase entries.
            for (int i = 0; i < fromOPA.Count; ++i)
            {
                ObjectPhase fromOP = fromOPA[i];
                ObjectPhase toOP = toOPA.Find(fromOP.Name);
                if (toOP != null)
                    continue;
                fromOP.Reference = AlfaReference.Empty;
                lFPC.Phases.Add(fromOP);
            }

            ObjectLifeCycleManager.UpdateLifeCycle(aCntx, toRef, lFPC);
        }
        public static void CopyLifeCycle(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
        {
            // Same guard as UpdateLifeCycle, after which the whole lifecycle is copied from source
            // to target by the manager.
            ObjectLifeCycle lFromLC = ObjectLifeCycleManager.GetClassLifeCycle(aCntx, fromInst.Class.Name);
            ObjectLifeCycle lToLC = ObjectLifeCycleManager.GetClassLifeCycle(aCntx, toInst.Class.Name);
            if (lFromLC == null || lToLC == null || lFromLC != lToLC)
                return;

            AlfaReference fromRef = fromInst.Reference;
            AlfaReference toRef = toInst.Reference;
            ObjectLifeCycleManager.CopyLifeCycle(aCntx, fromRef, toRef);
        }
        //------------------------------------------------------------------------------------------------
        // Change methods
        //
        public static AlfaRefArray GetRevisedReferences(
            AlfaRefArray fromRefs, Hashtable refInstHash)
        {
            // Returns a new array, in input order, with each reference passed through
            // GetHashReference; the input array is not changed.
            AlfaRefArray toRefs = new AlfaRefArray();
            for (int i = 0; i < fromRefs.Count; ++i)
            {
                AlfaReference cmpRef = fromRefs[i];
                cmpRef = GetHashReference(cmpRef, refInstHash);
                toRefs.Add(cmpRef);
            }
            return toRefs;
        }
        /// <summary>
        /// Returns the reference that refHash maps aRef to, taking Reference when the value is an
        /// instance; with a null hash, no entry or a value of another type, aRef is returned as is.
        /// </summary>
        public static AlfaReference GetHashReference(
            AlfaReference aRef, Hashtable refHash)
        {
            if (refHash != null &&
                refHash[aRef] != null)
            {
                object anOb = refHash[aRef];
                if (anOb is AlfaInstance)
                    aRef = ((AlfaInstance)anOb).Reference;
                else if (anOb is AlfaReference)
                    aRef = anOb as AlfaReference;
            }
            return aRef;
        }
        /// <summary>
        /// Makes anObjRef's relations in aProperty match newRefs by delta. Example: old {A, B}, new
        /// {B, C} adds C and removes A, and B is not touched.
        /// </summary>
        public static void UpdateRelations(IAlfaContext aCntx,
            AlfaReference anObjRef,
            AlfaRefArray oldRefs, AlfaRefArray newRefs, string aProperty)
        {
            AlfaRefArray lDisJ = newRefs.Difference(oldRefs);
            foreach (AlfaReference aRef in lDisJ)
            {
                aCntx.AddRelation(anObjRef, aProperty, aRef);
            }

            lDisJ = oldRefs.Difference(newRefs);
            foreach (AlfaReference aRef in lDisJ)
            {
                aCntx.RemoveRelation(anObjRef, aProperty, aRef);
            }
        }
        /// <summary>
        /// Copies the listed properties from fromInst to toInst, replacing relation targets through
        /// aHash and adjusting relations by delta. A property is skipped when either instance lacks
        /// it or the two value types differ.
        /// </summary>
        public static void CopyInstance(IAlfaContext aCntx,
            AlfaInstance fromInst, AlfaInstance toInst, string props, Hashtable aHash)
        {
            AlfaReference toRef = toInst.Reference;
            // An empty list means all global properties of the source class; a property is left
            // out only when it is both hidden and a shadow.
            AlfaStrArray pArr = new AlfaStrArray(props, ',');
            if (pArr.Count == 0)
            {
                foreach (AlfaProperty p in fromInst.Class.GlobalProperties)
                {
                    if (p.Accessibility != AlfaAccessibility.Hidden || !p.IsShadow)
                        pArr.Add(p.Name);
                }
            }
            for (int i = 0; i < pArr.Count; ++i)
            {
                AlfaValue fromValue = fromInst.GetValue(pArr[i]);
                if (fromValue == null)
                    continue;
                AlfaValue toValue = toInst.GetValue(pArr[i]);
                if (toValue == null || fromValue.Type != toValue.Type)
                    continue;

                // An undefined source value is copied as is for plain values, while for relation
                // values every existing relation on the target property is removed.
                if (!fromValue.Defined())
                {
                    if (!fromValue.IsRefValue())
                        toValue.Set(fromValue);
                    else
                    {
                        AlfaRefArray toRefs = toValue.GetReferences();
                        for (int l = 0; l < toRefs.Count; ++l)
                        {
                            aCntx.RemoveRelation(toRef, pArr[i], toRefs[l]);
                        }
                    }

                    continue;
                }

                if (!fromValue.IsRefValue())
                {
                    toValue.Set(fromValue);
                    continue;
                }

                // Example: source refs {A, B} with aHash mapping A to A', target {A', C}; cmpRefs
                // becomes {A', B}, so B is added and C removed.
                AlfaRefArray cmpRefs = fromValue.GetReferences();
                cmpRefs = GetRevisedReferences(cmpRefs, aHash);

                AlfaRefArray havRefs = toValue.GetReferences();
                AlfaRefArray lDisJ = cmpRefs.Difference(havRefs);
                foreach (AlfaReference aRef in lDisJ)
                {
                    aCntx.AddRelation(toRef, pArr[i], aRef);
                }

                lDisJ = havRefs.Difference(cmpRefs);
                foreach (AlfaReference aRef in lDisJ)
                {
                    aCntx.RemoveRelation(toRef, pArr[i], aRef);
                }
            }
        }
        /// <summary>
        /// Rewrites, in place, each relation of anInst whose target aHash maps to another
        /// reference, by removing the old relation and adding the mapped one. An empty list means
        /// all global properties; undefined and non-relation values are skipped.
        /// </summary>
        public static void UpdateInstanceRelations(
            IAlfaContext aCntx,
            AlfaInstance anInst,
            string props,
            Hashtable aHash)
        {
            AlfaReference toRef = anInst.Reference;
            AlfaStrArray pArr = new AlfaStrArray(props, ',');
            if (pArr.Count == 0)
                pArr = anInst.Class.GetGlobalPropertiesNames();
            for (int i = 0; i < pArr.Count; ++i)
            {
                AlfaValue fromValue = anInst.GetValue(pArr[i]);
                if (fromValue == null ||
                    !fromValue.Defined() ||
                    !fromValue.IsRefValue())
                    continue;
                AlfaRefArray havRefs = fromValue.GetReferences();
                foreach (AlfaReference aRef in havRefs)
                {
                    // References that the hash leaves unchanged keep their relation untouched.
                    AlfaReference lnwRef = GetHashReference(aRef, aHash);
                    if (lnwRef.Equals(aRef))
                        continue;

                    aCntx.RemoveRelation(toRef, pArr[i], aRef);
                    aCntx.AddRelation(toRef, pArr[i], lnwRef);
                }
            }
        }
        //------------------------------------------------------------------------------------------------
        // Solution item methods
        //
        public static void CreateSolutionDevice(
            IAlfaContext aCntx,
            AlfaReference aSolRef,
            AlfaReference objRef,
            AlfaReference solObjRef)
        {
            // Fills a new solution device from the inventory device objRef: copied artifact and
            // device properties, the plan object state, the source version with " Plan" appended
            // (for example "2.1" becomes "2.1 Plan"), and Project and Base relations.
            ArtifactManager lAMgr = SolutionFactory.CreateArtifactManager(aCntx);
            lAMgr.CopyArtifactProperties(objRef, solObjRef, false);
            aCntx.CopyInstance(objRef, solObjRef, "ShortName,ICTObject,Location,Category,Stereotype");
            aCntx.PutValue(solObjRef, ObjectStateManager.ObjectStateAttr,
                ObjectStateManager.GetPlanStateName(aCntx));
            aCntx.CopyInstance(objRef, solObjRef, "IsPhysical,Cluster,SerialNumber,DeviceType,MainMemory,NumberCPU,SharedMemory,ClockRate");
            string verStr = aCntx.GetStrValue(objRef, "Version") + " Plan";
            aCntx.PutValue(solObjRef, "Version", verStr);
            aCntx.PutValue(solObjRef, "StartDate", DateTime.Today);
            // The planned period runs from today to the same day five years on.
            aCntx.PutValue(solObjRef, "EndDate", DateTime.Today.AddYears(5));

            aCntx.AddRelation(solObjRef, "Project", aSolRef);
            aCntx.AddRelation(solObjRef, "Base", objRef);
        }
        /// <summary>
        /// Same pattern as CreateSolutionDevice, copying only ShortName beyond the artifact
        /// properties.
        /// </summary>
        public static void CreateSolutionPeripheral(
            IAlfaContext aCntx,
            AlfaReference aSolRef,
            AlfaReference objRef,
            AlfaReference solObjRef)
        {
            ArtifactManager lAMgr = SolutionFactory.CreateArtifactManager(aCntx);
            lAMgr.CopyArtifactProperties(objRef, solObjRef, false);
            aCntx.CopyInstance(objRef, solObjRef, "ShortName");
            aCntx.PutValue(solObjRef, ObjectStateManager.ObjectStateAttr,
                ObjectStateManager.GetPlanStateName(aCntx));
            string verStr = aCntx.GetStrValue(objRef, "Version") + " Plan";
            aCntx.PutValue(solObjRef, "Version", verStr);
            aCntx.PutValue(solObjRef, "StartDate", DateTime.Today);
            aCntx.PutValue(solObjRef, "EndDate", DateTime.Today.AddYears(5));

            aCntx.AddRelation(solObjRef, "Project", aSolRef);
            aCntx.AddRelation(solObjRef, "Base", objRef);
        }
        /// <summary>
        /// Same pattern as CreateSolutionDevice, with platform properties such as technologies,
        /// template, catalog and vendor products.
        /// </summary>
        public static void CreateSolutionStandardPlatform(
            IAlfaContext aCntx,
            AlfaReference aSolRef,
            AlfaReference objRef,
            AlfaReference solObjRef)
        {
            ArtifactManager lAMgr = SolutionFactory.CreateArtifactManager(aCntx);
            lAMgr.CopyArtifactProperties(objRef, solObjRef, false);
            aCntx.CopyInstance(objRef, solObjRef, "ShortName,ICTObject,Domain,Stereotype");
            aCntx.PutValue(solObjRef, ObjectStateManager.ObjectStateAttr,
                ObjectStateManager.GetPlanStateName(aCntx));
            aCntx.CopyInstance(objRef, solObjRef, "Technologies,SBB,PlatformTemplate,Catalog,Category,VendorProducts");
            string verStr = aCntx.GetStrValue(objRef, "Version") + " Plan";
            aCntx.PutValue(solObjRef, "Version", verStr);
            aCntx.PutValue(solObjRef, "StartDate", DateTime.Today);
            aCntx.PutValue(solObjRef, "EndDate", DateTime.Today.AddYears(5));

            aCntx.AddRelation(solObjRef, "Project", aSolRef);
            aCntx.AddRelation(solObjRef, "Base", objRef);
        }
        /// <summary>
        /// Removes a device from a solution plan, choosing by class. An inventory Device gets a
        /// retired solution counterpart. A SolutionDevice that is updating is turned into a
        /// retirement, one that is neither updating nor deleted is deleted outright, and one
        /// already deleted is left as it is. Other classes are ignored.
        /// </summary>
        public static void DeleteSolutionDevice(
            IAlfaContext aCntx,
            AlfaReference aSolRef,
            AlfaReference objRef)
        {
            // The collected retired references live only for this call.
            AlfaRefArray retiredRefs = new AlfaRefArray();
            string clName = aCntx.GetClassName(objRef);

            switch (clName)
            {
                case "Device":
                    ChangeToRetiredInventoryDevice(aCntx,
                        aSolRef, objRef, retiredRefs);
                    return;
                case "SolutionDevice":
                    break;
                default:
                    return;
            }

            bool isUpdating = aCntx.GetBoolValue(objRef, "Updating");
            bool isDeleted = aCntx.GetBoolValue(objRef, "Deleted");
            if (isUpdating)
            {
                ChangeToRetiredUpdatingDevice(aCntx,
                    aSolRef, objRef, retiredRefs);
                return;
            }
            if (!isDeleted)
            {
                aCntx.DeleteInstance(objRef);
                return;
            }
        }
        /// <summary>
        /// Peripheral version of DeleteSolutionDevice, with the same class switch and the same
        /// order of flag checks.
        /// </summary>
        public static void DeleteSolutionPeripheral(
            IAlfaContext aCntx,
            AlfaReference aSolRef,
            AlfaReference objRef)
        {
            AlfaRefArray retiredRefs = new AlfaRefArray();
            string clName = aCntx.GetClassName(objRef);

            switch (clName)
            {
                case "Peripheral":
                    ChangeToRetiredInventoryPeripheral(aCntx,
                        aSolRef, objRef, retiredRefs);
                    return;
                case "SolutionPeripheral":
                    break;
                default:
                    return;
            }

            bool isUpdating = aCntx.GetBoolValue(objRef, "Updating");
            bool isDeleted = aCntx.GetBoolValue(objRef, "Deleted");
            if (isUpdating)
            {
                ChangeToRetiredUpdatingPeripheral(aCntx,
                    aSolRef, objRef, retiredRefs);
                return;
            }
            if (!isDeleted)
            {
                aCntx.DeleteInstance(objRef);
                return;
            }
        }
        /// <summary>
        /// Standard platform version of DeleteSolutionDevice, with the same class switch and the
        /// same order of flag checks.
        /// </summary>
        public static void DeleteSolutionStandardPlatform(
                IAlfaContext aCntx,
                AlfaReference aSolRef,
                AlfaReference objRef)
        {
            AlfaRefArray retiredRefs = new AlfaRefArray();
            string clName = aCntx.GetClassName(objRef);

            switch (clName)
            {
                case "StandardPlatform":
                    ChangeToRetiredInventoryStandardPlatform(aCntx,
                        aSolRef, objRef, retiredRefs);
                    return;
                case "SolutionStandardPlatform":
                    break;
                default:
                    return;
            }

            bool isUpdating = aCntx.GetBoolValue(objRef, "Updating");
            bool isDeleted = aCntx.GetBoolValue(objRef, "Deleted");
            if (isUpdating)
            {
                ChangeToRetiredUpdatingStandardPlatform(aCntx,
                    aSolRef, objRef, retiredRefs);
                return;
            }
            if (!isDeleted)
            {
                aCntx.DeleteInstance(objRef);
                return;
            }
        }
        //------------------------------------------------------------------------------------------------
        // Delete methods
        //
        public static void ChangeToRetiredInventoryPeripheral(IAlfaContext aCntx,
            AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {
            // Change Peripheral to SolutionPeripheral
            AlfaInstance invInst = aCntx.GetInstance(appRef);
            if (invInst == null)
            {
                throw new AlfaSolutionException(
                    SolTr.Translate("The peripheral does not exist."));
            }

            // The retirement is recorded as a new solution entry marked Deleted and Retired, tied
            // to the project and to the inventory peripheral as its Base, so the inventory object
            // itself is not changed here.
            AlfaInstance solInst = aCntx.CreateInstance("SolutionPeripheral");
            solInst.PutValue("Deleted", true);
            aCntx.ModelSource.CopyInstance(invInst, solInst, "Name,Version,ShortName,StartDate,EndDate");
            aCntx.ModelSource.CopyInstance(invInst, solInst, "ICTObject");
            aCntx.AddRelation(solInst.Reference, "Project", aSolRef);
            aCntx.AddRelation(solInst.Reference, "Base", appRef);
            solInst.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));

            // The peripheral reference is passed twice, since here it is also the inventory
            // reference that flows are matched against.
            ChangeToRetiredObjectInformationFlows(aCntx,
                aSolRef, appRef, appRef, retiredRefs);
        }
        /// <summary>
        /// Turns an updating solution peripheral into a retirement by setting Deleted, clearing
        /// Updating and setting the retired state; then it collects the flows already retired and
        /// retires the peripheral's flows. A missing entry throws.
        /// </summary>
        public static void ChangeToRetiredUpdatingPeripheral(IAlfaContext aCntx,
            AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {
            //Update SolutionPeripheral to retired
            AlfaInstance solInst = GetInstanceForUpdate(aCntx, appRef);
            if (solInst == null)
            {
                throw new AlfaSolutionException(
                    SolTr.Translate("The peripheral does not exist."));
            }

            solInst.PutValue("Deleted", true);
            solInst.PutValue("Updating", false);
            solInst.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));

            AlfaReference invRef = aCntx.GetRefValue(solInst, "Base");
            // Selects information flows of this project that are already marked Deleted and whose
            // From, To, FromOwner or ToOwner contains the inventory peripheral; their Base
            // references are the values read.
            AlfaSql sql = new AlfaSql("SolutionInformationFlow", "Base");
            sql.Where =
                "(AND Project Contains '" + aSolRef +
                "'  Deleted = 1 (OR From Contains '" + invRef +
                "' To Contains '" + invRef +
                "' FromOwner Contains '" + invRef +
                "' ToOwner Contains '" + invRef + "'))";
            AlfaDataSet ds = aCntx.GetDataSet(sql);

            AlfaRefArray ifRefs = ds.GetColumnRefArray("Base");
            // The Base references of those flows are adjoined to retiredRefs before the flow
            // retirement call, which receives them through that array.
            retiredRefs.Adjoin(ifRefs);

            ChangeToRetiredObjectInformationFlows(aCntx,
                aSolRef, appRef, invRef, retiredRefs);
        }
    }
}
