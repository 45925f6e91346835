using System;
using ObdaLix;

using QuanoLix;

using AlfaCore;

namespace PrideRen{
	/// <summary>
	/// Event handler that uploads a file and then opens the instance.
	/// </summary>
	public class AlfaPresentationHandlerEditFromFile : AlfaPresentationHandlerEdit
	{
		
		/// <summary>
		/// Constructs a new handler working within a presentation manager.
		/// </summary>
		/// <param name="aMngr" > The presentation manager.</param>
		public AlfaPresentationHandlerEditFromFile(AlfaPresentationManager aMngr) : base(aMngr)
		{
			
		}


		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			switch(e.Type)
			{
				case PresentationEventType.Start:
				{
					// open upload editor
					SetModalEvent(e);
					e.Type = PresentationEventType.UploadFile_Show;
					e.CurrentObject = presObject;
					if (e.ActionInfo != null && e.ActionInfo.Button != null)
					{
					  if (string.IsNullOrWhiteSpace(e.FileExt) && !string.IsNullOrWhiteSpace(e.ActionInfo.Button.FileExt)) e.FileExt = e.ActionInfo.Button.FileExt;
					}
					return;
				}
				case PresentationEventType.UploadFile_Close:
					e.Set(modalEvent, false);
					e.Type = PresentationEventType.UploadFile_Close;
					// When no file was uploaded, the operation is cancelled.
					if (files == null) {
						ClearPostOperation(e);
						e.Stop = true;
					}
					else {
						this.UploadFiles(e);
						//prepare for opening the instance
						e.Type = PresentationEventType.Start;
						// EditFromFile opens the instance for editing. Every other subtype only
						// views it.
						if (e.SubType == ButtonOperation.EditFromFile)
						{
								e.SubType = ButtonOperation.Edit;
								e.ActionInfo.SetOperation(ButtonOperation.Edit);
						}else
						{
							e.ActionInfo.SetOperation(ButtonOperation.ViewDetails);
							e.SubType = ButtonOperation.ViewDetails;
						}
						base.HandleEvent(e);
						e.NeedRescan = true;
					}
				break;
				// Closing a message ends the event here and refreshes the screen.
				case PresentationEventType.Message_Close:
					e.Stop = true;
					e.NeedRescan = true;
				break;

				default:
					base.HandleEvent (e); 
					break;

			}
		}

	}
}
