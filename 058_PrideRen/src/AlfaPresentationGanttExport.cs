using System;
using QuanoLix;
using PrideRen.PowerPoint;

namespace PrideRen;

/// <summary>
/// Handles export of Gantt diagram objects into .pptx, .pdf, and image formats.
/// </summary>
public class AlfaPresentationGanttExport : AlfaPresentationExport
{
    private AlfaPresentationGanttDiagram gantt;

    /// <summary>
    /// Initializes a new instance of the <see cref="AlfaPresentationGanttExport"/> class.
    /// </summary>
    public AlfaPresentationGanttExport(AlfaPresentationGanttDiagram aGantt) : base(aGantt)
    {
        gantt = aGantt;
    }

    /// <summary>
    /// Creates an export file in the specified format for a presentation Gantt diagram object.
    /// Inferred from the sibling AlfaGalleryDiagramExport and the GanttPPPresentation and
    /// GanttPDFExport exporters that take a Gantt diagram.
    /// </summary>
    /// <param name="fileName">Destination file name</param>
    /// <param name="fileExt">File extension (".pptx", ".pdf", ".svg", ...)</param>
    /// <param name="anInfo">Action info with optional argument</param>
    public override void CreateExportFileWeb(string fileName, string fileExt, AlfaActionInfo anInfo)
    {
        ValidateExportArguments(fileExt, anInfo);

        if (fileExt == ".pptx")
        {
            var (caption, subCaption) = GetCaptionAndSubCaption();
            var inputValues = GetViewSummaryItems();
            var pptxExporter = new GanttPPPresentation(gantt, caption, subCaption, inputValues);
            pptxExporter.Export(fileName);
        }
        else if (fileExt == ".pdf" && anInfo.Argument is ExportPageSetup pageSetup)
        {
            var (caption, subCaption) = GetCaptionAndSubCaption();
            var inputValues = GetViewSummaryItems();

            // The exporter is disposed when this branch ends, after the file has been written.
            using var pdfExporter = new GanttPDFExport(gantt, caption, subCaption, inputValues);
            pdfExporter.Export(pageSetup, fileName);
        }
        else if (AlfaPublicationGenerator.EssentialObjects.CanGeneratePresentationObjectImage(gantt))
        {
            var image = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(gantt, null);
            // When no image is produced, no file is written and no error is raised.
            if (image != null)
            {
                AlfaPOImage poImage = new AlfaPOImage(image);
                CreateImageHtmlZipArchive(fileName, poImage, fileExt);
            }
        }
    }
}
