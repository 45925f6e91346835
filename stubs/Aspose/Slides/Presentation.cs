// Stand-in for Aspose.Slides IPresentation and Presentation (paid licence, not to use): the slide model; Save writes a pptx with DocumentFormat.OpenXml.
using System;
using System.IO;
using Aspose.Slides.Export;

namespace Aspose.Slides
{
    public interface IPresentation : IDisposable
    {
        ISlideCollection Slides { get; }

        ILayoutSlideCollection LayoutSlides { get; }

        IImageCollection Images { get; }

        IViewProperties ViewProperties { get; }

        ISlideSize SlideSize { get; }

        void Save(string fileName, SaveFormat format);

        void Save(Stream stream, SaveFormat format);
    }

    public class Presentation : IPresentation
    {
        public Presentation()
        {
        }

        /// <summary>Loads a pptx: slide size, layouts with their placeholders, slides' text shapes and pictures.</summary>
        public Presentation(Stream stream)
        {
            PptxReader.Read(this, stream);
        }

        public Presentation(string fileName)
        {
            using (var fs = File.OpenRead(fileName))
            {
                PptxReader.Read(this, fs);
            }
        }

        public ISlideCollection Slides { get; } = new SlideCollection();

        public ILayoutSlideCollection LayoutSlides { get; } = new LayoutSlideCollection();

        public IImageCollection Images { get; } = new ImageCollection();

        public IViewProperties ViewProperties { get; } = new ViewProperties();

        public ISlideSize SlideSize { get; } = new SlideSize();

        public void Save(string fileName, SaveFormat format)
        {
            using (var fs = File.Create(fileName))
            {
                Save(fs, format);
            }
        }

        public void Save(Stream stream, SaveFormat format)
        {
            if (format != SaveFormat.Pptx)
            {
                throw new NotSupportedException("The Aspose.Slides stand-in writes pptx only.");
            }
            PptxWriter.Write(this, stream);
        }

        public void Dispose()
        {
        }
    }
}
