/*
 * Runs the internal system editor inside a memory transaction. On show, an empty or unresolved
 * reference turns the event into Stop; otherwise the instance registered for update goes out in
 * Arg. On close, Arg's boolean ends the transaction and a rescan is requested.
 */
using PrideRen.PresentationEventHandlers;
using System;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public class AlfaPresentationHandlerSysEdit : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerSysEdit(AlfaPresentationManager aMngr)
            : base(aMngr, null)
		{
		}

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			switch (e.Type)
			{
				case PresentationEventType.SystemAction_InternalEditorShow:
					// Records this event so the close case can restore its sender from modalEvent.
					SetModalEvent(e);
                     AlfaReference reference = new AlfaReference(e.Result);
                    if (reference.IsEmpty)
                    {
                        e.Type = PresentationEventType.Stop;
                    }
                    else
                    {
                        AlfaInstance instance = ms.GetActualInstance(reference);
                        if (instance == null)
                        {
                            e.Type = PresentationEventType.Stop;
                        }
                        else
                        {
                            StartTransaction();
	                        AlfaMemTransaction tr = ms.GetActiveTransaction();
	                        // The editor receives the instance returned by registration, not the
	                        // one read from ms.
	                        instance = tr.RegisterInstanceForUpdate(instance);
	                        e.Arg = instance;
                        }
                    }
				break;

				case PresentationEventType.SystemAction_InternalEditorClose:
			        // Arg must hold a bool here, or the cast throws.
			        bool b = (bool)e.Arg;
                    e.Sender = modalEvent.Sender;
			        EndTransaction(b);
					e.Stop = true;
					e.NeedRescan = true;
					break;
			}
		}
    }
}
