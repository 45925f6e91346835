// Stand-in for FlexCel's TFlxFont (not served by NuGet): only the members this product calls.
namespace FlexCel.Core
{
    public class TFlxFont
    {
        public TFlxFont()
        {
            Name = "Calibri";
            Size20 = 220;
            Color = TExcelColor.Automatic;
        }

        public string Name { get; set; }

        /// <summary>Font size in twentieths of a point (220 = 11 pt).</summary>
        public int Size20 { get; set; }

        public TFlxFontStyles Style { get; set; }

        public TFlxUnderline Underline { get; set; }

        public TExcelColor Color { get; set; }

        internal TFlxFont Clone()
        {
            return (TFlxFont)MemberwiseClone();
        }

        internal string Key
        {
            get { return Name + "|" + Size20 + "|" + (int)Style + "|" + (int)Underline + "|" + Color.Key; }
        }
    }
}
