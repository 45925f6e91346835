/*
 * Builds a ColorPickerModel whose colour is parsed from the control's data as an HTML colour
 * string.
 */
using MibeNor.Model.Response;
using System.Drawing;

namespace PrideRen.Model
{
    internal class ColorPickerModelFactory : AlfaControlModelFactoryBase
    {
        public ColorPickerModelFactory(Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor) : base(aPmAccessor)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var model = new ColorPickerModel();
            SetBaseControlProps(model, aControl);
            try
            {
                // A value that fails to parse throws; the exception is ignored and the model keeps
                // its default colour.
                model.Color = ColorTranslator.FromHtml(aControl.Data);
            }
            catch
            {
            }

            return model;
        }
    }
}
