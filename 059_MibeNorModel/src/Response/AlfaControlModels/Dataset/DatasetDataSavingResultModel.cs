namespace MibeNor.Model.Response.AlfaControlModels.Dataset
{
    /// <summary>
    /// Saving result; ReloadAll selects between full reload and reloading only error information.
    /// </summary>
    public class DatasetDataSavingResultModel : ValidationResultModel
    {
        /// <summary>
        /// If value set to true order full DataSetModel reloading, otherwise server reloads only ErrorInfo field.
        /// </summary>
        public bool? ReloadAll { get; set; }

        /// <summary>
        /// Expected to be set when ReloadAll is true.
        /// </summary>
        public PresentationDatasetModel DatasetModel { get; set; }
    }
}
