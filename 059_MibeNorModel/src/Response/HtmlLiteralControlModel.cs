/*
 * Holds HTML content for display, tagged with the lower-case "texthtml" type.
 */
namespace MibeNor.Model.Response
{
    public class HtmlLiteralControlModel : AlfaControlModelBase
    {
        public HtmlLiteralControlModel()
        {
            controlModelType = "texthtml";
        }

        public string HtmlContent { get; set; }
    }
}
