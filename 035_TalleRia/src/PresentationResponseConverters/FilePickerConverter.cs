/*
 * Builds the client model of a file picker: a DevExtreme file uploader that sends its files to the
 * data service controller's upload action, whose URL IUrlHelper builds from the names the provider
 * returns. The model's check flag, files owner, event names and texts travel next to the uploader
 * options. The shared control properties are added last, and one model is yielded.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Support;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters
{
    public class FilePickerConverter : IPresentationModelToClientModelConverter<FilePickerModel>
    {
        private readonly IUrlHelper _urlHelper;
        private readonly IControllersAndActionsNamesProvider _controllerNamesProvider;

        public FilePickerConverter(IUrlHelper urlHelper, IControllersAndActionsNamesProvider controllerNamesProvider)
        {
            _urlHelper = urlHelper;
            _controllerNamesProvider = controllerNamesProvider;
        }

        /// <summary>
        /// The files are sent to the data service's upload action, which hands them to the model's
        /// upload event.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(FilePickerModel presModel)
        {
            // Accept joins the allowed extensions with commas; for example, .pdf and .png give
            // ".pdf,.png". Null extensions give an empty Accept while AllowedFileExtensions stays
            // null. Multiple is set only when AllowMultipleFiles equals true. In the useButtons
            // upload mode, uploads wait for the upload buttons rather than starting on selection.
            // FileDropAreaText fills both the uploader's LabelText and the model's own
            // FileDropAreaText.
            var result = new AlfaFilePickerControlClientModel
            {
                Options = new DxFileUploaderClientModel
                {
                    AllowedFileExtensions = presModel.FileExtensions,
                    Accept = string.Join(",", presModel.FileExtensions ?? Array.Empty<string>()),
                    Multiple = presModel.AllowMultipleFiles == true,
                    UploadMode = "useButtons",
                    UploadUrl = _urlHelper.Action(_controllerNamesProvider.UploadFileMethodName, _controllerNamesProvider.DataServiceControllerName),
                    ReadyToUploadMessage = presModel.FileReadyToUploadMessage,
                    SelectButtonText = presModel.SelectButtonText,
                    UploadButtonText = presModel.UploadButtonText,
                    LabelText = presModel.FileDropAreaText,
                },
                CheckUpload = presModel.CheckUpload,
                FilesOwnerID = presModel.FilesOwnerID,
                CheckFilesPresentationEventName = presModel.CheckFilesPresentationEventName,
                UploadFilesPresentationEventName = presModel.UploadFilesPresentationEventName,
                UploadCompletedPresentationEventName = presModel.UploadCompletedPresentationEventName,
                FileDropAreaText = presModel.FileDropAreaText,
                TotalFileSizeLimitExceededText = presModel.TotalFileSizeLimitExceededText,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            await Task.CompletedTask;
            yield return result;
        }
    }
}
