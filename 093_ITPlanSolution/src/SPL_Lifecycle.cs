/*
 * Draws a Gantt chart of lifecycles for a platform. If the platform has an ICT object, the chart
 * has one top row for that object. Every platform of the same class whose ICTObject contains that
 * object gets a row under it. When the option is on, each platform row also gets one child row per
 * catalog element. Lifecycle times for all shown references are fetched once into a hashtable,
 * which is handed to every FillGanttRow call. The catalog option is read from the context in
 * ReadGanttContext, is reflected in the button state, and is flipped in OnExecuteAction.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
	[ AlfaClass( "PresentationObjectHandler" ) ]
	public class SPL_Lifecycle : ObjectsTimeSchedule
	{
		/// <summary>
		/// Mirrors the context's "ShowCatalogElement" value. ReadGanttContext overwrites it on each
		/// OnGetData call.
		/// </summary>
		protected bool bShowCatalogElement = true;

		// ---------------------------------------------------

		public SPL_Lifecycle()
		{
		}

		//*********************************************

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData( AlfaPresentationGanttDiagram anObject )
		{
			try
			{
				string className = Cntx.GetClassName( anObject.BaseReference );

				ReadGanttContext( anObject );
				SetGanttButtonState( anObject );

				string resolution = Cntx.GetStrValue( anObject.ContextReference, "TimeStep" );
				anObject.GanttDiagram = null;

				// --- ICT

				AlfaDataSet ictDs = Cntx.GetDataSet( anObject.BaseReference, "ICTObject", "" );
				// When the base reference yields no ICTObject row, the method returns and leaves
				// GanttDiagram null.
				if( ictDs.Count == 0 ) return;

				AlfaDataSet ds = null;
				AlfaDataSet baseDs = Cntx.CreateDataSet( "", "" );
				AlfaDataSet ictDs2 = Cntx.CreateDataSet( "", "" );
				AlfaDataSet platformCatalogElementDs = null;
				AlfaDataSet catalogDs = null;

				// By default only the base platform is charted. When an ICT object is set, this
				// list is replaced by every object of the same class linked to that ICT object.
				AlfaRefArray platformRefArray = new AlfaRefArray( anObject.BaseReference );

				AlfaReference ictRef = ictDs.GetReference( 0, "ICTObject" );
				if( ! ictRef.IsEmpty )
				{
					baseDs = Cntx.GetDataSet( ictRef, "Name,StartDate,EndDate", "" );

					AlfaSql sql = new AlfaSql( className, "", "" );
					sql.Where = "ICTObject Contains " + ictRef.ToSqlString();
					platformRefArray = Cntx.GetDataSet( sql ).GetRowsReferences();
				}

				ds = Cntx.GetDataSet( platformRefArray, "Name,Version,ICTObject,StartDate,EndDate", "Name,Version" );
				ds.Rows.IndexOf( anObject.BaseReference );

				// Finds catalog elements whose Platform matches any of the listed platforms, then
				// loads the names of their distinct catalogs in a single query.
				if( bShowCatalogElement )
				{
					AlfaSql sql = new AlfaSql( "PlatformCatalogElement", "StartDate,EndDate,Catalog,Platform" );
					sql.Where = "Platform ContainsOR " + platformRefArray.ToSqlString();
					platformCatalogElementDs = Cntx.GetDataSet( sql );
					if( platformCatalogElementDs.Count > 0 )
					{
						AlfaRefArray tmpArray = platformCatalogElementDs.GetColumnRefArray( "Catalog" );
						tmpArray.RemoveDuplications();

						catalogDs = Cntx.GetDataSet( tmpArray, "Name", "Name" );
					}
				}

				anObject.GanttDiagram = null;
				string diagramName = "";
				SolutionCommonUtil.CreateDefaultGanttDiagram( Cntx, anObject, diagramName, resolution, AlfaGanttStyle.DetailedGantt );
				AlfaGanttDiagram itsDiagram = anObject.GanttDiagram;

				// Gathers every shown reference so that lifecycle times come from one lookup.
				AlfaRefArray allRefs = ds.GetRowsReferences();
				allRefs.RemoveDuplications();
				if( baseDs != null && baseDs.Count > 0 )			allRefs.Adjoin( baseDs.GetRowsReferences() );
				if( ictDs2 != null && ictDs2.Count > 0 )			allRefs.Adjoin( ictDs2.GetRowsReferences() );
				if( platformCatalogElementDs != null && platformCatalogElementDs.Count > 0 )	allRefs.Adjoin( platformCatalogElementDs.GetRowsReferences() );

				System.Collections.Hashtable timesTable = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash( Cntx, allRefs );

				AlfaRefImage refImage = null;
				AlfaGanttDiagramRow itprow = null;

				// The ICT object row, when present, is the top row, and the platform rows nest
				// under it. Without it, the platform rows are top-level.
				if( baseDs.Count > 0 )
				{
					GetLifeCycleDef( baseDs[ 0 ].Reference.ClassId );
					refImage = baseDs.GetRefImage( 0, "Name", " " );
					itprow = itsDiagram.CreateRow( refImage );
					objectColors.SetGanttRowStyle( itprow, refImage.Reference );

					DateTime startDate = baseDs.GetDate( 0, "StartDate" );
					DateTime endDate = baseDs.GetDate( 0, "EndDate" );

					ObjectLifeCycleManagerHelper.FillGanttRow( Cntx, itprow, refImage.Reference, startDate, endDate, timesTable, true );
				}

				for( int i = 0; i < ds.Count; i++ )
				{
					GetLifeCycleDef( ds[ i ].Reference.ClassId );

					refImage = ds.GetRefImage( i, "Name,Version", " v." );
					string name = refImage.Image;

					AlfaGanttDiagramRow startRow = null;

					if( itprow == null )
						startRow = itsDiagram.CreateRow( refImage );
					else
						startRow = itprow.CreateRow( refImage );

					objectColors.SetGanttRowStyle( startRow, refImage.Reference );

					DateTime startDate = ds.GetDate( i, "StartDate" );
					DateTime endDate = ds.GetDate( i, "EndDate" );

					ObjectLifeCycleManagerHelper.FillGanttRow( Cntx, startRow, ds[i].Reference, startDate, endDate, timesTable, true );

					if( bShowCatalogElement )
					{
						// When no catalog elements were found, this loop runs zero times, so the
						// null catalogDs is never read.
						for( int j = 0; j < platformCatalogElementDs.Count; j++ )
						{
							AlfaReference catElemRef = platformCatalogElementDs[ j ].Reference;

							AlfaReference platformRef = platformCatalogElementDs.GetReference( j, "Platform" );

							if( platformRef.Equals( startRow.RefImage.Reference ) )
							{
								GetLifeCycleDef( platformRef.ClassId );

								platformRef = platformCatalogElementDs.GetReference( j, "Catalog" );
								int k = catalogDs.Rows.IndexOf( platformRef );

								if( k != -1 )
								{
									// The child row label is "<platform label> - <catalog name>",
									// for example "Base v.2 - Main". Elements whose catalog is
									// missing from catalogDs are skipped.
									refImage = new AlfaRefImage( catElemRef, name + " - " + catalogDs.GetString( k, "Name" ) );

									startDate = platformCatalogElementDs.GetDate( j, "StartDate" );
									endDate = platformCatalogElementDs.GetDate( j, "EndDate" );

									AlfaGanttDiagramRow childRow = null;
									childRow = startRow.CreateRow( refImage );
									objectColors.SetGanttRowStyle( childRow, catElemRef );

									ObjectLifeCycleManagerHelper.FillGanttRow( Cntx, childRow, refImage.Reference, startDate, endDate, timesTable, true );
								}
							}
						}
					}
				}

				// Runs only after all rows exist, so the diagram bounds, milestones and legend
				// cover them.
				AdjustDiagramBeginEnd( anObject );
				if( bShowEnterpriseMilestones )
					CreateEnterpriseMilestones( anObject );
				CreateGanttLegend( anObject );
			}
			catch( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		//**************************************************

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
		}

		//**************************************************

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			try
			{
				if( anInfo.Name == "ShowCatalogElements" )
				{
					// Writes the negated stored value back to the context and refreshes it. The
					// field keeps the old value until ReadGanttContext runs again.
					bShowCatalogElement = Cntx.GetBoolValue( anObject.ContextReference, "ShowCatalogElement" );
					Cntx.PutValue( anObject.ContextReference, "ShowCatalogElement", ! bShowCatalogElement );
					anObject.View.UpdateContextInstance();
				}
				else
				{
					base.OnExecuteAction( anObject, anInfo );
				}
			}
			catch( Exception ex )
			{
				anObject.ErrorState.Set( ex, AppError.Error );
			}
		}

		protected override void ReadGanttContext( AlfaPresentationObject anObject )
		{
			base.ReadGanttContext( anObject );
			// Loads the catalog option after the base class has read its own context settings.
			bShowCatalogElement = Cntx.GetBoolValue( anObject.ContextReference, "ShowCatalogElement" );
		}

		protected override void SetGanttButtonState( AlfaPresentationObject anObject )
		{
			base.SetGanttButtonState( anObject );
			// Keeps the toggle button's checked state in step with the option just read.
			anObject.SetButtonCheckState( "ShowCatalogElements", bShowCatalogElement );
		}
	}
}
