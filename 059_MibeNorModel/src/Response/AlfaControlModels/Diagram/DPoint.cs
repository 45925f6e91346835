/*
 * A point with double X and Y coordinates.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DPoint
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
