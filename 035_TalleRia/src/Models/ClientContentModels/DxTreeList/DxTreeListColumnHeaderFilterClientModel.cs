namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListColumnHeaderFilterClientModel
    {
        public DxTreeListColumnHeaderFilterSearchClientModel Search { get; set; }
    }
}
