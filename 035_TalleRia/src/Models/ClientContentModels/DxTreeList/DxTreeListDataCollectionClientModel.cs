using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// The rows of a tree list, in the order in which they are shown, with the total and group
    /// counts and the summary of a data load (-1 counts are not sent).
    /// </summary>
    public class DxTreeListDataCollectionClientModel
    {
        public DxTreeListDataCollectionClientModel()
        {
            Data = new List<DxTreeListDataClientModel>();
        }

        public DxTreeListDataCollectionClientModel(IEnumerable<DxTreeListDataClientModel> rows)
        {
            Data = new List<DxTreeListDataClientModel>(rows);
        }

        public IList<DxTreeListDataClientModel> Data { get; set; }

        [DefaultValue(-1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int TotalCount { get; set; } = -1;

        [DefaultValue(-1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int GroupCount { get; set; } = -1;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public object[] Summary { get; set; }
    }
}
