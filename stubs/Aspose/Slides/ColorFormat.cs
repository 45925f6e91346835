// Stand-in for Aspose.Slides IColorFormat (paid licence, not to use).
using System.Drawing;

namespace Aspose.Slides
{
    public interface IColorFormat
    {
        Color Color { get; set; }
    }

    public class ColorFormat : IColorFormat
    {
        public Color Color { get; set; } = Color.Empty;
    }
}
