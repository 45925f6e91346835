/*
 * Multi-line text input tagged "TextInputMultiline"; it adds no properties of its own.
 */
namespace MibeNor.Model.Response
{
    public class TextInputMultilineControlModel : AlfaControlModelBase
    {
        public TextInputMultilineControlModel()
        {
            controlModelType = "TextInputMultiline";
        }
    }
}
