// Stand-in for Syncfusion DocIO's WPicture (not served by NuGet): an image in a paragraph, kept as
// PNG/JPEG bytes with its own size in points.
using System;

namespace Syncfusion.DocIO.DLS
{
    public class WPicture : ParagraphItem, IWPicture
    {
        internal WPicture(WordDocument document, byte[] bytes, int pixelWidth, int pixelHeight, float dpiX, float dpiY) : base(document)
        {
            ImageBytes = bytes;
            OriginalWidth = pixelWidth * 72f / (dpiX > 0 ? dpiX : 96f);
            OriginalHeight = pixelHeight * 72f / (dpiY > 0 ? dpiY : 96f);
            Width = OriginalWidth;
            Height = OriginalHeight;
        }

        public override EntityType EntityType => EntityType.Picture;

        public byte[] ImageBytes { get; }

        internal float OriginalWidth { get; }

        internal float OriginalHeight { get; }

        public float Width { get; set; }

        public float Height { get; set; }

        public float WidthScale
        {
            get => OriginalWidth > 0 ? Width * 100f / OriginalWidth : 100f;
            set => Width = OriginalWidth * value / 100f;
        }

        public float HeightScale
        {
            get => OriginalHeight > 0 ? Height * 100f / OriginalHeight : 100f;
            set => Height = OriginalHeight * value / 100f;
        }

        /// <summary>Reads the pixel size from a PNG, JPEG, GIF or BMP header (96 dpi assumed).</summary>
        internal static WPicture FromBytes(WordDocument document, byte[] bytes)
        {
            int w = 0, h = 0;
            if (bytes.Length > 24 && bytes[0] == 0x89 && bytes[1] == 0x50)
            {
                w = BigEndian(bytes, 16);
                h = BigEndian(bytes, 20);
            }
            else if (bytes.Length > 10 && bytes[0] == (byte)'G' && bytes[1] == (byte)'I')
            {
                w = bytes[6] | (bytes[7] << 8);
                h = bytes[8] | (bytes[9] << 8);
            }
            else if (bytes.Length > 26 && bytes[0] == (byte)'B' && bytes[1] == (byte)'M')
            {
                w = BitConverter.ToInt32(bytes, 18);
                h = Math.Abs(BitConverter.ToInt32(bytes, 22));
            }
            else if (bytes.Length > 4 && bytes[0] == 0xFF && bytes[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < bytes.Length)
                {
                    if (bytes[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }
                    byte marker = bytes[i + 1];
                    int len = (bytes[i + 2] << 8) | bytes[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        h = (bytes[i + 5] << 8) | bytes[i + 6];
                        w = (bytes[i + 7] << 8) | bytes[i + 8];
                        break;
                    }
                    i += 2 + len;
                }
            }
            return new WPicture(document, bytes, w, h, 96f, 96f);
        }

        private static int BigEndian(byte[] b, int i)
        {
            return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
        }
    }
}
