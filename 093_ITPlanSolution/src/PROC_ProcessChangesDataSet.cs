/*
 * Maintains the business process hierarchy, recording each structural edit as an object change
 * through ObjectChangeManager. It uses changeClassName, objChangeDef and msgChangeNotAllowed from
 * ObjectChangesDataSet. New instances become root processes under a model or sub-processes under a
 * process. The selector is restricted to one model, and existing processes can be attached or
 * moved. AddExisting and ChangeParent validate loops, models and pending changes before writing,
 * and they wrap their writes in a transaction that ends successful only when every step passed.
 * ResetChangeParent reverses a recorded parent change and deletes its change record.
 */
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PROC_ProcessChangesDataSet : ObjectChangesDataSet
    {
        public PROC_ProcessChangesDataSet()
        {
        }

        /// <summary>
        /// The new instance's parent type decides the link: under a BusinessProcessModel it becomes
        /// a root process, otherwise it becomes a sub-process. Both cases then get a "new creation"
        /// change record with an empty old reference.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                int bpmClassId = Cntx.GetClassId("BusinessProcessModel");
                if(anObject.BaseReference.ClassId == bpmClassId)
                {
                    BusinessProcessManager.CreateRootProcess(Cntx, anObject.BaseReference, anInfo.Reference);
                }
                else
                {
                    BusinessProcessManager.AddSubProcess(Cntx, anObject.BaseReference, anInfo.Reference);
                }
                ObjectChangeManager.CreateObjectChange(Cntx, changeClassName,
                    anInfo.Reference, AlfaReference.Empty, objChangeDef.TypeNew, objChangeDef.SubTypeNewCreation);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// The :MODEL selector parameter is written as a quoted reference. For a BusinessProcess,
        /// its Model relation is used; any other class is passed through as the model itself.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string cName = Cntx.GetClassName(anInfo.Reference);
                AlfaReference modelRef = anInfo.Reference;
                if(cName.Equals("BusinessProcess"))
                {
                    modelRef = Cntx.GetRefValue(anInfo.Reference, "Model");
                }
                anInfo.SelectorInfo.SqlParams[":MODEL"] = "'" + modelRef + "'";
            }
            catch(Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Any throw, whether before or inside the transaction, aborts the attach. Inside the
        /// transaction, the finally block ends it with success still false.
        /// </summary>
        protected override void AddExisting(AlfaReference aBaseRef, AlfaReference aRefToAdd)
        {
            // If aRefToAdd is already reachable from the base through ConsistsOf, linking it again
            // would form a loop, so it is rejected before the transaction starts.
            ArrayList toAddChildren = Cntx.GetAllObjectsRecursive(aBaseRef, "ConsistsOf");
            if(toAddChildren.Contains(aRefToAdd))
            {
                throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy."));
            }

            Cntx.StartTransaction();
            bool success = false;
            try
            {
                int bpmClassId = Cntx.GetClassId("BusinessProcessModel");
                AlfaReference modelRef = AlfaReference.Empty;

                // The base's model is the base itself when the base is a model, otherwise its
                // Model relation. It must equal the added process's model.
                if(aBaseRef.ClassId == bpmClassId)
                {
                    modelRef = aBaseRef;
                }
                else
                {
                    modelRef = Cntx.GetRefValue(aBaseRef, "Model");
                }
                AlfaReference nModelRef = Cntx.GetRefValue(aRefToAdd, "Model");

                if(!modelRef.Equals(nModelRef))
                {
                    throw new AlfaSolutionException(SolTr.Translate("You cannot attach a business process that is assigned to another business process model."));
                }

                // Ancestors are collected via BelongsTo. Attaching one of them below the base
                // would close a cycle.
                ArrayList parents = Cntx.GetAllObjectsRecursive(aBaseRef, "BelongsTo");

                if(parents.Contains(aRefToAdd))
                {
                    throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the business process model hierarchy. Please select a subordinate business process."));
                }

                // The old parent is stored in the change record for a later reset. It is the
                // BelongsTo parent, or the Model when the process sits directly under its model.
                AlfaReference oldChange = Cntx.GetRefValue(aRefToAdd, "BelongsTo");
                if(oldChange.IsEmpty)
                {
                    oldChange = Cntx.GetRefValue(aRefToAdd, "Model");
                }


                // A process that already has an active change cannot receive a second one.
                AlfaReference srcLastChangeRef = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, aRefToAdd);
                if(!srcLastChangeRef.IsEmpty)
                {
                    throw new AlfaSolutionException(msgChangeNotAllowed);
                }

                ObjectChangeManager.CreateObjectChange(Cntx, changeClassName,
                    aRefToAdd, oldChange, AlfaReference.Empty, objChangeDef.TypeChanging, objChangeDef.SubTypeParentChanged);
                // When the base is a model, only the change record is written here and no
                // sub-process link is added.
                if(aBaseRef.ClassId != bpmClassId)
                {
                    BusinessProcessManager.AddSubProcess(Cntx, aBaseRef, aRefToAdd);
                }
                success = true;
            }
            finally
            {
                Cntx.EndTransaction(success);
            }
        }

        /// <summary>
        /// When the affected reference is empty or is a model, only the parent's sub-process link
        /// is removed. Otherwise the source is detached from its current parent (the Model relation
        /// if that parent is a model, ConsistsOf otherwise) and re-linked by BelongsTo to the
        /// affected reference. The change record is deleted in both branches.
        /// </summary>
        protected override void ResetChangeParent(AlfaReference aSrcRef, AlfaReference aParentRef,
            AlfaReference anAffectedRef, AlfaReference aChangeRef)
        {
            int bpmClassId = Cntx.GetClassId("BusinessProcessModel");
            if(anAffectedRef.IsEmpty || anAffectedRef.ClassId == bpmClassId)
            {
                BusinessProcessManager.RemoveSubProcess(Cntx, aParentRef, aSrcRef);
            }
            else
            {
                if(aParentRef.ClassId == bpmClassId)
                {
                    Cntx.RemoveRelation(aSrcRef, "Model", aParentRef);
                }
                else
                {
                    Cntx.RemoveRelation(aParentRef, "ConsistsOf", aSrcRef);
                }
                Cntx.AddRelation(aSrcRef, "BelongsTo", anAffectedRef);
            }
            Cntx.DeleteInstance(aChangeRef);
        }

        /// <summary>
        /// Moves every selected process under anInfo.Reference, writing one change record per
        /// process.
        /// </summary>
        protected override void ChangeParent(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            AlfaRefArray selRefs = anObject.GetSelection();
            if(selRefs.Count == 0)
            {
                return;
            }

            Cntx.StartTransaction();
            bool success = false;
            try
            {
                AlfaReference refToAssign = anInfo.Reference;
                AlfaReference oldParentRef;

                // This return still runs the finally block, which ends the transaction with
                // success false.
                if(refToAssign.IsEmpty)
                {
                    return;
                }

                // All selections are validated before any write, so a single failing entry stops
                // the whole move.
                for(int i = 0; i < selRefs.Count; i++)
                {
                    // If the target lies among the selected process's ConsistsOf descendants,
                    // moving the process under it would form a loop.
                    ArrayList parents = Cntx.GetAllObjectsRecursive(selRefs[i], "ConsistsOf");

                    if(parents.Contains(refToAssign))
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the business process model hierarchy. Please select a subordinate business process."));
                    }

                    AlfaReference srcLastChangeRef = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, selRefs[i]);
                    if(!srcLastChangeRef.IsEmpty)
                    {
                        throw new AlfaSolutionException(msgChangeNotAllowed);
                    }
                }
                AlfaReference refToAssignChange = ObjectChangeManager.GetLastActiveChange(Cntx, changeClassName, refToAssign);
                if(!refToAssignChange.IsEmpty)
                {
                    throw new AlfaSolutionException(msgChangeNotAllowed);
                }

                // The old parent is read only from the first selected process and reused in the
                // change record of every selected process.
                oldParentRef = Cntx.GetRefValue(selRefs[0], "BelongsTo");

                for(int i = 0; i < selRefs.Count; i++)
                {
                    ObjectChangeManager.CreateObjectChange(Cntx, changeClassName,
                        selRefs[i], oldParentRef, AlfaReference.Empty, objChangeDef.TypeChanging, objChangeDef.SubTypeParentChanged);
                    BusinessProcessManager.AddSubProcess(Cntx, refToAssign, selRefs[i]);
                }
                success = true;
            }
            catch(Exception e)
            {
                // The exception is reported through the error state rather than rethrown. success
                // stays false, so the transaction ends unsuccessful.
                anObject.ErrorState.Set(e, AppError.Error);
            }
            finally
            {
                Cntx.EndTransaction(success);
            }
        }
    }
}
