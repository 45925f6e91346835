namespace MibeNor.Model.Response.AlfaControlModels
{
    /// <summary>
    /// Summary description for ControlSize
    /// </summary>
    public class ControlSize
    {
        // the width and height of the control in pixels. The browser still uses
        // these size when presenting the control.

        public double Width { set; get; }
        /// <summary>
        /// Both sizes are doubles, so fractional pixels are allowed. Both default to zero.
        /// </summary>
        public double Height { set; get; }
    }
}
