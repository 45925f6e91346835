/*
 * Picture picker control: image path, upload and delete event names, drop-zone text and upload
 * limits. The element IDs are computed from Id on each read, so they follow any later change to
 * Id.
 */
namespace MibeNor.Model.Response
{
    /// <summary>
    /// Class describes PicturePicker control as a view control
    /// </summary>
    public class PicturePickerControlModel : AlfaControlModelBase
    {
        /// <summary>
        /// Starts empty, not null, so PictureImageRelPath reads "" until set.
        /// </summary>
        private string pictureSource = string.Empty;

        public PicturePickerControlModel()
        {
            controlModelType = "PicturePicker";
        }

        /// <summary>
        /// Path to the picture
        /// </summary>
        public string PictureImageRelPath { get => pictureSource; set => pictureSource = value; }
        public string UploadPresentationEventName { get; set; }
        public string DeleteImagePresentationEventName { get; set; }

        /// <summary>
        /// Example: Id "pp1" gives "pp1-close", "pp1-dropzone-external", "pp1-dropzone-image",
        /// "pp1-dropzone-text" and "pp1-upload-progress".
        /// </summary>
        public string CloseButtonId { get => Id + "-close"; }
        public string DropZoneId { get => Id + "-dropzone-external"; }
        public string DropZoneImageId { get => Id + "-dropzone-image"; }
        public string DropZoneTextId { get => Id + "-dropzone-text"; }
        public string UploadProgressId { get => Id + "-upload-progress"; }

        public string DropZoneText { get; set; }
        public FileUploadRestrictionsModel UploadRestrictions { get; set; }
    }
}
