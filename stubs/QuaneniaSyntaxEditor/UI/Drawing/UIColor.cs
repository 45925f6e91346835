// Stand-in for the framework's UIColor: only the members the project calls. A colour that reads and
// writes the web notation "#RRGGBB" (or "#AARRGGBB") and converts to System.Drawing.Color.
using System;
using System.Drawing;
using System.Globalization;

namespace QuaneniaSoftware.UI.WinForms.Drawing
{
    /// <summary>
    /// Wraps a System.Drawing.Color and reads or writes it as hex, where a six-digit value gets
    /// alpha FF, and a colour with alpha FF is written back with six digits.
    /// </summary>
    public struct UIColor
    {
        private readonly Color color;

        public UIColor(Color color)
        {
            this.color = color;
        }

        public static UIColor FromWebColor(string webColor)
        {
            if (webColor == null)
            {
                throw new ArgumentNullException("webColor");
            }
            string hex = webColor.Trim().TrimStart('#');
            uint value;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("Not a web colour: " + webColor);
            }
            if (hex.Length == 6)
            {
                value |= 0xFF000000;
            }
            return new UIColor(Color.FromArgb(unchecked((int)value)));
        }

        public string ToWebColor()
        {
            return this.color.A == 0xFF
                ? string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", this.color.R, this.color.G, this.color.B)
                : string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", this.color.A, this.color.R, this.color.G, this.color.B);
        }

        public static explicit operator Color(UIColor color)
        {
            return color.color;
        }

        public static implicit operator UIColor(Color color)
        {
            return new UIColor(color);
        }

        public override string ToString()
        {
            return this.ToWebColor();
        }
    }
}
