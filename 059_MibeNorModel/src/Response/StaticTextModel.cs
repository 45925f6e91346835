/*
 * Static text model whose type tag comes out as "StaticText".
 */
namespace MibeNor.Model.Response
{
    public class StaticTextModel : AlfaControlModelBase
    {
        public StaticTextModel()
        {
            controlModelType = GetType().Name.Replace("Model", "");
        }
    }
}
