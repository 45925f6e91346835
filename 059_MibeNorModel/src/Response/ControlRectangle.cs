/*
 * Position, size and dock setting for a control; all six numbers default to -1, not 0, so an unset
 * value reads as -1.
 */
namespace MibeNor.Model.Response
{
    public class ControlRectangle
    {
        int left = -1;
        int top = -1;
        int right = -1;
        int bottom = -1;
        int width = -1;
        int height = -1;
        /// <summary>
        /// Starts as ControlDockingStyles.None; the setter accepts any string, and IsDocked returns
        /// false for unknown ones.
        /// </summary>
        protected string dock = ControlDockingStyles.None;

        public ControlRectangle() {}
        public int Left { get => left; set => left = value; }
        public int Top { get => top; set => top = value; }

        public int Right { get => right; set => right = value; }
        public int Bottom { get => bottom; set => bottom = value; }

        public int Width { get => width; set => width = value; }
        public int Height { get => height; set => height = value; }

        public string Dock { get => dock; set => dock = value; }
    }
}
