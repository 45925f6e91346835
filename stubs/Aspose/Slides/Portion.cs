// Stand-in for Aspose.Slides IPortion, IPortionFormat and IFontData (paid licence, not to use): a run of text and its font.
namespace Aspose.Slides
{
    public interface IFontData
    {
        string FontName { get; }
    }

    public class FontData : IFontData
    {
        public FontData(string fontName)
        {
            FontName = fontName;
        }

        public string FontName { get; }
    }

    public interface IPortionFormat
    {
        float FontHeight { get; set; }

        NullableBool FontBold { get; set; }

        NullableBool FontItalic { get; set; }

        IFontData LatinFont { get; set; }

        IFillFormat FillFormat { get; }
    }

    public class PortionFormat : IPortionFormat
    {
        /// <summary>Points; NaN means not set (18 pt is used then).</summary>
        public float FontHeight { get; set; } = float.NaN;

        public NullableBool FontBold { get; set; } = NullableBool.NotDefined;

        public NullableBool FontItalic { get; set; } = NullableBool.NotDefined;

        public IFontData LatinFont { get; set; }

        public IFillFormat FillFormat { get; } = new FillFormat();
    }

    public interface IPortion
    {
        string Text { get; set; }

        IPortionFormat PortionFormat { get; }
    }

    public class Portion : IPortion
    {
        public Portion()
        {
        }

        public Portion(string text)
        {
            Text = text;
        }

        public string Text { get; set; } = string.Empty;

        public IPortionFormat PortionFormat { get; } = new PortionFormat();
    }
}
