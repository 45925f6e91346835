/*
 * Handles a data-action list view: it copies an action with a name suffix, switches IsActive on
 * one or several chosen instances inside one in-memory transaction, and, on a "MoveExisting" add,
 * detaches the moved reference from the relation parents it had before. OnDuplicateInstance hands
 * field copying to CopyDataAction before the base duplicate logic runs. OnAddInstance reads the
 * old parents before the base add, so UpdateRelations can remove them afterwards. In the copy, add
 * and activation paths, failures go to the view's ErrorState instead of being rethrown.
 */
using System;
using System.Collections;

using PrideRen;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// Marked as a PresentationObjectHandler, and each overriding handler below carries an
    /// AlfaMethod attribute naming the event it serves.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DAG_DataActionsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Only the "CreateAsCopy" action is handled; for any other action name nothing runs here,
        /// not even the base handler.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                if (anInfo.Name == "CreateAsCopy")
                {
                    AlfaInstance fromInst = Cntx.GetInstance(aSrcRef);
                    // A missing source becomes a translated exception, which the catch below turns
                    // into an error state on the view.
                    if (fromInst == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                    }

                    // The copy is made before the base call, so the base handler receives anInfo
                    // with the new instance's fields already set.
                    CopyDataAction(fromInst, anInfo.Instance);
                    base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                }
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Activate and Deactivate set IsActive on the chosen instances; any other action name
            // goes to the base handler unchanged.
            switch (anInfo.Name)
            {
                case "Deactivate":
                    {
                        AlfaRefArray refParArray = null;
                        // With a multi-select button the whole current selection is processed;
                        // otherwise the single reference the action came from is wrapped in a
                        // one-element array, so one loop serves both cases.
                        if (anInfo.Button.MultiSelect)
                            refParArray = anObject.GetSelection();
                        else
                        {
                            refParArray = new AlfaRefArray();
                            refParArray.Add(anInfo.Reference);
                        }

                        // All updates share one in-memory transaction. DoWellExecutedAll becomes
                        // true only after the last update, and the finally block passes it to
                        // EndInMemoryTransaction, so a failure on, say, the third of five
                        // instances ends the transaction with false.
                        Cntx.ModelSource.StartInMemoryTransaction();
                        bool DoWellExecutedAll = false;
                        try
                        {
                            // An exception from GetInstanceForUpdate or PutValue skips the
                            // remaining references and leaves DoWellExecutedAll false.
                            for (int i = 0; i < refParArray.Count; i++)
                                Cntx.ModelSource.GetInstanceForUpdate(refParArray[i]).PutValue("IsActive", false);
                            DoWellExecutedAll = true;
                        }
                        catch (Exception anException)
                        {
                            anObject.ErrorState.Set(anException, AppError.Error);
                        }
                        finally
                        {
                            Cntx.ModelSource.EndInMemoryTransaction(DoWellExecutedAll);
                        }

                        // The confirmation message and refresh are set only when every instance
                        // was updated; after a failure the error set in the catch is the only
                        // result.
                        if (DoWellExecutedAll)
                        {
                            anInfo.Message = SolTr.Translate(AlfaInfo.InstancesDeactivated.GetDescription());
                            anInfo.NextOperation = ButtonOperation.Refresh;
                            return;
                        }

                        break;
                    }

                // Same steps as Deactivate, with IsActive set to true and the activation message.
                case "Activate":
                    {
                        AlfaRefArray refArray = null;
                        if (anInfo.Button.MultiSelect)
                            refArray = anObject.GetSelection();
                        else
                        {
                            refArray = new AlfaRefArray();
                            refArray.Add(anInfo.Reference);
                        }
                        Cntx.ModelSource.StartInMemoryTransaction();
                        bool DoWellExecutedAll = false;
                        try
                        {
                            for (int i = 0; i < refArray.Count; i++)
                                Cntx.ModelSource.GetInstanceForUpdate(refArray[i]).PutValue("IsActive", true);
                            DoWellExecutedAll = true;
                        }
                        catch (Exception anException)
                        {
                            anObject.ErrorState.Set(anException, AppError.Error);
                        }
                        finally
                        {
                            Cntx.ModelSource.EndInMemoryTransaction(DoWellExecutedAll);
                        }

                        if (DoWellExecutedAll)
                        {
                            anInfo.Message = SolTr.Translate(AlfaInfo.InstancesActivitated.GetDescription());
                            anInfo.NextOperation = ButtonOperation.Refresh;
                            return;
                        }

                        break;
                    }

                default:
                    base.OnExecuteAction(anObject, anInfo);
                    break;
            }
        }

        /// <summary>
        /// The attribute names OnAddInstance, matching the method it overrides.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // For "MoveExisting" the reference's current vx.BackRelation parents are captured
            // before the base add runs, so UpdateRelations receives the parents as they were
            // before the move. Any other add is left entirely to the base handler.
            try
            {
                try
                {
                    if (anInfo.Name == "MoveExisting")
                    {
                        var beginRelationParents = Cntx.GetRefArrayValue(anInfo.Reference, vx.BackRelation);
                        base.OnAddInstance(anObject, anInfo);
                        UpdateRelations(anInfo.Reference, beginRelationParents);
                    }
                    else
                    {
                        base.OnAddInstance(anObject, anInfo);
                    }
                }
                catch (Exception anException)
                {
                    anObject.ErrorState.Set(anException, AppError.Error);
                }
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, 
                    AppError.Error);
            }
        }

        /// <summary>
        /// Removes aRuleRef's back relations to the given parents and, when vx.Relation is
        /// non-empty, the relation from each parent to aRuleRef. An empty array returns at once;
        /// null passes the guard, and the loop's parents?.Count comparison is false for null, so
        /// then no per-parent relation is removed.
        /// </summary>
        private void UpdateRelations(AlfaReference aRuleRef, AlfaRefArray parents)
        {
            if (parents != null && parents.Count == 0)
                return;
            var model = Cntx.ModelSource;

            // A transaction is started only when none is active, and beganTransaction ensures only
            // a transaction started here is ended here; inside a caller's transaction the work
            // runs without starting or ending one.
            var beganTransaction = model.GetActiveTransaction() == null;
            if (beganTransaction)
                model.StartInMemoryTransaction(true);
            bool success = false;
            try
            {
                // An empty reference, or one for which GetInstanceForUpdate returns null, skips
                // the removal, yet success is still set, so the transaction ends as successful.
                if (!aRuleRef.IsEmpty && Cntx.GetInstanceForUpdate(aRuleRef) != null)
                {
                    Cntx.RemoveRelations(aRuleRef, vx.BackRelation, parents);
                    for (int i = 0; i < parents?.Count; i++)
                    {
                        if (vx.Relation != "")
                            Cntx.RemoveRelation(parents[i], vx.Relation, aRuleRef);
                    }
                }
                
                success = true;
            }
            finally
            {
                // If a removal threw, success is still false here; the exception then propagates
                // to OnAddInstance's catch.
                if(beganTransaction)
                    Cntx.EndTransaction(success);
            }
        }

        // ---------------- PUBLIC methods  -----------------
        public void CopyDataAction(AlfaInstance fromInst, AlfaInstance toInst)
        {
            var instBeetweenDict = new Hashtable();
            instBeetweenDict.Add(fromInst.Reference, toInst.Reference);

            AlfaModelSource DataModel = Cntx.ModelSource;

            // The listed scalar and query properties are copied in one call and the
            // DataActionGroups relation in a second; Name is in neither list and is written
            // separately below.
            DataModel.CopyInstance(fromInst, toInst, "Description,ActionType,QueryDefinition,QualifyingQuery,IsAsynchronous,EventTemplate");
            DataModel.CopyInstance(fromInst, toInst, "DataActionGroups");

            // A defined source name gets the suffix appended, e.g. "LoadOrders" becomes
            // "LoadOrders_Copy"; a null or undefined name leaves the copy's Name untouched.
            var nameStrValue = fromInst.GetStrValue("Name");
            if ((nameStrValue != null) && nameStrValue.Defined()) {
                DataModel.PutValue(toInst, "Name", nameStrValue.Datum + "_Copy");
            }
        }
    } // class DAG_DataActionsDataSet
} // namespace ITPlanSolution
