/*
 * Data source settings: load and update URLs and methods, load parameters and mode. The key field
 * defaults to "key", the group to "category" and the load method to "POST".
 */
namespace TalleRia.Models.ClientContentModels
{
    public class DxDataSourceClientModel
    {
        public string LoadUrl { get; set; }

        public DxDataSourceLoadParamsClientModel LoadParams { get; set; }

        public string Key { get; set; } = "key";

        public string Group { get; set; } = "category";

        public string LoadMode { get; set; }

        public string UpdateMethod { get; set; }

        public string LoadMethod { get; set; } = "POST";

        public string UpdateUrl { get; set; }
    }
}
