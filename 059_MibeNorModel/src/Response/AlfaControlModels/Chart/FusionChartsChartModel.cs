/*
 * A chart presentation object whose options are kept as an untyped JObject rather than as typed
 * settings.
 */
using Newtonsoft.Json.Linq;

namespace MibeNor.Model.Response.AlfaControlModels.Chart
{
    public class FusionChartsChartModel : PresentationObjectModel
    {
        public JObject Options { get; set; }

        public ControlSize Size { get; set; }

        public string DrillDownPresentationEventName { get; set; }
    }
}
