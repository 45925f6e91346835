/*
 * Drives a selection dialog, which is either a regular selector or a file upload dialog. On Start,
 * the handler preprocesses the event and builds the selector view, with temporary instance caching
 * on only while the view is created. It then prepares the upload dialog through a
 * FileUploadHandlingHelper, or adds a selector dialog model to the response. Upload events collect
 * stored files. The close and cancel events turn the dialog result into a reference array kept in
 * the action info's RefBlock, validate it for a confirmed selector choice, and always add a model
 * that removes the popup.
 */
namespace PrideRen.PresentationEventHandlers
{
    using System;
    using System.Collections.Generic;
    using QuanoLix;
    using AlfaCore;
    using PrideRen.NextGen.PresentationModelFactories;
    using MibeNor;
    using MibeNor.Model.Configuration;
    using MibeNor.Model.Response;
    using MibeNor.ResourceProviders;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.FileProviders;
    using Microsoft.Extensions.Options;

    /// <summary>
    /// This event handler is designed to manage a selection dialog.
    /// Its main event method is called only when the related GUI button is pressed.
    /// </summary>
    /// <seealso cref="PrideRen.PresentationEventHandlers.TorlafenPresentationHandler" />
    public class AlfaPresentationHandlerSelect : AlfaPresentationHandler
    {
        /// <summary>
        /// Determines the dialog from which the event handler has been fired
        /// </summary>
        private IPresentationObject realSender;

        /// <summary>
        /// The validation helper is shared with other handlers and is used only for Selector_Close
        /// results.
        /// </summary>
        public AlfaPresentationHandlerSelect(AlfaPresentationManager aMngr, SelectionValidationHelper selectionValidationHelper) : base(aMngr)
        {
            _selectionValidationHelper = selectionValidationHelper;
        }
        /// <summary>
        /// Created on Start only for file selectors, and used afterwards by the upload events.
        /// </summary>
        private FileUploadHandlingHelper uploadHelper;
        private readonly SelectionValidationHelper _selectionValidationHelper;

        /// <summary>
        /// Handles the given event
        /// </summary>
        /// <param name="e">Event to be handled</param>
        public override void HandleEvent(PresentationEvent e)
        {
            this.curEvent = e;
            switch (e.Type)
            {
                case PresentationEventType.Start:
                    {
                        this.PreprocessEvent(e);
                        e.Type = PresentationEventType.Selector_Show;

                        // The finally switches caching off again even if CreateSelectorView
                        // throws.
                        ms.CacheInstancesTmp = true;
                        try
                        {
                            this.CreateSelectorView(e);
                        }
                        finally
                        {
                            ms.CacheInstancesTmp = false;
                        }

                        if (e.SelectorType == SelectorType.File)
                        {
                            uploadHelper =
                                new FileUploadHandlingHelper(ms, id, realSender
                                    , manager.BriritorServicesProvider.GetRequiredService<IOptions<BriritorRuntimeOptions>>());
                            // File selectors get an upload dialog built by the helper instead of
                            // the selector dialog model.
                            uploadHelper.PrepareUploadFileDialog(e, manager.GetModelFactory<FileUploadDialogFactory>());
                            this.SetModalEvent(e);
                        }
                        else
                        {
                            e.CurrentObject = presObject;
                            this.SetModalEvent(e);
                            // The selector dialog model is created from presObject after it has
                            // been set as the current object.
                            ResponseModelPart newPart = manager
                                .GetModelFactory<SelectorDialogFactory>().Create(e.CurrentObject);
                            e.ResponseParts.Add(newPart);
                        }

                        break;
                    }

                case PresentationEventType.UploadFile:
                    {
                        IUploadDownloadFileStorageProvider iFileStorage =
                            manager.BriritorServicesProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
                       
                        // Each file returned by the helper is appended to files, which is created
                        // on first use.
                        foreach (var file in uploadHelper.HandleUploadFileEvent(e, iFileStorage, e.ModuleFileExt))
                        {
                            if (files == null)
                            {
                                files = new List<IFileInfo>();
                            }
                            files.Add(file);
                        }

                        break;
                    }

                case PresentationEventType.UploadFile_Check:
                    {
                        // Checking the selected files is delegated to the helper along with the
                        // upload dialog factory.
                        uploadHelper.HandleCheckFilesEvent(e, manager.GetModelFactory<FileUploadDialogFactory>());
                        break;
                    }

                case PresentationEventType.Selector_Cancel:
                case PresentationEventType.Selector_Close:
                case PresentationEventType.UploadFile_Close:
                case PresentationEventType.UploadFile_Completed:
                    {
                        // The sender id is read first because the finally block needs it after the
                        // event has been rewritten.
                        string popupId = e.SenderId;
                        bool bCanceled = e.Type != PresentationEventType.Selector_Cancel;
                        // bUpload covers the two upload end types, and sel only a confirmed
                        // selector choice.
                        bool bUpload = e.Type == PresentationEventType.UploadFile_Completed || e.Type == PresentationEventType.UploadFile_Close;
                        bool sel = e.Type == PresentationEventType.Selector_Close;
                        try
                        {
                            // A cancel discards the argument. The other types keep it across the
                            // restore of the modal event, and all four leave with type
                            // Selector_Close.
                            object Arg = e.Type == PresentationEventType.Selector_Cancel ? null : e.Arg;
                            e.Set(modalEvent, false);
                            e.Stop = true;
                            e.Arg = Arg;
                            e.NeedRescan = false;
                            e.Type = PresentationEventType.Selector_Close;
                            if (files != null)
                            {
                                // Collected upload files replace the argument with the result of
                                // UploadFiles.
                                e.Arg = UploadFiles(e);
                            }

                            if (e.Arg == null || !(e.Arg is AlfaRefArray) || ((AlfaRefArray)(e.Arg)).Count == 0)
                            {
                                this.ClearPostOperation(e);
                                break;
                            }
                            // UploadFiles above ends by releasing the files (files is then null),
                            // so they are not uploaded a second time here.
                            if (bCanceled && files != null)
                            {
                                e.Arg = UploadFiles(e);
                            }

                            // Both upload end types let the helper finish the upload. The
                            // null-conditional call covers a dialog that was not a file selector.
                            if (bUpload)
                            {
                                uploadHelper?.TerminateUploadingFiles(e);
                            }

                            AlfaRefArray arArr = (AlfaRefArray)(e.Arg);
                            CompleteSelection(arArr);
                            arArr.RemoveEmpty();
                            if (arArr.Count == 0)
                            {
                                this.ClearPostOperation(e);
                                break;
                            }

                            // The cleaned references are stored in RefBlock before validation, so
                            // they are present even when validation fails.
                            e.ActionInfo.RefBlock = arArr;
                            // Only Selector_Close results are validated; upload results go
                            // straight to the rescan.
                            if (sel)
                            {
                                if (!_selectionValidationHelper.ValidateSelection(e, arArr, realSender))
                                {
                                    _selectionValidationHelper.CreateValidationMessageEvent(e);
                                    this.SetModalEvent(e);
                                    this.ClearPostOperation(e);
                                    break;
                                }
                            }

                            e.NeedRescan = true;
                            break;
                        }
                        finally
                        {
                            // The popup removal model is added on every way out of these cases,
                            // including early breaks and exceptions.
                            e.ResponseParts.Add(new RemovePopupModel
                            {
                                SenderId = popupId
                            });
                        }
                    }
                default:
                    {
                        // Any other event type is left to the base handler.
                        base.HandleEvent(e);
                        break;
                    }
            }
        }
    }
}
