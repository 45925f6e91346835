using System;
using System.IO;
using AlfaCore;
using QuanoLix;
using Aspose.Slides;
using Aspose.Slides.Export;

namespace PrideRen.PowerPoint
{
    /// <summary>
    /// The designers' access to the PowerPoint templates of publications.
    /// </summary>
    public partial class AsposeSlideManager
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

        /// <summary>
        /// The layout slides of the entry's PowerPoint template, each with its placeholder shapes
        /// (shape name: position in the layout, placeholder type); null when the entry's
        /// publication holds no template of that name or the template has no content.
        /// </summary>
        public LayoutDictionary GetLayoutInfo(AlfaPublicationEntry anEntry)
        {
            AlfaPublicationDef publication = anEntry.TopParent;
            if (publication == null)
                return null;
            string templateName = anEntry.TemplateName;
            AlfaPublicationTemplateInfo template = null;
            for (int i = 0; i < publication.Templates.Count; i++)
            {
                if (publication.Templates[i].Name == templateName)
                {
                    template = publication.Templates[i];
                    break;
                }
            }
            if (template == null || template.Content == null)
                return null;

            LayoutDictionary layouts = new LayoutDictionary();
            using (MemoryStream stream = new MemoryStream(template.Content))
            {
                Presentation presentation = new Presentation(stream);
                foreach (ILayoutSlide layout in presentation.LayoutSlides)
                {
                    ShapeDictionary shapes = new ShapeDictionary();
                    for (int i = 0; i < layout.Shapes.Count; i++)
                    {
                        IShape shape = layout.Shapes[i];
                        if (shape.Placeholder != null && !shapes.ContainsKey(shape.Name))
                            shapes.Add(shape.Name, Tuple.Create((uint)i, shape.Placeholder.Type));
                    }
                    layouts[layout.Name] = shapes;
                }
            }
            return layouts;
        }

        /// <summary>The names of the layout slides.</summary>
        public AlfaStrArray GetSlideNames(LayoutDictionary aLayouts)
        {
            AlfaStrArray names = new AlfaStrArray();
            foreach (string name in aLayouts.Keys)
                names.Add(name);
            return names;
        }

        /// <summary>The placeholder shapes of the named layout slide of the entry's template; null when there is none.</summary>
        public ShapeDictionary GetShapeInfo(AlfaPublicationEntry anEntry, string aSlideName)
        {
            LayoutDictionary layouts = GetLayoutInfo(anEntry);
            ShapeDictionary shapes = null;
            if (layouts != null && aSlideName != null)
                layouts.TryGetValue(aSlideName, out shapes);
            return shapes;
        }

        /// <summary>The names of the shapes.</summary>
        public AlfaStrArray GetShapeNames(ShapeDictionary aShapes)
        {
            AlfaStrArray names = new AlfaStrArray();
            foreach (string name in aShapes.Keys)
                names.Add(name);
            return names;
        }
    }
}
