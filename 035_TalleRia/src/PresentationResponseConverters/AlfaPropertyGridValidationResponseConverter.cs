/*
 * Converts a property-grid validation result into the client response. It keeps the Id as Sender,
 * defaulting to an empty string, and the validity flag.
 */
using TalleRia.Models.ClientContentModels.AlfaPropertyGrid;
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
using System.Web;

namespace TalleRia.PresentationResponseConverters
{
    public class AlfaPropertyGridValidationResponseConverter
    {
        public AlfaPropertyGridValidationResponseClientModel Convert(PropertyGridValidationResultModel presModel)
        {
            var result = new AlfaPropertyGridValidationResponseClientModel
            {
                Sender = presModel.Id ?? string.Empty,
                IsValid = presModel.IsValid,
                ValidationMessage =  HttpUtility.HtmlEncode(presModel.ValidationErrorMessage),
                Caption = HttpUtility.HtmlEncode(presModel.Caption),
            };

            return result;
        }
    }
}
