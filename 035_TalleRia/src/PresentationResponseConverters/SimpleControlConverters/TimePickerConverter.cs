/*
 * Maps a time picker model onto the same date box client model DatePickerConverter builds, with
 * type "time" and the model's date as value; no display format is set.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class TimePickerConverter
    {
        public static AlfaDatePickerControlClientModel Convert(TimePickerControlModel aModel)
        {
            AlfaDatePickerControlClientModel client = new()
            {
                Options = new DxDateBoxClientModel
                {
                    Type = "time",
                    Value = aModel.Date,
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
