/*
 * Holds which resize handles to offer and an optional minimum width.
 */
using DevExtreme.AspNet.Mvc;

namespace TalleRia.Models.ClientContentModels
{
    public class DxResizableClientModel
    {
        public ResizeHandle? Handles { get; set; }
        public int? MinWidth { get; set; }
    }
}
