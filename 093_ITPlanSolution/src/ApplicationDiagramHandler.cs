/*
 * Keeps an application landscape diagram in step with the model. On rescan, when the diagram
 * definition declares no implicit connection, it draws generated links between visible, memberless
 * application group nodes whose applications exchange information flows, and removes group links
 * that have no such flow. The post-rescan pass sets local component visibility from the stored
 * Stereotype and Visible values, then lets the information-flow context check nodes and links. Net
 * generation runs the engine's executor and then deletes unsized local components whose stored
 * flag hides them. Create, duplicate and selector events go to DiagramHandlerHelper with the
 * master object reference.
 */
using System;
using System.Collections;
using System.Reflection;

using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("DiagramHandler")]
	public class ApplicationDiagramHandler : DiagramHandler
	{
		public ApplicationDiagramHandler() : base()
		{
		}

		#region IAlfaDiagramHandler Implementation
        [AlfaMethod("DiagramHandler", "OnStartDesigner")]
		public virtual void OnStartDesigner(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
	    {
			try
			{
			    AlfaPresentationObject po = (AlfaPresentationObject)aDiagram.Engine.PresentationObject;
			    if(po != null)
			    {
					AlfaReference baseRef = GetBaseRef(aDiagram);
					string baseClassName = Cntx.GetClassName(baseRef);
					
					// When the diagram's master object is an EnterpriseRelease, the ConnectionDot
					// button is hidden in the designer.
					if(baseClassName == "EnterpriseRelease")
					{
						AlfaButton btn = po.FindButtonByName("ConnectionDot");
						if(btn != null)
							btn.Visible = false;
					}
			    }
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler", "OnRescan")]
		public virtual void OnRescan(AlfaDiagram aDiagram, IAlfaDiagramObjectManager aManager)
		{
			try
			{
				Init(aDiagram);
				// If the definition has any implicit connection, the group link rescan is skipped.
				// A null definition counts as having none, so the rescan runs.
				bool foundImpl = false;
				AlfaDiagramDescription descr = aDiagram.DiagramDef;
				if(descr != null )
				{
					for (int i = 0; i < descr.Connections.Count; i++)
						if(descr.Connections[i].Implicit)
						{
							foundImpl = true;
							break;
						}
				}
				
				if(!foundImpl)
				    RescanAppGroupConnections(aDiagram);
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
			    RescanApplications(aDiagram, nodes);
			    RescanLocalComponents(nodes);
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
		
		protected void RescanAppGroupConnections(AlfaDiagram aDiagram)
    	{
    		AlfaDiagramObjectArray appGrNodes = GetClassNodes(aDiagram, "ApplicationGroup");
			// The loop walks backwards so that RemoveAt does not shift entries still to be
			// checked. Only visible group nodes whose Group collection is empty are kept.
			for(int i=appGrNodes.Count-1;i>=0;i--)
			{
				AlfaDiagramObject node = appGrNodes[i];
				if(!node.Visible || node.Group.Count > 0)
					appGrNodes.RemoveAt(i);
			}
			
			if(appGrNodes.Count == 0)
				return;
			
			string fltr = "";
			// With up to ten nodes, the query is limited to those target groups; for example, two
			// nodes give "(OR  AppGroupTo.RefStr = r1 AppGroupTo.RefStr = r2)". With more nodes
			// the Where clause stays empty, so the query is not limited by target group.
			if(appGrNodes.Count <= 10)
			{
				for(int i=0;i<appGrNodes.Count;i++)
				{
					AlfaReference rf = appGrNodes[i].ObjRef;
					fltr = fltr + " AppGroupTo.RefStr = " + rf.ToSqlString();
				}
				fltr = "(OR " + fltr + ")";
			}
				
			
			// Yields distinct pairs of a group and a target group AppGroupTo where some
			// application in the first has an InformationFlow to an application in the second. The
			// row reference is the source group and the selected column is the target.
			AlfaSql aSql = new AlfaSql("ApplicationGroup", "AppGroupTo.RefStr", "");
			aSql.Distinct = true;
			aSql.Join = " INNERJOIN Application ON ApplicationGroup.Applications = Application.RefStr\r\n";
			aSql.Join += " LEFTJOIN ApplicationGroup AS AppGroupTo ON (OR ApplicationGroup.RefStr <> AppGroupTo.RefStr ApplicationGroup.RefStr = AppGroupTo.RefStr )\r\n";
			aSql.Join += " INNERJOIN Application AS AppTo ON AppGroupTo.Applications = AppTo.RefStr\r\n";
			aSql.Join += " INNERJOIN InformationFlow ON (AND InformationFlow.FromOwner = Application.RefStr InformationFlow.ToOwner = AppTo.RefStr )\r\n";
			aSql.Where = fltr;
			AlfaDataSet aDataSet = Cntx.GetDataSet(aSql);
			Hashtable hash = new Hashtable();
			for(int i=0;i<aDataSet.Count;i++)
			{
				AlfaReference aref = aDataSet[i].Reference;
				AlfaReference toRef = aDataSet.GetReference(i, "AppGroupTo.RefStr");
				// Each flow pair is stored once under the key "source_target", for instance
				// "g1_g2", so the loops below can test a pair with one hash lookup.
				if(!toRef.IsEmpty)
				{
					string strRefs = aref.ToString()+"_"+toRef.ToString();
					if(hash[strRefs] == null)
						hash.Add(strRefs, strRefs);
				}
			}

			// Every ordered pair of remaining nodes is tested against the flow keys, including
			// each node paired with itself.
			for(int i=0;i<appGrNodes.Count;i++)
			{
				AlfaDiagramNode appGrNode = (AlfaDiagramNode)appGrNodes[i];
    			AlfaReference appGrRef = appGrNode.ObjRef;
				for(int j=0;j<appGrNodes.Count;j++)
				{
					AlfaDiagramNode nextAGNode = (AlfaDiagramNode)appGrNodes[j];
					AlfaReference nextAGRef = nextAGNode.ObjRef;
					string link = appGrRef.ToString()+"_"+nextAGRef.ToString();
					// When this pair has no flow, every output from appGrNode that ends at
					// nextAGNode is disposed, walking Outputs backwards.
					if(hash[link] == null)
					{
						for(int cn = appGrNode.Outputs.Count-1; cn >= 0; cn --)
		                {
		                    if(appGrNode.Outputs[cn].To == nextAGNode)
		                    	appGrNode.Outputs[cn].Dispose();
		                }
					}
					else
					{
						bool alreadyExists = false;
						for(int cn = appGrNode.Outputs.Count-1; cn >= 0; cn --)
		                {
		                    if(appGrNode.Outputs[cn].To == nextAGNode)
		                    {
		                    	alreadyExists = true;
		                    	break;
		                    }
		                }
		                
		                // When a flow exists but no link does yet, a ConnectionDot link is
		                // created, reconfigured and flagged Generated.
		                if(!alreadyExists)
		                {
		                	AlfaDiagramUserLink newLink = aDiagram.CreateConnection(appGrNode, nextAGNode, "ConnectionItem:ConnectionDot", false);
           			        newLink.ReconfigureLink();
							newLink.Generated = true;
		                }
					}
				}
			}
    	}

		/// <summary>
		/// This is an empty hook that OnPostRescan calls before local components are processed;
		/// subclasses can override it.
		/// </summary>
		protected virtual void RescanApplications(IAlfaDiagram aDiagram, AlfaDiagramObjectArray nodes)
		{
		}

		protected virtual void RescanLocalComponents(AlfaDiagramObjectArray nodes)
		{
			// GetClassNodes returns only visible nodes, so this pass can hide a local component
			// but cannot show a hidden one again.
			AlfaDiagramObjectArray comNodes = GetClassNodes(nodes, "LocalComponent");
			AlfaRefArray refs = GetReferences(comNodes);
			if(comNodes.Count == 0)
				return;

			AlfaStrArray comValues = new AlfaStrArray("Stereotype,Visible", ',');
			AlfaDataSet ds = Cntx.GetDataSet(refs, comValues.ToCommaString(), "");
			if(ifdContext != null)
			    ifdContext.LoadClassObjects(refs);

			for(int i=0;i<comNodes.Count;i++)
			{
				AlfaDiagramUserItem node = (AlfaDiagramUserItem)comNodes[i];
				node.CanLeaveGroup = false;
				int row = ds.Rows.IndexOf(node.ObjRef);
				if(row != -1)
				{
					string stereo = ds.GetString(row, "Stereotype", false);
					bool flag = true;
					// A "Component Module" stays visible; any other stereotype takes its stored
					// Visible flag. Nodes with no row in the data set keep their current
					// visibility.
					if(stereo != "Component Module")
						flag = ds.GetBool(row, "Visible");
					node.Visible = flag;
					
					// Only components still visible after that are checked by the information-flow
					// context, which LoadClassObjects filled above.
					if(node.Visible && ifdContext != null)
					    ifdContext.CheckLocalComponent(node);
				}
			}
		}

		protected virtual void RescanNullSizeLocalComponents(AlfaDiagram aDiagram)
		{
			AlfaDiagramObjectArray diagNodes = ((IAlfaDiagramObjectManager)aDiagram).GetSemanticNodes();
			AlfaDiagramObjectArray comNodes = GetClassNodes(diagNodes, "LocalComponent");
		    
		    for(int i=comNodes.Count-1;i>=0;i--)
		    {
		        // Only components whose Box equals AlfaDRect.Empty are kept. The walk runs
		        // backwards so that RemoveAt does not skip entries.
		        if(((comNodes[i]) as AlfaDiagramNode).Box != AlfaDRect.Empty)
		            comNodes.RemoveAt(i);
		    }

			if(comNodes.Count == 0)
				return;
			
			AlfaRefArray refs = GetReferences(comNodes);
			
			AlfaStrArray comValues = new AlfaStrArray("Stereotype,Visible", ',');
			AlfaDataSet ds = Cntx.GetDataSet(refs, comValues.ToCommaString(), "");
			AlfaDiagramObjectArray deleteItems = new AlfaDiagramObjectArray(comNodes.Count);
			
			for(int i=0;i<comNodes.Count;i++)
			{
				AlfaDiagramUserItem node = (AlfaDiagramUserItem)comNodes[i];
				int row = ds.Rows.IndexOf(node.ObjRef);
				if(row != -1)
				{
					string stereo = ds.GetString(row, "Stereotype", false);
					bool flag = true;
					// The visibility rule matches RescanLocalComponents, but a component it would
					// hide is collected for deletion instead. A Component Module is never
					// collected.
					if(stereo != "Component Module")
						flag = ds.GetBool(row, "Visible");
					if(!flag)
					    deleteItems.Add(node);
				}
			}
			
			if(deleteItems.Count > 0)
			{
			    if(aDiagram.UndoManager.IsActive)
                    aDiagram.RemoveItemsCascade(deleteItems);
                else
			        aDiagram.DeleteItems(deleteItems);
			}
		}

		[AlfaMethod("DiagramHandler", "OnGetNodeSelector")]
		public virtual void OnGetApplicationSelector(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference baseRef = GetBaseRef(aDiagram);
				// Without a master object reference, no selector is supplied and the action info
				// is left untouched.
				if(baseRef.IsEmpty)
					return;
				DiagramHandlerHelper.OnGetApplicationSelector(Cntx, baseRef, anInfo);
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler", "OnCreateLink")]
		public void OnCreateInformationFlow(IAlfaDiagram aDiagram, IAlfaDiagramLink aLink)
		{
			try
			{
				DiagramHandlerHelper.OnCreateInformationFlow(Cntx, aLink);
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("DiagramHandler", "OnCreateNode")]
		public void OnCreateApplication(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
		{
		}
		
		[AlfaMethod("DiagramHandler", "OnCreateNode")]
		public void OnCreateLocalComponent(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode)
		{
			try
			{
				DiagramHandlerHelper.OnCreateLocalComponent(Cntx, aNode, GetBaseRef(aDiagram), aDiagram.Reference);
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler", "OnDuplicateNode")]
		public void OnDuplicateLocalComponent(IAlfaDiagram aDiagram, IAlfaDiagramNode aNode, AlfaReference aSrcRef, AlfaReference aNewRef)
		{
			try
			{
				AlfaReference baseRef = GetBaseRef(aDiagram);
				DiagramHandlerHelper.OnDuplicateLocalComponent(Cntx, aNode, aSrcRef, baseRef, aDiagram.Reference);
			}
			catch (Exception ex)
			{
				aDiagram.ErrorState.Set(ex, AppError.Error);
			}
		}

        #region Hook Methods
        [AlfaMethod("DiagramHandler", "OnGenerateNet")]
        public void OnGenerateNet(AlfaDiagram aDiagram, AlfaDiagramObject anObject, PrideRen.AlfaDiagramNetOptions anOptions)
        {
            // Unlike the other handlers, this one has no exception trap, so errors from net
            // generation reach the caller. The GetBaseRef call fills the cached base reference.
            AlfaReference baseRef = GetBaseRef(aDiagram);
            DiagramEngineActionExecutor executor = new DiagramEngineActionExecutor((DiagramBaseEngine)aDiagram.Engine);
            executor.InitGenNet(anOptions);
            executor.GenerateNet(anObject);
            // This runs after generation so that newly added, still unsized local components whose
            // stored flag hides them are deleted again.
            RescanNullSizeLocalComponents(aDiagram);
        }
        #endregion
		#endregion
	}
}
