/*
 * Color picker control model holding one color, which stays Color.Empty until assigned.
 */
using System.Drawing;

namespace MibeNor.Model.Response
{
    public class ColorPickerModel : AlfaControlModelBase
    {
        Color _color = Color.Empty;

        public ColorPickerModel()
        {
            // Runtime type name minus "Model" gives "ColorPicker".
            controlModelType = GetType().Name.Replace("Model", "");
        }

        public Color Color { get => _color; set => _color = value; }
    }
}
