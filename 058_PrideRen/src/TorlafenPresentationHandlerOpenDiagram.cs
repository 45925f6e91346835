/*
 * Turns a Start event into a Diagram_Open event for this handler's presentation object, queuing a
 * Diagram_Close follow-up; on Diagram_Close it rescans the object and stops the event, and other
 * event types go to the base handler.
 */
using PrideRen.PresentationEventHandlers;
using System;

namespace PrideRen
{
	public class AlfaPresentationHandlerOpenDiagram : AlfaPresentationHandler
	{
		public AlfaPresentationHandlerOpenDiagram(AlfaPresentationManager aMngr) : base(aMngr, null)
		{
		}
		
		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			switch (e.Type)
			{
				case PresentationEventType.Start:
					PreprocessEvent(e);
					e.Type = PresentationEventType.Diagram_Open;
					// need another event to get back to this object after a sub-object has been scanned
					e.CreateNextEvent(PresentationEventType.Diagram_Close);
					// Points the event at the object this handler presents, after the
					// preprocessing step.
					e.CurrentObject = presObject;
					break;

				case PresentationEventType.Diagram_Close:
					RescanObject(e);
					// Set only after the rescan, so the close pass finishes this object's
					// handling.
					e.Stop = true;
					break;

				default:
					base.HandleEvent(e);
					break;
			}
		}
	}
}
