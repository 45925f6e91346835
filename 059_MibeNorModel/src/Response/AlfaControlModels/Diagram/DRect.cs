/*
 * Rectangle given as X, Y, Width and Height doubles, all zero unless set.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DRect
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
