using System;
using TorlafenCore;
using QuanoLix;

namespace PrideRen
{
    public class TorlafenPresentationHandlerSysEdit : TorlafenPresentationHandler
    {
        public TorlafenPresentationHandlerSysEdit(TorlafenPresentationManager aMngr)
            : base(aMngr, null)
		{
		}

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			switch (e.Type)
			{
				case PresentationEventType.SystemAction_InternalEditorShow:
					SetModalEvent(e);
                     // An empty reference or a missing actual instance turns the event into Stop,
                     // so no transaction is started.
                     TorlafenReference reference = new TorlafenReference(e.Result);
                    if (reference.IsEmpty)
                    {
                        e.Type = PresentationEventType.Stop;
                    }
                    else
                    {
                        TorlafenInstance instance = ms.GetActualInstance(reference);
                        if (instance == null)
                        {
                            e.Type = PresentationEventType.Stop;
                        }
                        else
                        {
                            StartTransaction();
	                        TorlafenMemTransaction tr = ms.GetActiveTransaction();
	                        // The editor receives the instance registered for update in the new
	                        // transaction, not the one read before it.
	                        instance = tr.RegisterInstanceForUpdate(instance);
	                        e.Arg = instance;
                        }
                    }
				break;

				case PresentationEventType.SystemAction_InternalEditorClose:
			        // On close e.Arg must be a bool, or this cast throws; EndTransaction uses it
			        // to commit or cancel.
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
