/*
 * Handles information-flow views by passing duplicate actions to InformationFlowManager. It sets
 * an "ActionContext" global of "CaptureIF" on creation and before editing. All other actions go to
 * the base handler. Each action entry point catches exceptions into the presentation object's
 * error state.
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
    /// Summary description for CaptureInformationFlowsReport.
    /// </summary>
    [AlfaClass( "ViewHandler" )]
    public class CaptureInformationFlowsReport : CaptureArtifactReport
    {
        public CaptureInformationFlowsReport()
        {
        }


        /// <summary>
        /// This adds nothing to the inherited behaviour and only forwards to the base.
        /// </summary>
        public override void OnEnterView( IAlfaView aView )
        {
            base.OnEnterView( aView );
        }

        /// <summary>
        /// Unlike other duplicate handlers, this one never calls the base OnDuplicateInstance, and
        /// unknown action names are ignored. The manager receives the new item's reference rather
        /// than its instance.
        /// </summary>
        [AlfaMethod( "ViewHandler", "OnDuplicateInstance" )]
        public override void OnDuplicateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef )
        {
            try
            {
                switch ( anInfo.Name )
                {
                    case "CreateReverseIF":
                        InformationFlowManager.CreateReverseInformationFlow( Cntx, aSrcRef, anInfo.Reference );
                        break;
                    case "CopyIF":
                        InformationFlowManager.CreateAsCopy( Cntx, aSrcRef, anInfo.Reference );
                        break;
                }
            }
            catch ( Exception exc )
            {
                anObject.ErrorState.Set( exc );
            }
        }

        /// <summary>
        /// Only the global is set, so the inherited OnCreateInstance does not run for this view.
        /// </summary>
        [AlfaMethod( "ViewHandler", "OnCreateInstance" )]
        public override void OnCreateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
        {
            anObject.Globals["ActionContext"]="CaptureIF";
        }

        /// <summary>
        /// Invoked before user edits an artifact selected in a dataset based presentation object.
        /// </summary>
        [AlfaMethod( "ViewHandler", "OnBeforeEdit" )]
        public override void OnBeforeEdit( AlfaPresentationDataSet anObject, AlfaActionInfo anInfo )
        {
            // The global is set before calling the base so that the inherited edit handling
            // already sees this context.
            anObject.Globals["ActionContext"]="CaptureIF";

            base.OnBeforeEdit( anObject, anInfo );
        }

        [AlfaMethod( "ViewHandler", "OnExecuteAction" )]
        public override void OnExecuteAction( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
        {
            try
            {
                // The switch has only a default branch, so every action currently reaches the
                // base. Specific action names can be added as cases before it.
                switch ( anInfo.Name )
                {
                    default:
                        base.OnExecuteAction( anObject, anInfo );
                        break;
                }
            }
            catch ( Exception exc )
            {
                anObject.ErrorState.Set( exc );
            }
        }
    }
}
