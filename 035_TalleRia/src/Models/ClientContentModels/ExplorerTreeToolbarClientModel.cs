/*
 * Wraps a toolbar model as the content of an explorer tree toolbar control.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class ExplorerTreeToolbarClientModel : AlfaControlClientModelBase
    {
        public ExplorerTreeToolbarClientModel() : base() { }
        public DxToolbar.ToolbarClientModel? Content { get; set; }
    }
}
