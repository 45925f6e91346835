/*
 * Builds the response model for a color picker control: the control's Data JSON is deserialized
 * into the model, base control properties are copied onto it, and virtual paths for the saturation
 * and hue images are attached.
 */
using System;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor.Model.Response;

namespace PrideRen.Model
{
    internal class DDColorPickerModelFactory : AlfaControlModelFactoryBase
    {
        private readonly IRuntimePathManager _runtimePathManager;

        public DDColorPickerModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, IRuntimePathManager runtimePathManager) : base(aPmAccessor)
        {
            _runtimePathManager = runtimePathManager;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            DDColorPickerModel model = QuanoLix.JsonUtils.DeserializeObject<DDColorPickerModel>(aControl.Data, false)!;
            SetBaseControlProps(model, aControl);
            // Any exception from either path lookup is discarded so the model is still returned;
            // if only the hue lookup fails, the saturation path already assigned stays set.
            try
            {
                model.ColorSatPic = _runtimePathManager.GetSystemIconVirtualPath("/dd/color_saturation.png");
                model.ColorHuePic = _runtimePathManager.GetSystemIconVirtualPath("/dd/color_hue.png");
            }
            catch (Exception)
            {
            }
            return model;
        }
    }
}
