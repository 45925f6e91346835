namespace MibeNor.Model.DatasetClientSideStateModel
{
    /// <summary>
    /// Specifies the clientside structure of the data of the expanded level of a multilevel dataset
    /// </summary>
    public class MultiLevelDatasetLevelTarget
    {
        /// <summary>
        /// level zero based index
        /// </summary>
        public int DatasetLevel { get; set; }
        /// <summary>
        /// id of the record on the level to which the detail belongs
        /// </summary>
        public string ParentRowId { get; set; }
    }
}
