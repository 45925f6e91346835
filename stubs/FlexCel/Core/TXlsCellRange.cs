// Stand-in for FlexCel's TXlsCellRange (not served by NuGet): only the members this product calls.
// Rows and columns are 1-based.
using System;

namespace FlexCel.Core
{
    public class TXlsCellRange
    {
        public TXlsCellRange(int aTop, int aLeft, int aBottom, int aRight)
        {
            Top = Math.Min(aTop, aBottom);
            Bottom = Math.Max(aTop, aBottom);
            Left = Math.Min(aLeft, aRight);
            Right = Math.Max(aLeft, aRight);
        }

        /// <summary>A range from an A1 reference such as "C4:C1048576" or "B2".</summary>
        public TXlsCellRange(string aRangeRef)
        {
            string[] parts = aRangeRef.Replace("$", string.Empty).Split(':');
            int r1, c1;
            TCellAddress.Parse(parts[0], out r1, out c1);
            int r2 = r1, c2 = c1;
            if (parts.Length > 1)
                TCellAddress.Parse(parts[1], out r2, out c2);
            Top = Math.Min(r1, r2);
            Bottom = Math.Max(r1, r2);
            Left = Math.Min(c1, c2);
            Right = Math.Max(c1, c2);
        }

        public int Top { get; }

        public int Left { get; }

        public int Bottom { get; }

        public int Right { get; }

        internal bool Contains(int aRow, int aCol)
        {
            return aRow >= Top && aRow <= Bottom && aCol >= Left && aCol <= Right;
        }

        internal bool Intersects(TXlsCellRange other)
        {
            return other.Left <= Right && other.Right >= Left && other.Top <= Bottom && other.Bottom >= Top;
        }
    }
}
