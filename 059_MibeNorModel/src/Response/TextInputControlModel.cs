/*
 * Single-line text input tagged "TextInput"; the clear button is off unless set.
 */
namespace MibeNor.Model.Response
{
    public class TextInputControlModel : AlfaControlModelBase
    {
        public TextInputControlModel()
        {
            controlModelType = "TextInput";
        }

        public bool? ShowClearButton { get; set; } = false;
    }
}
