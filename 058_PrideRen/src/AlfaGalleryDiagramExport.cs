using System;
using QuanoLix;
using PrideRen.PowerPoint;

namespace PrideRen;

/// <summary>
/// Handles export of Gallery diagram objects into .pptx, .pdf, and image formats.
/// </summary>
public class AlfaGalleryDiagramExport : AlfaPresentationExport
{
    private AlfaGalleryDiagram diagram;

    /// <summary>
    /// Initializes a new instance of the <see cref="AlfaGalleryDiagramExport"/> class.
    /// </summary>
    
    public AlfaGalleryDiagramExport(AlfaGalleryDiagram aDiagram) : base(aDiagram)
    {
        diagram = aDiagram;
    }

    /// <summary>
    /// Creates an export file in the specified format for a presentation Gallery diagram object.
    /// </summary>
    /// <param name="fileName">Destination file name</param>
    /// <param name="fileExt">File extension (".pptx", ".pdf", ".svg", ...)</param>
    /// <param name="anInfo">Action info with optional argument</param>
    public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
    {
        // Arguments are validated before any format is chosen.
        ValidateExportArguments(fileExt, anInfo);

        // The extension is compared exactly, so ".PPTX" does not match here and falls through to
        // the image branch.
        if (fileExt == ".pptx")
        {
            var (caption, subCaption) = GetCaptionAndSubCaption();
            var inputValues = GetViewSummaryItems();
            var pptxExporter = new GalleryDiagramPPPresentation(diagram, caption, subCaption, inputValues);
            pptxExporter.Export(fileName);
        }
        else if (fileExt == ".pdf" && anInfo.Argument is ExportPageSetup pageSetup)
        {
            var (caption, subCaption) = GetCaptionAndSubCaption();
            var inputValues = GetViewSummaryItems();

            // The exporter is disposed when this branch ends, after the file has been written.
            using var pdfExporter = new GalleryDiagramPDFExporter(diagram, caption, subCaption, inputValues);
            pdfExporter.Export(pageSetup, fileName);
        }
        else if (AlfaPublicationGenerator.EssentialObjects.CanGeneratePresentationObjectImage(diagram))
        {
            var image = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(diagram, null);
            // When no image is produced, no file is written and no error is raised.
            if (image != null)
            {
                AlfaPOImage poImage = new AlfaPOImage(image);
                CreateImageHtmlZipArchive(fileName, poImage, fileExt);
            }
        }
    }
}
