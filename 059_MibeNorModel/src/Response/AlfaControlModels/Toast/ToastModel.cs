/*
 * Abstract base for toasts. Its constructor tags every toast with type "Toast", and it holds the
 * title, size, display time, position, and close and hide options.
 */
using MibeNor.Model.Response.AlfaControlModels.TreeDiagram;

namespace MibeNor.Model.Response.AlfaControlModels.Toast
{
    public abstract class ToastModel : AlfaControlModelBase
    {
        public ToastModel()
        {
            controlModelType = "Toast";
        }

        public string Title { get; set; }
        /// <summary>
        /// These options are nullable, so unset values stay null rather than 0 or false.
        /// </summary>
        public int? DisplayTime { get; set; }
        public int? Height { get; set; }
        public int? Width { get; set; }
        public PositionType Position { get; set; }
        public bool? CloseOnClick { get; set; }
        public bool? CloseOnSwipe { get; set; }
        public bool? HideOnOutsideClick { get; set; }
        public bool? HideOnParentScroll { get; set; }
    }
}
