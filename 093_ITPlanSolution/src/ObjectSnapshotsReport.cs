/*
 * Backs a snapshot report view for one object. OnEnterView queries that object's snapshots for
 * their dates, widens the range to whole months, and stores the bounds as long date strings in the
 * view context as "StartDate" and "EndDate". OnGetTimeRange lists each month start between the
 * bounds held in the instance fields, so it relies on OnEnterView having run first. OnGetSnapshots
 * parses the stored bounds and a type, builds a filter on them, and hands the matching snapshots
 * to CommonUtil.CreateSnapshotReport. Each method records exceptions in the view's ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass( "ViewHandler" )]
    public class ObjectSnapshotsReport : AlfaExecutable
    {
        #region Variables

        /// <summary>
        /// MinValue marks "not yet set"; OnEnterView replaces both values and OnGetTimeRange reads
        /// them.
        /// </summary>
        private DateTime start = DateTime.MinValue;
        private DateTime end = DateTime.MinValue;

        #endregion

        #region Constructors

        public ObjectSnapshotsReport()
        {
        }

        #endregion

        #region Methods

        #region OnEnterView

        [AlfaMethod( "ViewHandler", "OnEnterView" )]
        public void OnEnterView( IAlfaView aView )
        {
            try
            {
                AlfaSql sql = new AlfaSql( "Snapshot", "Date", "Date" );

                // Limits the query to snapshots whose ObjectID equals the text of the view's base
                // reference.
                sql.Where = "ObjectID = '" + aView.BaseReference.ToString() + "'";
                AlfaDataSet ds = Cntx.GetDataSet( sql );

                // The first and last rows of the result give start and end; with no rows both stay
                // MinValue for the defaults below.
                if ( ds.Count > 0 )
                {
                    start = ds.GetDate( 0, "Date" );
                    end = ds.GetDate( ds.Count - 1, "Date" );
                }

                // With no snapshots the range starts today.
                if ( start == DateTime.MinValue )
                {
                    start = DateTime.Today;
                }

                // A missing end becomes one month after start; with no snapshots this spans today
                // to a month later before rounding.
                if ( end == DateTime.MinValue )
                {
                    end = start.AddMonths( 1 );
                }

                // Both bounds drop to the first day of their month; for example, a start in month
                // M and end in month N become the first of M and the first of N.
                start = new DateTime( start.Year, start.Month, 1 );
                end = new DateTime( end.Year, end.Month, 1 );

                // Moving end one month further makes the range reach past the last month that has
                // snapshots; with no snapshots the two-month span runs from the first of the
                // current month to the first of the month after next.
                end = end.AddMonths( 1 );

                Cntx.PutValue( aView.ContextReference, "StartDate", start.ToLongDateString() );
                Cntx.PutValue( aView.ContextReference, "EndDate", end.ToLongDateString() );
            }
            catch ( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }
        }

        #endregion
        #region OnGetTimeRange

        [AlfaMethod( "ViewHandler", "OnGetControlData" )]
        public void OnGetTimeRange( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaDataSet ds = Cntx.CreateDataSet( "", "" );
                ds.AddColumn( "Date", AlfaValueType.Date, false );

                // Adds one row for each month start from start to end inclusive; the first of M to
                // the first of M+3 gives four rows, and with both fields still MinValue the loop
                // yields a single row.
                for ( DateTime t = start; t <= end; t = t.AddMonths( 1 ) )
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row[ 0 ].Set( t.ToLongDateString() );
                }

                // The control's Parameters name the context value to select, such as "StartDate"
                // or "EndDate", whose long date text matches the row strings built above.
                string s = Cntx.GetStrValue( aView.ContextReference, aCtrl.Parameters );
                ds.Select( s, true );

                aCtrl.DataSet = ds;
            }
            catch ( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }
        }

        #endregion
        #region OnGetTypes

        [AlfaMethod( "ViewHandler", "OnGetControlData" )]
        public void OnGetTypes( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaDataSet ds = Cntx.CreateEnumDataSet( "SnapshotType", true, true );
                aCtrl.DataSet = ds;
            }
            catch ( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }
        }

        #endregion
        #region OnGetSnapshots

        [AlfaMethod( "ViewHandler", "OnGetControlData" )]
        public void OnGetSnapshots( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                string sstart = Cntx.GetStrValue( aView.ContextReference, "StartDate" );
                string send = Cntx.GetStrValue( aView.ContextReference, "EndDate" );
                string type = Cntx.GetStrValue( aView.ContextReference, "Type" );

                DateTime st = DateTime.MinValue;
                DateTime en = DateTime.MinValue;

                // A failed parse is ignored; if only the end fails, st keeps its parsed value
                // while en stays MinValue, and each unparsed bound is left out of the filter.
                try
                {
                    st = DateTime.Parse( sstart );
                    en = DateTime.Parse( send );
                }
                catch
                {
                }

                // The filter opens with AND and the object condition, and each later condition is
                // added only when its value is present.
                string where = "(AND ObjectID = '" + aView.BaseReference.ToString() + "' ";

                if ( st != DateTime.MinValue )
                {
                    where += "Date >= '" + Cntx.GetDateSqlString( st ) + "' ";
                }

                if ( en != DateTime.MinValue )
                {
                    where += "Date <= '" + Cntx.GetDateSqlString( en ) + "' ";
                }

                // An empty type applies no type filter; single quotes in the type are doubled
                // before it is placed in quotes.
                if ( type != "" )
                {
                    where += "Type = '" + type.Replace( "'", "''" ) + "' ";
                }

                where += ")";

                AlfaSql sql = new AlfaSql( "Snapshot", "Name,Text,Date,Description", "Date" );
                sql.Where = where;
                AlfaDataSet ds = Cntx.GetDataSet( sql );

                // The report builder receives name, text, date and description of the matching
                // snapshots, and its output becomes the control's data.
                aCtrl.Data = CommonUtil.CreateSnapshotReport( Cntx, ds );
            }
            catch ( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }
        }

        #endregion

        #endregion

    }
}
