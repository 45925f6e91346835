using System.Collections.Generic;
using TalleRia.Models.ClientContentModels.DxToolbar;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Model for the DevExtreme-Popup (dialogs, sub views and the drop-downs of editors)
    /// </summary>
    public class DxPopupClientModel
    {
        /// <summary>
        /// Sizes are strings, so values with units can be passed through.
        /// </summary>
        public string? Container { get; set; }
        public bool? DragEnabled { get; set; }
        public string? Height { get; set; }
        public bool? HideOnOutsideClick { get; set; }
        public bool? HideOnParentScroll { get; set; }
        public string? MaxHeight { get; set; }
        public string? MaxWidth { get; set; }
        public string? MinWidth { get; set; }
        public DxPositionConfig? Position { get; set; }
        public bool? ResizeEnabled { get; set; }
        public bool? Shading { get; set; }
        public bool? ShowCloseButton { get; set; }
        public string? Title { get; set; }
        public IEnumerable<ToolbarItemBaseClientModel>? ToolbarItems { get; set; }
        public string? Width { get; set; }
        /// <summary>
        /// Extra attributes for the wrapper element rather than the content.
        /// </summary>
        public IDictionary<string, string?>? WrapperAttr { get; set; }
    }
}
