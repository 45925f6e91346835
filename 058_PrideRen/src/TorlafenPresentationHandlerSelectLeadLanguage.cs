/*
 * Runs a modal lead-language choice for a pending event, either as a plain selector over a culture
 * list or as a decision-tree wizard. The choice is written into the pending event's action info.
 * Show events store the culture array or build the wizard in presObject, and make the event modal.
 * Close events copy the modal event back, stop propagation and clear PendingEvent when the choice
 * is cancelled or empty. Forward on the wizard's last step is treated as an accepted close.
 */
using PrideRen.PresentationEventHandlers;
using System;
using ObdaLix;
using QuanoLix;
using AlfaCore;


namespace PrideRen
{
	/// <summary>
	/// Summary description for TorlafenPresentationHandlerSelectLeadLanguage
	/// </summary>
	public class AlfaPresentationHandlerSelectLeadLanguage : AlfaPresentationHandler
	{	
		/// <summary>
		/// Replaced by the Show event's argument and indexed by the integer the selector close
		/// returns.
		/// </summary>
		AlfaMMCultureArray cultures = new AlfaMMCultureArray();

		public  AlfaPresentationHandlerSelectLeadLanguage(AlfaPresentationManager aMngr) : base (aMngr ,null)
		{		
		}

		public override void HandleEvent(PresentationEvent e)
		{
			this.curEvent = e;
			switch(e.Type)
			{
				case PresentationEventType.LeadLanguageSelector_Show:
					cultures = (AlfaMMCultureArray)e.Arg;
					SetModalEvent(e);
					break;

				case PresentationEventType.LeadLanguageSelector_Close:
					object arg = e.Arg;
					e.Set(modalEvent, false );
					e.Type = PresentationEventType.LeadLanguageSelector_Close;
					e.Arg = arg;
					e.Stop = true;
					// Arg is the chosen index; -1 or a non-integer value cancels by clearing
					// PendingEvent. A null entry at that index sets LeadLanguage to 0, and any
					// other entry sets its BaseCulture.
					if(e.Arg is int) 
					{
						int lIndex = (int)e.Arg;
						if(lIndex == -1)
						{
							e.PendingEvent = null;
							break;
						}
						PresentationEvent pe = e.PendingEvent;
						if (cultures[lIndex] == null)
							pe.ActionInfo.LeadLanguage = 0; // "none"
						else 
							pe.ActionInfo.LeadLanguage = cultures[lIndex].BaseCulture;
					}else
						e.PendingEvent = null;

					break;

				case PresentationEventType.Wizard_Show:
					QuanoLix.DecisionTreeDef dt = (QuanoLix.DecisionTreeDef)(e.Arg);
					AlfaWizard wizard = AlfaWizard.CreateDecisionTreeWizard(ms, dt.Name);
					presObject = wizard;
					SetModalEvent(e);
					break;

				case PresentationEventType.Wizard_Forward:
				case PresentationEventType.Wizard_Back:
					AlfaWizard curW = (AlfaWizard)presObject;

					// automatically close wizard if we don't show results
					if (e.Type == PresentationEventType.Wizard_Forward && !curW.HasNextStep())
					{
						e.Type = PresentationEventType.Wizard_Close;
						e.Arg = true;
						this.HandleEvent(e);
						break;
					}

					AlfaWizardStep currentStep = curW.CurrentStep;
					DecisionTreeStateManager dStateManager = (DecisionTreeStateManager)currentStep.Tag;
					// The current step's state manager leaves its node before the wizard
					// preprocesses and executes the move.
					dStateManager.LeaveNode(null,e.Type);					
					curW.PreprocessEvent(e);
					curW.ExecuteEvent(e);
					break;

				case PresentationEventType.Wizard_Close:
					bool lastEventResult = (bool)e.Arg;
					e.Set(modalEvent , false );
					e.Stop = true; // do not send the event to parent controls
					e.NeedRescan = false;
					e.Type= PresentationEventType.Wizard_Close;
					if(!lastEventResult) {
						e.PendingEvent = null;
					}else
					{
						AlfaWizard curW1 = (AlfaWizard)presObject;
						AlfaWizardStep currentStep1 = curW1.CurrentStep;
						DecisionTreeStateManager dStateManager1 = (DecisionTreeStateManager)currentStep1.Tag;
						AlfaNameValueCollection currentValues = dStateManager1.GetSelectedValues();
						// An empty Culture value cancels the pending event. Otherwise all selected
						// values are passed to it, but only when the action's class name resolves
						// to a class.
						string culture = currentValues["Culture"];
						if(string.IsNullOrEmpty(culture)) {
							e.PendingEvent = null;	
						}else
						{
							PresentationEvent pe = e.PendingEvent;
							AlfaCore.AlfaClass theClass  = ms.FindClassByName(e.ActionInfo.ClassName);
							if (theClass != null) 
							{
								pe.ActionInfo.Values = currentValues;
							}
						}
					}
					break;
			}
		}
	}
}
