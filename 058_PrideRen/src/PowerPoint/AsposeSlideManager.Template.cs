using System.IO;
using AlfaCore;
using Aspose.Slides;

namespace PrideRen.PowerPoint
{
    public partial class AsposeSlideManager
    {
        /// <summary>
        /// Takes a PowerPoint template reloaded from its file: its content is opened as a
        /// presentation, so a file that is none fails here and not when the mappings ask for its
        /// layouts (which are read from the template's content each time).
        /// </summary>
        public void LoadTemplate(AlfaPublicationTemplateInfo aTemplate)
        {
            if (aTemplate == null || aTemplate.Content == null)
                return;
            using (MemoryStream stream = new MemoryStream(aTemplate.Content))
            {
                new Presentation(stream);
            }
        }
    }
}
