/*
 * Drives a transformation view in which the user picks an IT plan, an application map belonging to
 * that plan, and a show mode. The get methods fill each list from the database or the control
 * Range and select the value stored on the view's base object. The put methods write a new choice
 * to that object inside a transaction. Three index fields remember the last written selection so
 * an unchanged list does not trigger a write. Choosing a new plan clears the map relation and its
 * index, so the next map list and map put start fresh.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass( "ViewHandler" )]
    public class ObjectMapTransformationViewHandler : AlfaExecutable
    {
        #region Variables

        /// <summary>
        /// Each index holds the row last written by its put method; -1 means nothing written yet,
        /// so the first put with any selection writes.
        /// </summary>
        int selectedITPlanIdx = -1;
        int selectedITMapIdx = -1;
        int selectedShowModeIdx = -1;

        #endregion

        #region Constructors

        public ObjectMapTransformationViewHandler()
        {
        }

        #endregion

        #region Methods

        #region OnEnterView

        /// <summary>
        /// Does nothing on entry; the lists read their current values from the base object each
        /// time.
        /// </summary>
        [AlfaMethod( "ViewHandler", "OnEnterView" )]
        public void OnEnterView( IAlfaView aView )
        {
        }

        #endregion
        #region OnGetITPlans

        [AlfaMethod( "ViewHandler", "OnGetControlData" )]
        public void OnGetITPlans( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaSql sql = new AlfaSql( "ITPlan", "Name" );
                aCtrl.DataSet = Cntx.GetDataSet( sql );

                // A null result leaves the control without a data set and skips the selection
                // step.
                if ( aCtrl.DataSet == null )
                    return;

                // An empty reference at row 0 gives the list a blank entry, used as the fallback
                // when the stored plan is not found.
                aCtrl.DataSet.InsertRow( 0, AlfaReference.Empty );
                AlfaReference itPlanRef = Cntx.GetRefValue( aView.BaseReference, "ITPlan" );
                AlfaRefArray itPlans = aCtrl.DataSet.GetRowsReferences();

                bool rf = false;
                // Every row is compared, not just up to the first match; the blank row matches
                // when the stored plan reference equals AlfaReference.Empty.
                for ( int r = 0; r < itPlans.Count; r++ )
                {
                    if ( itPlans[r].Equals( itPlanRef ) )
                    {
                        aCtrl.DataSet.Select( r, true );
                        rf = true;
                    }
                }

                if ( !rf )
                {
                    aCtrl.DataSet.Select( 0, true );
                }
            }
            catch ( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }
        }

        #endregion
        #region OnPutITPlan

        [AlfaMethod( "ViewHandler", "OnPutControlData" )]
        public void OnPutITPlan( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaIntArray sel = aCtrl.DataSet.SelectedIndexes;

                if ( sel == null || sel.Count == 0 )
                    return;

                int selIdx = sel[0];

                // Writes only when the selected row differs from the last one written by this
                // handler instance.
                if ( selIdx != selectedITPlanIdx )
                {
                    selectedITPlanIdx = selIdx;

                    // ret stays false unless both relation updates finish, and the finally block
                    // passes it to EndTransaction whether or not an exception was thrown.
                    Cntx.StartTransaction();
                    bool ret = false;
                    try
                    {
                        Cntx.AddRelation( aView.BaseReference, "ITPlan", aCtrl.DataSet[selIdx].Reference );
                        // A new plan removes the map choice, since maps are tied to a plan, and
                        // resetting selectedITMapIdx lets the next map selection be written even
                        // at the same index.
                        Cntx.AddRelation( aView.BaseReference, "ITMap", AlfaReference.Empty );
                        selectedITMapIdx = -1;
                        ret = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction( ret );
                    }
                }
            }
            catch ( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }
        }

        #endregion
        #region OnGetShowMode

        [AlfaMethod( "ViewHandler", "OnGetControlData" )]
        public void OnGetShowMode( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaStrArray flagsInternalNames = new AlfaStrArray(aCtrl.ControlDef.Range, ',');
                string value = Cntx.GetStrValue(aView.BaseReference, "ShowMode");
                aCtrl.DataSet = Cntx.CreateStringDataSet(flagsInternalNames, false, false, false);

                bool rf = false;

                // The stored "ShowMode" string is matched by exact comparison against the names
                // split from the control's comma-separated Range; for example, Range "X,Y" with a
                // stored "Y" selects row 1.
                for (int r = 0; r < flagsInternalNames.Count; r++)
                {
                    if (value == flagsInternalNames[r])
                    {
                        aCtrl.DataSet.Select(r, true);
                        // aCtrl.Data is set only on a match, and OnPutShowMode writes this Data
                        // field back to "ShowMode".
                        aCtrl.Data = flagsInternalNames[r];
                        rf = true;
                    }
                }

                // With no match, row 0 is selected but Data is not assigned here.
                if (!rf)
                {
                    aCtrl.DataSet.Select(0, true);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion
        #region OnPutShowMode

        [AlfaMethod("ViewHandler", "OnPutControlData")]
        public void OnPutShowMode(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaIntArray sel = aCtrl.DataSet.SelectedIndexes;

                if (sel == null || sel.Count == 0)
                    return;

                int selIdx = sel[0];

                if (selIdx != selectedShowModeIdx)
                {
                    selectedShowModeIdx = selIdx;

                    Cntx.StartTransaction();
                    bool ret = false;
                    try
                    {
                        // The base object is fetched for update and its "ShowMode" is set from
                        // aCtrl.Data, not from the selected row's text.
                        Cntx.GetInstanceForUpdate(aView.BaseReference).PutValue("ShowMode", aCtrl.Data);
                        selectedShowModeIdx = selIdx;
                        ret = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(ret);
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion
        #region OnPutITMap

        [AlfaMethod( "ViewHandler", "OnPutControlData" )]
        public void OnPutITMap( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaIntArray sel = aCtrl.DataSet.SelectedIndexes;

                if ( sel == null || sel.Count == 0 )
                    return;

                int selIdx = sel[0];

                // Same rule as the plan put: only a change of index from the last written map
                // causes a write.
                if ( selIdx != selectedITMapIdx )
                {
                    selectedITMapIdx = selIdx;

                    Cntx.StartTransaction();
                    bool ret = false;
                    try
                    {
                        Cntx.AddRelation( aView.BaseReference, "ITMap", aCtrl.DataSet[selIdx].Reference );
                        ret = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction( ret );
                    }
                }
            }
            catch ( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }
        }

        #endregion
        #region OnGetITMaps

        [AlfaMethod( "ViewHandler", "OnGetControlData" )]
        public void OnGetITMaps( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                // Reads every application map with its name and plan, then trims the result below
                // to the maps of the plan stored on the base object.
                AlfaSql sql = new AlfaSql( "ApplicationMap", "Name,ITPlan", "Name" );
                aCtrl.DataSet = Cntx.GetDataSet( sql );

                AlfaReference itPlanRef = Cntx.GetRefValue( aView.BaseReference, "ITPlan" );

                for ( int r = 0; r < aCtrl.DataSet.Count; r++ )
                {
                    if ( !aCtrl.DataSet.GetReference( r, "ITPlan" ).Equals( itPlanRef ) )
                    {
                        aCtrl.DataSet.Rows.RemoveAt( r );
                        // After RemoveAt the next row shifts into index r, so r is stepped back to
                        // check it; for example, with rows A(p1), B(p2), C(p1) and plan p1,
                        // removing B at r=1 makes C row 1, and it is checked next.
                        r--;
                    }
                }
                // Column 1 is the ITPlan column, needed only for the filter above, so the list is
                // left showing names.
                aCtrl.DataSet.RemoveColumn( 1 );
                // The blank first row lets the user choose no map.
                aCtrl.DataSet.InsertRow( 0, AlfaReference.Empty );

                // A count of 1 means only the blank row is left, so the method returns without
                // selecting any row.
                if ( aCtrl.DataSet.Count == 1 )
                    return;

                AlfaReference itMapRef = Cntx.GetRefValue( aView.BaseReference, "ITMap" );
                AlfaRefArray itMaps = aCtrl.DataSet.GetRowsReferences();
                bool rf = false;
                for ( int r = 0; r < itMaps.Count; r++ )
                {
                    if ( itMaps[r].Equals( itMapRef ) )
                    {
                        aCtrl.DataSet.Select( r, true );
                        rf = true;
                    }
                }

                // A stored map outside the filtered list selects the blank row 0.
                if ( !rf )
                {
                    aCtrl.DataSet.Select( 0, true );
                }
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
