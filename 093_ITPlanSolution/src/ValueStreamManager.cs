/*
 * Models a value stream as a doubly linked chain of steps joined by flows, both mirrored by
 * ValueStreamStep and ValueStreamFlow instances in the model. Loading reads a stream's steps and
 * stored flows, links them in memory and joins disconnected segments in load order. It then
 * returns the caller's rows or explorer nodes reordered along the chain. After a load, the editing
 * methods change the in-memory chain and write each changed flow back through UpdateFlowInstance,
 * so First, Last and the step map must stay consistent with the stored relations. Static helpers
 * sort business processes and create single unlinked steps.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace ITPlanSolution
{
    public class ValueStreamManager
    {
        /// <summary>
        /// Reads the LevelIDNum column for the given business processes and returns their
        /// references ordered by that value, not in the order of objRefs.
        /// </summary>
        public static AlfaRefArray GetSortedBusinessProcessObjects(IAlfaContext aCntx, AlfaRefArray objRefs)
        {
            AlfaSelectSql sql4 = new AlfaSelectSql("BusinessProcess", objRefs, "LevelIDNum");
            AlfaDataSet dataSet = aCntx.GetDataSet(sql4);
            dataSet.SortColumns.Clear();
            dataSet.SortColumns.Add("LevelIDNum");
            dataSet.Sort();
            return dataSet.GetRowsReferences();
        }
        /// <summary>
        /// Creates a ValueStreamStep owned by aVSTRef and returns its reference. When aSrcRef is
        /// given, the step takes its Name, ShortName and BusinessProcess link from that process;
        /// otherwise it stays blank. No flow is created, so the new step is not linked to any other
        /// step.
        /// </summary>
        public static AlfaReference AddSeparateStep(IAlfaContext aCntx, AlfaReference aVSTRef, AlfaReference aSrcRef=null)
        {
            AlfaReference newStepRef = AlfaReference.Empty;
            AlfaInstance? aProcessInst = null;
            if (aSrcRef != null)
            {
                aProcessInst = aCntx.GetInstance(aSrcRef);
            }
            AlfaInstance aStepInst = aCntx.CreateInstance("ValueStreamStep");
            newStepRef = aStepInst.Reference;
            FillStepProperties(aCntx, aStepInst, aProcessInst);
            if (aProcessInst != null)
            {
                aStepInst.PutValue("Name", aProcessInst.GetValue("Name"));
                aStepInst.PutValue("ShortName", aProcessInst.GetValue("ShortName"));
                aStepInst.PutValue("BusinessProcess", aProcessInst.Reference);
            }
            aCntx.AddRelation(newStepRef, "Owner", aVSTRef);
            return newStepRef;
        }

        /// <summary>
        /// Copies Name, ShortName and the BusinessProcess link from the process onto the step. A
        /// null process leaves the step unchanged.
        /// </summary>
        public static void FillStepProperties(IAlfaContext aCntx, AlfaInstance aStepInst, AlfaInstance aProcessInst)
        {
            if (aProcessInst != null)
            {
                aStepInst.PutValue("Name", aProcessInst.GetValue("Name"));
                aStepInst.PutValue("ShortName", aProcessInst.GetValue("ShortName"));
                aStepInst.PutValue("BusinessProcess", aProcessInst.Reference);
            }
        }
    }

    public class ValueStream
    {
        IAlfaContext Cntx;
        public AlfaReference Reference = AlfaReference.Empty;
        /// <summary>
        /// Head and tail of the chain, set by ConnectAllSegments and adjusted by the editing
        /// methods.
        /// </summary>
        public ValueStreamStep? First;
        public ValueStreamStep? Last;

        /// <summary>
        /// Maps each step reference to its node. InsertSteps and MoveStep return without change for
        /// references that are not in this map, so a stream must be loaded before it is edited.
        /// </summary>
        Dictionary<AlfaReference, ValueStreamStep> steps = new Dictionary<AlfaReference, ValueStreamStep>();
        public Dictionary<AlfaReference, ValueStreamStep> Steps { get { return steps; } }

        public ValueStream(IAlfaContext aCntx, AlfaReference aReference)
        {
            Cntx = aCntx;
            Reference = aReference;
        }

        private void ClearState()
        {
            steps.Clear();
            First = null;
            Last = null;
        }
        /// <summary>
        /// Rebuilds the chain from scratch. Without a dataset it loads this stream's steps sorted
        /// by Name, so Name order decides how disconnected segments are joined; otherwise the
        /// caller's rows are used in their given order. The same dataset object is returned, with
        /// its rows reordered along the chain.
        /// </summary>
        public AlfaDataSet CreateStepSequence(AlfaDataSet dsSteps = null) 
        {
            // Nodes from any earlier load are dropped so that a reload does not mix with the
            // previous chain.
            ClearState();
            if (dsSteps == null)
            {
                AlfaSql stepsSql = new AlfaSql("ValueStreamStep", "Name", "Name");
                stepsSql.Where = "Owner = " + this.Reference.ToSqlString();
                dsSteps = Cntx.GetDataSet(stepsSql);
            }
            for(int i=0;i<dsSteps.Count;i++)
            {
                ValueStreamStep aStepNode = new ValueStreamStep(dsSteps[i].Reference, dsSteps[i]);
                // Index records the load position; ConnectAllSegments uses it to order the segment
                // heads.
                aStepNode.Index = i;
                // A row that repeats a step reference makes Dictionary.Add throw.
                steps.Add(aStepNode.Reference, aStepNode);
            }

            AlfaSql flowsSql = new AlfaSql("ValueStreamFlow", "From,To", "");
            flowsSql.Where = "Owner = "+this.Reference.ToSqlString();
            AlfaDataSet dsFlows = Cntx.GetDataSet(flowsSql);
            for (int i = 0; i < dsFlows.Count; i++)
            {
                AlfaReference flowRef = dsFlows[i].Reference;
                AlfaReference fromRef = dsFlows.GetReference(i, "From");
                AlfaReference toRef = dsFlows.GetReference(i, "To");
                ValueStreamStep? fromNode = null;
                ValueStreamStep? toNode = null;
                if (!fromRef.IsEmpty && steps.ContainsKey(fromRef))
                {
                    fromNode = steps[fromRef];
                }
                if (!toRef.IsEmpty && steps.ContainsKey(toRef))
                {
                    toNode = steps[toRef];
                }
                // Flows whose From or To is empty, or points outside this stream's steps, are
                // ignored. SetFrom and SetTo overwrite the step's Output and Input, so when two
                // flows leave or enter the same step, the one read later keeps the link.
                if (fromNode != null && toNode != null)
                {
                    ValueStreamFlow aFlow = new ValueStreamFlow(flowRef);
                    aFlow.SetFrom(fromNode);
                    aFlow.SetTo(toNode);
                }
            }
            ConnectAllSegments();

            //-  Set steps in right order dsSteps
            dsSteps.Rows.Clear();
            ValueStreamStep? node = First;
            while (node != null)
            {
                if (node.SeqObj != null)
                    dsSteps.Rows.Add(node.SeqObj as AlfaDataSetRow);

                if (node.Output != null)
                    node = node.Output.To;
                else
                    node = null;
            }
            // The sort settings are cleared so that the returned rows carry the chain order rather
            // than a column sort.
            dsSteps.SortColumns.Clear();
            dsSteps.CurrentSortColumn = "";

            return dsSteps;
        }
        /// <summary>
        /// Collects every step with no incoming flow; each one heads a segment. The segments are
        /// joined in Index order: the tail of each segment gets a new flow to the next head. For
        /// example, steps A, B, C and D at indexes 0 to 3 with stored flows A-&gt;B and C-&gt;D
        /// give heads A and C, a new flow B-&gt;C, First A and Last D. The joining flows keep an
        /// empty Reference and are not written to the model here.
        /// </summary>
        private void ConnectAllSegments() 
        {
            List<ValueStreamStep> headSteps = new List<ValueStreamStep>();
            foreach (var node in steps.Values)
            {
                if (node.Input == null)                
                    headSteps.Add(node);
            }
            // With no head, First and Last stay null, and the caller gets back an empty row set or
            // node array.
            if (headSteps.Count == 0)
                return;
            if (headSteps.Count > 1)
            {
                headSteps.Sort((s1,s2) => s1.Index.CompareTo(s2.Index));
                for (int i=0;i< headSteps.Count-1;i++) 
                {
                    ValueStreamStep last = headSteps[i].GetLast();
                    ValueStreamStep first = headSteps[i+1];
                    ValueStreamFlow flow = new ValueStreamFlow();
                    flow.SetFrom(last);
                    flow.SetTo(first);
                }
            }
            First = headSteps[0];
            Last = First.GetLast();
        }
        /// <summary>
        /// Appends one new step after Last for each business process that can be loaded, in the
        /// order of bpRefs, and saves a flow from the previous tail to it. Processes that cannot be
        /// loaded are skipped. New nodes have no SeqObj and keep Index -1.
        /// </summary>
        public void AddSteps(AlfaRefArray bpRefs)
        {                        
            AlfaInstRefArray bpInstRefs = new AlfaInstRefArray(bpRefs);
            Cntx.ModelSource.GetInstances(bpInstRefs);
            for (int j = 0; j < bpInstRefs.Count; j++)
            {
                AlfaInstance? aProcessInst = bpInstRefs[j].Instance;
                if (aProcessInst != null)
                {
                    AlfaInstance aStepInst = Cntx.CreateInstance("ValueStreamStep");
                    AlfaReference stepRef = aStepInst.Reference;
                    ValueStreamStep aStepNode = new ValueStreamStep(stepRef, null);
                    steps.Add(stepRef, aStepNode);
                    ValueStreamManager.FillStepProperties(Cntx, aStepInst, aProcessInst);
                    Cntx.AddRelation(stepRef, "Owner", this.Reference);
                    // When the chain is empty, the first new step gets no incoming flow; First is
                    // not changed by this method.
                    if (Last != null) 
                    {
                        ValueStreamFlow flow = new ValueStreamFlow();
                        flow.SetFrom(Last);
                        flow.SetTo(aStepNode);
                        UpdateFlowInstance(flow);
                    }
                    Last = aStepNode;
                }
            }
        }
        /// <summary>
        /// Appends an existing step instance to the tail, makes this stream its owner and saves a
        /// flow from the old tail to it. The step's own properties are not touched.
        /// </summary>
        public void AddEmptyStep(AlfaReference aStepRef) 
        {
            ValueStreamStep aStepNode = new ValueStreamStep(aStepRef, null);
            steps.Add(aStepRef, aStepNode);
            Cntx.AddRelation(aStepRef, "Owner", this.Reference);
            if (Last != null)
            {
                ValueStreamFlow flow = new ValueStreamFlow();
                flow.SetFrom(Last);
                flow.SetTo(aStepNode);
                UpdateFlowInstance(flow);
            }
            Last = aStepNode;
        }
        /// <summary>
        /// Inserts one new step per process directly before the selected step, and the inserted
        /// steps keep the order of bpRefs. Processes are walked from last to first, and each is
        /// placed in front of the previous insertion. Inserting P1 and P2 before S in X-&gt;S first
        /// gives X-&gt;P2-&gt;S, then X-&gt;P1-&gt;P2-&gt;S.
        /// </summary>
        public void InsertSteps(AlfaRefArray bpRefs, AlfaReference aSelStepRef)
        {
            if (aSelStepRef.IsEmpty || !steps.ContainsKey(aSelStepRef))
                return;

            ValueStreamStep? nextNode = steps[aSelStepRef];

            AlfaInstRefArray bpInstRefs = new AlfaInstRefArray(bpRefs);
            Cntx.ModelSource.GetInstances(bpInstRefs);
            for (int j = bpInstRefs.Count - 1; j >= 0; j--)
            {
                AlfaInstance? aProcessInst = bpInstRefs[j].Instance;
                if (aProcessInst != null)
                {
                    AlfaInstance aStepInst = Cntx.CreateInstance("ValueStreamStep");
                    AlfaReference stepRef = aStepInst.Reference;
                    ValueStreamStep aStepNode = new ValueStreamStep(stepRef, null);
                    steps.Add(stepRef, aStepNode);
                    ValueStreamManager.FillStepProperties(Cntx, aStepInst, aProcessInst);
                    Cntx.AddRelation(stepRef, "Owner", this.Reference);

                    // The flow that entered nextNode is reused so that it enters the new step
                    // instead, and a new flow leads from the new step into nextNode. If nextNode
                    // had no incoming flow, the new step becomes First.
                    ValueStreamFlow? inFlowToAdd = nextNode.Input;
                    ValueStreamFlow outFlowToAdd = new ValueStreamFlow();
                    outFlowToAdd.SetFrom(aStepNode);
                    outFlowToAdd.SetTo(nextNode);
                    UpdateFlowInstance(outFlowToAdd);
                    if (inFlowToAdd == null)
                    {
                        this.First = aStepNode;
                    }
                    else 
                    {
                        inFlowToAdd.SetTo(aStepNode);
                        UpdateFlowInstance(inFlowToAdd);
                    }
                    nextNode = aStepNode;
                }
            }
        }
        /// <summary>
        /// Moves a step so that it sits directly before the selected step. The call returns without
        /// change when either reference is unknown, when both are the same, or when the step
        /// already precedes the selected one.
        /// </summary>
        public void MoveStep(AlfaReference aStepRef, AlfaReference aSelStepRef)
        {
            if (aSelStepRef.IsEmpty || !steps.ContainsKey(aSelStepRef))
                return;
            if (aStepRef.IsEmpty || !steps.ContainsKey(aStepRef))
                return;
            if (aStepRef.Equals(aSelStepRef))
                return;

            ValueStreamStep? stepNode = steps[aStepRef];
            ValueStreamStep? nextNode = steps[aSelStepRef];

            if (stepNode.Output != null && stepNode.Output.To == nextNode)
                return;

            // Detaching: the step's outgoing flow is kept for reuse at the new position. If the
            // step had a predecessor, the predecessor's flow is retargeted to the successor to
            // close the gap; if not, the successor becomes First.
            ValueStreamFlow? flowToMove = null;
            List<ValueStreamFlow> otherFlows = new List<ValueStreamFlow>();
            if (stepNode.Output != null)
            {
                flowToMove = stepNode.Output;
                ValueStreamStep toNode = stepNode.Output.To;
                if (stepNode.Input != null)
                {
                    otherFlows.Add(stepNode.Input);
                    stepNode.Input.SetTo(toNode);
                    stepNode.Input = null;
                }
                else 
                {
                    toNode.Input = null;
                    First = toNode;
                }
            }
            else if (stepNode.Input != null)
            {
                // A tail step has no outgoing flow, so its incoming flow is reused instead, and
                // its predecessor becomes Last.
                flowToMove = stepNode.Input;
                ValueStreamStep fromNode = flowToMove.From;
                fromNode.Output = null;
                Last = fromNode;
            }

            // Attaching: the selected step's incoming flow now enters the moved step; if there is
            // none, the moved step becomes First. Moving C before A in A->B->C reuses B->C as
            // C->A, sets First to C and Last to B, and gives C->A->B.
            if (nextNode.Input != null)
            {
                otherFlows.Add(nextNode.Input);
                nextNode.Input.SetTo(stepNode);
            }
            else
            {
                stepNode.Input = null;
                First = stepNode;
            }
            otherFlows.Add(flowToMove);            
            flowToMove.SetFrom(stepNode);
            flowToMove.SetTo(nextNode);

            // Only the flows whose ends changed are written back, and each write updates the
            // stored From and To relations.
            foreach (var flow in otherFlows) 
            {
                UpdateFlowInstance(flow);
            }
        }
        /// <summary>
        /// Unlinks the step and deletes its instance. When the step has neighbours on both sides,
        /// they are joined by retargeting the flow that entered the step. Deleting the tail makes
        /// its predecessor Last, and deleting the head makes its successor First. The instance is
        /// deleted even when the reference is not in Steps.
        /// </summary>
        public void DeleteStep(AlfaReference aStepRef) 
        {            
            if (steps.TryGetValue(aStepRef, out ValueStreamStep? stepNode))
            {
                ValueStreamStep? prevNode = null;
                ValueStreamStep? nextNode = null;
                if (stepNode.Output != null)
                {
                    nextNode = stepNode.Output.To;
                }
                if (stepNode.Input != null)
                {
                    prevNode = stepNode.Input.From;
                }
                if (prevNode != null && nextNode != null)
                {
                    // The reused flow's To column is set to NULL by a command that runs when the
                    // transaction ends. The flow is then pointed at the next step through
                    // UpdateFlowInstance.
                    AlfaObjectUpdateSql uSql = new AlfaObjectUpdateSql("ValueStreamFlow", stepNode.Input.Reference);
                    uSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
                    uSql.Update = " To = NULL";
                    Cntx.ModelSource.ExecuteCommandSql(uSql);
                    prevNode.Output.SetTo(nextNode);
                    UpdateFlowInstance(prevNode.Output);
                }
                else if (prevNode != null)
                {
                    prevNode.Output = null;
                    Last = prevNode;
                }
                else if (nextNode != null) 
                {
                    nextNode.Input = null;
                    First = nextNode;
                }
                steps.Remove(aStepRef);
            }
            Cntx.DeleteInstance(aStepRef);
        }
        /// <summary>
        /// Writes one in-memory flow to the model. A flow with an empty Reference gets a new
        /// ValueStreamFlow instance owned by this stream and keeps that reference. The From and To
        /// relations are replaced only where they differ from the in-memory ends, and any old
        /// target is removed first. Both ends must be set.
        /// </summary>
        public void UpdateFlowInstance(ValueStreamFlow aFlow) 
        {
            AlfaInstance? flowInst = null;
            if (aFlow.Reference.IsEmpty)
            {
                flowInst = Cntx.CreateInstance("ValueStreamFlow");
                aFlow.Reference = flowInst.Reference;
                Cntx.AddRelation(aFlow.Reference, "Owner", this.Reference);
            }
            else 
            {
                flowInst = Cntx.GetInstance(aFlow.Reference);
            }
            if(flowInst != null)
            {
                AlfaReference fromRef = Cntx.GetRefValue(flowInst, "From");
                if (!fromRef.Equals(aFlow.From.Reference))
                {
                    if (!fromRef.IsEmpty)
                        Cntx.RemoveRelation(aFlow.Reference, "From", fromRef);
                    Cntx.AddRelation(aFlow.Reference, "From", aFlow.From.Reference);
                }
                AlfaReference toRef = Cntx.GetRefValue(flowInst, "To");
                if (!toRef.Equals(aFlow.To.Reference))
                {
                    if (!toRef.IsEmpty)
                        Cntx.RemoveRelation(aFlow.Reference, "To", toRef);
                    Cntx.AddRelation(aFlow.Reference, "To", aFlow.To.Reference);
                }
            }
        }
        /// <summary>
        /// Builds the chain the same way as the dataset overload, but from explorer nodes supplied
        /// by the caller. Their order sets Index, the stored flows link them, and the array is
        /// refilled in chain order and returned.
        /// </summary>
        public AlfaExplNodeArray CreateStepSequence(AlfaExplNodeArray nodeSteps)
        {
            ClearState();
            for (int i = 0; i < nodeSteps.Count; i++)
            {
                ValueStreamStep aStepNode = new ValueStreamStep(nodeSteps[i].Reference, nodeSteps[i]);
                aStepNode.Index = i;
                steps.Add(aStepNode.Reference, aStepNode);
            }

            AlfaSql flowsSql = new AlfaSql("ValueStreamFlow", "From,To", "");
            flowsSql.Where = "Owner = " + this.Reference.ToSqlString();
            AlfaDataSet dsFlows = Cntx.GetDataSet(flowsSql);
            for (int i = 0; i < dsFlows.Count; i++)
            {
                AlfaReference flowRef = dsFlows[i].Reference;
                AlfaReference fromRef = dsFlows.GetReference(i, "From");
                AlfaReference toRef = dsFlows.GetReference(i, "To");
                ValueStreamStep? fromNode = null;
                ValueStreamStep? toNode = null;
                if (!fromRef.IsEmpty && steps.ContainsKey(fromRef))
                {
                    fromNode = steps[fromRef];
                }
                if (!toRef.IsEmpty && steps.ContainsKey(toRef))
                {
                    toNode = steps[toRef];
                }
                if (fromNode != null && toNode != null)
                {
                    ValueStreamFlow aFlow = new ValueStreamFlow(flowRef);
                    aFlow.SetFrom(fromNode);
                    aFlow.SetTo(toNode);
                }
            }
            ConnectAllSegments();

            //-  Set steps in right order dsSteps
            nodeSteps.Clear();
            ValueStreamStep? node = First;
            while (node != null)
            {
                if (node.SeqObj != null)
                    nodeSteps.Add(node.SeqObj as AlfaExplNode);

                if (node.Output != null)
                    node = node.Output.To;
                else
                    node = null;
            }
            return nodeSteps;
        }
    }

    /// <summary>
    /// One node of the in-memory chain. Output and Input hold the flows leaving and entering it.
    /// SeqObj holds the source row or explorer node and is null for steps added after loading.
    /// Index holds the load position, or -1 for steps added later.
    /// </summary>
    public class ValueStreamStep
    {
        public ValueStreamFlow? Output = null;
        public ValueStreamFlow? Input = null;
        public AlfaReference Reference = AlfaReference.Empty;
        public AlfaReference Next = AlfaReference.Empty;
        public AlfaReference Prev = AlfaReference.Empty;

        public object SeqObj = null;
        public int Index = -1;

        public ValueStreamStep(AlfaReference aReference, object aSeqObj)
        {
            Reference = aReference;
            SeqObj = aSeqObj;
        }
        /// <summary>
        /// Delegates to the flow so that both sides are linked. Passing null only clears this side
        /// and leaves the old flow's From in place.
        /// </summary>
        public void SetOutput(ValueStreamFlow? aFlow) 
        {
            if (aFlow != null)
                aFlow.SetFrom(this);
            else
                Output = null;
        }
        public void SetInput(ValueStreamFlow? aFlow)
        {
            if (aFlow != null)
                aFlow.SetTo(this);
            else
                Input = null;
        }

        /// <summary>
        /// Follows Output links to the end of this segment; a step with no outgoing flow returns
        /// itself.
        /// </summary>
        public ValueStreamStep GetLast() 
        {            
            ValueStreamStep node = this;
            while (node.Output != null)
                node = node.Output.To;
            return node;
        }
        public override string ToString()
        {
            return this.Reference.InstanceId.ToString();
        }
    }

    /// <summary>
    /// Edge between two steps; its Reference stays empty until UpdateFlowInstance stores it.
    /// </summary>
    public class ValueStreamFlow
    {       
        public AlfaReference Reference = AlfaReference.Empty;
        public ValueStreamStep? From;
        public ValueStreamStep? To;

        public ValueStreamFlow() 
        { 
            
        }
        public ValueStreamFlow(AlfaReference aReference)
        {
            Reference = aReference;
        }
        /// <summary>
        /// Also points the step's Output back at this flow. The previous From step keeps its old
        /// Output, so callers clear or replace it themselves.
        /// </summary>
        public void SetFrom(ValueStreamStep? aFrom)
        {
            if (aFrom != null)
                aFrom.Output = this;
            From = aFrom;
        }
        public void SetTo(ValueStreamStep? aTo) 
        {
            if (aTo != null)
                aTo.Input = this;
            To = aTo;
        }
        /// <summary>
        /// Formats as (flow id)from id-&gt;to id; both ends must be set.
        /// </summary>
        public override string ToString()
        {
            return "(" + this.Reference.InstanceId.ToString() + ")" + this.From.ToString() + "->" + this.To.ToString();
        }
    }
}
