/*
 * Handles the search button of a role control in a view. Start either opens a details editor on
 * the role's current reference or opens a selector. The matching close event writes the result
 * back to whatever started it. Editor close validates through CompleteEditOperation, runs the
 * workflow after-edit step and ends the transaction that Start may have opened. Selector close
 * applies the first non-empty chosen reference.
 */
using PrideRen.PresentationEventHandlers;
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;

using ObdaLix;
using QuanoLix;

using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Handler supporting user interface events for an TorlafenPresentationHandler.
	/// </summary>
	/// <supplierCardinality>1</supplierCardinality>
	/// <supplierCardinality>1</supplierCardinality>
	public class AlfaPresentationHandlerRoleEditSearch : AlfaPresentationHandler
	{
		/// <summary>
		/// Constructs a new role editor handler working within a presentation manager.
		/// </summary>
		/// <param name="aMngr"> The presentation manager.</param>
		public AlfaPresentationHandlerRoleEditSearch(AlfaPresentationManager aMngr)
			: base(aMngr, null)
		{
		}

		/// <summary>
		/// Set at Start and read by both close cases. It is the view, SelectorBasedObjectView or
		/// AlfaPresentationDataSet that receives the result.
		/// </summary>
		IPresentationObject realSender = null;

		/// <summary>
		/// Returns false, with ev rewritten as a message event, when the edit may not finish;
		/// returns true otherwise. The checks run in this order: mandatory controls, unique key,
		/// the view's exit method, then pending submit messages.
		/// </summary>
		protected bool CompleteEditOperation(PresentationEvent ev)
		{
        	AlfaView aView = null;
            if (presObject is AlfaView) aView = (AlfaView)presObject;
            if (presObject is AlfaWizard) aView = ((AlfaWizard)presObject).CurrentView;

			if ( aView != null ) {
				AlfaControlArray aca = aView.ValidateControls();
				// Each failing control adds its Id to ev.Result, separated by spaces, and its
				// translated caption on a new line of the message; controls "a" and "b" give
				// Result "a b".
				if (((ArrayList)aca).Count > 0 )
				{
					ev.Type = PresentationEventType.Editor_Validation_Error;
					ev.Result = "";
					String mess = AlfaCore.Tr.Translate("The following fields are mandatory:");
					for (int i=0;i<((ArrayList)aca).Count; i++ )
					{
						if (ev.Result!="") ev.Result+=" ";
						ev.Result+=aca[i].Id;
						mess = mess + "\r\n" + AlfaCore.Tr.TranslateMM(aca[i].Caption);
					}
					if (presObject is AlfaWizard) mess = mess + "\r\n" + AlfaCore.Tr.Translate("Define the fields before you proceed.");
					else mess = mess + "\r\n" + AlfaCore.Tr.Translate("Define the fields and then click the OK button.");
					ev.EventMessage = new EventMessage(mess, MessageType.Stop, MessageBoxButtons.OK );
					return false;
				}

				aView.OnCheckUniqueKey();
				if (aView.ErrorState.IsError)
				{
					ev.Type = PresentationEventType.Editor_Message_Show;
					ev.EventMessage = new EventMessage(aView.ErrorState.Message, MessageType.Stop, MessageBoxButtons.OK );
					ev.EventMessage.Subject = aView.ErrorState.Subject;
					return false;
				}

				aView.OnExitMethod(true);

				// Any state set by the exit method, even an OK one, stops the close and is shown
				// as an Error, Warning or Info message.
				if (aView.ErrorState.IsError || aView.ErrorState.IsWarning || aView.ErrorState.IsOk) {
					ev.Type = PresentationEventType.Editor_Message_Show;
					MessageType mt = aView.ErrorState.IsError  ? MessageType.Error  :
									 aView.ErrorState.IsWarning?  MessageType.Warning :MessageType.Info;
					ev.EventMessage = new EventMessage(aView.ErrorState.Message ,mt, MessageBoxButtons.OK );
					return false;
				}
				else if(!aView.CurrentSubmitMessage.IsEmpty)
				{
					ev.Type = PresentationEventType.Message_Show;
					ev.EventMessages = aView.CurrentSubmitMessage.ToEventMessages();
					// clear the message
					aView.CurrentSubmitMessage.Clear();
					return false;
				}

				//In case we have changed the instance in the OnExitMethod we must copy change back to the action info.
				if (ev.ActionInfo != null && ev.ActionInfo.Instance != null && aView.BaseInstance != null && ev.ActionInfo.Instance != aView.BaseInstance)
				{
					// The exit method may have replaced the view's base instance, so the action
					// info takes the new one.
					ev.ActionInfo.Instance = aView.BaseInstance;
				}
			}else
			{
				if(aView == null)
				{
					// Reached only when presObject is neither an AlfaView nor an AlfaWizard.
					AlfaCore.AlfaException e = new AlfaCore.AlfaException(AlfaCore.Tr.Translate("CurrentObject is neither AlfaWizard nor AlfaView"));
					LogHelper.WriteDebug(LogSubjects.Presentation, "AlfaPresentationHandlerRoleEditSearch.CompleteEditOperation - aView object is null", e, false);
					throw e;
				}
			}
			return true;
		}

		/// <summary> 
		/// Handler function for user interface events.
		/// </summary>
		/// <param name="e"> The event that is to be processed.</param>
		public override void HandleEvent(PresentationEvent e)
		{
			this.curEvent = e;
			switch (e.Type)
			{
				case PresentationEventType.Start:
					realSender = e.Sender;
					AlfaView theView = e.Sender as AlfaView;
					AlfaControl aLabelControl = theView.FindControlById(e.ButtonId);
					if(aLabelControl == null) 
						throw new PrideRenException(AlfaCore.Tr.Translate("Cannot find interface control to search for role in editor."));
					// A selector-based view, or a data set when the subtype asks for a selector,
					// becomes the sender for preprocessing and later receives the selection.
					if (aLabelControl.PresentationObject is SelectorBasedObjectView || 
					   (aLabelControl.PresentationObject is AlfaPresentationDataSet && e.SubType == ButtonOperation.UseSelector)) 
					{
						realSender = aLabelControl.PresentationObject;
						e.Sender = aLabelControl.PresentationObject; // pass the TorlafenPresentationDataSet
					}
					
					if(e.SubType == ButtonOperation.ViewDetails)
					{
						AlfaReference selectedTitleRef = aLabelControl.GetRoleEditorSearch_Role();
						if( !AlfaReference.IsNullOrEmpty(selectedTitleRef))
						{
							e.ActionInfo = new AlfaActionInfo();
							e.ActionInfo.Reference = selectedTitleRef;
							e.ActionInfo.Instance = ms.GetInstance(selectedTitleRef);
							e.ActionInfo.Button = new AlfaButton(ButtonOperation.ViewDetails);
							e.ActionInfo.Button.Transaction = true;
							// A transaction is started only while iTrans is zero.
							if (this.iTrans == 0) 
							{
								this.StartTransactionIfAny(e);
							}
							try 
							{
								this.PreprocessEvent(e);
							}
							finally
							{
								// The sender is set back to the original view even if
								// preprocessing throws.
								e.Sender = theView;
							}
							manager.WorkflowHandler.CompleteEditInstance(e.ActionInfo.Instance);
							try 
							{
								e.Type = PresentationEventType.Editor_Show;
								this.CreateEditView(e);
								e.CurrentObject = presObject;
								this.SetModalEvent(e);
							}
							catch (System.Exception exp)
							{
								// If the editor cannot be built, the transaction is ended with a
								// false result and the exception is rethrown.
								LogHelper.WriteDebug(LogSubjects.Presentation ,exp.Message,exp ,false); 
								EndTransaction(false);
								throw;
							}
						}
					}
					else
					{
						try
						{
							this.PreprocessEvent(e);
						}
						finally
						{
							e.Sender = theView; 
						}
						e.Type = PresentationEventType.Selector_Show;
						this.CreateSelectorView(e);
						e.CurrentObject = presObject;
						this.SetModalEvent(e);
					}
					break;

				case PresentationEventType.Editor_Close:
					// Arg is true for OK and false for cancel. Only OK runs validation, and a
					// failed validation returns before the workflow step and EndTransaction.
					bool lastEventResult = (bool)e.Arg;
					e.Set(modalEvent , false );
					e.Type = PresentationEventType.Control_RoleEditSearchEditorClosed;
					e.Arg = lastEventResult;

					if (lastEventResult)
					{
						if (!CompleteEditOperation(e)) return;
					}
					manager.WorkflowHandler.AfterEditInstance(e.ActionInfo.Instance , lastEventResult);
					SaveAsRecentObject(e.ActionInfo.Reference);

					// The post operation is kept only when the next operation opens a dashboard by
					// id.
					if(e.ActionInfo.NextOperation != ButtonOperation.OpenDashboardById)
						ClearPostOperation(e);
					ExecuteAfterEditEvent(e , lastEventResult);
					e.NeedRescan = false;
					if (lastEventResult)
					{ 
						if(realSender is AlfaView)
						{
							AlfaView senderView = realSender as AlfaView;
							AlfaControl roleControl = senderView.FindControlById(e.ButtonId);
							AlfaReference selectedTitleRef = roleControl.GetRoleEditorSearch_Role();
							senderView.RefreshRoleEditSearchValue(e.ButtonId);
						}
					}
					EndTransaction(lastEventResult);
					e.NeedRescan = false;
					e.Stop = true; // do not send the event to parent controls
					break;
				
				case PresentationEventType.Selector_Close:
					object objQueryResult = e.Arg;
					e.Set(modalEvent , false );
					e.Stop = true; // do not send the event to parent controls
					e.Arg = objQueryResult;
					e.NeedRescan = false;

					e.Type = PresentationEventType.Control_RoleEditSearchClosed;

					// A null result, a non-reference result or an empty result clears the post
					// operation and changes nothing; so does a result left empty after
					// CompleteSelection and RemoveEmpty.
					if(e.Arg == null || !(e.Arg is AlfaRefArray) || ((AlfaRefArray)e.Arg).Count == 0)
					{
						ClearPostOperation(e);
					}else
					{
						AlfaRefArray objances = (AlfaRefArray)e.Arg;
						CompleteSelection(objances);
						objances.RemoveEmpty();
						if (((ArrayList)objances).Count == 0)
						{
							ClearPostOperation(e);
						}else
						{
							// Views and selector-based views use only the first reference, while a
							// data set receives the whole array.
							AlfaReference objance = objances[0];

							// only for TorlafenView
							if(realSender is AlfaView) ((AlfaView)realSender).SetRoleEditSearchValue(e.ButtonId, objance); 

							if (realSender is SelectorBasedObjectView)
							{
								((SelectorBasedObjectView)realSender).SetBaseReference(objance);
								e.NeedRescan = true;
							}
							AlfaPresentationDataSet dsView = realSender as AlfaPresentationDataSet;
							if (dsView != null) 
							{
								dsView.SetSelectorResult(e , objances);
								e.NeedRescan = true; 
							}
						}
					}
					break;

				default:
					try
					{
						base.HandleEvent(e);
					}
					finally
					{
					}
					break;
			}
		}
	}
}
