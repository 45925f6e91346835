/*
 * Selector control made of a panel and a content part holding an AlfaViewModel; also defines the
 * panel CSS class.
 */
namespace MibeNor.Model.Response
{
    public class SelectorContentModel
    {
        public AlfaViewModel ViewModel { get; set; }
    }

    public class SelectorControlModel : AlfaControlModelBase
    {
        public SelectorPanelModel Panel { get; set; }
        public SelectorContentModel Content { get; set; }

        public const string SelectorPanelCssClass = "selector_class";
    }
}
