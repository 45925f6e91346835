/*
 * A toolbar item whose Widget names the DevExtreme drop-down box; Options configure it.
 */
namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemDropDownClientModel : ToolbarItemBaseClientModel
    {
        public override string Widget => "dxDropDownBox";

        public DxDropDownBoxClientModel Options { get; set; }
    }
}
