/*
 * Runs the button's semantic action in a single step when a Start event arrives, with no dialog:
 * the action runs inside a transaction (if one applies), the object is rescanned, and the event is
 * stopped. Every other event type goes to the base handler unchanged.
 */
using PrideRen.PresentationEventHandlers;
using System;

using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public class AlfaPresentationHandlerClick : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerClick(AlfaPresentationManager aMngr)
            : base(aMngr, null)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;

            switch (e.Type)
            {
                case PresentationEventType.Start:                    
                    StartTransactionIfAny(e);
                    PreprocessEvent(e);
                    ExecuteSemanticAction(e);                    
                    EndTransaction(true);

                    // The rescan runs only after EndTransaction, so it reads the state the
                    // finished transaction left behind.
                    RescanObject(e);

                    e.Stop = true;
                    break;

                default:
                    base.HandleEvent(e);
                    break;
            }
        }
    }
}
