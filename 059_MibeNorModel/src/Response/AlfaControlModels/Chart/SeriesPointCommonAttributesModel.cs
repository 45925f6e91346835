/*
 * Shared point size and visibility, held as a plain int and bool that default to 0 and false.
 */
using System.Text.Json.Serialization;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class SeriesPointCommonAttributesModel
    {
        public int Size { get; set; }

        public bool Visible { get; set; }
    }
}
