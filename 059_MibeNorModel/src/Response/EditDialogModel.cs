/*
 * Describes an edit dialog as a response part: caption and header, the embedded view model with
 * its controls, dialog buttons, frame and content sizes, and optional wizard settings, including a
 * steps list with the server event and parameter names it uses. Most members have no initial value
 * and stay null or zero until set.
 */
using System.Collections.Generic;
using MibeNor.Model.Response.AlfaControlModels;

namespace MibeNor.Model.Response
{
    public class EditDialogModel : ResponseModelPart
    {
        /// <summary>
        /// Starts empty rather than null, as ViewWidth does.
        /// </summary>
        public string Position { get; set; } = string.Empty;
        public string DialogCaption
        {
            get;
            set;
        }

        public string HeaderHtml
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, so a missing header height is told apart from zero.
        /// </summary>
        public int? HeaderHeight { get; set; }

        public string ViewWidth { get; set; } = string.Empty;

        public AlfaViewModel ViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// No list is created here; it stays null until assigned.
        /// </summary>
        public IList<DialogButtonModel> DialogButtons
        {
            get;
            set;
        }

        public string ExitButtonHint { get; set; }

        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }

        public int ContentWidth { get; set; }
        public int ContentHeight { get; set; }

        public string WizardImage { get; set; }
        public string WizardStepInfo { get; set; }
        public string WizardStepCaptionColor { get; set; }
        public string WizardSelectedButtonHint { get; set; }

        public string WizardHelpLinkHref { get; set; }
        public string WizardHelpLinkText { get; set; }

        public string CrossClickEventName { get; set; }
        /// <summary>
        /// Nullable, so an unset choice stays distinct from false.
        /// </summary>
        public bool? DisableCloseCross { get; set; }

        public ListBoxModel StepsList { get; set; }
        public string StepsListCaption { get; set; }

        public string StepsListHint { get; set; }

        public string StepsListServerEventTypeName { get; set; }

        public string StepsListServerEventParamName { get; set; }

        /// <summary>
        /// Null when no dialog type is set.
        /// </summary>
        public EditDialogModelTypes? Type { get; set; }

        /// <summary>
        /// Property to specify if a PopupWindow properties like  margin around the window,
        ///  should apply to the Alfadialog to be displayed.
        /// </summary>
        public bool PopupWindow { get; set; } = false;

    }


}
