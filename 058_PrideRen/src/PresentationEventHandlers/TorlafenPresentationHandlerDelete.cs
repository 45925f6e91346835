/*
 * Runs a delete action, either at once or after a Yes/No question. On Start it executes directly,
 * or turns the event into Message_Show and stores it with SetModalEvent. The Message_Close reply
 * restores the stored event's state and, on yes, runs the semantic action or a class operation
 * over the selection. IsValidEvent blocks any event but Message_Close while the question is
 * showing.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen.PresentationEventHandlers
{
	/// <summary>
	/// Handler of button with semantic action Delete
	/// </summary>
	public class AlfaPresentationHandlerDelete : AlfaPresentationHandler
	{
		public AlfaPresentationHandlerDelete(AlfaPresentationManager aMngr) : base(aMngr)
		{
		}

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;

			switch (e.Type)
			{
				case PresentationEventType.Start:
					PreprocessEvent(e);
					// An ActionEnableException from EnableSemantcAction becomes the Yes/No
					// question instead of running the action.
					if (e.ActionInfo.Button != null && e.ActionInfo.Button.EnableAction)
					{
						try
						{
							EnableSemantcAction(e);
						}
						catch (ActionEnableException ex)
						{
							e.ActionInfo.Message = ex.Message;
							e.Type = PresentationEventType.Message_Show;
							e.EventMessage = new EventMessage(ex.Message, MessageType.Question, MessageBoxButtons.YesNo, "");
							SetModalEvent(e);
							return;
						}
						// Sets up the same state a yes answer gives, Message_Close with Arg true,
						// before running the action.
						e.Type = PresentationEventType.Message_Close;
						e.Arg = true;
						ExecuteSemanticAction(e);
						RescanObject(e);
						e.Stop = true;
					}
					else
					{
						// A non-empty e.Message asks for confirmation first; a null or empty one
						// runs the action straight away.
						if (!string.IsNullOrEmpty(e.Message))
						{
							e.Type = PresentationEventType.Message_Show;
							e.EventMessage = new EventMessage(e.Message, MessageType.Question, MessageBoxButtons.YesNo, e.MessageCaption);
							e.CreateNextEvent(PresentationEventType.Message_Close);
							SetModalEvent(e);
						}
						else
						{
							e.Type = PresentationEventType.Message_Close;
							e.Arg = true;
							ExecuteSemanticAction(e);
							RescanObject(e);
							e.Stop = true;
						}
					}
					break;
				case PresentationEventType.Message_Close:
					// The answer in Arg is read before e.Set(modalEvent, false) and put back after
					// it, together with the type, so both survive that call.
					bool result = (bool)e.Arg;
					e.Set(modalEvent, false);
					e.Type = PresentationEventType.Message_Close;
					e.Arg = result;
					try
					{
						if (result)
						{
#pragma warning disable CS0618 // Type or member is obsolete
							var methodOperation = e.ActionInfo.ClassOperation;
#pragma warning restore CS0618 // Type or member is obsolete
                            // ConfirmProcessSelected runs the class operation over references; a
                            // null or any other operation falls back to the semantic action.
                            if (methodOperation != null && methodOperation.Type == ButtonOperation.ConfirmProcessSelected)
                            {
                                AlfaRefArray ids = new AlfaRefArray();
                                var aDataSet = sender as AlfaPresentationDataSet;
                                if (aDataSet != null) { ids = aDataSet.GetSelection(); }
                                // No data-set sender or an empty selection gives Count 0, so the
                                // base reference of presObject is used instead.
                                if (ids.Count == 0)
                                {
                                    ids = new AlfaRefArray(presObject?.BaseReference);
								}

								// Ended in finally, with completed true only when
								// ExecuteClassOperation returned without throwing.
								ms.StartInMemoryTransaction(true);
								bool completed = false;
								try
								{
									ExecuteClassOperation(methodOperation, e, ids, result);
									completed = true;
								}
								finally
								{
									ms.EndInMemoryTransaction(completed);
								}
							}
							else
							{
								ExecuteSemanticAction(e);
							}
							RescanObject(e);
						}
						else
						{
							// A no answer skips the action.
							ClearPostOperation(e);
						}
					}
					catch (Exception ex)
					{
						// Exceptions are not rethrown; they become a pending Message_Show built
						// from the exception, and the event still stops.
						e.PendingEvent = new PresentationEvent(e.Sender, PresentationEventType.Message_Show);
						e.PendingEvent.EventMessage = new EventMessage(ex);
					}
					e.Stop = true;
					break;
			}
		}

		public override bool IsValidEvent(PresentationEvent ev)
		{
			// While a question is showing, only its Message_Close reply passes on to the base
			// checks.
			if (curEvent != null && curEvent.Type == PresentationEventType.Message_Show && ev.Type != PresentationEventType.Message_Close)
			{
				return false;
			}

			return base.IsValidEvent(ev);
		}
	}
}
