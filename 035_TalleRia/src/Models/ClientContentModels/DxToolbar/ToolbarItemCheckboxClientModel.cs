/*
 * A toolbar item whose Widget names the DevExtreme check box; Options configure it.
 */
namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemCheckboxClientModel : ToolbarItemBaseClientModel
    {
        public override string Widget => "dxCheckBox";

        public DxCheckBoxClientModel Options { get; set; }
    }
}
