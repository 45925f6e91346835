using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Widget: the presentation object of the widget root control (type "Presentation", sub type
    /// "Widget") of a widget view. The root control holds the widget's child controls, which are
    /// shown inside it; a click on one of them (drill-down) selects it, and a navigation from the
    /// widget goes to the reference of the selected control.
    /// </summary>
    public class AlfaPresentationWidget : AlfaPresentationObject
    {
        private AlfaControl selectedControl;

        public AlfaPresentationWidget(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
        }

        /// <summary>The control of the widget: it carries the size and style of the widget and its child controls.</summary>
        public AlfaControl WidgetRootControl
        {
            get { return control; }
        }

        /// <summary>The child control chosen by the last drill-down click; null when none is chosen.</summary>
        public AlfaControl SelectedControl
        {
            get { return selectedControl; }
        }

        /// <summary>
        /// Selects the child control that the client names (its id or its name); an empty or
        /// unknown name clears the selection.
        /// </summary>
        public void SetSelectedControl(string aControlId)
        {
            selectedControl = null;
            if (control == null || string.IsNullOrEmpty(aControlId))
                return;
            string key = aControlId.Trim();
            foreach (AlfaControl ctrl in control.TraverseChildControls())
            {
                if (string.Equals(ctrl.Id, key, StringComparison.Ordinal) || string.Equals(ctrl.Name, key, StringComparison.Ordinal))
                {
                    selectedControl = ctrl;
                    return;
                }
            }
        }

        /// <summary>The reference of the selected child control, otherwise the widget's base reference.</summary>
        public override AlfaRefArray GetSelection()
        {
            AlfaRefArray sel = new AlfaRefArray();
            if (selectedControl != null && !selectedControl.BaseReference.IsEmpty)
                sel.Add(selectedControl.BaseReference);
            else if (control != null && !control.BaseReference.IsEmpty)
                sel.Add(control.BaseReference);
            return sel;
        }
    }
}
