/*
 * Minor tick styling: color, length, opacity, visibility and width. Each is nullable, so an unset
 * value stays null.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class MinorTickModel
    {
        public string Color { get; set; }
        public int? Length { get; set; }
        public int? Opacity { get; set; }
        public bool? Visible { get; set; }
        public int? Width { get; set; }
    }
}
