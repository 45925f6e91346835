namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    /// <summary>
    /// A chart animation model that defines the chart animation settings.
    /// </summary>
    public class ChartAnimationModel
    {
        /// <summary>
        /// Gets or sets whether chart animation is enabled.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
