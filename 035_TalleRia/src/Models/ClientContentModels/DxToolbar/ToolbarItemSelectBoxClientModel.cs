/*
 * A toolbar item whose Widget names the select box, configured by Options.
 */
namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemSelectBoxClientModel : ToolbarItemBaseClientModel
    {
        public override string Widget => "dxSelectBox";

        public DxSelectBoxClientModel Options { get; set; }
    }
}
