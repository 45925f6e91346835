/*
 * A toolbar item whose Widget names the select box, configured by profile switcher Options.
 */
namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemProfileSwitcherSelectBoxClientModel : ToolbarItemBaseClientModel
    {
        public override string Widget => "dxSelectBox";

        public DxProfileSwitcherSelectBoxClientModel Options { get; set; }
    }
}
