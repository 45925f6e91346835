// Stand-in for FlexCel's TFlxFormat (not served by NuGet): only the members this product calls.
// A cell format; XlsFile.AddFormat registers it and returns the index that cells are given.
using System;

namespace FlexCel.Core
{
    public class TFlxFormat : ICloneable
    {
        public TFlxFormat()
        {
            Font = new TFlxFont();
            FillPattern = new TFlxFillPattern();
            Borders = new TFlxBorders();
            HAlignment = THFlxAlignment.general;
            VAlignment = TVFlxAlignment.bottom;
            Format = string.Empty;
            Locked = true;
        }

        public TFlxFont Font { get; set; }

        public TFlxFillPattern FillPattern { get; set; }

        public TFlxBorders Borders { get; set; }

        public THFlxAlignment HAlignment { get; set; }

        public TVFlxAlignment VAlignment { get; set; }

        public bool WrapText { get; set; }

        public bool Locked { get; set; }

        public bool Hidden { get; set; }

        /// <summary>Text rotation as Excel stores it: 0-90 counter-clockwise, 91-180 clockwise (value - 90), 255 stacked.</summary>
        public int Rotation { get; set; }

        /// <summary>The number format; empty is "General".</summary>
        public string Format { get; set; }

        public object Clone()
        {
            TFlxFormat result = (TFlxFormat)MemberwiseClone();
            result.Font = Font == null ? new TFlxFont() : Font.Clone();
            result.FillPattern = FillPattern == null ? new TFlxFillPattern() : FillPattern.Clone();
            result.Borders = Borders == null ? new TFlxBorders() : Borders.Clone();
            return result;
        }

        /// <summary>Two formats with the same key look the same in the file.</summary>
        internal string Key
        {
            get
            {
                return string.Join("|", new[]
                {
                    Font.Key, ((int)FillPattern.Pattern).ToString(), FillPattern.FgColor.Key, Borders.Key,
                    ((int)HAlignment).ToString(), ((int)VAlignment).ToString(), WrapText.ToString(),
                    Locked.ToString(), Hidden.ToString(), Rotation.ToString(), Format ?? string.Empty
                });
            }
        }
    }
}
