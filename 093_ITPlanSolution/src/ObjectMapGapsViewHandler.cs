/*
 * Gives a gaps view its initial date range when the view opens: "FirstDate" is set to today and
 * "SecondDate" to one year later in the view context. An exception is recorded in the view's
 * ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass( "ViewHandler" )]
    public class ObjectMapGapsViewHandler : AlfaExecutable
    {
        #region Constructors

        public ObjectMapGapsViewHandler()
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
                Cntx.PutValue( aView.ContextReference, "FirstDate", DateTime.Today );
                // AddYears keeps month and day where it can; a leap day becomes the last day of
                // February in the following year.
                Cntx.PutValue( aView.ContextReference, "SecondDate", DateTime.Today.AddYears( 1 ) );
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
