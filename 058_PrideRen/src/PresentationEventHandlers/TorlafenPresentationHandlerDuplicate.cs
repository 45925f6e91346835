/*
 * Duplicates objects taken either from ActionInfo.Tag or from a selector dialog. Both paths run
 * the semantic action and complete the new instance inside a transaction, then either end and
 * rescan or continue into editing. On the selector path, Start shows the dialog as a modal event.
 * Selector_Close and Selector_Cancel restore that event, filter and validate the chosen
 * references, and run the same steps. Every selector return sends a RemovePopupModel.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;
using System;

namespace PrideRen.PresentationEventHandlers
{
	public class AlfaPresentationHandlerDuplicate : AlfaPresentationHandlerEdit
	{
		/// <summary>
		/// The injected helper validates accepted selections and builds the message event shown
		/// when validation fails.
		/// </summary>
		private readonly SelectionValidationHelper _selectionValidationHelper;
		public AlfaPresentationHandlerDuplicate(AlfaPresentationManager aMngr, SelectionValidationHelper selectionValidationHelper) :
			base(aMngr)
		{
			_selectionValidationHelper = selectionValidationHelper;
		}

		/// <summary>
		/// Returns true only for a sender inside a wizard: the transaction is ended, the error is
		/// queued as a pending Editor_Message_Show, and the event is stopped and rescanned. False
		/// makes the caller rethrow.
		/// </summary>
		bool HandleWizardSelectorError(PresentationEvent e, string exMessage)
		{
			var presObj = e.Sender as AlfaPresentationObject;
			if (presObj != null && presObj.HasWizardParent())
			{	
				EndTransaction(false, false);
				e.PendingEvent = new PresentationEvent(e.Sender, PresentationEventType.Editor_Message_Show);
				e.PendingEvent.EventMessage = new EventMessage(exMessage, MessageType.Error, MessageBoxButtons.OK);
				e.Stop = true;
				e.NeedRescan = false;
				RescanObject(e);
				return true;
			}
			return false;
		}

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			switch (e.Type)
			{
				case PresentationEventType.Start:
				{
					PreprocessEvent(e);

					if (e.ActionInfo!.ShowSelector == false)
					{
						// Without a selector, the action's Tag is passed as Arg to the semantic
						// action.
						e.Arg = e.ActionInfo.Tag;
						StartTransactionIfAny(e);
						e.ActionInfo.ExecuteOnBeforeEdit = false;
						ExecuteSemanticAction(e);
						var refCharges = new AlfaRefArray();
						manager.WorkflowHandler.CompleteCreateInstance(e.ActionInfo.Instance, refCharges);

						if (!e.ActionInfo.AfterEdit)
						{
							EndTransaction(true, false);
							e.Stop = true;
							RescanObject(e);
						}
						else
						{
							CreateEditEvent(e);
							base.HandleEvent(e);
						}
					}
					// Handle selection
					else
					{
						e.Type = PresentationEventType.Selector_Show;
						CreateSelectorView(e);
						e.CurrentObject = presObject;
						SetModalEvent(e);
						// The selector dialog model is built from the current object and returned
						// as a response part.
						ResponseModelPart responseModel = manager.GetModelFactory<SelectorDialogFactory>().Create(e.CurrentObject);
						e.ResponseParts.Add(responseModel);
					}

					break;
				}
				case PresentationEventType.Selector_Close:
				case PresentationEventType.Selector_Cancel:
				{
					// The sender id is captured first so the finally block can address the popup
					// whatever happens to the event.
					string senderId = e.SenderId!;
					try
					{
						// A cancel still reaches duplication when Arg holds references; being not
						// accepted only skips validation.
						var isAccepted = e.Type == PresentationEventType.Selector_Close;
						// Arg is saved so the selection survives the restore from the modal event.
						var tempArg = e.Arg;
						e.Set(modalEvent, false);
						e.Arg = tempArg;
						e.NeedRescan = false;
						e.Type = PresentationEventType.Selector_Close;
						// A missing, non-array or empty result ends the chain without duplicating.
						if (e.Arg == null || !(e.Arg is AlfaRefArray) || ((AlfaRefArray)e.Arg).Count == 0)
						{
							ClearPostOperation(e);
							e.Stop = true;
							break;
						}
						AlfaRefArray refCharges = (AlfaRefArray)e.Arg;
						CompleteSelection(refCharges);
						// Empty entries are removed after completion; if none remain, the event
						// stops.
						refCharges.RemoveEmpty();
						if (refCharges.Count == 0)
						{
							e.Stop = true;
							ClearPostOperation(e);
							break;
						}
						// A failed validation shows its message as a new modal event and leaves
						// the event running.
						if (isAccepted && !_selectionValidationHelper.ValidateSelection(e, refCharges, sender))
						{
							_selectionValidationHelper.CreateValidationMessageEvent(e);
							SetModalEvent(e);
							ClearPostOperation(e);
							break;
						}
						// The selection goes into Tag, so the semantic action reads it as on the
						// direct path.
						e.ActionInfo!.Tag = refCharges;
						e.ActionInfo.ExecuteOnBeforeEdit = false;
						e.NeedRescan = true;
						StartTransactionIfAny(e);
						try
						{
							ExecuteSemanticAction(e);
						}
						catch (Exception ex)
						{
							// Inside a wizard, the error becomes a message; anywhere else it is
							// rethrown.
							if (HandleWizardSelectorError(e, ex.Message))
								break;
							throw;
						}
						
						manager.WorkflowHandler.CompleteCreateInstance(e.ActionInfo.Instance, refCharges);
						if (!e.ActionInfo.AfterEdit)
						{
							try
							{
								EndTransaction(true, false);
								RescanDataQualityAndIndicatorsForBaseObject();
							}
							catch (Exception ex)
							{
								if (HandleWizardSelectorError(e, ex.Message))
									break;
								throw;
							}	
							e.Stop = true;
							RescanObject(e);
						}
						else
						{
							CreateEditEvent(e);
							base.HandleEvent(e);
						}
					}
					finally
					{
						// Runs on every break and on exceptions, so the popup-removal part is
						// always added.
						e.ResponseParts.Add(new RemovePopupModel()
						{
							SenderId = senderId
						});
					}

					break;
				}
				default:
				{
					base.HandleEvent(e);
					break;
				}
			}
		}
	}
}
