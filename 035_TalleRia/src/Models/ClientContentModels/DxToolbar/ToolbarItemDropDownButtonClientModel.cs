/*
 * A toolbar item whose Widget names the DevExtreme drop-down button, configured by Options.
 */
namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemDropDownButtonClientModel : ToolbarItemBaseClientModel
    {
        public override string Widget => "dxDropDownButton";

        public DxDropDownButtonClientModel Options { get; set; }
    }
}
