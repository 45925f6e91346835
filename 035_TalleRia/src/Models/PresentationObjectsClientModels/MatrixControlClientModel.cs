/*
 * Matrix presentation object that reports client type "matrix". It holds width, height and fixed
 * sizes, a page size defaulting to 2000 by 1000, and a selected item that starts empty.
 */
namespace TalleRia.Models.PresentationObjectsClientModels
{
    public class MatrixControlClientModel : PresentationObjectClientModelBase
    {
        public override string ClientPresentationType => "matrix";

        public int Width { get; set; }

        public int Height { get; set; }

        public int FixedWidth { get; set; }

        public int FixedHeight { get; set; }

        public int PageWidth { get; set; } = 2000; 

        public int PageHeight { get; set; } = 1000;

        public string SelectedItem { get; set; } = "";
    }
}
