/*
 * Selector panel: a labeled combo box of items and a create-missing-item button.
 */
namespace MibeNor.Model.Response
{
    public class SelectorPanelModel
    {
        public string ItemsSelectorLabel { get; set; }
        public ComboBoxModel ItemsSelector { get; set; }
        public ButtonModel CreateMissingItemButton { get; set; }
    }
}
