/*
 * Control model with no data of its own, tagged with type "LineSeparator".
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class LineSeparatorModel : AlfaControlModelBase
    {
        public LineSeparatorModel()
        {
            controlModelType = "LineSeparator";
        }
    }
}
