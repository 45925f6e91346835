/*
 * Tracks the zoom of a diagram view and applies it to a draw state's current coordinate system.
 * The zoom is a percentage plus an index into a 0-terminated table of steps; a negative index
 * marks a fit mode (full, width or height) in which the percentage is computed from window and
 * diagram sizes. ZoomIn and ZoomOut move between table entries, or by a fixed step after
 * SetStepZooming, and they apply the new value through SetZoomScaling, which rescales the extent
 * and updates the base coordinate system. Without a state, SetZoomScaling and
 * RecalculateZoomScaling return without changes.
 */
using System;
using ObdaLix;
using MibeNor;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ObveVo;
using Newtonsoft.Json;


namespace PrideRen
{
    public class AlfaDiagramZoomState
    {
        // constants
        // index in the zoomScalingArray for each tracking mode
        static public int TrackFull = -1;
        static public int TrackWidth = -2;
        static public int TrackHeight = -3;

        // attributes
        private int zoomIndex;              // index in the zoomScalingArray to the current zooming scale

        private bool constZoomStep;         // zoomIn and zoomOut algorithms
        // true - by constant step
        // false -  by discrete step :
        //   zoomScalingArray[] = { 10, 25, 50, 100, 150, 200, 400, 600, 0 };

        private AlfaDiagramDrawState state;
        private int zoomSize = 100;
        private int zoomStep = 10;
        /// <summary>
        /// The 0 entry ends the table and every loop below stops on it, so it must stay the last
        /// entry and no other entry may be 0.
        /// </summary>
        private int[] zoomScalingArray = { 10, 25, 50, 100, 150, 200, 400, 600, 0 };

        public AlfaDiagramZoomState(AlfaDiagramDrawState aState)
        {
            state = aState;
            // With the default table, 100 is found at index 3.
            zoomIndex = GetZoomIndex(zoomSize);
        }

        public AlfaDiagramDrawState State
        {
            get { return state; }
            set { state = value; }
        }

        public int ZoomSize
        {
            get { return zoomSize; }
            set { zoomSize = value; }
        }

        public int ZoomStep
        {
            get { return zoomStep; }
            set { zoomStep = value; }
        }

        public int ZoomIndex
        {
            get { return zoomIndex; }
            set { zoomIndex = value; }
        }

        // zooming in/out by constant step
        public void SetStepZooming(int minZoom, int aStep, int maxZoom)
        {
            // The table becomes {minZoom, maxZoom, 0}, so GetZoomIndex gives 0 up to minZoom, 1 up
            // to maxZoom and -1 above it; constant-step zooming uses that -1 as its upper limit
            // and minZoom as its lower one.
            constZoomStep = true;
            zoomScalingArray = new int[3] { minZoom, maxZoom, 0 };
            zoomStep = aStep;
        }

        // counts the needed the zoomScalingArray[] index and sets the specified zoom
        public void SetZoomIndex(int percents)
        {
            // Picks the first entry not below percents: 120 gives index 4 (150) with zoomSize 120.
            // Above the last entry the index is the last one and zoomSize is kept, but is limited
            // to 32000. Either way the index ends non-negative, which leaves any fit mode.
            int i = 0;
            for (i = 0; zoomScalingArray[i] != 0; i++)
            {
                if ((percents <= zoomScalingArray[i]))
                {
                    zoomIndex = i;
                    zoomSize = percents;
                    return;
                }
            }
            if (zoomScalingArray[i] == 0)
            {
                zoomIndex = i - 1;
                if (percents > 32000 || percents < 0)
                    zoomSize = 32000;
                else
                    zoomSize = percents;
            }
        }

        public int GetZoomIndex(int percents)
        {
            for (int i = 0; zoomScalingArray[i] != 0; i++)
            {
                if ((percents <= zoomScalingArray[i]))
                    return i;
            }

            // -1 means percents is above the last entry; callers treat it as out of range.
            return -1;
        }

        /// <summary>
        /// Gives 7 for the default table.
        /// </summary>
        public int GetMaxZoomIndex()
        {
            int i = 0;
            for (i = 0; zoomScalingArray[i] != 0; i++)
            { }
            return i - 1;
        }

        public bool CanZoomIn()
        {
            // Only constant-step mode has a limit here; with the table, zooming in is always
            // reported as possible.
            if (ConstantZoomStep && GetZoomIndex(zoomSize + zoomStep) == -1)
                return false;

            return true;
        }

        public bool CanZoomOut()
        {
            if (ConstantZoomStep && zoomSize - zoomStep < zoomScalingArray[0])
                return false;
            return true;
        }

        public bool ZoomIn()
        {
            // In a fit mode with the table, the fitted percentage is first mapped to a table index
            // so that stepping starts from the entry above it.
            if (IsZoomTracked() && !ConstantZoomStep)
            {
                SetZoomIndex(zoomSize);
                if (IsZoomTracked())
                    return false; //for fit to draw
            }

            if (ConstantZoomStep)
            {
                if (GetZoomIndex(zoomSize + zoomStep) == -1)
                    return false;
                zoomSize += zoomStep;
                SetZoomScaling(zoomSize);
                return true;
            }

            // A size between entries snaps up to the entry above it, so 175 with index 5 goes to
            // 200; a size on an entry moves to the next one, and after 600 there is none.
            if (zoomSize < zoomScalingArray[zoomIndex])
            {
                SetZoomScaling(zoomScalingArray[zoomIndex]);
                return true;
            }

            if (zoomScalingArray[zoomIndex + 1] == 0)
                return false; // dont zoom in

            SetZoomScaling(zoomScalingArray[zoomIndex + 1]);
            return true;
        }

        public bool ZoomOut()
        {
            if (IsZoomTracked() && !ConstantZoomStep)
            {
                if (zoomSize <= zoomScalingArray[0])
                    return false;
                SetZoomIndex(zoomSize);
                if (IsZoomTracked())
                    return false; //for fit to draw
            }

            if (ConstantZoomStep)
            {
                // With minimum 10 and step 10, a size of 15 cannot go lower because 5 is below 10.
                if (zoomSize - zoomStep < zoomScalingArray[0])
                    return false;
                zoomSize -= zoomStep;
                SetZoomScaling(zoomSize);
                return true;
            }

            // A size above the current entry, as past the last entry, drops to that entry, so 800
            // with index 7 goes to 600; otherwise the previous entry is used, so 175 with index 5
            // drops to 150.
            if (zoomSize > zoomScalingArray[zoomIndex])
            {
                SetZoomScaling(zoomScalingArray[zoomIndex]);
                return true;
            }

            if (zoomIndex == 0)
                return false; // dont zoom out

            SetZoomScaling(zoomScalingArray[zoomIndex - 1]);
            return true;
        }

        /// <summary>
        /// The zoom is recomputed only in a fit mode: for each axis the mode asks for, the factor
        /// is window size over diagram size, corrected by WinExtent / InitExtent, and full fit
        /// takes the smaller. With equal extents, an 800x600 window and a 1600x900 diagram give 0.5
        /// and 0.67, so 50%. The result is floored, capped at 32000 and at least 1; the index stays
        /// negative, so SetZoomScaling keeps the fit mode. The base system is updated in every
        /// case.
        /// </summary>
        public void RecalculateZoomScaling(Size winSize, Size prjSize)
        {
            if (state == null)
                return;

            int zoomScaling = 100;
            if (IsZoomTracked())
            {
                double w = 0;
                double h = 0;
                if (zoomIndex == TrackFull || zoomIndex == TrackWidth)
                    w = Math.Abs(winSize.Width * (double)state.CurrCS.WinExtent.Width / ((double)state.InitExtent.Width * prjSize.Width));
                if (zoomIndex == TrackFull || zoomIndex == TrackHeight)
                    h = Math.Abs(winSize.Height * (double)state.CurrCS.WinExtent.Height / ((double)state.InitExtent.Height * prjSize.Height));
                double z;
                if (w == 0)
                    z = h;
                else
                    if (h == 0)
                    z = w;
                else
                    z = Math.Min(w, h);

                if (z * 100 > 32000)
                    zoomScaling = 32000;
                else
                    zoomScaling = (int)Math.Floor(z * 100);
                if (zoomScaling == 0)
                    zoomScaling = 1; // 0 - не допускается

                SetZoomScaling(zoomScaling);

                state.CurrCS.WinOrigin = new AlfaDPoint(state.DefWinOrigin);
            }// fit to draw

            state.UpdateBaseCoordinateSystem();
        }

        /// <summary>
        /// Same calculation as RecalculateZoomScaling for any of the three fit modes, but it only
        /// returns the percentage and changes nothing; without a state it returns 100.
        /// </summary>
        public int GetTrackZoomScaling(int trackIndex, Size ctrlSize, Size diagramSize)
        {
            if (state == null)
                return 100;

            double w = 0;
            double h = 0;
            if (trackIndex == TrackFull || trackIndex == TrackWidth)
                w = ctrlSize.Width * (double)state.CurrCS.WinExtent.Width / ((double)state.InitExtent.Width * diagramSize.Width);
            if (trackIndex == TrackFull || trackIndex == TrackHeight)
                h = ctrlSize.Height * (double)state.CurrCS.WinExtent.Height / ((double)state.InitExtent.Height * diagramSize.Height); 
            double z;
            int zoomScaling = 100;
            if (w == 0)
                z = h;
            else
                if (h == 0)
                    z = w;
                else
                    z = Math.Min(w, h);
            if (z * 100 > 32000)
                zoomScaling = 32000;
            else
                zoomScaling = (int)Math.Floor(z * 100);
            if (zoomScaling == 0)
                zoomScaling = 1; // 0 - не допускается

            return zoomScaling;
        }

        public bool IsZoomTracked()
        {
            return (zoomIndex < 0);
        }

        public bool ConstantZoomStep
        {
            get { return constZoomStep; }
            set { constZoomStep = value; }
        }

        /// <summary>
        /// The extent is InitExtent scaled by percents with integer division, so an extent of 96 at
        /// 33% becomes 31. With the table the index is derived again from percents; in a fit mode
        /// only zoomSize changes, so the mode is kept.
        /// </summary>
        public void SetZoomScaling(int percents)
        {
            if (state == null)
                return;

            if (percents == 0)
                percents = 1; // 0 - не допускается

            Size s = new Size(state.InitExtent.Width * percents / 100, state.InitExtent.Height * percents / 100);
            state.CurrCS.Extent = new AlfaDSize(s);

            if (zoomIndex >= 0)
                SetZoomIndex(percents);
            else
                zoomSize = percents;

            state.UpdateBaseCoordinateSystem();
        }

        /// <summary>
        /// Rounds up: a width of 101 at 150% is 151.5, giving 152.
        /// </summary>
        public Size GetZoomedSize(Size aSize)
        {
            return new Size()
            {
                Width = (int)Math.Ceiling(aSize.Width * zoomSize / 100.0),
                Height = (int)Math.Ceiling(aSize.Height * zoomSize / 100.0)
            };
        }

    }
}
