/*
 * Control model for a file picker, tagged FilePicker, holding allowed extensions, upload flags,
 * display texts and the names of presentation events for checking files, uploading them and
 * completing the upload.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class FilePickerModel : AlfaControlModelBase
    {
        /// <summary>
        /// Compile-time constant, so referencing code gets the value built in when it is compiled.
        /// </summary>
        public const string DefaultUploaderElementClassName = "file-uploader-element";

        public FilePickerModel()
        {
            ControlModelType = "FilePicker";
        }

        public string[] FileExtensions { get; set; }
        /// <summary>
        /// Nullable flags such as this one have null as a third state next to true and false.
        /// </summary>
        public bool? AllowMultipleFiles { get; set; }
        public bool? CheckUpload { get; set; }
        public string FilesOwnerID { get; set; }
        public string CheckFilesPresentationEventName { get; set; }
        public string UploadFilesPresentationEventName { get; set; }
        public string UploadCompletedPresentationEventName { get; set; }
        public string FileReadyToUploadMessage { get; set; }
        public string SelectButtonText { set; get; }
        public string UploadButtonText { get; set; }
        public string FileDropAreaText { get; set; }
        public string TotalFileSizeLimitExceededText { get; set; }
    }
}
