/*
 * Maps a colour picker model onto a colour box client model, turning the colour into an HTML
 * string and copying caption as label, name and tab index.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class ColorPickerConverter
    {
        /// <summary>
        /// The colour is sent as an HTML colour ("#RRGGBB" or its name).
        /// </summary>
        public static AlfaColorPickerControlClientModel Convert(ColorPickerModel aModel)
        {
            AlfaColorPickerControlClientModel client = new()
            {
                Options = new DxColorBoxClientModel
                {
                    Value = System.Drawing.ColorTranslator.ToHtml(aModel.Color),
                    Label = aModel.Caption,
                    Name = aModel.Name,
                    TabIndex = aModel.TabIndex,
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
