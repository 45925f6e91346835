/*
 * Holds a single nullable visibility flag for the minor grid.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class MinorGrid
    {
        public bool? Visible { get; set; }
    }
}
