/*
 * Presentation object carrying a legacy HTML rendering model.
 */
namespace MibeNor.Model.Response
{
    public class LegacyDataTableModel : PresentationObjectModel
    {
        public LegacyHTMLRenderingModel HtmlRenderingModel { get; set; }
    }
}
