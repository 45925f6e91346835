/*
 * Handles value-stream diagram events for the host framework: node creation, node duplication and
 * link creation are passed to DiagramHandlerHelper together with the diagram's base reference and
 * its own reference. Each event handler catches any exception and records it on the diagram's
 * error state instead of throwing. OnRescan calls Init first, and OnPostRescan then checks the
 * nodes and links only while ifdContext is non-null. Default objects come from
 * VST_EngineActionExecutor, which takes the diagram's ValueStreamStep rows in sequence order and
 * then adds rows from the remaining default queries.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    #region Class ValueStreamDiagramHandler

    [AlfaClass("DiagramHandler")]
    public class ValueStreamDiagramHandler : DiagramHandler
    {
        public ValueStreamDiagramHandler() : base()
        {
        }

        #region Diagram Initialisation
        public override void InitializeHandler(AlfaEmptySemanticEngine anEngine)
        {
            // Turns on default-object generation for this diagram's engine.
            anEngine.GenerateDefObjectsEnabled = true;
        }
        #endregion

        #region Checks
        [AlfaMethod("DiagramHandler", "OnRescan")]
        public void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                // Any exception from Init ends up on the diagram's error state, not with the
                // caller.
                this.Init(aDiagram);
            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnPostRescan")]
        public void OnPostRescan(IAlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                AlfaDiagramObjectArray nodes = aManager.GetSemanticNodes();
                AlfaDiagramLinkArray links = aManager.GetConnections();
                // If ifdContext is null, the rescan finishes without checking any nodes or links.
                if (ifdContext != null)
                {
                    this.CheckNodes(nodes);
                    this.CheckLinks(links);
                }

            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region Create
        #region Nodes
        [AlfaMethod("DiagramHandler", "OnCreateNode")]
        public void OnCreateStepNode(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
        {
            try
            {
                AlfaReference baseRef = this.GetBaseRef(aDiagram);
                // The new node is tied to the diagram's base reference and to the diagram's own
                // reference.
                DiagramHandlerHelper.OnCreateEmptyValueStreamStep(this.Cntx, aNode, baseRef, aDiagram.Reference);

            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region Duplicate
        [AlfaMethod("DiagramHandler", "OnDuplicateNode")]
        public void OnDuplicateProcessNode(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaReference aSrcRef, AlfaReference aNewRef)
        {
            try
            {
                AlfaReference baseRef = this.GetBaseRef(aDiagram);
                // The duplicate is built from the source object aSrcRef; a node that is not an
                // AlfaDiagramNode is passed on as null by the as cast.
                DiagramHandlerHelper.OnDuplicateValueStreamStepFromBusinessProcess(this.Cntx, aNode as AlfaDiagramNode, aSrcRef, baseRef, aDiagram.Reference);
            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion

        #region Links

        [AlfaMethod("DiagramHandler", "OnCreateLink")]
        public void OnCreateValueStreamFlow(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
        {
            try
            {
                AlfaReference baseRef = this.GetBaseRef(aDiagram);
                DiagramHandlerHelper.OnCreateValueStreamFlow(this.Cntx, aLink as AlfaDiagramLink, baseRef, aDiagram.Reference);
            }
            catch (Exception ex)
            {
                aDiagram.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
        #endregion

        #region Generate objects
        [AlfaMethod("DiagramHandler", "OnGetEngineActionExecutor")]
        public DiagramEngineActionExecutor OnGetEngineActionExecutor(DiagramBaseEngine anEngine, DiagramEngineActionType aType)
        {
            // A new executor is created on each call, whatever the action type.
            return new VST_EngineActionExecutor(anEngine);
        }
        #endregion

        #region Custom Checks
        /// <summary>
        /// Follows the first output of each node, starting at the link's target, and returns false
        /// if the walk comes back to the link's source. For example, with A→B and B→C, a new link
        /// C→A visits A, then B, then C, which equals the source, so it returns false. It returns
        /// true once it reaches a node with no outputs.
        /// </summary>
        public static bool CheckStepLoop(AlfaDiagramLink aLink)
        {
            AlfaDiagramNode src = aLink.From;
            for (AlfaDiagramNode curNd = aLink.To; curNd != null; curNd = curNd.Outputs[0].To)
            {
                if (curNd == src)
                    return false;
                if (curNd.Outputs.Count == 0)
                    break;
            }
            return true;
        }
        #endregion
    }
    #endregion


    #region Diagram Engine ActionExecutor
    public class VST_EngineActionExecutor : DiagramEngineActionExecutor
    {
        #region Constructors
        public VST_EngineActionExecutor(DiagramBaseEngine anEngine)
              : base(anEngine)
        {

        }
        #endregion

        #region Default Diagram Objects
        public override AlfaDiagramObjectArray GenerateDefaultObjects()
        {
            // The diagram's base reference acts as the owner filter for the step query.
            AlfaReference fixedFilter = ((AlfaEmptySemanticEngine)this.engine).Diagram.BaseReference;
            List<AlfaDataSetRow> genObjects = new List<AlfaDataSetRow>();
            AlfaDataSet Steps = null;
            AlfaSql sql = new AlfaSql("ValueStreamStep", "", "");
            sql.Where = "Owner = " + fixedFilter.ToSqlString();
            Steps = base.Cntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(Steps))
            {
                ValueStream vs = new ValueStream(this.Cntx, fixedFilter);
                // Steps is replaced by the result of CreateStepSequence, so the loop below adds
                // rows in that order.
                Steps = vs.CreateStepSequence(Steps);
                foreach (AlfaDataSetRow dr in Steps.Rows)
                {
                    AlfaReference rf = dr.Reference;
                    // Rows already in semObjDict are skipped, so steps already on the diagram are
                    // not generated again.
                    if (!this.semObjDict.ContainsKey(rf))
                        genObjects.Add(dr);
                }
            }

            // Removing the ValueStreamSteps report before GetDefaultObjectsRows runs keeps that
            // report out of the second set of rows, so steps come only from the ordered query
            // above.
            gnDefOptions.QueryReports.Remove("ValueStreamSteps");
            //Gen. object from queried dataset/reports
            List<AlfaDataSetRow> rows = GetDefaultObjectsRows();

            // Steps come first in the list, followed by the rows from the other queries.
            genObjects.AddRange(rows);

            // NaturalFlow is set before the objects are created from the combined list.
            gnDefOptions.NaturalFlow = true;
            return CreateDefaultDiagramObjects(genObjects);
        }

        #endregion
    }
    #endregion
}
