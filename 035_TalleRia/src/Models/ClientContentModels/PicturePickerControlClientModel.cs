namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A picture picker: the picture shown, the events that upload or delete it, the elements of
    /// its drop zone and the upload limits.
    /// </summary>
    public class PicturePickerControlClientModel : AlfaControlClientModelBase
    {
        public string? PictureSrc { get; set; }

        public string? UploadPresentationEventName { get; set; }

        public string? DeleteImagePresentationEventName { get; set; }

        public string? CloseButtonId { get; set; }

        public string? DropZoneId { get; set; }

        public string? DropZoneImageId { get; set; }

        public string? DropZoneTextId { get; set; }

        public string? UploadProgressId { get; set; }

        public string? DropZoneText { get; set; }

        public string[]? AllowedFileExtensions { get; set; }

        public long? MaxFileSize { get; set; }

        public string? InvalidMaxFileSizeMessage { get; set; }
    }
}
