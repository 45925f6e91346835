/*
 * Look-ahead text input tagged "TextInputLookAhead"; it adds no properties of its own.
 */
namespace MibeNor.Model.Response
{
    public class TextInputLookAheadControlModel : AlfaControlModelBase
    {
        public TextInputLookAheadControlModel()
        {
            controlModelType = "TextInputLookAhead";
        }
    }
}
