/*
 * Looks up the ADIF button and its arguments for the event's class operation, then hands them to
 * ADIF_SchemeManager to run an export or an import that needs no file. A non-empty text returned
 * by that import turns the event into an informational OK message box.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace PrideRen.PresentationEventHandlers;

public class ADIFButtonHandler : AbstractButtonHandler, IAlfaClassOperationButtonHandler
{
    public ADIFButtonHandler(AlfaModelSource ms, AlfaReference contextReference, AlfaStrArray tmpFiles) : base(ms,
        contextReference, tmpFiles)
    {
    }

    public void Process(PresentationEvent e, AlfaButton aBtn)
    {
        ADIF_Button adif_Button = new ADIF_Button();
        ADIF_Arguments adif_Arguments = new ADIF_Arguments();
        (adif_Button, adif_Arguments) = ADIFButtonFactory.GetADIFDetails(_ms, e.ActionInfo.ClassOperation);
        ADIF_SchemeManager ADIFManager = new ADIF_SchemeManager(_ms);
        // The string comparisons are ordinal and case-sensitive. Any other type, or an import with
        // FileRequired set, leaves the event unchanged.
        if (adif_Button.Type.Equals("Export"))
        {
            ADIFManager.RunExport(adif_Button, adif_Arguments, _tmpFiles);
        }
        else if (adif_Button.Type.Equals("Import") && !adif_Button.FileRequired)
        {
            string importAborted = ADIFManager.RunImportWithoutFile(adif_Button, adif_Arguments);
            if (!String.IsNullOrEmpty(importAborted))
            {
                e.Message = importAborted;
                e.Type = PresentationEventType.Message_Show;
                e.EventMessage = new EventMessage(e.Message, MessageType.Info, MessageBoxButtons.OK, "");
            }
        }
    }
}
