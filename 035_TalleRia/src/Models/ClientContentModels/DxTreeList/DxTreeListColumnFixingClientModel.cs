/*
 * Column fixing option of the client tree list, sent as one nullable switch.
 */
namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    public class DxTreeListColumnFixingClientModel
    {
        public bool? Enabled { get; set; }
    }
}
