// Stand-in for the pptx loading of Aspose.Slides Presentation (paid licence, not to use): reads with DocumentFormat.OpenXml
// the slide size, the layouts (named shapes with their placeholders), and the slides' text shapes and pictures.
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    internal static class PptxReader
    {
        private const float EmuPerPoint = 12700f;

        internal static void Read(Presentation pres, Stream stream)
        {
            using (var doc = PresentationDocument.Open(stream, false))
            {
                var presPart = doc.PresentationPart ?? throw new InvalidDataException("The file holds no presentation.");
                var size = presPart.Presentation?.SlideSize;
                if (size != null && size.Cx != null && size.Cy != null)
                {
                    pres.SlideSize.SetSize(size.Cx.Value / EmuPerPoint, size.Cy.Value / EmuPerPoint);
                }

                var layouts = (LayoutSlideCollection)pres.LayoutSlides;
                layouts.Clear();
                // Only the layouts of each master are read, and the master's own shapes are
                // skipped; Aspose loads the masters as well.
                foreach (var masterPart in presPart.SlideMasterParts)
                {
                    foreach (var layoutPart in masterPart.SlideLayoutParts)
                    {
                        var cSld = layoutPart.SlideLayout?.CommonSlideData;
                        var layout = new LayoutSlide(cSld?.Name?.Value ?? string.Empty);
                        ReadShapes(cSld, layout.Shapes, null, pres);
                        layouts.Add(layout);
                    }
                }
                if (layouts.Count == 0)
                {
                    layouts.Add(new LayoutSlide("Blank"));
                }

                var slideIds = presPart.Presentation?.SlideIdList?.Elements<P.SlideId>() ?? Enumerable.Empty<P.SlideId>();
                foreach (var slideId in slideIds)
                {
                    var slidePart = (SlidePart)presPart.GetPartById(slideId.RelationshipId);
                    string layoutName = slidePart.SlideLayoutPart?.SlideLayout?.CommonSlideData?.Name?.Value ?? string.Empty;
                    // The slide's layout is found by name, or else the first layout is used;
                    // Aspose keeps the slide's own layout part.
                    var layout = layouts.FirstOrDefault(l => l.Name == layoutName) ?? layouts[0];
                    var slide = pres.Slides.AddEmptySlide(layout);
                    slide.Name = slidePart.Slide?.CommonSlideData?.Name?.Value ?? string.Empty;
                    ReadShapes(slidePart.Slide?.CommonSlideData, slide.Shapes, slidePart, pres);
                }
            }
        }

        private static void ReadShapes(P.CommonSlideData cSld, IShapeCollection shapes, SlidePart slidePart, Presentation pres)
        {
            if (cSld?.ShapeTree == null)
            {
                return;
            }
            // Only top-level shapes and pictures are read; group shapes, connectors and graphic
            // frames such as tables and charts are skipped, unlike Aspose.
            foreach (var element in cSld.ShapeTree.ChildElements)
            {
                if (element is P.Shape sp)
                {
                    var off = sp.ShapeProperties?.Transform2D?.Offset;
                    var ext = sp.ShapeProperties?.Transform2D?.Extents;
                    // Every shape becomes a rectangle whatever its geometry, while Aspose keeps
                    // the shape's own type.
                    var shape = (AutoShape)shapes.AddAutoShape(ShapeType.Rectangle, Emu(off?.X), Emu(off?.Y), Emu(ext?.Cx), Emu(ext?.Cy));
                    var nv = sp.NonVisualShapeProperties;
                    shape.Name = nv?.NonVisualDrawingProperties?.Name?.Value ?? shape.Name;
                    shape.Placeholder = ReadPlaceholder(nv?.ApplicationNonVisualDrawingProperties?.PlaceholderShape);
                    // Only the plain text is kept, with paragraphs joined by newlines; run fonts,
                    // sizes and alignment are dropped, unlike Aspose.
                    string text = string.Join("\n", sp.TextBody?.Elements<A.Paragraph>().Select(p => string.Concat(p.Descendants<A.Text>().Select(t => t.Text))) ?? Enumerable.Empty<string>());
                    if (text.Length > 0)
                    {
                        shape.AddTextFrame(text);
                    }
                }
                else if (element is P.Picture pic && slidePart != null)
                {
                    // Pictures are read on slides only, since layouts pass no slide part; Aspose
                    // loads layout pictures too.
                    string embed = pic.BlipFill?.Blip?.Embed?.Value;
                    if (string.IsNullOrEmpty(embed) || !(slidePart.GetPartById(embed) is ImagePart imagePart))
                    {
                        continue;
                    }
                    IPPImage image;
                    using (var imageStream = imagePart.GetStream())
                    {
                        image = pres.Images.AddImage(imageStream);
                    }
                    var off = pic.ShapeProperties?.Transform2D?.Offset;
                    var ext = pic.ShapeProperties?.Transform2D?.Extents;
                    var frame = (PictureFrame)shapes.AddPictureFrame(ShapeType.Rectangle, Emu(off?.X), Emu(off?.Y), Emu(ext?.Cx), Emu(ext?.Cy), image);
                    var nv = pic.NonVisualPictureProperties;
                    frame.Name = nv?.NonVisualDrawingProperties?.Name?.Value ?? frame.Name;
                    frame.Placeholder = ReadPlaceholder(nv?.ApplicationNonVisualDrawingProperties?.PlaceholderShape);
                }
            }
        }

        private static IPlaceholder ReadPlaceholder(P.PlaceholderShape ph)
        {
            if (ph == null)
            {
                return null;
            }
            var type = PlaceholderType.Object;
            if (ph.Type != null)
            {
                var value = ph.Type.Value;
                if (value == P.PlaceholderValues.Title) type = PlaceholderType.Title;
                else if (value == P.PlaceholderValues.CenteredTitle) type = PlaceholderType.CenteredTitle;
                else if (value == P.PlaceholderValues.SubTitle) type = PlaceholderType.Subtitle;
                else if (value == P.PlaceholderValues.Body) type = PlaceholderType.Body;
                else if (value == P.PlaceholderValues.DateAndTime) type = PlaceholderType.DateAndTime;
                else if (value == P.PlaceholderValues.SlideNumber) type = PlaceholderType.SlideNumber;
                else if (value == P.PlaceholderValues.Footer) type = PlaceholderType.Footer;
                else if (value == P.PlaceholderValues.Header) type = PlaceholderType.Header;
                else if (value == P.PlaceholderValues.Chart) type = PlaceholderType.Chart;
                else if (value == P.PlaceholderValues.Table) type = PlaceholderType.Table;
                else if (value == P.PlaceholderValues.ClipArt) type = PlaceholderType.ClipArt;
                else if (value == P.PlaceholderValues.Diagram) type = PlaceholderType.Diagram;
                else if (value == P.PlaceholderValues.Media) type = PlaceholderType.Media;
                else if (value == P.PlaceholderValues.SlideImage) type = PlaceholderType.SlideImage;
                else if (value == P.PlaceholderValues.Picture) type = PlaceholderType.Picture;
            }
            else
            {
                // A placeholder without a type is a body placeholder in pptx.
                type = PlaceholderType.Body;
            }
            return new Placeholder(type, ph.Index?.Value ?? 0u);
        }

        private static float Emu(Int64Value value) => value == null ? 0f : value.Value / EmuPerPoint;
    }
}
