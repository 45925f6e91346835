/*
 * Handles contract views by turning duplicate actions into contract copies or successor contracts
 * built through a ContractManager, and by blocking deletion. For each duplicate action, the
 * handler looks up the source instance, lets the manager fill the new instance from it, and then
 * calls the base handler. Any exception is stored on the presentation object's error state instead
 * of being thrown.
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
    /// Summary description for CaptureContractsReport.
    /// </summary>
    [AlfaClass( "ViewHandler" )]
    public class CaptureContractsReport : CaptureArtifactReport
    {
        public CaptureContractsReport()
        {
        }



        /// <summary>
        /// Action names other than the three handled ones fall through the switch, so neither the
        /// manager nor the base handler runs for them.
        /// </summary>
        [AlfaMethod( "ViewHandler", "OnDuplicateInstance" )]
        public override void OnDuplicateInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef )
        {
            try
            {
                switch ( anInfo.Name )
                {
                    case "CreateAsCopy":
                        {
                            var srcInst=Cntx.GetInstance( aSrcRef );
                            // The throw jumps to the catch below, so the base handler is skipped
                            // and the error is shown on the object.
                            if ( srcInst == null )
                                throw new AlfaSolutionException( SolTr.Translate( "The object cannot be found." ) );

                            ContractManager cManager=new ContractManager( Cntx );
                            cManager.CreateContractAsCopy( srcInst, anInfo.Instance, true, "" );
                            // The base handler runs only after the manager has filled the new
                            // instance from the source.
                            base.OnDuplicateInstance( anObject, anInfo, aSrcRef );
                        }
                        break;
                    case "CreateSuccessor":
                    // Both successor actions share one path and produce the same result.
                    case "CreateSuccessorSelected":
                        {
                            var srcInst=Cntx.GetInstance( aSrcRef );
                            if ( srcInst == null )
                                throw new AlfaSolutionException( SolTr.Translate( "The object cannot be found." ) );

                            ContractManager cManager=new ContractManager( Cntx );
                            cManager.CreateSuccessorContract( srcInst, anInfo.Instance );
                            base.OnDuplicateInstance( anObject, anInfo, aSrcRef );
                        }
                        break;
                }
            }
            catch ( Exception exc )
            {
                anObject.ErrorState.Set( exc );
            }
        }

        /// <summary>
        /// Overriding with an empty body keeps the inherited delete logic from ever running for
        /// this view.
        /// </summary>
        [AlfaMethod( "ViewHandler", "OnDeleteInstance" )]
        public override void OnDeleteInstance( AlfaPresentationObject anObject, AlfaActionInfo anInfo )
        {
            // no delete of contracts here
            return;
        }


    }
}
