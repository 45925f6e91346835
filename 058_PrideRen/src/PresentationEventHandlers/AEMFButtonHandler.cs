/*
 * Registers an event with the BRIRITOR trigger type, together with the current user and profile
 * name, in the model's event manager. It then sets the event to show a translated confirmation
 * message. When a class operation is attached, it supplies the view and a parameter dictionary.
 * Otherwise the button's Parameters are passed in the view position, with no dictionary.
 */
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Events;

namespace PrideRen.PresentationEventHandlers;

public class AEMFButtonHandler : AbstractButtonHandler, IAlfaClassOperationButtonHandler
{
    public AEMFButtonHandler(AlfaModelSource ms, AlfaReference contextReference, AlfaStrArray tmpFiles) : base(ms,
        contextReference, tmpFiles)
    {
    }

    public void Process(PresentationEvent e, AlfaButton aBtn)
    {
        if (e.ActionInfo.ClassOperation is not null)
        {
            string? arguments = e.ActionInfo.ClassOperation.Arguments;
            // StringsHelper splits the Arguments text into the key/value dictionary that
            // RegisterEvent receives as event parameters.
            Dictionary<string, string> prmators = StringsHelper.GetKeyValueFromCommaSeperatedString(arguments);

            _ms.EventManager.RegisterEvent(
                e.ActionInfo.ClassOperation.View,
                e.ActionInfo.Reference,
                _contextReference,
                AlfaReference.Empty,
                prmators,
                string.Empty,
                default,
                0,
                false,
                EventTriggerTypes.BRIRITOR,
                _ms.User.Name,
                _ms.User.CurrentProfile.Name);
        }
        else
        {
            _ms.EventManager.RegisterEvent(
                aBtn.Parameters,
                e.ActionInfo.Reference,
                _contextReference,
                AlfaReference.Empty,
                null,
                string.Empty,
                default,
                0,
                false,
                EventTriggerTypes.BRIRITOR,
                _ms.User.Name,
                _ms.User.CurrentProfile.Name);
        }

        // This runs after either registration branch, so the same confirmation is shown whichever
        // source supplied the view.
        e.ActionInfo.NextOperation = ButtonOperation.Message;
        e.ActionInfo.Message = Tr.Translate("Briritor Event triggered successfully");
    }
}
