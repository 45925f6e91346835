/*
 * Holds view state for a business-graphics presentation: horizontal and vertical scroll offsets, a
 * zoom factor and the selected object's reference. By default there is no scroll, the zoom factor
 * is 1.0 and the reference is empty.
 */
using QuanoLix;

namespace PrideRen
{
    public class PresentationBusinessGraphicsSettings
    {
        #region Fields
        private int xScroll = 0;
        private int yScroll = 0;
        private float zoomFactor = 1.0f;
        private AlfaReference selectedRef = AlfaReference.Empty;
        #endregion

        #region Public
        public PresentationBusinessGraphicsSettings()
        {
        }
        #endregion

        #region Public properties
        public int XScroll
        {
            get { return xScroll; }
            set { xScroll = value; }
        }

        public int YScroll
        {
            get { return yScroll; }
            set { yScroll = value; }
        }

        public float ZoomFactor
        {
            get { return zoomFactor; }
            set { zoomFactor = value; }
        }

        public AlfaReference SelectedRef
        {
            get { return selectedRef; }
            set { selectedRef = value; }
        }
        #endregion
    }
}
