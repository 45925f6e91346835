// Stand-in for Aspose.Slides IPPImage and IImageCollection (paid licence, not to use): the images of a presentation, kept as PNG bytes.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Aspose.Slides
{
    public interface IPPImage
    {
        Image SystemImage { get; }

        int Width { get; }

        int Height { get; }

        byte[] BinaryData { get; }

        string ContentType { get; }
    }

    public class PPImage : IPPImage
    {
        internal PPImage(byte[] data)
        {
            BinaryData = data;
            using (var ms = new MemoryStream(data))
            using (var img = Image.FromStream(ms))
            {
                Width = img.Width;
                Height = img.Height;
            }
        }

        /// <summary>A fresh image made from the stored bytes.</summary>
        public Image SystemImage => Image.FromStream(new MemoryStream(BinaryData));

        public int Width { get; }

        public int Height { get; }

        public byte[] BinaryData { get; }

        public string ContentType => "image/png";
    }

    public interface IImageCollection : IEnumerable<IPPImage>
    {
        int Count { get; }

        IPPImage AddImage(Image image);

        IPPImage AddImage(byte[] buffer);

        IPPImage AddImage(Stream stream);
    }

    public class ImageCollection : IImageCollection
    {
        private readonly List<IPPImage> images = new List<IPPImage>();

        public int Count => images.Count;

        public IPPImage AddImage(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return Add(ms.ToArray());
            }
        }

        /// <summary>
        /// Every image is re-encoded as PNG here, so BinaryData and ContentType always give PNG;
        /// Aspose keeps the bytes as given and reports their own type, such as JPEG.
        /// </summary>
        public IPPImage AddImage(byte[] buffer)
        {
            using (var ms = new MemoryStream(buffer))
            using (var img = Image.FromStream(ms))
            {
                return AddImage(img);
            }
        }

        public IPPImage AddImage(Stream stream)
        {
            using (var img = Image.FromStream(stream))
            {
                return AddImage(img);
            }
        }

        private IPPImage Add(byte[] png)
        {
            var image = new PPImage(png);
            images.Add(image);
            return image;
        }

        public IEnumerator<IPPImage> GetEnumerator() => images.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => images.GetEnumerator();
    }
}
