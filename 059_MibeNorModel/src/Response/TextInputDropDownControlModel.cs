/*
 * Text input with drop-down, tagged "TextInputDropDown"; it adds no properties.
 */
namespace MibeNor.Model.Response
{
    public class TextInputDropDownControlModel : AlfaControlModelBase
    {
        public TextInputDropDownControlModel()
        {
            controlModelType = "TextInputDropDown";
        }
    }
}
