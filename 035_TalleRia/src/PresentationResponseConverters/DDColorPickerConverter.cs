/*
 * Copies a colour picker model onto its client model one to one: the gradient flags, the values
 * SC, MC, EC, Direction and R, the two picture values and the controls. Nothing is converted or
 * checked, and the shared control properties are added last.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class DDColorPickerConverter
    {
        public DDColorPickerClientModel Convert(DDColorPickerModel aModel)
        {
            DDColorPickerClientModel client = new()
            {
                GradientEnabled = aModel.GradientEnabled,
                IsGradient = aModel.IsGradient,
                SC = aModel.SC,
                MC = aModel.MC,
                EC = aModel.EC,
                Direction = aModel.Direction,
                R = aModel.R,
                ColorSatPic = aModel.ColorSatPic,
                ColorHuePic = aModel.ColorHuePic,
                Controls = aModel.Controls,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}
