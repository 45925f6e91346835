/*
 * Handles diagram events for a flow diagram. A rescan records which flow objects belong to the
 * diagram, and the post-rescan pass hides each link outside that set or attached to a hidden end
 * node. Create and selector events pass the node or link, the diagram and its master object
 * reference to DiagramHandlerHelper. The validCons field carries state from OnRescan to
 * OnPostRescan, so the rescan has to run first. Handlers with a body put any exception into the
 * diagram's error state instead of throwing it.
 */
using System;

using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
	[AlfaClass("DiagramHandler")]
	public class AEPCDiagramHandler: DiagramHandler
	{
	    /// <summary>
	    /// References of the AEPCFlow objects owned by this diagram. They are replaced on each
	    /// OnRescan and read by OnPostRescan to decide which links stay visible.
	    /// </summary>
	    private AlfaRefArray validCons = new AlfaRefArray();
	    
		public AEPCDiagramHandler() : base()
		{
		}

		#region IAlfaDiagramHandler Implementation
		[AlfaMethod("DiagramHandler", "OnRescan")]
		public void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
		{
			try
			{
				// Init picks or builds ifdContext, and OnPostRescan runs the node and link checks
				// only when it is not null.
				Init(aDiagram);
				AlfaReference baseRef = GetBaseRef(aDiagram);
				GetConnectionsByOwnerDiagram(Cntx, aDiagram.Reference);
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
			    for(int i=0;i<links.Count;i++)
			    {
			        AlfaDiagramLink lnk = links[i];
			        // A visible link whose object is not among the flows found in OnRescan is
			        // hidden and skipped. The end-node checks below only decide the fate of links
			        // that pass this test.
			        if(lnk.Visible && validCons.IndexOf(lnk.ObjRef) == -1)
                    {
					    lnk.Visible = false;
					    continue;
		            }
					
					// A link is also hidden when an end node exists but is hidden, so no visible
					// link is left hanging on an invisible node. A null end does not hide the
					// link.
					if( lnk.From != null && lnk.From.Visible == false )
					{
						lnk.Visible = false;
						continue;
					}
					
					if( lnk.To != null && lnk.To.Visible == false )
					{
						lnk.Visible = false;
						continue;
					}
			    }

                if(ifdContext != null)
                {
				    CheckNodes(nodes);
				    CheckLinks(links);
                }
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("DiagramHandler", "OnRescanLink")]
		public void OnRescanLink(QuanoLix.IAlfaDiagram aDiagram, QuanoLix.IAlfaDiagramLink aLink)
	    {
		}

		[AlfaMethod("DiagramHandler", "OnRescanNode")]
		public void OnRescanGroupItem(QuanoLix.IAlfaDiagram aDiagram, QuanoLix.IAlfaDiagramNode aNode)
	    {
			try
			{
				// Nodes inside a non-aggregate group are pinned to it. Nodes in an aggregate
				// group, or in no group, keep their current setting.
				if(aNode.GroupOwner != null && aNode.GroupOwner.IsAggregate == false)
				    aNode.CanLeaveGroup = false;
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler", "OnCreateLink")]
		public void OnCreateLink(QuanoLix.IAlfaDiagram aDiagram, QuanoLix.IAlfaDiagramLink aLink)
		{
			try
			{
				DiagramHandlerHelper.OnCreateAEPCDiagramFlow(Cntx, aLink, aDiagram.BaseReference, aDiagram.Reference);
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("DiagramHandler", "OnCreateNode")]
		public void OnCreateEvent(QuanoLix.IAlfaDiagram aDiagram, QuanoLix.IAlfaDiagramNode aNode)
		{
			try
			{
				AlfaReference baseRef = GetBaseRef(aDiagram);
				DiagramHandlerHelper.OnCreateAEPCDiagramEvent(Cntx, aNode, baseRef, aDiagram.Reference);
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("DiagramHandler", "OnCreateNode")]
		public void OnCreateGateway(QuanoLix.IAlfaDiagram aDiagram, QuanoLix.IAlfaDiagramNode aNode)
		{
			try
			{
				AlfaReference baseRef = GetBaseRef(aDiagram);
				DiagramHandlerHelper.OnCreateAEPCDiagramGateway(Cntx, aNode, baseRef, aDiagram.Reference);
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
		public void OnGetServiceSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference baseRef = GetBaseRef(aDiagram);
				DiagramHandlerHelper.OnGetBusinessServiceSelector(Cntx, baseRef, anInfo);
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}


		#endregion
		
		#region private methods
		private void GetConnectionsByOwnerDiagram(IAlfaContext aCntx, AlfaReference aBaseRef)
		{
		   // Selects the AEPCFlow rows whose OwnerDiagram collection contains the given reference;
		   // OnRescan passes the diagram's own reference here.
		   string sqlFltr = "OwnerDiagram Contains " + aBaseRef.ToSqlString();
		   AlfaSql aSql = new AlfaSql("AEPCFlow", "", "");
		   aSql.Where = sqlFltr;
		   AlfaDataSet ds = aCntx.GetDataSet(aSql);
		   validCons = ds.GetRowsReferences();
		}
		#endregion
	}
}
