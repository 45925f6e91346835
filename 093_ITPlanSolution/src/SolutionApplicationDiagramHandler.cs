/*
 * Drives diagrams built around a solution (the diagram's base object). Only the solution's own
 * applications, peripherals and information flows, plus as-is items and valid connections, stay
 * visible. OnRescan first deletes solution applications and peripherals that belong to another
 * project, then fills validApps and validCons. OnPostRescan reads those sets to hide every other
 * semantic object, marks each node's ObjectState as retired or planned, hides links with hidden
 * ends, and hides solution information flows of other projects. The create, duplicate and selector
 * events pass their work to DiagramHandlerHelper. The navigate and edit events redirect or restyle
 * objects whose Deleted flag is set.
 */
using System;


using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;
using MibeNor;

using Lucene.Net;
using QuanoLix.Cryptography;

using System.Linq;
using System.Dynamic;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ITPlanSolution
{
    [AlfaClass("DiagramHandler")]
    public class SolutionApplicationDiagramHandler : DiagramHandler
    {        
        /// <summary>
        /// Base reference cached by OnRescan. OnPostRescan, OnCreateLink and OnCreateApplication
        /// all read it, so it holds whatever the most recent rescan stored.
        /// </summary>
        private AlfaReference solutionRef = AlfaReference.Empty;
        /// <summary>
        /// These sets are filled on rescan and are read by CheckValidSemanticObjects in
        /// OnPostRescan. They are replaced with empty sets at the start of each rescan.
        /// </summary>
        private RefHashArray validApps = new RefHashArray();
        private RefHashArray validCons = new RefHashArray();

        public SolutionApplicationDiagramHandler() : base()
        {            
        }

        [AlfaMethod("DiagramHandler", "OnRescan")]
        public void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                this.Init(aDiagram);
                solutionRef = GetBaseRef(aDiagram);
                // The sets are rebuilt from scratch on every rescan, so objects that were valid in
                // an earlier rescan do not survive into this one.
                validApps = new RefHashArray();
                validCons = new RefHashArray();
                // Foreign solution applications are deleted before the valid sets are built, so
                // the deleted nodes never reach the later checks.
                this.RescanSolutionApplications(aManager);
                AlfaRefArray arr = ArchitecturePlanManager.GetAsIsApplications(Cntx, solutionRef);
                validApps.Adjoin(arr);
                arr = ArchitecturePlanManager.GetSolutionApplications(Cntx, solutionRef);
                validApps.Adjoin(arr);
                arr = this.GetClassReferences(aDiagram, "Peripheral");
                validApps.Adjoin(arr);
                arr = this.GetClassReferences(aDiagram, "SolutionPeripheral");
                validApps.Adjoin(arr);
                // As-is connections are looked up with validApps.RefArray. All four application
                // and peripheral lists must therefore be joined into validApps before this call.
                arr = ArchitecturePlanManager.GetAsIsConnections(Cntx, solutionRef,validApps.RefArray);
                validCons.Adjoin(arr);
                arr = ArchitecturePlanManager.GetToBeConnections(Cntx, solutionRef);
                validCons.Adjoin(arr);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnPostRescan")]
        public void OnPostRescan(IAlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                // Visibility is settled against the sets from OnRescan before anything else. The
                // link loop below depends on node visibility that is already final.
                this.CheckValidSemanticObjects((AlfaDiagram)aDiagram);
                AlfaDiagramObjectArray nodes = aManager.GetSemanticNodes();
                // Runs on every semantic node, including nodes the previous call just hid.
                SetSolutionApplicationsObjectState(Cntx, nodes);

                if (ifdContext != null)
                {
                    this.CheckNodes(nodes);
                }
                
                AlfaDiagramLinkArray links = aManager.GetConnections();                                
                for (int i = 0; i < links.Count; i++)
                {
                    AlfaDiagramLink link = links[i];
                    // Only links that are still visible are checked, so links hidden by
                    // CheckValidSemanticObjects stay hidden. A link is hidden when its From or To
                    // node is hidden, and a null endpoint is ignored.
                    if (link.Visible)
                    {
                        if (link.From != null && !link.From.Visible)
                        {
                            link.Visible = false;
                        }
                        else if (link.To != null && !link.To.Visible)
                        {
                            link.Visible = false;
                        }
                    }
                }

                // Plain information flows go straight to CheckLinks. Solution information flows
                // are first filtered by project in RescanSolutionInformationFlows, which calls
                // CheckLinks itself.
                AlfaDiagramLinkArray iFlows = this.GetClassLinks(links, "InformationFlow");
                this.CheckLinks(iFlows);
                iFlows = this.GetClassLinks(links, "SolutionInformationFlow");
                this.RescanSolutionInformationFlows(iFlows, solutionRef);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Hides each diagram object that is not a decoration, has a reference and is not the
        /// diagram's own object, unless its reference is in the matching valid set. Links are
        /// tested against validCons and nodes against validApps. The method only hides objects and
        /// never makes any visible.
        /// </summary>
        private void CheckValidSemanticObjects(AlfaDiagram aDiagram)
        {
            for (int i = 0; i < aDiagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = aDiagram.Objects[i];
                if (!obj.IsDecoration && !obj.ObjRef.IsEmpty && !obj.ObjRef.Equals(aDiagram.Reference))
                {
                    if (obj.IsLink)
                    {
                        if (!validCons.Contains(obj.ObjRef))
                        {
                            obj.Visible = false;
                        }
                    }
                    else
                    {
                        string className = Cntx.GetClassName(obj.ObjRef);
                        AlfaReference nRef = obj.ObjRef;

                        // A local component is judged by the group that holds it. For example, a
                        // LocalComponent inside the group of application A stays visible only if A
                        // is in validApps. A local component with no group owner is tested by its
                        // own reference.
                        if (className == "LocalComponent" || className == "SolutionLocalComponent")
                        {
                            if (obj.GroupOwner != null)
                            {
                                nRef = obj.GroupOwner.ObjRef;
                            }                            
                        }
                        
                        if (!validApps.Contains(nRef))
                        {
                            obj.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes from the diagram every SolutionApplication and SolutionPeripheral node whose
        /// Project attribute differs from solutionRef. solutionRef must already be set, which
        /// OnRescan does just before calling this method.
        /// </summary>
        private void RescanSolutionApplications(IAlfaDiagramObjectManager aManager)
        {
            AlfaDiagramObjectArray nodes = aManager.GetSemanticNodes();
            AlfaRefArray arr = GetReferences(nodes);            
            int cId = this.Cntx.GetClassId("SolutionApplication");            
            AlfaRefArray appRefs = arr.GetArrayIfClass(cId, true);            
            cId = this.Cntx.GetClassId("SolutionPeripheral");            
            appRefs.Add(arr.GetArrayIfClass(cId, true));

            // With no such nodes, no dataset is read and nothing is deleted.
            if (appRefs.Count > 0)
            {
                AlfaDataSet ds = this.Cntx.GetDataSet(appRefs, "Project", "");
                RefHashArray outRefs = new RefHashArray();
                for (int i = 0; i < ds.Count; i++)
                {
                    // For example, a SolutionApplication whose Project is solution S2, shown on
                    // the diagram of S1, lands in outRefs and its node is deleted.
                    if (!ds.GetReference(i, "Project").Equals(this.solutionRef))
                    {
                        outRefs.Adjoin(ds[i].Reference);
                    }
                }
                if (outRefs.Count > 0)
                {
                    AlfaDiagramObjectArray arrToDelete = new AlfaDiagramObjectArray();
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        AlfaDiagramObject obj = nodes[i];
                        if (outRefs.Contains(obj.ObjRef))
                        {
                            arrToDelete.Add(obj);
                        }
                    }

                    // The manager is cast to AlfaDiagram, so this relies on the manager being the
                    // diagram itself. A failed cast is caught by OnRescan and recorded in
                    // ErrorState.
                    AlfaDiagram diagram = (AlfaDiagram)aManager;
                    // When undo is active, the nodes are removed through RemoveItemsCascade.
                    // Otherwise DeleteItems is used.
                    if (diagram.UndoManager.IsActive)
                    {
                        diagram.RemoveItemsCascade(arrToDelete);
                    }
                    else
                    {
                        diagram.DeleteItems(arrToDelete);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the ObjectState text of the node items from each object's Deleted flag. The flag
        /// is read only for SolutionApplication and SolutionPeripheral objects. The method is
        /// public and static, takes its context as a parameter and uses no handler state.
        /// </summary>
        public static void SetSolutionApplicationsObjectState(IAlfaContext aCntx, AlfaDiagramObjectArray nodes)
        {
            // Duplicate references are merged and empty references skipped, so each object is read
            // only once.
            RefHashArray objectRefs = new RefHashArray();
            foreach (AlfaDiagramObject obj in nodes)
            {
                AlfaReference nRef = obj.ObjRef;
                if (!nRef.IsEmpty)
                {
                    objectRefs.Adjoin(nRef);
                }
            }            

            int cId = aCntx.GetClassId("SolutionApplication");
            AlfaRefArray refArray = objectRefs.RefArray.GetArrayIfClass(cId, true);
            cId = aCntx.GetClassId("SolutionPeripheral");
            refArray.Add(objectRefs.RefArray.GetArrayIfClass(cId, true));

            // If the nodes contain no SolutionApplication or SolutionPeripheral, the method
            // returns without setting any ObjectState text.
            if (refArray.Count > 0)
            {
                AlfaDataSet ds = aCntx.GetDataSet(refArray, "Deleted", "");
                RefHashArray retiredObjects = new RefHashArray();
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetBool(i, "Deleted"))
                    {
                        retiredObjects.Adjoin(ds[i].Reference);
                    }
                }

                string retiredStateName = Tr.Translate(ObjectStateManager.GetRetiredStateName(aCntx));
                string planStateName = ObjectStateManager.GetPlanStateName(aCntx);
                // Every AlfaDiagramUserItem among the nodes gets a text, not only the two classes
                // read above. Any item whose reference is not in retiredObjects, including items
                // of other classes, receives the plan state name.
                for (int i = 0; i < nodes.Count; i++)
                {
                    AlfaDiagramObject obj = nodes[i];
                    if (obj is AlfaDiagramUserItem)
                    {
                        AlfaDiagramUserItem uItem = obj as AlfaDiagramUserItem;
                        if (retiredObjects.Contains(obj.ObjRef))
                        {
                            uItem.SetText("ObjectState", retiredStateName);
                        }
                        else
                        {
                            uItem.SetText("ObjectState", planStateName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the given links whose Project attribute differs from aDiagramBaseReference, then
        /// passes all of them to CheckLinks. An empty list returns at once, so CheckLinks is not
        /// called.
        /// </summary>
        private void RescanSolutionInformationFlows(AlfaDiagramLinkArray links, AlfaReference aDiagramBaseReference)
        {
            AlfaRefArray arr = GetReferences(links);
            if (arr.Count == 0)
            {
                return;
            }

            AlfaStrArray attArr = new AlfaStrArray();
            attArr.Add("Project");
            AlfaDataSet ds = Cntx.GetDataSet(arr, attArr.ToCommaString(), "");
            for (int i = 0; i < links.Count; i++)
            {
                AlfaDiagramLink link = links[i];
                // A link whose reference has no row in the dataset gives -1 and is left as it is.
                int rIndex = ds.Rows.IndexOf(link.ObjRef);
                if (rIndex != -1 && !ds.GetReference(rIndex, "Project").Equals(aDiagramBaseReference))
                {
                    link.Visible = false;
                }
            }
            this.CheckLinks(links);
        }

        [AlfaMethod("DiagramHandler", "OnCreateLink")]
        public void OnCreateSolutionInformationFlow(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
        {
            try
            {
                // The new flow is tied to the cached solutionRef from the last rescan.
                DiagramHandlerHelper.OnCreateSolutionInformationFlow(this.Cntx, aLink, solutionRef);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnCreateNode")]
        public void OnCreateSolutionLocalComponent(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
        {
            try
            {
                // Here the base reference is read fresh through GetBaseRef and passed together
                // with the diagram's own reference.
                DiagramHandlerHelper.OnCreateSolutionLocalComponent(this.Cntx, aNode, this.GetBaseRef(aDiagram), aDiagram.Reference);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnDuplicateNode")]
        public void OnDuplicateSolutionLocalComponent(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode,
            AlfaReference aSrcRef, AlfaReference aNewRef)
        {
            try
            {
                AlfaReference nRef = this.GetBaseRef(aDiagram);
                DiagramHandlerHelper.OnDuplicateSolutionLocalComponent(this.Cntx, aNode, aSrcRef, nRef, aDiagram.Reference);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
        public void OnGetApplicationSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference nRef = this.GetBaseRef(aDiagram);
                DiagramHandlerHelper.OnGetApplicationSelector(this.Cntx, nRef, anInfo);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
        public void OnGetSolutionPeripheralSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference nRef = this.GetBaseRef(aDiagram);
                DiagramHandlerHelper.OnGetSolutionPeripheralSelector(this.Cntx, nRef, anInfo);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnCreateNode")]
        public void OnCreateApplication(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
        {
            try
            {
                // Uses the node's object reference and the solution cached by the last rescan, not
                // a fresh GetBaseRef.
                DiagramHandlerHelper.OnCreateSolutionApplication(this.Cntx, aNode.ObjRef, this.solutionRef);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(IAlfaDiagram aDiagram, AlfaActionInfo anInfo)
        {
            try
            {
                string className = this.Cntx.GetClassName(anInfo.Reference);
                // Only these six solution classes are redirected when deleted. Any other class, or
                // a solution object that is not deleted, navigates to its own reference.
                if (className == "SolutionStandardPlatform" || className == "SolutionDevice" ||
                    className == "SolutionPeripheral" || className == "SolutionComponent" ||
                    className == "SolutionApplication" || className == "SolutionInformationFlow")
                {
                    if (this.Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                    {
                        // A deleted solution object opens its Base object instead. If Base is
                        // empty, the exception is caught below and written to ErrorState, and
                        // anInfo.Reference is left unchanged.
                        AlfaReference nRef = this.Cntx.GetRefValue(anInfo.Reference, "Base");
                        if (nRef.IsEmpty)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
                        }
                        anInfo.Reference = nRef;
                    }
                }
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(IAlfaDiagram aDiagram, AlfaActionInfo anInfo)
        {
            try
            {
                string className = this.Cntx.GetClassName(anInfo.Reference);
                // Deleted peripherals, applications and information flows open in a separate
                // retired editor view. For other classes, or objects that are not deleted,
                // anInfo.View is not touched.
                if (className == "SolutionPeripheral" && this.Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                {
                    anInfo.View = "PRF_SOL_Retired_Editor";
                }
                if (className == "SolutionApplication" && this.Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                {
                    anInfo.View = "APP_SOL_Retired_Editor";
                }
                if (className == "SolutionInformationFlow" && this.Cntx.GetBoolValue(anInfo.Reference, "Deleted"))
                {
                    anInfo.View = "IF_SOL_Retired_Editor";
                }
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
