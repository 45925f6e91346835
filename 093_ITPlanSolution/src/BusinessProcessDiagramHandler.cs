/*
 * Handles business process diagrams. Rescan gives each BPRule object a ProcessItem item source
 * chosen by its Type value. Post-rescan runs node and link checks only when ifdContext is set.
 * Node additions and link creations are forwarded to DiagramHandlerHelper. Exceptions are recorded
 * as warnings on the diagram, except in OnAddNodeProcess, which has no try block, so its
 * exceptions reach the caller.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("DiagramHandler")]
    public class BusinessProcessDiagramHandler : DiagramHandler
    {
        public BusinessProcessDiagramHandler()
        {
        }

        [AlfaMethod("DiagramHandler", "OnRescan")]
        public void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                Init(aDiagram);
                RescanRules(aDiagram);
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        [AlfaMethod("DiagramHandler", "OnPostRescan")]
        public void OnPostRescan(IAlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                AlfaDiagramObjectArray aNodes = aManager.GetSemanticNodes();
                AlfaDiagramLinkArray aLinks = aManager.GetConnections();
                // Nodes and links are fetched either way, but checked only when ifdContext is not
                // null.
                if (ifdContext != null)
                {
                    CheckNodes(aNodes);
                    CheckLinks(aLinks);
                }
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        protected void RescanRules(AlfaDiagram aDiagram)
        {
            int nId = Cntx.GetClassId("BPRule");
            // If the context does not know the BPRule class (id zero or less), no item sources are
            // changed.
            if (nId <= 0)
                return;

            AlfaDiagramObjectArray aRules = new AlfaDiagramObjectArray();
            for (int i = 0; i < aDiagram.Objects.Count; i++)
            {
                AlfaDiagramObject aObj = aDiagram.Objects[i];
                if (aObj.ObjRef.ClassId == nId)
                    aRules.Add(aObj);
            }

            // The rule references are collected so that a single GetDataSet call fetches Type for
            // all of them.
            AlfaRefArray aContent = new AlfaRefArray(aRules.Count);
            for (int i = 0; i < aRules.Count; i++)
            {
                AlfaDiagramObject aObj = aRules[i];
                aContent.Adjoin(aObj.ObjRef);
            }
            AlfaDataSet aDS = Cntx.GetDataSet(aContent, "Type", "");

            string ns = "ProcessItem";
            for (int i = 0; i < aRules.Count; i++)
            {
                // The cast assumes each BPRule object is a diagram user item. Any other object
                // type throws, and OnRescan records that as a warning.
                AlfaDiagramUserItem aObj = (AlfaDiagramUserItem)aRules[i];
                int idx = -1;
                idx = aDS.Rows.IndexOf(aObj.ObjRef);
                // A rule whose reference has no row in the data set keeps its current item source.
                if (idx != -1)
                {
                    string stype = aDS.GetString(idx, "Type");
                    string sitem = "Rule";
                    // Synchronisator and Connector map to item names of their own, and any other
                    // Type value, empty included, becomes Rule. For example, Type Connector yields
                    // the source built from ProcessItem and Connector.
                    if (stype == "Synchronisator")
                        sitem = "Synchronisator";
                    else if (stype == "Connector")
                        sitem = "Connector";

                    aObj.ItemSource = AlfaDiagramSource.GetSourceString(ns, sitem);
                }
            }
        }

        [AlfaMethod("DiagramHandler", "OnAddNode")]
        public void OnAddNodeProcess(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
        {
            // GetBaseRef's return value is used directly, so this does not depend on a prior
            // rescan.
            AlfaReference baseRef = GetBaseRef(aDiagram);
            DiagramHandlerHelper.OnAddBusinessProcess(Cntx, aNode.ObjRef, baseRef);
        }

        [AlfaMethod("DiagramHandler", "OnCreateLink")]
        public void OnCreateLinkProcessProcess(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
        {
            try
            {
                DiagramHandlerHelper.OnCreateBPInformationFlow(Cntx, aLink);
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }

        /// <summary>
        /// A second OnCreateLink binding. It passes only the link's object reference to the helper,
        /// while the method above passes the whole link.
        /// </summary>
        [AlfaMethod("DiagramHandler", "OnCreateLink")]
        public void OnCreateRole(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
        {
            try
            {
                DiagramHandlerHelper.OnCreateRole(Cntx, aLink.ObjRef);
            }
            catch (Exception e)
            {
                aDiagram.ErrorState.Set(e, AppError.Warning);
            }
        }
    }
}
