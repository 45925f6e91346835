/*
 * A toolbar item whose Widget names the DevExtreme menu; Options hold the menu it shows.
 */
using TalleRia.Models.ClientContentModels.DxMenu;

namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemMenuClientModel : ToolbarItemBaseClientModel
    {
        public override string Widget => "dxMenu";

        public MenuClientModel Options { get; set; }
    }
}
