using System.Drawing;

namespace PrideRen
{
    public partial class AlfaPresentationGanttDiagram
    {
        /// <summary>
        /// The unzoomed font of the view, used where the diagram sets none (kept by the object, not
        /// to be disposed); handlers derive their row and item fonts from it.
        /// </summary>
        public Font DefaultFont
        {
            get { return BaseFont; }
        }
    }
}
