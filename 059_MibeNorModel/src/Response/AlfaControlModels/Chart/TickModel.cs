/*
 * Tick styling with the same five nullable members as MinorTickModel.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class TickModel
    {
        public bool? Visible { get; set; }

        public string Color { get; set; }

        public int? Length { get; set; }

        public int? Opacity { get; set; }

        public int? Width { get; set; }
    }
}
