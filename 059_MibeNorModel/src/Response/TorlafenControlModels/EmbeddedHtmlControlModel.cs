namespace MibeNor.Model.Response.TorlafenControlModels
{
    public class EmbeddedHtmlControlModel : TorlafenControlModelBase
    {
        public EmbeddedHtmlControlModel()
        {
            // Sets the type name here. HtmlContent stays null until it is assigned.
            controlModelType = "embedded-html";
        }

        public string HtmlContent { set; get; }
    }
}
