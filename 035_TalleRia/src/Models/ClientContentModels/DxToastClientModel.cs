/*
 * Carries toast settings: message, type, position, display time, content template, size limits and
 * closing behaviour. Message, type, position and template are non-nullable strings or objects, yet
 * they start null unless set.
 */
using System;

namespace TalleRia.Models.ClientContentModels
{
    public class DxToastClientModel
    {
        public string Message { get; set; }
        public string Type { get; set; }  // default: information
        public DxPositionConfig Position { get; set; }
        public int? DisplayTime { get; set; }  // default: 2000 (2 sec)
        public string ContentTemplate { get; set; }
        /// <summary>
        /// Height, width and their limits are whole numbers, so unit text such as percentages
        /// cannot be given here.
        /// </summary>
        public int? Height { get; set; }
        public int? Width { get; set; }
        public int? MinHeight { get; set; }
        public int? MinWidth { get; set; }
        public int? MaxHeight { get; set; }
        public int? MaxWidth { get; set; }
        public bool? CloseOnClick { get; set; }  // default: false
        public bool? CloseOnSwipe { get; set; }  // default: true
        public bool? HideOnOutsideClick { get; set; }  // default: false
        public bool? HideOnParentScroll { get; set; }  // default: false
        public bool? Visible { get; set; }
    }
}
