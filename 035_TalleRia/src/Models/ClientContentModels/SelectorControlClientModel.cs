using TalleRia.Models.ClientContentModels.DxToolbar;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A selector: the toolbar that chooses the class, and the view shown for the chosen item.
    /// </summary>
    public class SelectorControlClientModel : AlfaControlClientModelBase
    {
        public ToolbarClientModel? ClassSelectorContent { get; set; }

        public string? ClassSelectorCssSelector { get; set; }

        public AlfaViewClientModel? View { get; set; }

        public string? ClassSelectorControlWidgetTypeName { get; set; }
    }
}
