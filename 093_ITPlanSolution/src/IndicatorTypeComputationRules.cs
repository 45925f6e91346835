/*
 * Shows an object's computation rules as a two-level tree, with each rule followed by the
 * indicator types it uses, and maintains those links. OnGetData reads the base object's
 * ComputationRules, then adds a parent row for each rule and child rows for its IndicatorTypes.
 * OnCreateInstance and OnDuplicateInstance attach new rules to the base object, while
 * OnAddInstance and OnDetachInstance add or remove a rule-to-type link. OnAddInstance,
 * OnDetachInstance and OnDeleteInstance finish with EvaluationManager.Reset; the create and
 * duplicate handlers do not call it. Exceptions are recorded in the object's ErrorState.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class IndicatorTypeComputationRules : AlfaExecutable
    {
        public IndicatorTypeComputationRules()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // The data set was set to null first, so an object without rules, or a failure
                // below, leaves the view without data.
                AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "ComputationRules");
                if (refs.Count == 0)
                    return;
                // Rules are sorted by Name, which fixes the order of the parent rows.
                AlfaDataSet set = Cntx.GetDataSet(refs, "Name", "Name");

                AlfaDataSet res = Cntx.CreateDataSet("", "");
                res.AddColumn("RuleName", AlfaValueType.String, true);
                res.AddColumn("IndicatorType", AlfaValueType.String, true);

                // catInfo is the category style given to rule rows; rows of other classes keep the
                // default style.
                AlfaDataSetRowInfo catInfo = DSStyle.GetCategoryInfo(res);

                int ruleClassId = Cntx.GetClassId("IndicatorTypeComputationRule");
                for (int i = 0; i < set.Count; i++)
                {
                    // The parent row carries the rule's reference; its RuleName is set through
                    // res.SetValue on the last row, which is this one.
                    AlfaDataSetRow row = res.AddEmptyRow(set[i].Reference);
                    if (set[i].Reference.ClassId == ruleClassId)
                        row.RowInfo = catInfo;
                    res.SetValue(res.Count - 1, "RuleName", set.GetString(i, "Name"));
                    AlfaRefArray indicatorTypeRefs = Cntx.GetRefArrayValue(set[i].Reference, "IndicatorTypes");
                    AlfaDataSet indicatorTypes = Cntx.GetDataSet(indicatorTypeRefs, "Name", "Name");
                    // Inserting RuleName at position 0 moves the type's Name into the second
                    // column, matching res's RuleName, IndicatorType order; no RuleName value is
                    // set on child rows. Example: rule R1 with types A and B gives a row R1
                    // followed by two child rows showing A and B.
                    indicatorTypes.InsertColumn(0, "RuleName", AlfaValueType.String, false);
                    for (int j = 0; j < indicatorTypes.Count; j++)
                    {
                        row.AddRow(indicatorTypes[j]);
                    }
                }
                // Marks res as a tree, matching the child rows added through AddRow.
                res.IsTree = true;

                res.Info = new AlfaDataSetInfo();
                res.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "IndicatorTypeComputationRule"), res.GetColIndex("RuleName"));
                res.Info.CreateColInfo(CommonUtil.GetClassTrCaption(Cntx, "IndicatorType"), res.GetColIndex("IndicatorType"));
                ((PageableDataSetBasedPO)anObject).DataSet = res;
            }

            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public virtual void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the first selected rule is used; with nothing selected the handler returns
                // without changes.
                AlfaRefArray refs = anObject.GetSelection();
                if (refs.Count == 0)
                    return;
                // If CheckForLoop returns true for the rule and the chosen type, the exception
                // thrown here is caught below and recorded in ErrorState, and no relation is
                // added.
                if (EvaluationManager.CheckForLoop(Cntx, refs[0], anInfo.Reference))
                {
                    throw new AlfaSolutionException(SolTr.Translate("A loop was detected when adding the indicator type. " +
                        "Indicators with such loops cannot be computed. Please select another indicator."));
                }
                else
                {
                    Cntx.AddRelation(refs[0], "IndicatorTypes", anInfo.Reference);
                    EvaluationManager.Reset(Cntx);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public virtual void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Each selected row is treated as an indicator type. It is unlinked from the
                // nearest rule row above it in the flat table, which is its parent.
                AlfaIntArray indexes = ((PageableDataSetBasedPO)anObject).DataSet.SelectedIndexes;
                if (indexes.Count == 0)
                    return;

                for (int i = 0; i < indexes.Count; i++)
                {
                    int index = indexes[i];
                    AlfaReference indReference = ((PageableDataSetBasedPO)anObject).DataSet[index].Reference;
                    int ruleClassId = Cntx.GetClassId("IndicatorTypeComputationRule");
                    // Walking upward stops at the first rule row; if no rule row lies above the
                    // selected index, nothing is removed for that row.
                    for (int j = index - 1; j >= 0; j--)
                    {
                        AlfaReference curRef = ((PageableDataSetBasedPO)anObject).DataSet[j].Reference;
                        if (curRef.ClassId == ruleClassId)
                        {
                            Cntx.RemoveRelation(curRef, "IndicatorTypes", indReference);
                            break;
                        }
                    }
                }
                // Reset runs once, after all selected rows are processed.
                EvaluationManager.Reset(Cntx);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.AddRelation(anObject.BaseReference, "ComputationRules", anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public virtual void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // The new instance receives the listed properties of the source, including
                // IndicatorTypes, so the copy starts with the same type links. It is then attached
                // to the base object like a newly created rule.
                Cntx.CopyInstance(aSrcRef, anInfo.Reference, "Name,IndicatorTypes,BaseClass,BaseProperty,Description,BaseIndicatorType,Scaling,Queries,"
                    + "ObjectComputationMethod,IndicatorTypeComputationMethod,Assembly,AssemblyClass,AssemblyMethod");

                Cntx.AddRelation(anObject.BaseReference, "ComputationRules", anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deleting a rule only resets the evaluation state here; no relations are changed
                // in this handler.
                EvaluationManager.Reset(Cntx);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
