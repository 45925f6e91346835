/*
 * Handles issue views by finding a base artifact when the presentation object is initialised. The
 * "CreateIssue" button is shown only if such an artifact exists. Each issue created through that
 * button is linked to the artifact by an "Owner" relation. The base reference is held in a field,
 * so initialisation must run before creation for the link to be made.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for CaptureIssuesReport.
    /// </summary>
    [AlfaClass( "ViewHandler" )]
    public class CaptureIssuesReport : CaptureArtifactReport
    {
        /// <summary>
        /// This field is shared between InitPresentationObject and OnCreateInstance and stays Empty
        /// until initialisation sets it.
        /// </summary>
        AlfaReference baseRef=AlfaReference.Empty;
        public CaptureIssuesReport()
        {
        }

        public override void OnEnterView( IAlfaView aView )
        {
            base.OnEnterView( aView );
        }

        protected override void InitPresentationObject( AlfaPresentationObject anObject )
        {
            base.InitPresentationObject( anObject );

            // The field is reset first so that a base from an earlier object does not carry over.
            baseRef=AlfaReference.Empty;
            if ( anObject.View != null )
                baseRef=anObject.View.GetCntxRefValue( AlfaReport.BASEARTIFACTSELECTOR );

            // The master reference is used only when the view context gives no base artifact.
            if ( baseRef.IsEmpty )
                baseRef=anObject.MasterReference;

            var obj=anObject.FindButtonByName( "CreateIssue" );
            if ( obj != null )
                obj.Visible=( baseRef.ClassId != 0 );
        }


        [AlfaMethod( "ViewHandler", "OnCreateInstance" )]
        public override void OnCreateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
        {
            try
            {
                if ( anInfo.Name == "CreateIssue" )
                {
                    // The ClassId is checked again because the field can still be empty, for
                    // example if initialisation never ran; in that case the issue is created
                    // without an owner.
                    if ( baseRef.ClassId != 0 )
                        Cntx.AddRelation( anInfo.Reference, "Owner", baseRef );
                }
                else
                    base.OnCreateInstance( anObject, anInfo );
            }
            catch ( Exception exc )
            {
                anObject.ErrorState.Set( exc );
            }
        }

    }
}
