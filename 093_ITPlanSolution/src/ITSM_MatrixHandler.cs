/*
 * Builds a strategy matrix from the IT strategy that the base object references, and reacts to
 * clicks, edits and selector requests on that matrix. OnGetData reads the stored settings into the
 * inherited map field and then forces a flat XY layout. It then fills the matrix in a fixed order:
 * buttons, blueprint, size, items, colors, relationships, hints and legend. The create and add
 * handlers turn a clicked cell into data-area indexes and ask that same map to create a state
 * there, so they rely on an earlier OnGetData. Every handler stores exceptions in the presentation
 * object's error state instead of letting them propagate.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass( "PresentationObjectHandler" )]
  public class ITSM_MatrixHandler : ITMap_Handler
	{
		public ITSM_MatrixHandler()
		{
			// Keeps the state class name in the inherited bsClassName field; ITS_ComparisonReport
			// queries the same class.
			bsClassName = "StrategicBusinessSupport";
		}

		[AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
		public void OnGetData( AlfaMatrix anObject )
		{
			try
			{
				// Init is called before the map is built or any context value is read.
				Init( anObject );

				// Create map
				AlfaReference refStrategy = Cntx.GetRefValue( anObject.BaseReference, "ITStrategy" );
				map = new ITStrategyMap( Cntx, anObject.BaseReference, refStrategy );

				// Read settings
				map.ReadSettings( anObject.ContextReference, null );
				// These assignments come after ReadSettings, so they override stored settings: the
				// matrix always has one level on each axis, no aggregated states, no operational
				// or tactical support and no consolidation.
				map.AggregateStates = false;
				map.XLevel = 0;
				map.YLevel = 0;
				map.Axis = "XY";
				map.ShowOperationalBusinessSuport = false;
				map.ShowTacticalBusinessSupport = false;
				map.AppConsolidation = false;
				map.ICTConsolidation = false;

				// Read runs only after the overrides, so they shape the loaded states.
				map.Read();

				// SetButtons needs the map to exist, because it returns early on null and reads
				// ShowNotepad.
				SetButtons( anObject );
				map.ReadBluePrint();
				// The offset is copied only after ReadBluePrint has computed it.
				bluePrintOffset = map.BluePrintOffset;

				if( map.ShowBusinessAppraisal )
					ReadBusinessAppraisalIndicators();

				// The matrix is sized before items are placed into its cells.
				SetMatrixSize( anObject );

				bool xMove = map.IsXObjectMoveable();
				bool yMove = map.IsYObjectMoveable();
				CreateMapItems( anObject, anObject.ViewMode, xMove, yMove, map.ShowTimeInfo, map.ShowServices );

				// Create map color layout settings
				map.CrateCustomColorMap( anObject.BaseReference );
				// The custom color map is built first, then applied to the items just created.
				SetItemsCustomColor( anObject );

				ShowDirecrRelationships( anObject );

				CreateCellHints( anObject );

				CreateLegend( anObject );
			}
			catch( Exception x )
			{
				anObject.ErrorState.Set( x, AppError.Error );
			}
		}

		[AlfaMethod( "PresentationObjectHandler", "OnCreateInstance" )]
		public virtual void OnCreateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// Only this button creates an instance; other buttons leave anInfo.Instance
				// unchanged and, unlike OnAddInstance, are not passed to the base handler.
				if( anInfo.Button.Parameters == "StateObject_Strategic" )
				{
					AlfaMatrix matrix = (AlfaMatrix)anObject;
					// Converts grid coordinates to data coordinates: with 1 fixed column and 2
					// fixed rows, a click at column 3, row 2 gives colIndex 2, rowIndex 0. A click
					// in a header gives a negative index and rejects the action.
					int colIndex = anInfo.Column - matrix.FixedColCount;
					int rowIndex = anInfo.Row - matrix.FixedRowCount;
					if( colIndex < 0 || rowIndex < 0 )
						throw new AlfaSolutionException( SolTr.Translate( "Add the object by clicking in the matrix cell." ) );

					// The cast requires that OnGetData built the map as an ITStrategyMap.
					ITStrategyMap itMap = (ITStrategyMap)map;
					// The new state is tied to the base strategy so that it belongs to the
					// strategy shown.
					anInfo.Instance = itMap.CreateNewStateForVirtualObject( anInfo.Reference, colIndex, rowIndex );
					anInfo.Instance.PutValue( "ITStrategy", itMap.BaseStrategyRef );
				}
			}
			catch( Exception x )
			{
				anObject.ErrorState.Set( x, AppError.Error );
			}
		}

		[AlfaMethod( "PresentationObjectHandler", "OnAddInstance" )]
		public override void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				if( anInfo.Button.Parameters == "StateObject_Strategic" )
				{
					AlfaMatrix matrix = (AlfaMatrix)anObject;
					int colIndex = anInfo.Column - matrix.FixedColCount;
					int rowIndex = anInfo.Row - matrix.FixedRowCount;
					if( colIndex < 0 || rowIndex < 0 )
						throw new AlfaSolutionException( SolTr.Translate( "Invalid action" ) );

					// Same index rule as OnCreateInstance, but it uses the general CreateNewState,
					// with no strategy assignment.
					anInfo.Instance = map.CreateNewState( anInfo.Reference, colIndex, rowIndex );
				}
				else
					base.OnAddInstance( anObject, anInfo );
			}
			catch( Exception x )
			{
				anObject.ErrorState.Set( x, AppError.Error );
			}
		}

		[AlfaMethod( "PresentationObjectHandler", "OnBeforeEdit" )]
		public override void OnBeforeEdit( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				// For this action the edit targets the object held in the state's "Object"
				// property, and base handling is skipped.
				if( anInfo.Name == "ChangeICTOVirtualName" )
					anInfo.Reference = Cntx.GetRefValue( anInfo.Reference, "Object" );	// use base IT object rule
				else
					base.OnBeforeEdit( anObject, anInfo );
			}
			catch( Exception x )
			{
				anObject.ErrorState.Set( x, AppError.Error );
			}
		}

		[AlfaMethod( "PresentationObjectHandler", "OnGetSelector" )]
		public override void OnGetSelector( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				string methodName = anInfo.Button.Name;
				switch( methodName )
				{
					case "&SBS_ICTO":
						AlfaRefArray preferedICTObjects = Cntx.GetRefArrayValue( anObject.BaseReference, "PreferedObjects" );
						// Only preferred objects of the ICTObject class are kept here. If none
						// remain, SelectorInfo is left as received.
						preferedICTObjects.RemoveIfClass( Cntx.GetClassId( "ICTObject" ), false );
						if( preferedICTObjects.Count > 0 )
						{
							AlfaDataSet ds = Cntx.GetDataSet( preferedICTObjects, "ID,ShortName,Name", "Name,ShortName,ID" );
							ds.Caption = SolTr.Translate( "Preferred ICT Objects" );
							anInfo.SelectorInfo.DataSet = ds;
							anInfo.SelectorInfo.SelectableClasses.Set( "ICTObject" );
						}
						break;

					case "&SBS_ORG":
						AlfaRefArray preferedOrgObjects = Cntx.GetRefArrayValue( anObject.BaseReference, "PreferedObjects" );
						preferedOrgObjects.RemoveIfClass( Cntx.GetClassId( "OrgaUnit" ), false );
						if( preferedOrgObjects.Count > 0 )
						{
							AlfaDataSet ds = Cntx.GetDataSet( preferedOrgObjects, "ID,ShortName,Name", "Name,ShortName,ID" );
							ds.Caption = SolTr.Translate( "Preferred Organizations" );
							anInfo.SelectorInfo.DataSet = ds;
							anInfo.SelectorInfo.SelectableClasses.Set( "OrgaUnit" );
						}
						break;

					// Named buttons never reach the base handler; only unmatched ones do.
					default:
		        		base.OnGetSelector( anObject, anInfo );
		        		return;
				}
			}
			catch( Exception x )
			{
				anObject.ErrorState.Set( x, AppError.Error );
			}
		}

		/// <summary>
		/// When both buttons exist, exactly one is visible: Notepad when map.ShowNotepad is true,
		/// StrategicBS otherwise. With no map, the base buttons are not updated either.
		/// </summary>
		protected override void SetButtons( AlfaPresentationObject anObject )
		{
			if( map == null )
				return;

			AlfaButton button = null;
			button = anObject.FindButtonByName( "StrategicBS" );
			if( button != null )
				button.Visible = !map.ShowNotepad;

			button = anObject.FindButtonByName( "Notepad" );
			if( button != null )
				button.Visible = map.ShowNotepad;

			base.SetButtons( anObject );
		}
		
	}
}
