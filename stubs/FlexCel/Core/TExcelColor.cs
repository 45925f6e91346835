// Stand-in for FlexCel's TExcelColor (not served by NuGet): only the members this product calls.
// A colour is automatic, an RGB value or an entry of Excel's standard 56-colour palette.
using System;
using System.Drawing;
using NPOI.HSSF.Util;

namespace FlexCel.Core
{
    public struct TExcelColor : IEquatable<TExcelColor>
    {
        private enum Kind
        {
            Automatic,
            Rgb,
            Indexed
        }

        private readonly Kind kind;
        private readonly int argb;
        private readonly int index;

        private TExcelColor(Kind aKind, int anArgb, int anIndex)
        {
            kind = aKind;
            argb = anArgb;
            index = anIndex;
        }

        /// <summary>A colour from an ARGB value as Color.ToArgb() gives it.</summary>
        public static TExcelColor FromArgb(int anArgb)
        {
            return new TExcelColor(Kind.Rgb, anArgb, 0);
        }

        public static TExcelColor FromArgb(int red, int green, int blue)
        {
            return FromArgb(Color.FromArgb(255, red, green, blue).ToArgb());
        }

        /// <summary>
        /// An opaque colour from its components, lightened (tint &gt; 0) or darkened (tint &lt; 0)
        /// the way Excel applies a tint; 0 leaves it unchanged.
        /// </summary>
        public static TExcelColor FromArgb(int red, int green, int blue, double tint)
        {
            return FromArgb(ApplyTint(red, tint), ApplyTint(green, tint), ApplyTint(blue, tint));
        }

        /// <summary>A colour of the standard palette, 1-based (1 is black, 2 white...).</summary>
        public static TExcelColor FromIndex(int anIndex)
        {
            return new TExcelColor(Kind.Indexed, 0, anIndex);
        }

        internal static TExcelColor Automatic
        {
            get { return new TExcelColor(Kind.Automatic, 0, 0); }
        }

        internal bool IsAutomatic
        {
            get { return kind == Kind.Automatic; }
        }

        internal bool IsIndexed
        {
            get { return kind == Kind.Indexed; }
        }

        internal int PaletteIndex
        {
            get { return index; }
        }

        /// <summary>
        /// The RGB colour to write, or null where nothing is to be written: automatic, fully
        /// transparent or a palette entry outside the standard palette.
        /// </summary>
        internal Color? ToRgb()
        {
            switch (kind)
            {
                case Kind.Rgb:
                    Color c = Color.FromArgb(argb);
                    if (c.A == 0)
                        return null;
                    return Color.FromArgb(255, c.R, c.G, c.B);
                case Kind.Indexed:
                    return PaletteColor(index);
                default:
                    return null;
            }
        }

        /// <summary>The RGB value of a 1-based palette entry (Excel's indexed colour index + 7).</summary>
        internal static Color? PaletteColor(int aPaletteIndex)
        {
            HSSFColor hc;
            if (aPaletteIndex < 1 || !HSSFColor.GetIndexHash().TryGetValue(aPaletteIndex + 7, out hc))
                return null;
            byte[] t = hc.RGB;
            return Color.FromArgb(255, t[0], t[1], t[2]);
        }

        /// <summary>The 1-based palette entry nearest to a colour.</summary>
        internal static int NearestPaletteIndex(Color aColor)
        {
            int best = 1;
            long bestDist = long.MaxValue;
            for (int i = 1; i <= 56; i++)
            {
                Color? p = PaletteColor(i);
                if (!p.HasValue)
                    continue;
                long dr = p.Value.R - aColor.R, dg = p.Value.G - aColor.G, db = p.Value.B - aColor.B;
                long dist = dr * dr + dg * dg + db * db;
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }
            return best;
        }

        private static int ApplyTint(int aComponent, double tint)
        {
            double v = tint < 0 ? aComponent * (1 + tint) : aComponent + (255 - aComponent) * tint;
            return Math.Max(0, Math.Min(255, (int)Math.Round(v)));
        }

        internal string Key
        {
            get { return kind == Kind.Rgb ? "r" + argb : kind == Kind.Indexed ? "i" + index : "a"; }
        }

        public bool Equals(TExcelColor other)
        {
            return kind == other.kind && argb == other.argb && index == other.index;
        }

        public override bool Equals(object obj)
        {
            return obj is TExcelColor && Equals((TExcelColor)obj);
        }

        public override int GetHashCode()
        {
            return ((int)kind * 397) ^ argb ^ (index << 8);
        }

        public static bool operator ==(TExcelColor a, TExcelColor b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(TExcelColor a, TExcelColor b)
        {
            return !a.Equals(b);
        }
    }
}
