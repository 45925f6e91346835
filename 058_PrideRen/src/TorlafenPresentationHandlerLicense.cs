/*
 * Shows a license warning or error dialog on a temporary CntxLicense instance and handles its
 * closing. Start keeps the event's license state in licState, makes the event modal and builds a
 * view-details action with no transaction. Editor_Close reads licState, so Start must run first
 * for each dialog. On close, an Exit result ends as a cancelled wizard close. Other results pass
 * through the base edit handler, and the state is then reset to OK.
 */
using System;
using ObdaLix;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Event handler that handles license event and license errors.
	/// </summary>
	/// <stereotype>stateless</stereotype>
	public class AlfaPresentationHandlerLicense : AlfaPresentationHandlerEdit
	{
		public const string LIC_WARNING_DLG = "CntxLicenseDialog_WarningMsg";
		public const string LIC_ERROR_DLG = "CntxLicenseDialog_ErrorMsg";

		protected AlfaLicenseValidationState licState = null;

		public AlfaPresentationHandlerLicense(AlfaPresentationManager aMngr) : base(aMngr)
		{
			ms = aMngr.ModelSource;
		}

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			switch(e.Type)
			{
				case PresentationEventType.Start:
					licState = e.LicenseState;
					SetModalEvent(e);
					e.ActionInfo = new AlfaActionInfo();
					e.ActionInfo.Button = new AlfaButton();
					e.ActionInfo.Button.Transaction = false;
					e.Type = PresentationEventType.Start;
					e.ActionInfo.SetOperation(ButtonOperation.ViewDetails);
					e.SubType = ButtonOperation.ViewDetails;
					e.ActionInfo.View = LIC_WARNING_DLG;
					// Only an Error result gets the error view; every other result keeps
					// LIC_WARNING_DLG.
					if(licState.Result == AlfaLicenseValidationState.Results.Error)
					{
						e.ActionInfo.View = LIC_ERROR_DLG;
					}
					e.ActionInfo.Button.Transaction = false;
					AlfaClass lc = ms.FindClassByName("CntxLicense");
					e.ActionInfo.Instance = ms.CreateTmpInstance(lc);
					ms.Context.PutValue(e.ActionInfo.Instance, "Message", licState.Message);
					LogHelper.WriteInfo(LogSubjects.Presentation , "AlfaPresentationHandlerLicense HandleEvent Start.");
					base.HandleEvent(e);
					break;

				case PresentationEventType.Editor_Close:
					// Exit clears licState and stops the event as a Wizard_Close with a false
					// argument, without the base editor's close handling.
					if(licState != null && licState.Result == AlfaLicenseValidationState.Results.Exit)
					{
						licState = null;
						e.Set(modalEvent, false );
						e.Type = PresentationEventType.Wizard_Close;
						e.Arg = false;
						this.SetNeedRescan(e);
						ClearPostOperation(e);
						e.Stop = true;
					}
					else 
					{ 
						base.HandleEvent(e);
						if(e.PendingEvent != null)e.PendingEvent.LicenseState = licState;
            			e.LicenseState = null;
						// Set copies the modal event over e, so the Arg left by the base handler
						// is saved here and restored before the event stops.
						object lastEventResult = e.Arg;
						e.Set(modalEvent, false );
						e.Type = PresentationEventType.LicenseForm_Close;
						// For an Error result a "License Error" message is raised, and a new
						// pending Start event is queued behind it.
						if(licState.Result == AlfaLicenseValidationState.Results.Error)
						{
							e.PendingEvent = new PresentationEvent();
							e.Type = PresentationEventType.Message_Close;
							e.EventMessage = new EventMessage("License Error");
							e.EventMessage.MessageType = (MessageType)(licState.Result == AlfaLicenseValidationState.Results.Error ? MessageType.Error : MessageType.Warning);
							e.PendingEvent.Type = PresentationEventType.Start;
						}

						licState.Result = AlfaLicenseValidationState.Results.OK;
						LogHelper.WriteInfo(LogSubjects.Presentation , "AlfaPresentationHandlerLicense HandleEvent Close.");
						e.Arg = lastEventResult;
						e.Stop = true;
					}
					break;
			}
		}
	}
}
