/*
 * Lets a user reorder the steps of a value stream and, when the view is accepted, relinks its
 * flows so that each step leads to the next one in the new order. OnEnterView builds the step
 * sequence and keeps it in dsOrg, and OnGetPresentationData gives the view a copy of it.
 * OnButtonClick moves the selected steps up or down within dsOrg. OnExitView reads the order from
 * the view's dsSeq control and updates the flows through the same ValueStream. OnEnterView must
 * succeed first, because the later handlers use valueStream and dsOrg.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class VST_Seq_EditorHandler : AlfaExecutable
    {
        private ValueStream valueStream = null;
        /// <summary>
        /// The working order of the steps: the buttons reorder this set, and the view only ever
        /// receives copies of it.
        /// </summary>
        private AlfaDataSet dsOrg;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference valSeqRef = aView.BaseReference;
                valueStream = new ValueStream(Cntx, valSeqRef);
                AlfaDataSet ds = valueStream.CreateStepSequence();
                this.dsOrg = ds;

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // A fresh set is filled by copying, so the view's set and dsOrg stay separate;
                // when dsOrg is null, the view gets an empty set.
                anObject.DataSet = Cntx.CreateDataSet();
                if (this.dsOrg != null)
                {
                    anObject.DataSet.CopyFrom(this.dsOrg);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet dsSeq = null;
                AlfaDataSet dsValSeq = null;
                dsSeq = aView.GetControlDataSet("dsSeq");
                dsValSeq = this.dsOrg;
                if (AlfaDataSet.IsNullOrEmpty(dsValSeq))
                {
                    return;
                }
                // The selection is read from the control's set, but its indexes are applied to
                // dsOrg, so both sets must list the steps in the same order.
                AlfaIntArray stepsIndexes = dsSeq.SelectedIndexes;
                if (stepsIndexes.Count == 0)
                {
                    return;
                }
                dsValSeq.ClearSelect();
                dsSeq.ClearSelect();
                int minIndex = 0;
                int maxIndex = dsValSeq.Count;
                AlfaRefArray stepRefs = new AlfaRefArray();
                // The selected rows are recorded by reference before anything moves, because each
                // move shifts the indexes of the other rows.
                for (int i = 0; i < stepsIndexes.Count; i++)
                {
                    stepRefs.Add(dsValSeq[stepsIndexes[i]].Reference);
                }

                if (aCtrl.Name == "btnUp")
                {
                    // Moving up goes from the first selected step to the last. Example with 4 rows
                    // and row 0 selected: the row is removed and reinserted at maxIndex - 1 = 3,
                    // so it wraps to the end.
                    for (int i = 0; i < stepRefs.Count; i++)
                    {
                        int index = dsValSeq.Rows.IndexOf(stepRefs[i]);
                        AlfaDataSetRow row = (AlfaDataSetRow)dsValSeq[index];
                        dsValSeq.Rows.RemoveAt(index);
                        int newIndex = index - 1;
                        if (newIndex >= minIndex)
                        {
                            dsValSeq.Rows.Insert(newIndex, row);
                        }
                        else
                        {
                            dsValSeq.Rows.Insert(maxIndex - 1, row);
                        }
                    }
                }
                else
                {
                    // Moving down goes from the last selected step to the first. Example with 4
                    // rows and row 3 selected: newIndex 4 is not below maxIndex 4, so the row is
                    // inserted at 0.
                    for (int i = stepRefs.Count - 1; i >= 0; i--)
                    {
                        int index = dsValSeq.Rows.IndexOf(stepRefs[i]);
                        AlfaDataSetRow row = (AlfaDataSetRow)dsValSeq[index];
                        dsValSeq.Rows.RemoveAt(index);
                        int newIndex = index + 1;
                        if (newIndex < maxIndex)
                        {
                            dsValSeq.Rows.Insert(newIndex, row);
                        }
                        else
                        {
                            dsValSeq.Rows.Insert(minIndex, row);
                        }
                    }
                }
                // Reselects the moved steps at their new positions.
                dsValSeq.Select(stepRefs);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if(!bRes)
            {//if user discards changes, we don't need to save the view
                return;
            }
            try
            {
                AlfaDataSet dsValSeq = aView.GetControlDataSet("dsSeq");
                if (AlfaDataSet.IsNullOrEmpty(dsValSeq))
                {
                    return;
                }
                // A single step has no successor, so there is no flow to relink.
                if (dsValSeq.Count == 1)
                {
                    return;
                }
                // The new last step has no successor, so its output flow is set aside here and
                // reused by the first step that has no output of its own.
                AlfaReference lastStepRef = dsValSeq[dsValSeq.Count - 1].Reference;

                ValueStreamStep lastStep;
                ValueStreamFlow lastStepOutput = null;
                if (valueStream.Steps.TryGetValue(lastStepRef, out lastStep))
                {
                    if(lastStep.Output != null && !lastStep.Output.Reference.IsEmpty)
                    {
                        lastStepOutput = lastStep.Output;
                    }                    
                }
                List<ValueStreamFlow> flowsTBU = new List<ValueStreamFlow>();
                // Each adjacent pair i, i+1 gets one flow from step i to step i+1, and pairs with
                // a step unknown to valueStream are skipped. Example with steps A, B, C: the flows
                // become A to B and B to C.
                for (int i = 0; i < dsValSeq.Count - 1; i++)
                {
                    ValueStreamFlow flow = null;
                    ValueStreamStep toStep;
                    if (valueStream.Steps.TryGetValue(dsValSeq[i].Reference, out lastStep) && valueStream.Steps.TryGetValue(dsValSeq[i + 1].Reference, out toStep))
                    {
                        if(lastStep.Output == null)
                        {
                            if(lastStepOutput != null)
                            {
                                flow = lastStepOutput;
                                lastStepOutput = null; //this is to make sure to assign a different flow instance to any further "lastStep.Output == null" statement
                            } else
                            {
                                flow = new ValueStreamFlow();
                            }
                        }
                        else
                        {
                            // A step's existing output flow is pointed at the new target rather
                            // than replaced.
                            flow = lastStep.Output;
                        }
                        flow.SetFrom(lastStep);
                        flow.SetTo(toStep);
                        flowsTBU.Add(flow);
                    }
                }
                // The instances are updated only after every pair has been resolved.
                foreach(ValueStreamFlow flow in flowsTBU)
                {
                    valueStream.UpdateFlowInstance(flow);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
    }
}
