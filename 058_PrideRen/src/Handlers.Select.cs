/*
 * Lets the user pick references in a modal selector, then hands the picked references to the
 * action. Start builds the selector view and stores the event as the modal event. A later
 * Selector_Close or UploadFile_Close restores that event and checks the selection. If the
 * selection is empty, the operation is cleared; otherwise it is stored as the action's reference
 * block and a rescan is flagged.
 */
using PrideRen.PresentationEventHandlers;
using System;

using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public class AlfaPresentationHandlerSelect : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerSelect(AlfaPresentationManager aMngr)
            : base(aMngr, null)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;

            switch (e.Type)
            {
                case PresentationEventType.Start:
                    PreprocessEvent(e);
                    e.Type = PresentationEventType.Selector_Show;

                    CreateSelectorView(e);

                    e.CurrentObject = presObject;

                    SetModalEvent(e);
                    break;

                case PresentationEventType.Selector_Close:
                case PresentationEventType.UploadFile_Close:
                    // Arg holds the selector's result. It is saved before Set so that restoring
                    // the modal event cannot lose it.
                    object arg = e.Arg;

                    e.Set(modalEvent, false);
                    e.Stop = true;

                    e.Arg = arg;
                    e.NeedRescan = false;
                    e.Type = PresentationEventType.Selector_Close;
                    
                    // When files are pending, the value returned by UploadFiles replaces the
                    // selector result as Arg.
                    if (files != null)
                    {
                        e.Arg = UploadFiles(e);
                    }

                    // Stop is already true and NeedRescan false at this point. So a null result, a
                    // result of another type, or an empty array ends the event with the operation
                    // cleared and no rescan.
                    if (e.Arg == null || !(e.Arg is AlfaRefArray) ||
                            ((AlfaRefArray)e.Arg).Count == 0)
                    {
                        ClearPostOperation(e);
                        return;
                    }

                    AlfaRefArray refArray = (AlfaRefArray)e.Arg;
                    CompleteSelection(refArray);
                    // Entries can still be empty after CompleteSelection. For example, three
                    // selected entries with two of them empty leave a count of 1 and go on, while
                    // all three empty leave 0 and clear the operation.
                    refArray.RemoveEmpty();
                    if (refArray.Count == 0)
                    {
                        ClearPostOperation(e);
                        return;
                    }

                    e.ActionInfo.RefBlock = refArray;
                    e.NeedRescan = true;
                    break;

                default:
                    base.HandleEvent(e);
                    break;
            }
        }
    }
}
