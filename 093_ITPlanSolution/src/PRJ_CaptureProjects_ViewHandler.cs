/*
 * Drives a project capture view: on entry it binds the view's context instance and a project
 * manager, then fills a kind list, a status list and a role-type list for controls. The kind
 * stored as Stereotype on the context instance links them: GetStereotypes picks it or falls back
 * to a default, and the status and role lists build the class name "Project:" plus that kind.
 * OnEnterView must run before the list handlers, since they use cntxInst and mngr set there. Each
 * list handler writes its resulting selection back to the context instance and reports exceptions
 * through the view's error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
namespace ITPlanSolution {
	[AlfaClass( "ViewHandler" )]
	public class PRJ_CaptureProjects_ViewHandler:ARTIFACT_CaptureObjects_ViewHandler {
		protected ProjectManager mngr;
		protected AlfaInstance cntxInst;
		public PRJ_CaptureProjects_ViewHandler() {
		}
		
		/* ------------------- Methods ------------------- */
		
		[AlfaMethod( "ViewHandler", "OnEnterView" )]
		public void OnEnterView( IAlfaView aView ) {
			cntxInst = Cntx.GetInstance( aView.ContextReference );
			mngr = new ProjectManager( Cntx );
			mngr.Init();
			IAlfaControl ctrl= null;
			// Context arguments fix the kind: the kind control is hidden so it cannot be changed,
			// and the argument is stored as Stereotype.
			if ( aView.ContextArgs != "" ) {
				ctrl = aView.FindControlByProperty("Stereotype");
				if ( ctrl != null )
					ctrl.Visible = false;
				cntxInst.PutValue( "Stereotype", aView.ContextArgs );
			}
			ctrl = aView.FindControlByProperty( "RightsInheritence" );
			// Rights inheritance is forced to false when the control is absent or the rights
			// manager supports neither inheritance nor propagation; the control is also disabled
			// when it exists.
			if ( ( ctrl == null ) || ( !Cntx.RightsManager.ManagerDef.Inheritance &&
				!Cntx.RightsManager.ManagerDef.Propagation) ) {
				Cntx.PutValue( aView.ContextReference,"RightsInheritence", false );
				if ( ctrl != null )
					ctrl.Enabled = false;
			}
		}

		[AlfaMethod( "ViewHandler", "OnGetControlData" )]
		public void GetStereotypes( IAlfaView aView, IAlfaControl aCtrl ) {
			try {
				// Without a Project class in the model, no list is built and the control's data
				// set is left as it was.
				if ( Cntx.ModelSource.FindClassByName( "Project" ) == null ) {
					return;
				}
				string stereotype = Cntx.GetStrValue( cntxInst, "Stereotype" );
				AlfaDataSet ds = Cntx.CreateDataSet( "", "" );
				ds.AddColumn( "Name", AlfaValueType.String, false );
				bool bSelected = false;
				int iDefaultIndex= 0;
				bool bDefaultFound = false;
				ProjectStereotypeArray aStereotypes = mngr.GetAllStereotypes();
				for ( int i = 0; i < aStereotypes.Count; ++i ) {
					ProjectStereotype stereotypeDef = aStereotypes[i];
					string cls = "Project:" + stereotypeDef.Name;
					// Kinds whose class "Project:Name" is not searchable are skipped, so row
					// indexes count only the listed kinds.
					if ( !Cntx.ModelSource.Solution.IsClassSearchable( cls ) ) {
						continue;
					}
					ds.AddEmptyRow();
					ds.PutValue( ds.Count - 1, "Name", stereotypeDef.Name );
					ds[ds.Count-1][0].TranslatedDatum = AlfaCore.Tr.TranslateMM( stereotypeDef.Caption );
					// Only the first kind flagged as default for capture is used, also when it is
					// at row 0; with no flagged kind, row 0 is the fallback.
					if ( ( stereotypeDef.IsDefaultForCapture == true ) && !bDefaultFound ) {
						iDefaultIndex = ds.Count - 1;
						bDefaultFound = true;
					}
					if ( stereotype == stereotypeDef.Name ) {
						ds[ds.Count-1].IsSelected = true;
						bSelected = true;
					}
				}
				// An empty list leaves both the control and the stored kind unchanged.
				if ( ds.Count == 0 ) {
					return;
				}
				// A stored kind that matched no row is replaced by the default row; for example,
				// rows A, B (flagged default) and C with stored kind X select B and store "B".
				if ( !bSelected ) {
					Cntx.PutValue( cntxInst, "Stereotype", ds[iDefaultIndex].GetString( 0, false ) );
					ds.Select( iDefaultIndex, true );
				}
				aCtrl.DataSet = ds;
			}
			catch ( Exception ex ) {
				aView.ErrorState.Set( ex, AppError.Error );
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetControlData" )]
		public void OnGetStatusSet( IAlfaView aView, IAlfaControl aCtrl ) {
			try {
				string strCls = Cntx.GetStrValue( cntxInst, "Stereotype" );
				strCls = "Project:" + strCls;
				AlfaStrArray strSet = Cntx.ReleaseStatusManager.GetObjectAllStatuses( strCls );
				AlfaDataSet ds = Cntx.CreateStringDataSet(strSet, false, false, false);
				CommonUtil.TranslateMMDataSet(ds);
				
				strCls = Cntx.GetStrValue( cntxInst, "Statuses", false );
				AlfaStrArray selSet = new AlfaStrArray();
				selSet.SetFromText( strCls );
				// Only stored statuses that are still valid for the current kind get selected; the
				// selected rows then replace the stored value, so stale statuses drop out, and an
				// empty result clears it.
				for ( int i = 0; i < selSet.Count; ++i ) {
					if ( strSet.Contains( selSet[i] ) ) {
						ds.Select( selSet[i], true );
					}
				}
				strSet = new AlfaStrArray();
				for( int i = 0; i < ds.Count; i++ ) {
					if ( ds[i].IsSelected ) {
						strSet.Add( ds[i].GetString( 0, false ) );
					}
				}
				if ( strSet.Count == 0 ) {
					cntxInst.ClearValue( "Statuses", false );
				}
				else {
					cntxInst.PutValue( "Statuses", strSet );
				}
				aCtrl.DataSet = ds;
			}
			catch ( Exception ex ) {
				aView.ErrorState.Set( ex, AppError.Error );
			}
		}
		
		[AlfaMethod("ViewHandler", "OnGetControlData" )]
		public void OnGetRoleSet( IAlfaView aView, IAlfaControl aCtrl ) {
			try {
				string strCls = Cntx.GetStrValue( cntxInst, "Stereotype" );
				strCls = "Project:" + strCls;
				AlfaRefArray roleTypes = ( new ClassConfigurationManager ( Cntx ) ).GetConfRefArray( strCls, "RoleTypes" );
				AlfaDataSet ds = Cntx.GetDataSet( roleTypes, "Name", "Name" );
				AlfaRefArray selSet = Cntx.GetRefArrayValue( cntxInst, "RoleTypes" );
				// Stored role types are reselected, then the stored value is rebuilt from the rows
				// that end up selected for this kind.
				for ( int i = 0; i < selSet.Count; ++i ) {
					ds.Select( selSet[i], true );
				}
				AlfaRefArray arr = new AlfaRefArray();
				for( int i = 0; i < ds.Count; i++ ) {
					if ( ds[i].IsSelected ) {
						arr.Add( ds[i].Reference );
					}
				}
				cntxInst.PutValue( "RoleTypes", arr );
				aCtrl.DataSet = ds;
			}
			catch ( Exception ex ) {
				aView.ErrorState.Set( ex, AppError.Error );
			}
		}
	}
}
