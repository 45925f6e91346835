namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A file picker: the uploader's options, the owner of the files and the events that check and
/// upload them, and its texts.
/// </summary>
public class AlfaFilePickerControlClientModel : AlfaControlClientModelBase
{
    public DxFileUploaderClientModel Options { get; set; }

    public bool? CheckUpload { get; set; }

    public string? FilesOwnerID { get; set; }

    public string? CheckFilesPresentationEventName { get; set; }

    public string? UploadFilesPresentationEventName { get; set; }

    public string? UploadCompletedPresentationEventName { get; set; }

    public string? FileDropAreaText { get; set; }

    public string? TotalFileSizeLimitExceededText { get; set; }
}
