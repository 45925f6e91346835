/*
 * Converts a picture picker and its upload results for the client. Both kinds of result turn the
 * stored picture's relative path into a URL through PictureSrc. The picker model also carries the
 * ids of its drop zone parts, its event names and its upload limits. Only the picker gets the
 * shared control properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class PicturePickerConverter
    {
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        public PicturePickerConverter(IIconSourceUrlProvider iconSourceUrlProvider)
        {
            _iconSourceUrlProvider = iconSourceUrlProvider;
        }

        public PicturePickerControlClientModel Convert(PicturePickerControlModel aModel)
        {
            // A missing UploadRestrictions or extension list leaves AllowedFileExtensions,
            // MaxFileSize and the size message null, through the ?. chain. The extensions are
            // copied into a new array.
            PicturePickerControlClientModel client = new()
            {
                PictureSrc = PictureSrc(aModel.PictureImageRelPath),
                UploadPresentationEventName = aModel.UploadPresentationEventName,
                DeleteImagePresentationEventName = aModel.DeleteImagePresentationEventName,
                CloseButtonId = aModel.CloseButtonId,
                DropZoneId = aModel.DropZoneId,
                DropZoneImageId = aModel.DropZoneImageId,
                DropZoneTextId = aModel.DropZoneTextId,
                UploadProgressId = aModel.UploadProgressId,
                DropZoneText = aModel.DropZoneText,
                AllowedFileExtensions = aModel.UploadRestrictions?.AllowedFileExtensions?.ToArray(),
                MaxFileSize = aModel.UploadRestrictions?.MaxFileSizeBytes,
                InvalidMaxFileSizeMessage = aModel.UploadRestrictions?.InvalidMaxFileSizeMessage,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }

        /// <summary>
        /// The upload result goes back to the picker named by the model's Id. It is not a control
        /// model, so no shared properties are set.
        /// </summary>
        public PictureUploadResultClientModel ConvertUploadResult(PictureUploadResultModel aModel)
        {
            return new PictureUploadResultClientModel
            {
                Sender = aModel.Id,
                PictureSrc = PictureSrc(aModel.UploadedPictureRelPath),
                ClientFileName = aModel.ClientFileName,
                IsValid = aModel.IsValid,
                ValidationErrorMessage = aModel.ValidationErrorMessage,
            };
        }

        /// <summary>
        /// An empty or null path gives no source rather than a URL.
        /// </summary>
        private string? PictureSrc(string relPath) => string.IsNullOrEmpty(relPath) ? null : _iconSourceUrlProvider.GetIconSourceUrl(relPath);
    }
}
