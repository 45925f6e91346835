/*
 * Serves diagrams of a standard platform. The diagram shows the platform's own information flows
 * and, while bShowOtherPlatformCons is true, flows of the platforms it ConsistsOf. OnRescan caches
 * the platform's elements and the two connection lists in fields. OnPostRescan, OnRescanLink and
 * OnBeforeEdit then read these fields, so they act on the data from the most recent rescan. Flows
 * of included platforms are locked against delete and detach, and their elements cannot be edited.
 * Selector and connection events query the platform's elements and flows directly instead of using
 * the cached fields.
 */
using System;
using System.Data;


using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;
using MibeNor;

using Lucene.Net;
using QuanoLix.Cryptography;

using System.Linq;
using System.Data;
using System.Dynamic;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace ITPlanSolution
{
    [AlfaClass("DiagramHandler")]
    public class StandardPlatformDiagramHandler : DiagramHandler
    {
        /// <summary>
        /// Starts true. When false, the ConsistsOf lookups are skipped and every flow outside
        /// validCons is hidden.
        /// </summary>
        protected bool bShowOtherPlatformCons = true;
        /// <summary>
        /// Information flows whose Platform contains this platform, as filled by
        /// GetPlatformConnections.
        /// </summary>
        private AlfaRefArray validCons = new AlfaRefArray();
        /// <summary>
        /// Flows of the platforms in ConsistsOf. This list stays empty when bShowOtherPlatformCons
        /// is false.
        /// </summary>
        private AlfaRefArray otherPlatformCons = new AlfaRefArray();
        /// <summary>
        /// Elements owned by this platform. OnBeforeEdit uses them to refuse edits to elements of
        /// included platforms.
        /// </summary>
        private AlfaRefArray selfElements = new AlfaRefArray();

        public StandardPlatformDiagramHandler() : base()
        {
        }
      
        [AlfaMethod("DiagramHandler", "OnRescan")]
        public void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
        {
            try
            {
                this.Init(aDiagram);
                AlfaReference nRef = GetBaseRef(aDiagram);
                this.selfElements = StandardPlatformManager.GetPlatformElements(Cntx, nRef);
                this.GetPlatformConnections(Cntx, nRef);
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
                AlfaDiagramObjectArray nodes = aManager.GetSemanticNodes();
                AlfaDiagramLinkArray links = aManager.GetConnections();
                                
                for (int i = 0; i < links.Count; i++)
                {
                    AlfaDiagramLink link = links[i];
                    // A visible link that is not one of this platform's flows is hidden when
                    // other-platform flows are switched off, or when it is not in
                    // otherPlatformCons. The continue skips the endpoint test for such links.
                    // Example: with the flag true, a flow of an included platform is kept, while a
                    // flow of an unrelated platform is hidden.
                    if (link.Visible && validCons.IndexOf(link.ObjRef) == -1)
                    {
                        if (!this.bShowOtherPlatformCons)
                        {
                            link.Visible = false;
                            continue;
                        }
                        else if (this.otherPlatformCons.IndexOf(link.ObjRef) == -1)
                        {
                            link.Visible = false;
                            continue;
                        }
                    }

                    // Links that passed the test above are still hidden if their From or To node
                    // is hidden. A null endpoint is ignored.
                    if (link.From != null && !link.From.Visible)
                    {
                        link.Visible = false;
                    }
                    else if (link.To != null && !link.To.Visible)
                    {
                        link.Visible = false;
                    }
                }

                if (ifdContext != null)
                {
                    this.CheckNodes(nodes);
                    this.CheckLinks(links);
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
            // Unlike the other handlers, this method has no try/catch, so the exception reaches
            // the caller and the edit is refused. selfElements starts empty, so every
            // PlatformElement is refused until OnRescan has filled it.
            AlfaReference ppRef = anInfo.Reference;
            if (Cntx.GetClassName(ppRef) == "PlatformElement" && !this.selfElements.Contains(ppRef))
            {
                throw new AlfaSolutionException(SolTr.Translate("The component belongs to an included platform and cannot be edited."));
            }
        }

        [AlfaMethod("DiagramHandler", "OnRescanLink")]
        public void OnRescanLink(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
        {
            try
            {
                string iSource = "PlatformItems:OtherPlatformInformationFlow";
                // Only flows of included platforms get the other-platform item source. The source
                // is assigned only when it differs, and the link is then locked against deletion
                // and detaching.
                if (bShowOtherPlatformCons && this.otherPlatformCons.IndexOf(aLink.ObjRef) != -1)
                {
                    if (aLink.ItemSource != iSource)
                    {
                        aLink.ItemSource = iSource;
                    }
                    aLink.CanDelete = false;
                    aLink.CanDetach = false;
                }
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnRescanNode")]
        public void OnRescanGroupItem(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
        {
            try
            {
                if (aNode.GroupOwner != null && !aNode.GroupOwner.IsAggregate)
                {
                    aNode.CanLeaveGroup = false;
                }
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

         [AlfaMethod("DiagramHandler", "OnCreateLink")]
        public void OnCreateLink(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
        {
            try
            {
                // The flow is created against aDiagram.BaseReference rather than a GetBaseRef
                // lookup.
                DiagramHandlerHelper.OnCreatePlatformInformationFlow(this.Cntx, aLink, aDiagram.BaseReference);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
        public void OnGetSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference nRef = this.GetBaseRef(aDiagram);
                AlfaRefArray arr = StandardPlatformManager.GetPlatformElements(this.Cntx, nRef);
                // The column info indexes 0, 1 and 2 rely on the order of
                // "Name,Tier.Name,Layer.Name" in this request.
                AlfaDataSet ds = this.Cntx.GetDataSet(arr, "Name,Tier.Name,Layer.Name", "Name");
                AlfaDataSetInfo info = new AlfaDataSetInfo();
                ds.Info = info;                
                info.CreateColInfo(SolTr.Translate("Name"), 0);
                info.CreateColInfo(SolTr.Translate("Tier"), 1);
                info.CreateColInfo(SolTr.Translate("Layer"), 2);
                anInfo.SelectorInfo.DataSet = ds;
                anInfo.SelectorInfo.Caption = "Select Platform Element";
                anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
        public void OnGetPlatformSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference nRef = this.GetBaseRef(aDiagram);
                DiagramHandlerHelper.OnGetStandardPlatformSelector(this.Cntx, nRef, anInfo);
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Fills validCons and, when enabled, otherPlatformCons. otherPlatformCons is left
        /// empty when ConsistsOf is empty.
        /// </summary>
        private void GetPlatformConnections(IAlfaContext aCntx, AlfaReference aSPLRef)
        {
            AlfaSql sql = new AlfaSql("PlatformInformationFlow", "", "");            
            sql.Where = "Platform Contains " + aSPLRef.ToSqlString();
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            // validCons is replaced on every call with the rows of this query.
            validCons = ds.GetRowsReferences();            
            // otherPlatformCons is reset first, so a flow list from an earlier rescan cannot
            // survive when the flag is off.
            this.otherPlatformCons = new AlfaRefArray();
            if (this.bShowOtherPlatformCons)
            {
                AlfaRefArray platforms = this.Cntx.GetRefArrayValue(aSPLRef, "ConsistsOf");
                if (platforms.Count > 0)
                {
                    sql = new AlfaSql("PlatformInformationFlow", "", "");
                    sql.Where = "Platform ContainsOR " + platforms.ToSqlString();
                    ds = aCntx.GetDataSet(sql);
                    this.otherPlatformCons = ds.GetRowsReferences();
                }
            }
        }

         [AlfaMethod("DiagramHandler", "OnGetConnections")]
         public void OnGetConnections(IAlfaDiagram aDiagram, AlfaConnectionDescription aConDef,
            AlfaDiagramActionInfo anInfo)
         {
            try
            {
                // For any link class other than PlatformInformationFlow, ActionResult is set to
                // false. Execution then goes on to the checks below.
                if (aConDef.LinkClass != "PlatformInformationFlow")
                {
                    anInfo.ActionResult = false;
                }

                // With no references supplied, the method returns without setting DataSet.
                if (anInfo.References == null || anInfo.References.Count == 0)
                {
                    return;
                }

                AlfaReference nRef = this.GetBaseRef(aDiagram);
                // The platform list starts with the base platform. When other-platform flows are
                // shown, it is extended with ConsistsOf, matching the flows GetPlatformConnections
                // collects for display.
                AlfaRefArray arr = new AlfaRefArray(nRef);
                if (bShowOtherPlatformCons)
                {
                    AlfaRefArray platforms = this.Cntx.GetRefArrayValue(nRef, "ConsistsOf");
                    arr.Add(platforms);
                }
                // Only the endpoint columns are requested. For example, FromProperty "Source" and
                // ToProperty "Target" give the column list "Source,Target".
                string props = aConDef.FromProperty + "," + aConDef.ToProperty;
                AlfaSql query = new AlfaSql("PlatformInformationFlow", props, "");
                query.Where = "Platform ContainsOR " + arr.ToSqlString();
                AlfaDataSet ds = this.Cntx.GetDataSet(query);
                anInfo.DataSet = ds;
            }
            catch (Exception exc)
            {
                aDiagram.ErrorState.Set(exc, AppError.Error);
            }
         }
	}
}
