/*
 * Builds the models for a file-upload dialog and for the validation step that follows file
 * selection. Create wraps the view model in a button-less FileUpload dialog that is closed through
 * UploadFile_Close. CreateUploadedFilesValidationResult turns each file's check result into a row
 * with a status icon and a validity flag. It also gathers a combined warning text, which is
 * attached only when a message control id is given.
 */
using MibeNor.Model.Response;
using AlfaCore;
using PrideRen.Infrastructure;
using AlfaCore.Infrastructure;
using MibeNor.Model.Response.AlfaControlModels;
using System.Collections.Generic;
using System.Linq;
using PrideRen.Expand;
using System;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using MibeNor.Model.Configuration;
using QuanoLix;
using QuanoLix.Cryptography;
using System.Drawing.Imaging;
using System.IO;

namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// Factory create model (from server to client) for file upload dialog
    /// </summary>
    internal class FileUploadDialogFactory : BasePresentationFactory
    {
        /// <summary>
        /// The footer height is zero because the dialog has no buttons, so for example a 300-high
        /// view gives a 330-high frame.
        /// </summary>
        private const int headerHeight = 30;
        private const int footerHeight = 0;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IRuntimePathManager _runtimePathManager;

        public FileUploadDialogFactory(
            IViewModelFactory viewModelFactory,
            IRuntimePathManager runtimePathManager,
            IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
            _viewModelFactory = viewModelFactory;
            _runtimePathManager = runtimePathManager;
        }

        public ResponseModelPart Create(
           AlfaView view,
           string rootFolder,
           string poId)
        {
            // For example, root folder "Docs" gives the translated prefix followed by " Docs"; a
            // null or empty folder gives the plain caption.
            string dialogCaption = String.IsNullOrEmpty(rootFolder) ? Tr.Translate("Upload files") : Tr.Translate("Upload files to") + " " + rootFolder.CleanInvalidXmlChars();
            var viewModel = (AlfaViewModel)_viewModelFactory.Create(view, false);      
   
            // With no dialog buttons, the cross is the only close control, and it raises
            // UploadFile_Close.
            return new EditDialogModel
            {
                Id = "upload_" + Base36Utility.CreateBase36Guid(),
                DialogCaption = dialogCaption,
                ViewModel = viewModel,
                DialogButtons = null,
                FrameHeight = (int)(headerHeight + view.Height),
                FrameWidth = (int)(view.Width),
                ContentHeight = (int)(view.Height),
                ContentWidth = (int)(view.Width),
                CrossClickEventName = PresentationEventType.UploadFile_Close.ToString(),
                Type = EditDialogModelTypes.FileUpload
            };
        }

        /// <summary>
        /// Turns a system icon file name into a URL icon model.
        /// </summary>
        private IconModel CreateIconModel(string iconFileName) 
        {
            return new IconModel
            {
                IconSource = _runtimePathManager.GetSystemIconVirtualPath(iconFileName),
                IconSourceType = IconModel.IconSourceTypes.Url
            } ;
        }

        /// <summary>
        /// Returns one row per recognised file state, plus a summary text targeted at
        /// diagnosticMessageControlId.
        /// </summary>
        public ResponseModelPart CreateUploadedFilesValidationResult(
            IEnumerable<DocNodeInfo> docInfos, 
            string senderId, 
            string diagnosticMessageControlId) 
        {
           
            bool hasFilesAlreadyExists = false;
            bool hasFilesNotAllowed = false;
            var uploadedFilesValidationResultElements = new List<UploadedFilesValidationResult.UploadedFilesValidationResultElement>();
            // Any ErrorType other than the three handled below adds no row and sets no flag.
            foreach (var docInfo in docInfos)
            {
                switch (docInfo.ErrorType)
                {
                    case DocErrorType.None:
                        var okFile = new UploadedFilesValidationResult.UploadedFilesValidationResultElement() 
                        {
                            Name = docInfo.Name,
                            StatusIcon = CreateIconModel("ok_16.png"),
                            IsValid = true
                        };
                        uploadedFilesValidationResultElements.Add(okFile);
                        break;

                    // Existing files stay valid and are uploaded, replacing the current ones, so
                    // they get a warning icon rather than an error.
                    case DocErrorType.Exist:
                        var errorFile = new UploadedFilesValidationResult.UploadedFilesValidationResultElement() 
                        {
                            Name = docInfo.Name,
                            StatusIcon = CreateIconModel("warning_16.png"),
                            Message = docInfo.Message,
                            IsValid = true                          
                        };
                        uploadedFilesValidationResultElements.Add(errorFile);
                        hasFilesAlreadyExists = true;
                        break;

                    // Disallowed files are marked invalid with an error icon and are excluded from
                    // the upload.
                    case DocErrorType.NotAllowed:
                        var warningFile = new UploadedFilesValidationResult.UploadedFilesValidationResultElement()
                        {
                            Name = docInfo.Name,
                            StatusIcon = CreateIconModel("error_16.png"),
                            Message = docInfo.Message,
                            IsValid = false
                        };
                        uploadedFilesValidationResultElements.Add(warningFile);
                        hasFilesNotAllowed = true;
                        break;
                }
            }
            string diagnosticMessage = null;
            // Without a target control id no summary is built, and MessageModel stays null.
            if (!string.IsNullOrEmpty(diagnosticMessageControlId)) 
            {
                var messages = new List<string>();
                if (hasFilesAlreadyExists) messages.Add(Tr.Translate("Some files you have selected already exist in the folder. If you decide to upload files, existing files will be replaced."));
                if (hasFilesNotAllowed) messages.Add(Tr.Translate("Some files you have selected are not allowed for upload, they will not be uploaded."));
                // The closing hint is added only when at least one issue was found. With both
                // issues the result is three lines joined by newlines; with none it is an empty
                // string, which yields a null MessageModel.
                if (messages.Any()) { messages.Add(Tr.Translate("See details above.")); }               
                diagnosticMessage = string.Join(Environment.NewLine, messages);                           
            };

            // The id is the sender's id, so the client can match the result to the picker that
            // asked for it.
            return new UploadedFilesValidationResult
            {
                ValidationResults = uploadedFilesValidationResultElements,
                Id = senderId,
                MessageModel = string.IsNullOrWhiteSpace(diagnosticMessage) ? null : new StaticTextModel
                {
                    Caption = diagnosticMessage,
                    Id = diagnosticMessageControlId                   
                }
            };
        }
    }
}
