/*
 * Text and image shown inside a diagram node; either one may be null.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DNodeInternalContent
    {
        public string Text { get; set; }

        public DImage Image { get; set; }
    }
}
