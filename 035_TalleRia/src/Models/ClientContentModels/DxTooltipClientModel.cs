/*
 * Holds tooltip settings: content template, show and hide events, target, position, visibility,
 * size limits and wrapper attributes.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Model for the DevExtreme-Tooltip
    /// </summary>
    public class DxTooltipClientModel
    {
        public string? ContentTemplate { get; set; }
        /// <summary>
        /// Sizes are strings here, unlike the integer sizes of the toast model, so any text value
        /// can be passed through.
        /// </summary>
        public string? Height { get; set; } 
        public string? HideEvent { get; set; }
        public bool? HideOnOutsideClick { get; set; }
        public bool? HideOnParentScroll { get; set; }
        public string? MaxHeight { get; set; }
        public string? MaxWidth { get; set; }
        public string? MinHeight { get; set; }
        public string? MinWidth { get; set; }
        public string? Position { get; set; }
        public string? ShowEvent { get; set; }
        public string? Target { get; set; }
        public bool? Visible { get; set; }
        public string? Width { get; set; }
        /// <summary>
        /// Name/value attributes for the wrapper element; null when none are set.
        /// </summary>
        public IDictionary<string, string>? WrapperAttr {  get; set; }
    }
}
