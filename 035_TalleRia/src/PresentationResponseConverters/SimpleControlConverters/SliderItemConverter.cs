/*
 * Converts one slider item into its client model, reading the owning slider's mode and open-button
 * icon from the already converted slider client model. Bounds, step and labels come from the
 * item's range, and the value comes only from a single-value item. Date mode adds a minimum date
 * split into day, month and year.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response.AlfaControlModels;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class SliderItemConverter
    {
        public static async Task<AlfaSliderItemClientModel> Convert(AlfaSliderClientModel sliderClient, AlfaSliderItemModel aModel)
        {
            bool? sliderButtonVisible = true; // кнопка слайдера видна только в режиме SumEqual
            // Any other mode, including null, hides the button, so this flag is never left null.
            if (sliderClient.SliderMode != "SumEqual")
                sliderButtonVisible = false;

            // With no Range, Min, Max, Step and both labels are null. A value that is not
            // SliderItemSingleValue becomes 0.
            AlfaSliderItemClientModel clientModel = new()
            {
                Options = new DxSliderClientModel
                {
                    Min = aModel.Range?.MinVal,
                    Max = aModel.Range?.MaxVal,
                    Step = aModel.Range?.Step,
                    Value = aModel.Value is SliderItemSingleValue ? ((SliderItemSingleValue)aModel.Value).Value : 0,
                    Label = new DxSliderLabel
                    {
                        Visible = true,
                    },
                    Tooltip = new DxSliderTooltip
                    {
                    }
                },
                MinLabel = aModel.Range?.MinLabel,
                MaxLabel = aModel.Range?.MaxLabel,
                ContainerId = aModel.Id,
                ParentContainerId = aModel.ParentId,

                SliderButton = new AlfaSliderButtonClientModel
                {
                    Options = new DxButtonClientModel
                    {
                        Icon = sliderClient.SliderOpenSrc,
                        StylingMode = DevExtreme.AspNet.Mvc.ButtonStylingMode.Contained,
                        Visible = sliderButtonVisible
                    },
                    ContainerId = aModel.ButtonId,
                }
            };

            if (sliderClient.SliderMode == "Date")
            {
                // A missing range or MinDate falls back to DateTime.MinValue, giving day 1, month
                // 1, year 1.
                DateTime minDate = aModel.Range?.MinDate ?? DateTime.MinValue;
                clientModel.MinDate = new()
                {
                    Day = minDate.Day,
                    Month = minDate.Month,
                    Year = minDate.Year
                };
            }

            // Completes at once, since nothing here does real asynchronous work.
            await Task.CompletedTask;
            return clientModel;
        }
    }
}
