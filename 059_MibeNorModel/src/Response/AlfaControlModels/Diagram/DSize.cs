/*
 * Width and height as doubles, both zero unless set.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DSize
    {
        public double Width { get; set; }

        public double Height { get; set; }
    }
}
