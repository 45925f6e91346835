/*
 * Holds the settings for a portfolio background: its type (wave by default), its color ranges, its
 * orientation (left to right by default) and the per-series captions.
 */
using System;

using QuanoLix;

namespace PrideRen
{
    public class BackgroundPortfolioInfo
    {
        protected BackgroundPortfolioType type = BackgroundPortfolioType.Wave;
        protected ChartColorRangeArray range = new ChartColorRangeArray();
        protected BackgroundPortfolioOrientation orientation = BackgroundPortfolioOrientation.Left2Right;
        protected AlfaStrArray captions = new AlfaStrArray();

        public BackgroundPortfolioInfo()
        {
        }

        public BackgroundPortfolioType Type
        {
            get { return type; }
            set { type = value; }
        }

        public ChartColorRangeArray Range
        {
            get { return range; }
            set { range = value; }
        }

        public BackgroundPortfolioOrientation Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        public AlfaStrArray Captions
        {
            get { return captions; }
            set { captions = value; }
        }

        /// <summary>
        /// Empties captions and ranges but leaves type and orientation unchanged.
        /// </summary>
        public void Clear()
        {
            captions.Clear();
            range.Clear();
        }

        /// <summary>
        /// Replaces this object's contents with another's. The enum values are assigned, while
        /// captions and ranges are refilled through the existing collections' Set and CopyFrom
        /// calls, so the source's collection objects are not shared.
        /// </summary>
        public void CopyFrom(BackgroundPortfolioInfo anInfo)
        {
            Clear();

            type = anInfo.Type;
            orientation = anInfo.Orientation;

            captions.Set(anInfo.Captions);
            range.CopyFrom(anInfo.Range);
        }

        public override string ToString()
        {
            return "Range Count = " + range.Count.ToString();
        }
    }
}
