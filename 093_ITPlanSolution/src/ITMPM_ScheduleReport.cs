/*
 * Builds matrix items for an IT map, marks each item's compliance with an IT strategy, and
 * provides date helpers for yearly, quarterly and monthly time steps. CreateLegend and CreateItem
 * use the same three compliance colours, and both add compliance content only when dsStrategy is
 * set. The Rescan methods change map.States in place. RescanDataSet filters and sorts the rows and
 * attaches an ICTObject to application rows, which CreateItem reads. RescanOrganizations and
 * RescanProcesses fill a YObjects column, which GetObjectsForTimePeriod then filters on.
 * OnBeforeNavigate passes the map settings and selectedRef to the report being opened as globals.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Threading;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass ( "PresentationObjectHandler" )]
	public class ITMPM_ScheduleReport : ITMap_Handler
	{
		/// <summary>
		/// Strategy rows with XObject, YObject and Object columns, read by CreateItem. While it is
		/// null, CreateLegend leaves out the compliance group and CreateItem adds no marker.
		/// Nothing in this file assigns it.
		/// </summary>
		protected AlfaDataSet dsStrategy = null;
		/// <summary>
		/// CreateLegend assigns this font as the matrix DecorationFont.
		/// </summary>
		protected Font decorFont = new Font( "Wingdings", 10, FontStyle.Bold );
		/// <summary>
		/// The three compliance colours below are shared by the legend and the CreateItem markers.
		/// Green means the item's object matches a strategy row for its cell. Orange means the cell
		/// has no strategy row at all. Red means the cell has strategy rows but none of them
		/// matches.
		/// </summary>
		protected Color strategyColor = Color.Green;
		protected Color nonStrategyColor = Color.Red;
		protected Color undefStrategyColor = Color.Orange;
		/// <summary>
		/// Passed as the XObject or YObject global on navigation. Nothing in this file changes it
		/// from Empty.
		/// </summary>
		protected AlfaReference selectedRef = AlfaReference.Empty;

		public ITMPM_ScheduleReport()
		{
		}

		/// <summary>
		/// Builds a vertical legend. It has a four-column group with the Strategy, Tactic and
		/// Operation colours from the map definition. When dsStrategy is set, it adds a
		/// three-column compliance group that uses the same colour fields as CreateItem, each
		/// paired with DarkGray.
		/// </summary>
		public override AlfaPOLegend CreateLegend( AlfaMatrix anObject )
		{
			anObject.DecorationFont = decorFont;
			ITMapDef mapDef = ITMapDef.CreateMapDef( this.Cntx );

			AlfaPOLegend legend = anObject.CreateLegend();
			legend.Layout = AlfaPOLegendLayoutType.Vertical;

			AlfaPOLegendGroup bsGroup = legend.CreateGroup();
			bsGroup.Text = SolTr.Translate( "Business Supports" );
			bsGroup.ColumnCount = 4;
			bsGroup.CreateRectangle( SolTr.Translate( "Strategy" ), mapDef.GetStrategy_BColor( anObject ) );
			bsGroup.CreateRectangle( SolTr.Translate( "Tactic" ), mapDef.GetTactic_BColor( anObject ) );
			bsGroup.CreateRectangle( SolTr.Translate( "Operation" ), mapDef.GetOperation_BColor( anObject ) );

			if ( this.dsStrategy != null )
			{
				AlfaPOLegendGroup strategyGroup = legend.CreateGroup();
				strategyGroup.Text = SolTr.Translate( "IT Strategy Compliance" );
				strategyGroup.ColumnCount = 3;
				strategyGroup.CreateRectangle( SolTr.Translate( "Compliant with IT Strategy" ), strategyColor, Color.DarkGray );
				strategyGroup.CreateRectangle( SolTr.Translate( "IT Strategy Not Defined" ), undefStrategyColor, Color.DarkGray );
				strategyGroup.CreateRectangle( SolTr.Translate( "Not Compliant with IT Strategy" ), nonStrategyColor, Color.DarkGray );
			}
			return legend;
		}

		/// <summary>
		/// Empty here, so this handler supplies no matrix data unless a subclass overrides it.
		/// </summary>
		[AlfaMethod ( "PresentationObjectHandler", "OnGetData" )]
		public virtual void OnGetData( AlfaMatrix anObject )
		{
		}

		[AlfaMethod ( "PresentationObjectHandler", "OnBeforeNavigate" )]
		public override void OnBeforeNavigate( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
		{
			// The base call sits outside the try, so its exceptions propagate instead of going to
			// ErrorState.
			base.OnBeforeNavigate( anObject, anInfo );
			try
			{
				// All four report actions set the same globals. The Proc* actions pass the
				// selection as XObject and the Org* actions pass it as YObject. Any other action
				// name sets nothing.
				switch ( anInfo.Name )
				{
					case "ProcAppOrgReport":
						anObject.Globals["ITMap"] = anObject.BaseReference;
						anObject.Globals["XObject"] = this.selectedRef;
						anObject.Globals["XClass"] = this.map.XClass;
						anObject.Globals["YClass"] = this.map.YClass;
						anObject.Globals["StartDate"] = this.map.StartDate;
						anObject.Globals["EndDate"] = this.map.EndDate;
						anObject.Globals["Relevance"] = this.map.Relevance;
						break;
					case "ProcOrgAppReport":
						anObject.Globals["ITMap"] = anObject.BaseReference;
						anObject.Globals["XObject"] = this.selectedRef;
						anObject.Globals["XClass"] = this.map.XClass;
						anObject.Globals["YClass"] = this.map.YClass;
						anObject.Globals["StartDate"] = this.map.StartDate;
						anObject.Globals["EndDate"] = this.map.EndDate;
						anObject.Globals["Relevance"] = this.map.Relevance;
						break;
					case "OrgAppProcReport":
						anObject.Globals["ITMap"] = anObject.BaseReference;
						anObject.Globals["YObject"] = this.selectedRef;
						anObject.Globals["XClass"] = this.map.XClass;
						anObject.Globals["YClass"] = this.map.YClass;
						anObject.Globals["StartDate"] = this.map.StartDate;
						anObject.Globals["EndDate"] = this.map.EndDate;
						anObject.Globals["Relevance"] = this.map.Relevance;
						break;
					case "OrgProcAppReport":
						anObject.Globals["ITMap"] = anObject.BaseReference;
						anObject.Globals["YObject"] = this.selectedRef;
						anObject.Globals["XClass"] = this.map.XClass;
						anObject.Globals["YClass"] = this.map.YClass;
						anObject.Globals["StartDate"] = this.map.StartDate;
						anObject.Globals["EndDate"] = this.map.EndDate;
						anObject.Globals["Relevance"] = this.map.Relevance;
						break;
				}
			} catch ( Exception e ) { anObject.ErrorState.Set( e ); }
		}

		/// <summary>
		/// Does nothing when States is null or empty. Otherwise it removes retired and tactical
		/// rows according to the map flags, then sorts the remaining rows by ObjectName before the
		/// application lookup.
		/// </summary>
		protected void RescanDataSet()
		{
			if ( AlfaDataSet.IsNullOrEmpty( map.States ) )
				return;
			if ( !map.ShowRetiredBS )
				ITMap.RemoveRetiredBusinessSupport( this.Cntx, map.States );
			if ( !map.ShowTacticalBusinessSupport )
				ITMap.RemoveTacticalBusinessSupport( this.Cntx, map.States );

			map.States.SortColumns.Clear();
			map.States.SortColumns.Add( "ObjectName" );
			map.States.Sort();
			AlfaRefArray apps = map.States.GetColumnRefArray( "Object" );
			// After RemoveIfClass, only application references are looked up. The loop below also
			// skips rows whose Object class is not iApp.
			apps.RemoveIfClass( iApp, false );
			// The column is added before the count check, so ICTObject exists even when there are
			// no applications to look up.
			map.States.AddColumn( "ICTObject", AlfaValueType.Reference );
			if ( apps.Count <= 0 )
				return;
			// Removing duplicates means the IN list names each reference only once.
			apps.RemoveDuplications();
			// A single query fetches ICTOBJECT for every application. REFSTR is compared with
			// reference strings, which is why the hash lookup below keys on anObject.ToString().
			string sql = string.Format( "SELECT REFSTR REF, ICTOBJECT ICTO FROM APPLICATION WHERE REFSTR IN {0}",
				apps.ToString_NativeSql() );
			AlfaDataSet appIctDs = this.Cntx.ModelSource.GetDataSetSql( sql );
			if ( AlfaDataSet.IsNullOrEmpty( appIctDs ) )
				return;
			// Maps each REF string to the indexes of the rows that hold it. Only the first index
			// is used, so if an application returns several rows, the first one wins.
			Hashtable appRowHash = appIctDs.CreateHashTableForColumn( "REF" );
			// Rows of other classes, and applications missing from the query result, get no
			// ICTObject value written.
			for ( int i = 0; i < map.States.Count; i++ )
			{
				AlfaReference anObject = map.States.GetReference( i, "Object" );
				if ( anObject.ClassId != iApp )
					continue;
				AlfaIntArray appRows = (AlfaIntArray)appRowHash[anObject.ToString()];
				if ( appRows != null && appRows.Count > 0 )
					map.States.PutValue( i, "ICTObject", appIctDs.GetReference( appRows[0], "ICTO" ) );
			}
		}

		/// <summary>
		/// Writes into YObjects the members of yRefs that lie in the recursive BelongsTo closure of
		/// each row's YObject, and deletes rows that have no match. For example, with yRefs [A, B]
		/// and a closure containing only B, YObjects becomes [B]. The loop runs backwards so that
		/// RemoveAt does not shift rows not yet visited. Non-empty results are cached per YObject,
		/// so each organisation is resolved once. Empty results are not cached and are recomputed
		/// for a repeated YObject.
		/// </summary>
		protected void RescanOrganizations( AlfaRefArray yRefs )
		{
			AlfaDataSet states = map.States;
			if ( AlfaDataSet.IsNullOrEmpty( states ) )
				return;
			states.AddColumn( "YObjects", AlfaValueType.ReferenceArray );
			Hashtable tagYRefsHash = new Hashtable();

			for ( int i = states.Count - 1; i >= 0; i-- )
			{
				AlfaReference yRef = states.GetReference( i, "YObject" );
				AlfaRefArray validYRefs = (AlfaRefArray)tagYRefsHash[yRef];
				if ( validYRefs != null )
				{
					states.PutValue( i, "YObjects", validYRefs );
					continue;
				}
				AlfaRefArray tagYRefs = Cntx.GetAllObjectsRecursive( yRef, "BelongsTo" );
				validYRefs = new AlfaRefArray();
				for ( int j = 0; j < yRefs.Count; j++ )
				{
					if ( tagYRefs.Contains( yRefs[j] ) )
						validYRefs.Add( yRefs[j] );
				}
				if ( validYRefs.Count == 0 )
				{
					states.Rows.RemoveAt( i );
					continue;
				}
				// At this point the lookup returned null, and this check keeps Add from throwing
				// on an existing key.
				if ( !tagYRefsHash.ContainsKey( yRef ) )
					tagYRefsHash.Add( yRef, validYRefs );
				states.PutValue( i, "YObjects", validYRefs );
			}
		}

		/// <summary>
		/// Works like RescanOrganizations but keys on the XObject column and filters against xRefs.
		/// The matches go into the same YObjects column that GetObjectsForTimePeriod reads.
		/// </summary>
		protected void RescanProcesses( AlfaRefArray xRefs )
		{
			AlfaDataSet states = map.States;
			if ( AlfaDataSet.IsNullOrEmpty( states ) )
				return;
			states.AddColumn( "YObjects", AlfaValueType.ReferenceArray );
			Hashtable appXRefsHash = new Hashtable();

			for ( int i = states.Count - 1; i >= 0; i-- )
			{
				AlfaReference anObject = states.GetReference( i, "XObject" );
				AlfaRefArray validXRefs = (AlfaRefArray)appXRefsHash[anObject];
				if ( validXRefs != null )
				{
					states.PutValue( i, "YObjects", validXRefs );
					continue;
				}
				AlfaRefArray appXRefs = Cntx.GetAllObjectsRecursive( anObject, "BelongsTo" );
				validXRefs = new AlfaRefArray();
				for ( int j = 0; j < xRefs.Count; j++ )
				{
					if ( appXRefs.Contains( xRefs[j] ) )
						validXRefs.Add( xRefs[j] );
				}
				if ( validXRefs.Count == 0 )
				{
					states.Rows.RemoveAt( i );
					continue;
				}
				if ( !appXRefsHash.ContainsKey( anObject ) )
					appXRefsHash.Add( anObject, validXRefs );
				states.PutValue( i, "YObjects", validXRefs );
			}
		}

		/// <summary>
		/// Returns the indexes of rows whose YObjects contains aRef. Rows whose own reference is of
		/// class iSBS are taken whatever their dates. Any other row must overlap the period and
		/// have an Object not already taken. It is then recorded as a tactic when its class is
		/// iTBS, and as an operation otherwise. For example, two overlapping rows with the same
		/// Object yield only the first index.
		/// </summary>
		protected AlfaIntArray GetObjectsForTimePeriod( AlfaDataSet ds, AlfaReference aRef, DateTime aStart, DateTime anEnd )
		{
			AlfaIntArray res = new AlfaIntArray();
			AlfaRefArray uniqueTactics = new AlfaRefArray();
			AlfaRefArray uniqueOperations = new AlfaRefArray();
			for ( int i = 0; i < ds.Count; i++ )
			{
				AlfaRefArray YObjects = ds.GetRefArray( i, "YObjects" );
				AlfaReference iRef = ds[i].Reference;
				AlfaReference objRef = ds.GetReference( i, "Object" );
				DateTime objStart = ds.GetDate( i, "StartDate" );
				DateTime objEnd = ds.GetDate( i, "EndDate" );
				if ( !YObjects.Contains( aRef ) )
					continue;
				if ( iRef.ClassId == iSBS )
				{
					res.Add( i );
					continue;
				}
				// The overlap bounds are inclusive, so a row ending exactly on aStart is kept.
				// Checking both lists means each Object is returned only once, whichever list
				// holds it.
				if ( ( objStart > anEnd ) || ( objEnd < aStart ) ||
					uniqueTactics.Contains( objRef ) || uniqueOperations.Contains( objRef ) )
					continue;
				if ( ds[i].Reference.ClassId == iTBS )
					uniqueTactics.Add( objRef );
				else
					uniqueOperations.Add( objRef );
				res.Add( i );
			}
			return res;
		}

		/// <summary>
		/// Snaps a date down to the start of its period. For Quarterly, 15 March becomes 1 January
		/// and 10 May becomes 1 April. Weekly, Daily and any unknown step return aStart unchanged,
		/// time part included.
		/// </summary>
		protected DateTime GetStartDate( DateTime aStart, string aStep )
		{
			switch ( aStep )
			{
				case "Yearly":
					return new DateTime( aStart.Year, 1, 1 );
				case "Quarterly":
					if ( ( aStart.Month >= 1 ) && ( aStart.Month <= 3 ) )
						return new DateTime( aStart.Year, 1, 1 );
					else if ( ( aStart.Month >= 4 ) && ( aStart.Month <= 6 ) )
						return new DateTime( aStart.Year, 4, 1 );
					else if ( ( aStart.Month >= 7 ) && ( aStart.Month <= 9 ) )
						return new DateTime( aStart.Year, 7, 1 );
					else if ( ( aStart.Month >= 10 ) && ( aStart.Month <= 12 ) )
						return new DateTime( aStart.Year, 10, 1 );
					break;
				case "Monthly":
					return new DateTime( aStart.Year, aStart.Month, 1 );
				case "Weekly":
					break;
				case "Daily":
					break;
			}
			return aStart;
		}

		/// <summary>
		/// Snaps a date up to the last day of its period, at midnight. For Quarterly, 20 Feb 2024
		/// becomes 31 Mar 2024. For Monthly, Feb 2024 becomes 29 Feb through DaysInMonth. Other
		/// steps return anEnd unchanged.
		/// </summary>
		protected DateTime GetEndDate( DateTime anEnd, string aStep )
		{
			switch ( aStep )
			{
				case "Yearly":
					return new DateTime( anEnd.Year, 12, 31 );
				case "Quarterly":
					if ( ( anEnd.Month >= 1 ) && ( anEnd.Month <= 3 ) )
						return new DateTime( anEnd.Year, 3, DateTime.DaysInMonth( anEnd.Year, 3 ) );
					else if ( ( anEnd.Month >= 4 ) && ( anEnd.Month <= 6 ) )
						return new DateTime( anEnd.Year, 6, DateTime.DaysInMonth( anEnd.Year, 6 ) );
					else if ( ( anEnd.Month >= 7 ) && ( anEnd.Month <= 9 ) )
						return new DateTime( anEnd.Year, 9, DateTime.DaysInMonth( anEnd.Year, 9 ) );
					else if ( ( anEnd.Month >= 10 ) && ( anEnd.Month <= 12 ) )
						return new DateTime( anEnd.Year, 12, DateTime.DaysInMonth( anEnd.Year, 12 ) );
					break;
				case "Monthly":
					return new DateTime( anEnd.Year, anEnd.Month, DateTime.DaysInMonth( anEnd.Year, anEnd.Month ) );
				case "Weekly":
					break;
				case "Daily":
					break;
			}
			return anEnd;
		}

		/// <summary>
		/// Yearly counts calendar years inclusively: 2020 to 2022 gives 3. Monthly counts the month
		/// changes and adds one: Jan to Mar gives 2 + 1 = 3. Quarterly divides the month changes by
		/// three and rounds up: Jan to Dec gives 11, so the result is 4. Other steps give 0. The
		/// loops stop only when they reach anEnd's month, so aStart must not be in a later month.
		/// </summary>
		protected int GetNumberOfSteps( DateTime aStart, DateTime anEnd, string aStep )
		{
			switch ( aStep )
			{
				case "Yearly":
					return anEnd.Year - aStart.Year + 1;
				case "Quarterly":
				{
					int res = 0;
					while ( ( aStart.Year != anEnd.Year ) || ( aStart.Month != anEnd.Month ) )
					{
						res++;
						aStart = aStart.AddMonths( 1 );
					}
					return (int)Math.Ceiling( res * 1.0 / 3.0 );
				}
				case "Monthly":
				{
					int res = 0;
					while ( ( aStart.Year != anEnd.Year ) || ( aStart.Month != anEnd.Month ) )
					{
						res++;
						aStart = aStart.AddMonths( 1 );
					}
					return res + 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Builds the column label, for example "2024 Q2" for May. Monthly uses the current thread
		/// culture's month name, such as "2024 May" in English. Other steps return an empty string.
		/// </summary>
		protected string GetStepName( DateTime aDate, string aStep )
		{
			switch ( aStep )
			{
				case "Yearly":
					return aDate.Year.ToString();
				case "Quarterly":
					if ( ( aDate.Month >= 1 ) && ( aDate.Month <= 3 ) )
						return string.Format( "{0} Q{1}", aDate.Year, 1 );
					else if ( ( aDate.Month >= 4 ) && ( aDate.Month <= 6 ) )
						return string.Format( "{0} Q{1}", aDate.Year, 2 );
					else if ( ( aDate.Month >= 7 ) && ( aDate.Month <= 9 ) )
						return string.Format( "{0} Q{1}", aDate.Year, 3 );
					else if ( ( aDate.Month >= 10 ) && ( aDate.Month <= 12 ) )
						return string.Format( "{0} Q{1}", aDate.Year, 4 );
					break;
				case "Monthly":
					CultureInfo culture = Thread.CurrentThread.CurrentCulture;
					return string.Format( "{0} {1}", aDate.Year, culture.DateTimeFormat.GetMonthName( aDate.Month ) );
				case "Weekly":
					break;
				case "Daily":
					break;
			}
			return "";
		}

		/// <summary>
		/// Adds one period without snapping, so Quarterly moves 1 Apr to 1 Jul but 10 Feb to 10
		/// May. Weekly, Daily and unknown steps return the same date.
		/// </summary>
		protected DateTime GetNextStepStart( DateTime aDate, string aStep )
		{
			switch ( aStep )
			{
				case "Yearly":
					return aDate.AddYears( 1 );
				case "Quarterly":
					return aDate.AddMonths( 3 );
				case "Monthly":
					return aDate.AddMonths( 1 );
				case "Weekly":
					break;
				case "Daily":
					break;
			}
			return aDate;
		}

		/// <summary>
		/// Creates the item at the given cell and labels it with the ObjectName image. The picture
		/// comes from ObjectIcon, or from the class picture when ObjectIcon is empty. The colours
		/// come from the row's own reference and stereotype. Reference is the Object, and UserData
		/// is the Object string followed by the row's class id. A compliance marker is added only
		/// when dsStrategy is set and the Object class is iApp, iICT or iORG.
		/// </summary>
		protected void CreateItem( AlfaMatrix aMatrix, AlfaReference xRef, AlfaReference yRef, AlfaDataSet ds,
			int index, int aMatrixRow, int aMatrixCol )
		{
			AlfaRefImage refImg = ds.GetRefImage( index, "ObjectName" );
			AlfaMatrixItem item = aMatrix.CreateItem( aMatrixRow, aMatrixCol, refImg );
			AlfaReference aRef = ds.GetReference( index, "Object" );
			string aClassName = this.Cntx.GetClassName( aRef );
			string aStereotype = ds.GetString( index, "ObjectStereotype" );
			item.Picture = ds.GetString( index, "ObjectIcon" );
			if ( item.Picture == "" )
				item.Picture = map.MapDef.GetClassPicture( aMatrix, aClassName, aStereotype );
			item.BColor = GetClassBColor( aMatrix, ds[index].Reference, aStereotype );
			item.FColor = GetClassFColor( aMatrix, ds[index].Reference, aStereotype );
			item.Reference = aRef;
			item.UserData = aRef.ToString() + ds[index].Reference.ClassId;
			if ( dsStrategy == null )
				return;
			if ( ( aRef.ClassId != iApp ) && ( aRef.ClassId != iICT ) && ( aRef.ClassId != iORG ) )
				return;
			bool found = false;
			bool found2 = false;
			// found2 records that any strategy row exists for this cell (xRef, yRef). found
			// records that one of those rows names the item's object. For application items, the
			// comparison uses the row's ICTObject, set by RescanDataSet, rather than the
			// application itself.
			for ( int i = 0; i < dsStrategy.Count; i++ )
			{
				AlfaReference strategyXRef = dsStrategy.GetReference( i, "XObject" );
				AlfaReference strategyYRef = dsStrategy.GetReference( i, "YObject" );
				if ( strategyXRef.Equals( xRef ) && strategyYRef.Equals( yRef ) )
				{
					found2 = true;
					if ( aRef.ClassId == iApp )
						aRef = ds.GetReference( index, "ICTObject" );
					if ( dsStrategy.GetReference( i, "Object" ).Equals( aRef ) )
					{
						found = true;
						break;
					}
				}
			}
			// The marker starts out White, but every path below replaces that with one of the
			// three compliance colours.
			MatrixTextItem textItem = new MatrixTextItem(
				this.Cntx.ModelSource.GuiScheme, "l", MatrixTextItemType.Details );
			item.TextItems.Add( textItem );
			textItem.FColor = Color.White;
			if ( found )
			{
				textItem.FColor = strategyColor;
				return;
			}
			if ( found2 )
			{
				textItem.FColor = nonStrategyColor;
				return;
			}
			textItem.FColor = undefStrategyColor;
		}

	}
}
