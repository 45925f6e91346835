/*
 * Builds the client model for a picture picker control: the upload and delete event names, the
 * drop-zone text, the upload limits and the current picture's virtual path.
 * CreatePictureUploadRestrictions supplies the limits. CreateUploadValidationResult builds the
 * reply after an upload and reads the picture path from the control again.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;
using Microsoft.Extensions.FileProviders;
using System.Linq;

namespace PrideRen.Model
{
    public class PicturePickerControlModelFactory : AlfaControlModelFactoryBase
    {
        private readonly IRuntimePathManager _pathManager;

        public PicturePickerControlModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager pathManager) : base(aPmAccessor)
        {
            _pathManager = pathManager;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            // PictureImageRelPath is null when the control has no picture; otherwise it is the
            // temp-file virtual path of the stored picture.
            var model = new PicturePickerControlModel
            {

                UploadPresentationEventName = PresentationEventType.UploadControlPicture.ToString(),
                DeleteImagePresentationEventName = PresentationEventType.DeleteControlPicture.ToString(),
                DropZoneText = Tr.Translate("Drop file to attach, or browse"),

                UploadRestrictions = CreatePictureUploadRestrictions(),
                PictureImageRelPath
                    = !string.IsNullOrEmpty(aControl.Picture) ? _pathManager.GetTempFileVirtualPath(aControl.Picture) : null
            };

            SetBaseControlProps(model, aControl);

            return model;
        }


        public FileUploadRestrictionsModel CreatePictureUploadRestrictions()
        {
            // The limit is 100 KB, so MaxFileSizeBytes is 100 * 1024 = 102400 and the message
            // shows 100K.
            long maxFileSizeKb = 100;
            long maxFileSizeBytes = maxFileSizeKb * 1024;

            return new FileUploadRestrictionsModel
            {
                AllowedFileExtensions = AlfaImage.GetAllowedImageFileExtensions().ToArray(),
                InvalidMaxFileSizeMessage = string.Format(Tr.Translate("The size of image must be less than {0}K"), maxFileSizeKb),
                MaxFileSizeBytes = maxFileSizeBytes
            };
        }

        public ResponseModelPart CreateUploadValidationResult(AlfaControl aControl, IFileInfo uploadedFileInfo)
        {

            // Always reports IsValid. The path comes from the control's current Picture, and
            // uploadedFileInfo supplies only the client file name.
            return new PictureUploadResultModel
            {
                Id = aControl.Id,
                IsValid = true,
                UploadedPictureRelPath = !string.IsNullOrEmpty(aControl.Picture) ? _pathManager.GetTempFileVirtualPath(aControl.Picture) : null,
                ClientFileName = uploadedFileInfo.Name
            };
        }
    }
}
