namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The check of one file chosen for upload.
    /// </summary>
    public class UploadedFileValidationClientItem
    {
        public string? Name { get; set; }

        public string? StatusIconSrc { get; set; }

        public string? Message { get; set; }

        public bool? IsValid { get; set; }
    }
}
