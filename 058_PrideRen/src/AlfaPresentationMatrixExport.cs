using System;
using QuanoLix;
using PrideRen.PowerPoint;

namespace PrideRen;

/// <summary>
/// Handles export of matrix objects into .pptx, .pdf, and image formats.
/// </summary>
public class AlfaPresentationMatrixExport : AlfaPresentationExport
{
    private AlfaMatrix matrix;

    /// <summary>
    /// Initializes a new instance of the <see cref="AlfaPresentationMatrixExport"/> class.
    /// </summary>
    public AlfaPresentationMatrixExport(AlfaMatrix aMatrix) : base(aMatrix)
    {
        matrix = aMatrix;
    }

    /// <summary>
    /// Creates an export file in the specified format for a presentation matrix object.
    /// Inferred from the sibling AlfaGalleryDiagramExport and the MatrixPPPresentation and
    /// MatrixPDFExport exporters that take a matrix.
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
            var pptxExporter = new MatrixPPPresentation(matrix, caption, subCaption, inputValues);
            pptxExporter.Export(fileName);
        }
        else if (fileExt == ".pdf" && anInfo.Argument is ExportPageSetup pageSetup)
        {
            var (caption, subCaption) = GetCaptionAndSubCaption();
            var inputValues = GetViewSummaryItems();

            // The exporter is disposed when this branch ends, after the file has been written.
            using var pdfExporter = new MatrixPDFExport(matrix, caption, subCaption, inputValues);
            pdfExporter.Export(pageSetup, fileName);
        }
        else if (AlfaPublicationGenerator.EssentialObjects.CanGeneratePresentationObjectImage(matrix))
        {
            var image = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(matrix, null);
            // When no image is produced, no file is written and no error is raised.
            if (image != null)
            {
                AlfaPOImage poImage = new AlfaPOImage(image);
                CreateImageHtmlZipArchive(fileName, poImage, fileExt);
            }
        }
    }
}
