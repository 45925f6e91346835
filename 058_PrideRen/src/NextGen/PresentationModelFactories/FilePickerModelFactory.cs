/*
 * Converts a FileSelector control into the client file-picker model. It parses the accepted
 * extensions, copies the upload options, and attaches the server event names and translated
 * captions. Finally it applies the properties shared by all controls.
 */
using System;
using System.Linq;
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response;
using AlfaCore;


namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// Factory create model (from server to client) for file picker elements
    /// </summary>
    internal class FilePickerModelFactory : AlfaControlModelFactoryBase
    {
        public FilePickerModelFactory(IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        { }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            // A null control also fails this check through the null-conditional access, so null
            // and wrong types both throw.
            if (aControl?.Type != "FileSelector")
            {
                throw new InvalidOperationException("Incorrect control type.");
            }

            // For example, ".pdf, .docx,, " gives [".pdf", ".docx"]. Null or empty gives null,
            // while a whitespace-only value gives an empty array.
            var fileExtensions = string.IsNullOrEmpty(aControl.AcceptFiles) ? null : aControl.AcceptFiles.Split(',')
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrEmpty(s))
                .ToArray();

            var filePickerModel = new FilePickerModel
            {
                FileExtensions = fileExtensions,
                AllowMultipleFiles = aControl.AllowMultipleFiles,
                FilesOwnerID = aControl.FilesOwnerID,
                CheckUpload = aControl.CheckFiles,
                //Presentation event names
                CheckFilesPresentationEventName = PresentationEventType.UploadFile_Check.ToString(),
                UploadFilesPresentationEventName = PresentationEventType.UploadFile.ToString(),
                UploadCompletedPresentationEventName = PresentationEventType.UploadFile_Completed.ToString(), // Client event name caused by server event handling
                //Captions
                FileDropAreaText = Tr.Translate("or drop file here"),
                SelectButtonText = Tr.Translate("Select File"),
                FileReadyToUploadMessage = Tr.Translate("Ready to Upload"),  // Shown before file is uploaded
                UploadButtonText = Tr.Translate("Upload"),
                TotalFileSizeLimitExceededText = Tr.Translate("Total file size limit exceeded"),
            };
            // The common control properties are filled in by the base class after the
            // picker-specific ones.
            SetBaseControlProps(filePickerModel, aControl);

            return filePickerModel;
        }
    }
}
