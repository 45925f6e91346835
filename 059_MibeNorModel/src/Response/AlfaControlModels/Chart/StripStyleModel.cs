/*
 * Strip styling with one color string, which starts as #F0F0F0.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class StripStyleModel
    {
        public string Color { get; set; } = "#F0F0F0";
    }
}
