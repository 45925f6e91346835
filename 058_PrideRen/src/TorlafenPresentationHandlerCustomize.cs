/*
 * Opens a customization dialog by turning a Start event into a view-details operation on a
 * temporary CntxCustomization instance, shown in the "CustomizationDialog" view, and passing it to
 * the edit handler this class derives from. The button it builds carries ButtonName, which
 * IsCustomizeEditor looks for, so an event already aimed at the customization editor keeps its own
 * action info.
 */
using System;
using ObdaLix;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Event handler that opens the customization dialog.
	/// </summary>
	/// <stereotype>stateless</stereotype>
	public class AlfaPresentationHandlerCustomize : AlfaPresentationHandlerEdit
	{
		public const string ButtonName = "Customize";
		public AlfaPresentationHandlerCustomize(AlfaPresentationManager aMngr) : base(aMngr)
		{
			ms = aMngr.ModelSource;
		}

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			switch(e.Type)
			{
				case PresentationEventType.Start:
					e.SubType = ButtonOperation.ViewDetails;
					// Skipped in both customize test modes, and when the event already carries the
					// Customize button, so that existing action info is not replaced.
					if(e.TestMode != AlfaViewTestMode.CustomizeEditor &&
					   e.TestMode != AlfaViewTestMode.CustomizeCustomEditor &&
					   !IsCustomizeEditor(e))
					{
						AlfaButton b = new AlfaButton();
						b.Name = ButtonName;
						b.Operation = ButtonOperation.ViewDetails;
						b.Transaction = false;
						e.ActionInfo = new AlfaActionInfo(b);
						AlfaClass lc = ms.FindClassByName("CntxCustomization");
						e.ActionInfo.Instance = ms.CreateTmpInstance(lc);
						e.ActionInfo.View = "CustomizationDialog";
					}
			  			base.HandleEvent(e);
					return;
				default:
					base.HandleEvent(e);
					break;
			}
			// After any event other than Start, curEvent goes back to the modal event.
			curEvent = modalEvent;
		}

		public static bool IsCustomizeEditor(PresentationEvent ev)
		{
			return ev.ActionInfo != null &&
				   ev.ActionInfo.Button != null &&
				   ev.ActionInfo.Button.Name == ButtonName;
		}
	}
}
