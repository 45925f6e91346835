// Stand-in for Aspose.Slides ILineFormat (paid licence, not to use).
namespace Aspose.Slides
{
    public interface ILineFormat
    {
        IFillFormat FillFormat { get; }

        double Width { get; set; }
    }

    public class LineFormat : ILineFormat
    {
        public IFillFormat FillFormat { get; } = new FillFormat();

        public double Width { get; set; } = 1;
    }
}
