namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// Shows or hides one feature of the tree list, such as the filter row.
    /// </summary>
    public class DxTreeListFeatureVisibilityClientModel
    {
        public bool? Visible { get; set; }
    }
}
