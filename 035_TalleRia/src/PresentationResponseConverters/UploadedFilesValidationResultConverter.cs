/*
 * Writes an uploaded-files validation result into the given response model instead of returning
 * anything. It adds the client data first, then, if there is a message, a "control-update" script
 * built by StaticTextConverter. Each file keeps its name, message and validity, and its status
 * icon becomes a URL from the injected provider.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.PresentationResponseConverters.SimpleControlConverters;
using TalleRia.Support;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class UploadedFilesValidationResultConverter
    {
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        public UploadedFilesValidationResultConverter(IIconSourceUrlProvider iconSourceUrlProvider)
        {
            _iconSourceUrlProvider = iconSourceUrlProvider;
        }

        /// <summary>
        /// The files' checks go to the uploader that sent them; the message about them, when there
        /// is one, updates its static text control.
        /// </summary>
        public async Task Convert(UploadedFilesValidationResult aModel, AlfaResponseClientModel respClientModel)
        {
            var clientModel = new UploadedFilesValidationResultClientModel
            {
                Sender = aModel.Id ?? string.Empty,
                IsValid = aModel.IsValid,
                ValidationErrorMessage = aModel.ValidationErrorMessage,
                Files = (aModel.ValidationResults ?? Array.Empty<UploadedFilesValidationResult.UploadedFilesValidationResultElement>())
                    .Select(file => new UploadedFileValidationClientItem
                    {
                        Name = file.Name,
                        StatusIconSrc = string.IsNullOrEmpty(file.StatusIcon?.IconSource) ? null : _iconSourceUrlProvider.GetIconSourceUrl(file.StatusIcon.IconSource),
                        Message = file.Message,
                        IsValid = file.IsValid
                    }).ToList()
            };
            respClientModel.AddControlData(clientModel);

            if (aModel.MessageModel != null)
            {
                respClientModel.AddScript(new AlfaScriptBlockClientModel
                {
                    scriptType = "control-update",
                    content = StaticTextConverter.Convert(aModel.MessageModel)
                });
            }

            // This lets the method be async without any other await, so the returned task is
            // already complete when the method ends.
            await Task.CompletedTask;
        }
    }
}
