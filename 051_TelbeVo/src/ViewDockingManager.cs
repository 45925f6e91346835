using System;
using PrideRen;

namespace TelbeVo
{
    /// <summary>
    /// Splits the controls of a view or panel into docked and free ones and lays the docked ones
    /// out: in their order each Top, Bottom, Left or Right control takes its height or width from
    /// the side of the area still free, and a Fill control takes what is left. The rectangles
    /// are offsets in pixels from the container's sides, for absolute positioning.
    /// </summary>
    public static class ViewDockingManager
    {
        /// <summary>
        /// A control is docked when its Dock is set to a side or Fill ("None" and empty are free).
        /// </summary>
        private static bool IsDocked(AlfaControl aControl)
        {
            return !string.IsNullOrEmpty(aControl.Dock) && !aControl.Dock.Equals("None");
        }

        public static AlfaControlArray GetDockControls(AlfaControlArray aControls)
        {
            AlfaControlArray res = new AlfaControlArray();
            if (aControls == null) return res;
            foreach (AlfaControl c in aControls)
                if (IsDocked(c)) res.Add(c);
            return res;
        }

        public static AlfaControlArray GetNoDockControls(AlfaControlArray aControls)
        {
            AlfaControlArray res = new AlfaControlArray();
            if (aControls == null) return res;
            foreach (AlfaControl c in aControls)
                if (!IsDocked(c)) res.Add(c);
            return res;
        }

        /// <summary>
        /// A docked presentation with a caption is wrapped in a container that shows the caption.
        /// </summary>
        public static bool IsDockedPresentationWithCaption(AlfaControl aControl)
        {
            return aControl != null && IsDocked(aControl) && aControl.Type == "Presentation" && !string.IsNullOrEmpty(aControl.Caption);
        }

        /// <summary>
        /// Gives each docked control its rectangle, keyed by control id. aHorSplitterWidth is left
        /// free after each Top and before each Bottom control, aVertSplitterWidth after each Left and
        /// before each Right control. On right-to-left pages Left and Right change places.
        /// </summary>
        public static DockRectArray CreateLayout(IContentProvider anOwner, AlfaControlArray aControls, int aHorSplitterWidth, int aVertSplitterWidth)
        {
            DockRectArray rects = new DockRectArray();
            if (aControls == null) return rects;
            bool bRTL = anOwner != null && anOwner.IsRTL;
            int top = 0, bottom = 0, left = 0, right = 0;
            foreach (AlfaControl c in aControls)
            {
                DockRect r = new DockRect();
                string dock = c.Dock ?? "";
                if (bRTL && dock == "Left") dock = "Right";
                else if (bRTL && dock == "Right") dock = "Left";
                switch (dock)
                {
                    case "Top":
                        r.top = top; r.left = left; r.right = right; r.height = Math.Max(0, c.Height);
                        top += r.height + aHorSplitterWidth;
                        break;
                    case "Bottom":
                        r.bottom = bottom; r.left = left; r.right = right; r.height = Math.Max(0, c.Height);
                        bottom += r.height + aHorSplitterWidth;
                        break;
                    case "Left":
                        r.left = left; r.top = top; r.bottom = bottom; r.width = Math.Max(0, c.Width);
                        left += r.width + aVertSplitterWidth;
                        break;
                    case "Right":
                        r.right = right; r.top = top; r.bottom = bottom; r.width = Math.Max(0, c.Width);
                        right += r.width + aVertSplitterWidth;
                        break;
                    default:
                        // Fill, and any other docking, takes the area still free.
                        r.top = top; r.left = left; r.right = right; r.bottom = bottom;
                        break;
                }
                rects[c.Id] = r;
            }
            return rects;
        }
    }
}
