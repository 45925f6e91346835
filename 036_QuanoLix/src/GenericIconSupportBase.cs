/*
 * Renders SVG icon bytes into System.Drawing images with Aspose.Svg and looks up ready images in a
 * string-keyed dictionary shared with derived classes. The two byte-array renderers activate the
 * Aspose license once per process, rasterize through a BMP image device and return null if any
 * step throws. Masked variants turn an icon into a single-color silhouette: either by wrapping the
 * SVG in an alpha mask over a filled rectangle before rendering, or by recoloring the pixels of an
 * existing bitmap. Dispose releases every cached image and empties the dictionary, so images taken
 * from it must not be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.IO;
using Aspose.Svg;
using Aspose.Svg.DataTypes;
using Aspose.Svg.Rendering;
using Aspose.Svg.Rendering.Image;
using System.Text;

namespace QuanoLix
{
    public class GenericIconSupportBase : IDisposable
    {
        protected static bool bLicenseActivated = false;
        protected Dictionary<string, Image> imageDict = new Dictionary<string, Image>();

        public GenericIconSupportBase()
        {

        }

        /// <summary>
        /// With no iconKey the icon name itself is the key; an absent key leaves the out value
        /// null, so null is returned.
        /// </summary>
        public virtual Image GetIconImage(string anIconName, string? iconKey = null)
        {
            Image image = null as Image;

            if (iconKey == null)
            {
                iconKey = anIconName;
            }

            this.imageDict.TryGetValue(iconKey, out image);

            return image;
        }

        public virtual Image GetMaskedIconImage(string anIconName, AlfaReference aRef)
        {
            Image image = null;
            // The key joins the name and the reference's class id, so one icon name can be cached
            // once per class.
            string key = this.GetIconKey(anIconName, aRef);
            this.imageDict.TryGetValue(key, out image);
            return image;
        }

        public virtual Image GetMaskedIconImage(string anIconName, string iconKey, string backColor)
        {
            Image image = null;
            // The lookup uses iconKey alone; the name and color play no part in it.
            this.imageDict.TryGetValue(iconKey, out image);
            return image;
        }

        protected string GetIconKey(string anIconName, AlfaReference aRef)
        {
            // For example, the name "Arrow" with a ClassId of 12 gives the key "Arrow__12"; the
            // invariant culture keeps the number's text the same on every machine.
            return anIconName + "__" + aRef.ClassId.ToString(CultureInfo.InvariantCulture);
        }

        protected Image? GetIconImage(byte[] imageBuffer)
        {
            Image image = null;

            try
            {
                // License activation has to happen before any SVGDocument is created.
                ActivateLicense();
                MemoryStream stream = new MemoryStream(imageBuffer, false);
                Stream streamDest = new MemoryStream();

                using (SVGDocument Doc = new SVGDocument(stream, "."))
                {
                    ImageRenderingOptions imageRenderingOptions = new ImageRenderingOptions(ImageFormat.Bmp);
                    imageRenderingOptions.UseAntialiasing = true;

                    SVGSVGElement root = Doc.RootElement;
                    if (root != null)
                    {
                        SVGLength? w = root.Width.BaseVal;
                        SVGLength? h = root.Height.BaseVal;

                        // Width and height come from the SVG root and are truncated to whole
                        // pixels; without them the page falls back to 16 by 16.
                        if (w != null && h != null)
                        {
                            imageRenderingOptions.PageSetup.AnyPage.Size = new Aspose.Svg.Drawing.Size((int) w.Value, (int) h.Value);
                        }
                        else
                        {
                            imageRenderingOptions.PageSetup.AnyPage.Size = new Aspose.Svg.Drawing.Size(16, 16);
                        }

                        imageRenderingOptions.PageSetup.Sizing = SizingType.FitContent;
                        using (ImageDevice imageDevice = new ImageDevice(imageRenderingOptions, streamDest))
                        {
                            Doc.RenderTo(imageDevice);
                            // The device leaves the stream positioned at its end, so it is rewound
                            // before it is decoded. The stream stays open because Image.FromStream
                            // needs it for the image's lifetime.
                            streamDest.Position = 0;
                            image = Image.FromStream(streamDest);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parsing or rendering failure ends up here, and the method returns null.
                string err = ex.Message;
            }


            return image;
        }

        protected virtual Image? GetMaskedIconImage(byte[] imageBuffer, string backColor)
        {
            Image image = null;

            try
            {
                ActivateLicense();
                string svgContent = Encoding.UTF8.GetString(imageBuffer);
                // 16 by 16 is used when the root element or its width or height is missing.
                Size sz = new Size(16, 16);
                MemoryStream originalImageStream = new MemoryStream(imageBuffer, false);

                using (SVGDocument doc = new(originalImageStream, "."))
                {
                    SVGSVGElement root = doc.RootElement;
                    if (root != null)
                    {
                        SVGLength? w = root.Width.BaseVal;
                        SVGLength? h = root.Height.BaseVal;

                        if (w != null && h != null)
                        {
                            sz = new Size((int) w.Value, (int) h.Value);

                        }
                    }
                }

                // The original SVG is embedded as a base64 data URI inside an alpha mask, and a
                // rectangle filled with backColor is drawn through that mask. Opaque parts of the
                // icon become backColor and transparent parts stay clear. For example, a 24 by 24
                // icon with "#FF0000" yields a 24 by 24 red silhouette.
                String base64encoded = System.Convert.ToBase64String(imageBuffer);
                String rv = @$"<svg width = ""{sz.Width}"" height=""{sz.Height}"" viewBox=""0 0 {sz.Width} {sz.Height}"" xmlns=""http://www.w3.org/2000/svg"">
<defs>
	<image id = ""svgicon"" x=""0"" y=""0""  href=""data:image/svg+xml;base64,{base64encoded}""></image>
	<mask id = ""iconmask"" mask-type=""alpha"">
		<use href = ""#svgicon"" />
	</mask>
</defs>
<rect x = ""0"" y=""0"" width=""{sz.Width}"" height=""{sz.Height}"" fill=""{backColor}"" mask=""url(#iconmask)""/>
</svg>
";
                UTF8Encoding encoding = new UTF8Encoding();
                imageBuffer = encoding.GetBytes(rv);
                MemoryStream stream = new MemoryStream(imageBuffer, false);
                Stream streamDest = new MemoryStream();

                using (SVGDocument Doc = new SVGDocument(stream, "."))
                {
                    ImageRenderingOptions imageRenderingOptions = new ImageRenderingOptions(ImageFormat.Bmp);

                    imageRenderingOptions.UseAntialiasing = true;
                    // The page size matches the wrapper SVG's width and height, which were taken
                    // from the original icon.
                    imageRenderingOptions.PageSetup.AnyPage.Size = new Aspose.Svg.Drawing.Size(sz.Width, sz.Height);

                    imageRenderingOptions.PageSetup.Sizing = SizingType.FitContent;
                    using (ImageDevice imageDevice = new ImageDevice(imageRenderingOptions, streamDest))
                    {
                        Doc.RenderTo(imageDevice);
                        streamDest.Position = 0;
                        image = Image.FromStream(streamDest);
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
            }


            return image;
        }

        protected Image GetMaskedIconImage(Image orgImage, string htmlMaskColor)
        {
            Bitmap bitmap = null;

            if (orgImage != null)
            {
                // The pixels are recolored on a copy; orgImage itself is left unchanged, and a
                // null orgImage gives null.
                bitmap = new Bitmap(orgImage);
                Color maskColor = Color.Empty;

                try
                {
                    maskColor = System.Drawing.ColorTranslator.FromHtml(htmlMaskColor);
                }
                catch
                {
                    // A color string that FromHtml rejects becomes Color.Empty, and the unmodified
                    // copy is then returned.
                    maskColor = Color.Empty;
                }

                if (maskColor == Color.Empty)
                {
                    return bitmap;
                }

                for (int i = 0; i < bitmap.Width; i++)
                {
                    for (int j = 0; j < bitmap.Height; j++)
                    {
                        Color pixel = bitmap.GetPixel(i, j);
                        Color newPixel = maskColor;

                        // Fully transparent pixels are kept as they are. Every other pixel keeps
                        // its alpha but takes the mask color's channels, because newPixel still
                        // holds maskColor. For example, pixel (A128, 10, 20, 30) with mask #FF8000
                        // becomes (A128, 255, 128, 0).
                        if (pixel.A == 0)
                        {
                            newPixel = pixel;
                        }
                        else
                        {
                            newPixel = Color.FromArgb(pixel.A, maskColor.R, newPixel.G, newPixel.B);
                        }

                        bitmap.SetPixel(i, j, newPixel);
                    }
                }
            }

            return bitmap;

        }

        public void Dispose()
        {
            // The cached images belong to this object, so each one is disposed here.
            foreach (string key in this.imageDict.Keys)
            {
                if (this.imageDict[key] != null)
                {
                    this.imageDict[key].Dispose();
                }
            }

            this.imageDict.Clear();
        }

        protected static void ActivateLicense()
        {
            // The static flag makes activation happen once per process. It is set only after
            // SetLicense returns, so a call that throws is tried again next time.
            if (bLicenseActivated == true)
            {
                return;
            }

            using (Stream stream = AsposeLicense.GetStream())
            {
                License lic = new License();
                lic.SetLicense(stream);

                bLicenseActivated = true;
            }
        }

    }


}
