/*
 * Tells the dashboard how item data is loaded and requested; both nullable enums are written by
 * name as strings through StringEnumConverter.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace TalleRia.Models.ClientContentModels.DxDashboard
{
    public class DashboardDataRequestOptionsClientModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public DashboardItemDataLoadingMode? ItemDataLoadingMode { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public DashboardItemDataRequestMode? ItemDataRequestMode { get; set; }
    }
}
