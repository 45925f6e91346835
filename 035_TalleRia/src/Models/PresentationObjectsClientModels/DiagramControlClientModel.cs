using MibeNor.Model.Response.AlfaControlModels.Diagram;

namespace TalleRia.Models.PresentationObjectsClientModels
{
    /// <summary>
    /// A diagram presentation object: its size, the size of its page and its graph.
    /// </summary>
    public class DiagramControlClientModel : PresentationObjectClientModelBase
    {
        public override string ClientPresentationType => "diagram";

        public int Width { get; set; }

        public int Height { get; set; }

        public int PageWidth { get; set; }

        public int PageHeight { get; set; }

        public DGraph? Diagram { get; set; }
    }
}
