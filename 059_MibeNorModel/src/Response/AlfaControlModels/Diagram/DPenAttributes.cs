/*
 * Pen color, width and style for diagram drawing. Default returns a new black pen with width 1 and
 * style 0 on every read.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DPenAttributes
    {
        public string Color { get; set; }

        public float? Width { get; set; }

        public int? Style { get; set; }

        public static DPenAttributes Default { get {
            return new DPenAttributes {
                Color = "black",
                Width = 1.0F,
                Style = 0
            };
        } }
    }
}
