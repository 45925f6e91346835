using System.IO;
using Aspose.Slides;
using Aspose.Slides.Export;

namespace PrideRen.PowerPoint
{
    /// <summary>
    /// The designers' access to the PowerPoint templates of publications.
    /// </summary>
    public class AsposeSlideManager
    {
        public AsposeSlideManager()
        {
        }

        /// <summary>
        /// Writes the PowerPoint presentation read from a stream (a template's content) to a
        /// .pptx file.
        /// </summary>
        public void SavePresentation(Stream anInputStream, string aFileName)
        {
            Presentation presentation = new Presentation(anInputStream);
            presentation.Save(aFileName, SaveFormat.Pptx);
        }
    }
}
