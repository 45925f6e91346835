/*
 * Lets the user choose a stereotype for a class before a pending event goes on, either from a
 * stereotype list or through a decision-tree wizard. Show events store the list or the wizard and
 * make the event modal. Close events restore the modal event, stop propagation, and then either
 * clear PendingEvent or rewrite its class name as class and stereotype joined by a colon. Wizard
 * Forward and Back go to the wizard after the step's state manager leaves its node. Forward past
 * the last step counts as an accepted close.
 */
using PrideRen.PresentationEventHandlers;
using System;
using ObdaLix;
using QuanoLix;
using AlfaCore;


namespace PrideRen
{
	/// <summary>
	/// Summary description for TorlafenPresentationHandlerSelectStereotype.
	/// </summary>
	public class AlfaPresentationHandlerSelectStereotype : AlfaPresentationHandler
	{
			
		/// <summary>
		/// Replaced by StereotypeSelector_Show and indexed with the integer the selector close
		/// returns.
		/// </summary>
		AlfaStereotypeArray stereotypes = new AlfaStereotypeArray();

		public  AlfaPresentationHandlerSelectStereotype(AlfaPresentationManager aMngr) : base (aMngr ,null)
		{		
		}

		public override void HandleEvent(PresentationEvent e)
		{
			this.curEvent = e;
			switch(e.Type)
			{
				case PresentationEventType.StereotypeSelector_Show:
					stereotypes = (AlfaStereotypeArray)e.Arg;
					SetModalEvent(e);
					break;

				case PresentationEventType.StereotypeSelector_Close:
					object arg = e.Arg;
					e.Set(modalEvent, false );
					e.Type = PresentationEventType.StereotypeSelector_Close;
					e.Arg = arg;
					e.Stop = true;
					if(e.Arg is int) 
					{
						int sIndex = (int)e.Arg;
						if(sIndex == -1)
						{
							e.PendingEvent = null;
							break;
						}
						PresentationEvent pe = e.PendingEvent;
						AlfaCore. AlfaClass theClass  = ms.FindClassByName(e.ActionInfo.ClassName);
						// Class "Order" with stereotype "Urgent" gives "Order:Urgent". The pending
						// class name stays unchanged when the class is not found.
						if (theClass != null) pe.ActionInfo.ClassName = theClass.Name + ":" + stereotypes[sIndex].Name;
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
					// A false result cancels, so the pending event is dropped.
					if(!lastEventResult) {
						e.PendingEvent = null;
					}else
					{
						AlfaWizard curW1 = (AlfaWizard)presObject;
						AlfaWizardStep currentStep1 = curW1.CurrentStep;
						DecisionTreeStateManager dStateManager1 = (DecisionTreeStateManager)currentStep1.Tag;
						AlfaNameValueCollection currentValues = dStateManager1.GetSelectedValues();
						// The selected values come from the current step's state manager. An empty
						// Stereotype value cancels; otherwise the values and the combined class
						// name go to the pending event.
						string stereotype = currentValues["Stereotype"];
						if(string.IsNullOrEmpty(stereotype)) {
							e.PendingEvent = null;	
						}else
						{
							PresentationEvent pe = e.PendingEvent;
							AlfaCore.AlfaClass theClass  = ms.FindClassByName(e.ActionInfo.ClassName);
							if (theClass != null) 
							{
								pe.ActionInfo.Values = currentValues;
								pe.ActionInfo.ClassName = theClass.Name + ":" + stereotype;
							}
						}
					}
					break;
			}
		}
	}
}
