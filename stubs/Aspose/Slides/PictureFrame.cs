// Stand-in for Aspose.Slides IPictureFrame (paid licence, not to use): an image on a slide.
namespace Aspose.Slides
{
    public interface IPictureFrame : IShape
    {
        IPictureFillFormat PictureFormat { get; }
    }

    public class PictureFrame : Shape, IPictureFrame
    {
        public PictureFrame(float x, float y, float width, float height, IPPImage image)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            PictureFormat.Picture.Image = image;
        }

        public IPictureFillFormat PictureFormat { get; } = new PictureFillFormat();
    }
}
