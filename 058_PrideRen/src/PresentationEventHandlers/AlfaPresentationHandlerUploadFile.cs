/*
 * Runs a file-upload dialog as a chain of events: Start builds the upload helper and prepares the
 * dialog, UploadFile events store incoming files and collect them, and Close or Completed decide
 * what to do with them. Depending on the triggering button, the files feed a data-capture import,
 * an ADIF import, or a semantic action inside a transaction. When an event ends with Stop set, the
 * collected files are disposed and the helper's uploads terminated.
 */
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Configuration;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen.PresentationEventHandlers
{
	public class AlfaPresentationHandlerUploadFile : AlfaPresentationHandler
	{
		/// <summary>
		/// Created on Start and used by later events, so those events rely on Start having run
		/// first.
		/// </summary>
		private FileUploadHandlingHelper uploadHelper;

		public AlfaPresentationHandlerUploadFile(AlfaPresentationManager aMngr) : base(aMngr) { }

		public override void HandleEvent(PresentationEvent e)
		{
			curEvent = e;
			try
			{
				HandleEventInternal(e);
			}
			finally
			{
				// This runs even when handling throws, but only once the event is stopping, so
				// files survive across the dialog's intermediate events.
				if (e.Stop)
				{
					DisposeFiles();
					uploadHelper?.TerminateUploadingFiles(e);
				}
			}
		}

		public void HandleEventInternal(PresentationEvent e)
		{
			switch (e.Type)
			{
				case PresentationEventType.Start:
					HandleStartEvent(e);
					break;
				case PresentationEventType.UploadFile:
					var fileStorageProvider = manager.BriritorServicesProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
					var newFiles = uploadHelper.HandleUploadFileEvent(e, fileStorageProvider, e.ModuleFileExt);
					foreach (var f in newFiles)
					{
						// The list is created lazily and stays null until a file arrives;
						// HandleCloseEvent treats null as nothing uploaded.
						if (files == null)
							files = new List<IFileInfo>();
						files.Add(f);
					}
					break;
				case PresentationEventType.UploadFile_Close:
					HandleCloseEvent(e);
					break;
				case PresentationEventType.Message_Close:
					e.Stop = true;
					e.NeedRescan = true;
					break;
				case PresentationEventType.UploadFile_Check:
					uploadHelper.HandleCheckFilesEvent(e, manager.GetModelFactory<FileUploadDialogFactory>());
					break;
				case PresentationEventType.UploadFile_Completed:
					HandleUploadCompletedEvent(e);
					break;
				default:
					base.HandleEvent(e);
					break;
			}
		}

		/// <summary>
		/// Completed both stops the chain and runs the close handling, which can still turn the
		/// event into a message.
		/// </summary>
		private void HandleUploadCompletedEvent(PresentationEvent e)
		{
			e.Stop = true;
			e.NeedRescan = true;
			HandleCloseEvent(e);
		}

		private void HandleCloseEvent(PresentationEvent e)
		{
			// Applies the modal event saved at Start to e, then fixes the type to UploadFile_Close
			// for the branches below.
			e.Set(modalEvent, false);
			e.Type = PresentationEventType.UploadFile_Close;
			if (files == null)
			{
				ClearPostOperation(e);
				e.Stop = true;
				return;
			}

			if (e.ActionInfo != null && e.ActionInfo.Button != null)
			{
				if (e.ActionInfo.Button.Name == PresentationEventType.ADIF_StandardImport.ToString() || e.ActionInfo.Button.Tag1 is QuanoLix.AlfaDataCaptureInfo)
				{
					try
					{
						ErrorState res = null;
						// Only the first collected file is read, and the import's error state
						// decides whether the message is shown as an error or as info.
						if (e.ActionInfo.Button.Tag1 is QuanoLix.AlfaDataCaptureInfo)
						{
							IDataCaptureManager dcm = DataCaptureManagerHelper.CreateDataCaptureManager(ms);
							IFileInfo fileInfo = files[0];
							using (Stream str = fileInfo.CreateReadStream())
							{
								res = dcm.ImportData(fileInfo.Name, str);
							}
							e.Stop = true;
							e.ActionInfo.NextOperation = ButtonOperation.Close;
							e.ActionInfo.Message = res.Message;
							MessageType messageType = res.Error == AppError.Error ? MessageType.Error : MessageType.Info;
							e.EventMessage = new EventMessage(res.Message, messageType);
							return;
						}

						if (!res.IsOk)
						{
							e.Type = PresentationEventType.Message_Show;
							e.EventMessage = new EventMessage(new Exception(res.Message));
							e.Exception = new Exception(res.Message);
							return;
						}

						e.Message = res.Message;
						e.Type = PresentationEventType.Message_Show;
						e.EventMessage = new EventMessage(e.Message);
					}
					catch (Exception ex)
					{
						e.Type = PresentationEventType.Message_Show;
						e.EventMessage = new EventMessage(ex);
						e.Exception = ex;
					}

					return;
				}
			}

			// UploadFiles fills ActionInfo.ResultFiles; a null or empty result closes without
			// running any action.
			UploadFiles(e);
			List<string> res2 = e.ActionInfo.ResultFiles;
			if (res2 == null || res2.Count == 0)
			{
				ClearPostOperation(e);
				e.Stop = true;
				return;
			}

			// An ADIF button gets the first result file and runs an import with arguments copied
			// from the button plus those the sender adds; the import message is shown whether it
			// succeeds or throws.
			if (e.ActionInfo != null && e.ActionInfo.Button != null && e.ActionInfo.Button.Tag is ADIF_Button)
			{
				e.Stop = true;
				ADIF_Button tb = (ADIF_Button)e.ActionInfo.Button.Tag;
				tb.File = res2[0];
				try
				{
					ADIF_Arguments args = new ADIF_Arguments();
					args.Guid = AlfaGuid.New();
					args.Scheme = tb.Scheme;
					args.Verbose = tb.Verbose;
					args.WithoutCommit = tb.WithoutCommit;
					args.Synchron = tb.Synchron;
					args.ReadTables = tb.ReadTables;
					args.WriteTables = tb.WriteTables;
					args.IndexTables = tb.IndexTables;
					((AlfaPresentationObject)e.Sender).FillADIFParameters(args);
					ADIF_SchemeManager mngr = new ADIF_SchemeManager(ms);
					try
					{
						e.Message = mngr.RunImport(tb, args);
						e.Type = PresentationEventType.Message_Show;
						e.EventMessage = new EventMessage(e.Message);
					}
					catch (Exception ex)
					{
						e.Message = ex.Message;
						e.Type = PresentationEventType.Message_Show;
						e.EventMessage = new EventMessage(e.Message, MessageType.Error);
					}

					// A rescan is requested when the control behind the previous event is marked
					// for tree rescans, or when the activating view's context class is
					// CntxAdifJobs.
					if (e.PreviousEvent != null && e.PreviousEvent.SenderControl != null &&
					    e.PreviousEvent.SenderControl is AlfaControl &&
					    (e.PreviousEvent.SenderControl as AlfaControl).ControlDef.TreeRescan)
					{
						e.NeedRescan = true;
					}

					// A failure in this rescan check is only logged and leaves the shown message
					// unchanged.
					try
					{
						if (e.Sender != null && e.Sender.Activator != null)
						{
							AlfaView activatingView = e.Sender.Activator as AlfaView;
							if (activatingView != null && activatingView.ContextInstance != null && activatingView.ContextInstance.Class != null && activatingView.ContextInstance.Class.Name == "CntxAdifJobs")
							{
								e.NeedRescan = true;
							}
						}
					}
					catch (Exception Ex)
					{
						LogHelper.WriteDebug(LogSubjects.Exception, Ex.Message, Ex);
					}
				}
				catch (Exception ex)
				{
					e.Type = PresentationEventType.Message_Show;
					e.EventMessage = new EventMessage(ex);
					e.Exception = ex;
				}

				return;
			}

			// The transaction is committed only after the action succeeds; on an exception the
			// event stops with an error message and EndTransaction is not reached.
			StartTransactionIfAny(e);
			e.ActionInfo.ResultFile = res2[0];
			try
			{
				ExecuteSemanticAction(e);
			}
			catch (Exception ex)
			{
				e.Stop = true;
				e.Message = ex.Message;

				e.Type = PresentationEventType.Message_Show;
				e.EventMessage = new EventMessage(e.Message, MessageType.Error);
				return;
			}

			e.Stop = true;

			EndTransaction(true);

			RescanObject(e);

			// A target view on the button causes a temporary instance of the button's class to be
			// shown next; a class that can't be found throws.
			if (!String.IsNullOrWhiteSpace(e.ActionInfo.Button.View))
			{
				AlfaClass cl = ms.FindClassByName(e.ActionInfo.Button.ClassName);
				if (cl == null)
					throw new AlfaException(String.Format(Tr.Translate("Class {0} has not been found."), e.ActionInfo.Button.ClassName));
				e.ActionInfo.Instance = ms.CreateTmpInstance(cl);
				e.ActionInfo.NextOperation = ButtonOperation.Show;
			}
		}

		private void HandleStartEvent(PresentationEvent e)
		{
			PreprocessEvent(e);
			// The saved modal event is what HandleCloseEvent applies back to e.
			SetModalEvent(e);
			e.CurrentObject = e.Sender;
			uploadHelper =
				new FileUploadHandlingHelper(ms, id, e.Sender, manager.BriritorServicesProvider.GetRequiredService<IOptions<BriritorRuntimeOptions>>());

			uploadHelper.PrepareUploadFileDialog(e, manager.GetModelFactory<FileUploadDialogFactory>());
		}

		private class FileSizeCheckElement
		{
			public string Name { get; set; }

			public long? Size { get; set; }
		}
	}
}
