/*
 * Records in-memory changes to instances, relations, binary data, locks and SQL objects as a chain
 * of nested transactions linked through previous and next. Queries such as IsInstanceNew, HasLock
 * and IsBindataDeleted check the current level and then walk back through previous, so a nested
 * transaction sees its parents' pending state. Copies taken by PushInstance before an instance is
 * first changed serve as the baseline for RollBack and for InstanceChanged. Committing a nested
 * transaction merges its lists into the parent. Committing the root turns the accumulated lists
 * into an AlfaTransaction through CreateDBTransaction and executes it on the model source when the
 * chain is persistent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;
using ObdaLix;
using AlfaCore.DataActionRules;

namespace AlfaCore
{
    /// <summary>
    /// One level of a nested in-memory transaction. The root has no previous level, and each nested
    /// level points back to the level that opened it.
    /// </summary>
    public class AlfaMemTransaction
    {
        /// <summary>
        /// Only a persistent root builds and executes a database transaction on Commit. A nested
        /// level is persistent only when its parent is as well.
        /// </summary>
        private bool bPersistent = true;
        /// <summary>
        /// When false, a root commit that executed something also clears persistent instances from
        /// memory, provided the model source allows it.
        /// </summary>
        private bool bDocTransaction = false;

        /// <summary>
        /// Instances created at this level. RollBack removes them from memory. A nested commit
        /// appends them to the parent, and a root commit inserts those whose Id is positive.
        /// </summary>
        private AlfaInstArray createdInstances = new AlfaInstArray();
        /// <summary>
        /// Instances deleted at this level that were not created at this level. RollBack puts them
        /// back into memory, and a root commit deletes those whose Id is positive.
        /// </summary>
        private AlfaInstArray deletedInstances = new AlfaInstArray();
        /// <summary>
        /// Pre-change copies made by PushInstance, at most one per reference at this level.
        /// InstanceChanged compares live instances against them, and RollBack restores them into
        /// memory.
        /// </summary>
        private AlfaInstArray savedInstances = new AlfaInstArray();
        /// <summary>
        /// Live instances registered for update. A root commit turns the ones that differ from a
        /// saved copy into updates.
        /// </summary>
        private AlfaInstArray changedInstances = new AlfaInstArray();
        /// <summary>
        /// Every instance that passed through PushInstance. RollBack clears it, and a nested commit
        /// merges it into the parent.
        /// </summary>
        private AlfaInstArray usedInstances = new AlfaInstArray();
        /// <summary>
        /// Pending relation additions and removals. AddRelation and RemoveRelation remove a
        /// matching entry from the opposite list instead of recording a new one, so an add followed
        /// by a remove of the same relation leaves both lists unchanged.
        /// </summary>
        private AlfaRelationArray createdRelations = new AlfaRelationArray();
        private AlfaRelationArray deletedRelations = new AlfaRelationArray();
        /// <summary>
        /// Mandate references that a nested commit forwards to the parent and a root commit hands
        /// to the database transaction.
        /// </summary>
        private AlfaRefArray mandateUpdates = new AlfaRefArray();

        /// <summary>
        /// Locks taken at this level. HasLock and GetLock also search parent levels, and RollBack
        /// releases these through the model source.
        /// </summary>
        private AlfaLockArray locks = new AlfaLockArray();
        private AlfaRefArray globalLocks = new AlfaRefArray(); //istansaze, ko jih je potrebno ob zakljucku transakcije zakleniti ekskluzivno

        /// <summary>
        /// Doubly linked chain: previous is the enclosing level, and next is the nested level most
        /// recently opened on this one. GetActiveTransaction follows next to reach the innermost
        /// level.
        /// </summary>
        private AlfaMemTransaction previous = null;
        private AlfaMemTransaction next = null;

        /// <summary>
        /// Binary data is tracked by guid string. Each updatedBindata pair holds an existing guid
        /// and the temporary guid holding its new content. tmpBindataToDelete collects temporary
        /// guids that were superseded when a nested commit replaced a parent's update for the same
        /// guid.
        /// </summary>
        private AlfaStrArray createdBindata = new AlfaStrArray();
        private AlfaStrArray deletedBindata = new AlfaStrArray();
        private AlfaStrArray tmpBindataToDelete = new AlfaStrArray();
        private List<Tuple<string, string>> updatedBindata = new List<Tuple<string, string>>();

        /// <summary>
        /// Holds DrabeDexObject entries. They are cast back to that type when copied into the
        /// database transaction.
        /// </summary>
        private ArrayList sqlObjects = new ArrayList();

        /// <summary>
        /// A root commit copies all four lists into the database transaction. A nested commit
        /// forwards only PreConditions to its parent.
        /// </summary>
        public AlfaTAConditionArray PreConditions = new AlfaTAConditionArray();
        public AlfaTAConditionArray PostConditions = new AlfaTAConditionArray();
        public AlfaTAActionArray PreActions = new AlfaTAActionArray();
        public AlfaTAActionArray PostActions = new AlfaTAActionArray();

        /// <summary>
        /// The model source shared by the whole chain. The nested constructor copies it from the
        /// parent.
        /// </summary>
        private AlfaModelSource ms;

        
        private bool bWorldOnly;

        /// <summary>
        /// Reset to 0 by both constructors and exposed through LastError.
        /// </summary>
        private uint error;

        public bool RollbackTransactionIfFailed { get; set; } = true;


        /// <summary>
        /// Opens a nested level and sets the parent's Next, so GetActiveTransaction called on any
        /// outer level now ends here. The level is persistent only if both the parent and
        /// aPersistent are true; for example, a non-persistent parent with aPersistent true gives
        /// false. aMemTrans is dereferenced, so it must not be null.
        /// </summary>
        public AlfaMemTransaction(AlfaMemTransaction aMemTrans, bool aPersistent)
        {
            error = 0;
            previous = aMemTrans;
            next = null;
            aMemTrans.Next = this;

            ms = aMemTrans.ms;
            bWorldOnly = aMemTrans.bWorldOnly;

            if (aMemTrans.bPersistent)
                bPersistent = aPersistent;
            else
                bPersistent = false;
        }

        /// <summary>
        /// Creates a root level with no parent. A root starts with bWorldOnly false.
        /// </summary>
        public AlfaMemTransaction(AlfaModelSource aModelSource, bool aPersistent)
        {
            error = 0;
            ms = aModelSource;
            previous = null;
            next = null;
            bPersistent = aPersistent;
            bWorldOnly = false;
        }

        public bool IsDocTransaction
        {
            get { return bDocTransaction; }
            set { bDocTransaction = value; }
        }

        public AlfaMemTransaction Previous
        {
            get { return previous; }
            set { previous = value; }
        }

        public AlfaMemTransaction Next
        {
            get { return next; }
            set { next = value; }
        }

        /// <summary>
        /// The setter can override the value inherited at construction.
        /// </summary>
        public bool IsPersistent
        {
            get { return bPersistent; }
            set { bPersistent = value; }
        }

        public bool IsWorldOnly
        {
            get { return bWorldOnly; }
            set { bWorldOnly = value; }
        }

        /// <summary>
        /// The list accessors return the live lists, so callers that modify them change this
        /// transaction's state directly.
        /// </summary>
        public AlfaRefArray MandateUpdates
        {
            get { return mandateUpdates; }
        }

        public AlfaInstArray DeleteInstances
        {
            get { return deletedInstances; }
        }

        public AlfaInstArray SavedInstances
        {
            get { return savedInstances; }
        }

        public AlfaInstArray ChangedInstances
        {
            get { return changedInstances; }
        }

        public AlfaInstArray CreatedInstances
        {
            get { return createdInstances; }
        }


        public AlfaRelationArray CreatedRelations
        {
            get { return createdRelations; }
        }

        public AlfaRelationArray DeletedRelations
        {
            get { return deletedRelations; }
        }

        public AlfaStrArray CreatedBindata
        {
            get { return createdBindata; }
        }

        public AlfaStrArray DeletedBindata
        {
            get { return deletedBindata; }
        }


        public List<Tuple<string, string> > UpdatedBindata
        {
            get { return updatedBindata; }
        }


        public System.Collections.ArrayList SqlObjects
        {
            get { return sqlObjects; }
        }

        /// <summary>
        /// A root commit passes this list to the database transaction as it is. A nested commit
        /// does not pass it to the parent.
        /// </summary>
        public List<DataActionRulesExecutionInfo> DataActionRulesExecInfos { get; set; }

        public void AddPreCondition(AlfaTACondition aCond)
        {
            PreConditions.Add(aCond);
        }

        public void AddPostCondition(AlfaTACondition aCond)
        {
            PostConditions.Add(aCond);
        }

        public uint LastError
        {
            get { return error; }
            set { error = value; }
        }

        /// <summary>
        /// Recurses down next. For a chain root, A and B, calling it on the root or on A returns B,
        /// and calling it on B returns B itself.
        /// </summary>
        public AlfaMemTransaction GetActiveTransaction()
        {
            return next != null ? next.GetActiveTransaction() : this;
        }

        /// <summary>
        /// Empties the tracking lists. The chain links, flags, error code, PostConditions,
        /// PreActions, PostActions and DataActionRulesExecInfos are left untouched.
        /// </summary>
        public void Clear()
        {
            this.mandateUpdates.Clear();
            this.createdInstances.Clear();
            this.deletedInstances.Clear();
            this.savedInstances.Clear();
            this.changedInstances.Clear();
            this.usedInstances.Clear();
            this.createdRelations.Clear();
            this.deletedRelations.Clear();
            this.locks.Clear();
            this.globalLocks.Clear();
            this.createdBindata.Clear();
            this.deletedBindata.Clear();
            this.tmpBindataToDelete.Clear();
            this.updatedBindata.Clear();
            this.sqlObjects.Clear();
            this.PreConditions.Clear();
        }

        //vrne referense za vse instance v transakciji
        public void GetTransactionInstances(AlfaInstRefArray iRefs)
        {
            // Levels are visited from the current one outward, and within a level deleted entries
            // come before created ones, which come before changed ones. Because an existing entry
            // in iRefs is never replaced, the first match wins. For example, an instance created
            // in the parent and changed in the child is reported as Changed. Deleted entries get
            // no Instance because deletion removes them from memory.
            for (int i = 0; i < deletedInstances.Count; i++)
            {
                AlfaInstRef iRef = new AlfaInstRef(deletedInstances[i].Reference);
                if (iRefs.Contains(iRef) == false)
                {
                    iRef.Flag = IRFlag.Deleted;
                    iRefs.Add(iRef);
                }
            }
            for (int i = 0; i < createdInstances.Count; i++)
            {
                AlfaInstRef iRef = new AlfaInstRef(createdInstances[i]);
                if (iRefs.Contains(iRef) == false)
                {
                    // New and changed entries are resolved to their current in-memory object.
                    iRef.Instance = ms.FindInstanceInMemory(iRef);
                    iRef.Flag = IRFlag.New;
                    iRefs.Add(iRef);
                }
            }
            for (int i = 0; i < changedInstances.Count; i++)
            {
                AlfaInstRef iRef = new AlfaInstRef(changedInstances[i]);
                if (iRefs.Contains(iRef) == false)
                {
                    iRef.Instance = ms.FindInstanceInMemory(iRef);
                    iRef.Flag = IRFlag.Changed;
                    iRefs.Add(iRef);
                }
            }
            if (previous != null)
                previous.GetTransactionInstances(iRefs);
        }


        // lock

        public bool HasLock(string aStr)
        {
            // Locks held by outer levels are visible to nested ones, but a lock taken by a nested
            // level is not visible to its parent until it is merged on commit.
            if (locks.IndexOf(aStr) != -1)
                return true;

            if (previous != null && previous.HasLock(aStr))
                return true;

            return false;
        }

        public bool IsGlobalLock(AlfaReference aRef)
        {
            if (globalLocks.Contains(aRef))
                return true;

            if (previous != null && previous.IsGlobalLock(aRef))
                return true;

            return false;
        }


        // instance
        public bool IsInstanceNew(AlfaReference aRef)
        {
            // Walks the whole chain, so an instance created in a parent still counts as new in a
            // nested level.
            if (createdInstances.Contains(aRef))
                return true;

            if (previous != null && previous.IsInstanceNew(aRef))
                return true;

            return false;
        }


        public bool IsInstanceDeleted(AlfaReference aRef)
        {
            if (deletedInstances.Contains(aRef))
                return true;

            if (previous != null && previous.IsInstanceDeleted(aRef))
                return true;

            return false;
        }


        public bool IsInstanceSaved(AlfaReference aRef)
        {
            // Unlike the neighbouring queries, this one checks only the current level's saved
            // copies.
            if (savedInstances.Contains(aRef))
                return true;
            else
                return false;
        }


        public bool IsTransactionInstance(AlfaReference aRef)
        {
            // IsInstanceNew and IsInstanceDeleted already walk the chain, so the recursion below
            // adds only the parents' saved copies. changedInstances is not consulted.
            if (IsInstanceSaved(aRef) == true || IsInstanceNew(aRef) == true || IsInstanceDeleted(aRef) == true)
                return true;

            if (previous != null && previous.IsTransactionInstance(aRef) == true)
                return true;

            return false;
        }

        //relation

        public void GetNewRelations(AlfaRelationArray rels)
        {
            // Inserting at index 0 while iterating backwards keeps each level's original order and
            // places outer levels in front. For example, a parent holding [p1,p2] and a child
            // holding [c1] yield [p1,p2,c1].
            for (int i = createdRelations.Count - 1; i >= 0; i--)
                rels.Insert(0, createdRelations[i]);

            if (previous != null)
                previous.GetNewRelations(rels);
        }

        public void GetDeletedRelations(AlfaRelationArray rels)
        {
            for (int i = deletedRelations.Count - 1; i >= 0; i--)
                rels.Insert(0, deletedRelations[i]);

            if (previous != null)
                previous.GetDeletedRelations(rels);
        }


        //lock
        public AlfaLock GetLock(string aStr)
        {
            // The nearest level that holds a lock with this key wins.
            int idx = locks.IndexOf(aStr);
            if (idx != -1)
            {
                return locks[idx];
            }

            if (previous != null)
            {
                return previous.GetLock(aStr);
            }

            return null;
        }

        /// <summary>
        /// Appends without checking for an existing lock under the same key.
        /// </summary>
        public void AddLock(AlfaLock aLock)
        {
            locks.Add(aLock);
        }


        /// <summary>
        /// The caller's iRef is modified in place: its Instance and Flag carry the result.
        /// </summary>
        public void RegisterInstanceForUpdate(AlfaInstRef iRef)
        {
            var irefs = new AlfaInstRefArray();
            irefs.Add(iRef);

            RegisterInstancesForUpdate(irefs);
        }

        /// <summary>
        /// Each ref is reset to NotFound, rejected if it is deleted anywhere in the chain, and then
        /// handled in one of four ways. Temporary and new instances must already be in memory and
        /// are not tracked further. Instances already in the transaction are added to
        /// changedInstances without a new copy. Any other instance is loaded, marked Success,
        /// copied, tracked and given the chain's pending relation changes. Only that last case
        /// changes Flag from NotFound.
        /// </summary>
        public void RegisterInstancesForUpdate(AlfaInstRefArray iRefs)
        {
            for (int i = 0; i < iRefs.Count; i++)
            {
                AlfaInstRef iRef = iRefs[i];
                iRef.Instance = null;
                iRef.Flag = IRFlag.NotFound;
                if (IsInstanceDeleted(iRef) == true)
                    throw new AlfaCoreException(Tr.Translate("Attempt to register deleted instance."));

                // A negative InstanceId is treated as a temporary instance. It gets no saved copy
                // and is not added to changedInstances.
                if (iRef.InstanceId < 0)
                {
                    iRef.Instance = ms.FindInstanceInMemory(iRef);
                    if (iRef.Instance == null)
                        throw new AlfaCoreException(Tr.Translate("The temporary instance has not been found."));
                }
                else if (IsInstanceNew(iRef) == true)
                {
                    iRef.Instance = ms.FindInstanceInMemory(iRef);
                    if (iRef.Instance == null)
                        throw new AlfaCoreException(Tr.Translate("The new instance has not been found."));
                }
                else if (IsTransactionInstance(iRef) == true)
                {
                    iRef.Instance = ms.FindInstanceInMemory(iRef);
                    if (iRef.Instance == null)
                        throw new AlfaCoreException(Tr.Translate("The transactional instance has not been found."));

                    // No copy is pushed here, because InstanceChanged also looks for saved copies
                    // in parent levels.
                    changedInstances.Adjoin(iRef.Instance);
                }
                else
                {
                    // This call is expected to fill iRef.Instance, which the check below relies
                    // on.
                    ms.GetActualInstance(iRef, false);
                    if (iRef.Instance == null)
                        throw new AlfaCoreException(Tr.Translate("The instance has not been found."));

                    iRef.Flag = IRFlag.Success;

                    // The copy is taken before ApplyTransactionalChanges, so the baseline is the
                    // loaded state without the pending relation edits. The difference is what lets
                    // InstanceChanged report the instance for update.
                    PushInstance(iRef.Instance);
                    changedInstances.Adjoin(iRef.Instance);
                    ApplyTransactionalChanges(iRef.Instance);
                }
            }
        }

        /// <summary>
        /// The instance is placed into memory first, and the method continues with the object
        /// AddInstanceIntoMemory returns. It makes no deleted or new checks. PushInstance still
        /// skips the copy when the instance was created or already saved at this level.
        /// </summary>
        public AlfaInstance RegisterInstanceForUpdate(AlfaInstance anInst)
        {
            anInst = ms.AddInstanceIntoMemory(anInst, false);
            PushInstance(anInst);
            changedInstances.Adjoin(anInst);
            ApplyTransactionalChanges(anInst);

            return anInst;
        }

        /// <summary>
        /// Replays every pending relation in the chain, from the outermost level first, onto the
        /// instance. Additions are applied before removals. A relation applies only when its
        /// FromRef class and instance id match the instance. PropId indexes the class's
        /// GlobalProperties to get the property name.
        /// </summary>
        private void ApplyTransactionalChanges(AlfaInstance anInst)
        {
            AlfaPropertyArray propInfoArr = anInst.Class.GlobalProperties;

            AlfaRelationArray trCreatedRelations = new AlfaRelationArray();
            GetNewRelations(trCreatedRelations);
            for (int i = 0; i < trCreatedRelations.Count; i++)
            {
                AlfaRelation rel = trCreatedRelations[i];
                if (rel.FromRef.ClassId == anInst.Class.Id && rel.FromRef.InstanceId == anInst.Id)
                {
                    anInst.AdjoinRefValue(propInfoArr[rel.PropId].Name, rel.ToRef);
                }
            }

            AlfaRelationArray trDeleteRelations = new AlfaRelationArray();
            GetDeletedRelations(trDeleteRelations);
            for (int i = 0; i < trDeleteRelations.Count; i++)
            {
                AlfaRelation rel = trDeleteRelations[i];
                if (rel.FromRef.ClassId == anInst.Class.Id && rel.FromRef.InstanceId == anInst.Id)
                {
                    anInst.RemoveRefValue(propInfoArr[rel.PropId].Name, rel.ToRef);
                }
            }

        }

        public void RegisterInstanceForRead(AlfaInstRef iRef)
        {
            var irefs = new AlfaInstRefArray();
            irefs.Add(iRef);

            RegisterInstancesForRead(irefs);
        }

        /// <summary>
        /// Never throws. Deleted refs keep a null Instance, and Flag is not touched. Instances are
        /// looked up only in memory and never loaded from the store. A persistent instance found in
        /// memory gets a saved copy unless it is already part of the transaction.
        /// </summary>
        public void RegisterInstancesForRead(AlfaInstRefArray iRefs)
        {
            for (int i = 0; i < iRefs.Count; i++)
            {
                AlfaInstRef iRef = iRefs[i];
                iRef.Instance = null;
                if (IsInstanceDeleted(iRef) == false)
                {
                    if (iRef.InstanceId < 0)
                    {
                        iRef.Instance = ms.FindInstanceInMemory(iRef);
                    }
                    else
                    {
                        iRef.Instance = ms.FindInstanceInMemory(iRef);
                        if (iRef.Instance != null && IsTransactionInstance(iRef) == false)
                        {
                            PushInstance(iRef.Instance);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Always records the instance as used. The copy is made only if the reference is neither
        /// created nor already saved at this level, so only the first push returns the copy and
        /// later pushes return null.
        /// </summary>
        public AlfaInstance PushInstance(AlfaInstance anInst)
        {
            AlfaReference aRef = anInst.Reference;
            usedInstances.Adjoin(anInst);

            if (createdInstances.Contains(aRef) == false && savedInstances.Contains(aRef) == false)
            {
                AlfaInstance pCopy = new AlfaInstance(anInst);
                savedInstances.Add(pCopy);

                return pCopy;
            }
            else
                return null;
        }


        /// <summary>
        /// Puts a saved copy back into memory. RollBack uses this to undo changes.
        /// </summary>
        public AlfaInstance PopInstance(AlfaInstance pCopy)
        {
            return ms.AddInstanceIntoMemory(pCopy, false);
        }

        /// <summary>
        /// Only records the instance for insertion at commit; it does not place it in memory.
        /// </summary>
        public void CreateInstance(AlfaInstance anInst)
        {
            createdInstances.Add(anInst);
        }

        public void AddSqlObject(DrabeDexObject aSqlObj)
        {
            sqlObjects.Add(aSqlObj);
        }


        /// <summary>
        /// Loads the current instance and does nothing if it is not found. Otherwise the instance
        /// is deleted through DeleteInstance.
        /// </summary>
        public void DeleteInstanceCascade(AlfaInstRef iRef)
        {
            ms.GetActualInstance(iRef);

            if (iRef.Instance == null)
                return;

            DeleteInstance(iRef.Instance);
        }

        public void DeleteInstance(AlfaReference aRef)
        {
            AlfaInstRef iRef = new AlfaInstRef(aRef);
            ms.GetActualInstance(iRef);

            if (iRef.Instance != null)
                DeleteInstance(iRef.Instance);
        }

        /// <summary>
        /// Pending relations at this level that touch the instance at either end are dropped, and
        /// the instance leaves changedInstances. An instance created at this level is simply
        /// forgotten, so it never reaches the database; otherwise it is recorded as deleted. In
        /// both cases it is removed from memory. Parent-level relations are cleaned up when a
        /// nested commit merges the deletion.
        /// </summary>
        public void DeleteInstance(AlfaInstance anInst)
        {
            AlfaReference aRef = anInst.Reference;

            for (int i = createdRelations.Count - 1; i >= 0; i--)
            {
                AlfaRelation rel = createdRelations[i];
                if (rel.FromRef.Equals(aRef) || rel.ToRef.Equals(aRef))
                {
                    createdRelations.RemoveAt(i);
                }
            }

            for (int i = deletedRelations.Count - 1; i >= 0; i--)
            {
                AlfaRelation rel = deletedRelations[i];
                if (rel.FromRef.Equals(aRef) || rel.ToRef.Equals(aRef))
                {
                    deletedRelations.RemoveAt(i);
                }
            }

            changedInstances.Remove(anInst);

            if (createdInstances.IndexOf(aRef) != -1)
                createdInstances.Remove(anInst);
            else
                deletedInstances.Add(anInst);

            ms.RemoveInstanceFromMemory(anInst);
        }

        /// <summary>
        /// Validation failures throw. After validation, the forward side depends on the relation
        /// type. Embeded edits the source instance's own value. Shadow records nothing. Any other
        /// type edits the in-memory value if present and records an AlfaRelation. The back
        /// reference is then mirrored the same way with the two ends swapped.
        /// </summary>
        public void AddRelation(AlfaInstRef fromRef, string aPropName, AlfaInstRef toRef)
        {
            AlfaRelation rel = null;

            if (IsInstanceDeleted(fromRef) == true)
                throw new AlfaCoreException(Tr.Translate("Attempt to add relation from deleted instance.") + "\r\n" + fromRef.ToRefString() + "-" + aPropName + toRef.ToRefString());


            AlfaClass aClass = ms.FindClassById(fromRef.ClassId);
            if (aClass == null)
                throw new AlfaCoreException(Tr.Translate("Invalid 'From Class' property.") + "\r\n" + fromRef + "->" + aPropName+ "->" + toRef );

            AlfaProperty pInfo = aClass.GetProperty(aPropName);
            if (pInfo == null)
                throw new AlfaCoreException(Tr.Translate("The property does not exist.") + "\r\n" + fromRef + "->" + aPropName+ "->" + toRef );
            // Both single references and reference arrays are accepted.
            if (pInfo.IsReference() == false && pInfo.Type != AlfaValueType.ReferenceArray)
                throw new AlfaCoreException(Tr.Translate("Invalid property type.") + "\r\n" + fromRef + "->" + aPropName +"->" + toRef.ToRefString());


            RelationType aRelType = aClass.GetRelationType(aPropName);
            if (aRelType == RelationType.Embeded)
            {
                try
                {
                    // Registration errors are only logged at debug level. The null check below
                    // then ends the call quietly.
                    RegisterInstanceForUpdate(fromRef);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Server, ex.Message, ex);
                }
                if (fromRef.Instance == null)
                    return;
                // A negative result from AdjoinRefValue stops the method before the back reference
                // is touched.
                if (fromRef.Instance.AdjoinRefValue(aPropName, toRef) < 0)
                    return;
            }
            else if (aRelType == RelationType.Shadow)
            {
            }
            else //world or nonWorld
            {
                RegisterInstanceForRead(fromRef);

                if (fromRef.Instance != null)
                    fromRef.Instance.AdjoinRefValue(aPropName, toRef);

                int idx = aClass.GetPropertyIndex(aPropName);
                rel = new AlfaRelation(fromRef, toRef, idx);
                // A pending removal of the same relation is cancelled instead of adding a
                // creation. For example, removing A to B and then adding it again leaves both
                // lists as they were.
                if (deletedRelations.Contains(rel) == true)
                    deletedRelations.Remove(rel);
                else if(IsInstanceNew(fromRef) == false || pInfo.Type != AlfaValueType.Reference)
                    createdRelations.Adjoin(rel);
            }

            // A non-empty BackReference names the opposite property on the target's class.
            if (pInfo.BackReference != "")
            {
                // A deleted target, an unknown target class or a missing back property skips the
                // mirror silently, and the forward change stays in place.
                if (IsInstanceDeleted(toRef) == true)
                    return;

                AlfaClass backRefClass = ms.FindClassById(toRef.ClassId);
                if (backRefClass == null)
                    return;

                AlfaProperty backRefInfo = backRefClass.GetProperty(pInfo.BackReference);
                if (backRefInfo == null)
                    return;

                aRelType = backRefClass.GetRelationType(pInfo.BackReference);
                if (aRelType == RelationType.Embeded)
                {
                    try
                    {
                        RegisterInstanceForUpdate(toRef);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Server, ex.Message, ex);
                    }
                    if (toRef.Instance == null)
                        return;
                    toRef.Instance.AdjoinRefValue(backRefInfo.Name, fromRef);
                }
                else if (aRelType == RelationType.Shadow)
                {
                }
                else
                {
                    RegisterInstanceForRead(toRef);

                    if (toRef.Instance != null)
                        toRef.Instance.AdjoinRefValue(backRefInfo.Name, fromRef);

                    int idx = backRefClass.GetPropertyIndex(backRefInfo.Name);
                    rel = new AlfaRelation(toRef, fromRef, idx);
                    if (deletedRelations.Contains(rel) == true)
                    {
                        deletedRelations.Remove(rel);
                    }
                    else if(IsInstanceNew(toRef) == false || backRefInfo.Type != AlfaValueType.Reference)
                        createdRelations.Adjoin(rel);
                }
            }
        }

        /// <summary>
        /// Mirrors AddRelation, except that invalid input returns silently instead of throwing. The
        /// removal is recorded by cancelling a pending creation or by adding a deletion, and there
        /// is no exemption for new source instances.
        /// </summary>
        public void RemoveRelation(AlfaInstRef fromRef, string propName, AlfaInstRef toRef)
        {
            if (IsInstanceDeleted(fromRef) == true)
                return;

            AlfaClass aClass = ms.FindClassById(fromRef.ClassId);
            if (aClass == null)
                return;

            AlfaProperty pInfo = aClass.GetProperty(propName);
            if (pInfo == null || pInfo.IsReference() == false && pInfo.Type != AlfaValueType.ReferenceArray)
                return;

            RelationType aRelType = aClass.GetRelationType(propName);
            if (aRelType == RelationType.Embeded)
            {
                try
                {
                    RegisterInstanceForUpdate(fromRef);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Server, ex.Message, ex);
                }
                if (fromRef.Instance == null)
                    return;
                // A -1 result ends the call before the back reference is touched.
                if (fromRef.Instance.RemoveRefValue(propName, toRef) == -1)
                    return;
            }
            else if (aRelType == RelationType.Shadow)
            {
            }
            else
            {
                RegisterInstanceForRead(fromRef);

                if (fromRef.Instance != null)
                    fromRef.Instance.RemoveRefValue(propName, toRef);

                int idx = aClass.GetPropertyIndex(propName);
                AlfaRelation rel = new AlfaRelation(fromRef, toRef, idx);
                if (createdRelations.Contains(rel) == true)
                    createdRelations.Remove(rel);
                else
                    deletedRelations.Adjoin(rel);
            }

            if (pInfo.BackReference != "")
            {
                if (IsInstanceDeleted(toRef) == true)
                    return;

                AlfaClass backRefClass = ms.FindClassById(toRef.ClassId);
                if (backRefClass == null)
                    return;

                AlfaProperty backRefInfo = backRefClass.GetProperty(pInfo.BackReference);
                if (backRefInfo == null)
                    return;

                aRelType = backRefClass.GetRelationType(pInfo.BackReference);
                if (aRelType == RelationType.Embeded)
                {
                    try
                    {
                        RegisterInstanceForUpdate(toRef);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Server, ex.Message, ex);
                    }
                    if (toRef.Instance == null)
                        return;
                    toRef.Instance.RemoveRefValue(backRefInfo.Name, fromRef);
                }
                else if (aRelType == RelationType.Shadow)
                {
                }
                else
                {
                    RegisterInstanceForRead(toRef);

                    if (toRef.Instance != null)
                        toRef.Instance.RemoveRefValue(backRefInfo.Name, fromRef);

                    int idx = backRefClass.GetPropertyIndex(backRefInfo.Name);
                    AlfaRelation rel = new AlfaRelation(toRef, fromRef, idx);
                    if (createdRelations.Contains(rel) == true)
                    {
                        createdRelations.Remove(rel);
                    }
                    else
                        deletedRelations.Adjoin(rel);
                }
            }
        }

        /// <summary>
        /// The instance is loaded, its current references under propName are read, and each one is
        /// removed through RemoveRelation, which also handles back references. A deleted, missing,
        /// undefined or empty value does nothing.
        /// </summary>
        public void ClearRelations(AlfaReference aRef, string propName)
        {
            if (IsInstanceDeleted(aRef) == true)
                return;

            AlfaInstRef iRef = new AlfaInstRef(aRef);
            ms.GetActualInstance(iRef, true);

            if (iRef.Instance != null)
            {
                AlfaValue aVal = iRef.Instance.GetValue(propName);
                if (aVal == null || aVal.Defined() == false)
                    return;

                AlfaInstRefArray irefs = aVal.GetIReferences();
                if (irefs.Count == 0)
                    return;

                for (int i = 0; i < irefs.Count; i++)
                {
                    RemoveRelation(iRef, propName, irefs[i]);
                }
            }
        }


        /// <summary>
        /// Tuple equality is structural, so the identical pair is not added twice. A second pair
        /// with another temporary guid is appended, and later lookups scan backwards, so the newest
        /// pair wins.
        /// </summary>
        public void RegisterUpdatedBindata(string actualGuid, string tmpGuid)
        {
            if (IsBindataDeleted(actualGuid))
                throw new AlfaCoreException(Tr.Translate("The binary data has been deleted during the transaction."));

            Tuple<string, string> tple = new Tuple<string, string>(actualGuid, tmpGuid);
            if (updatedBindata.IndexOf(tple) == -1)
                updatedBindata.Add(tple);
        }


        /// <summary>
        /// Appends without a duplicate check.
        /// </summary>
        public void CreateBindata(string bindataGuid)
        {
            createdBindata.Add(bindataGuid);
        }


        /// <summary>
        /// Throws if the guid is already deleted at any level of the chain.
        /// </summary>
        public void DeleteBindata(string bindataGuid)
        {
            if (IsBindataDeleted(bindataGuid))
                throw new AlfaCoreException(Tr.Translate("Attempt to delete already deleted bindata."));

            deletedBindata.Add(bindataGuid);
        }

        public bool IsBindataDeleted(string aGuid)
        {
            if (deletedBindata.Contains(aGuid))
                return true;

            if (previous != null && previous.IsBindataDeleted(aGuid))
                return true;

            return false;
        }


        public bool IsBindataNew(string aGuid)
        {
            if (createdBindata.Contains(aGuid))
                return true;

            if (previous != null && previous.IsBindataNew(aGuid))
                return true;

            return false;
        }


        /// <summary>
        /// Returns the temporary guid of the newest update at the nearest level, or the guid itself
        /// if none exists. For example, updates [(g,t1),(g,t2)] give t2, and no update anywhere
        /// gives g.
        /// </summary>
        public string GetBindataCurrentGuid(string aGuid)
        {
            if (IsBindataDeleted(aGuid))
                throw new AlfaCoreException(Tr.Translate("The binary data has been deleted during the transaction."));

            for (int i = updatedBindata.Count - 1; i >= 0; i--)
            {
                Tuple<string, string> tple = updatedBindata[i];
                if (tple.Item1.Equals(aGuid))
                    return tple.Item2;
            }

            if (previous != null)
            {
                return previous.GetBindataCurrentGuid(aGuid);
            }

            return aGuid;
        }


        /// <summary>
        /// Only this level is searched. A nested level therefore gets a fresh guid even when a
        /// parent already has one, and the parent's older temporary guid is queued for deletion
        /// when the nested level commits.
        /// </summary>
        public string GetBindataGuidForUpdate(string aGuidToUpdate)
        {
            if (IsBindataDeleted(aGuidToUpdate))
                throw new AlfaCoreException(Tr.Translate("The binary data has been deleted during the transaction."));

            for (int i = updatedBindata.Count - 1; i >= 0; i--)
            {
                Tuple<string, string> tple = updatedBindata[i];
                if (tple.Item1.Equals(aGuidToUpdate))
                    return tple.Item2;
            }

            return AlfaGuid.New();
        }

        /// <summary>
        /// Skipped in server mode or when there is no rights manager. Otherwise created instances
        /// get Master rights, and rights for deleted instances are forgotten.
        /// </summary>
        private void RememberLongTermRights()
        {
            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Server || ms.RightsManager == null)
                return;

            for (int i = 0; i < createdInstances.Count; i++)
            {
                ms.RightsManager.RememberLongTermRights(createdInstances[i].Reference, AccessRights.Master);
            }

            for (int i = 0; i < deletedInstances.Count; i++)
            {
                ms.RightsManager.ForgetLongTermRights(deletedInstances[i].Reference);
            }
        }

        /// <summary>
        /// Undoes this level in memory. Created instances are removed, deleted instances are
        /// re-added, saved copies are restored over the live objects, locks are released and
        /// several lists are emptied. Relation and bindata lists and parent levels are left as they
        /// are. The method returns true whenever it finishes.
        /// </summary>
        public bool RollBack()
        {
            for (int i = 0; i < createdInstances.Count; i++)
            {
                AlfaInstance anInst = createdInstances[i];
                ms.RemoveInstanceFromMemory(anInst);
            }
            createdInstances.Clear();
            usedInstances.Clear();

            for (int i = 0; i < deletedInstances.Count; i++)
            {
                AlfaInstance anInst = deletedInstances[i];
                ms.AddInstanceIntoMemory(anInst, false);
            }
            deletedInstances.Clear();

            for (int i = 0; i < savedInstances.Count; i++)
            {
                AlfaInstance anInst = savedInstances[i];
                PopInstance(anInst);
            }

            changedInstances.Clear();
            savedInstances.Clear();

            for (int i = 0; i < locks.Count; i++)
            {
                ms.RleaseTrLock(locks[i], false);
            }
            locks.Clear();

            this.sqlObjects.Clear();
            this.PreConditions.Clear();
            this.mandateUpdates.Clear();

            return true;
        }

        /// <summary>
        /// A root level executes through the model source, while a nested level only merges into
        /// its parent and returns a result with Executed set to false.
        /// </summary>
        public AlfaTransactionResult Commit(bool bUpdateOnlyChangedProperties = false)
        {
            AlfaTransactionResult result = null;

            // A non-persistent root, or one whose built transaction is empty, executes nothing and
            // returns null.
            if (previous == null)
            {
                AlfaTransaction aTrans = new AlfaTransaction();
                aTrans.UpdateOnlyChangedProperties = bUpdateOnlyChangedProperties;
                if (bPersistent)
                {
                    CreateDBTransaction(aTrans);

                    if (aTrans.IsEmpty() == false)
                    {
                        // The locks have already been copied into aTrans by CreateDBTransaction.
                        // After clearing, a later RollBack on this level releases none of them.
                        locks.Clear();

                        // CreateUpdateInfo reads aTrans.InstancesToUpdate, so it must run after
                        // CreateDBTransaction.
                        CreateUpdateInfo(aTrans);
                        RememberLongTermRights();

                        result = ms.ExecuteTransaction(aTrans);

                        if (bDocTransaction == false && ms.AllowMemTransactionToRemoveInstancesFromMemory == true)
                        {
                            ms.RemoveAllPersistentInstancesFromMemory();
                        }
                    }
                }
                return result;
            }
            else
            {
                result = new AlfaTransactionResult();
                result.Executed = false;

                // A deletion overrides the parent's pending creation or change of the same
                // instance, and the parent's pending relations touching it at either end are
                // dropped.
                for (int i = 0; i < deletedInstances.Count; i++)
                {
                    AlfaInstance anInst = deletedInstances[i];

                    AlfaReference iRef = anInst.Reference;

                    previous.deletedInstances.Add(anInst);
                    previous.createdInstances.Remove(anInst);
                    previous.changedInstances.Remove(anInst);

                    for (int k = previous.createdRelations.Count - 1; k >= 0; k--)
                    {
                        if (previous.createdRelations[k].FromRef.Equals(iRef) || previous.createdRelations[k].ToRef.Equals(iRef))
                            previous.createdRelations.RemoveAt(k);
                    }

                    for (int k = previous.deletedRelations.Count - 1; k >= 0; k--)
                    {
                        if (previous.deletedRelations[k].FromRef.Equals(iRef) || previous.deletedRelations[k].ToRef.Equals(iRef))
                            previous.deletedRelations.RemoveAt(k);
                    }
                }
                deletedInstances.Clear();

                for (int i = 0; i < createdInstances.Count; i++)
                {
                    previous.createdInstances.Add(createdInstances[i]);
                }

                for (int i = 0; i < changedInstances.Count; i++)
                {
                    previous.changedInstances.Adjoin(changedInstances[i]);
                }

                // The parent keeps only one saved copy per instance, and its own existing copy
                // is kept as the baseline.
                for (int i = 0; i < savedInstances.Count; i++)
                {
                    AlfaInstance anInst = savedInstances[i];
                    AlfaReference aRef = anInst.Reference;

                    AlfaInstance aCopy = previous.savedInstances.Find(aRef);
                    if (aCopy != null)
                        continue;

                    previous.savedInstances.Add(anInst);
                }
                savedInstances.Clear();

                // A creation cancels a matching pending deletion in the parent and is otherwise
                // added to its creations. Deletions are handled symmetrically. For example, if the
                // parent deleted R and the child re-created R, the parent ends with neither entry.
                for (int i = 0; i < createdRelations.Count; i++)
                {
                    AlfaRelation rel = createdRelations[i];
                    int idx = previous.deletedRelations.IndexOf(rel);
                    previous.deletedRelations.Remove(rel);
                    if (idx == -1)
                        previous.createdRelations.Adjoin(rel);
                }
                for (int i = 0; i < deletedRelations.Count; i++)
                {
                    AlfaRelation rel = deletedRelations[i];
                    int idx = previous.createdRelations.IndexOf(rel);
                    previous.createdRelations.Remove(rel);
                    if (idx == -1)
                        previous.deletedRelations.Adjoin(rel);
                }


                // Locks move to the parent, so RollBack on the parent releases them.
                for (int i = 0; i < locks.Count; i++)
                {
                    previous.locks.Add(locks[i]);
                }


                for (int i = 0; i < usedInstances.Count; i++)
                {
                    previous.usedInstances.Adjoin(usedInstances[i]);
                }


                for (int i = 0; i < createdBindata.Count; i++)
                {
                    previous.createdBindata.Add(createdBindata[i]);
                }

                for (int i = 0; i < deletedBindata.Count; i++)
                {
                    previous.deletedBindata.Add(deletedBindata[i]);
                }

                // A nested update of the same guid replaces the parent's. For example, parent
                // (g,t1) and child (g,t2) leave the parent with (g,t2), and t1 is queued in
                // tmpBindataToDelete.
                for (int i = 0; i < updatedBindata.Count; i++)
                {
                    Tuple<string, string> anUpdate = updatedBindata[i];
                    for (int j = previous.updatedBindata.Count - 1; j >= 0; j--)
                    {
                        Tuple<string, string> prUpdate = previous.updatedBindata[j];
                        if (prUpdate.Item1.Equals(anUpdate.Item1))
                        {
                            previous.updatedBindata.RemoveAt(j);
                            previous.tmpBindataToDelete.Add(prUpdate.Item2);
                        }
                    }
                    previous.updatedBindata.Add(anUpdate);
                }


                // SQL objects, PreConditions and mandate updates are appended to the parent's
                // lists.
                for (int i = 0; i < sqlObjects.Count; i++)
                {
                    previous.sqlObjects.Add(sqlObjects[i]);
                }

                for (int i = 0; i < PreConditions.Count; i++)
                {
                    previous.PreConditions.Add(PreConditions[i]);
                }

                for (int i = 0; i < mandateUpdates.Count; i++)
                {
                    previous.mandateUpdates.Add(mandateUpdates[i]);
                }

                previous.locks.Adjoin(locks);

            }
            return result;
        }


        /// <summary>
        /// Only instances with a positive Id reach the database, so temporary ones are skipped.
        /// Inserts are added first, and any entry that is also deleted is removed from them. An
        /// update is added only for an instance that is neither inserted nor deleted and that
        /// differs from a saved copy.
        /// </summary>
        public bool CreateDBTransaction(AlfaTransaction dbTrans)
        {
            for (int i = 0; i < createdInstances.Count; i++)
            {
                if (createdInstances[i].Id > 0)
                {
                    dbTrans.InsertInstance(createdInstances[i]);
                }
            }

            dbTrans.InstancesToInsert.Remove(deletedInstances);

            for (int i = 0; i < deletedInstances.Count; i++)
            {
                AlfaReference aRef = deletedInstances[i].Reference;

                if (deletedInstances[i].Id > 0)
                {
                    dbTrans.DeleteInstance(aRef);
                }
            }

            for (int i = 0; i < changedInstances.Count; i++)
            {
                AlfaInstance anInst = changedInstances[i];

                if (anInst.Id > 0)
                {
                    AlfaReference aRef = anInst.Reference;

                    if (dbTrans.InstancesToDelete.Contains(aRef) == false &&
                        dbTrans.InstancesToInsert.Contains(aRef) == false &&
                        InstanceChanged(anInst) == true)
                    {
                        dbTrans.InstancesToUpdate.Add(anInst);
                    }
                }
            }

            for (int i = 0; i < createdRelations.Count; i++)
            {
                AlfaRelation rel = createdRelations[i];
                // Relations are written only when both ends are persisted.
                if (rel.FromRef.InstanceId > 0 && rel.ToRef.InstanceId > 0)
                {
                    AlfaInstance anInst = dbTrans.InstancesToUpdate.Find(rel.FromRef);
                    // When the source is already being updated and the property is a single
                    // Reference, the updated row carries the value, so no separate relation is
                    // written.
                    if (anInst == null || anInst.Class.GlobalProperties[rel.PropId].Type != AlfaValueType.Reference)
                        dbTrans.InsertRelation(rel);
                }
            }

            for (int i = 0; i < deletedRelations.Count; i++)
            {
                AlfaRelation rel = deletedRelations[i];
                if (rel.FromRef.InstanceId > 0 && rel.ToRef.InstanceId > 0)
                {
                    AlfaInstance anInst = dbTrans.InstancesToUpdate.Find(rel.FromRef);
                    if (anInst == null || anInst.Class.GlobalProperties[rel.PropId].Type != AlfaValueType.Reference)
                    {
                        // Removals are also skipped for a source that is being inserted.
                        if (dbTrans.InstancesToInsert.Contains(rel.FromRef) == false)
                        {
                            dbTrans.DeleteRelation(rel);
                        }
                    }
                }
            }

            // Bindata is handed over in this order: deletions, superseded temporary guids,
            // updates, then creations.
            for (int i = 0; i < deletedBindata.Count; i++)
            {
                dbTrans.DeleteBindata(deletedBindata[i]);
            }

            for (int i = 0; i < tmpBindataToDelete.Count; i++)
            {
                dbTrans.DeleteBindata(tmpBindataToDelete[i]);
            }

            for (int i = 0; i < updatedBindata.Count; i++)
            {
                dbTrans.UpdateBindata(updatedBindata[i]);
            }

            for (int i = 0; i < createdBindata.Count; i++)
            {
                dbTrans.CreateBindata(createdBindata[i]);
            }

            for (int i = 0; i < sqlObjects.Count; i++)
            {
                dbTrans.AddSqlObject((DrabeDexObject)sqlObjects[i]);
            }

            dbTrans.PreConditions.Set(PreConditions);
            dbTrans.PostConditions.Set(PostConditions);
            dbTrans.PreActions.Set(PreActions);
            dbTrans.PostActions.Set(PostActions);

            for (int i = 0; i < mandateUpdates.Count; i++)
            {
                dbTrans.AddMandateUpdate(mandateUpdates[i]);
            }

            for (int i = 0; i < locks.Count; i++)
            {
                dbTrans.AddLock(locks[i]);
            }

            dbTrans.DataActionRulesExecInfos = this.DataActionRulesExecInfos;

            return true;
        }

        /// <summary>
        /// Checks this level's copy first and then the parents'. An instance without a saved copy
        /// at any level counts as unchanged, so it produces no update.
        /// </summary>
        internal bool InstanceChanged(AlfaInstance anInst)
        {
            AlfaInstance aCopy = savedInstances.Find(anInst.Reference);
            if (aCopy != null && CompareInstances(anInst, aCopy) == false)
                return true;

            if (previous == null)
                return false;

            return previous.InstanceChanged(anInst);
        }

        /// <summary>
        /// Compares the mandates and then the properties position by position, using anInst1's
        /// property count against GlobalProperties and anInst2's values. Calculated properties,
        /// reference properties with HasRefSupport and shadow references are ignored. References
        /// and strings go through AlfaTrValue.CompareValues, and other values use Equals. The
        /// method returns true only if nothing differs.
        /// </summary>
        internal bool CompareInstances(AlfaInstance anInst1, AlfaInstance anInst2)
        {
            if (anInst1.Mandates != anInst2.Mandates)
                return false;

            AlfaPropertyArray propInfoArr = anInst1.Class.GlobalProperties;
            for (int i = 0; i < anInst1.Properties.Count; i++)
            {
                AlfaProperty pInfo = propInfoArr[i];

                if (pInfo.IsCalculated)
                    continue;

                if (pInfo.Type == AlfaValueType.Reference && pInfo.HasRefSupport)
                    continue;

                if (pInfo.Type == AlfaValueType.Reference)
                {
                    if (pInfo.IsShadow == true)
                        continue;
                }
                AlfaValue aVal1 = anInst1.Properties[i];
                AlfaValue aVal2 = anInst2.Properties[i];

                if (aVal1.Type == AlfaValueType.Reference || aVal1.Type == AlfaValueType.String)
                {
                    if (AlfaTrValue.CompareValues(aVal1, aVal2, pInfo, anInst1.Class, true) == false)
                        return false;
                }
                else if (aVal1.Equals(aVal2) == false)
                    return false;
            }
            return true;
        }

        internal void CreateUpdateInfo(AlfaTransaction dbTrans)
        {
            // Each instance to update is stamped with both items of the tracking tuple and the
            // current local time.
            var trackInfo = ms.GetUserTrackingInfo();

            for (int i = 0; i < dbTrans.InstancesToUpdate.Count; i++)
            {
                dbTrans.InstancesToUpdate[i].CreateUpdateInfo(trackInfo.Item2, trackInfo.Item1, DateTime.Now, false);
            }
        }


        /// <summary>
        /// Adds each instance's reference once to globalLocks, which IsGlobalLock searches along
        /// the chain.
        /// </summary>
        public void GlobalLock(AlfaInstArray anArray)
        {
            for (int i = 0; i < anArray.Count; i++)
            {
                AlfaReference aRef = anArray[i].Reference;
                globalLocks.Adjoin(aRef);
            }
        }

        public void GlobalUnlock(AlfaInstArray anArray)
        {
            for (int i = 0; i < anArray.Count; i++)
            {
                globalLocks.Remove(anArray[i]);
            }
        }

    }

}
