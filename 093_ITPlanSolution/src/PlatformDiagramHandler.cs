/*
 * Controls which information flows appear on a platform diagram and how they can be edited. The
 * diagram's platform is found from the base reference's Platform value. The platforms reached from
 * it through ConsistsOf count as included platforms. Flows of the diagram's own platform are
 * always allowed. Flows of included platforms are shown only while bShowOtherPlatformCons is true,
 * and those links cannot be deleted or detached. OnRescan reloads this state. The post-rescan,
 * link-rescan and connection handlers then read it.
 */
using System;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("DiagramHandler")]
	public class PlatformDiagramHandler : DiagramHandler{

		/// <summary>
		/// Guards InitDiagramInfo so the platform queries run once per rescan. OnRescan clears it
		/// to force a reload.
		/// </summary>
		private bool		bDiagramInfoInitialized;
		protected bool		bShowOtherPlatformCons = true;
		
		/// <summary>
		/// validCons holds the flows of this platform, and otherPlatformCons holds the flows of
		/// included platforms. Both are filled by GetPlatformConnections.
		/// </summary>
		AlfaRefArray		validCons = new AlfaRefArray();
		AlfaRefArray		otherPlatformCons = new AlfaRefArray();
		AlfaReference		platformRef = AlfaReference.Empty;		
		AlfaRefArray		selfElements = new AlfaRefArray();
		AlfaRefArray		otherPlatforms = new AlfaRefArray();
		
		public PlatformDiagramHandler()
		{
		}
		/// <summary>
		/// Once a non-empty platform reference is found it is cached and returned from then on.
		/// Only an empty cached value triggers a new lookup, and an empty base reference leaves it
		/// empty.
		/// </summary>
		protected AlfaReference  GetPlatformRef(IAlfaDiagram aDiagram){
			if (platformRef.IsEmpty) {
				AlfaReference baseRef = GetBaseRef(aDiagram);
				if (! baseRef.IsEmpty)
					platformRef = Cntx.GetRefValue(baseRef,"Platform");
			}
			return platformRef;
		}		
		/// <summary>
		/// With no platform, the lists keep their earlier contents and the flag is still set, so
		/// later calls skip the queries. The included platforms exclude the platform itself and
		/// contain no duplicates.
		/// </summary>
		void InitDiagramInfo(IAlfaDiagram aDiagram){
			if (bDiagramInfoInitialized) return;

			AlfaReference platformRef = GetPlatformRef(aDiagram);
			if (! platformRef.IsEmpty) {
				selfElements = PlatformManager.GetPlatformElements(Cntx,platformRef);
				otherPlatforms = Cntx.GetAllObjectsRecursive (platformRef,"ConsistsOf");
				otherPlatforms.Remove(platformRef);
				otherPlatforms.RemoveDuplications();
				GetPlatformConnections(aDiagram);
			}
			
			bDiagramInfoInitialized = true;
		}
		
		[AlfaMethod("DiagramHandler","OnRescan")]
		public void OnRescan(AlfaDiagram aDiagram,IAlfaDiagramObjectManager aManager)
		{
			try{
				Init(aDiagram);
				bDiagramInfoInitialized = false;
				InitDiagramInfo(aDiagram);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnPostRescan")]
		public void OnPostRescan(IAlfaDiagram aDiagram,IAlfaDiagramObjectManager aManager){
			try{
				AlfaDiagramObjectArray aNodes = aManager.GetSemanticNodes();
				AlfaDiagramLinkArray aLinks  = aManager.GetConnections();
				
				for(int i=0;i <aLinks.Count;i++){
					AlfaDiagramLink link = aLinks[i];
					// A visible link not in validCons is hidden unless the flag is on and the link
					// is an included-platform flow. For example, an included-platform flow stays
					// visible while the flag is true and is hidden when it is false.
					if	( link .Visible && validCons.IndexOf (link.ObjRef) == -1) {
						if (!bShowOtherPlatformCons) {
							link.Visible = false;
							continue;
						}else{
							if (otherPlatformCons.IndexOf(link.ObjRef) == -1){
								link .Visible = false;
								continue;
							}	
						}
					}
					// Links that survive the check above are still hidden when either endpoint
					// node is hidden.
					if (link.From != null && ! link.From.Visible){
						link .Visible = false;
					}
					else if (link.To != null && ! link.To.Visible){
						link .Visible = false;						
					}
				}
				if (ifdContext != null){
					CheckNodes(aNodes);
					CheckLinks(aLinks);
				}
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		[AlfaMethod("DiagramHandler","OnBeforeEdit")]
		public void OnBeforeEdit(IAlfaDiagram aDiagram,AlfaActionInfo anInfo){
            // Only PlatformElement objects block editing, by throwing. LocalComponent and any
            // other class proceed normally.
            AlfaReference r = anInfo.Reference;
            String className = Cntx.GetClassName(r);

            if (className == "LocalComponent") {
                // do edit;
            } else if (className == "PlatformElement") {
                // inhibate action!
                throw new AlfaSolutionException(SolTr.Translate("The component belongs to an included platform and cannot be edited."));
            }
			
		}
		
		[AlfaMethod("DiagramHandler","OnRescanLink")]
		public void OnRescanLink(IAlfaDiagram aDiagram,IAlfaDiagramLink aLink){
			try{
				String itemSource= "PlatformItems:OtherPlatformInformationFlow";
				// An included-platform flow gets its own item source, written only when it
				// differs, and is locked against deletion and detaching. Links of this platform
				// are left untouched.
				if (bShowOtherPlatformCons && otherPlatformCons.IndexOf(aLink.ObjRef) != -1 ){
					if (aLink.ItemSource != itemSource)
						aLink.ItemSource = itemSource;
						
					aLink.CanDelete = false;
					aLink.CanDetach = false;
			}
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnRescanNode")]
		public void OnRescanNode(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode){
			try{
				// A grouped node may leave an aggregate group but not any other group. An
				// ungrouped node may not join a group.
				if (aNode.GroupOwner != null){
						if(! aNode.GroupOwner.IsAggregate ){
							aNode.CanLeaveGroup = false;
						}else{
						aNode.CanLeaveGroup = true;
						}
				}else{
					aNode.CanComeInGroup = false;
				}
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnCreateLink")]
		public void OnCreateLink(IAlfaDiagram aDiagram,IAlfaDiagramLink aLink){
			try{
				DiagramHandlerHelper.OnCreatePlatformInformationFlow(Cntx,aLink,GetBaseRef(aDiagram));
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnGetNodeSelector")]
		public void OnGetSelector(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode, AlfaActionInfo anInfo){
			try{
				InitDiagramInfo(aDiagram);
				
				// InitDiagramInfo runs first so the platform state is loaded before the
				// local-component selector is built.
				DiagramHandlerHelper.OnGetLocalComponentSelector(Cntx,baseRef,anInfo);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnGetNodeSelector")]
		public void OnGetPlatformSelector(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode, AlfaActionInfo anInfo){
			try{
				
				DiagramHandlerHelper.OnGetStandardPlatformSelector(Cntx,baseRef,anInfo);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		[AlfaMethod("DiagramHandler","OnGetNodeSelector")]
		public void OnGetPlatformElementSelector(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode, AlfaActionInfo anInfo){
			try{
				DiagramHandlerHelper.OnGetPlatformElementSelector(Cntx,baseRef,anInfo);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		
		
		[AlfaMethod("DiagramHandler","OnGetConnections")]
		public void OnGetConnections(IAlfaDiagram aDiagram,AlfaConnectionDescription aConDef, AlfaDiagramActionInfo anInfo){
			try{
				
				// Non-PlatformInformationFlow connection types are marked as failed, and no
				// data set is built for them.
				if (aConDef.LinkClass != "PlatformInformationFlow")
				{
					anInfo.ActionResult = false;
					return;
				}

				InitDiagramInfo(aDiagram);
				AlfaReference platform = GetPlatformRef(aDiagram);
				if (platform.IsEmpty)
					throw new AlfaSolutionException(SolTr.Translate("No platform has been defined for the object."));
				
				// With no references the method returns without assigning a DataSet.
				if (anInfo.References == null || anInfo.References.Count == 0)
					return;
				
				// The query covers this platform and, when the flag is on, every included
				// platform. Only the From and To properties named by the connection definition are
				// selected.
				AlfaRefArray refs  = new AlfaRefArray(platform);
				if (bShowOtherPlatformCons)
				    refs.Add(otherPlatforms);
				
				String sqlFields = aConDef.FromProperty+ "," + aConDef.ToProperty;
				AlfaSql sql = new AlfaSql("PlatformInformationFlow",sqlFields,"");
				sql.Where = "Platform ContainsOR "+refs.ToSqlString();
				AlfaDataSet dataSet =Cntx.GetDataSet( sql);
				anInfo.DataSet = dataSet;
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		/// <summary>
		/// Loads the flows whose Platform contains this platform into validCons. It then resets
		/// otherPlatformCons and, only when the flag is on, fills it with the flows of the included
		/// platforms.
		/// </summary>
		void GetPlatformConnections(IAlfaDiagram aDiagram){
			AlfaReference platform = GetPlatformRef(aDiagram);
			if (platform.IsEmpty) return;
			AlfaSql sql = new AlfaSql("PlatformInformationFlow","From,To","");
			sql.Where = "Platform Contains "+platform.ToSqlString();
			AlfaDataSet dataSet =Cntx.GetDataSet( sql);
			validCons = dataSet.GetRowsReferences();
			otherPlatformCons = new AlfaRefArray();
			if (bShowOtherPlatformCons){
				AlfaRefArray refs  = otherPlatforms;
				// Without included platforms otherPlatformCons stays empty.
				if (refs.Count >0){
					sql = new AlfaSql("PlatformInformationFlow","","");
					sql.Where = "Platform ContainsOR "+refs.ToSqlString();
					dataSet =Cntx.GetDataSet(sql);
					otherPlatformCons =dataSet.GetRowsReferences();
				}
			}
		}
	}
}
