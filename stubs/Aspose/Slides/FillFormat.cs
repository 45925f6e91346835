// Stand-in for Aspose.Slides fill types (paid licence, not to use): IFillFormat, IPictureFillFormat and ISlidesPicture.
namespace Aspose.Slides
{
    public interface ISlidesPicture
    {
        IPPImage Image { get; set; }
    }

    public class SlidesPicture : ISlidesPicture
    {
        public IPPImage Image { get; set; }
    }

    public interface IPictureFillFormat
    {
        PictureFillMode PictureFillMode { get; set; }

        ISlidesPicture Picture { get; }

        float CropLeft { get; set; }

        float CropRight { get; set; }

        float CropTop { get; set; }

        float CropBottom { get; set; }
    }

    public class PictureFillFormat : IPictureFillFormat
    {
        public PictureFillMode PictureFillMode { get; set; } = PictureFillMode.Stretch;

        public ISlidesPicture Picture { get; } = new SlidesPicture();

        public float CropLeft { get; set; }

        public float CropRight { get; set; }

        public float CropTop { get; set; }

        public float CropBottom { get; set; }
    }

    public interface IFillFormat
    {
        FillType FillType { get; set; }

        IColorFormat SolidFillColor { get; }

        IPictureFillFormat PictureFillFormat { get; }
    }

    public class FillFormat : IFillFormat
    {
        public FillType FillType { get; set; } = FillType.NotDefined;

        public IColorFormat SolidFillColor { get; } = new ColorFormat();

        public IPictureFillFormat PictureFillFormat { get; } = new PictureFillFormat();
    }
}
