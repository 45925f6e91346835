/*
 * Maps a validation result to its client model: the id (null becomes empty), the validity flag,
 * and the error message HTML-encoded so it is shown as text.
 */
using TalleRia.Models;
using MibeNor.Model.Response;
using System.Web;

namespace TalleRia.PresentationResponseConverters;

public class ValidationResponseConverter
{
    public ValidationResponseClientModel Convert(ValidationResultModel presModel)
    {
        return new ValidationResponseClientModel
        {
            Sender = presModel.Id ?? string.Empty,
            IsValid = presModel.IsValid,
            ValidationMessage = HttpUtility.HtmlEncode(presModel.ValidationErrorMessage)
        };
    }
}
