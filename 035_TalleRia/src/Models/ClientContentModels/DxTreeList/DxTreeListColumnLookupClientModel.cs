namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// Lookup of a column: the editor offers the items of DataSource, showing DisplayExpr and
    /// storing ValueExpr. Without the expressions the items are the values themselves.
    /// </summary>
    public class DxTreeListColumnLookupClientModel
    {
        public object DataSource { get; set; }
        public string DisplayExpr { get; set; }
        public string ValueExpr { get; set; }
    }
}
