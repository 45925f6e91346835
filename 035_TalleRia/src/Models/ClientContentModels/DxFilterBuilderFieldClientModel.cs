namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A field of the filter builder; a field with a data source offers its values to choose from.
    /// </summary>
    public class DxFilterBuilderFieldClientModel
    {
        public string Caption { get; set; }

        public string DataField { get; set; }

        public string DataType { get; set; }

        public IList<string> DataSource { get; set; }
    }
}
