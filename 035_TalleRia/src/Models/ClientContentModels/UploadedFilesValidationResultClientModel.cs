namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The check of the files chosen for upload: one entry per file with its status icon and
    /// message, and whether it will be uploaded.
    /// </summary>
    public class UploadedFilesValidationResultClientModel : ControlDataBaseClientModel
    {
        public bool IsValid { get; set; }

        public string? ValidationErrorMessage { get; set; }

        public IList<UploadedFileValidationClientItem> Files { get; set; }
    }
}
