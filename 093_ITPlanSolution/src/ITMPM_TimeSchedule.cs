/*
 * Shows map states as a three-level Gantt tree, with levels chosen by the stored arrangement.
 * OnGetData builds the map and drops tactical rows when these are hidden. It sorts the states with
 * ITMapStateComparer and collects a display image for each X, Y and state object. It then walks
 * the sorted rows, adding a parent for each change at level one and a child for each change at
 * level two. Each state becomes a leaf filled with life-cycle bars. OnExecuteAction stores the
 * arrangement and sort choices and refreshes the view. SetButtons shows those stored values on the
 * View menu.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass ( "PresentationObjectHandler" )]
	public class ITMPM_TimeSchedule : ITMap_Handler
	{
		public ITMPM_TimeSchedule()
		{
		}

		[AlfaMethod ( "PresentationObjectHandler", "OnGetData" )]
		public virtual void OnGetData( AlfaPresentationGanttDiagram anObject )
		{
			try
			{
				Init( anObject );
				// this.map is assigned here, before anything below reads map.States.
				this.map = CreateMap( anObject );
				SetButtons( anObject );
				AlfaDataSet states = map.States;

				if ( AlfaDataSet.IsNullOrEmpty( states ) )
					return;
				if ( !map.ShowTacticalBusinessSupport )
					ITMap.RemoveTacticalBusinessSupport( this.Cntx, states );

				ClearGanttHashes();
				ReadGanttContext( anObject );
				SetGanttButtonState( anObject );
				SolutionCommonUtil.CreateDefaultGanttDiagram( this.Cntx, anObject, "", map.TimeStep, AlfaGanttStyle.DetailedGantt );

				// For example, the arrangement "XYO" gives the levels XObject, YObject, Object.
				AlfaStrArray arrangementLevels = GetArrangementLevels( map.Arrangement );
				string level1 = arrangementLevels[0];
				string level2 = arrangementLevels[1];
				string level3 = arrangementLevels[2];
				ITMapStateComparer comparer = new ITMapStateComparer( map, arrangementLevels );
				// The sort makes rows that share a level-one or level-two reference adjacent. The
				// walk below starts a new parent only when a reference changes, so unsorted rows
				// would repeat parents.
				map.States.Rows.Sort( comparer );

				AlfaRefArray rows = map.States.GetRowsReferences();
				Hashtable lifeCycleHash = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash( this.Cntx, rows );
				// Images are looked up by reference. X and Y objects are added first, then any
				// state Object not yet present, named from ObjectName.
				AlfaRefImageArray objRefImages = new AlfaRefImageArray( 200 );
				AlfaRefImage objRefImage = null;

				for ( int i = 0; i < map.XObjects.Count; i++ )
				{
					objRefImage = map.XObjects.GetRefImage( i );
					objRefImages.Add( objRefImage );
				}
				for ( int i = 0; i < map.YObjects.Count; i++ )
				{
					AlfaReference aRef = map.YObjects[i].Reference;
					objRefImage = map.YObjects.GetRefImage( i );
					objRefImages.Add( objRefImage );
				}
				for ( int i = 0; i < map.States.Count; i++ )
				{
					AlfaReference aRef = map.States.GetReference( i, "Object" );
					if ( !objRefImages.Contains( aRef ) )
					{
						string name = map.States.GetString( i, "ObjectName" );
						objRefImage = new AlfaRefImage( aRef, name );
						objRefImages.Add( objRefImage );
					}
				}

				AlfaReference lastLevel1 = AlfaReference.Empty;
				AlfaReference lastLevel2 = AlfaReference.Empty;
				AlfaReference lastLevel3 = AlfaReference.Empty;

				AlfaGanttDiagramRow rowL1 = null, rowL2 = null, rowL3 = null;

				int index = -1;
				if ( map.States.Count > 0 )
				{
					// Rows with an empty level-one reference, or with no image for it, are
					// skipped. lastLevel2 is reset on each new level-one row, so the same
					// level-two reference under a new parent gets its own child.
					for ( int i = 0; i < map.States.Count; i++ )
					{
						AlfaReference aRef = map.States.GetReference( i, level1 );
						if ( aRef.IsEmpty )
							continue;
						if ( lastLevel1.IsEmpty || !lastLevel1.Equals( aRef ) )
						{
							index = objRefImages.IndexOf( aRef );
							if ( index == -1 )
								continue;
							lastLevel1 = aRef;
							lastLevel2 = AlfaReference.Empty;
							rowL1 = anObject.GanttDiagram.CreateRow( (AlfaRefImage)objRefImages[index] );
							this.objectColors.SetGanttRowStyle( rowL1, rowL1.RefImage.Reference );
						}
						aRef = map.States.GetReference( i, level2 );
						if ( !aRef.IsEmpty )
						{
							if ( lastLevel2.IsEmpty || !lastLevel2.Equals( aRef ) )
							{
								index = objRefImages.IndexOf( aRef );
								if ( index == -1 )
									continue;
								lastLevel2 = aRef;
								rowL2 = rowL1.CreateRow( (AlfaRefImage)objRefImages[index] );
								objectColors.SetGanttRowStyle( rowL2, rowL2.RefImage.Reference );
							}
							aRef = map.States.GetReference( i, level3 );
							if ( !aRef.IsEmpty )
							{
								index = objRefImages.IndexOf( aRef );
								if ( index != -1 )
								{
									// The leaf uses the state row's own reference with the
									// level-three image text. Leaves are never merged, so each
									// state gets its own row.
									objRefImage = new AlfaRefImage( map.States[i].Reference, ((AlfaRefImage)objRefImages[index]).Image );
									rowL3 = rowL2.CreateRow( objRefImage );
									objectColors.SetGanttRowStyle( rowL3, rowL3.RefImage.Reference );
									DateTime startDate = map.States.GetDate( i, "StartDate" );
									DateTime endDate = map.States.GetDate( i, "EndDate" );
									ObjectLifeCycleManagerHelper.FillGanttRow( this.Cntx, rowL3, objRefImage.Reference, startDate, endDate, lifeCycleHash, true );
								}
							}
						}
					}
				}

				// The map's range is used only when both dates are set; otherwise the layout is
				// fitted to the content. A span under 10 days is then stretched to 12 months, so
				// Begin 1 Jan and End 5 Jan give End 1 Jan of the next year.
				if ( ( map.StartDate != DateTime.MinValue )
					 && ( map.EndDate != DateTime.MinValue ) )
				{
					anObject.GanttDiagram.Begin = map.StartDate;
					anObject.GanttDiagram.End = map.EndDate;
				}
				else
					AlfaGanttDiagramHelper.AdjustLayout( anObject.GanttDiagram );
				TimeSpan span = anObject.GanttDiagram.End.Subtract( anObject.GanttDiagram.Begin );
				if ( span.Days < 10 )
					anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths( 12 );
				if ( bShowEnterpriseMilestones )
					CreateEnterpriseMilestones( anObject );
				CreateGanttLegend( anObject );
			} catch ( Exception e ) { anObject.ErrorState.Set( e ); }
		}

		[AlfaMethod ( "PresentationObjectHandler", "OnExecuteAction" )]
		public override void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			// The base handler runs first, outside the try.
			base.OnExecuteAction( anObject, anInfo );
			try
			{
				// Every branch stores a setting, sets bClearSettings and calls
				// UpdateContextInstance. For example, "Arrangement_XYO" stores "XYO". The IndexOf
				// == 0 test requires the prefix to be at the start of the name.
				switch ( anInfo.Name )
				{
					case "SortByDate":
						this.Cntx.PutValue( anObject.ContextReference, "SortByDate", true );
						bClearSettings = true;
						anObject.View.UpdateContextInstance();
						break;
					case "SortByName":
						this.Cntx.PutValue( anObject.ContextReference, "SortByDate", false );
						bClearSettings = true;
						anObject.View.UpdateContextInstance();
						break;
					default:
						if ( anInfo.Name.IndexOf( "Arrangement_" ) == 0 )
						{
							string strValue = anInfo.Name.Replace( "Arrangement_", "" );
							this.Cntx.PutValue( anObject.ContextReference, "Arrangement", strValue );
							bClearSettings = true;
							anObject.View.UpdateContextInstance();
						}
						break;
				}
			}
			catch ( Exception ex )
			{
				anObject.ErrorState.Set( ex );
			}
		}

		/// <summary>
		/// Settings are read first, so the assignments after them take precedence: states are not
		/// aggregated, both levels are 0, the life cycle is read and there is no strategy. Read
		/// runs last.
		/// </summary>
		protected virtual ITMap CreateMap( AlfaPresentationObject anObject )
		{
			ITMap newMap = ITMap.CreateITMap( Cntx, anObject.BaseReference );
			newMap.ReadSettings( anObject.ContextReference );
			newMap.AggregateStates = false;
			newMap.XLevel = 0;
			newMap.YLevel = 0;
			newMap.ReadLifeCycle = true;
			newMap.StrategyRef = AlfaReference.Empty;
			newMap.Read();
			return newMap;
		}

		/// <summary>
		/// Runs only when a View button exists. It unchecks every Arrangement_ item and then checks
		/// the stored one, using "OXY" when none is stored. The two sort buttons show opposite
		/// states.
		/// </summary>
		protected override void SetButtons( AlfaPresentationObject anObject )
		{
			base.SetButtons( anObject );
			AlfaButton viewButton = anObject.RootButton.FindButtonByName( "View" );
			if ( viewButton != null )
			{
				for ( int i = 0; i < viewButton.MenuItems.Count; i++ )
				{
					AlfaButton button = viewButton.MenuItems[i];
					if ( button.Name.StartsWith( "Arrangement_" ) )
						button.Checked = false;
				}
				string arrangement = this.Cntx.GetStrValue( anObject.ContextReference, "Arrangement" );
				if ( arrangement == "" )
					arrangement = "OXY";
				anObject.SetButtonCheckState( "Arrangement_" + arrangement, true );
				bool sortByDate = this.Cntx.GetBoolValue( anObject.ContextReference, "SortByDate" );
				anObject.SetButtonCheckState( "SortByDate", sortByDate );
				anObject.SetButtonCheckState( "SortByName", !sortByDate );
			}
		}

		/// <summary>
		/// Turns a three-letter code of O, X and Y into column names. Any code that is not three
		/// letters long, or that does not yield exactly three levels, falls back to Object,
		/// XObject, YObject. For example, "OX" or "ABC" gives that default.
		/// </summary>
		protected AlfaStrArray GetArrangementLevels( string anArrangement )
		{
			AlfaStrArray levels = new AlfaStrArray();
			if ( anArrangement.Length == 3 )
			{
				for ( int i = 0; i < 3; i++ )
				{
					if ( anArrangement[i] == 'O' )
						levels.Adjoin( "Object" );
					if ( anArrangement[i] == 'X' )
						levels.Adjoin( "XObject" );
					if ( anArrangement[i] == 'Y' )
						levels.Adjoin( "YObject" );
				}
			}
			if ( levels.Count != 3 )
			{
				levels.Clear();
				levels.Add( "Object" );
				levels.Add( "XObject" );
				levels.Add( "YObject" );
			}
			return levels;
		}
	}
}
