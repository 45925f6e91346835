/*
 * Control model tagged embedded-html that carries a string of HTML in HtmlContent.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class EmbeddedHtmlControlModel : AlfaControlModelBase
    {
        public EmbeddedHtmlControlModel()
        {
            controlModelType = "embedded-html";
        }

        public string HtmlContent { set; get; }
    }
}
