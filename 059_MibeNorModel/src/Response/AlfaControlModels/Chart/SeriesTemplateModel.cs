/*
 * Holds a single NameField string for the series template.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class SeriesTemplateModel
    {
        public string NameField { get; set; }
    }
}
