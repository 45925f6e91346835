/*
 * Opens a customization dialog through the inherited edit flow, using a temporary instance of the
 * CntxCustomization class. On Start it builds its own button and action info unless the event is
 * in a customize test mode or already comes from this handler.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.PresentationEventHandlers
{
	public class AlfaPresentationHandlerCustomize : AlfaPresentationHandlerEdit
	{
		/// <summary>
		/// IsCustomizeEditor matches on this name to recognise events this handler has already set
		/// up.
		/// </summary>
		public const string ButtonName = "Customize";

		public AlfaPresentationHandlerCustomize(AlfaPresentationManager aMngr)
			: base(aMngr)
		{
			// ms is set here because Start uses it to find the class and create the temporary
			// instance.
			ms = aMngr.ModelSource;
		}

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			if (e.Type == PresentationEventType.Start)
			{
				// The subtype becomes Edit in every case, including test modes and events that
				// already carry this handler's button.
				e.SubType = ButtonOperation.Edit;
				if (e.TestMode != AlfaViewTestMode.CustomizeEditor && e.TestMode != AlfaViewTestMode.CustomizeCustomEditor &&
					!IsCustomizeEditor(e))
				{
					// Prepare ActionInfo
					AlfaButton btn = new AlfaButton();
					btn.Name = ButtonName;
					btn.Operation = ButtonOperation.Edit;
					btn.Transaction = false;
					e.ActionInfo = new AlfaActionInfo(btn);
					AlfaClass? CustomizationClass = ms.FindClassByName("CntxCustomization");
					e.ActionInfo.Instance = ms.CreateTmpInstance(CustomizationClass!);
					e.ActionInfo.View = "CustomizationDialog";
				}

				base.HandleEvent(e);
				return;
			}

			base.HandleEvent(e);
			// After non-Start events, curEvent points at the stored modal event rather than at e.
			curEvent = modalEvent;
		}

		public static bool IsCustomizeEditor(PresentationEvent ev)
		{
			return ev.ActionInfo != null && ev.ActionInfo.Button != null && ev.ActionInfo.Button.Name == ButtonName;
		}
	}
}
