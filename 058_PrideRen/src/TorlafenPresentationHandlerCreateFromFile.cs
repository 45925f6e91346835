using System;
using System.IO;
using ObdaLix;

using QuanoLix;

using AlfaCore;

namespace PrideRen{

	/// <summary>
	/// Event handler that uploads a file and creates a new instance from it.
	/// </summary>
	/// <stereotype>stateless</stereotype>
	/// <supplierCardinality>1</supplierCardinality>
	public class AlfaPresentationHandlerCreateFromFile : AlfaPresentationHandlerCreate
	{

		
		/// <summary>
		/// Constructs a new handler working within a presentation manager.
		/// </summary>
		/// <param name="aMngr" > The presentation manager.</param>
		public AlfaPresentationHandlerCreateFromFile(AlfaPresentationManager aMngr) : base(aMngr)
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
						// The button's file extension is used only when the event does not already
						// have one.
						if (e.ActionInfo != null && e.ActionInfo.Button != null) {
						  if (string.IsNullOrWhiteSpace(e.FileExt) && !string.IsNullOrWhiteSpace(e.ActionInfo.Button.FileExt)) e.FileExt = e.ActionInfo.Button.FileExt;
						}

						return;
					}
				case PresentationEventType.UploadFile_Close:
					e.Set(modalEvent, false);
					e.Type = PresentationEventType.UploadFile_Close;

					// When no file was uploaded, the operation is cancelled and the event stops
					// here.
					if (files == null) {
						ClearPostOperation(e);
						e.Stop = true;
					}
					else {
						this.UploadFiles(e);
						//prepare for creating new instance
						e.Type = PresentationEventType.Start;
						// CreateFromFile is carried on as CreateFromFile. Every other subtype does a plain
						// Create.
						if (e.SubType == ButtonOperation.CreateFromFile)
						{
								e.SubType = ButtonOperation.CreateFromFile;
								e.ActionInfo.SetOperation(ButtonOperation.CreateFromFile);
						}else
						{
							e.ActionInfo.SetOperation(ButtonOperation.Create);
							e.SubType = ButtonOperation.Create;
						}
						
						base.HandleEvent(e);
						// A rescan is needed because a new instance may have been created.
						e.NeedRescan = true;
					}
					break;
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
