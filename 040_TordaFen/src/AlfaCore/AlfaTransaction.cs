using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore.DataActionRules;

namespace AlfaCore
{
    /// <summary>
    /// A database transaction: the instances, relations, attachments and SQL objects that
    /// AlfaModelSource.ExecuteDBTransaction writes to the database in one go. It is usually built
    /// from an in-memory transaction by AlfaMemTransaction.CreateDBTransaction.
    /// </summary>
    public class AlfaTransaction
    {
        public AlfaInstArray InstancesToInsert = new AlfaInstArray();
        public AlfaInstArray InstancesToUpdate = new AlfaInstArray();
        public AlfaRefArray InstancesToDelete = new AlfaRefArray();
        public AlfaRelationArray RelationsToInsert = new AlfaRelationArray();
        public AlfaRelationArray RelationsToDelete = new AlfaRelationArray();

        /// <summary>
        /// References deleted together with the deleted instances through integrity properties
        /// (filled by DeleteInstanceCascade).
        /// </summary>
        public AlfaRefArray IntegrityDelete = new AlfaRefArray();

        /// <summary>
        /// Instances loaded while the cascade of integrity references was collected.
        /// </summary>
        public AlfaInstArray InstanceCache = new AlfaInstArray();

        public AlfaRefArray MandateUpdates = new AlfaRefArray();
        public AlfaLockArray Locks = new AlfaLockArray();

        public AlfaStrArray BindataToCreate = new AlfaStrArray();
        public AlfaStrArray BindataToDelete = new AlfaStrArray();
        /// <summary>
        /// Pairs of (actual guid, temporary guid) of updated attachments.
        /// </summary>
        public List<Tuple<string, string>> BindataToUpdate = new List<Tuple<string, string>>();

        public ArrayList SqlObjects = new ArrayList();

        public AlfaTAConditionArray PreConditions = new AlfaTAConditionArray();
        public AlfaTAConditionArray PostConditions = new AlfaTAConditionArray();
        public AlfaTAActionArray PreActions = new AlfaTAActionArray();
        public AlfaTAActionArray PostActions = new AlfaTAActionArray();

        public List<DataActionRulesExecutionInfo> DataActionRulesExecInfos { get; set; }

        /// <summary>
        /// When true, only the changed properties of the updated instances are written.
        /// </summary>
        public bool UpdateOnlyChangedProperties { get; set; }

        public AlfaTransaction()
        {
        }

        /// <summary>
        /// True when the transaction changes nothing in the database. Conditions alone do not
        /// count, since they only check.
        /// </summary>
        public bool IsEmpty()
        {
            return InstancesToInsert.Count == 0
                && InstancesToUpdate.Count == 0
                && InstancesToDelete.Count == 0
                && RelationsToInsert.Count == 0
                && RelationsToDelete.Count == 0
                && BindataToCreate.Count == 0
                && BindataToDelete.Count == 0
                && BindataToUpdate.Count == 0
                && SqlObjects.Count == 0
                && MandateUpdates.Count == 0
                && PreActions.Count == 0
                && PostActions.Count == 0;
        }

        public void InsertInstance(AlfaInstance anInst)
        {
            if (InstancesToInsert.Contains(anInst.Reference) == false)
                InstancesToInsert.Add(anInst);
        }

        public void UpdateInstance(AlfaInstance anInst)
        {
            if (InstancesToUpdate.Contains(anInst.Reference) == false)
                InstancesToUpdate.Add(anInst);
        }

        public void DeleteInstance(AlfaReference aRef)
        {
            InstancesToDelete.Adjoin(aRef);
        }

        public void InsertRelation(AlfaRelation aRel)
        {
            RelationsToInsert.Adjoin(aRel);
        }

        public void DeleteRelation(AlfaRelation aRel)
        {
            RelationsToDelete.Adjoin(aRel);
        }

        public void CreateBindata(string aBindataGuid)
        {
            BindataToCreate.Adjoin(aBindataGuid);
        }

        public void DeleteBindata(string aBindataGuid)
        {
            BindataToDelete.Adjoin(aBindataGuid);
        }

        public void UpdateBindata(Tuple<string, string> anUpdate)
        {
            if (BindataToUpdate.IndexOf(anUpdate) == -1)
                BindataToUpdate.Add(anUpdate);
        }

        public void AddSqlObject(DrabeDexObject aSqlObj)
        {
            SqlObjects.Add(aSqlObj);
        }

        public void AddMandateUpdate(AlfaReference aRef)
        {
            MandateUpdates.Adjoin(aRef);
        }

        public void AddLock(AlfaLock aLock)
        {
            Locks.Add(aLock);
        }

        /// <summary>
        /// Deletes the instance and collects in IntegrityDelete every instance reached from it
        /// through integrity properties (recursively); those are deleted with it. The root itself
        /// goes into InstancesToDelete, not into IntegrityDelete. Loaded instances are kept in
        /// InstanceCache.
        /// </summary>
        public void DeleteInstanceCascade(AlfaModelSource ms, AlfaReference aRef)
        {
            DeleteInstance(aRef);

            AlfaRefArray toScan = new AlfaRefArray();
            toScan.Add(aRef);
            for (int n = 0; n < toScan.Count; n++)
            {
                AlfaReference cur = toScan[n];
                AlfaInstance inst = InstanceCache.Find(cur);
                if (inst == null)
                {
                    inst = ms.GetActualInstance(cur);
                    if (inst == null)
                        continue;
                    InstanceCache.Add(inst);
                }

                foreach (AlfaProperty prop in inst.Class.GlobalProperties)
                {
                    if (prop.IsIntegrity == false || prop.IsReference() == false)
                        continue;

                    AlfaValue v = inst.GetValue(prop.Name);
                    if (v == null || v.Defined() == false)
                        continue;

                    AlfaRefArray refs = v.GetReferences();
                    for (int i = 0; i < refs.Count; i++)
                    {
                        AlfaReference r = refs[i];
                        if (r.IsEmpty || r.Equals(aRef) || IntegrityDelete.Contains(r))
                            continue;
                        IntegrityDelete.Add(r);
                        toScan.Add(r);
                    }
                }
            }
        }
    }
}
