/*
 * Handles an editor whose record keeps a current text in Original and the previous one in
 * LASTORIGINAL. On a confirmed exit it stamps the update date and reviewer, and replaces Original
 * with the ProposedChange text (at most 600 characters) when the two differ. Whatever Original
 * held before the exit is then copied into LASTORIGINAL. The getters show Original, either raw or
 * HTML-encoded for embedded HTML controls.
 */
using System;
using AlfaCore;
using AlfaCore.Design;
using PrideRen;


using QuanoLix;

namespace ITPlanSolution
{
    #region ADTO_EditorHandler

    [AlfaClass("EditorHandler")]
    public class ADTO_EditorHandler : AlfaExecutable
    {
        [AlfaMethod( "EditorHandler", "OnExitView" )]
        public void OnExitView( IAlfaView aView, bool bRes )
        {
            // An unconfirmed view writes nothing.
            if( bRes == false )
                return;

            try
            {
                Cntx.PutValue( aView.BaseReference, "UPDATE_DATE", DateTime.Now );
                Cntx.PutValue( aView.BaseReference, "REVIEWER",Cntx.ModelSource.User.Reference );

                string proposedChange = "";
                bool requireDiscussion = Cntx.GetBoolValue( aView.BaseReference, "REQUIRES_DISCUSSION" );
                string currentChange = Cntx.GetStrValue( aView.BaseReference, "Original" );
                if( currentChange == null )
                    currentChange = "";

                IAlfaControl control = aView.FindControl( "ProposedChange" );
                if( control != null )
                {
                    proposedChange = control.Data;
                    if( proposedChange == null )
                        proposedChange = "";

                    // For example, Original "A" with a proposed "B" becomes Original "B" and
                    // LASTORIGINAL "A"; an empty proposal clears Original.
                    if( proposedChange != currentChange )
                    {
                        // A text longer than 600 characters aborts, and the error is reported
                        // through the view's error state.
                        if( proposedChange.Length > 600 )
                            throw new Exception( SolTr.Translate( "Proposed change exceeds 600 characters." ) );

                        if( proposedChange != "" )
                        {
                            Cntx.PutValue( aView.BaseReference, "Original", proposedChange );
                        }
                        else
                        {
                            Cntx.ClearValue( aView.BaseReference, "Original" );
                        }
                    }
                }
                // LASTORIGINAL receives the text read before any change, even when the proposal
                // equals it, and is cleared when that text was empty.
                if( currentChange != "" )
                {
                    Cntx.PutValue( aView.BaseReference, "LASTORIGINAL", currentChange );
                }
                else
                {
                    Cntx.ClearValue( aView.BaseReference, "LASTORIGINAL" );
                }
            }
            catch( Exception x ) { aView.ErrorState.Set( x, AppError.Error ); }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOriginal(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string val = Cntx.GetStrValue(aView.BaseReference, "Original");
                // EmbeddedHtml controls get the text HTML-encoded inside table markup; all other
                // controls get it unchanged.
                if( ((AlfaControl)aCtrl).SubType == "EmbeddedHtml" )
                {
                   aCtrl.Data = "<dummy><table class=\"htmlviewtxt\"><tr><td>" + System.Net.WebUtility.HtmlEncode(val) + "</td></tr></table></dummy>"; //$NON-NLS-2$
                }
                else
                {
                   aCtrl.Data = val;
                }
            }
            catch( Exception x ) { aView.ErrorState.Set( x, AppError.Error ); }
        }

        [AlfaMethod( "EditorHandler", "OnGetControlData" )]
        public void OnGetProposedChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string val = "";
                if( val == "" )
                {
                    val = Cntx.GetStrValue( aView.BaseReference, "Original" );
                }
                // The proposal control starts out holding the current Original text.
                aCtrl.Data = val;
            }
            catch( Exception x ) { aView.ErrorState.Set( x, AppError.Error ); }
        }


    }
    #endregion
}
