/*
 * Maps a date picker model onto a date box client model of type "date", with the model's date as
 * value and its format as display format, then applies the shared common properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class DatePickerConverter
    {
        public static AlfaDatePickerControlClientModel Convert(DatePickerControlModel aModel)
        {
            AlfaDatePickerControlClientModel client = new()
            {
                Options = new DxDateBoxClientModel
                {
                    Type = "date",
                    Value = aModel.Date,
                    DisplayFormat = aModel.Format,
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
