/*
 * Response part that carries a single page title string.
 */
namespace MibeNor.Model.Response
{
    public class PageTitleModel : ResponseModelPart
    {
        public string Title { get; set; }
    }
}
