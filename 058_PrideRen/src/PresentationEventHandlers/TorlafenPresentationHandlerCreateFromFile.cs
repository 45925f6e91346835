/*
 * Puts a file-upload step in front of creation. Start shows the upload dialog as a modal event,
 * UploadFile_Close uploads the files and re-enters the inherited create flow as a Start, and
 * Message_Close stops the event with a rescan.
 */
using QuanoLix;

namespace PrideRen.PresentationEventHandlers
{
	public class AlfaPresentationHandlerCreateFromFile : AlfaPresentationHandlerCreate
	{
		public AlfaPresentationHandlerCreateFromFile(AlfaPresentationManager aMngr)
			: base(aMngr)
		{
		}

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			switch (e.Type)
			{
				case PresentationEventType.Start:
				{
					SetModalEvent(e);
					e.Type = PresentationEventType.UploadFile_Show;
					e.CurrentObject = presObject;
					// The button's extension is used only when the event carries none of its own.
					if (e.ActionInfo != null && e.ActionInfo.Button != null && string.IsNullOrWhiteSpace(e.FileExt) && !string.IsNullOrWhiteSpace(e.ActionInfo.Button.FileExt))
						e.FileExt = e.ActionInfo.Button.FileExt;
					break;
				}
				case PresentationEventType.UploadFile_Close:
				{
					e.Set(modalEvent, false);
					e.Type = PresentationEventType.UploadFile_Close;
					// Null files end the chain without creating anything.
					if (files == null)
					{
						ClearPostOperation(e);
						e.Stop = true;	
					}
					else
					{
						UploadFiles(e);
						e.Type = PresentationEventType.Start;
						// CreateFromFileNoCond is mapped to CreateFromFile and any other subtype
						// to Create before the inherited create flow runs as a Start.
						if (e.SubType == ButtonOperation.CreateFromFileNoCond)
						{
							e.SubType = ButtonOperation.CreateFromFile;
							e.ActionInfo.SetOperation(ButtonOperation.CreateFromFile);
						}
						else
						{
							e.ActionInfo.SetOperation(ButtonOperation.Create);
							e.SubType = ButtonOperation.Create;
						}
						base.HandleEvent(e);
						// NeedRescan is set after the base call, so it holds whatever the base
						// handler set.
						e.NeedRescan = true;
					}
					break;
				}
				case PresentationEventType.Message_Close:
				{
					e.Stop = true;
					e.NeedRescan = true;
					break;
				}
				default:
				{
					base.HandleEvent(e);
					break;
				}
			}
		}
	}
}
