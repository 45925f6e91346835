/*
 * Draws a horizontal compliance matrix for an IT master plan and its strategy. It can also work
 * from a map view, whose hidden objects are counted in the caption. CreateObjectMap builds the map
 * with display extras turned off. OnGetData places the items, removes per-cell duplicates, then
 * links items in the same cell that are joined by a migration completed by the map's end date.
 * CreateTransformationHash indexes those migrations by target, and each is kept as a
 * MigrationLink. These steps share the inherited map, mapRef and baseClassName, and
 * CreateMigrationLinks needs the map to exist because it reads EndDate.
 */
using System;
using System.Collections;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass( "PresentationObjectHandler" )]
	public class ITSM_StrategyComplianceReport : ITMap_Handler
	{
		public ITSM_StrategyComplianceReport()
		{
		}

		[AlfaMethod( "PresentationObjectHandler", "OnGetData" )]
		public virtual void OnGetData( AlfaMatrix anObject )
		{
			try
			{
				// Start time for the elapsed-time caption shown on large maps.
				DateTime startTime = DateTime.Now;

				Init( anObject );

				// A map that could not be built, or one with no states, ends processing; buttons
				// are set before the States check.
				map = CreateObjectMap( anObject );
				if( map == null )
					return;

				SetButtons( anObject );

				if( map.States == null )
					return;

				map.SetMapViewObjectFilter();

				if( baseClassName == "ITMapView" )
				{
					anObject.CaptionBarString = SolTr.Translate( "No objects are hidden."  );

					// For example, 3 hidden objects give the caption "3 objects are hidden."
					AlfaRefArray refs = Cntx.GetRefArrayValue( anObject.BaseReference, "HiddenObjects" );
					if( refs.Count != 0 )
						anObject.CaptionBarString = string.Format( SolTr.Translate( "{0} objects are hidden." ), refs.Count );
				}

				anObject.Orientation = POOrientation.Horizonatl;
				SetMatrixSize( anObject );

				bluePrintOffset = map.BluePrintOffset;
				CreateMapItems( anObject, AppViewMode.None, false, false, false, false );

				MatrixUtil mu = new MatrixUtil();
				// Duplicates are removed before links are drawn, so removed items get no links.
				RemoveEqualItems( anObject );

				CreateMigrationLinks( anObject );

				if( map.JoinItems )
				{
					// The layout is optimized before items are joined horizontally.
					mu.OptimizeLayoutHor( anObject, "UserData" );
					mu.JoinItemsHor( anObject, false );
				}

				anObject.IncludedItems = true;
				CreateLegend( anObject );
				
				// Keeps the hidden-object caption set above for map views; the timing text is shown only for
				// maps with more than 1000 states.
				if( baseClassName != "ITMapView" )
					anObject.CaptionBarString = "";
				// On large maps this replaces any caption, including the hidden-object text, with
				// the state count and elapsed time.
				if( map.States.Count > 1000 )
				{
					DateTime endTime = DateTime.Now;
					TimeSpan ts = endTime.Subtract( startTime );
					string timeCaption = ts.ToString();
					anObject.CaptionBarString = String.Format( SolTr.Translate( "The matrix contains {0} objects. The matrix was created in {1}." ), map.States.Count, timeCaption );
				}
			}
			catch( Exception x )
			{
				anObject.ErrorState.Set( x, AppError.Error );
			}
		}

		protected virtual ITMap CreateObjectMap( AlfaPresentationObject anObject )
		{
			// The master plan comes from the context, and the strategy from mapRef rather than the
			// base reference.
			AlfaReference refMasterPlan =	Cntx.GetRefValue( anObject.ContextReference, "ITMasterPlan" );
			AlfaReference refStrategy = Cntx.GetRefValue( mapRef, "ITStrategy" );

			ITMasterMap itMap = new ITMasterMap( Cntx, mapRef, refMasterPlan );

			// Read settings
			itMap.ReadSettings( anObject.ContextReference, null );
			itMap.StrategyRef = refStrategy;

			itMap.ShowTimeInfo = false;
			itMap.ShowServices = false;
			itMap.ShowNotepad = false;
			itMap.ShowBusinessAppraisal = false;
			// Aspects are ignored and all display extras are off, so the matrix shows only item
			// placement.
			itMap.IgnoreAspects = true;

			// The map view is applied before Read so that its filters affect loading.
			if( baseClassName == "ITMapView" )
				itMap.InitializeFromMapView( anObject.BaseReference );

			itMap.Read();

			return itMap;
		}

		protected override void SetButtons( AlfaPresentationObject anObject )
		{
			base.SetButtons( anObject );

			// Checks the base object's class directly, not baseClassName.
			if( Cntx.GetClassName( anObject.BaseReference ) == "ITMapView" )
			{
				AlfaButton button = anObject.FindButtonByName( "MapView" );
				if( button != null )
					button.Visible = true;
			}
		}

		public void RemoveEqualItems( AlfaMatrix anObject )
		{
			for( int c=anObject.FixedColCount; c<anObject.ColCount; c++ )
			{
				for( int r=anObject.FixedRowCount; r<anObject.RowCount; r++ )
				{
					AlfaMatrixCell cell = anObject.GetCell( r, c );
					// A new table for each cell: duplicates are removed only within one cell.
					Hashtable lookUp = new Hashtable();

					// Walks backward so RemoveAt never shifts items still to be visited. The
					// highest-index copy is kept: for A(x), B(y), C(x) of one class, C is seen
					// first and A is removed, leaving B, C.
					for( int i=cell.Items.Count-1; i>=0; i-- )
					{
						AlfaMatrixItem item = cell.Items[ i ];
						// Two items are equal when they have the same Reference1 and the same
						// class of Reference.
						string key = item.Reference1.ToRefString() + "_" + item.Reference.ClassId.ToString( System.Globalization.CultureInfo.InvariantCulture );
						if( lookUp.ContainsKey( key ) )
							cell.Items.RemoveAt( i );
						else
							lookUp[ key ] = item;
					}
				}
			}
		}

		public void CreateMigrationLinks( AlfaMatrix anObject )
		{
			Hashtable to = CreateTransformationHash( anObject );
			
			for( int c=anObject.FixedColCount; c<anObject.ColCount; c++ )
			{
				for( int r=anObject.FixedRowCount; r<anObject.RowCount; r++ )
				{
					AlfaMatrixCell cell = anObject.GetCell( r, c );
					// First pass groups the cell's items by Reference1, so the second pass can
					// find migration sources within the same cell.
					Hashtable from = new Hashtable();

					for( int i=0; i<cell.Items.Count; i++ )
					{
						AlfaMatrixItem item = cell.Items[ i ];
						AlfaReference fromRef = item.Reference1;
						if( fromRef == null )
							continue;
						
						AlfaMatrixItemArray items = (AlfaMatrixItemArray)from[fromRef];
						if( items == null )
						{
							items = new AlfaMatrixItemArray();
							from[ fromRef ] = items;
						}

						items.Add( item );
					}

					for( int i=0; i<cell.Items.Count; i++ )
					{
						AlfaMatrixItem item = cell.Items[ i ];
						AlfaReference fromRef = item.Reference1;
						if( fromRef == null )
							continue;

						// Migrations are keyed by their target, so this finds every migration into
						// this item's object.
						ArrayList migratesTo = (ArrayList)to[fromRef];
						if( migratesTo != null )
						{
							for( int j=0; j<migratesTo.Count; j++ )
							{
								MigrationLink link = (MigrationLink)migratesTo[j];
								AlfaMatrixItemArray fromItems = (AlfaMatrixItemArray)from[link.From];
								if( fromItems != null )
								{
									for( int k=0; k<fromItems.Count; k++ )
									{
										AlfaMatrixLink ml = new AlfaMatrixLink( fromItems[k], item );
										// One link is drawn from each source item in the cell to
										// this item, labeled with the completion date. For
										// example, two items of object P and a migration P→Q give
										// two links into Q's item.
										ml.Text = link.Date.ToShortDateString();
										anObject.Links.Add( ml );
									}
								}
							}
						}
					}
				}
			}
		}

		public void ResetCaptionAlignment( AlfaMatrix anObject )
		{
			for( int c=anObject.FixedColCount; c<anObject.ColCount; c++ )
			{
				for( int r=anObject.FixedRowCount; r<anObject.RowCount; r++ )
				{
					AlfaMatrixCell cell = anObject.GetCell( r, c );

					for( int i=0; i<cell.Items.Count; i++ )
					{
						AlfaMatrixItem item = (AlfaMatrixItem)cell.Items[ i ];
						if( item.HasChildren )
							item.CaptionAlignment = StringAlignment.Near;
					}
				}
			}
		}

		private Hashtable CreateTransformationHash( AlfaPresentationObject anObject )
		{
			DateTime compareDate = map.EndDate;

			Hashtable hash = new Hashtable();
			// Starts empty, so master plan migrations are still collected when there is no
			// strategy.
			AlfaRefArray refs = new AlfaRefArray();

			AlfaReference refMap = Cntx.GetRefValue( mapRef, "ITStrategy" );
			if( !refMap.IsEmpty )
				refs = Cntx.GetRefArrayValue( refMap, "Migrations" );

			AlfaReference refMasterPlan = Cntx.GetRefValue( mapRef, "ITMasterPlan" );
			if( !refMasterPlan.IsEmpty )
				refs.Adjoin( Cntx.GetRefArrayValue( refMasterPlan, "Migrations" ) );

			if( refs.Count == 0 )
				return hash;

			AlfaSql sql = new AlfaSql( "MigrationLink", "From,To,CompletionDate" );
			sql.Where = String.Format( "Migration IN {0}", refs.ToString_AQL() );
			AlfaDataSet ds = Cntx.GetDataSet( sql );

			AlfaRefArray activeMigrations = new AlfaRefArray();

			for( int i=0; i<ds.Count; i++ )
			{
				AlfaReference from = ds.GetReference( i, "From" );
				AlfaReference to = ds.GetReference( i, "To" );
				if( from.IsEmpty || to.IsEmpty )
					continue;

				DateTime completionDate = ds.GetDate( i, "CompletionDate" );
				// Migrations completed after the map's end date are skipped; if either date is
				// unset, the migration is kept.
				if( compareDate != DateTime.MinValue && completionDate != DateTime.MinValue && completionDate > compareDate )
					continue;

				activeMigrations.Adjoin( from );

				// Indexed by target reference; several migrations into one target share one list.
				ArrayList migrateTo = (ArrayList)hash[ to ];
				if( migrateTo == null )
				{
					migrateTo = new AlfaRefArray();
					hash[ to ] = migrateTo;
				}
				migrateTo.Add( new MigrationLink( from, to, completionDate ) );
			}

			return hash;
		}
	}

	public class MigrationLink : IComparable
	{
		AlfaReference from = AlfaReference.Empty;
		AlfaReference to = AlfaReference.Empty;
		DateTime date = DateTime.MinValue;

		public MigrationLink( AlfaReference aFrom, AlfaReference aTo, DateTime aDate )
		{
			from = aFrom;
			to = aTo;
			date = aDate;
		}

		public AlfaReference From
		{
			get	{ return from; }
			set	{ from = value; }
		}

		public AlfaReference To
		{
			get	{ return to; }
			set	{ to = value; }
		}

		public DateTime Date
		{
			get	{ return date; }
			set	{ date = value; }
		}

		/// <summary>
		/// Orders migrations by completion date only.
		/// </summary>
		public int CompareTo( object anObj )
		{
			MigrationLink ml = (MigrationLink)anObj;
			return this.date.CompareTo( ml.date );
		}
	}
}
