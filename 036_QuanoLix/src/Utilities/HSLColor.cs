using System;
using System.Drawing;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// A colour as hue, saturation and luminosity, each on the 0..240 scale of the Windows colour
    /// dialog, so a shade of a colour is made by changing Luminosity and converting back. Alpha is
    /// kept unchanged.
    /// </summary>
    public class HSLColor
    {
        /// <summary>The top of the scale of Hue, Saturation and Luminosity.</summary>
        public const double Scale = 240.0;

        private readonly double hue;
        private readonly double saturation;
        private double luminosity;
        private readonly int alpha;

        public HSLColor(Color aColor)
        {
            alpha = aColor.A;
            // GetHue is in degrees (0..360), GetSaturation and GetBrightness (the HSL lightness)
            // in 0..1.
            hue = aColor.GetHue() / 360.0 * Scale;
            saturation = aColor.GetSaturation() * Scale;
            luminosity = aColor.GetBrightness() * Scale;
        }

        /// <summary>Luminosity on 0..240 (0 black, 240 white); values outside are clamped.</summary>
        public double Luminosity
        {
            get { return luminosity; }
            set { luminosity = Clamp(value); }
        }

        private static double Clamp(double aValue)
        {
            return Math.Max(0.0, Math.Min(Scale, aValue));
        }

        /// <summary>The RGB colour of the current hue, saturation and luminosity.</summary>
        private Color ToColor()
        {
            double h = hue / Scale;
            double s = saturation / Scale;
            double l = luminosity / Scale;
            double r, g, b;
            if (s == 0.0)
            {
                r = g = b = l;
            }
            else
            {
                double q = l < 0.5 ? l * (1.0 + s) : l + s - l * s;
                double p = 2.0 * l - q;
                r = HueToRgb(p, q, h + 1.0 / 3.0);
                g = HueToRgb(p, q, h);
                b = HueToRgb(p, q, h - 1.0 / 3.0);
            }
            return Color.FromArgb(alpha, ToByte(r), ToByte(g), ToByte(b));
        }

        private static double HueToRgb(double p, double q, double t)
        {
            if (t < 0.0) t += 1.0;
            if (t > 1.0) t -= 1.0;
            if (t < 1.0 / 6.0) return p + (q - p) * 6.0 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3.0) return p + (q - p) * (2.0 / 3.0 - t) * 6.0;
            return p;
        }

        private static int ToByte(double aValue)
        {
            return (int)Math.Round(Math.Max(0.0, Math.Min(1.0, aValue)) * 255.0);
        }

        public static implicit operator Color(HSLColor aColor)
        {
            return aColor.ToColor();
        }
    }
}
