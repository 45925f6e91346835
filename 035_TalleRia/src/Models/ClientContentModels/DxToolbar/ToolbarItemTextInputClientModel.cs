/*
 * A toolbar item whose Widget names the text box, configured by Options.
 */
namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemTextInputClientModel : ToolbarItemBaseClientModel
    {
        public override string Widget => "dxTextBox";

        public DxTextBoxClientModel Options { get; set; }
    }
}
