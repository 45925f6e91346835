/*
 * Manages a Navigate button on the view's action bar that opens the variable-presentations graphic
 * view. On init and on each button click, it reads the NumberOfPresentations control and parses it
 * as an integer. The result goes into the view's globals under the key that
 * VariableNumberOfPresentations_ViewHandler reads on entering its view. Navigation is enabled only
 * for a positive count, and the action handler forces a navigate operation to that graphic view.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class VariableNumberOfPresentationsRunner_ViewHandler : AlfaExecutable
    {
        [AlfaMethod("ViewHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            AlfaButton navButton = FindNavigateButton(aView);
            if (navButton == null)
            {
                return;
            }
            navButton.ApplyTo = "System";
            navButton.View = "GraphicView:Example_VariableNuimberOfPresentations";
            SetNavigationState(navButton, aView);
        }

        private AlfaButton FindNavigateButton(IAlfaView aView)
        {
            var mainView = aView as AlfaView;
            // Each null-conditional step returns null in four cases: the view is not an AlfaView,
            // or the ActionBar control, its presentation object or the button is missing.
            return mainView?.FindControlByName("ActionBar")?.PresentationObject?.FindButtonByName("Navigate");
        }

        private void SetNavigationState(AlfaButton aNavButton, IAlfaView aView)
        {
            int? numberOfPresentations = GetNumberOfPresentations(aView);
            // The value is stored even when null, so an unparsable entry overwrites an earlier
            // count.
            aView.Globals[VariableNumberOfPresentations_ViewHandler.NumberOfViewsGlobName] = numberOfPresentations;
            // For example, "3" enables the button, while "0", "-1" or an empty entry disable it.
            aNavButton.Enabled = numberOfPresentations.HasValue && numberOfPresentations.Value > 0;
        }

        private int? GetNumberOfPresentations(IAlfaView aView)
        {
            var mainView = aView as AlfaView;
            int value;
            // A missing control or non-numeric text yields null rather than throwing.
            return int.TryParse(mainView?.GetControlValue("NumberOfPresentations", false), out value) ? value : (int?)null;
        }

        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            anInfo.Button = new AlfaButton(ButtonOperation.Navigate) { View = "GraphicView:Example_VariableNuimberOfPresentations" };
            anInfo.SetOperation(ButtonOperation.Navigate);
            anInfo.View = "GraphicView:Example_VariableNuimberOfPresentations";
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnNumberOfPresentationObjectsSelected(IAlfaView aView, IAlfaControl aBtn)
        {
            // Clicking recomputes the count and the button state so they follow the current entry.
            AlfaButton navButton = FindNavigateButton(aView);
            if (navButton != null)
            {
                SetNavigationState(navButton, aView);
            }
        }
    }
}
