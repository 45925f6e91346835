/*
 * Creates a new instance inside a transaction on Start. It then either ends at once or continues
 * into the inherited edit flow when the action asks to edit after creating.
 */
using AlfaCore;
using QuanoLix;
using System;

namespace PrideRen.PresentationEventHandlers
{
	public class AlfaPresentationHandlerCreate : AlfaPresentationHandlerEdit
	{
		public AlfaPresentationHandlerCreate(AlfaPresentationManager aMngr)
			: base(aMngr)
		{
		}

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			if (e.Type == PresentationEventType.Start)
			{
				StartTransactionIfAny(e);
				e.ActionInfo!.ExecuteOnBeforeEdit = false;
				PreprocessEvent(e);
				if ((e.ActionInfo == null))
					throw new PrideRenException(Tr.Translate("ActionInfo has not been defined."));
				if (e.ActionInfo.Instance == null)
					throw new PrideRenException(Tr.Translate("Cannot create the instance."));
				// The creation is completed with an empty reference array, since no source objects
				// are involved.
				manager.WorkflowHandler.CompleteCreateInstance(e.ActionInfo.Instance, new AlfaRefArray());
				// LEADLANGUAGE is written only for positive values; zero or less leaves the
				// instance untouched.
				if (e.ActionInfo.LeadLanguage > 0)
					e.ActionInfo.Instance.PutValue("LEADLANGUAGE", e.ActionInfo.LeadLanguage);

				if (!e.ActionInfo.EditAfterCreate)
				{
					// Arg is set to true before the transaction ends and the event stops.
					e.Arg = true;
					EndTransaction(true, false);
					e.Stop = true;
				}
				else
				{
					CreateEditEvent(e);
					base.HandleEvent(e);
				}
			}
			else
				base.HandleEvent(e);
		}
	}
}
