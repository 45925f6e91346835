/*
 * Handles a view-showing flow: Start becomes a show event with a close event queued after it, the
 * close event stops the chain, and any other type goes to the base handler.
 */
using QuanoLix;

namespace PrideRen.PresentationEventHandlers
{
	public class AlfaPresentationHandlerShow : AlfaPresentationHandler
	{
		public AlfaPresentationHandlerShow(AlfaPresentationManager aMngr) : base(aMngr) { }

		public override void HandleEvent(PresentationEvent e)
		{
			this.curEvent = e;
			e.CurrentObject = this.presObject;
			switch (e.Type)
			{
				case PresentationEventType.Start:
					this.PreprocessEvent(e);
					e.Type = PresentationEventType.ShowView_Show;
					e.CreateNextEvent(PresentationEventType.ShowView_Close);
					this.CreateShowView(e);
					// CurrentObject is set again after CreateShowView so the event carries
					// presObject as it stands once the view exists.
					e.CurrentObject = this.presObject;
					break;
				case PresentationEventType.ShowView_Close:
					e.Stop = true;
					break;
				default:
					base.HandleEvent(e);
					break;
			}
		}
	}
}
