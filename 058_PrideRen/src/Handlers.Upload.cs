/*
 * Drives a modal file upload and routes the chosen file to one of three handlers. Start stores the
 * event as the modal event and asks for the upload dialog. UploadFile_Close restores the event and
 * then takes one of these paths: a data-capture import or a registered standard import; an ADIF
 * scheme import; or the button's own semantic action inside a transaction. Each path ends with an
 * info or error message, or a rescan. The Message_Close that follows such a message stops the
 * event and requests a rescan. The shared files field decides whether anything was uploaded at
 * all.
 */
using PrideRen.PresentationEventHandlers;
using System;
using System.IO;

using AlfaCore;
using QuanoLix;

namespace PrideRen
{    
    public class AlfaPresentationHandlerUploadFile : AlfaPresentationHandler
    {
        public AlfaPresentationHandlerUploadFile(AlfaPresentationManager aMngr)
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

                    // Unlike the select handler, here the event is stored as modal before its type
                    // changes to UploadFile_Show.
                    SetModalEvent(e);

                    e.Type = PresentationEventType.UploadFile_Show;
                    e.CurrentObject = presObject;

                    break;

                case PresentationEventType.UploadFile_Close:
                    // Set restores the event from the stored modal event; the close type is then
                    // set again on top of it.
                    e.Set(modalEvent, false);
                    e.Type = PresentationEventType.UploadFile_Close;
                    
                    // A null files field means nothing was uploaded, so the pending operation is
                    // cleared and the event ends.
                    if (files == null)
                    {
                        ClearPostOperation(e);
                        e.Stop = true;
                        return;
                    }
                    else
                    {
                        // This branch covers a button named after ADIF_StandardImport or one whose
                        // Tag1 holds data-capture info. It reads the uploaded file directly and
                        // never calls UploadFiles.
                        if (e.ActionInfo != null && e.ActionInfo.Button != null && (
                            e.ActionInfo.Button.Name == PresentationEventType.ADIF_StandardImport.ToString() || 
                            e.ActionInfo.Button.Tag1 is QuanoLix.AlfaDataCaptureInfo))
                        {
                            try
                            {
                                ErrorState err = null;

                                AlfaDataCaptureInfo dcIInfo = e.ActionInfo.Button.Tag1 as AlfaDataCaptureInfo;
                                if (dcIInfo != null)
                                {
                                    // Only the first uploaded file is imported. Its name and a
                                    // read stream are passed to the data-capture manager built on
                                    // ms.
                                    IDataCaptureManager dm = DataCaptureManagerHelper.CreateDataCaptureManager(ms);
                                    err = dm.ImportData(files[0].Name, files[0].CreateReadStream());

                                    e.Stop = true;
                                    e.ActionInfo.NextOperation = ButtonOperation.Message;
                                    e.ActionInfo.Message = err.Message;

                                    // The message type depends only on the returned error code:
                                    // AppError.Ok gives Info, and any other code gives Error. The
                                    // text is the message from the ErrorState either way.
                                    MessageType mt = err.Error == AppError.Ok ? MessageType.Info : MessageType.Error;

                                    e.EventMessage = new EventMessage(e.ActionInfo.Message, mt);
                                }
                                else
                                {
                                    // A button that matched by name but has no data-capture info
                                    // ends up here. RegisterADIF_StandardImport produces the info
                                    // text, and a non-OK result is shown as an error carrying a
                                    // new exception.
                                    err = RegisterADIF_StandardImport(e);

                                    if (err.IsOk)
                                    {
                                        e.Message = err.Message;
                                        e.Type = PresentationEventType.Message_Show;
                                        e.EventMessage = new EventMessage(e.Message, MessageType.Info);
                                    }
                                    else
                                    {
                                        e.Type = PresentationEventType.Message_Show;
                                        e.EventMessage = new EventMessage(new Exception(err.Message));
                                        e.Exception = new Exception(err.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                e.Type = PresentationEventType.Message_Show;
                                e.EventMessage = new EventMessage(ex);
                                e.Exception = ex;
                            }
                        }
                        else
                        {
                            // Every path from here on reads the files from ActionInfo.ResultFiles
                            // after the upload call, not from the files field.
                            UploadFiles(e);

                            AlfaStrArray results = e.ActionInfo.ResultFiles;
                            // An empty or missing result list is handled the same way as a
                            // cancelled upload: the operation is cleared and the event is stopped.
                            if (results == null || results.Count == 0)
                            {
                                ClearPostOperation(e);
                                e.Stop = true;
                                return;
                            }

                            // When the button's Tag is an ADIF_Button, the first result file
                            // becomes that button's import file and a scheme import runs in place
                            // of the semantic action.
                            if (e.ActionInfo != null && e.ActionInfo.Button != null && e.ActionInfo.Button.Tag is AlfaCore.ADIF_Button)
                            {
                                e.Stop = true;
                                AlfaCore.ADIF_Button button = (AlfaCore.ADIF_Button)e.ActionInfo.Button.Tag;
                                button.File = results[0];

                                try
                                {
                                    // Each run gets a fresh guid. The remaining settings are
                                    // copied from the button before the sender adds its own
                                    // parameters; that cast requires the sender to be an
                                    // AlfaPresentationObject.
                                    AlfaCore.ADIF_Arguments imArgs = new AlfaCore.ADIF_Arguments()
                                    {
                                        Guid = QuanoLix.AlfaGuid.New(),
                                        Scheme = button.Scheme,
                                        Verbose = button.Verbose,
                                        WithoutCommit = button.WithoutCommit,
                                        Synchron = button.Synchron,
                                        ReadTables = button.ReadTables,
                                        WriteTables = button.WriteTables,
                                        IndexTables = button.IndexTables
                                    };

                                    ((AlfaPresentationObject)e.Sender).FillADIFParameters(imArgs);

                                    AlfaCore.ADIF_SchemeManager adifMngr = new AlfaCore.ADIF_SchemeManager(ms);
                                    try
                                    {
                                        // The message returned by RunImport is shown as info. A
                                        // failure inside RunImport is shown as an error message
                                        // only, without setting e.Exception.
                                        e.Message = adifMngr.RunImport(button, imArgs);
                                        e.Type = PresentationEventType.Message_Show;
                                        e.EventMessage = new EventMessage(e.Message, MessageType.Info);
                                    }
                                    catch (Exception ex)
                                    {
                                        e.Message = ex.Message;
                                        e.Type = PresentationEventType.Message_Show;
                                        e.EventMessage = new EventMessage(e.Message, MessageType.Error);
                                    }

                                    // A rescan is requested when the control that raised the
                                    // previous event has TreeRescan set in its definition.
                                    if (e.PreviousEvent != null && e.PreviousEvent.SenderControl != null && e.PreviousEvent.SenderControl is AlfaControl)
                                    {
                                        AlfaControl ctrl = e.PreviousEvent.SenderControl as AlfaControl;
                                        if (ctrl.ControlDef.TreeRescan)
                                            e.NeedRescan = true;
                                    }

                                    // after the ADIF manager run the standard import
                                    // we need to refresh the grid
                                    try
                                    {
                                        // This check runs in its own try, so a failure here is
                                        // only written to the debug log and does not change the
                                        // import message.
                                        if (e.Sender != null && e.Sender.Activator != null)
                                        {
                                            AlfaView v = e.Sender.Activator as AlfaView;
                                            if (v != null && v.ContextInstance != null && v.ContextInstance.Class != null && 
                                                v.ContextInstance.Class.Name == "CntxAdifJobs")
                                            {
                                                e.NeedRescan = true;
                                            }
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        LogHelper.WriteDebug(LogSubjects.General, ex1.Message, ex1, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    e.Type = PresentationEventType.Message_Show;
                                    e.EventMessage = new EventMessage(ex);
                                    e.Exception = ex;
                                }

                                // Returning here skips the transaction and semantic-action path
                                // below, which is meant only for buttons without an ADIF_Button
                                // tag.
                                return;
                            }

                            // For an ordinary button, the first result file is passed to the
                            // semantic action in ActionInfo.ResultFile, inside a transaction.
                            StartTransactionIfAny(e);
                            e.ActionInfo.ResultFile = results[0];

                            ExecuteSemanticAction(e);

                            e.Stop = true;

                            EndTransaction(true);

                            RescanObject(e);

                            // A non-blank View on the button makes a Show operation follow, backed
                            // by a new temporary instance of the button's class.
                            if (!string.IsNullOrWhiteSpace(e.ActionInfo.Button.View)) // next view after message
                            {
                                AlfaClass clazz = ms.FindClassByName(e.ActionInfo.Button.ClassName);
                                // Show needs a temporary instance of the button's class, so a
                                // missing class is an error.
                                if (clazz == null) throw new AlfaException(string.Format(Tr.Translate("Class {0} has not been found."), e.ActionInfo.Button.ClassName));
                                e.ActionInfo.Instance = ms.CreateTmpInstance(clazz);
                                e.ActionInfo.NextOperation = ButtonOperation.Show;
                            }                                
                        }
                    }
                    break;

                // This is reached when the message raised by one of the paths above is closed; the
                // event stops and the object is rescanned.
                case PresentationEventType.Message_Close:
                    e.Stop = true;
                    e.NeedRescan = true;
                    break;

                default:
                    base.HandleEvent(e);
                    break;
            }
        }

        /// <summary>
        /// Checks that a server alias is set, opens and then closes a connection to it, and returns
        /// an info state saying the file was uploaded for import.
        /// </summary>
        private ErrorState RegisterADIF_StandardImport(PresentationEvent ev)
        {
            if (ms.ServerAlias == null) throw new AlfaException(Tr.Translate("The Briritor application server has not been found."));

            // If ServerAlias is null, an exception is thrown before any connection is opened.
            ms.OpenServerConnection(ms.ServerAlias);
            try
            {
                ErrorState es = new ErrorState();
                es.SetInfo(Tr.Translate("File has been uploaded for import."));

                return es;
            }
            finally 
            {
                // The finally block clears files and closes the connection once the state has been
                // built, including when building it throws.
                files = null;
                ms.CloseServerConnection();
            }
        }
    }
}
