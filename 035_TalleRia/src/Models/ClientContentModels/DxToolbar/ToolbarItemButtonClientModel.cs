/*
 * A toolbar item whose Widget names the DevExtreme button; Options hold the button's settings.
 */
namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemButtonClientModel : ToolbarItemBaseClientModel
    {
        public override string Widget => "dxButton";

        public bool? ShowText { get; set; }

        public DxButtonClientModel Options { get; set; }
    }
}
