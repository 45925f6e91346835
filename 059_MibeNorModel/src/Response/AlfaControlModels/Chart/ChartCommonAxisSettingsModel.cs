/*
 * Settings shared by chart axes: label, tick and grid settings, a visibility flag, and the
 * discrete axis division mode.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class ChartCommonAxisSettingsModel
    {
        public const string DiscreteAxisDivisionMode_CrossLabels = "crossLabels";
        public const string DiscreteAxisDivisionMode_BetweenLabels = "betweenLabels";

        public ChartCommonSettingsLabelModel Label { get; set; }

        public bool? Visible { get; set; }

        public TickModel Tick { get; set; }

        public GridSettingsModel Grid { get; set; }
            
        /// <summary>
        /// Starts as crossLabels; DiscreteAxisDivisionMode_BetweenLabels is the other declared
        /// value.
        /// </summary>
        public string DiscreteAxisDivisionMode { get; set; } = DiscreteAxisDivisionMode_CrossLabels;
    }
}
