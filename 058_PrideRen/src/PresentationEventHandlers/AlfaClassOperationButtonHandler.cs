/*
 * Chooses a concrete button handler once, in the constructor, from the button operation kind, then
 * forwards every Process call to it. Only ADIF_Operation and AEMF_TriggerEvent are accepted. Any
 * other kind makes the constructor throw ArgumentException, so no wrapper exists for it.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen.PresentationEventHandlers;

public class AlfaClassOperationButtonHandler
{
    private IAlfaClassOperationButtonHandler _alfaClassOperationButtonHandler;

    public AlfaClassOperationButtonHandler(ButtonOperation buttonType, AlfaModelSource ms,
        AlfaReference contextReference, AlfaStrArray tmpFiles)
    {
        _alfaClassOperationButtonHandler = buttonType switch
        {
            ButtonOperation.ADIF_Operation => new ADIFButtonHandler(ms, contextReference, tmpFiles),
            ButtonOperation.AEMF_TriggerEvent => new AEMFButtonHandler(ms, contextReference, tmpFiles),
            _ => throw new ArgumentException("Unsupported button type")
        };
    }

    public void Process(PresentationEvent e, AlfaButton aBtn)
    {
        _alfaClassOperationButtonHandler.Process(e, aBtn);
    }
}
