/*
 * Registers a file download. On Start the event is preprocessed and stored as modal; unless it has
 * become a message, it turns into Download_File carrying presObject as its current object. The
 * closing Message_Close stops the event and asks for a rescan, and other types go to the base
 * handler.
 */
using QuanoLix;

namespace PrideRen.PresentationEventHandlers
{
    // =============================== TorlafenPresentationHandlerDownloadFile ===============================

    /// <summary>
    /// Event handler for registering downloading file
    /// </summary>
    public class AlfaPresentationHandlerDownloadFile : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerDownloadFile(AlfaPresentationManager aMngr) : base(aMngr)
        {
        }

        public override void HandleEvent(PresentationEvent e)
        {
            curEvent = e;

            switch (e.Type)
            {
                case PresentationEventType.Start:
                    PreprocessEvent(e);
                    SetModalEvent(e);

                    // If the type is Message_Show here, that message is shown instead and no
                    // download starts.
                    if (e.Type != PresentationEventType.Message_Show)
                    {
                        // Start of downloading
                        e.Type = PresentationEventType.Download_File;
                        e.CurrentObject = presObject;
                    }
                    break;
                case PresentationEventType.Message_Close:
                    e.Stop = true;
                    e.NeedRescan = true;
                    break;
                default:
                    base.HandleEvent(e);
                    break;
            }

        }
    }
}
