/*
 * Drives an internal editor session: the show event resolves the instance referenced by e.Result,
 * opens a transaction and returns the update-registered instance in e.Arg; the close event ends
 * that transaction, committing when e.Arg is true.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.PresentationEventHandlers
{
	public class AlfaPresentationHandlerSysEdit : AlfaPresentationHandler
	{
		public AlfaPresentationHandlerSysEdit(AlfaPresentationManager aMngr) : base(aMngr) { }

		public override void HandleEvent(PresentationEvent e)
		{
			this.curEvent = e;
			switch (e.Type)
			{
				case PresentationEventType.SystemAction_InternalEditorShow:
					SetModalEvent(e);
					AlfaReference instRef = new QuanoLix.AlfaReference(e.Result);
					// An empty reference or an unresolved instance turns the event into Stop
					// before any transaction is started.
					if (instRef.IsEmpty)
					{
						e.Type = PresentationEventType.Stop;
						return;
					}
					AlfaInstance inst = this.ms.GetActualInstance(instRef);
					if (inst == null)
					{
						e.Type = PresentationEventType.Stop;
						return;
					}
					StartTransaction();
					inst = ms.GetActiveTransaction().RegisterInstanceForUpdate(inst);
					e.Arg = inst;
					return;
				case PresentationEventType.SystemAction_InternalEditorClose:
					bool commit = (bool)e.Arg;
					// The reply goes back to the sender of the modal event saved when the editor
					// was shown.
					e.Sender = this.modalEvent.Sender;
					this.EndTransaction(commit);
					e.Stop = true;
					e.NeedRescan = true;
					break;
			}
		}
	}
}
