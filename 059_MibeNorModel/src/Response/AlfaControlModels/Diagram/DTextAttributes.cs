/*
 * Font name, size, style, color, alignment, orientation and wrapping for diagram text. Default
 * returns a new instance on every read: Calibri at size 8, black, wrapping on, and the integer
 * style, alignment and orientation fields at 0.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DTextAttributes
    {
        public string Name { get; set; }

        public float? Size { get; set; }

        public int? Style { get; set; }

        public string Color { get; set; }

        public int? HorAlign { get; set; }

        public int? VerAlign { get; set; }

        public int? Orientation { get; set; }

        public bool? WordWrap { get; set; }

        public static DTextAttributes Default { get {
            return new DTextAttributes {
                Name = "Calibri",
                Size = 8.0F,
                Style = 0,
                Color = "black",
                HorAlign = 0,
                VerAlign = 0,
                Orientation = 0,
                WordWrap = true
            };
        } }
    }
}
