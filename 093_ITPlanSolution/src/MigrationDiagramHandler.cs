/*
 * Shows only the links that belong to one migration. On rescan it loads the references of every
 * MigrationLink whose Migration contains the diagram's base reference. After the rescan it hides
 * every link outside that set and every link with a hidden endpoint. New links and generated nets
 * are tied to the same migration. OnRescan must run first, because the post-rescan pass and link
 * creation read the state it leaves behind.
 */
using System;
using System.Linq;

using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution {
	[AlfaClass("DiagramHandler")]
	public class MigrationDiagramHandler : DiagramHandler{
		/// <summary>
		/// Holds the MigrationLink references loaded in OnRescan. It starts empty, so before any
		/// rescan every visible link fails the Contains test.
		/// </summary>
		AlfaCore.RefHashArray migrationLinks = new RefHashArray ();
		 
		public MigrationDiagramHandler()
		{
		}
		
		[AlfaMethod("DiagramHandler","OnRescan")]
		public virtual void OnRescan(AlfaDiagram aDiagram,IAlfaDiagramObjectManager aManager){
			try{
				Init(aDiagram);
				GetBaseRef(aDiagram);
				AlfaSql sql = new AlfaSql(
					"MigrationLink","","");
				// The filter reads the baseRef field, not a value returned here, so it depends on
				// the Init and GetBaseRef calls just above.
				sql.Where = "Migration Contains "+baseRef.ToSqlString();
				
				AlfaRefArray self = Cntx.GetDataSet(sql).GetRowsReferences();
				migrationLinks = new RefHashArray(self);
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

				// A visible link outside migrationLinks is hidden at once. Otherwise the link is
				// hidden if its From node or its To node is hidden. For example, a migration link
				// whose To node is invisible ends up hidden.
				for(int i=0;i <aLinks.Count;i++){
					AlfaDiagramLink link = aLinks[i];
					if	( link .Visible && !migrationLinks.Contains(link.ObjRef)){
						link .Visible = false;
					}
					else if (link.From != null && ! link.From.Visible){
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
		
		
		[AlfaMethod("DiagramHandler","OnGetNodeSelector")]
		public virtual void OnGetNodeSelector(IAlfaDiagram aDiagram,IAlfaDiagramNode aNode, AlfaActionInfo anInfo){
			try{
				AlfaReference refBase = GetBaseRef(aDiagram);
				DiagramHandlerHelper.OnGetMigrationNodeSelector(Cntx,refBase,anInfo);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
		

		[AlfaMethod("DiagramHandler","OnCreateLink")]
		public void OnCreateInformationFlow(IAlfaDiagram aDiagram,IAlfaDiagramLink aLink){
			try{
				// Relies on baseRef having been set by an earlier rescan; failures are reported
				// through the diagram error state.
				DiagramHandlerHelper.OnCreateMigrationLink(Cntx,aLink,baseRef);
			}
			catch(Exception e){
				aDiagram.ErrorState.Set(e,AppError.Error);
			}
		}
	
				
		
		[AlfaMethod("DiagramHandler","OnGenerateNet")]
		public void OnGenerateNet(AlfaDiagram aDiagram, AlfaDiagramObject anObject,AlfaDiagramNetOptions anOptions){
			
			// There is no try/catch here, so the exception below and any other failure reach the
			// caller.
			AlfaReference refBase = GetBaseRef( aDiagram);
			DiagramEngineActionExecutor executor = new DiagramEngineActionExecutor((DiagramBaseEngine)aDiagram.Engine);
			executor.InitGenNet (anOptions);
			AlfaClass cl = Cntx.ModelSource.FindClassById(anObject.ObjRef.ClassId);	
			// Generation is refused when the clicked object's class has no connection definition
			// in the net options.
			if (executor.GenNetNodeConnections.Find(cl) == null){
				throw new Exception(SolTr.Translate("No connection items have been defined for the selected object."));
			}
			// Every connection in the options gets the same filter, so the generated net only
			// follows items of this migration.
			String extraFilter = "Migration Contains "+refBase.ToSqlString();
			
			for(int i = 0; i < anOptions.Connections.Count;i++){
				AlfaConnectionDescription info = anOptions.Connections[i];
				executor.GenNetNodeConnections.SetSqlFilter(info ,extraFilter);
			}
			executor.GenerateNet(anObject);
		}
	}
}
