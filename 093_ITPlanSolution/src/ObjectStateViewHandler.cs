/*
 * Adds an object state list to a view handler derived from Currency_ViewHandler. OnGetObjectStates
 * builds translated state names, adds an inserted row at index 0, selects the state stored in the
 * view context as "ObjectState", and gives the set to the control; exceptions are recorded in the
 * view's ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass( "ViewHandler" )]
    public class ObjectStateViewHandler : Currency_ViewHandler
    {
        #region Constructors

        public ObjectStateViewHandler()
        {
        }

        #endregion

        #region Methods
        #region OnGetObjectStates
        //====================================================================================
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        //------------------------------------------------------------------------------------
        public void OnGetObjectStates( IAlfaView aView, IAlfaControl aCtrl )
        {
            try
            {
                AlfaStrArray objStateNames = ObjectStateManager.GetStateNames(Cntx);
                AlfaDataSet ds = Cntx.CreateStringDataSet(objStateNames, false, false, false);
                CommonUtil.TranslateMMDataSet( ds );
                string currState = Cntx.GetStrValue( aView.ContextReference, "ObjectState" );
                // Inserting the row before Select moves every state name one index down, and the
                // stored text is then matched against the list's values.
                ds.InsertRow(0);
                ds.Select(currState, true);

                aCtrl.DataSet = ds;
            }
            catch( Exception ex )
            {
                aView.ErrorState.Set( ex, AppError.Error );
            }
        }
        #endregion

        #endregion

    }
}
